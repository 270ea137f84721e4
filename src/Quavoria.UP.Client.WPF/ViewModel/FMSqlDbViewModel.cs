/*
 * Exposes one database connection entry of the factory model to WPF bindings, and reads and writes
 * each connection setting straight through to the FMSqlDb held as BaseItem. The test, update and
 * sync commands do no database work themselves. Each one flips a Triggered flag, and whatever
 * listens for those property changes does the work and reports back through CouldConnect,
 * CouldUpdate and the Processing flags. The import and export commands pass the parent line item
 * and a JSON-backed file serialization service to file-dialog helpers, and any exception they
 * throw is shown as an error message. Label and ObjectName are derived from DbType.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.Services;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class FMSqlDbViewModel : FactoryModelItemViewModel
    {
        #region Private Fields

        /// <summary>
        /// Each command is created on first access by its property getter and then reused, so
        /// bindings always get the same instance.
        /// </summary>
        private RelayCommand _testConnectionCommand;
        private RelayCommand _updateDatabaseCommand;
        private RelayCommand _syncDatabaseCommand;
        private RelayCommand _importDbConnectionCommand;
        private RelayCommand _exportDbConnectionCommand;

        /// <summary>
        /// Built in the constructor from a file stream service and a JSON serializer, and handed to
        /// both the import and the export helpers.
        /// </summary>
        private IFileSerializationService FileSerializationService;

        /// <summary>
        /// The value of the three Triggered flags carries no meaning; only their change
        /// notifications matter, as TestConnection shows.
        /// </summary>
        private bool connectionTestTriggered;
        private bool databaseUpdateTriggered;
        private bool databaseSyncTriggered;
        /// <summary>
        /// Result flags that code outside this class sets after a test or update; their failure
        /// counterparts are kept as the inverse.
        /// </summary>
        private bool couldConnect;
        private bool connectFailure;
        private bool couldUpdate;
        private bool updateFailure;
        private bool connectionTestProcessing;
        private bool databaseUpdateProcessing;
        /// <summary>
        /// Backing field for EditClaimed. CanClaimEdit and CanReleaseClaim are derived from it, and
        /// this class raises no change notification for them.
        /// </summary>
        private bool editClaimed;

        private readonly IWindowFactory messageWindowFactory = new MessageWindowFactory();

        #endregion Private Fields

        #region Protected Properties

        protected FMSqlDb SqlDb
        {
            // Hard cast: the constructor passes an FMSqlDb to the base, so BaseItem is expected to
            // stay that type.
            get { return (FMSqlDb) BaseItem; }
        }

        #endregion Protected Properties

        #region Public Constructors

        public FMSqlDbViewModel(FMSqlDb sqlDb, FactoryModelItemViewModel parent) : base(sqlDb, parent)
        {
            FileSerializationService = new FileSerializationService(new FileStreamService(), 
                                                                    new JsonObjectSerializer());           
            messageWindowFactory = new MessageWindowFactory();
        }

        #endregion Public Constructors

        #region Public Properties

        public ICommand TestConnectionCommand
        {
            get
            {
                // CanTestConnection serves as the CanExecute predicate, so the command stays
                // disabled until Windows authentication is on or both credentials are filled in.
                return _testConnectionCommand ?? (_testConnectionCommand = new RelayCommand(param => TestConnection(), param => CanTestConnection));
            }
        }

        public ICommand UpdateDatabaseCommand
        {
            get
            {
                // No CanExecute predicate is given, so update and sync are always enabled, unlike
                // test, import and export.
                return _updateDatabaseCommand ?? (_updateDatabaseCommand = new RelayCommand(param => UpdateDatabase()));
            }
        }

        public ICommand SyncDatabaseCommand
        {
            get
            {
                return _syncDatabaseCommand ?? (_syncDatabaseCommand = new RelayCommand(param => SyncDatabase()));
            }
        }

        public ICommand ImportDbConnectionCommand
        {
            get
            {
                // Parent.BaseItem is cast to FMLine when the command runs, so the parent view
                // model must wrap an FMLine; import uses the same CanExecute rule as the
                // connection test.
                return _importDbConnectionCommand ?? (_importDbConnectionCommand = new RelayCommand(param => ImportDbConnectionInfo(this.FileSerializationService, (FMLine)this.Parent.BaseItem), param => CanTestConnection));
            }
        }

        public ICommand ExportDbConnectionCommand
        {
            get
            {
                return _exportDbConnectionCommand ?? (_exportDbConnectionCommand = new RelayCommand(param => ExportDbConnectionInfo(this.FileSerializationService, (FMLine)this.Parent.BaseItem), param => CanTestConnection));
            }
        }

        public bool ConnectionTestTriggered
        {
            get { return connectionTestTriggered; }
            set
            {
                // The equality guard means that assigning the current value raises nothing, which
                // is why the trigger methods toggle the flag instead of assigning true.
                if (value != connectionTestTriggered)
                {
                    connectionTestTriggered = value;
                    OnPropertyChanged(nameof(ConnectionTestTriggered), false);
                }
            }
        }

        public bool DatabaseUpdateTriggered
        {
            get { return databaseUpdateTriggered; }
            set
            {
                if (value != databaseUpdateTriggered)
                {
                    databaseUpdateTriggered = value;
                    OnPropertyChanged(nameof(DatabaseUpdateTriggered), false);
                }
            }
        }

        public bool DatabaseSyncTriggered
        {
            get { return databaseSyncTriggered; }
            set
            {
                if (value != databaseSyncTriggered)
                {
                    databaseSyncTriggered = value;
                    OnPropertyChanged(nameof(DatabaseSyncTriggered), false);
                }
            }
        }

        /// <summary>
        /// There is no equality guard, so every set raises notifications, and ConnectFailure always
        /// becomes the opposite: setting CouldConnect to false gives ConnectFailure true. The view
        /// can therefore bind success and failure states separately.
        /// </summary>
        public bool CouldConnect
        {
            get { return couldConnect; }
            set
            {
                couldConnect = value;
                ConnectFailure = !couldConnect;
                OnPropertyChanged(nameof(CouldConnect), false);
            }
        }

        public bool ConnectFailure
        {
            get { return connectFailure; }
            set
            {
                connectFailure = value;
                OnPropertyChanged(nameof(ConnectFailure), false);
            }
        }

        public bool CouldUpdate
        {
            get { return couldUpdate; }
            set
            {
                // Same pairing as CouldConnect: UpdateFailure becomes the inverse on every set.
                couldUpdate = value;
                UpdateFailure = !couldUpdate;
                OnPropertyChanged(nameof(CouldUpdate), false);
            }
        }

        public bool UpdateFailure
        {
            get { return updateFailure; }
            set
            {
                updateFailure = value;
                OnPropertyChanged(nameof(UpdateFailure), false);
            }
        }

        /// <summary>
        /// True when Windows authentication is on, or when User and Password are both non-empty.
        /// For example, User "u" with an empty Password and Windows authentication off gives false.
        /// This also gates import and export.
        /// </summary>
        public bool CanTestConnection
        {
            get
            {
                // SQL Server users may use windows auth and not the User/Pass
                if (UseWindowsAuthentication || (!String.IsNullOrEmpty(this.User) && !String.IsNullOrEmpty(Password)))
                {
                    return true;
                }

                return false;
            }
        }

        public bool ConnectionTestProcessing
        {
            get { return connectionTestProcessing; }
            set
            {
                if (value != connectionTestProcessing)
                {
                    connectionTestProcessing = value;
                    OnPropertyChanged(nameof(ConnectionTestProcessing), false);
                }
            }
        }

        public bool DatabaseUpdateProcessing
        {
            get { return databaseUpdateProcessing; }
            set
            {
                if (value != databaseUpdateProcessing)
                {
                    databaseUpdateProcessing = value;
                    OnPropertyChanged(nameof(DatabaseUpdateProcessing), false);
                }
            }
        }

        public string BackupPath
        {

            get { return SqlDb.BackupPath; }
            set
            {
                // Setters backed by the model write the new value into SqlDb before notifying, and
                // they pass true to OnPropertyChanged where the UI-only flags pass false.
                if (value == SqlDb.BackupPath) { return; }
                SqlDb.BackupPath = value;
                OnPropertyChanged(nameof(BackupPath), true);
            }
            
        }

        public QuavoriaDbType DbType
        {
            get { return SqlDb.DbType; }
            set
            {
                if (value != SqlDb.DbType)
                {
                    SqlDb.DbType = value;
                    OnPropertyChanged(nameof(DbType));
                }
            }
        }

        public bool UseEncryption
        {
            get { return SqlDb.UseEncryption; }
            set
            {
                if (value != SqlDb.UseEncryption)
                {
                    SqlDb.UseEncryption = value;
                    OnPropertyChanged(nameof(UseEncryption), true);
                }
            }
        }

        public string Name
        {
            get { return SqlDb.Name; }
            set
            {
                if (value != SqlDb.Name)
                {
                    SqlDb.Name = value;
                    OnPropertyChanged(nameof(Name), true);
                }
            }
        }

        public string Password
        {
            get { return SqlDb.Password; }
            set
            {
                if (value != SqlDb.Password)
                {
                    SqlDb.Password = value;
                    OnPropertyChanged(nameof(Password), true);
                }
            }
        }

        public string Server
        {
            get { return SqlDb.Server; }
            set
            {
                if (value != SqlDb.Server)
                {
                    SqlDb.Server = value;
                    OnPropertyChanged(nameof(Server), true);
                }
            }
        }

        public string User
        {
            get { return SqlDb.User; }
            set
            {
                if (value != SqlDb.User)
                {
                    SqlDb.User = value;
                    OnPropertyChanged(nameof(User), true);
                }
            }
        }

        public bool UseWindowsAuthentication
        {
            get { return SqlDb.UseWindowsAuthentication; }
            set
            {
                if (value != SqlDb.UseWindowsAuthentication)
                {
                    SqlDb.UseWindowsAuthentication = value;
                    OnPropertyChanged(nameof(UseWindowsAuthentication), true);
                }
            }
        }

        public int ConnectTimeout
        {
            get { return SqlDb.ConnectTimeout; }
            set
            {
                if (value != SqlDb.ConnectTimeout)
                {
                    SqlDb.ConnectTimeout = value;
                    OnPropertyChanged(nameof(ConnectTimeout), true);
                }
            }
        }

        public bool EditClaimed
        {
            get { return editClaimed; }
            set
            {
                if (value != editClaimed)
                {
                    editClaimed = value;
                    OnPropertyChanged(nameof(EditClaimed), false);
                }
            }
        }

        public bool CanClaimEdit
        {
            get { return (!EditClaimed); }
        }

        public bool CanReleaseClaim
        {
            get { return (EditClaimed); }
        }

        public override string Label
        {
            get
            {
                // Any DbType other than ParamDb, ResultDb or PersistenceDb yields an empty label.
                string label = "";

                if (this.DbType == QuavoriaDbType.ParamDb)
                {
                    label = Utility.GetLocalizedString(nameof(LangResources.LangResources.FacMod_ParamDb));
                }
                else if (this.DbType == QuavoriaDbType.ResultDb)
                {
                    label = Utility.GetLocalizedString(nameof(LangResources.LangResources.FacMod_ResultDb));
                }
                else if (this.DbType == QuavoriaDbType.PersistenceDb)
                {
                    label = Utility.GetLocalizedString(nameof(LangResources.LangResources.FacMod_PersistenceDb));
                }
                
                return label;
            }
        }

        public override string ObjectName
        {
            // Returns the enum member name, which is not localized, unlike Label.
            get { return DbType.ToString(); }
        }

        #endregion Public Properties

        #region Public Methods

        public string GetConnectionString(SqlServerHost sqlDbHost)
        {
            // Delegates entirely to the FMSqlDb model with the given host.
            return SqlDb.GetConnectionString(sqlDbHost);
        }

        #endregion Public Methods

        #region Private Methods

        private void TestConnection()
        {
            // Toggling guarantees that the setter sees a changed value, so ConnectionTestTriggered
            // is raised on every click. After two clicks the flag is false again, so listeners
            // must react to the notification, not to the value.
            this.ConnectionTestTriggered = !ConnectionTestTriggered;
        }

        private void UpdateDatabase()
        {
            // Same toggle pattern as TestConnection, so every click raises
            // DatabaseUpdateTriggered.
            this.DatabaseUpdateTriggered = !DatabaseUpdateTriggered;
        }

        private void SyncDatabase()
        {
            this.DatabaseSyncTriggered = !DatabaseSyncTriggered;
        }

        private void ImportDbConnectionInfo(IFileSerializationService fileSerializationService, FMLine line)
        {
            try
            {
                // The helper runs the file dialog with the given service and line. Afterwards the
                // connection fields are re-notified so that bound controls read them again from
                // SqlDb.
                Utility.FileDialogImportDbConnection(fileSerializationService, line);

                this.OnPropertyChanged(nameof(Server), false);
                this.OnPropertyChanged(nameof(Password), false);
                this.OnPropertyChanged(nameof(User), false);
                this.OnPropertyChanged(nameof(UseEncryption), false);
                this.OnPropertyChanged(nameof(UseWindowsAuthentication), false);
                this.OnPropertyChanged(nameof(Name), false);
                this.OnPropertyChanged(nameof(ConnectTimeout), false);

            }
            catch (Exception e)
            {
                // The exception is not rethrown. Its message goes to UiMessage.Display and also to
                // a message window built from the Msg, MsgType and MsgBoxType keys.
                Project.UiMessage.Display(e.Message, e.Message, Project.UiMessage.eType.Error);
                SortedList<string, object> messageInfo = new SortedList<string, object>();
                messageInfo.Add("Msg", e.Message);
                messageInfo.Add("MsgType", Quavoria.Project.UiMessage.eType.Error);
                messageInfo.Add("MsgBoxType", MessageBoxType.Ok);
                messageWindowFactory.CreateNewWindow(messageInfo);
            }

        }

        private void ExportDbConnectionInfo(IFileSerializationService fileSerializationService, FMLine line)
        {
            try
            {
                // Nothing is re-notified after export; failures are reported the same way as in
                // import.
                Utility.FileDialogExportDbConnection(fileSerializationService, line);
            }
            catch (Exception e)
            {
                Project.UiMessage.Display(e.Message, e.Message, Project.UiMessage.eType.Error);
                SortedList<string, object> messageInfo = new SortedList<string, object>();
                messageInfo.Add("Msg", e.Message);
                messageInfo.Add("MsgType", Quavoria.Project.UiMessage.eType.Error);
                messageInfo.Add("MsgBoxType", MessageBoxType.Ok);
                messageWindowFactory.CreateNewWindow(messageInfo);
            }

        }

        #endregion Private Methods
    }
}
