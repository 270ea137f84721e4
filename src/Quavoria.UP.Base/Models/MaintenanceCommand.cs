/*
 * Two maintenance commands, Stop (0, the default) and Reload.
 */
namespace Quavoria.UP.Base.Models
{
    public enum MaintenanceCommand
    {
        Stop,
        Reload
    }
}
