/*
 * Include (0, default) or Exclude (1) switch for reference units.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ReferenceUnits
    {
        Include = 0,
        
        Exclude = 1
    }
}
