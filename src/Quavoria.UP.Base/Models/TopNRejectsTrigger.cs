/*
 * Trigger source: RejectMessages (0, default) or TopNErrors (1), with explicit values.
 */
namespace Quavoria.UP.Base.Models
{
    public enum TopNRejectsTrigger
    {
        RejectMessages = 0,

        TopNErrors = 1
    }
}
