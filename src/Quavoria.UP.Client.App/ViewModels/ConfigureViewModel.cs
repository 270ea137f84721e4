/*
 * Edits the application's connection settings: web API and serialization service URLs, TLS,
 * dashboard visibility, domain credentials and the selected factory line's result-database login,
 * writing most changes both to App.Config and to the shared CommonAppWorkspace. Host names are
 * pulled out of the stored service URLs and written back into them by splitting on '/'. A database
 * connection test runs on a BackgroundWorker, which blocks on an async command delegation and
 * shows the DbLogin outcome in message windows when it completes. Connection details can be
 * imported or exported through file dialogs or by dropping an .rdci file, and Save persists the
 * configuration and announces it through ApplicationCallback.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.App.LangResources;
using Quavoria.UP.Client.App.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.Services;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Utility = Quavoria.UP.Client.WPF.Models.Utility;

namespace Quavoria.UP.Client.App.ViewModels
{
    /// <summary>
    /// Workspace view model that also accepts dropped files; property setters push values into
    /// App.Config and the workspace immediately, so nothing reaches disk until Save writes the XML.
    /// </summary>
    public class ConfigureViewModel : WorkspaceViewModel, IFileDragDropTarget
    {
        #region Fields

        /// <summary>
        /// Builds the Ok-button message windows used to report import, export and connection-test
        /// errors and results.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory = new MessageWindowFactory();

        /// <summary>
        /// Taken from the workspace passed to the constructor; Initialize rebuilds its Lines and
        /// Save serializes it in local mode.
        /// </summary>
        private readonly FactoryModel _factoryModel;
        /// <summary>
        /// Shared workspace holding the live connection strings and authentication manager that
        /// most properties read and write.
        /// </summary>
        private readonly CommonAppWorkspace _appWorkspace;

        // file serializer
        private IFileSerializationService FileSerializationService;

        private RelayCommand _saveCommand;
        private RelayCommand _testDbConnectionCommand;
        private RelayCommand _importDbConnectionCommand;
        private RelayCommand _exportDbConnectionCommand;
        private RelayCommand _closeCommand;

        /// <summary>
        /// Runs the database connection test off the UI thread; its handlers are attached only by
        /// the workspace constructor.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        /// <summary>
        /// Set before RunWorkerAsync so that DoWork and RunWorkerCompleted know which job the
        /// worker is running; the test is the only operation handled here.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;

        /// <summary>
        /// Line whose ResultDb login the SQLUser/SQLPassword fields edit and which the test, import
        /// and export commands act on.
        /// </summary>
        private FMLine selectedLine;

        /// <summary>
        /// Start/cancel button states, toggled by the worker handlers.
        /// </summary>
        private bool startEnabled = true;
        private bool cancelEnabled;

        /// <summary>
        /// Outcome of the last connection test; setting it also sets connectFailure to the opposite
        /// value.
        /// </summary>
        private bool couldConnect;
        private bool connectFailure;

        /// <summary>
        /// Last text passed to the Password setter; the setter compares it with the stored password
        /// to tell a first keystroke from later edits.
        /// </summary>
        private string password;

        #endregion

        #region Properties

        /// <summary>
        /// Changing the selection does not raise CanTestConnection, SQLUser or SQLPassword, so
        /// bindings on those refresh only when something else notifies them.
        /// </summary>
        public FMLine SelectedLine
        {
            get { return selectedLine; }
            set
            {
                if (value == selectedLine)
                    return;

                selectedLine = value;
                OnPropertyChanged();
            }
        }

        public override string DisplayName
        {
            get { return base.DisplayName; }
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves the factory model, workspace and serializer unset and attaches no worker
        /// handlers, so most members need the other constructor.
        /// </summary>
        public ConfigureViewModel()
        {
        }

        /// <summary>
        /// Wires the worker, creates a JSON file serializer for connection import/export and then
        /// loads the factory lines for the current local/remote mode.
        /// </summary>
        public ConfigureViewModel(CommonAppWorkspace commonAppWorkspace)
        {
            _factoryModel = commonAppWorkspace.FactoryModel;
            _appWorkspace = commonAppWorkspace;

            messageWindowFactory = new MessageWindowFactory();

            // Handlers must be attached before TestDatabaseConnection can start the worker.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            FileSerializationService = new FileSerializationService(new FileStreamService(), new JsonObjectSerializer());

            Initialize(AppWorkspace.IsLocal);
        }

        #endregion

        #region NotifyPropertyChanged Members

        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled)
                    return;

                startEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled)
                    return;

                cancelEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Switching mode reloads the factory lines through Initialize, which also raises the
        /// IsLocal notification, so the setter raises none itself.
        /// </summary>
        public bool IsLocal
        {
            get { return AppWorkspace.IsLocal; }
            set
            {
                if (AppWorkspace.IsLocal == value)
                    return;

                AppWorkspace.IsLocal = value;
                Initialize(value);
            }
        }

        /// <summary>
        /// Gets or replaces only the host part of the service URLs; one host value is applied to
        /// both the web API and the serialization service connections.
        /// </summary>
        public string Server
        {
            get
            {
                return ParseServerName(Base.Models.WebServiceType.WebApi);
            }
            set
            {
                //Web API Server
                string webApiConnection = ApplyServerName(value, Base.Models.WebServiceType.WebApi);

                // ApplyServerName returns an empty string when the stored connection has no
                // non-empty parts, in which case that connection is left untouched.
                if (!string.IsNullOrEmpty(webApiConnection))
                {
                    _appWorkspace.WebApiServiceConnection = webApiConnection;
                    App.Config.WebApiServiceConnection = webApiConnection;

                    OnPropertyChanged("LocalhostWarning");
                    OnPropertyChanged("WebApiUrl");
                }

                //Serialization Server
                string serializationConnection = ApplyServerName(value, Base.Models.WebServiceType.SerializationService);

                if (!string.IsNullOrEmpty(serializationConnection))
                {
                    _appWorkspace.SerializationServiceConnection = serializationConnection;
                    App.Config.SerializationServiceConnection = serializationConnection;

                    OnPropertyChanged("SerializationService");
                }
            }
        }

        /// <summary>
        /// True means request persistence goes through the service, false means directly to the
        /// database; the choice is stored in both App.Config and the workspace, and the
        /// notification is raised even when the value did not change.
        /// </summary>
        public bool Serialization
        {
            get { return AppWorkspace.CommonAppWorkspace.WebApiRequestPersistanceType == ConnectionStoreGeneral.eConnectionType.Service; }
            set
            {
                if (value)
                {
                    App.Config.WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Service;
                    AppWorkspace.CommonAppWorkspace.WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Service;
                }
                else
                {
                    App.Config.WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Database;
                    AppWorkspace.CommonAppWorkspace.WebApiRequestPersistanceType = ConnectionStoreGeneral.eConnectionType.Database;
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// App.Config is updated before ApplyTls rewrites the URL schemes, so the getter already
        /// reports the new value while the rewrite runs.
        /// </summary>
        public bool UseTls
        {
            get { return App.Config.UseTls; }
            set
            {
                if (value == App.Config.UseTls)
                    return;

                App.Config.UseTls = value;

                ApplyTls(value);

                OnPropertyChanged();
            }
        }

        public bool ShowDashboard
        {
            get { return App.Config.ShowDashboard; }
            set
            {
                if (value == App.Config.ShowDashboard)
                    return;

                App.Config.ShowDashboard = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gates the test, import and export commands: each needs a selected line.
        /// </summary>
        public bool CanTestConnection
        {
            get
            {
                if (SelectedLine != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// No equality check, so every assignment raises a notification and also updates
        /// ConnectFailure.
        /// </summary>
        public bool CouldConnect
        {
            get { return couldConnect; }
            set
            {
                couldConnect = value;
                ConnectFailure = !couldConnect;

                OnPropertyChanged();
            }
        }

        public bool ConnectFailure
        {
            get { return connectFailure; }
            set
            {
                connectFailure = value;

                OnPropertyChanged();
            }
        }

        public string SerializationService
        {
            get { return _appWorkspace.SerializationServiceConnection; }
            set
            {
                if (value == _appWorkspace.SerializationServiceConnection)
                    return;

                App.Config.SerializationServiceConnection = value;
                _appWorkspace.SerializationServiceConnection = value;

                OnPropertyChanged();
            }
        }

        public string SerializationDatabase
        {
            get { return _appWorkspace.SerializationDatabaseConnection; }
            set
            {
                if (value == _appWorkspace.SerializationDatabaseConnection)
                    return;

                App.Config.SerializationDatabaseConnection = value;
                _appWorkspace.SerializationDatabaseConnection = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Also raises Server because the host shown by Server is parsed from this URL.
        /// </summary>
        public string WebApiUrl
        {
            get { return _appWorkspace.WebApiServiceConnection; }
            set
            {
                if (value == _appWorkspace.WebApiServiceConnection)
                    return;

                App.Config.WebApiServiceConnection = value;
                _appWorkspace.WebApiServiceConnection = value;

                OnPropertyChanged();
                OnPropertyChanged("Server");
            }
        }

        /// <summary>
        /// Compares the whole host part, case-insensitively, with "localhost", so a host with a
        /// port such as "localhost:5000" gives false.
        /// </summary>
        public bool LocalhostWarning
        {
            get
            {
                if (Server.Equals("localhost", System.StringComparison.InvariantCultureIgnoreCase))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Input without a backslash is ignored and no change notification is raised either way.
        /// </summary>
        public string User
        {
            get { return _appWorkspace.AlternativeUserName; }
            set
            {
                // value must equal <x>\<y>
                if (value.Contains(@"\"))
                {
                    // The text before the backslash becomes the second DomainUser argument and the
                    // text after it the first; "DOM\alice" gives DomainUser("alice", "DOM"), and
                    // default credentials are turned off for it.
                    _appWorkspace.AlternativeUserName = value;

                    _appWorkspace.AuthenticationManager.User = new DomainUser(value.Split('\\')[1], value.Split('\\')[0]);
                    _appWorkspace.AuthenticationManager.User.UseDefaultCredentials = false;
                }
            }
        }

        /// <summary>
        /// The stored password is rebuilt one character per edit from the bound text box: a shorter
        /// value removes one character from the end (or clears all when empty), any other value
        /// appends its last character.
        /// </summary>
        public string Password
        {
            get { return password; }
            set
            {
                // When nothing has been cached yet but the stored password already holds
                // characters, those are cleared first so the first keystroke starts from an empty
                // password.
                _appWorkspace.AuthenticationManager.User.UseDefaultCredentials = false;

                // if intial, ensure empty
                if (string.IsNullOrEmpty(password) & _appWorkspace.AuthenticationManager.User.Password.Length > 0)
                    _appWorkspace.AuthenticationManager.User.Password.Clear();

                // Worked trace: stored "ab", value "abc" appends 'c'; value "a" removes 'b'; value
                // "" clears everything.
                if (value.Length < _appWorkspace.AuthenticationManager.User.Password.Length)
                {
                    if (value.Length == 0)
                        _appWorkspace.AuthenticationManager.User.Password.Clear();
                    else
                    {
                        int removeIndex = _appWorkspace.AuthenticationManager.User.Password.Length - 1;
                        if (removeIndex >= 0)
                            _appWorkspace.AuthenticationManager.User.Password.RemoveAt(removeIndex);
                    }
                }
                else
                    _appWorkspace.AuthenticationManager.User.Password.AppendChar(value.Last());

                //cache last
                password = value;
            }
        }

        /// <summary>
        /// The getter shows one asterisk per character of the real user name, and the setter
        /// applies the same one-character edit scheme as Password to ResultDb.User.
        /// </summary>
        public string SQLUser
        {
            get
            {
                if (SelectedLine != null && SelectedLine.ResultDb != null)
                    return string.Concat(Enumerable.Repeat("*", SelectedLine.ResultDb.User.Length));

                return "";
            }
            set
            {
                if (SelectedLine != null && SelectedLine.ResultDb != null)
                {
                    // Stored "sa", value "sa*" appends '*'; because the box shows asterisks, the
                    // character appended is whatever is last in the value.
                    if (value.Length < SelectedLine.ResultDb.User.Length)
                    {
                        if (value.Length == 0)
                            SelectedLine.ResultDb.User = "";
                        else
                        {
                            int removeIndex = SelectedLine.ResultDb.User.Length - 1;
                            if (removeIndex >= 0)
                                SelectedLine.ResultDb.User = SelectedLine.ResultDb.User.Remove(removeIndex);
                        }
                    }
                    else
                        SelectedLine.ResultDb.User += value.Last().ToString();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Masked in the same way as SQLUser, but edits ResultDb.Password.
        /// </summary>
        public string SQLPassword
        {
            get
            {
                if (SelectedLine != null && SelectedLine.ResultDb != null)
                    return string.Concat(Enumerable.Repeat("*", SelectedLine.ResultDb.Password.Length));

                return "";
            }
            set
            {
                if (SelectedLine != null && SelectedLine.ResultDb != null)
                {
                    if (value.Length < SelectedLine.ResultDb.Password.Length)
                    {
                        if (value.Length == 0)
                            SelectedLine.ResultDb.Password = "";
                        else
                        {
                            int removeIndex = SelectedLine.ResultDb.Password.Length - 1;
                            if (removeIndex >= 0)
                                SelectedLine.ResultDb.Password = SelectedLine.ResultDb.Password.Remove(removeIndex);
                        }
                    }
                    else
                        SelectedLine.ResultDb.Password += value.Last().ToString();
                }

                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and reused afterwards.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new RelayCommand(param => Save());

                return _saveCommand;
            }
        }

        public ICommand TestDbConnectionCommand
        {
            get
            {
                if (_testDbConnectionCommand == null)
                    _testDbConnectionCommand = new RelayCommand(param => TestDatabaseConnection(), param => CanTestConnection);

                return _testDbConnectionCommand;
            }
        }

        public ICommand ImportDbConnectionCommand
        {
            get
            {
                if (_importDbConnectionCommand == null)
                    _importDbConnectionCommand = new RelayCommand(param => ImportDbConnectionInfo(FileSerializationService, SelectedLine), param => CanTestConnection);

                return _importDbConnectionCommand;
            }
        }

        public ICommand ExportDbConnectionCommand
        {
            get
            {
                if (_exportDbConnectionCommand == null)
                    _exportDbConnectionCommand = new RelayCommand(param => ExportDbConnectionInfo(FileSerializationService, SelectedLine), param => CanTestConnection);

                return _exportDbConnectionCommand;
            }
        }

        public ICommand CloseWindowCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(param => Close());

                return _closeCommand;
            }
        }

        #endregion

        /// <summary>
        /// Only the first dropped path is considered, and only when its extension is .rdci in any
        /// letter case; no change notifications are raised after this import.
        /// </summary>
        public void OnFileDrop(string[] filepaths)
        {
            if (filepaths.Length == 0)
                return;

            if (System.IO.Path.GetExtension(filepaths[0]).Equals(".rdci", StringComparison.InvariantCultureIgnoreCase))
                Utility.ImportDbConnection(FileSerializationService, filepaths[0], SelectedLine);
        }

        public override void UpdateLanguage()
        {
        }

        /// <summary>
        /// After a dialog import, the selection and both masked fields are re-announced so the
        /// bound views pick up the imported login.
        /// </summary>
        private void ImportDbConnectionInfo(IFileSerializationService fileSerializationService, FMLine line)
        {
            try
            {
                Utility.FileDialogImportDbConnection(fileSerializationService, line);
                OnPropertyChanged("SelectedLine");
                OnPropertyChanged("SQLPassword");
                OnPropertyChanged("SQLUser");
            }
            catch (Exception ex)
            {
                // Failures are reported twice: through UiMessage.Display and in a separate message
                // window built from the same text.
                UiMessage.Display(ex.Message, ex.Message, UiMessage.eType.Error);
                var arguments = new SortedList<string, object>
                {
                    { "Msg", ex.Message },
                    { "MsgType",  UiMessage.eType.Error },
                    { "MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(arguments);
            }
        }

        private void ExportDbConnectionInfo(IFileSerializationService fileSerializationService, FMLine line)
        {
            try
            {
                // Any exception from the dialog or serializer is caught and reported the same way
                // as in ImportDbConnectionInfo.
                Utility.FileDialogExportDbConnection(fileSerializationService, line);
            }
            catch (Exception ex)
            {
                UiMessage.Display(ex.Message, ex.Message, UiMessage.eType.Error);
                var arguments = new SortedList<string, object>
                {
                    { "Msg", ex.Message },
                    { "MsgType",  UiMessage.eType.Error },
                    { "MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(arguments);
            }
        }

        /// <summary>
        /// Switches the scheme of both service URLs by plain text replacement; assigning through
        /// the WebApiUrl and SerializationService setters also stores the result in App.Config and
        /// the workspace and raises notifications.
        /// </summary>
        private void ApplyTls(bool useTls)
        {
            if (useTls)
            {
                //Web Api
                if (!WebApiUrl.Contains("https"))
                    WebApiUrl = WebApiUrl.Replace("http", "https");

                //Serialization Service
                if (!SerializationService.Contains("https"))
                    SerializationService = SerializationService.Replace("http", "https");
            }
            else
            {
                //Web Api
                if (WebApiUrl.Contains("https"))
                    WebApiUrl = WebApiUrl.Replace("https", "http");

                //Serialization Service
                if (SerializationService.Contains("https"))
                    SerializationService = SerializationService.Replace("https", "http");
            }
        }

        /// <summary>
        /// Returns the first '/'-separated part of the chosen connection that is neither empty nor
        /// a scheme, and falls back to the whole connection string when no such part exists.
        /// </summary>
        private string ParseServerName(WebServiceType webServiceType)
        {
            string server = _appWorkspace.WebApiServiceConnection;
            if (webServiceType == WebServiceType.SerializationService)
                server = _appWorkspace.SerializationServiceConnection;
            if (webServiceType == WebServiceType.AuthenticationService)
                server = _appWorkspace.AuthenticationServiceConnection;

            string[] serviceParts = _appWorkspace.WebApiServiceConnection.Split('/');
            if (webServiceType == WebServiceType.SerializationService)
                serviceParts = _appWorkspace.SerializationServiceConnection.Split('/');
            if (webServiceType == WebServiceType.AuthenticationService)
                serviceParts = _appWorkspace.AuthenticationServiceConnection.Split('/');

            if (serviceParts.Any(i => !string.IsNullOrEmpty(i) & (!i.Equals("https:") & !i.Equals("http:"))))
                server = serviceParts.Where(i => !string.IsNullOrEmpty(i) & (!i.Equals("https:") & !i.Equals("http:"))).First();

            return server;
        }

        /// <summary>
        /// Rebuilds the chosen connection with every part equal to the parsed host replaced by the
        /// new value, keeping the scheme and path parts.
        /// </summary>
        private string ApplyServerName(string value, WebServiceType webServiceType)
        {
            string serviceConnection = "";

            // The old host is found first so that the loop below can recognise which part to swap.
            string parsedName = ParseServerName(webServiceType);

            string[] webServiceParts = _appWorkspace.WebApiServiceConnection.Split('/');
            if (webServiceType == WebServiceType.SerializationService)
                webServiceParts = _appWorkspace.SerializationServiceConnection.Split('/');
            if (webServiceType == WebServiceType.AuthenticationService)
                webServiceParts = _appWorkspace.AuthenticationServiceConnection.Split('/');

            foreach (string part in webServiceParts.Where(i => !string.IsNullOrEmpty(i)))
            {
                if (part.Equals(parsedName))
                    serviceConnection += value + "/";
                else if (part.Equals("https:") | part.Equals("http:"))
                    serviceConnection += part + "//";
                else
                    serviceConnection += part + "/";
            }

            return serviceConnection;
        }

        /// <summary>
        /// Marks the configuration as done and writes it to XML before the factory model is
        /// serialized (local mode only) and before "AppConfigured" listeners run, so they see the
        /// saved state.
        /// </summary>
        private void Save()
        {
            App.Config.Configured = true;
            App.Config.SaveToXML();

            if (IsLocal)
                _factoryModel.Serialize();

            ApplicationCallback.CallDelegates("AppConfigured", null);
        }

        /// <summary>
        /// Only signals listeners; nothing is saved here.
        /// </summary>
        private void Close()
        {
            ApplicationCallback.CallDelegates("AppConfigurationClosed", null);
        }

        /// <summary>
        /// The IsBusy guard matters because RunWorkerAsync throws InvalidOperationException on a
        /// busy worker.
        /// </summary>
        private void TestDatabaseConnection()
        {
            if (BgWorker.IsBusy)
                return;

            BgwOperation = BackgoundWorkerOperation.TestDatabaseConnection;
            // The argument array order (line, then database type) must match the unpacking in
            // TestDatabaseConnectionBGW; the result database is always the target here.
            BgWorker.RunWorkerAsync(new object[] { SelectedLine, QuavoriaDbType.ResultDb });
        }

        /// <summary>
        /// Lines are cleared before Initialize("QuavoriaData") refills them; in local mode the
        /// first line is selected, and First() throws if no lines were loaded.
        /// </summary>
        private void Initialize(bool isLocal)
        {
            if (_factoryModel.Lines.Count > 0)
                _factoryModel.Lines.Clear();

            _factoryModel.Initialize("QuavoriaData");

            if (isLocal)
                SelectedLine = _factoryModel.Lines.First();

            OnPropertyChanged("IsLocal");
        }

        /// <summary>
        /// The model carries the line passed in, but the connection string is read from
        /// SelectedLine, combined with the workspace's SQL Server host, and set only for the
        /// requested database type.
        /// </summary>
        private async System.Threading.Tasks.Task<CmdDelReturn> RequestDatabaseConnectionTest(FMLine line, QuavoriaDbType target)
        {
            var curModel = new GeneralThematicModel("DatabaseConnectionTest", line, target)
            {
                SelectedCommand = Base.Models.WebApiCommand.TestDatabaseConnectivity
            };

            if (target == QuavoriaDbType.ResultDb)
                curModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(_appWorkspace.SqlServerHost);
            if (target == QuavoriaDbType.ParamDb)
                curModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(_appWorkspace.SqlServerHost);

            // Sends the test command locally or remotely according to IsLocal, with XML
            // serialization and DbLogin as the expected return type.
            return await CommandDelegation.Delegate(IsLocal, curModel, _appWorkspace, serializationType: Base.WebApi.SerializationType.Xml, returnType: typeof(DbLogin));
        }

        /// <summary>
        /// Runs on the worker thread, where IsBusy is true, so Start is disabled and Cancel
        /// enabled, and these notifications are raised from that thread.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.TestDatabaseConnection)
                TestDatabaseConnectionBGW(e);
        }

        /// <summary>
        /// Both button states are restored before results are examined, including the error path
        /// that returns early.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // Exceptions thrown in TestDatabaseConnectionBGW arrive here as e.Error and are shown
            // as a warning; CouldConnect is left unchanged.
            if (e.Error != null)
            {
                var arguments = new SortedList<string, object>
                {
                    { "Msg", e.Error.Message },
                    { "MsgType",  UiMessage.eType.Warning },
                    { "MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(arguments);
                return;
            }

            if (!e.Cancelled && BgwOperation == BackgoundWorkerOperation.TestDatabaseConnection)
            {
                if (e.Result is object[] results)
                {
                    // Index 0 holds the value from answer.GetValue(false), cast to DbLogin as
                    // requested in RequestDatabaseConnectionTest.
                    var dbLogin = (DbLogin)results[0];
                    CouldConnect = dbLogin.Success;
                    // The message chosen depends only on ErrorMessage: an empty message shows the
                    // success text even when Success is false.
                    if (!string.IsNullOrEmpty(dbLogin.ErrorMessage))
                    {
                        var arguments = new SortedList<string, object>
                        {
                            { "Msg", (LangResource.SqlDbVM_DatabaseConnectionFailure + dbLogin.ErrorMessage) },
                            { "MsgType",  UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(arguments);
                    }
                    else
                    {
                        var arguments = new SortedList<string, object>
                        {
                            { "Msg", (LangResource.SqlDbVM_DatabaseConnectionSuccess) },
                            { "MsgType",  UiMessage.eType.Info },
                            { "MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(arguments);
                    }
                }
            }
        }

        /// <summary>
        /// Executes on the worker thread and blocks on the async request's Result until the
        /// delegated test finishes.
        /// </summary>
        private void TestDatabaseConnectionBGW(DoWorkEventArgs e)
        {
            var arguments = e.Argument as object[];
            FMLine line = (FMLine)arguments[0];
            QuavoriaDbType target = (QuavoriaDbType)arguments[1];

            CmdDelReturn answer = RequestDatabaseConnectionTest(line, target).Result;
            // The result array carries the DbLogin value first, then the line and target; the
            // completed handler reads only index 0.
            e.Result = new object[] { answer.GetValue(false), line, target };
        }
    }
}
