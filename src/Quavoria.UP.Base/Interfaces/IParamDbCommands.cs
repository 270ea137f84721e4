/*
 * Extends IDbCommands with edit-session and change-log operations, each given the IDbManager it
 * works through. It covers login, logout and login reset, edit-status checks for one user or all
 * users, and DML checks for a set of tables. It also logs commands by transaction id and command
 * index, and reads the last login, last change and last backup time.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using System;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IParamDbCommands : IDbCommands
    {
        #region Public Methods

        List<SqlDmlOperation> CheckDmlOperationStats(IDbManager dbManager, ThematicModel tm, List<DatabaseTable> databaseTables, SqlCommandType commandType);
        DbEditStatus CheckEditStatus4User(IDbManager dbManager, string user);
        DbEditStatus CheckEditStatus4All(IDbManager dbManager);
        DbLogEntry GetLastLogin(IDbManager dbManager);
        DbLogin Login(IDbManager dbManager, string user);
        DbLogin Logout(IDbManager dbManager, string user);
        bool ResetLogin(IDbManager dbManager);
        bool LogSqlCommand(IDbManager dbManager, string user, int transactionId, int commandIndex, DateTime start, DateTime stop, bool isRestored = false, object sqlConnection = null);
        /// <summary>
        /// Takes a TimeSpan where LogSqlCommand takes start and stop times. It shares
        /// LogSqlCommand's commandIndex and optional sqlConnection.
        /// </summary>
        bool UpdateLastChangeLogCommand(IDbManager dbManager, int commandIndex, TimeSpan duration, object sqlConnection = null);
        DbChangeLogEntry GetLastChange(IDbManager dbManager);
        DateTime GetLastBackupTime(IDbManager dbManager, string databaseName);

        #endregion
    }
}
