/*
 * Three-state change flag: not changed, changed, or undetermined.
 */
namespace Quavoria.UP.Base.Database.Models
{
    public enum DbChangeStatus
    {
        NotChanged,
        Changed,
        Indeterminate
    }
}
