/*
 * Boxplot sort order, by Descriptor (0, default) or Count.
 */
namespace Quavoria.UP.Base.Models
{
    public enum SingleValuesBoxplotSort
    {
        Descriptor,
        Count
    }
}
