/*
 * Include (0, the default) or Exclude (1) switch for additional info.
 */
namespace Quavoria.UP.Base.Models
{
    public enum AdditionalInfo
    {
        Include = 0,

        Exclude = 1
    }
}
