/*
 * Holds the table header title passed to the overview report.
 */
namespace Quavoria.UP.Reporting.WPF.Reports.ResultCountOverview
{
    public class ResultCountParameters
    {
        public string TableHeaderTitle { get; set; }
    }
}
