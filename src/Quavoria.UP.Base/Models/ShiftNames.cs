/*
 * Include (0, default) or Exclude (1) switch for shift names.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ShiftNames
    {
        Include = 0,

        Exclude = 1
    }
}
