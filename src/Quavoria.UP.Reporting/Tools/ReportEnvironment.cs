/*
 * Mutable holder of report settings with no logic of its own; string properties stay null and both
 * flags false until a caller sets them.
 */
namespace Quavoria.UP.Reporting.Tools;

public class ReportEnvironment
{
    public string LineName { get; set; }
    public string SubtitleInfo { get; set; }
    public string User { get; set; }
    public string Application { get; set; }
    public string CustomerReportLogo { get; set; }
    public string QuavoriaReportLogo { get; set; }
    public bool ExampleReport { get; set; }
    public bool ShowClassification { get; set; }
    public string Classification { get; set; }

}
