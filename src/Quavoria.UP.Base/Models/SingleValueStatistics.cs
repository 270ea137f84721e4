/*
 * Kind held by ISingleValueStatistics.StatisticsType; Unspecified (0) is the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum SingleValueStatistics
    {
        Unspecified = 0,
        Table = 1,
        Boxplot = 2,
        TimeSeries = 3
    }
}
