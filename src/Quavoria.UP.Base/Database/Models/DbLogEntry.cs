/*
 * Holds one login-log record: its Id, login and logout times, the user name and an IsLoggedOut
 * flag. ChangeNotificationObject compares entries by Id and IsLoggedOut.
 */
using System;

namespace Quavoria.UP.Base.Database.Models
{
    public class DbLogEntry
    {
        public int Id { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LogoutTime { get; set; }
        public string LoginUser { get; set; }
        public bool IsLoggedOut { get; set; }

        public DbLogEntry()
        {
        }
        public DbLogEntry(int id, DateTime loginTime, DateTime logoutTime, string loginUser, bool isLoggedOut)
        {
            this.Id = id;
            this.LoginTime = loginTime;
            this.LogoutTime = logoutTime;
            this.LoginUser = loginUser;
            this.IsLoggedOut = isLoggedOut;
        }
    }
}
