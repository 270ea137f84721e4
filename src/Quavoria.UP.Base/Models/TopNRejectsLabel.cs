/*
 * Label style for top-N rejects; Count is 0 and the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TopNRejectsLabel
    {
        Count,
        Percent,
        Category
    }
}
