using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Text;
using Quavoria.Project;
using Base = Quavoria.UP.Base;

namespace Quavoria.UP.Database.Models
{
    public class MsSqlDbManager : Base.Interfaces.IDbManager
    {
        private string connectionString;

        #region Interface 'Base.Interfaces.IDbManager' Implementation
      
        /// <summary>
        /// This flag is only ever set to true here, never reset, so it stays true after the first
        /// failure until the caller clears it.
        /// </summary>
        public bool IsException { get; set; }

        public string ExceptionMessage { get; set; }

        /// <summary>
        /// Setting this property also replaces SqlConStringBuilder. Every command in this class
        /// connects through the builder and not through this field, so any later changes made to
        /// the builder only reach the builder.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return connectionString;
            }
            set
            {
                connectionString = value;

                // SqlConnectionStringBuilder throws on a malformed string. The backing field has
                // already been assigned by then, so the field and the builder can disagree after a
                // failed set.
                SqlConStringBuilder = new SqlConnectionStringBuilder(value);
            }
        }

        public Base.Interfaces.ICancellationService CancellationService { get; set; } = new Base.Models.CancellationService();

        public Base.Interfaces.IDbCommands DbCommands { get; set; }

        public int DefaultConnectionTestTimeout { get; set; } = 3;
        #endregion Interface 'Base.Interfaces.IDbManager' Implementation


      
        /// <summary>
        /// These shared parameters are added to every command whose includeParamters flag is true.
        /// They are kept until a successful call clears them.
        /// </summary>
        public List<Base.Database.Models.SqlParameterObject> SqlParameters { get; } = new List<Base.Database.Models.SqlParameterObject>();

        public List<Base.Database.Models.SqlCommandObject> SqlCommandObjects { get; } = new List<Base.Database.Models.SqlCommandObject>();


        private Base.Database.Models.QuavoriaDbType TargetDb { get; set; }

        /// <summary>
        /// This stays null until ConnectionString is set. Until then, every method except
        /// TestDatabaseConnection throws a NullReferenceException before it reaches its own error
        /// handling.
        /// </summary>
        private SqlConnectionStringBuilder SqlConStringBuilder { get; set; }


        public MsSqlDbManager() { }
        
        public MsSqlDbManager(string connectionString) => ConnectionString = connectionString;


        #region Connection String Functions
       
        /// <summary>
        /// Returns an empty string when the key is absent, so a missing key and an empty value look
        /// the same to the caller.
        /// </summary>
        public string GetKeyFromConnectionString(string key)
        {
            if (SqlConStringBuilder.ContainsKey(key))
            {
                return SqlConStringBuilder[key].ToString();
            }

            return "";
        }

       
        /// <summary>
        /// Works on a fresh builder made from the ConnectionString field, so neither the field nor
        /// SqlConStringBuilder is changed. The result is in the builder's normalised keyword form.
        /// </summary>
        public string GetConnectionStringWithoutKey(string key)
        {
            var result = new SqlConnectionStringBuilder(ConnectionString);

            result.Remove(key);

            return result.ConnectionString;
        }

        
        /// <summary>
        /// Only keys already present in the builder are changed, and an absent key is silently
        /// ignored. The change affects the builder, not the ConnectionString field.
        /// </summary>
        public void ReplaceKeyFromConnectionString(string key, object value)
        {
            if (SqlConStringBuilder.ContainsKey(key))
            {
                SqlConStringBuilder[key] = value;
            }
        }


        /// <summary>
        /// Translates a semicolon-separated string of the keys Database, Server, User, Password,
        /// WindowsAuthentication and ConnectTimeout into SqlClient keywords. For example
        /// "Server=s1;Database=d1" becomes "Data Source=s1;Initial Catalog=d1;". Any other key is
        /// dropped. Keys are matched case-sensitively and without trimming, so " Server" is
        /// ignored.
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            var newConnectionString = connectionString;

            // Input without any ';' is assigned unchanged, so a single-pair string is not
            // translated.
            if (connectionString.Contains(';'))
            {
                newConnectionString = "";

                foreach (var connectionStringPart in connectionString.Split(';'))
                {
                    if (connectionStringPart.Contains('='))
                    {
                        // Only the text between the first and second '=' is taken as the value, so
                        // a value that itself contains '=' is cut off at that point.
                        var keyValue = connectionStringPart.Split('=');

                        if (keyValue[0] == "Database")
                        {
                            newConnectionString += "Initial Catalog=" + keyValue[1] + ";";
                        }

                        if (keyValue[0] == "Server")
                        {
                            newConnectionString += "Data Source=" + keyValue[1] + ";";
                        }

                        if (keyValue[0] == "User")
                        {
                            newConnectionString += "User Id=" + keyValue[1] + ";";
                        }

                        if (keyValue[0] == "Password")
                        {
                            newConnectionString += "Password=" + keyValue[1] + ";";
                        }

                        if (keyValue[0] == "WindowsAuthentication")
                        {
                            newConnectionString += "Integrated Security=" + keyValue[1] + ";";
                        }

                        if (keyValue[0] == "ConnectTimeout")
                        {
                            newConnectionString += "Connection Timeout=" + keyValue[1] + ";";
                        }
                    }
                }
            }

            // The setter rebuilds SqlConStringBuilder from the result, so a string the builder
            // rejects throws here.
            ConnectionString = newConnectionString;
        }
        #endregion Connection String Functions


        /// <summary>
        /// This function performs a datatable and update command against a store.
        /// </summary>
        /// <param name="table">The DataTable object.</param>
        /// <param name="cmd">The statement to update the DataTable.</param>
        /// <returns></returns>
       
        public bool UpdateTable(DataTable table, string cmd)
        {
            var result = false;

            //
            // Create a new connection object.
            //
            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    //
                    // Create a new command object that contains the cmd statement.
                    //
                    using (var command = new SqlCommand(cmd, con))
                    {
                        //
                        // Create a new data adapter object that contains the command.
                        //
                        using (var adapter = new SqlDataAdapter(command))
                        {
                            //
                            // Create a new command builder object that contains the adapter.
                            //
                            using (new SqlCommandBuilder(adapter))
                            {
                                //
                                // Update the table object via the data adapter.
                                //
                                adapter.Update(table);

                                result = true;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    //
                    // Report the error message to the user.
                    //
                    var errorMessage = "The function 'UpdateTable' threw the following exception: " + exc.Message + Environment.NewLine +
                                       "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                       "Command: " + cmd;

                    UiMessage.Display(errorMessage, exc.Message, UiMessage.eType.Error);
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This method passes cmd to the ExecuteNonQuery method of the
        /// Command object.
        /// </summary>
        /// <param name="cmd">The query to execute.</param>
        /// <param name="sqlConnection">The connection to use.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
        
        public int ExecuteNonQuery(string cmd, object sqlConnection = null, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            //
            // The result of the command execution.
            //
            var result = -1;


            //
            // If no external connection is given.
            //
            if (sqlConnection == null)
            {
                //
                // Create a new connection object based on the connection string.
                //
                using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
                {
                    try
                    {
                        //
                        // Open the connection.
                        //
                        con.Open();


                        var tmpCmd = new SqlCommand(cmd, con)
                        {
                            CommandTimeout = timeout
                        };

                        //
                        // Add the sql command to the cancellation service.
                        //
                        using (var sqlCommand = tmpCmd)
                        {
                            // Every command registers its Cancel with the shared service, so a
                            // cancel request stops whichever command is running at that moment.
                            CancellationService.RegisterDelegate(sqlCommand.Cancel);


                            //
                            // Add the parameters to the command if available.
                            //
                            AddCommandParameters(sqlCommand, includeParamters);

                            //
                            // Execute the command and return the number 
                            // of affected rows.
                            //
                            result = sqlCommand.ExecuteNonQuery();

                            //
                            // Clear the parameters if part of arguments.
                            //
                            if (clearParametersThereafter) SqlParameters.Clear();
                        }
                    }
                    catch (Exception exc)
                    {
                        // A cancelled command only sets the message. It does not set IsException
                        // and shows nothing to the user.
                        if (CancellationService.IsCancelled)
                        {
                            ExceptionMessage = "The function 'ExecuteNonQuery' was cancelled.";
                        }
                        else
                        {
                            IsException = true;

                            //
                            // Build the exception message.
                            //
                            ExceptionMessage = "The function 'ExecuteNonQuery' threw the following exception: " + exc.Message;

                            //
                            // Convert to a formatted exception message.
                            //
                            var message = ExceptionMessage + Environment.NewLine +
                                          "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                          "Command: " + cmd;

                            //
                            // Display the exception message.
                            //
                            UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                        }
                    }
                    finally
                    {
                        if (con.State != ConnectionState.Closed) con.Close();
                    }
                }
            }
            else
            {
                try
                {
                    // A connection of any other type is not an error; nothing runs and -1 is
                    // returned. The caller's connection must already be open, and it is left open
                    // afterwards.
                    var con = sqlConnection as SqlConnection;

                    if (con != null)
                    {
                        var tmpCmd = new SqlCommand(cmd, con)
                        {
                            CommandTimeout = timeout
                        };

                        //
                        // Add the sql command to the cancellation service.
                        //
                        using (var sqlCommand = tmpCmd)
                        {
                            CancellationService.RegisterDelegate(sqlCommand.Cancel);

                            AddCommandParameters(sqlCommand, includeParamters);

                            result = sqlCommand.ExecuteNonQuery();

                            if (clearParametersThereafter) SqlParameters.Clear();
                        }
                    }
                }
                catch (Exception exc)
                {
                    if (CancellationService.IsCancelled)
                    {
                        ExceptionMessage = "The function 'ExecuteNonQuery' was cancelled.";
                    }
                    else
                    {
                        IsException = true;

                        ExceptionMessage = "The function 'ExecuteNonQuery' threw the following exception: " + exc.Message;

                        var message = ExceptionMessage + Environment.NewLine +
                                      "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                      "Command: " + cmd;

                        UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// This function executes a command and returns true if success.
        /// The execute scalar's return value is accessible via the index.
        /// </summary>
        /// <param name="index">The index to return the result.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
      
        public bool ExecuteScalar(int index, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            var result = false;


            //
            // Get the cmd statement to execute.
            //
            var cmd = SqlCommandObjects[index].Command;


            //
            // Create a new connection object.
            //
            using (var conSqlConnection = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    //
                    // Open the connection.
                    //
                    conSqlConnection.Open();


                    //
                    // Define and instantiate the command object.
                    //
                    var tmpCmd = new SqlCommand(cmd, conSqlConnection)
                    {
                        CommandTimeout = timeout
                    };

                    //
                    // Add the sql command to the cancellation service.
                    //
                    using (var sqlCommand = tmpCmd)
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);

                        AddCommandParameters(sqlCommand, includeParamters);

                        //
                        // Execute the command and store the scalar result.
                        //
                        SqlCommandObjects[index].Result = Convert.ToInt32(sqlCommand.ExecuteScalar());

                        //
                        // Clear the parameters if required.
                        //
                        if (clearParametersThereafter) SqlParameters.Clear();

                        result = true;
                    }
                }
                catch (Exception exc)
                {
                    if (CancellationService.IsCancelled)
                    {
                        ExceptionMessage = "The function 'ExecuteScalar' was cancelled.";
                    }
                    else
                    {
                        IsException = true;

                        ExceptionMessage = "The function 'ExecuteScalar' threw the following exception: " + exc.Message;

                        var message = ExceptionMessage + Environment.NewLine +
                                      "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                      "Command: " + cmd;

                        UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                    }
                }
                finally
                {
                    if (conSqlConnection.State != ConnectionState.Closed) conSqlConnection.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This function returns the result of the executed cmd statement (int).
        /// </summary>
        /// <param name="cmd">The sql command to execute.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <param name="notifyOnException"></param>
        /// <returns></returns>
        
        public int ExecuteScalar(string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true, bool notifyOnException = true)
        {
            //
            // The result of the command execution.
            //
            var result = -1;


            using (var conSqlConnection = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    if(conSqlConnection.State!=ConnectionState.Open ) conSqlConnection.Open();


                    //
                    // Define and instantiate the command object.
                    //
                    using (var sqlCommand = new SqlCommand(cmd, conSqlConnection) { CommandTimeout = timeout })
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);


                        //
                        // Add the parameter to the command if available.
                        //
                        AddCommandParameters(sqlCommand, includeParamters);


                        //
                        // Execute the command and return the scalar result.
                        //
                        result = Convert.ToInt32(sqlCommand.ExecuteScalar());


                        //
                        // Clear the Parameters if required.
                        //
                        if (clearParametersThereafter) SqlParameters.Clear();
                    }
                }
                catch (Exception exc)
                {
                    if (CancellationService.IsCancelled)
                    {
                        ExceptionMessage = "The function 'ExecuteScalar' was cancelled.";
                    }
                    else
                    {
                        IsException = true;
                        ExceptionMessage = "The function 'ExecuteScalar' threw the following exception: " + exc.Message;

                        var message = ExceptionMessage + Environment.NewLine;
                        message += "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine;
                        message += "Command: " + cmd;

                        // With notifyOnException false, the error is only recorded in IsException
                        // and ExceptionMessage.
                        if (notifyOnException) UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                    }
                }
                finally
                {
                    if (conSqlConnection.State != ConnectionState.Closed) conSqlConnection.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This function returns the result of the executed cmd statement (object).
        /// </summary>
        /// <param name="cmd">The query to execute.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
       
        public object ExecuteScalarReturnObject(string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            //
            // The result of the command execution.
            //
            object result = null;


            //
            // Create a new connection object.
            //
            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    //
                    // Open the connection.
                    //
                    con.Open();


                    //
                    // Define and instantiate the command object.
                    //
                    var tmpCmd = new SqlCommand(cmd, con)
                    {
                        CommandTimeout = timeout
                    };


                    //
                    // Add the sql command to the cancellation service.
                    //
                    using (var sqlCommand = tmpCmd)
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);

                        AddCommandParameters(sqlCommand, includeParamters);

                        // Returns null when there are no rows and DBNull for a SQL NULL, so
                        // callers need to check for both.
                        result = sqlCommand.ExecuteScalar();

                        if (clearParametersThereafter) SqlParameters.Clear();
                    }
                }
                catch (Exception exc)
                {
                    if (CancellationService.IsCancelled)
                    {
                        ExceptionMessage = "The function 'ExecuteScalarReturnObject' was cancelled.";
                    }
                    else
                    {
                        IsException = true;

                        ExceptionMessage = "The function 'ExecuteScalarReturnObject' threw the following exception: " + exc.Message;

                        var message = ExceptionMessage + Environment.NewLine +
                                      "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                      "Command: " + cmd;

                        UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                    }
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This function executes a given storedd procedure.
        /// </summary>
        /// <param name="procedure">The stored procedure to execute.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
        
        public bool ExecuteStoredProcedure(string procedure, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            var result = false;


            //
            // Create a new connection object.
            //
            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    //
                    // Open the connection.
                    //
                    con.Open();


                    //
                    // Define and instantiate the command object.
                    //
                    var tmpCmd = new SqlCommand
                    {
                        CommandType = CommandType.StoredProcedure,

                        CommandText = procedure,

                        Connection = con,

                        CommandTimeout = timeout
                    };

                    //
                    // Add the sql command to the cancellation service.
                    //
                    using (var sqlCommand = tmpCmd)
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);


                        // Shared parameters are bound by name to the procedure's parameters.
                        AddCommandParameters(sqlCommand, includeParamters);


                        //
                        // Execute the stored procedure.
                        //
                        sqlCommand.ExecuteNonQuery();

                        //
                        // Clear the Parameters if part of our arguments.
                        //
                        if (clearParametersThereafter) SqlParameters.Clear();

                        result = true;
                    }
                }
                catch (Exception exc)
                {
                    if (CancellationService.IsCancelled)
                    {
                        ExceptionMessage = "The function 'ExecuteStoredProcedure' was cancelled.";
                    }
                    else
                    {
                        IsException = true;

                        ExceptionMessage = "The function 'ExecuteStoredProcedure' threw the following exception: " + exc.Message;

                        var message = ExceptionMessage + Environment.NewLine +
                                      "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                      "Procedure: " + procedure;

                        UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                    }
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This function executes the given command for the defined table
        /// and returns it.
        /// </summary>
        /// <param name="tableName">The name of the table to retrieve.</param>
        /// <param name="cmd">The query to retrieve a valid table.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
        
        public DataTable GetDataTable(string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            var result = new DataTable {TableName = tableName};

            try
            {
                using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
                {
                    // The adapter opens and closes the connection itself, so it is never opened
                    // explicitly here.
                    using (var sqlCommand = new SqlCommand(cmd, con) { CommandTimeout = timeout })
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);


                        AddCommandParameters(sqlCommand, includeParamters);


                        using (var adapter = new SqlDataAdapter(sqlCommand))
                        {
                            // Fill adds to any rows the table already holds; it does not replace
                            // them.
                            adapter.Fill(result);

                            //
                            // Clear the Parameters if part of our arguments.
                            //
                            if (clearParametersThereafter) SqlParameters.Clear();
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (CancellationService.IsCancelled)
                {
                    ExceptionMessage = "The function 'GetDataTable' was cancelled.";
                }
                else
                {
                    IsException = true;

                    ExceptionMessage = "The function 'GetDataTable' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine;
                    message += "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine;
                    message += "Command: " + cmd;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }

                // Returns null instead of the empty table, so callers must check for null.
                return null;
            }

            return result;
        }


        /// <summary>
        /// This function executes the given command for the defined datatable.
        /// </summary>
        /// <param name="dTable">The table as reference to execute the query and fill the table.</param>
        /// <param name="cmd">The query to retrieve a valid table.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
        
        public bool FillDataTable(DataTable dTable, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            var result = false;


            try
            {
                using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
                {
                    using (var sqlCommand = new SqlCommand(cmd, con) { CommandTimeout = timeout })
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);


                        AddCommandParameters(sqlCommand, includeParamters);


                        using (var adapter = new SqlDataAdapter(sqlCommand))
                        {
                            adapter.Fill(dTable);

                            //
                            // Clear the Parameters if part of our arguments.
                            //
                            if (clearParametersThereafter) SqlParameters.Clear();

                            result = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (CancellationService.IsCancelled)
                {
                    ExceptionMessage = "The function 'FillDataTable' was cancelled.";
                }
                else
                {
                    IsException = true;

                    ExceptionMessage = "The function 'FillDataTable' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine;
                    message += "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine;
                    message += "Command: " + cmd;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }
            }

            return result;
        }


        /// <summary>
        /// This function executes the given command for the defined dataset.
        /// </summary>
        /// <param name="dSet">The dataset as reference to execute the query and fill the dataset.</param>
        /// <param name="tableName">The name of the table to retrieve.</param>
        /// <param name="cmd">The query to retrieve a valid table.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
        
        public bool FillDataSet(DataSet dSet, string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            try
            {
                using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
                {
                    using (var sqlCommand = new SqlCommand(cmd, con) { CommandTimeout = timeout })
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);


                        AddCommandParameters(sqlCommand, includeParamters);


                        using (var adapter = new SqlDataAdapter(sqlCommand))
                        {
                            // Fills into the named table of the data set, creating it if it does
                            // not exist yet.
                            adapter.Fill(dSet, tableName);

                            //
                            // Clear the Parameters if part of our arguments.
                            //
                            if (clearParametersThereafter) SqlParameters.Clear();

                            return true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (CancellationService.IsCancelled)
                {
                    ExceptionMessage = "The function 'FillDataSet' was cancelled.";
                }
                else
                {
                    IsException = true;

                    ExceptionMessage = "The function 'FillDataSet' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine;
                    message += "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine;
                    message += "Command: " + cmd;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }

                return false;
            }
        }
        
        /// <summary>
        /// This function executes the given command for the defined dataset.
        /// </summary>
        /// <param name="dSet">The dataset as reference to execute the query and fill the dataset.</param>
        /// <param name="startRecord">The start record of the retrieval.</param>
        /// <param name="maxRecords">The maximum number of records to retrieve.</param>
        /// <param name="tableName">The name of the table to retrieve.</param>
        /// <param name="cmd">The query to retrieve a valid table.</param>
        /// <param name="timeout">The timeout in seconds to use.</param>
        /// <param name="includeParamters">Should the Global Parameters be added to the command?</param>
        /// <param name="clearParametersThereafter">Clear the Global Parameters afterwards?</param>
        /// <returns></returns>
        
        public bool FillDataSet(DataSet dSet, int startRecord, int maxRecords, string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            var result = false;


            try
            {
                using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
                {
                    using (var sqlCommand = new SqlCommand(cmd, con) { CommandTimeout = timeout })
                    {
                        CancellationService.RegisterDelegate(sqlCommand.Cancel);
                        AddCommandParameters(sqlCommand, includeParamters);

                        using (var adapter = new SqlDataAdapter(sqlCommand))
                        {
                            // startRecord is zero-based. Rows are skipped on the client side, so
                            // the rows before it are still read from the server.
                            adapter.Fill(dSet, startRecord, maxRecords, tableName);

                            //
                            // Clear the Parameters if part of our arguments.
                            //
                            if (clearParametersThereafter) SqlParameters.Clear();

                            result = true;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                if (CancellationService.IsCancelled)
                {
                    ExceptionMessage = "The function 'FillDataSet' was cancelled.";
                }
                else
                {
                    IsException = true;

                    ExceptionMessage = "The function 'FillDataSet' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine +
                                  "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                  "Command: " + cmd;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }
            }

            return result;
        }


        /// <summary>
        /// This function adds the global parameters to the given command.
        /// </summary>
        /// <param name="sqlCommand">the command on which the parameters are added.</param>
        /// <param name="includeParameters">Should the parameters be included?</param>
        
        private void AddCommandParameters(SqlCommand sqlCommand, bool includeParameters)
        {
            // With includeParameters false or an empty list, the command is sent with only the
            // parameters it already has.
            if (!includeParameters || SqlParameters.Count <= 0) return;


            foreach (var spo in SqlParameters)
            {
                // A parameter already on the command is kept, and the shared one with the same
                // name is skipped.
                if (sqlCommand.Parameters.Contains(spo.Name)) continue;


                // Only the name, value and direction are copied; any type stored in the parameter
                // object is not applied here. Output values are therefore not written back to
                // SqlParameters.
                var sqlParameter = new SqlParameter(spo.Name, spo.Value)
                {
                    Direction = spo.Direction
                };


                sqlCommand.Parameters.Add(sqlParameter);
            }
        }
        
        /// <summary>
        /// This function adds a parameter to the list of parameters
        /// as an object, including the value to pass in.
        /// </summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="value">The value to pass in.</param>
        /// <param name="direction">The direction of the parameter.</param>
        
        public void AddParameterWithValue(string parameterName, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            // A later value for the same name replaces the earlier one that has not been cleared
            // yet.
            SqlParameters.RemoveAll(i => i.Name == parameterName);

            SqlParameters.Add(new Base.Database.Models.SqlParameterObject(parameterName, value, direction));
        }
        
        /// <summary>
        /// This function adds a parameter to the list of parameters
        /// as an object, including the type of the value and the value to pass in.
        /// </summary>
        /// <param name="parameterName">The name of the parameter</param>
        /// <param name="type">The type of the value.</param>
        /// <param name="value">The value to pass in.</param>
        /// <param name="direction">The direction of the parameter.</param>
        
        public void AddParameterWithValueAndType(string parameterName, object type, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            SqlParameters.RemoveAll(i => i.Name == parameterName);

            SqlParameters.Add(new Base.Database.Models.SqlParameterObject(parameterName, type, value, direction));
        }


        
        /// <summary>
        /// Any type not listed leaves DbCommands unchanged, while TargetDb is still updated.
        /// </summary>
        public void SetDbCommandsInstance(Base.Database.Models.QuavoriaDbType dbType)
        {
            TargetDb = dbType;

            switch (dbType)
            {
                case Base.Database.Models.QuavoriaDbType.ResultDb:
                    DbCommands = new MsSqlResultDbCommands();
                    break;
                case Base.Database.Models.QuavoriaDbType.ParamDb:
                    DbCommands = new MsSqlParamDbCommands();
                    break;
                case Base.Database.Models.QuavoriaDbType.PersistenceDb:
                    DbCommands = new MsSqlPersistenceDbCommands();
                    break;
                case Base.Database.Models.QuavoriaDbType.Unspecified:
                    DbCommands = new MsSqlDbCommands();
                    break;
            }
        }


        /// <summary>
        /// This function displays the server version number.
        /// </summary>
        /// <returns></returns>
       
        public string ReturnVersionNumber()
        {
            var result = "";


            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    con.Open();


                    // The version string is only available on an open connection.
                    result = con.ServerVersion;
                }
                catch (Exception exc)
                {
                    IsException = true;

                    ExceptionMessage = "The function 'ReturnVersionNumber' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine +
                                  "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This function tests the database connection.
        /// </summary>
        /// <returns></returns>
        
        public Base.Database.Models.DbLogin TestDatabaseConnection(int connectTimeout = -1)
        {
            // -1 is the marker for "use DefaultConnectionTestTimeout", which is 3 seconds by
            // default.
            if (connectTimeout == -1)
            {
                //
                // Use the default timeout for testing the connection.
                //
                connectTimeout = DefaultConnectionTestTimeout;
            }

            if (SqlConStringBuilder == null) return new Base.Database.Models.DbLogin { Success = false };


            // This writes the test timeout into the shared builder, so every later connection made
            // by this instance uses it as its connect timeout too.
            SqlConStringBuilder.ConnectTimeout = connectTimeout;

            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    con.Open();

                    // Both success and failure are built with the constructor argument true, so
                    // only Success and ErrorMessage tell them apart. A failed test leaves Success
                    // at its default value.
                    return new Base.Database.Models.DbLogin(true) { Success = true };
                }
                catch (Exception exc)
                {
                    var errorMessage = "The function 'TestDatabaseConnection' threw the following exception: " + exc.Message + Environment.NewLine +
                                       "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine;

                    // Unlike the other methods, this one does not set IsException or
                    // ExceptionMessage; the error is returned only in the result.
                    UiMessage.Display(errorMessage, errorMessage, UiMessage.eType.Error);

                    return new Base.Database.Models.DbLogin(true) { ErrorMessage = exc.Message };
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }
        }

        /// <summary>
        /// This function executes sql commands and maintains
        /// log entries for each executed command.
        /// </summary>
        /// <param name="user">The user that executes this function.</param>
        /// <returns></returns>  
        
        public bool ExecuteAndLogSqlCommands(string user)
        {
            // Logging goes through IParamDbCommands, which SetDbCommandsInstance only provides for
            // ParamDb. This throw happens outside the try block, so it reaches the caller
            // instead of being displayed.
            if (TargetDb != Base.Database.Models.QuavoriaDbType.ParamDb) throw new Exception("The database must be of type 'ParamDb' in order to execute this function.");

            var result = false;
            var cmd = "";

            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    // An empty list skips opening the connection and returns false.
                    if (SqlCommandObjects.Count > 0)
                    {
                        con.Open();


                        for (var i = 0; i < SqlCommandObjects.Count; i++)
                        {
                            // Both times are taken before the command runs, so the log entry is
                            // first written with zero duration. The duration is then updated once
                            // the command has finished.
                            var startTime = DateTime.Now.ToUniversalTime();
                            var endTime = DateTime.Now.ToUniversalTime();

                            (DbCommands as Base.Interfaces.IParamDbCommands).LogSqlCommand(this, user, SqlCommandObjects.Count, i, startTime, endTime);

                            cmd = SqlCommandObjects[i].Command;

                            // ExecuteNonQuery catches its own errors and returns -1, so a failing
                            // command is displayed there and the loop goes on to the next one. The
                            // catch below only sees errors from the logging calls or from opening
                            // the connection.
                            ExecuteNonQuery(cmd, con);

                            endTime = DateTime.Now.ToUniversalTime();

                            (DbCommands as Base.Interfaces.IParamDbCommands).UpdateLastChangeLogCommand(this, i, endTime.Subtract(startTime), con);
                        }


                        // true only means every command was attempted; failures of individual
                        // commands are not reflected here.
                        result = true;
                    }
                }
                catch (Exception exc)
                {
                    IsException = true;

                    ExceptionMessage = "The function 'ExecuteAndLogSqlCommands' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine +
                                  "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                  "Command: " + cmd;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }

   
        /// <summary>
        /// This function executes sql commands from a sql script.
        /// </summary>
        /// <returns></returns>
       
        public bool ExecuteSqlCommands()
        {
            var result = false;
            var cmd = "";

            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                try
                {
                    if (SqlCommandObjects.Count > 0)
                    {
                        con.Open();


                        // The shared connection is opened once and passed in, so all commands run
                        // on one session in list order.
                        for (var i = 0; i < SqlCommandObjects.Count; i++)
                        {
                            cmd = SqlCommandObjects[i].Command;

                            // Errors from each command are handled inside ExecuteNonQuery, so a
                            // failed command does not stop the remaining ones or clear the result.
                            ExecuteNonQuery(cmd, con);
                        }

                        result = true;
                    }
                }
                catch (Exception exc)
                {
                    IsException = true;


                    ExceptionMessage = "The function 'ExecuteSqlCommands' threw the following exception: " + exc.Message;

                    var message = ExceptionMessage + Environment.NewLine +
                                  "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                  "Command: " + cmd;

                    UiMessage.Display(message, exc.Message, UiMessage.eType.Error);
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// This function executes the given sql statements to verify the server.
        /// </summary>
        /// <param name="commands">A list of T-SQL commands which will be executed.</param>
        /// <returns></returns>
        
        public Base.Database.Models.DbInfo ExecuteSqlCommandsFromScript(List<string> commands)
        {
            var result = new Base.Database.Models.DbInfo();

            var cmd = "";

            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                con.InfoMessage += new SqlInfoMessageEventHandler(con_InfoMessage);

                // With this set to false, errors from the server are raised as exceptions that
                // stop the script. Only informational messages go to con_InfoMessage.
                con.FireInfoMessageEventOnUserErrors = false;

                try
                {
                    var sqlCommand = new StringBuilder();

                    if (con.State != ConnectionState.Open) con.Open();

                    var i = 0;

                    // GetNextCommand builds the next statement into sqlCommand and moves i
                    // forward; it returns false when no statement is left.
                    while (Utility.GetNextCommand(commands, sqlCommand, ref i))
                    {
                        cmd = sqlCommand.ToString();

                        var command = new SqlCommand(cmd, con);

                        CancellationService.RegisterDelegate(command.Cancel);

                        // Unlike the command methods, a failure here ends the whole script, and
                        // the commands already run are not rolled back.
                        command.ExecuteNonQuery();
                    }

                    result.Success = true;
                }
                catch (Exception exc)
                {
                    IsException = true;


                    ExceptionMessage = "The function 'ExecuteSqlCommandsFromScript' threw the following exception: " + exc.Message;

                    var errorMessage = ExceptionMessage + Environment.NewLine +
                                  "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                  "Command: " + cmd;

                    result.Success = false;
                    result.ErrorMessage = errorMessage;

                    UiMessage.Display(errorMessage, errorMessage, UiMessage.eType.Error);
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }


        /// <summary>
        /// Severity above 16 is shown as an error and anything else as a message. Only the first
        /// error in the collection decides the level.
        /// </summary>
        private static void con_InfoMessage(object obj, SqlInfoMessageEventArgs e)
        {
            var message = (obj as SqlConnection).Database + ":" + e.Message;

            if (e.Errors[0].Class > 16)
            {
                UiMessage.Display(message, message, UiMessage.eType.Error);
            }
            else
            {
                UiMessage.Display(message, message, UiMessage.eType.Message);
            }
        }


        /// <summary>
        /// This function uploads a logo to the database for logo
        /// restoration.
        /// </summary>
        /// <param name="fileName">The name of the file</param>
        /// <param name="path">The path of the uploaded file.</param>
        /// <returns></returns>
       
        public Base.Database.Models.DbInfo UploadLogo2BackendDatabase(string fileName, string path)
        {
            var result = new Base.Database.Models.DbInfo();

            var sqlCommand = "";

            using (var con = new SqlConnection(SqlConStringBuilder.ConnectionString))
            {
                con.InfoMessage += new SqlInfoMessageEventHandler(con_InfoMessage);

                con.FireInfoMessageEventOnUserErrors = false;

                try
                {
                    if (con.State != ConnectionState.Open) con.Open();

                    // The path is put into the SQL text because OPENROWSET BULK takes a literal
                    // file name and cannot take a parameter. Single quotes are doubled so that the
                    // literal stays closed. The file is read by the server, so the path must be
                    // valid on the server machine.
                    var escapedPath = (path ?? "").Replace("'", "''");

                    // The row is inserted only when no resource already has this name, so
                    // uploading an existing name again does nothing. The INSERT has no column
                    // list, so it relies on the Resources table having exactly these two columns
                    // in this order.
                    sqlCommand = @"IF NOT EXISTS (SELECT * FROM Resources WHERE Name = @FileName) " +
                                 "BEGIN " +
                                 "INSERT INTO Resources Values (@ResourceName, " +
                                 $"(SELECT * FROM OPENROWSET(BULK N'{escapedPath}', SINGLE_BLOB) as T1)) " +
                                 "END";

                    var command = new SqlCommand(sqlCommand, con);

                    command.Parameters.AddWithValue("@FileName", fileName ?? "");
                    // The stored name has a trailing space, while the existence check uses the
                    // plain name. The two values therefore differ by that space.
                    command.Parameters.AddWithValue("@ResourceName", fileName + " ");

                    CancellationService.RegisterDelegate(command.Cancel);

                    command.ExecuteNonQuery();

                    result.Success = true;
                }
                catch (Exception exc)
                {
                    IsException = true;


                    ExceptionMessage = "The function 'UploadLogo2BackendDatabase' threw the following exception: " + exc.Message;

                    var errorMessage = ExceptionMessage + Environment.NewLine +
                                  "ConnectionString: " + ParseConnectionString(SqlConStringBuilder.ConnectionString) + Environment.NewLine +
                                  "Command: " + sqlCommand;

                    result.Success = false;
                    result.ErrorMessage = errorMessage;

                    UiMessage.Display(errorMessage, errorMessage, UiMessage.eType.Error);
                }
                finally
                {
                    if (con.State != ConnectionState.Closed) con.Close();
                }
            }

            return result;
        }
        
        /// <summary>
        /// Strips every segment whose trimmed text starts with "Password" (any case) before a
        /// connection string is shown to the user. Segments are split on ';' only, so
        /// "Server=a;Password=x;User Id=u" becomes "Server=a;User Id=u;", with a trailing ';' after
        /// each kept part. Every error path in this class passes the connection string through here
        /// before it is displayed.
        /// </summary>
        private string ParseConnectionString(string connectionString)
        {
            var result = "";
            var connectionStringParts = connectionString.Split(';');

            foreach (var part in connectionStringParts)
            {
                if (part.TrimStart().StartsWith("Password", StringComparison.OrdinalIgnoreCase)) continue;

                result += part + ";";
            }

            return result;
        }
    }
}
