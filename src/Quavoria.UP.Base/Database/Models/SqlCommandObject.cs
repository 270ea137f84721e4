/*
 * Bundles a command text with its table, command type, message, backup command text, an integer
 * result, an update column and value, two object slots, a timeout and a readable command text.
 */
namespace Quavoria.UP.Base.Database.Models
{
    public class SqlCommandObject
    {
        public string Table { get; set; }
        public SqlCommandType CommandType { get; set; }
        public string Message { get; set; }
        public string Command { get; set; }
        public string BackupCmd { get; set; }
        public int Result { get; set; }
        public string UpdateColumn { get; set; }
        public object UpdateValue { get; set; }
        public object CommandingObject { get; set; }
        public object IdentifierObject { get; set; }
        public int CommandTimeout { get; set; }
        public string ReadableCommand { get; set; }

        public SqlCommandObject()
        {

        }
        /// <summary>
        /// Omitted arguments give a 360 timeout, a zero result, an empty readable command and null
        /// for the rest. The parameterless constructor instead leaves the timeout at 0 and the
        /// readable command null.
        /// </summary>
        public SqlCommandObject(string table, SqlCommandType commandType, string message, string command, string backupCommand = null, int result = 0,
                                string updateColumn = null, object updateValue = null, object commandingObject = null, object identifierObject = null, int commandTimeout = 360, string readableCommand = "")
        {
            Table = table;
            CommandType = commandType;
            Message = message;
            Command = command;
            BackupCmd = backupCommand;
            Result = result;
            UpdateColumn = updateColumn;
            UpdateValue = updateValue;
            CommandingObject = commandingObject;
            IdentifierObject = identifierObject;
            CommandTimeout = commandTimeout;
            ReadableCommand = readableCommand;
        }
    }
}
