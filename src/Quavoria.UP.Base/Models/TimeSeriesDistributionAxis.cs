/*
 * Linear (0, default), Log or SqrRoot scale for a distribution axis.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TimeSeriesDistributionAxis
    {
        Linear,
        Log,
        SqrRoot
    }
}
