/*
 * Reads GrexBase table names for an instrument and runs SQL script files against SQL Server.
 * RunSqlScript sends a whole file as one command. The ExecuteScript methods read the file in code
 * page 1252, set the connection's ApplicationName to the file name and pass the reader to
 * ExecuteSqlCommandsFromSqlScript. That method takes GO-separated batches from GetNextCommand,
 * runs them through InjectParameters when replacements are given and executes them in turn on one
 * open connection. Every script runner attaches con_InfoMessage, so server messages reach the user
 * through UiMessage, prefixed with the database and application name.
 */
using Quavoria.Project;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;

namespace Quavoria.UP.Base.Database
{
    public static class DbUtility
    {
        #region methodes extracted from Db Manager

        #region methodes for table Grex

        /// <summary>
        /// Get all names of a group of GrexBase tables depending on instrument
        /// </summary>
        /// <param name="grexBaseGroupId">GrexBaseGroupId in table GrexBase</param>
        /// <param name="instrumentId">INT - UniquePhysicalID</param>
        /// <returns></returns>
        public static List<string> GetGrexTableNames(Interfaces.IDbManager databaseManager, int grexBaseGroupId, int instrumentId)
        {
            
            List<string> names = new List<string>();
            // The group and instrument ids are written into the text as integers. ORDER BY
            // IsLimitTable DESC puts limit tables first, so their names head the returned list.
            string command = $@"SELECT [Name] FROM [GrexBase] gb 
                           INNER JOIN GrexBaseInstrument gbi ON gb.Id = gbi.GrexBaseId
                           WHERE gb.GrexBaseGroupId = {grexBaseGroupId} AND gbi.InstrumentId = {instrumentId} ORDER BY gb.IsLimitTable DESC";
            DataTable table = databaseManager.GetDataTable("Grex", command, 360, true, true);

            foreach (DataRow row in table.Rows)
            {
                // Only the first column is read, and rows whose Name is NULL are skipped, so the
                // list can be shorter than the row count.
                if (row[0] != DBNull.Value)
                {
                    names.Add(row[0].ToString());
                }
            }

            return names;
        }

        #endregion

        /// <summary>
        /// This event reacts when a print statement is issued inside a MS-SQL script
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void con_InfoMessage(object obj, Microsoft.Data.SqlClient.SqlInfoMessageEventArgs e)
        {
            // The sender is the connection that raised the event; in this class the handler is
            // only attached to SqlConnection objects, which the cast relies on.
            string database = ((Microsoft.Data.SqlClient.SqlConnection)obj).Database;
            Microsoft.Data.SqlClient.SqlConnectionStringBuilder builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(((Microsoft.Data.SqlClient.SqlConnection)obj).ConnectionString);
            // For the ExecuteScript methods this is the script file name set on the builder, so a
            // message reads like "MyDb: CreateTables: text". For RunSqlScript it is whatever the
            // connection string carried.
            string application = builder["ApplicationName"].ToString();
            string msg = database + ": " + application + ": " + e.Message;
            // Only the first error's Class decides the kind. Above 10 is shown as an error; these
            // arrive here instead of as exceptions because FireInfoMessageEventOnUserErrors is
            // set. Class 5 is not shown, and every other class, such as the class 0 of PRINT
            // output, is shown as info.
            if (e.Errors[0].Class > 10)
            {
                UiMessage.Display(msg, UiMessage.eType.Error);
            }
            else if (e.Errors[0].Class != 5)
            {
                UiMessage.Display(msg, UiMessage.eType.Info);
            }

        }

        /// <summary>
        /// Runs the whole file as one command with a 1800-second (30-minute) timeout. Unlike
        /// ExecuteScript, it does not split on GO lines, reads the file with OpenText's UTF-8
        /// rather than code page 1252, and leaves ApplicationName as given. Errors are shown, not
        /// thrown.
        /// </summary>
        public static void RunSqlScript(string conString, string path)
        {
            Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(conString);
            connection.InfoMessage += new Microsoft.Data.SqlClient.SqlInfoMessageEventHandler(con_InfoMessage);
            // With this set, server errors of severity up to 16 raise InfoMessage instead of
            // throwing, so the script keeps running past them and con_InfoMessage reports them.
            connection.FireInfoMessageEventOnUserErrors = true;
            Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand { Connection = connection, CommandTimeout = 1800 };

            try
            {
                FileInfo currentFileInfo = new FileInfo(path);
                string script = currentFileInfo.OpenText().ReadToEnd(); // read the script file and convert it to string
                command.CommandText = script;        // Set the SQL string as the command
                connection.Open();                   // Open the connection
                command.ExecuteNonQuery();           // execute the SQL string as a non-query
                connection.Close();
            }
            catch (Exception e)
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                UiMessage.Display(LangResources.LangResource.SqlMsgScriptError + filename + e.Message, UiMessage.eType.Error);
            }
            finally
            {
                // Closes the connection when an exception left it open; after a normal run it was
                // already closed in the try block.
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Read next command - for methode "ExecuteSqlCommandsFromSqlScript"
        /// </summary>
        /// <param name="sr">current StreamReader</param>
        /// <param name="sqlCommand">Reference to a StringBuilder</param>
        /// <returns></returns>
        private static bool GetNextCommand(StreamReader sr, StringBuilder sqlCommand)
        {
            // Returns true when a GO line ends the batch, or when text remains at the end of the
            // file without a closing GO.
            bool result = false;

            try
            {
                // The builder is reused across calls, so clearing it drops the previous batch
                // before the next one is read.
                sqlCommand.Length = 0; // set length to zero
                for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                {
                    line = line.Trim();
                    // Matched after trimming and case-sensitively, so "GO" with spaces around it
                    // ends a batch, but "go" or "GO 2" is kept as command text.
                    if (line == "GO")
                    {
                        result = true;
                        break;
                    }
                    else if (line != "")
                    {
                        // Blank lines are dropped and each kept line ends in CRLF. For example,
                        // the lines SELECT 1, an empty line and GO give the batch SELECT 1
                        // followed by CRLF.
                        sqlCommand.Append(line);
                        sqlCommand.Append("\r\n");
                    }
                }
                // Text at the end of the file with no closing GO still counts as a batch. A call
                // that reads only blank lines to the end returns false, which ends the caller's
                // loop.
                if (!result && sqlCommand.Length > 0)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                // A read error is swallowed. Result is still false at that point, so the caller
                // stops without running the partial batch.
                string errorMsg = e.ToString();
                errorMsg += ""; // dummy instruction - otherwise console says "e is assigned by never read"
            }

            return result;
        }

        /// <summary>
        /// Write all commands of a script stream into sql database (blocks separated by GO)
        /// </summary>
        /// <param name="sr">StreamReader</param>
        /// <param name="connection">The connection object</param>
        /// <param name="commandTimeOut">Timeout for query execution</param>
        private static void ExecuteSqlCommandsFromSqlScript(StreamReader sr, Microsoft.Data.SqlClient.SqlConnection connection, int commandTimeOut, SortedList<string, string> parameters = null)
        {
            StringBuilder sqlCommand = new StringBuilder();

            // Batches run in file order on the same open connection, so session state such as temp
            // tables and SET options carries over between them. An exception from ExecuteNonQuery
            // leaves the loop and skips the remaining batches.
            while (GetNextCommand(sr, sqlCommand))
            {
                string command = sqlCommand.ToString();
                if (parameters != null)
                {
                    // Replacements are made per batch after splitting, so a replacement value
                    // containing a GO line does not start a new batch.
                    command = InjectParameters(command, parameters);
                }
                DbCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(command, connection);
                cmd.CommandTimeout = commandTimeOut;
                cmd.ExecuteNonQuery();
            }

        }
        /// <summary>
        /// Same loop as the overload above, but it also attaches the given SqlParameter objects to
        /// every batch. ExecuteScriptDeleteDb calls this overload; the other ExecuteScript methods
        /// call the first.
        /// </summary>
        private static void ExecuteSqlCommandsFromSqlScript(StreamReader sr, Microsoft.Data.SqlClient.SqlConnection connection, int commandTimeOut , List<Microsoft.Data.SqlClient.SqlParameter> cmdParameters = null, SortedList<string, string> parameters = null)
        {
            StringBuilder sqlCommand = new StringBuilder();

            while (GetNextCommand(sr, sqlCommand))
            {
                string command = sqlCommand.ToString();
                if (parameters != null)
                {
                    command = InjectParameters(command, parameters);
                }
                Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(command, connection);
                if (cmdParameters != null)
                {
                    foreach (Microsoft.Data.SqlClient.SqlParameter para in cmdParameters)
                    {
                        cmd.Parameters.Add(para);
                    }
                }
                cmd.CommandTimeout = commandTimeOut;
                cmd.ExecuteNonQuery();
                // A SqlParameter can belong to only one command's collection at a time, so the
                // parameters are detached here before being added to the next batch's command.
                cmd.Parameters.Clear();
            }

        }

        /// <summary>
        /// Replaces each key with its value as plain, case-sensitive text, in the SortedList's key
        /// order.
        /// </summary>
        private static string InjectParameters(string Command, SortedList<string, string> parameters)
        {
            string ret = Command; //set the command to the return parameter
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                // Each replacement works on the result of the previous one, so order matters when
                // one key is a prefix of another. With @Db and @DbName, @Db sorts first and is
                // also replaced inside @DbName.
                ret = ret.Replace(parameter.Key, parameter.Value);
            }
            return ret;
        }

        /// <summary>
        /// Runs the file batch by batch with a 3600-second (one-hour) timeout per batch. Errors are
        /// shown through UiMessage and not passed to the caller.
        /// </summary>
        public static bool ExecuteScript(string conString, string path, SortedList<string, string> parameters = null)
        {
            StreamReader sr = null;
            Microsoft.Data.SqlClient.SqlConnection connection = null;
            try
            {
                string filename = Path.GetFileNameWithoutExtension(path);

                sr = new StreamReader(path, System.Text.Encoding.GetEncoding(1252)); //codepage 1252 = ANSI

                Microsoft.Data.SqlClient.SqlConnectionStringBuilder builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(conString);
                // For Scripts\CreateTables.sql the application name becomes CreateTables, which
                // con_InfoMessage puts in front of each message.
                builder["ApplicationName"] = filename;

                connection = new Microsoft.Data.SqlClient.SqlConnection(builder.ConnectionString);
                connection.InfoMessage += new Microsoft.Data.SqlClient.SqlInfoMessageEventHandler(con_InfoMessage);
                connection.FireInfoMessageEventOnUserErrors = true;

                connection.Open();
                
                // The SortedList argument binds to the first ExecuteSqlCommandsFromSqlScript
                // overload.
                ExecuteSqlCommandsFromSqlScript(sr, connection, 3600, parameters);
            }
            catch (Exception e)
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                UiMessage.Display("An error occurred trying to run the script '" + filename + "'" + e.Message, UiMessage.eType.Error);
            }
            finally
            {
                // Runs after both success and failure, closing the reader and any open connection.
                if (sr != null)
                {
                    sr.Close();
                }

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            return true;
        }


        /// <summary>
        /// Same as ExecuteScript, except that each batch may run for 36000 seconds (ten hours) and
        /// an error is rethrown after it is shown.
        /// </summary>
        public static bool ExecuteScriptShrinkDb(string conString, string path, SortedList<string, string> parameters = null)
        {
            StreamReader sr = null;
            Microsoft.Data.SqlClient.SqlConnection connection = null;
            try
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                Microsoft.Data.SqlClient.SqlConnectionStringBuilder builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(conString);
                builder["ApplicationName"] = filename;

                sr = new StreamReader(path, System.Text.Encoding.GetEncoding(1252)); //codepage 1252 = ANSI

                connection = new Microsoft.Data.SqlClient.SqlConnection(builder.ConnectionString);
                connection.InfoMessage += new Microsoft.Data.SqlClient.SqlInfoMessageEventHandler(con_InfoMessage);
                connection.FireInfoMessageEventOnUserErrors = true;

                connection.Open();

                ExecuteSqlCommandsFromSqlScript(sr, connection, 36000, parameters);
            }
            catch (Exception e)
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                UiMessage.Display("An error occurred trying to run the script '" + filename + "'" + e.Message, UiMessage.eType.Error);
                if (sr != null)
                {
                    sr.Close();
                }

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
                // Rethrown so the caller learns of the failure; the finally block still runs.
                throw e;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Like ExecuteScriptShrinkDb, but the given SqlParameter objects are also bound to every
        /// batch through the second ExecuteSqlCommandsFromSqlScript overload.
        /// </summary>
        public static bool ExecuteScriptDeleteDb(string conString, string path, List<Microsoft.Data.SqlClient.SqlParameter> cmdParameters = null,  SortedList<string, string> parameters = null)
        {
            StreamReader sr = null;
            Microsoft.Data.SqlClient.SqlConnection connection = null;
            try
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                Microsoft.Data.SqlClient.SqlConnectionStringBuilder builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(conString);
                builder["ApplicationName"] = filename;

                sr = new StreamReader(path, System.Text.Encoding.GetEncoding(1252)); //codepage 1252 = ANSI

                connection = new Microsoft.Data.SqlClient.SqlConnection(builder.ConnectionString);
                connection.InfoMessage += new Microsoft.Data.SqlClient.SqlInfoMessageEventHandler(con_InfoMessage);
                connection.FireInfoMessageEventOnUserErrors = true;

                connection.Open();

                ExecuteSqlCommandsFromSqlScript(sr, connection, 36000, cmdParameters, parameters); 
            }
            catch (Exception e)
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                UiMessage.Display("An error occurred trying to run the script '" + filename + "'" + e.Message, UiMessage.eType.Error);
                if (sr != null)
                {
                    sr.Close();
                }

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
                throw e;
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }

                if (connection != null && connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the whole file text, or an empty string after showing an error when the file
        /// cannot be read.
        /// </summary>
        public static string ReadScript(string path)
        {
          
            try
            {
                FileInfo currentFileInfo = new FileInfo(path);
                return currentFileInfo.OpenText().ReadToEnd(); // read the script file and convert it to string
            }
            catch (Exception e)
            {
                string filename = Path.GetFileNameWithoutExtension(path);
                UiMessage.Display(LangResources.LangResource.SqlMsgScript + filename + LangResources.LangResource.SqlMsgScriptFail + ": " + e.Message, UiMessage.eType.Error);
                return "";
            }
        }
        #endregion
    }
}
