/*
 * Ten extra curve slots; each CurveN has value N minus 1, e.g. Curve10 is 9.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TimeSeriesAdditionalCurve
    {
        Curve1 = 0,
        Curve2 = 1,
        Curve3 = 2,
        Curve4 = 3,
        Curve5 = 4,
        Curve6 = 5,
        Curve7 = 6,
        Curve8 = 7,
        Curve9 = 8,
        Curve10 = 9
    }
}
