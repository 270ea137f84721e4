/*
 * Holds one change-log record: its Id, when the change ran and how long it took, the user and
 * table, the command type and number of affected rows. It also holds update and restore command
 * texts, a readable command text, and success and restored flags. ChangeNotificationObject treats
 * a higher Id as a newer change.
 */
using System;

namespace Quavoria.UP.Base.Database.Models
{
    public class DbChangeLogEntry
    {
        public int Id { get; set; }
        public DateTime TimeOfChange { get; set; }
        public TimeSpan Duration { get; set; }
        public string User { get; set; }
        public string TableName { get; set; }
        public SqlCommandType CommandType { get; set; }
        public int AffectedRows { get; set; }
        public string UpdateCmd { get; set; }
        public string RestoreCmd { get; set; }
        public bool Success { get; set; }
        public bool IsRestored { get; set; }
        public string ReadableCmd { get; set; }

        public DbChangeLogEntry()
        { }

        /// <summary>
        /// Takes all twelve properties in declaration order.
        /// </summary>
        public DbChangeLogEntry(int id, DateTime timeOfChange, TimeSpan duration, string user, string tableName, SqlCommandType commandType, int affectedRows, string updateCmd, string restoreCmd, bool success, bool isRestored, string readableCmd)
        {
            this.Id = id;
            this.TimeOfChange = timeOfChange;
            this.Duration = duration;
            this.User = user;
            this.TableName = tableName;
            this.CommandType = commandType;
            this.AffectedRows = affectedRows;
            this.UpdateCmd = updateCmd;
            this.RestoreCmd = restoreCmd;
            this.Success = success;
            this.IsRestored = isRestored;
            this.ReadableCmd = readableCmd;
        }

    }
}
