/*
 * Include (0, default) or Exclude (1), the shape AdditionalInfo also uses.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ErrorGroups
    {
        Include = 0,
        
        Exclude = 1
    }
}
