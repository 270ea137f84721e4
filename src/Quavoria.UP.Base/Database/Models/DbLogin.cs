/*
 * Carries a success flag, restored and backed-up flags, a login-or-logout flag, login and logout
 * times and an error message.
 */
using System;

namespace Quavoria.UP.Base.Database.Models
{
    public class DbLogin
    {
        public bool Success { get; set; }
        public bool DatabaseRestored { get; set; }
        public bool DatabaseBackedup { get; set; }
        public bool LoginOrOut { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime LogoutTime { get; set; }
        public string ErrorMessage { get; set; }
        public DbLogin()
        {
        }

        /// <summary>
        /// Sets only LoginOrOut; the other properties keep their defaults.
        /// </summary>
        public DbLogin(bool loginOrOut)
        {
            LoginOrOut = loginOrOut;
        }
    }
}
