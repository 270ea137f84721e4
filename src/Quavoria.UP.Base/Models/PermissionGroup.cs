/*
 * Viewers, Editors and Admins as 0 to 2; Viewers is the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum PermissionGroup
    {
        Viewers,
        Editors,
        Admins
    }
}
