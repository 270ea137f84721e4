using Quavoria.Project;
using Quavoria.UP.Base;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using System;
using System.Data;
using System.IO;
using System.Linq;

namespace Quavoria.UP.Database.Models
{
    /// <summary>
    /// A database commands class for persistence.
    /// </summary>
    public class MsSqlPersistenceDbCommands : MsSqlDbCommands, IPersistenceDbCommands
    {
        /// <summary>
        /// Constructor of the MsSqlPersistenceDbCommands class.
        /// </summary>
        public MsSqlPersistenceDbCommands() { }

        /// <summary>
        /// Downloads the customer report logo from the database as byte encoded image.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="key">The name of the logo to download.</param>
        /// <returns>A data table containing the downloaded resource.</returns>
        public DataTable DownloadCustomerReportLogo(IDbManager dbManager, string key)
        {
            // The lookup is an exact match on name. UploadCustomerLogo stores the name with a
            // trailing space appended, and whether the two match depends on SQL Server's
            // trailing-space comparison rules.
            string _mainCommand = "select img from Resources where name=@key";

            dbManager.AddParameterWithValueAndType("@key", SqlDbType.NVarChar, (object)key ?? DBNull.Value, ParameterDirection.Input);

            return dbManager.GetDataTable("CustomerLogo", _mainCommand, 360);
        }

        /// <summary>
        /// Gets the model containing PermissionPW, PermissionUsers, PermissionGroups, PermissionGroupXADGroup, PermissionGroupXUser
        /// and PermissionGroupXApiCommand data from the database.
        /// </summary>
        /// <returns>A model containing the PermissionPW, PermissionUsers, PermissionGroups, PermissionGroupXADGroup, 
        /// PermissionGroupXUser and PermissionGroupXApiCommand data from the database.</returns>
        public PermissionModel GetPermissionModel(IDbManager dbManager)
        {
            PermissionModel _permissionModel = new PermissionModel();

            // When the connection test fails, no table is read, but Initialize still runs on an
            // empty model rather than throwing.
            if (dbManager.TestDatabaseConnection(3).Success)
            {
                /// Read the PermissionPW table from the database and add it to the PermissionModel object.
                string _mainCommand = "SELECT * FROM PermissionPW";
                // Each table is checked for null separately, so a missing table stops loading at
                // that point with its own message.
                DataTable _dataTable = dbManager.GetDataTable("PermissionPW", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionPW could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionPW");

                /// Read the PermissionUsers table from the database and add it to the PermissionModel object.
                _mainCommand = "SELECT * FROM PermissionUsers";
                _dataTable = dbManager.GetDataTable("PermissionUsers", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionUsers could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionUsers");

                /// Read the PermissionGroups table from the database and add it to the PermissionModel object.
                _mainCommand = "SELECT * FROM PermissionDefaultGroups";
                _dataTable = dbManager.GetDataTable("PermissionDefaultGroups", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionDefaultGroups could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionDefaultGroups");

                /// Read the PermissionADGroups table from the database and add it to the PermissionModel object.
                _mainCommand = "SELECT * FROM PermissionADGroups";
                _dataTable = dbManager.GetDataTable("PermissionADGroups", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionADGroups could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionADGroups");

                /// Read the PermissionGroupXADGroup table from the database and add it to the PermissionModel object.
                _mainCommand = "SELECT * FROM PermissionGroupXADGroup";
                _dataTable = dbManager.GetDataTable("PermissionGroupXADGroup", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionGroupXADGroup could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionGroupXADGroup");

                /// Read the PermissionGroupXUser table from the database and add it to the PermissionModel object.
                _mainCommand = "SELECT * FROM PermissionGroupXUser";
                _dataTable = dbManager.GetDataTable("PermissionGroupXUser", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionGroupXUser could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionGroupXUser");

                /// Read the PermissionGroupXApiCommand table from the database and add it to the PermissionModel object.
                _mainCommand = "SELECT * FROM PermissionGroupXApiCommand";
                _dataTable = dbManager.GetDataTable("PermissionGroupXApiCommand", _mainCommand, 360);
                if (_dataTable == null)
                {
                    throw new Exception("Table PermissionGroupXApiCommand could not be read from the database.");
                }
                _permissionModel.FillLists(_dataTable, "PermissionGroupXApiCommand");
            }

            // Initialize runs after all tables have been filled, so it sees the complete model.
            _permissionModel.Initialize();

            return _permissionModel;
        }

        /// <summary>
        /// Write the insert factory model script from the tree view model to the temp folder initialized while writing the
        /// factory model data tree files.
        /// </summary>
        /// <param name="path">The path of the temporary save folder to write the query.</param>
        /// <param name="xml">The xml document to parse.</param>
        /// <returns>A string containing the query string.</returns>
        public string WriteInsertFactoryModelScript(string path, string xml)
        {
            return Utility.ParseInsertFactoryModelScript(path, xml);
        }

        /// <summary>
        /// An event handler to get sql informations.
        /// </summary>
        /// <param name="obj">The object by whom the function was called.</param>
        /// <param name="e">The sql informations.</param>
        private static void con_InfoMessage(object obj, Microsoft.Data.SqlClient.SqlInfoMessageEventArgs e)
        {
            string _text = (obj as Microsoft.Data.SqlClient.SqlConnection).Database + ":" + e.Message;
            // Only the first error's severity decides the message type. Classes above 16 are shown
            // as errors, everything else as information.
            if (e.Errors[0].Class > 16)
            {
                string _title = (obj as Microsoft.Data.SqlClient.SqlConnection).Database + ":" + e.Message;
                UiMessage.Display(_text, _title, UiMessage.eType.Error);
            }
            else
            {
                string _title = (obj as Microsoft.Data.SqlClient.SqlConnection).Database + ":" + e.Message;
                UiMessage.Display(_text, _title, UiMessage.eType.Info);
            }
        }

        /// <summary>
        /// Uploads a customer report logo into the database.
        /// </summary>
        /// <param name="dbManager">The database management system object.</param>
        /// <param name="img">The image data as byte array to save to the database.</param>
        /// <param name="fileName">The logo file name.</param>
        /// <returns>The database information object containing informative messages, whether the function succeeded and an error message.</returns>
        public DbInfo UploadCustomerLogo(IDbManager dbManager, byte[] img, string fileName)
        {
            DbInfo _info = new DbInfo();

            // A null img throws NullReferenceException here rather than returning an error.
            if (img.Length == 0)
            {
                _info.ErrorMessage = "Function 'UploadCustomerLogo': Byte encoded image has length 0!";
                return _info;
            }
            if (string.IsNullOrEmpty(fileName))
            {
                _info.ErrorMessage = "Function 'UploadCustomerLogo': File name is not defined!";
                return _info;
            }

            // A dedicated connection is opened instead of going through dbManager, so the command
            // runs outside any manager transaction.
            using (Microsoft.Data.SqlClient.SqlConnection _con = new Microsoft.Data.SqlClient.SqlConnection(dbManager.ConnectionString))
            {
                _con.InfoMessage += new Microsoft.Data.SqlClient.SqlInfoMessageEventHandler(con_InfoMessage);
                // With false, user errors raise exceptions instead of info messages, so they land
                // in the catch below.
                _con.FireInfoMessageEventOnUserErrors = false;

                try
                {
                    if (_con.State != ConnectionState.Open)
                    {
                        _con.Open();
                    }

                    Microsoft.Data.SqlClient.SqlCommand _cmd =
                        new Microsoft.Data.SqlClient.SqlCommand("IF NOT EXISTS (SELECT * FROM Resources WHERE Name = @name)" +
                        " BEGIN INSERT INTO Resources Values (@name + ' ', @img) END", _con);

                    _cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = fileName;
                    // The image parameter size is set to the array length so the whole byte array
                    // is sent.
                    _cmd.Parameters.Add("@img", SqlDbType.Image, img.Length).Value = img;
                    _cmd.ExecuteNonQuery();

                    _info.Success = true;
                }
                catch (Exception _e)
                {
                    string _message = "The function 'UploadCustomerLogo' threw the following exception: " + _e.Message;
                    _info.ErrorMessage = _message;
                    // The error is both returned and shown in the UI.
                    UiMessage.Display(_message, _message, UiMessage.eType.Error);
                }
                finally
                {
                    if (_con.State != ConnectionState.Closed)
                    {
                        _con.Close();
                    }
                }
            }

            return _info;
        }
    }
}
