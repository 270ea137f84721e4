/*
 * Carries a success flag and an error message text.
 */
namespace Quavoria.UP.Base.Database.Models
{
    public class DbInfo
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }

        public DbInfo()
        {
        }
    }
}
