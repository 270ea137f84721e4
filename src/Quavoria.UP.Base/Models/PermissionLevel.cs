/*
 * Allow is 0, so an unset level reads as Allow, not Deny.
 */
namespace Quavoria.UP.Base.Models
{
    public enum PermissionLevel
    {
        Allow,
        Deny
    }
}
