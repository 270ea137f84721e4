using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Represents a general model that defines a generic thematic model and stores all request parameters.
    /// </summary>
    public class GeneralThematicModel : ThematicModel
    {
        /// <summary>
        /// Gets thematic model type the current thematic model belongs to.
        /// </summary>
        public override string Name => ThematicModelType.General.ToString();

        /// <summary>
        /// Gets all request parameters.
        /// </summary>
        public List<KeyValueObject> RequestParameters { get; } = new List<KeyValueObject>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralThematicModel"/> class.
        /// </summary>
        public GeneralThematicModel() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralThematicModel"/> class.
        /// </summary>
        /// <param name="displayName">User friendly name.</param>
        /// <param name="line">Identifier of the fm-line the model belongs to.</param>
        /// <param name="target">Target database the model accesses.</param>
        public GeneralThematicModel(string displayName, FMLine line, QuavoriaDbType target) : base(ThematicModelType.General, displayName, line, target, null)
        { }

        /// <summary>
        /// executes the selected web api command.
        /// </summary>
        /// <param name="dbManager">Instance of <see cref="IDbManager"/>.</param>
        /// <returns>The query result.</returns>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            // The awaited empty task gives the method an await so it can keep the async signature;
            // all work after it runs synchronously.
            await Task.Run(() => { });

            object returnValue = null;

            // Loading lookup tables and the connectivity test skip this check; every other command
            // must pass a three-attempt connection test and needs DbCommands set, otherwise it
            // throws before any database work.
            if (SelectedCommand != WebApiCommand.LoadIdNameTables && SelectedCommand != WebApiCommand.TestDatabaseConnectivity)
            {
                // The argument 3 is passed straight to the connection test and is not derived from
                // any request parameter.
                DbLogin testLogin = dbManager.TestDatabaseConnection(3);
                if (!testLogin.Success)
                {
                    throw new Exception($"The database connection failed: {testLogin.ErrorMessage}");
                }
                // LoadIdNameTables also calls DbCommands below but is excluded from this check, so
                // there it relies on DbCommands being set already.
                if (dbManager.DbCommands == null)
                {
                    throw new Exception("The dbManager.DbCommands are not defined.");
                }
            }

            switch (SelectedCommand)
            {
                case WebApiCommand.UpdateDatabase:
                    returnValue = dbManager.DbCommands.UpdateDatabase(dbManager, this);
                    break;
                case WebApiCommand.TestDatabaseConnectivity:
                    // Returns the login result as data rather than throwing, so a failed
                    // connection reaches the caller as a value.
                    returnValue = dbManager.TestDatabaseConnection(3);
                    break;
                case WebApiCommand.LoadIdNameTables:
                    // Each value is unboxed directly to bool; a missing key throws from
                    // GetRequestParameter and a non-bool value throws an invalid cast.
                    bool loadParamDbTables = (bool)GetRequestParameter("LoadParamDbTables");
                    bool loadResultDbTables = (bool)GetRequestParameter("LoadResultDbTables");
                    // The version database flag is read from the "UpdateDatabase" request key.
                    bool lodadVersionDb = (bool)GetRequestParameter("UpdateDatabase");
                    // The result flag is passed before the parameter flag, the reverse of the
                    // order in which they are read above.
                    returnValue = dbManager.DbCommands.LoadIdNameTables(dbManager, this, loadResultDbTables, loadParamDbTables, lodadVersionDb);
                    break;
                case WebApiCommand.DownloadArchive:
                    // The "as" cast yields null for any other type, and the Any call below then
                    // throws on it.
                    AverageArchiveCollection averageArchives = GetRequestParameter("AverageArchives") as AverageArchiveCollection;
                    List<InfoChunkEntry> infoChunkEntries = new List<InfoChunkEntry>
                    {
                        new InfoChunkEntry("Line", GetRequestParameter("Line").ToString()),
                        new InfoChunkEntry("PresentationPath", GetRequestParameter("PresentationPath").ToString()),
                        new InfoChunkEntry("Rapport", GetRequestParameter("PresentationReportValue").ToString())
                    };
                    // Only active archives are passed; when none is active an empty list is sent.
                    // DbCommands must implement IResultDbCommands here, or the "as" cast gives
                    // null.
                    List<int> averageIds = (dbManager.DbCommands as IResultDbCommands).GetIdsOfLastAverages(dbManager, Convert.ToInt32(GetRequestParameter("PkIdent")),
                        averageArchives.Archives.Any(i => i.Active == true) ? averageArchives.Archives.Where(i => i.Active == true).ToList() : new List<AverageArchive>());
                    List<ArchiveFileInfo> archiveFileInfos = (dbManager.DbCommands as IResultDbCommands).GetArchiveFileInfoDO(dbManager, averageIds);

                    // An empty lookup ends the request with an exception instead of returning
                    // download parameters without files.
                    if (archiveFileInfos.Count == 0)
                    {
                        throw new Exception("Archive file infos could not be found in the database.");
                    }

                    ArchiveDownloadParameters adp = new ArchiveDownloadParameters
                    {
                        InfoChunkEntries = infoChunkEntries,
                        ArchiveFileInfos = archiveFileInfos,
                        BasePath = GetRequestParameter("BasePath").ToString(),
                        AlternativPath = GetRequestParameter("AlternativePath").ToString()
                    };
                    // Separate call is needed, since the reference variable is used in the method.
                    adp.ConstructFileName();
                    returnValue = adp;
                    break;
                // Gathers the last change, the last login and the last backup time of the named
                // database into one object for the client.
                case WebApiCommand.ChangeNotification:
                    returnValue = new ChangeNotificationObject
                    {
                        ChangeLogEntry = (dbManager.DbCommands as IParamDbCommands).GetLastChange(dbManager),
                        LogEntry = (dbManager.DbCommands as IParamDbCommands).GetLastLogin(dbManager),
                        BackupTime = (dbManager.DbCommands as IParamDbCommands).GetLastBackupTime(dbManager, GetRequestParameter("Database").ToString())
                    };
                    break;
                // The restore runs before the logout, so the returned logout result carries
                // whether the database was restored; without "RestoreDatabase" set,
                // DatabaseRestored stays false.
                case WebApiCommand.ReleaseClaim:
                    bool releaseClaim = false;

                    if ((bool)GetRequestParameter("RestoreDatabase"))
                    {
                        releaseClaim = dbManager.DbCommands.RestoreDatabase(dbManager, GetRequestParameter("Database").ToString());
                    }
                    DbLogin dbLogout = (dbManager.DbCommands as IParamDbCommands).Logout(dbManager, GetRequestParameter("User").ToString());
                    dbLogout.DatabaseRestored = releaseClaim;
                    returnValue = dbLogout;
                    break;
                // A backup is taken only after a successful login and is given the login time; a
                // failed login is returned without a backup.
                case WebApiCommand.ClaimEdit:
                    DbLogin dbLogin = (dbManager.DbCommands as IParamDbCommands).Login(dbManager, GetRequestParameter("User").ToString());
                    if (dbLogin.Success)
                    {
                        dbLogin.DatabaseBackedup = dbManager.DbCommands.BackupDatabase(dbManager, GetRequestParameter("Database").ToString(), GetRequestParameter("BackupPath").ToString(),
                            dbLogin.LoginTime);
                    }
                    returnValue = dbLogin;
                    break;
                case WebApiCommand.CheckDbEditStatus4User:
                    returnValue = (dbManager.DbCommands as IParamDbCommands).CheckEditStatus4User(dbManager, GetRequestParameter("User").ToString());
                    break;
                case WebApiCommand.CheckDbEditStatus4All:
                    returnValue = (dbManager.DbCommands as IParamDbCommands).CheckEditStatus4All(dbManager);
                    break;
                // Commands not listed here return null.
                default:
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Sets thematic model values defined by request.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public override void SetValue(string propertyName, object value)
        {
            // Only public properties declared on this type or its bases are found; unknown names
            // are ignored silently.
            PropertyInfo pi = GetType().GetProperty(propertyName);
            if (pi != null)
            {
                // Convert.ChangeType needs an IConvertible value, so enum or complex property
                // types may throw here.
                pi.SetValue(this, Convert.ChangeType(value, pi.PropertyType));
            }
        }

        /// <summary>
        /// Create a copy of the thematic model with new name.
        /// </summary>
        /// <param name="newName">The thematic model new name.</param>
        /// <param name="isBackup">Flag indicating, whether copy is from active, or from backup update job thematic model container.</param>
        /// <returns>Copy of the model.</returns>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // Only name, line and target are carried over; request parameters and the selected
            // command are not copied.
            return new GeneralThematicModel(newName, Line, Target);
        }

        /// <summary>
        /// Adds a new key-value request parameter to the list of request parameters 
        /// and edits an existing value if the key already exists.
        /// </summary>
        /// <param name="keyValueObject">Key-Value object.</param>
        public void AddRequestParameter(KeyValueObject keyValueObject)
        {
            // Keys are compared case-sensitively; an existing entry keeps its object and only its
            // value is replaced, so keys stay unique.
            if (RequestParameters.Any(i => i.Key == keyValueObject.Key))
            {
                RequestParameters.Where(i => i.Key == keyValueObject.Key).First().ObjectValue = keyValueObject.ObjectValue;
            }
            else
            {
                RequestParameters.Add(keyValueObject);
            }
        }

        /// <summary>
        /// Retrieves a value for a specific key from the list of request parameters.
        /// </summary>
        /// <param name="key">Request parameter key.</param>
        /// <returns>The value stored for the key.</returns>
        private object GetRequestParameter(string key)
        {
            // A missing key throws rather than returning null, so every command's required
            // parameters must be added before execution.
            if (RequestParameters.Any(i => i.Key == key))
            {
                return RequestParameters.Where(i => i.Key == key).First().ObjectValue;
            }
            else
            {
                throw new Exception($"The {key} was not added to the request parameters.");
            }
        }
    }
}
