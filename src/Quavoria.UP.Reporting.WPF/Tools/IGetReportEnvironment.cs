/*
 * Contract for reading the ReportEnvironment a report view uses for its titles, logos and flags.
 */
using Quavoria.UP.Reporting.Tools;

namespace Quavoria.UP.Reporting.WPF.Tools
{
    public interface IGetReportEnvironment
    {
        ReportEnvironment GetReportEnvironment();
    }
}
