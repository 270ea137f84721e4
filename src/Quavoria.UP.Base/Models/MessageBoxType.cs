/*
 * Button sets for a message box; Ok is 0 and the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum MessageBoxType
    {
        Ok,
        OkCancel
    }
}
