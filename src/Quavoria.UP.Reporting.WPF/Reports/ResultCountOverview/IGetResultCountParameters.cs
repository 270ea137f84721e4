/*
 * Contract for supplying the parameters of the result count overview report.
 */
namespace Quavoria.UP.Reporting.WPF.Reports.ResultCountOverview
{
    public interface IGetResultCountParameters
    {
        ResultCountParameters GetResultCountParameters();
    }
}
