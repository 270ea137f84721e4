/*
 * Backup mode of a thematic model: None (0, default), set, or restore.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ThematicModelSerialization
    {
        None = 0,

        SetBackup = 1,

        RestoreBackup = 2
    }
}
