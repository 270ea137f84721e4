/*
 * Contract exposing a view model's ClearReportCommand as a settable property.
 */
namespace Quavoria.UP.Reporting.WPF.Tools
{
    public interface IClearReportCommand
    {
        ClearReportCommand GetClearReportCommand { get; set; }
    }
}
