/*
 * Sort keys for reject messages; Time is 0 and the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum RejectMessagesSort
    {
        Time,
        Serial, 
        Bench,
        Type, 
        BaseType,
        FirstError
    }
}
