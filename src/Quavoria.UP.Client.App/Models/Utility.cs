/*
 * Writes a message and a stack trace as one entry in the Windows Application event log with
 * 'Application' as the source; any failure, such as missing rights to the log, is caught and
 * ignored.
 */
using System;
using System.Diagnostics;

namespace Quavoria.UP.Client.App.Models
{
    static class Utility
    {
        
        public static void WriteToEventViewer(string message, string errorStackTrace, EventLogEntryType entryType)
        {
            try
            {
                using (EventLog eventLog = new EventLog("Application"))
                {
                    eventLog.Source = "Application";
                    var sErrorMessage=string.Format("Exception: {0} \n\nStack: {1}", message,errorStackTrace);
                    eventLog.WriteEntry(sErrorMessage, entryType);
                }

            }
            catch (Exception)
            {


            }
        }
    }
}
