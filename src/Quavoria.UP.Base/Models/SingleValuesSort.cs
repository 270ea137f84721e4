/*
 * Sort keys for single values; ValueDescriptor is 0 and the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum SingleValuesSort
    {
        ValueDescriptor,
        Time,
        Serial,
        Bench,
        Type,
        BaseType,
        Value,
        Limit,
        Result,
        ProductionTime
    }
}
