/*
 * Distribution model choice; Gauss is 0 and the default, TwoSidedGauss is 1.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TimeSeriesDistributionModel
    {
        Gauss,
        TwoSidedGauss
    }
}
