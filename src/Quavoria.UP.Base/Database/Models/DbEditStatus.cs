/*
 * Pairs a DbChangeStatus value with an error message; the parameterless constructor leaves both at
 * their defaults.
 */
namespace Quavoria.UP.Base.Database.Models
{
    public class DbEditStatus
    {
        public DbChangeStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public DbEditStatus()
        {
        }

        public DbEditStatus(DbChangeStatus status, string errorMessage)
        {
            Status = status;
            ErrorMessage = errorMessage;
        }
    }
}
