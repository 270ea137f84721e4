/*
 * Include (0, default) or Exclude (1) switch, same shape as ErrorGroups.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ErrorCategories
    {
        Include = 0,
        
        Exclude = 1
    }
}
