/*
 * Axis kinds for a time series; Index (0) is the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TimeSeriesAxisType
    {
        Index,
        IndexTime,
        Time,
        ProdTime
    }
}
