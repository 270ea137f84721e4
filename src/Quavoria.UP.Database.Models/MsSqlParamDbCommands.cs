using Quavoria.UP.Base;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using System;
using System.Collections.Generic;
using System.Data;

namespace Quavoria.UP.Database.Models
{
    /// <summary>
    /// A database commands class for interaction with MS SQL.
    /// </summary>
    public class MsSqlParamDbCommands : MsSqlDbCommands, IParamDbCommands
    {
        /// <summary>
        /// Constructor of the MsSqlParamDbCommands class.
        /// </summary>
        public MsSqlParamDbCommands() { }

        /// <summary>
        /// Gets the dml operation stats for a given thematic model and database tables.
        /// </summary>
        /// <returns>An empty list of dml operations.</returns>
        public List<SqlDmlOperation> CheckDmlOperationStats(IDbManager dbManager, 
            ThematicModel tm, List<DatabaseTable> databaseTables, SqlCommandType commandType)
        {
            // No query is run, so the caller always gets an empty list, whatever tables or command
            // type it passes.
            return new List<SqlDmlOperation>();
        }

        /// <summary>
        /// Gets the edit status for a user.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="user">The user to get the edit status.</param>
        /// <returns>Whether the database has been edited since the last login of the user.</returns>
        public DbEditStatus CheckEditStatus4User(IDbManager dbManager, string user)
        {
            DbEditStatus _status = new DbEditStatus();

            try 
            {
                // The change count covers edits since this user's newest open login. If the user
                // has no open login, the subquery yields NULL, no row compares true, and the count
                // is 0, so the result is NotChanged.
                string _mainCommand = "SELECT COUNT(Id) FROM DatabaseChangeLog " +
                    "WHERE TimeOfChange >= (SELECT MAX(LoginTime) FROM DatabaseLog " +
                    "WHERE LoginUser = @user AND LoggedOut = 0)";

                // The parameter is queued on the manager before the execute call, so it must be
                // added first for the query to see @user.
                dbManager.AddParameterWithValueAndType("@user", SqlDbType.NVarChar, user, ParameterDirection.Input);
                // Any count above zero is enough to mark the database as edited. The timeout of
                // 360 is handed through unchanged.
                if (dbManager.ExecuteScalar(_mainCommand, 360) > 0) 
                {
                    _status.Status = DbChangeStatus.Changed;
                }
                else
                {
                    _status.Status = DbChangeStatus.NotChanged;
                }
            }
            catch (Exception _e) 
            {
                // Failures are not rethrown. The caller has to check for Indeterminate and read
                // ErrorMessage.
                _status.ErrorMessage = _e.Message;
                _status.Status = DbChangeStatus.Indeterminate;
            }

            return _status;
        }

        /// <summary>
        /// Gets the edit status from start of the last login.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <returns>Whether the database has been edited since the last login.</returns>
        public DbEditStatus CheckEditStatus4All(IDbManager dbManager)
        {
            DbEditStatus _status = new DbEditStatus();

            try
            {
                // Same rule as the per-user check, but across every open login. With no open login
                // at all, MAX is NULL and the count is 0.
                string _mainCommand = "SELECT COUNT(Id) FROM DatabaseChangeLog " +
                    "WHERE TimeOfChange >= (SELECT MAX(LoginTime) FROM DatabaseLog " +
                    "WHERE LoggedOut = 0)";

                if (dbManager.ExecuteScalar(_mainCommand, 360) > 0)
                {
                    _status.Status = DbChangeStatus.Changed;
                }
                else
                {
                    _status.Status = DbChangeStatus.NotChanged;
                }
            }
            catch (Exception _e)
            {
                _status.ErrorMessage = _e.Message;
                _status.Status = DbChangeStatus.Indeterminate;
            }

            return _status;
        }

        /// <summary>
        /// Gets the last login information.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <returns>The last login information.</returns>
        public DbLogEntry GetLastLogin(IDbManager dbManager)
        {
            DbLogEntry _lastLogin = new DbLogEntry();
            try
            {
                // Reads only the row with the highest Id, so "last" means last inserted, not the
                // latest LoginTime.
                string _mainCommand = "SELECT * FROM DatabaseLog WHERE Id = (SELECT MAX(Id) FROM DatabaseLog)";

                DataTable _dataTable = dbManager.GetDataTable("DatabaseLog", _mainCommand, 360);
                // With an empty table, the default DbLogEntry comes back unchanged. Each column is
                // copied only when it is not NULL.
                if (_dataTable.Rows.Count > 0)
                {
                    foreach (DataRow _row in _dataTable.Rows)
                    {
                        if (_row["LoginTime"] != DBNull.Value) { _lastLogin.LoginTime = Convert.ToDateTime(_row["LoginTime"]); }
                        if (_row["LogoutTime"] != DBNull.Value) { _lastLogin.LogoutTime = Convert.ToDateTime(_row["LogoutTime"]); }
                        if (_row["LoginUser"] != DBNull.Value) { _lastLogin.LoginUser = _row["LoginUser"].ToString(); }
                        if (_row["LoggedOut"] != DBNull.Value) { _lastLogin.IsLoggedOut = Convert.ToBoolean(_row["LoggedOut"]); }
                    }
                }
            }
            catch (Exception _e)
            {
                // Unlike the edit checks, this method throws and keeps only the inner message.
                throw new Exception("The login status could not be determined: " + _e.Message);
            }

            return _lastLogin;
        }

        /// <summary>
        /// Logs a user into a database (Inserts the previously defined SQL command into the database).
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="user">The user which will log in.</param>
        /// <returns>A DbLogin object which tells whether the login was successful and in case of a successful login also a login time stamp.</returns>
        public DbLogin Login(IDbManager dbManager, string user)
        {
            // The constructor argument differs from Logout's false. Success is still set
            // explicitly below.
            DbLogin _db = new DbLogin(true);

            try
            {
                // Times are stored in UTC, and the edit checks compare TimeOfChange against this
                // value.
                DateTime _logTime = DateTime.Now.ToUniversalTime();

                // LogoutTime starts as NULL and LoggedOut as 0. This open row is what the edit
                // checks and Logout look for.
                string _values = "@loginTime,";
                _values += "NULL,";
                _values += "@loginUser,";
                _values += "0";

                string _mainCommand = "INSERT INTO DatabaseLog " +
                    "([LoginTime], [LogoutTime], [LoginUser], [LoggedOut]) " +
                    " VALUES (" + _values + ")";

                dbManager.AddParameterWithValueAndType("@loginTime", SqlDbType.DateTime, _logTime, ParameterDirection.Input);
                // A null user is stored as SQL NULL. That row can never match the per-user edit
                // check or a per-user logout.
                dbManager.AddParameterWithValueAndType("@loginUser", SqlDbType.NVarChar, (object)user ?? DBNull.Value, ParameterDirection.Input);
                if (dbManager.ExecuteNonQuery(_mainCommand, null, 360) > 0)
                {
                    _db.Success = true;
                    // This reads the clock again, so the returned LoginTime can be slightly later
                    // than the stored @loginTime.
                    _db.LoginTime = DateTime.Now.ToUniversalTime();
                }
                else
                {
                    _db.ErrorMessage = "Insert into the DatabaseLog failed.";
                }
            }
            catch (Exception _e)
            {
                _db.ErrorMessage = _e.Message;
            }

            return _db;
        }

        /// <summary>
        /// Logs out a user of the database (Inserts the previously defined SQL command into the database).
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="user">The user who will be logged out.</param>
        /// <returns>A DbLogin object which tells whether the logout was successful or not.</returns>
        public DbLogin Logout(IDbManager dbManager, string user = "")
        {
            DbLogin _db = new DbLogin(false);

            try
            {
                DateTime _logTime = DateTime.Now.ToUniversalTime();
                // With no user given, every open login row is closed, not just one.
                string _caseStatement = "WHERE LoggedOut = 0";
                if (!string.IsNullOrEmpty(user))
                {
                    _caseStatement = "WHERE [LoginUser] = @logoutUser AND LoggedOut = 0";
                    // The user parameter is added before @logoutTime. Both must be queued before
                    // ExecuteNonQuery.
                    dbManager.AddParameterWithValueAndType("@logoutUser", SqlDbType.NVarChar, user, ParameterDirection.Input);
                }
                string _mainCommand = "UPDATE DatabaseLog " +
                    "SET LoggedOut = 1, LogoutTime = @logoutTime " + _caseStatement;

                dbManager.AddParameterWithValueAndType("@logoutTime", SqlDbType.DateTime, _logTime, ParameterDirection.Input);
                // Zero affected rows means nothing was open, and this is reported as a failure,
                // not an exception.
                if (dbManager.ExecuteNonQuery(_mainCommand, null, 360) > 0)
                {
                    _db.Success = true;
                    _db.LogoutTime = _logTime;
                }
                else
                {
                    _db.ErrorMessage = "No user currently logged into the database which could be logged out.";
                }
            }
            catch (Exception _e)
            {
                _db.ErrorMessage = _e.Message;
            }

            return _db;
        }

        /// <summary>
        /// Resets the connection to loggedOut if login was not successfull and connection is open
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        public bool ResetLogin(IDbManager dbManager)
        {
            bool _success = false;
            try
            {
                // Closes every open login of every user, and LogoutTime stays NULL.
                string _mainCommand = "UPDATE DatabaseLog SET LoggedOut = 1 WHERE LoggedOut = 0";

                dbManager.ExecuteNonQuery(_mainCommand, null, 360);

                _success = true;
            }
            catch (Exception) { }

            return _success;
        }

        /// <summary>
        /// Logs a change to the DatabaseChangeLog table.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="user">The user that made the change(s) and therefore transactionId.</param>
        /// <param name="transactionId">The id of the transaction.</param>
        /// <param name="commandIndex">The index of the command.</param>
        /// <param name="start">The start time of the command execution.</param>
        /// <param name="stop">The stop time of the command execution.</param>
        /// <param name="isRestored">A boolean value which indicates whether the change was an restore change or not.</param>
        /// <param name="sqlConnection">If an existing sql connection should be used for the query else leave null.</param>
        public bool LogSqlCommand(IDbManager dbManager, string user, int transactionId, int commandIndex, DateTime start, DateTime stop, bool isRestored = false, object sqlConnection = null)
        {
            string _mainCommand = "INSERT INTO DatabaseChangeLog " +
                "([TransactionId], [TimeOfChange], [Duration], [LoginUser], [TableName], [CommandType], [AffectedRows], [UpdateCmd], [RestoreCmd], [Success], [IsRestored], [ReadableCmd]) " +
                    "VALUES " +
                    "((SELECT CASE WHEN MAX(TransactionId) IS NULL THEN 0 ELSE MAX(TransactionId) END FROM DatabaseChangeLog) + @transId" +
                        ",@time" +
                        ",@duration" +
                        ",@user" +
                        ",@table" +
                        ",@commandType" +
                        ",@affectedRows" +
                        ",@changeCmd" +
                        ",@restoreCmd" +
                        ",@success" +
                        ",@isRestored" +
                        ",@readableCmd)";

            dbManager.AddParameterWithValueAndType("@transId", SqlDbType.Int, transactionId, ParameterDirection.Input);
            // TimeOfChange is the insert time in UTC, not the start argument.
            dbManager.AddParameterWithValueAndType("@time", SqlDbType.DateTime, DateTime.Now.ToUniversalTime(), ParameterDirection.Input);
            // The duration goes to a SQL time column, so it must be non-negative and under 24
            // hours.
            dbManager.AddParameterWithValueAndType("@duration", SqlDbType.Time, stop.Subtract(start), ParameterDirection.Input);
            // The logged user is the OS account name, and the user argument is not used here.
            dbManager.AddParameterWithValueAndType("@user", SqlDbType.NVarChar, Environment.UserName, ParameterDirection.Input);
            // commandIndex must be a valid index into SqlCommandObjects, or these lookups throw.
            dbManager.AddParameterWithValueAndType("@table", SqlDbType.NVarChar, dbManager.SqlCommandObjects[commandIndex].Table, ParameterDirection.Input);
            dbManager.AddParameterWithValueAndType("@commandType", SqlDbType.NVarChar, dbManager.SqlCommandObjects[commandIndex].CommandType, ParameterDirection.Input);
            dbManager.AddParameterWithValueAndType("@affectedRows", SqlDbType.Int, dbManager.SqlCommandObjects[commandIndex].Result, ParameterDirection.Input);
            dbManager.AddParameterWithValueAndType("@changeCmd", SqlDbType.NVarChar, dbManager.SqlCommandObjects[commandIndex].Command, ParameterDirection.Input);
            if (dbManager.SqlCommandObjects[commandIndex].BackupCmd != null) 
            {
                dbManager.AddParameterWithValueAndType("@restoreCmd", SqlDbType.NVarChar, dbManager.SqlCommandObjects[commandIndex].BackupCmd, ParameterDirection.Input);
            }
            else 
            {
                dbManager.AddParameterWithValueAndType("@restoreCmd", SqlDbType.NVarChar, DBNull.Value, ParameterDirection.Input);
            }
            // Success means at least one row was affected, so a command touching 0 rows is logged
            // as unsuccessful.
            if (dbManager.SqlCommandObjects[commandIndex].Result > 0) 
            {
                dbManager.AddParameterWithValueAndType("@success", SqlDbType.Bit, 1, ParameterDirection.Input);
            }
            else 
            {
                dbManager.AddParameterWithValueAndType("@success", SqlDbType.Bit, 0, ParameterDirection.Input);
            }
            if (isRestored) 
            {
                dbManager.AddParameterWithValueAndType("@isRestored", SqlDbType.Bit, 1, ParameterDirection.Input);
            }
            else 
            {
                dbManager.AddParameterWithValueAndType("@isRestored", SqlDbType.Bit, 0, ParameterDirection.Input);
            }
            if (dbManager.SqlCommandObjects[commandIndex].ReadableCommand != null)
            {
                dbManager.AddParameterWithValueAndType("@readableCmd", SqlDbType.NVarChar, dbManager.SqlCommandObjects[commandIndex].ReadableCommand, ParameterDirection.Input);
            }
            else
            {
                dbManager.AddParameterWithValue("@readableCmd", DBNull.Value, ParameterDirection.Input);
            }

            // The connection object is passed through so the log row can share the caller's
            // connection.
            if (dbManager.ExecuteNonQuery(_mainCommand, sqlConnection, 360) > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Targets the row with the highest Id, which assumes the row to update is the most recent
        /// insert on this table.
        /// </summary>
        public bool UpdateLastChangeLogCommand(IDbManager dbManager, int commandIndex, TimeSpan duration, object sqlConnection = null)
        {
            string _mainCommand = "UPDATE DatabaseChangeLog SET " +
                "Duration = @duration, AffectedRows = @affectedRows, Success = @success " +
                "WHERE Id = (SELECT MAX(Id) FROM DatabaseChangeLog)";

            dbManager.AddParameterWithValueAndType("@duration", SqlDbType.Time, duration, ParameterDirection.Input);
            dbManager.AddParameterWithValueAndType("@affectedRows", SqlDbType.Int, dbManager.SqlCommandObjects[commandIndex].Result, ParameterDirection.Input);
            if (dbManager.SqlCommandObjects[commandIndex].Result > 0)
            {
                dbManager.AddParameterWithValueAndType("@success", SqlDbType.Bit, 1, ParameterDirection.Input);
            }
            else
            {
                dbManager.AddParameterWithValueAndType("@success", SqlDbType.Bit, 0, ParameterDirection.Input);
            }

            if (dbManager.ExecuteNonQuery(_mainCommand, sqlConnection, 360) > 0)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Gets informations about the last change.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <returns>The DbChangeLogEntry including all relevant information about the last change.</returns>
        public DbChangeLogEntry GetLastChange(IDbManager dbManager)
        {
            // Reads the change log row with the highest Id. An empty table yields a default entry.
            string _mainCommand = "SELECT * FROM DatabaseChangeLog WHERE Id = (SELECT MAX(Id) FROM DatabaseChangeLog)";

            DataTable _dataTable = dbManager.GetDataTable("DatabaseChangeLog", _mainCommand, 360);

            DbChangeLogEntry _lastChange = new DbChangeLogEntry();
            if (_dataTable.Rows.Count == 1)
            {
                foreach (DataRow _row in _dataTable.Rows)
                {
                    if (_row["Id"] != DBNull.Value) { _lastChange.Id = Convert.ToInt32(_row["Id"]); }
                    if (_row["TimeOfChange"] != DBNull.Value) { _lastChange.TimeOfChange = (DateTime)_row["TimeOfChange"]; }
                    if (_row["LoginUser"] != DBNull.Value) { _lastChange.User = _row["LoginUser"].ToString(); }
                    if (_row["TableName"] != DBNull.Value) { _lastChange.TableName = _row["TableName"].ToString(); }
                    if (_row["CommandType"] != DBNull.Value) 
                    { 
                        // Enum.Parse throws if the stored text is not an SqlCommandType member
                        // name.
                        _lastChange.CommandType = (SqlCommandType)Enum.Parse(typeof(SqlCommandType), _row["CommandType"].ToString()); 
                    }
                    if (_row["AffectedRows"] != DBNull.Value) { _lastChange.AffectedRows = Convert.ToInt32(_row["AffectedRows"]); }
                    if (_row["UpdateCmd"] != DBNull.Value) { _lastChange.UpdateCmd = _row["UpdateCmd"].ToString(); }
                    if (_row["RestoreCmd"] != DBNull.Value) { _lastChange.RestoreCmd = _row["RestoreCmd"].ToString(); }
                    // Direct casts assume bit columns. Any other type throws InvalidCastException.
                    if (_row["Success"] != DBNull.Value) { _lastChange.Success = (bool)_row["Success"]; }
                    if (_row["IsRestored"] != DBNull.Value) { _lastChange.IsRestored = (bool)_row["IsRestored"]; }
                    if (_row["ReadableCmd"] != DBNull.Value) { _lastChange.ReadableCmd = _row["ReadableCmd"].ToString(); }
                }
            }

            return _lastChange;
        }

        /// <summary>
        /// Gets the last backup time for the given database.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="databaseName">The database name.</param>
        /// <returns>The last backup time for a database as a DateTime object. If there is no backup such a DateTime object with default values is returned.</returns>
        public DateTime GetLastBackupTime(IDbManager dbManager, string databaseName)
        {
            // Backup history comes from msdb, so the login needs read access there. The outer
            // SELECT always returns one row, with NULL when there is no backup or no such
            // database.
            string _mainCommand = "SELECT (SELECT max(bus.backup_finish_date) FROM sys.databases db LEFT JOIN msdb.dbo.backupset " +
                "bus ON bus.database_name = db.name WHERE db.name = @databaseName) AS LastBackupTime";

            dbManager.AddParameterWithValueAndType("@databaseName", SqlDbType.NVarChar, (object)databaseName ?? DBNull.Value, ParameterDirection.Input);
                               
            DateTime _time;
            _time = new DateTime();

            object _result = dbManager.ExecuteScalarReturnObject(_mainCommand, 360);
            // A NULL result leaves DateTime.MinValue, as documented.
            if (_result != DBNull.Value) 
            {
                _time = (DateTime)_result;
            }

            return _time;
        }
    }
}
