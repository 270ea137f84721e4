/*
 * Declares a user: name, group list, a read-only SecureString password and a switch for default
 * credentials.
 */
using Quavoria.UP.Base.Models;
using System.Collections.Generic;
using System.Security;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IUser
    {
        #region Public Methods
        string GetUserName();
        List<string> GetUserGroups();
        #endregion

        #region Public Properties

        SecureString Password { get; }
        bool UseDefaultCredentials { get; set; }

        #endregion
    }
}
