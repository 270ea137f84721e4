/*
 * Single member, so 0 and default(ApplicationType) both mean AnalysisToolbox.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ApplicationType
    {
        AnalysisToolbox = 0
    }
}
