/*
 * Four admin areas; ShiftTimes is 0, so it is the default value.
 */
namespace Quavoria.UP.Base.Models
{
    public enum PalAdmin
    {
        ShiftTimes,
        ErrorGroups,
        ReferenceSerials,
        ReferenceTypes
    }
}
