/*
 * Holds a snapshot of the latest login-log entry, change-log entry and backup time, and tells
 * whether this snapshot is newer than another.
 */
using Quavoria.UP.Base.Database.Models;
using System;

namespace Quavoria.UP.Base.Database.Models
{
    public class ChangeNotificationObject
    {
        public DbChangeLogEntry ChangeLogEntry { get; set; }

        public DbLogEntry LogEntry { get; set; }

        public DateTime BackupTime { get; set; }

        public ChangeNotificationObject()
        {
        }

        public ChangeNotificationObject(DbChangeLogEntry changeLogEntry, DbLogEntry logEntry, DateTime backupTime)
        {
            ChangeLogEntry = changeLogEntry;
            LogEntry = logEntry;
            BackupTime = backupTime;
        }
        /// <summary>
        /// Returns true if any part is newer than in cno: a higher log Id, the same log Id with a
        /// changed IsLoggedOut, a higher change-log Id, or a later BackupTime. A null cno gives
        /// false, and a part is skipped when cno's entry is null. For example, if both logs have Id
        /// 7 and only this one is logged out, the result is true. When cno has an entry, this
        /// object must have one too.
        /// </summary>
        public bool Check4Changes(ChangeNotificationObject cno)
        {
            bool result = false;

            if (cno == null)
                return result;

            if (cno.LogEntry != null)
            {
                if (LogEntry.Id > cno.LogEntry.Id)
                {
                    result = true;
                }
                else if (LogEntry.Id == cno.LogEntry.Id)
                {
                    if (LogEntry.IsLoggedOut != cno.LogEntry.IsLoggedOut)
                    {
                        result = true;
                    }
                }
            }

            if (cno.ChangeLogEntry != null)
            {
                if (ChangeLogEntry.Id > cno.ChangeLogEntry.Id)
                {
                    result = true;
                }
            }

            if (BackupTime > cno.BackupTime)
            {
                result = true;
            }

            return result;
        }
    }
}
