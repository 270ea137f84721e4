/*
 * Presents the FactoryModel held by the CommonAppWorkspace as an editable tree of FMLineViewModel
 * items and keeps that tree and the model's Lines list in step through collection-change and
 * property-change handlers. Editing commands are enabled when the client is local or when
 * VerifyPassword has matched the admin password. Long-running requests (id-name table loads,
 * database tests and updates, logo upload, remote serialization and the reload after it) all share
 * one BackgroundWorker. BgwOperation is set just before each start and is read again on completion
 * to pick the result handling. The constructor registers a callback and builds the tree; OnClosing
 * detaches handlers and attempts a final save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using System.Windows.Threading;
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.Properties;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.ViewModel {
    /// <summary>
    /// Workspace does not refer to this instance; the property-change handler sets it to the tree
    /// item that was just selected, or clears it on deselection, so the detail view follows the
    /// tree selection.
    /// </summary>
    public class FactoryModelViewModel : WorkspaceViewModel {
        #region Fields
        /// <summary>
        /// Each command field stays null until its property is first read, when the getter creates
        /// the RelayCommand once and keeps returning it.
        /// </summary>
        private RelayCommand _addElementCommand;
        private RelayCommand _removeElementCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _toggleExpanderCommand;
        private RelayCommand _toggleSettingsCommand;
        private RelayCommand _toggleMenuCommand;
        private RelayCommand _verifyPasswordCommand;
        private RelayCommand _pickLogoCommand;
        private RelayCommand _uploadLogoCommand;
        private RelayCommand _pickAcwProjectCommand;
        private RelayCommand _migrateAcwProjectCommand;

        /// <summary>
        /// Created in the constructor; MigrateAcwProject reads its IsCancel right after
        /// CreateNewWindow to decide whether to go on.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;
        /// <summary>
        /// Taken from the workspace passed to the constructor, so lines added or removed here
        /// change the FactoryModel that the workspace holds.
        /// </summary>
        private readonly FactoryModel _factoryModel;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly ConfigurationParameterModel ConfigurationParameters;
        private readonly FileDownloadSettings DownloadSettings;

        WorkspaceViewModel workspace;
        /// <summary>
        /// Chooses the branch in both Bgw_DoWork and Bgw_RunWorkerCompleted, so it has to stay
        /// unchanged while the worker runs. The start sites check IsBusy first, except the Reload
        /// start inside the completion handler, where the worker has already finished.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        /// <summary>
        /// A single worker serves every operation. A request made while it is busy is dropped, not
        /// queued.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        private BackgoundWorkerOperationOrigin BgwOperationOrigin;

        /// <summary>
        /// Holds the line that was selected before the latest change to SelectedLine; it is passed
        /// to OnLineChanging as the previous line.
        /// </summary>
        FMLineViewModel PreviouslySelectedLine;
        FMLineViewModel selectedLine;
        FactoryModelItemViewModel selectedItemViewModel;

        ChangeNotificationObject changeNotification;
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Starts as an empty instance so CanUpload and the logo commands never see a null logo
        /// before one is picked.
        /// </summary>
        private CustomerLogoViewModel customerLogo = new CustomerLogoViewModel();
        /// <summary>
        /// Its Success flag is set by a successful migration and later decides whether Save writes
        /// an insert script or serializes normally.
        /// </summary>
        private ProjectDataFileViewModel acwProjectFile = new ProjectDataFileViewModel();

        /// <summary>
        /// Set once from the constructor argument. When true, editing needs no password, and saves
        /// and logo uploads are handled on this machine instead of on the server.
        /// </summary>
        bool isLocal;
        bool cancelEnabled;
        bool statusUpdated;
        bool statusChanged;
        bool isExpanded;
        bool isSettingsMenuExpanded;
        /// <summary>
        /// Set only by VerifyPassword; its setter also pushes the enabled state into the model and
        /// the selected tree item.
        /// </summary>
        bool isEditAllowed;

        /// <summary>
        /// Text typed by the user; VerifyPassword compares it with the stored admin password.
        /// </summary>
        string adminPW;
        /// <summary>
        /// Becomes true on every verification attempt, whether or not the password matched.
        /// </summary>
        bool verified;
        bool modified;
        #endregion

        #region properties
        public WorkspaceViewModel Workspace {
            get {
                return workspace;
            }
            set {
                workspace = value;
                OnPropertyChanged("Workspace");
            }
        }

        /// <summary>
        /// The view-model side of the lines. Initialize fills it before attaching
        /// Lines_CollectionChanged, so the first fill does not write back into the model, while
        /// later adds and removes are mirrored into _factoryModel.Lines.
        /// </summary>
        public ObservableCollection<FMLineViewModel> Lines { get; } = new ObservableCollection<FMLineViewModel>();

        public FMLineViewModel SelectedLine {
            get {
                return selectedLine;
            }
            // Assigning the line that is already selected returns at once, so no reload starts. A
            // null value is stored and announced, but the configuration, the workspace and the
            // table load are left untouched.
            set {
                if (value == selectedLine) {
                    return;
                }

                PreviouslySelectedLine = selectedLine;
                selectedLine = value;

                if (selectedLine != null) {
                    // The name is written to the configuration and to the workspace; Initialize
                    // reads AppWorkspace.SelectedLine, so a new instance of this view model
                    // restores the same selection.
                    ConfigurationParameters.SelectedLine = selectedLine.Name;
                    AppWorkspace.SelectedLine = selectedLine.Name;

                    // Starts loading id-name tables for the new line; the SelectedLineChanged
                    // broadcast is raised from the completion handler. When the worker is busy the
                    // load is skipped, so no broadcast follows for that selection.
                    OnLineChanging(selectedLine, PreviouslySelectedLine);
                }

                OnPropertyChanged("SelectedLine");
            }
        }

        public FactoryModelItemViewModel SelectedItemViewModel {
            get {
                return selectedItemViewModel;
            }
            set {
                selectedItemViewModel = value;
                OnPropertyChanged("SelectedItemViewModel");
            }
        }

        public ChangeNotificationObject ChangeNotification {
            get {
                return changeNotification;
            }
            set {
                changeNotification = value;
                OnPropertyChanged("ChangeNotification");
            }
        }

        public CustomerLogoViewModel CustomerLogo {
            get {
                return customerLogo;
            }
            set {
                if (value == customerLogo) {
                    return;
                }
                customerLogo = value;
                OnPropertyChanged("CustomerLogo");
            }
        }

        public ProjectDataFileViewModel AcwProjectFile {
            get {
                return acwProjectFile;
            }
            set {
                if (value == acwProjectFile) {
                    return;
                }
                acwProjectFile = value;
                OnPropertyChanged("AcwProjectFile");
            }
        }
        #endregion

        #region ICommands
        /// <summary>
        /// Passes showDialog true, so a manual save with nothing changed still tells the user there
        /// were no changes.
        /// </summary>
        public ICommand SaveCommand {
            get {
                if (_saveCommand == null) {
                    _saveCommand = new RelayCommand(
                        param => { Save(true); }
                        , param => CanEdit
                    );
                }
                return _saveCommand;
            }
        }

        public ICommand AddElementCommand {
            get {
                if (_addElementCommand == null) {
                    _addElementCommand = new RelayCommand(
                        param => { AddElement(); }
                        , param => CanEdit
                    );
                }
                return _addElementCommand;
            }
        }

        /// <summary>
        /// The guard checks SelectedLine, while RemoveElement decides what to remove from
        /// SelectedItemViewModel.
        /// </summary>
        public ICommand RemoveElementCommand {
            get {
                if (_removeElementCommand == null) {
                    _removeElementCommand = new RelayCommand(
                        param => { RemoveElement(); }
                        , param => CanRemoveLine
                    );
                }
                return _removeElementCommand;
            }
        }

        public ICommand ToggleExpanderCommand {
            get {
                if (_toggleExpanderCommand == null) {
                    // The three toggle commands have no CanExecute predicate and stay enabled;
                    // each only flips its bool property, which raises its own change notification.
                    _toggleExpanderCommand = new RelayCommand(param => { IsExpanded = !IsExpanded; });
                }
                return _toggleExpanderCommand;
            }
        }

        public ICommand ToggleMenuCommand {
            get {
                if (_toggleMenuCommand == null) {
                    _toggleMenuCommand = new RelayCommand(param => { IsMenuExpanded = !IsMenuExpanded; });
                }
                return _toggleMenuCommand;
            }
        }

        public ICommand ToggleSettingsCommand {
            get {
                if (_toggleSettingsCommand == null) {
                    _toggleSettingsCommand = new RelayCommand(param => { IsSettingsMenuExpanded = !IsSettingsMenuExpanded; });
                }
                return _toggleSettingsCommand;
            }
        }

        /// <summary>
        /// Enabled only when a password was typed and a stored admin password exists; see
        /// CanVerifyPassword.
        /// </summary>
        public ICommand VerifyPasswordCommand {
            get {
                if (_verifyPasswordCommand == null) {
                    _verifyPasswordCommand = new RelayCommand(
                        param => { VerifyPassword(); }
                        , param => CanVerifyPassword
                    );
                }
                return _verifyPasswordCommand;
            }
        }

        public ICommand PickLogoCommand {
            get {
                if (_pickLogoCommand == null) {
                    _pickLogoCommand = new RelayCommand(
                        param => { PickLogo(); }
                        , param => CanEdit
                    );
                }
                return _pickLogoCommand;
            }
        }

        /// <summary>
        /// Gated by CanUpload, which needs a picked logo path as well as local mode or verified
        /// editing.
        /// </summary>
        public ICommand UploadLogoCommand {
            get {
                if (_uploadLogoCommand == null) {
                    _uploadLogoCommand = new RelayCommand(
                        param => { UploadLogo(); }
                        , param => CanUpload
                    );
                }
                return _uploadLogoCommand;
            }
        }

        public ICommand PickAcwProjectCommand {
            get {
                if (_pickAcwProjectCommand == null) {
                    _pickAcwProjectCommand = new RelayCommand(
                        param => { PickAcwProject(); }
                        , param => CanEdit
                    );
                }
                return _pickAcwProjectCommand;
            }
        }

        /// <summary>
        /// Gated by CanMigrateAcwProject, which needs an imported project file path as well as
        /// local mode or verified editing.
        /// </summary>
        public ICommand MigrateAcwProjectCommand {
            get {
                if (_migrateAcwProjectCommand == null) {
                    _migrateAcwProjectCommand = new RelayCommand(
                        param => { MigrateAcwProject(); }
                        , param => CanMigrateAcwProject
                    );
                }
                return _migrateAcwProjectCommand;
            }
        }
        #endregion

        #region ICommands behaviour governing properties
        /// <summary>
        /// True when a logo path is set and the client is local or editing is allowed. Example:
        /// IsLocal false, IsEditAllowed true, Path "logo.png" gives true; with an empty Path both
        /// checks fail and the result is false. In this class its change notification is raised
        /// only from the IsEditAllowed setter.
        /// </summary>
        public bool CanUpload {
            get {
                if((IsLocal && (CustomerLogo != null) && !string.IsNullOrEmpty(CustomerLogo.Path))){ return true; }
                if ((IsEditAllowed && (CustomerLogo != null) && !string.IsNullOrEmpty(CustomerLogo.Path))) { return true; }
                return false;
            }
        }

        public bool IsLocal {
            get {
                return isLocal;
            }
            // Private so the mode can only come from the constructor.
            private set {
                if (value == isLocal) {
                    return;
                }
                isLocal = value;
                OnPropertyChanged("IsLocal");
            }
        }

        /// <summary>
        /// Set at the start and end of every worker run. Bgw_DoWork runs on a background thread, so
        /// the assignments made there raise PropertyChanged on that thread.
        /// </summary>
        public bool StartEnabled {
            get {
                return startEnabled;
            }
            set {
                if (value == startEnabled) {
                    return;
                }
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        public bool CancelEnabled {
            get {
                return cancelEnabled;
            }
            set {
                if (value == cancelEnabled) {
                    return;
                }
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        public bool StatusUpdated {
            get {
                return statusUpdated;
            }
            set {
                if (value == statusUpdated) {
                    return;
                }

                // Setting true also sets StatusChanged; setting false leaves StatusChanged as it
                // was.
                statusUpdated = value;
                if (value) { StatusChanged = true; }
                OnPropertyChanged("StatusUpdated");
            }
        }

        public bool StatusChanged {
            get {
                return statusChanged;
            }
            set {
                if (value == statusChanged) {
                    return;
                }
                statusChanged = value;
                OnPropertyChanged("StatusChanged");
            }
        }

        public bool IsExpanded {
            get {
                return isExpanded;
            }
            set {
                if (value == isExpanded) {
                    return;
                }
                isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// Backed by isMenuExpanded, which starts as true, so the menu opens expanded.
        /// </summary>
        public bool IsMenuExpanded {
            get {
                return isMenuExpanded;
            }
            set {
                if (value == isMenuExpanded) {
                    return;
                }
                isMenuExpanded = value;
                OnPropertyChanged("IsMenuExpanded");
            }
        }

        public bool IsSettingsMenuExpanded {
            get {
                return isSettingsMenuExpanded;
            }
            set {
                if (value == isSettingsMenuExpanded) {
                    return;
                }
                isSettingsMenuExpanded = value;
                OnPropertyChanged("IsSettingsMenuExpanded");
            }
        }

        public bool IsEditAllowed {
            get {
                return isEditAllowed;
            }
            set {
                if (value == isEditAllowed) {
                    return;
                }
                // CanUpload, CanMigrateAcwProject and CanEdit are computed and have no setters, so
                // their notifications are raised here because they depend on this value.
                isEditAllowed = value;

                OnPropertyChanged("IsEditAllowed");
                OnPropertyChanged("CanUpload");
                OnPropertyChanged("CanMigrateAcwProject");
                OnPropertyChanged("CanEdit");

                // Runs after the notifications and pushes the flag into the whole model and the
                // selected item; see SetIsEnabled.
                this.SetIsEnabled(value);
            }
        }

        public string AdminPW {
            get {
                return adminPW;
            }
            // Plain string equality decides whether to store and notify; the typed text is checked
            // only when VerifyPassword runs.
            set {
                if (value == adminPW) {
                    return;
                }
                adminPW = value;
                OnPropertyChanged("AdminPW", true);
            }
        }

        /// <summary>
        /// Same rule as CanUpload but for the imported project file. Example: IsLocal true with an
        /// empty AcwProjectFile.Path gives false, because both checks require a path.
        /// </summary>
        public bool CanMigrateAcwProject {
            get {
                if ((IsLocal && (AcwProjectFile != null) && !string.IsNullOrEmpty(AcwProjectFile.Path))) { return true; }
                if ((IsEditAllowed && (AcwProjectFile != null) && !string.IsNullOrEmpty(AcwProjectFile.Path))) { return true; }
                return false;
            }
        }

        public bool CanRemoveLine {
            get {
                // Uses the non-short-circuit &, so both operands are evaluated; with plain bools
                // the result is the same as &&. Example: IsLocal false, IsEditAllowed true and a
                // selected line give true.
                if ((IsLocal & (SelectedLine != null))) { return true; }
                if ((IsEditAllowed & (SelectedLine != null))) { return true; }
                return false;
            }
        }

        /// <summary>
        /// Shared guard for Save, AddElement, PickLogo and PickAcwProject: local mode or a verified
        /// password.
        /// </summary>
        public bool CanEdit {
            get {
                if (IsLocal) { return true; }
                if (IsEditAllowed) { return true; }
                return false;
            }
        }
        #endregion

        #region Behaviour properties
        public bool Verified {
            get {
                return verified;
            }
            set {
                if (value == verified) {
                    return;
                }
                verified = value;
                OnPropertyChanged("Verified");
            }
        }

        /// <summary>
        /// Tracks changes that the line flags do not show, such as removals and a new logo; Save
        /// also checks the IsAdded and IsModified flags of each line, and PostSave clears all of
        /// them after a successful save.
        /// </summary>
        public bool Modified {
            get {
                return modified;
            }
            set {
                if (value == modified) {
                    return;
                }
                modified = value;
                OnPropertyChanged("Modified");
            }
        }

        public bool CanVerifyPassword {
            get {
                // All three checks must pass: a permission model, typed text and a stored admin
                // password. Example: a stored password of "" leaves verification disabled, so
                // editing stays locked unless the client is local.
                if ((AppWorkspace.PermissionModel != null) && !string.IsNullOrEmpty(AdminPW) && !string.IsNullOrEmpty(AppWorkspace.PermissionModel.AdminPassword)) {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Depends only on whether a stored admin password exists, not on what has been typed.
        /// </summary>
        public bool CanShowPassword {
            get {
                if ((AppWorkspace.PermissionModel != null) && (!string.IsNullOrEmpty(AppWorkspace.PermissionModel.AdminPassword))) {
                    return true;
                }
                return false;
            }
        }

        public string QuavoriaReportLogo {
            get { return _factoryModel.QuavoriaReportLogo; }
        }
        #endregion

        #region Interface functions
        /// <summary>
        /// Fields are assigned before Initialize because Initialize may set SelectedLine, whose
        /// setter writes to ConfigurationParameters and AppWorkspace and may start BgWorker.
        /// Initialize attaches the worker handlers before it sets the selection.
        /// </summary>
        public FactoryModelViewModel(CommonAppWorkspace commonAppWorkspace, bool isLocal, FileDownloadSettings downloadSettings, ConfigurationParameterModel configurationParameters) {
            _factoryModel = commonAppWorkspace.FactoryModel;

            // Goes through the private setter, so PropertyChanged for IsLocal is raised here
            // during construction.
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            ConfigurationParameters = configurationParameters;
            DownloadSettings = downloadSettings;

            messageWindowFactory = new MessageWindowFactory();

            RegisterCallbacks();
            Initialize();
        }

        /// <summary>
        /// Undoes RegisterCallbacks with the same name and the same handler, so this instance stops
        /// reacting to TriggerSelectedLineChanged.
        /// </summary>
        public void ClearCallbacks() {
            ApplicationCallback.RemoveFromCbList("TriggerSelectedLineChanged"
                , OnTriggerSelectedLineChanged);
        }

        /// <summary>
        /// The lines go through the FMLineViewModel overload of ChangeLanguage, which walks into
        /// each line's Children through the item overload.
        /// </summary>
        public override void UpdateLanguage() {
            // Root item needs to be explicitly updated since it does not have a corresponding UI representation
            if (Workspace != null) { Workspace.UpdateLanguage(); }

            // Children are updated recursively
            ChangeLanguage(Lines);
        }

        /// <summary>
        /// Handlers are detached first, so the tree raises no further events into this instance. A
        /// pending save is then still attempted. When the client is not local, the save only starts
        /// the worker, so the worker handlers stay attached while it is busy.
        /// </summary>
        public override void OnClosing(ref bool cancel) {
            ClearCallbacks();
            Lines.CollectionChanged -= Lines_CollectionChanged;

            foreach (FMLineViewModel line in Lines) {
                line.PropertyChanged -= OnViewModelPropertyChanged;
                RemovePropertyChanged(line.Children);
            }

            // Goes through a complete serialization before closing, if set to be modified
            Save();

            // While a save or other run is in progress the handlers stay attached, so its
            // completion still runs PostSave, and the Reload that a successful remote save starts
            // also completes normally.
            if (!BgWorker.IsBusy) {
                BgWorker.DoWork -= Bgw_DoWork;
                BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Performs a complete serialization, if there have been any modification.
        /// </summary>
        /// <param name="showDialog"></param>
        public void Save(bool showDialog = false) {

            // Any single flag is enough to save. Example: one line added with AddElement has
            // IsAdded true, so saving goes ahead even though Modified is still false.
            if (Modified || Lines.Any(i => i.IsAdded) || Lines.Any(i => i.IsModified())) {
                string msg = String.Empty;
                bool result = false;

                // If client is local, the file can be exported to a preset location from where it has to be
                // put afterwards into the repository.
                if (IsLocal) {
                    try {
                        // A successful migration in this session sets Success; the model is then
                        // serialized to XML and written as an insert script instead of being
                        // serialized directly.
                        if (AcwProjectFile.Success) {
                            string acwProject = String.Empty;
                            _factoryModel.SerializeToXml(ref acwProject);
                            // Switches the command set to the persistence database before
                            // DbCommands is cast to IPersistenceDbCommands.
                            AppWorkspace.DbManager.SetDbCommandsInstance(QuavoriaDbType.PersistenceDb);

                            // With no download location the method returns before PostSave, so no
                            // message appears and all change flags stay set for a later save.
                            if (string.IsNullOrEmpty(DownloadSettings.DownloadLocation))
                            {
                                return;
                            }
                            
                            string dbError =
                                ((IPersistenceDbCommands)AppWorkspace.DbManager.DbCommands).WriteInsertFactoryModelScript(DownloadSettings.DownloadLocation, acwProject);
                            // An empty return value means the script was written; any other text
                            // is the error, and it is appended to the failure message.
                            if (string.IsNullOrEmpty(dbError)) {
                                result = true;
                                msg = LangResources.LangResources.FactoryModelViewModel_InsertScriptSuccess + DownloadSettings.DownloadLocation;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);

                                SortedList<string, object> para = new SortedList<string, object> {
                                    {"Msg", msg },
                                    {"MsgType", UiMessage.eType.Info },
                                    {"MsgBoxType", MessageBoxType.Ok }
                                };

                                messageWindowFactory.CreateNewWindow(para);

                            } else {
                                msg = LangResources.LangResources.FactoryModelViewModel_InsertScriptFailure + dbError;
                                UiMessage.Display(msg, msg, UiMessage.eType.Error);
                                SortedList<string, object> para = new SortedList<string, object> {
                                    {"Msg", msg },
                                    {"MsgType", UiMessage.eType.Error },
                                    {"MsgBoxType", MessageBoxType.Ok }
                                };

                                messageWindowFactory.CreateNewWindow(para);
                            }
                        } else {
                            result = _factoryModel.Serialize();
                        }
                        // Runs after both branches. After a script write it adds the general
                        // success or failure message to the script message, so a written script
                        // shows two windows.
                        PostSave(result);
                    }
                    catch (Exception ex) {
                        msg = LangResources.LangResources.FactoryModelViewModel_SerializationException + ex.Message;
                        UiMessage.Display(msg, msg, UiMessage.eType.Error);

                        SortedList<string, object> para = new SortedList<string, object> {
                            {"Msg", msg },
                            {"MsgType", UiMessage.eType.Exception },
                            {"MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(para);
                    }
                }
                // ... otherwise the serialization request needs to be delegated to the server
                else {
                    // The server path only starts the worker. PostSave and the follow-up Reload
                    // run from Bgw_RunWorkerCompleted, and when the worker is busy this save
                    // request is dropped.
                    if (!BgWorker.IsBusy) {
                        BgwOperation = BackgoundWorkerOperation.Serialize;
                        BgWorker.RunWorkerAsync();
                    }
                }

            }
            // .. only show a manual triggered save operation in case there have been no changes
            else if (showDialog) {

                SortedList<string, object> para = new SortedList<string, object> {
                    {"Msg", LangResources.LangResources.FactoryModelViewModel_NoChanges },
                    {"MsgType", UiMessage.eType.Info },
                    {"MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(para);
            }
        }
        #endregion

        #region Callbacks
        private void RegisterCallbacks() {
            // Paired with ClearCallbacks; both must use the same name and handler.
            ApplicationCallback.AddToCb("TriggerSelectedLineChanged"
                , OnTriggerSelectedLineChanged);
        }

        protected void OnTriggerSelectedLineChanged(object tag) {
            string lineName = tag as string;

            // The tag has to be a string that matches a line Name exactly, case included, unlike
            // the case-insensitive match in Initialize. With several matching lines the first one
            // is used.
            if (lineName != null && Lines.Any(i => i.Name.Equals(lineName))) {
                FMLineViewModel line = Lines.Where(i => i.Name.Equals(lineName)).First();

                // The setter returns early for the current line, so in that case the broadcast is
                // raised directly; otherwise the setter starts the load, and the completion
                // handler broadcasts.
                if (SelectedLine == line) {
                    ApplicationCallback.CallDelegates("SelectedLineChanged", selectedLine.Line);
                } else {
                    SelectedLine = line;
                }
            }
        }
        #endregion

        #region ICommand behaviours
        private void PickAcwProject() {
            string picked = Utility.PickFile(".xml", "Xml file (*.xml)|*.xml");
            if (!string.IsNullOrEmpty(picked)) {
                // Only imports the file into AcwProjectFile; the lines change only when
                // MigrateAcwProjectCommand runs.
                AcwProjectFile.ImportProjectFile(picked);
            }
        }

        private void MigrateAcwProject() {
            try {
                string question =
                    "This operation will clear all existing lines! Please confirm. Else cancel.";

                SortedList<string, object> para = new SortedList<string, object> {
                    {"Msg", question },
                    {"MsgType", UiMessage.eType.Error },
                    {"MsgBoxType", MessageBoxType.OkCancel }
                };

                messageWindowFactory.CreateNewWindow(para);
                if (messageWindowFactory.IsCancel) {
                    return;
                }

                // The lines are built into a temporary collection first, so Lines and the model
                // stay as they are when InsertAcwProjectIntoLines returns false.
                ObservableCollection<FMLineViewModel> lines = new ObservableCollection<FMLineViewModel>();
                if (AcwProjectFile.InsertAcwProjectIntoLines(lines)) {
                    AcwProjectFile.Success = true;
                    // Clear raises a Reset notification with no OldItems, so
                    // Lines_CollectionChanged leaves the model alone for these lines; the model is
                    // reset by _factoryModel.Reset() before the new lines are added.
                    Lines.Clear();

                    _factoryModel.Reset();
                    foreach (FMLineViewModel line in lines) {
                        // Each Add raises CollectionChanged, which hooks the new line's handlers
                        // and adds its FMLine to the model when no line of that name exists yet.
                        Lines.Add(line);
                    }

                    CustomerLogo = new CustomerLogoViewModel();
                }
            }
            catch (Exception ex) {
                string msg = "AcwProject file could not be migrated to the FactoryModel for the following reason: " + ex.Message;

                SortedList<string, object> para = new SortedList<string, object> {
                    {"Msg", msg },
                    {"MsgType", UiMessage.eType.Exception },
                    {"MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(para);

                // Clearing Success sends the next Save back to direct serialization instead of
                // writing an insert script.
                AcwProjectFile.Success = false;
            }
        }

        private void PickLogo() {
            string picked = Utility.PickFile(".jpg", "Image files (*.jpg, *.png, *.bmp, *.gif, *.wmf)|*.jpg;*.png;*.bmp;*.gif;*.wmf");
            if (!string.IsNullOrEmpty(picked)) {
                // The picked file becomes the logo path. Its Name is copied into the configuration
                // and the model, and Modified makes the next Save persist it; the file itself is
                // copied or sent only by UploadLogoCommand.
                CustomerLogo.SetPath(picked);

                ConfigurationParameters.CustomerReportLogo = CustomerLogo.Name;
                _factoryModel.CustomerReportLogo = ConfigurationParameters.CustomerReportLogo;
                Modified = true;
            }
        }

        private void UploadLogo() {
            if (!BgWorker.IsBusy) {
                // Processing is set before the start, and the completion handler clears it on both
                // the error path and the success path.
                CustomerLogo.Processing = true;
                BgwOperation = BackgoundWorkerOperation.UploadLogo;
                BgWorker.RunWorkerAsync();
            }
        }
        #endregion

        #region Initialization
        private void Initialize() {
            // An empty stored logo name leaves the default name of the fresh CustomerLogoViewModel
            // in place.
            if (!string.IsNullOrEmpty(_factoryModel.CustomerReportLogo)) {
                CustomerLogo.Name = _factoryModel.CustomerReportLogo;
            }

            foreach (FMLine line in _factoryModel.Lines) {
                // Lines are the roots of the tree, so each is given no parent; its handler and the
                // handlers of its whole subtree are hooked before it goes into Lines.
                FMLineViewModel lineVM = new FMLineViewModel(line, null);
                lineVM.PropertyChanged += OnViewModelPropertyChanged;
                AddPropertyChanged(lineVM.Children);
                Lines.Add(lineVM);
            }

            Lines.CollectionChanged += Lines_CollectionChanged;

            // The worker handlers are attached before the selection below, because setting
            // SelectedLine may start the worker right away.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // The saved workspace selection is preferred, matched without regard to case;
            // otherwise the first line is taken. Example: saved "line2" with lines "Line1" and
            // "LINE2" selects "LINE2"; with no lines nothing is selected and no load starts.
            if (!string.IsNullOrEmpty(AppWorkspace.SelectedLine)) {
                if (Lines.Any(i => i.Name.Equals(AppWorkspace.SelectedLine, StringComparison.InvariantCultureIgnoreCase))) {
                    SelectedLine = Lines.Where(i => i.Name.Equals(AppWorkspace.SelectedLine, StringComparison.InvariantCultureIgnoreCase)).First();
                    return;
                } else {
                    if (Lines.Count > 0) {
                        SelectedLine = Lines.First();
                        return;
                    }
                }
            } else {
                if (Lines.Count > 0) {
                    SelectedLine = Lines.First();
                    return;
                }
            }
        }
        #endregion

        #region Predefined behaviours
        /// <summary>
        /// On success every change marker is cleared (Modified, IsAdded, each line's modified
        /// state) so the next Save finds nothing to do; on failure they are kept so a retry saves
        /// the same changes.
        /// </summary>
        private void PostSave(bool result) {
            if (result) {
                if (Modified) { Modified = false; }

                UiMessage.Display(LangResources.LangResources.FactoryModelViewModel_SerializationSuccess
                    , LangResources.LangResources.FactoryModelViewModel_SerializationSuccess
                    , UiMessage.eType.Info);

                SortedList<string, object> para = new SortedList<string, object> {
                    {"Msg", LangResources.LangResources.FactoryModelViewModel_SerializationSuccess },
                    {"MsgType", UiMessage.eType.Info },
                    {"MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(para);

                foreach (FMLineViewModel addedLine in Lines.Where(i => i.IsAdded)) {
                    addedLine.IsAdded = false;
                }

                foreach (FMLineViewModel line in Lines) {
                    line.ResetIsModified();
                }

            }
            else {
                UiMessage.Display(LangResources.LangResources.FactoryModelViewModel_SerializationFailure
                    , LangResources.LangResources.FactoryModelViewModel_SerializationFailure
                    , UiMessage.eType.Error);

                SortedList<string, object> para = new SortedList<string, object> {
                    {"Msg", LangResources.LangResources.FactoryModelViewModel_SerializationFailure },
                    {"MsgType", UiMessage.eType.Error },
                    {"MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(para);
            }

        }

        private void VerifyPassword() {
            // Set before the comparison, so it records that an attempt was made, not that it
            // succeeded.
            Verified = true;

            // The comparison is case-sensitive. When the command is used, CanVerifyPassword has
            // already ensured that adminPW and the stored password are non-empty.
            if (adminPW.Equals(AppWorkspace.PermissionModel.AdminPassword)) {
                IsEditAllowed = true;
                ApplicationCallback.CallDelegates("PasswordVerified", true);
            }
            else {
                // A wrong password turns editing off again, even if an earlier attempt had turned
                // it on.
                IsEditAllowed = false;
            }
        }

        private void SetIsEnabled(bool enable) {
            // The model is updated first. The selected item gets its flag set explicitly so the
            // bound control updates at once, as the note below explains.
            _factoryModel.SetIsEnabled(enable);

            // Triggers property changed event on UI element to disable it, since otherwise, it wouldn't
            // happen automatically
            if (SelectedItemViewModel != null) {
                SelectedItemViewModel.IsEnabled = enable;
            }
        }

        private void AddElement() {

            // Three cases follow, chosen by the selected item's type: a stands container gets a
            // new child, a single stand gets a sibling under its parent, and anything else,
            // including no selection, gets a new line.
            FMTestStandsViewModel stands = SelectedItemViewModel as FMTestStandsViewModel;
            if (stands != null) {
                stands.IsExpanded = true;
                FMTestStandViewModel stand = new FMTestStandViewModel(new FMTestStand(), stands) {
                    Name = "NewTestStand",
                    IsEnabled = true
                };

                // Stands go through AddToStands, not Lines, so Lines_CollectionChanged never sees
                // them and the handler has to be hooked here.
                stand.PropertyChanged += OnViewModelPropertyChanged;
                stands.AddToStands(stand);
                return;
            }

            FMTestStandViewModel standVM = SelectedItemViewModel as FMTestStandViewModel;
            if (standVM != null) {
                FMTestStandViewModel newStand = new FMTestStandViewModel(new FMTestStand(), standVM.Parent) {
                    Name = "NewTestStand",
                    IsEnabled = true
                };

                newStand.PropertyChanged += OnViewModelPropertyChanged;
                (standVM.Parent as FMTestStandsViewModel).AddToStands(newStand);

                return;
            }

            string lineName = "NewLine";

            // If a line named "NewLine" exists, the lowest numeric suffix not yet in use is
            // appended. One existing "NewLine" gives "NewLine1".
            if (Lines.Any(i => i.Name == lineName)) {
                int suffix = 1;
                // The loop counts up from 1 until a name is free. Example: with "NewLine" and
                // "NewLine1" present, "NewLine2" is chosen.
                while (Lines.Any(i => i.Name == "NewLine" + suffix.ToString())) { suffix++; }
                lineName = "NewLine" + suffix.ToString();
            }

            FMLineViewModel lineVM = new FMLineViewModel(new FMLine(lineName, true), null);
            // IsAdded makes Save treat the new line as a change; PostSave clears it after a
            // successful save.
            lineVM.IsAdded = true;
            lineVM.Line.SetIsEnabled(true);
            // Adding to Lines runs Lines_CollectionChanged, which hooks the handlers and adds the
            // FMLine to the model.
            Lines.Add(lineVM);
        }        

        private void RemoveElement() {
            FMTestStandViewModel childVM = SelectedItemViewModel as FMTestStandViewModel;

            if (childVM != null) {
                // The handler is removed before the stand leaves its parent, so the detached item
                // no longer reaches this view model.
                childVM.PropertyChanged -= OnViewModelPropertyChanged;
                (childVM.Parent as FMTestStandsViewModel).RemoveFromStands(childVM);
                // Removals are not seen by the IsAdded and IsModified flags of the lines that
                // remain, so Modified is set to make Save go ahead.
                Modified = true;
                return;
            }
            
            FMLineViewModel lineVM = SelectedItemViewModel as FMLineViewModel;

            if (lineVM != null) {
                // Removal through Lines runs Lines_CollectionChanged, which unhooks the line's
                // subtree and removes its FMLine from the model. Items that are neither stands nor
                // lines are not removed.
                Lines.Remove(lineVM);
                Modified = true;
            }
        }
        #endregion

        #region Data transfer functions
        /// <summary>
        /// Inserts the tables or replaces them, keyed by line name, so reloading a line overwrites
        /// its earlier tables.
        /// </summary>
        private void LoadIdNameTables(string lineName, DataSet dSet) {
            if (ConfigurationParameters.IdNameTableCollection.ContainsKey(lineName)) {
                ConfigurationParameters.IdNameTableCollection[lineName] = dSet;
            }
            else {
                ConfigurationParameters.IdNameTableCollection.Add(lineName, dSet);
            }
        }

        /// <summary>
        /// Connection strings are added only for the databases the line has; the table flags come
        /// from the configuration. The request goes to CommandDelegation.Delegate with IsLocal,
        /// binary serialization and DataSet as the expected type.
        /// </summary>
        private async Task<CmdDelReturn> RequestIdNameTables(FMLine line) {
            GeneralThematicModel op = new GeneralThematicModel("LoadIdNameTables", line, QuavoriaDbType.Unspecified) {
                SelectedCommand = WebApiCommand.LoadIdNameTables
            };

            if (line.ResultDb != null) {
                op.QueryObjectList.ResultDbConnectionString = line.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            if (line.ParamDb != null) {
                op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            op.AddRequestParameter(new KeyValueObject("LoadResultDbTables", ConfigurationParameters.IncludeResultDbModule));
            op.AddRequestParameter(new KeyValueObject("LoadParamDbTables", ConfigurationParameters.IncludeParamDbModule));

            // When client is local, this functions is used to update the database scheme
            // from the repository.
            if (IsLocal) {
                op.AddRequestParameter(new KeyValueObject("UpdateDatabase", true));
            } else {
                op.AddRequestParameter(new KeyValueObject("UpdateDatabase", false));
            }            

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Binary, typeof(DataSet));
        }

        /// <summary>
        /// Uses the same LoadIdNameTables command, but only the target database gets a connection
        /// string and a true load flag. Example: target ResultDb sends LoadResultDbTables true and
        /// LoadParamDbTables false; any other target than ResultDb or ParamDb sends both as false.
        /// </summary>
        private async Task<CmdDelReturn> RequestUpdateIdNameTables(FMLine line, QuavoriaDbType target) {
            GeneralThematicModel op = new GeneralThematicModel("UpdateIdNameTables", line, target) {
                SelectedCommand = WebApiCommand.LoadIdNameTables
            };

            if (target == QuavoriaDbType.ResultDb) {
                op.QueryObjectList.ResultDbConnectionString = line.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            if (target == QuavoriaDbType.ParamDb) {
                op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            if (target == QuavoriaDbType.ResultDb) {
                op.AddRequestParameter(new KeyValueObject("LoadResultDbTables", true));
            }
            else {
                op.AddRequestParameter(new KeyValueObject("LoadResultDbTables", false));
            }

            if (target == QuavoriaDbType.ParamDb) {
                op.AddRequestParameter(new KeyValueObject("LoadParamDbTables", true));
            }
            else {
                op.AddRequestParameter(new KeyValueObject("LoadParamDbTables", false));
            }

            op.AddRequestParameter(new KeyValueObject("UpdateDatabase", false));

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Binary, typeof(DataSet));
        }

        /// <summary>
        /// Only the target database's connection string is set; the reply is expected as XML
        /// holding a DbLogin.
        /// </summary>
        private async Task<CmdDelReturn> RequestDatabaseConnectionTest(FMLine line, QuavoriaDbType target)
        {
            GeneralThematicModel op = new GeneralThematicModel("DatabaseConnectionTest", line, target)
            {
                SelectedCommand = WebApiCommand.TestDatabaseConnectivity
            };

            if (target == QuavoriaDbType.ResultDb)
            {
                op.QueryObjectList.ResultDbConnectionString = line.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            if (target == QuavoriaDbType.ParamDb)
            {
                op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Xml, typeof(DbLogin));
        }

        /// <summary>
        /// Built like the connection test, but sends UpdateDatabase and expects a DbInfo reply.
        /// </summary>
        private async Task<CmdDelReturn> RequestDatabaseUpdate(FMLine line, QuavoriaDbType target)
        {
            GeneralThematicModel op = new GeneralThematicModel("DatabaseUpdate", line, target)
            {
                SelectedCommand = WebApiCommand.UpdateDatabase
            };

            if (target == QuavoriaDbType.ResultDb)
            {
                op.QueryObjectList.ResultDbConnectionString = line.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            if (target == QuavoriaDbType.ParamDb)
            {
                op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Xml, typeof(DbInfo));
        }

        private async Task<CmdDelReturn> RequestChangeNotification(FMLine line) {
            GeneralThematicModel op = new GeneralThematicModel("RequestChangeNotification", line, QuavoriaDbType.ParamDb) {
                SelectedCommand = WebApiCommand.ChangeNotification
            };

            op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            // The connection string comes from the line argument, while the Database parameter is
            // read from SelectedLine.
            op.AddRequestParameter(new KeyValueObject("Database", SelectedLine.ParamDb.Name));

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Xml, typeof(ChangeNotificationObject));
        }

        private async Task<CmdDelReturn> RequestDbEditStatus(FMLine line) {
            GeneralThematicModel op = new GeneralThematicModel("QueryDbEditStatus", line, QuavoriaDbType.ParamDb) {
                SelectedCommand = WebApiCommand.CheckDbEditStatus4User
            };

            op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            // Sends the current user's name so the server reports the edit status for that user.
            op.AddRequestParameter(new KeyValueObject("User", AppWorkspace.User.GetUserName()));

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Xml, typeof(DbEditStatus));
        }

        private async Task<CmdDelReturn> RequestClaimEdit(FMLineViewModel line) {
            GeneralThematicModel op = new GeneralThematicModel("QueryClaimEdit", line.Line, QuavoriaDbType.ParamDb) {
                SelectedCommand = WebApiCommand.ClaimEdit
            };

            op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            op.AddRequestParameter(new KeyValueObject("User", AppWorkspace.User.GetUserName()));
            op.AddRequestParameter(new KeyValueObject("Database", line.ParamDb.Name));
            op.AddRequestParameter(new KeyValueObject("BackupPath", line.ParamDb.BackupPath));

            // An empty backup path calls CancelAsync on the shared worker, which only sets its
            // cancellation request; the claim request below is still sent.
            if (string.IsNullOrEmpty(line.ParamDb.BackupPath)) {
                BgWorker.CancelAsync();
            }

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Xml, typeof(DbLogin));
        }

        private async Task<CmdDelReturn> RequestReleaseClaim(FMLineViewModel line, bool restoreDatabase) {
            GeneralThematicModel op = new GeneralThematicModel("QueryReleaseClaim", line.Line, QuavoriaDbType.ParamDb) {
                SelectedCommand = WebApiCommand.ReleaseClaim
            };

            op.QueryObjectList.ParamDbConnectionString = line.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            op.AddRequestParameter(new KeyValueObject("User", AppWorkspace.User.GetUserName()));
            // The caller chooses whether the database is restored when the claim is released.
            op.AddRequestParameter(new KeyValueObject("RestoreDatabase", restoreDatabase));
            op.AddRequestParameter(new KeyValueObject("Database", line.ParamDb.Name));

            return await CommandDelegation.Delegate(IsLocal, op, AppWorkspace, SerializationType.Xml, typeof(bool));
        }

        private async Task<CmdDelReturn> SendReloadCommand() {
            // A reply counts as success only when it is non-null, not an exception and carries an
            // XmlTransferObject. A failed reload is returned at once; after a successful reload, a
            // failed connection test returns the test's reply, otherwise the reload's reply is
            // returned.
            CmdDelReturn returnValue = await WebApiCommunicator.SendMaintenanceCommand(AppWorkspace, MaintenanceCommand.Reload, WebServiceType.WebApi, SerializationType.Xml);
            
            bool success = false;
            if (returnValue != null && !returnValue.IsException && returnValue.Value is XmlTransferObject) { success = true; }

            // Only after a successful reload command, a connection test checks whether
            // the Main WebService is reachable again.
            if (!success) { return returnValue; }

            CmdDelReturn testReturnValue = await WebApiCommunicator.SendConnectionTest(AppWorkspace, WebServiceType.WebApi, SerializationType.Xml);
            bool testSuccess = false;
            if (testReturnValue != null && !testReturnValue.IsException && testReturnValue.Value is XmlTransferObject) { testSuccess = true; }

            if (testSuccess) { return returnValue; }

            return testReturnValue;
        }

        #endregion

        #region Auxiliary functions
        private void OnLineChanging(FMLineViewModel currentLineVM, FMLineViewModel previousLineVM) {
            // When the worker is busy the load is skipped without a message. The line model is
            // passed as the worker argument, and RequestIdNameTablesBGW reads it back as an
            // FMLine.
            if (BgWorker.IsBusy) {
                return;
            }
            BgwOperation = BackgoundWorkerOperation.LoadIdNameTables;
            BgWorker.RunWorkerAsync(currentLineVM.Line);
        }

        /// <summary>
        /// Recursive method to update the display language of all child items contained in an observable collection
        /// </summary>
        /// <param name="pvmList">The observable collection.</param>
        private void ChangeLanguage(ObservableCollection<FactoryModelItemViewModel> pvmList) {
            foreach (FactoryModelItemViewModel pvm in pvmList) {
                // Skips UpdateLanguage for null entries, then descends into Children whenever they
                // are not empty.
                if (pvm != null) {
                    pvm.UpdateLanguage();
                }

                if (pvm.Children.Count != 0) {
                    ChangeLanguage(pvm.Children);
                }
            }
        }

        /// <summary>
        /// Recursive method to update the display language of all child items contained in an observable collection
        /// </summary>
        /// <param name="pvmList">The observable collection.</param>
        private void ChangeLanguage(ObservableCollection<FMLineViewModel> pvmList) {
            foreach (FMLineViewModel pvm in pvmList) {
                if (pvm != null) {
                    pvm.UpdateLanguage();
                }

                if (pvm.Children.Count != 0) {
                    ChangeLanguage(pvm.Children);
                }
            }
        }
        #endregion

        #region Property change notification triggers
        /// <summary>
        /// Governs the behaviour when elements are added or removed to the observable collection of lines.
        /// Since in a first step the collection only contains view model representations, the underlying 
        /// model needs to be altered accordingly.
        /// </summary>
        /// <param name="sender">The observable collection.</param>
        /// <param name="e">Collection-based data within an event.</param>
        private void Lines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // Add and Remove notifications carry NewItems or OldItems; a Reset from Clear carries
            // neither, so it is ignored here.
            if (e.NewItems != null && e.NewItems.Count != 0) {
                foreach (object item in e.NewItems) {
                    FMLineViewModel lineVM = item as FMLineViewModel;

                    lineVM.PropertyChanged += OnViewModelPropertyChanged;
                    AddPropertyChanged(lineVM.Children);

                    FMBaseItem baseItem = lineVM.BaseItem;
                    FMLine line = baseItem as FMLine;
                    // The model check is by name. Example: adding a view model whose line is named
                    // "L1" while the model already holds an "L1" hooks the handlers but leaves the
                    // model unchanged.
                    if (line != null && !_factoryModel.Lines.Any(i => i.Name == line.Name)) {
                        _factoryModel.Lines.Add(line);
                    }
                }
            }

            if (e.OldItems != null && e.OldItems.Count != 0) {
                foreach (object item in e.OldItems) {
                    var lineVM = item as FMLineViewModel;

                    lineVM.PropertyChanged -= OnViewModelPropertyChanged;
                    RemovePropertyChanged(lineVM.Children);

                    FMBaseItem baseItem = lineVM.BaseItem;
                    FMLine line = baseItem as FMLine;
                    // Presence is checked by name, but Remove is given this exact FMLine instance.
                    if (line != null && _factoryModel.Lines.Any(i => i.Name == line.Name)) {
                        _factoryModel.Lines.Remove(line);
                    }
                }
            }
        }

        /// <summary>
        /// Recursive method to add the PropertyChanged event triggering function to selected properties for the
        /// generation of notification triggers on the view model and for undelying model to adopt changes.
        /// </summary>
        /// <param name="pvmList">The observable collection.</param>
        private void AddPropertyChanged(ObservableCollection<FactoryModelItemViewModel> pvmList) {
            // Hooks every item in the subtree, depth first. RemovePropertyChanged has to detach
            // the same handler, or items keep calling this view model.
            foreach (FactoryModelItemViewModel pvm in pvmList) {
                pvm.PropertyChanged += OnViewModelPropertyChanged;

                if (pvm.Children.Count != 0) {
                    AddPropertyChanged(pvm.Children);
                }
            }
        }

        /// <summary>
        /// Recursive method to remove the PropertyChanged event triggering function to selected properties for the
        /// generation of notification triggers on the view model and for undelying model to adopt changes.
        /// </summary>
        /// <param name="pvmList">The observable collection.</param>
        private void RemovePropertyChanged(ObservableCollection<FactoryModelItemViewModel> pvmList) {
            // Mirror of AddPropertyChanged, used when a line leaves the tree and on closing.
            foreach (FactoryModelItemViewModel pvm in pvmList) {
                pvm.PropertyChanged -= OnViewModelPropertyChanged;

                if (pvm.Children.Count != 0) {
                    RemovePropertyChanged(pvm.Children);
                }
            }
        }

        /// <summary>
        /// Remaps all changes on trees on view model properies to the underlying model.
        /// </summary>
        /// <param name="sender">The tree item.</param>
        /// <param name="e">The changed view model property.</param>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A selected item becomes SelectedItemViewModel. A stands container only expands and
            // leaves Workspace as it was; other items, after a line is expanded, become Workspace.
            // On deselection Workspace is cleared but SelectedItemViewModel is kept.
            if (e.PropertyName == "IsSelected") {

                FactoryModelItemViewModel pvm = sender as FactoryModelItemViewModel;

                if (pvm.IsSelected) {
                    SelectedItemViewModel = pvm;

                    FMTestStandsViewModel standsVM = sender as FMTestStandsViewModel;
                    if (standsVM != null) {
                        standsVM.IsExpanded = true;
                        return;
                    }

                    FMLineViewModel lineVM = sender as FMLineViewModel;
                    if (lineVM != null) {
                        lineVM.IsExpanded = true;
                    }

                    Workspace = pvm;
                }
                else {
                    FMTestStandsViewModel standsVM = sender as FMTestStandsViewModel;
                    if (standsVM != null) {
                        standsVM.IsExpanded = false;
                    }

                    Workspace = null;
                }

                return;
            }

            // A rename makes the line raise a notification for Label, so the displayed label is
            // refreshed too.
            if (e.PropertyName == "Name") {
                FMLineViewModel lineVM = sender as FMLineViewModel;
                if (lineVM != null) {
                    lineVM.TriggerPropertyChangeNotification("Label");
                }

                return;
            }

            // Runs only for a database item whose parent is a line and while the worker is idle.
            // The processing flag is set on SelectedItemViewModel, and the argument array is
            // unpacked in the same order, line then DbType, by TestDatabaseConnectionBGW.
            if (e.PropertyName == "ConnectionTestTriggered") {
                FMSqlDbViewModel dbVM = sender as FMSqlDbViewModel;
                if (dbVM != null) {
                    FMLineViewModel lineVM = dbVM.Parent as FMLineViewModel;
                    if (lineVM != null && !BgWorker.IsBusy) {

                        FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                        selectedVM.ConnectionTestProcessing = true;

                        BgwOperation = BackgoundWorkerOperation.TestDatabaseConnection;
                        BgWorker.RunWorkerAsync(new object[] { lineVM.Line, dbVM.DbType });
                    }
                }

                return;
            }

            // Starts the table refresh for the one database without setting a processing flag; the
            // result is handled in the UpdateIdNameTables branch of the completion handler.
            if (e.PropertyName == "DatabaseSyncTriggered") {
                FMSqlDbViewModel dbVM = sender as FMSqlDbViewModel;
                if (dbVM != null) {
                    FMLineViewModel lineVM = dbVM.Parent as FMLineViewModel;
                    if (lineVM != null && !BgWorker.IsBusy) {
                        BgwOperation = BackgoundWorkerOperation.UpdateIdNameTables;
                        BgWorker.RunWorkerAsync(new object[] { lineVM.Line, dbVM.DbType });
                    }
                }

                return;
            }

            // Same flow as the connection test but for a schema update; the completion handler
            // clears DatabaseUpdateProcessing.
            if (e.PropertyName == "DatabaseUpdateTriggered") {
                FMSqlDbViewModel dbVM = sender as FMSqlDbViewModel;
                if (dbVM != null) {
                    FMLineViewModel lineVM = dbVM.Parent as FMLineViewModel;
                    if (lineVM != null && !BgWorker.IsBusy) {

                        FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                        selectedVM.DatabaseUpdateProcessing = true;

                        BgwOperation = BackgoundWorkerOperation.UpdateDatabase;
                        BgWorker.RunWorkerAsync(new object[] { lineVM.Line, dbVM.DbType });
                    }
                }

                return;
            }
        }
        #endregion

        #region Background worker functions

        /// <summary>
        /// Both start as true: the start action is enabled and the menu begins expanded.
        /// </summary>
        private bool startEnabled = true;
        private bool isMenuExpanded = true;
        
        /// <summary>
        /// Runs on a worker thread. Each branch stores its reply in e.Result, and an exception
        /// thrown here reaches Bgw_RunWorkerCompleted as e.Error. IsBusy is true inside this
        /// method, so StartEnabled becomes false and CancelEnabled true.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e) {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.LoadIdNameTables) {
                RequestIdNameTablesBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.Serialize) {
                SerializeBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.UpdateIdNameTables) {
                UpdateIdNameTablesBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.TestDatabaseConnection) {
                TestDatabaseConnectionBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.UpdateDatabase) {
                UpdateDatabaseBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.UploadLogo) {
                UploadLogoBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.Reload) {
                SendReloadCommandBGW(e);
            }
        }

        /// <summary>
        /// IsBusy is already false here, so the flags flip back, and a new run may be started,
        /// which the Serialize branch uses to chain the Reload.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (e.Error != null) {
                string msg = LangResources.LangResources.General_BgwExceptionPart1 + " '" + BgwOperation.ToString() + "' " + LangResources.LangResources.General_BgwExceptionPart2 + ":" + e.Error.Message;

                // Three operations replace the generic message with their own and reset their
                // processing flags. Reload errors build a message but never show it.
                if (BgwOperation == BackgoundWorkerOperation.UploadLogo) {
                    CustomerLogo.Processing = false;
                    CustomerLogo.Success = false;
                    msg = LangResources.LangResources.SqlDbVM_UploadLogoFailure + " " + e.Error.Message;
                }
                else if (BgwOperation == BackgoundWorkerOperation.UpdateDatabase) {
                    if (SelectedItemViewModel != null) {
                        FMSqlDbViewModel sqlDBVM = SelectedItemViewModel as FMSqlDbViewModel;
                        if (sqlDBVM != null) {
                            sqlDBVM.DatabaseUpdateProcessing = false;

                            FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                            selectedVM.CouldUpdate = false;
                            msg = LangResources.LangResources.SqlDbVM_DatabaseUpdateFailure + " " + e.Error.Message;
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.TestDatabaseConnection) {
                    if (SelectedItemViewModel != null) {
                        FMSqlDbViewModel sqlDBVM = SelectedItemViewModel as FMSqlDbViewModel;
                        if (sqlDBVM != null) {
                            sqlDBVM.ConnectionTestProcessing = false;

                            FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                            selectedVM.CouldConnect = false;
                            msg = LangResources.LangResources.SqlDbVM_DatabaseConnectionFailure + " " + e.Error.Message;
                        }
                    }
                }

                if (BgwOperation != BackgoundWorkerOperation.Reload) {
                    UiMessage.Display(msg, msg, UiMessage.eType.Exception);
                    SortedList<string, object> para = new SortedList<string, object> {
                        {"Msg", msg },
                        {"MsgType", UiMessage.eType.Exception },
                        {"MsgBoxType", MessageBoxType.Ok }
                    };

                    messageWindowFactory.CreateNewWindow(para);
                }
                
            }
            else if (!e.Cancelled) {
                // The tables are stored under the name of the line selected when the load
                // finishes. SelectedLineChanged is broadcast even when no DataSet came back.
                if (BgwOperation == BackgoundWorkerOperation.LoadIdNameTables) {
                    DataSet dSet = e.Result as DataSet;
                    if (dSet != null) {
                        LoadIdNameTables(SelectedLine.Name, dSet);
                    }

                    ApplicationCallback.CallDelegates("SelectedLineChanged", selectedLine.Line);

                    return;
                }

                if (BgwOperation == BackgoundWorkerOperation.UpdateIdNameTables) {
                    // The array layout comes from UpdateIdNameTablesBGW: DataSet first, then the
                    // line, then the target.
                    object[] args = e.Result as object[];
                    if (args != null) {
                        DataSet dSet = (DataSet)args[0];
                        FMLine line = (FMLine)args[1];

                        if (dSet != null && line != null) {
                            FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                            selectedVM.CouldConnect = true;

                            SortedList<string, object> para = new SortedList<string, object> {
                                {"Msg", LangResources.LangResources.SqlDbVM_DatabaseSyncSuccess },
                                {"MsgType", UiMessage.eType.Info },
                                {"MsgBoxType", MessageBoxType.Ok }
                            };

                            messageWindowFactory.CreateNewWindow(para);

                            LoadIdNameTables(line.Name, dSet);
                        }
                    }

                    return;
                }

                // The worker result is the bool from Serialize. Only a successful save chains a
                // Reload run, and a successful Reload has no branch below, so it ends silently.
                if (BgwOperation == BackgoundWorkerOperation.Serialize) {
                    bool result = (bool)e.Result;
                    PostSave(result);

                    if (result) {

                        BgwOperation = BackgoundWorkerOperation.Reload;
                        BgWorker.RunWorkerAsync();
                    }

                    return;
                }

                if (BgwOperation == BackgoundWorkerOperation.TestDatabaseConnection) {
                    object[] results = e.Result as object[];
                    if (results != null) {
                        // results[0] is the DbLogin reply. A null login shows the plain failure
                        // message. A non-empty ErrorMessage shows the failure message with that
                        // text, even when Success is true, in which case CouldConnect is still set
                        // to true.
                        DbLogin login = (DbLogin)results[0];

                        FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                        selectedVM.ConnectionTestProcessing = false;

                        if (login != null) {
                            selectedVM.CouldConnect = login.Success;
                            if (!string.IsNullOrEmpty(login.ErrorMessage)) {

                                SortedList<string, object> para_1 = new SortedList<string, object> {
                                    {"Msg", LangResources.LangResources.SqlDbVM_DatabaseConnectionFailure + login.ErrorMessage },
                                    {"MsgType", UiMessage.eType.Error },
                                    {"MsgBoxType", MessageBoxType.Ok }
                                };

                                messageWindowFactory.CreateNewWindow(para_1);

                                return;
                            }

                            SortedList<string, object> para = new SortedList<string, object> {
                                    {"Msg", LangResources.LangResources.SqlDbVM_DatabaseConnectionSuccess },
                                    {"MsgType", UiMessage.eType.Info },
                                    {"MsgBoxType", MessageBoxType.Ok }
                                };

                            messageWindowFactory.CreateNewWindow(para);

                            return;

                        }

                        SortedList<string, object> para_2 = new SortedList<string, object> {
                            {"Msg", LangResources.LangResources.SqlDbVM_DatabaseConnectionFailure },
                            {"MsgType", UiMessage.eType.Error },
                            {"MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(para_2);

                        return;
                    }
                }

                if (BgwOperation == BackgoundWorkerOperation.UpdateDatabase) {
                    object[] results = e.Result as object[];
                    if (results != null) {
                        // Same pattern as the connection test: a null DbInfo is a failure, and a
                        // non-empty ErrorMessage shows a failure after CouldUpdate has already
                        // been set from Success.
                        DbInfo information = (DbInfo)results[0];

                        FMSqlDbViewModel selectedVM = SelectedItemViewModel as FMSqlDbViewModel;
                        selectedVM.DatabaseUpdateProcessing = false;

                        if (information != null) {
                            selectedVM.CouldUpdate = information.Success;
                            if (!string.IsNullOrEmpty(information.ErrorMessage)) {
                                SortedList<string, object> para_1 = new SortedList<string, object> {
                                    {"Msg", LangResources.LangResources.SqlDbVM_DatabaseUpdateFailure + information.ErrorMessage },
                                    {"MsgType", UiMessage.eType.Error },
                                    {"MsgBoxType", MessageBoxType.Ok }
                                };

                                messageWindowFactory.CreateNewWindow(para_1);
                                return;
                            }

                            SortedList<string, object> para = new SortedList<string, object> {
                                    {"Msg", LangResources.LangResources.SqlDbVM_DatabaseUpdateSuccess },
                                    {"MsgType", UiMessage.eType.Info },
                                    {"MsgBoxType", MessageBoxType.Ok }
                                };

                            messageWindowFactory.CreateNewWindow(para);

                            return;

                        }

                        SortedList<string, object> para_2 = new SortedList<string, object> {
                            {"Msg", LangResources.LangResources.SqlDbVM_DatabaseUpdateFailure },
                            {"MsgType", UiMessage.eType.Error },
                            {"MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(para_2);

                        return;
                    }
                }

                if (BgwOperation == BackgoundWorkerOperation.UploadLogo) {
                    if (CustomerLogo.Processing) {
                        CustomerLogo.Processing = false;
                    }

                    // The local path leaves e.Result empty, so uploadInfo is null and the logo is
                    // marked successful without a message.
                    DbInfo uploadInfo = e.Result as DbInfo;
                    if (uploadInfo != null) {
                        CustomerLogo.Success = uploadInfo.Success;

                        if (!string.IsNullOrEmpty(uploadInfo.ErrorMessage)) {

                            SortedList<string, object> para_1 = new SortedList<string, object> {
                                {"Msg", LangResources.LangResources.SqlDbVM_UploadLogoFailure + uploadInfo.ErrorMessage },
                                {"MsgType", UiMessage.eType.Error },
                                {"MsgBoxType", MessageBoxType.Ok }
                            };

                            messageWindowFactory.CreateNewWindow(para_1);

                            return;
                        }

                        SortedList<string, object> para = new SortedList<string, object> {
                                {"Msg", LangResources.LangResources.SqlDbVM_UploadLogoSuccess },
                                {"MsgType", UiMessage.eType.Info },
                                {"MsgBoxType", MessageBoxType.Ok }
                            };

                        messageWindowFactory.CreateNewWindow(para);

                        return;
                    }

                    CustomerLogo.Success = true;
                    return;
                }
            }
        }

        private void UploadLogoBGW(DoWorkEventArgs e) {
            if (IsLocal) {
                // Local mode copies the picked file into the Resources folder under the working
                // directory, named after the logo's Name, and overwrites any existing file.
                string resourcePath = ConcatWSeparator.Concat(ConfigurationParameters.WorkingDirectory, "\\", "Resources");
                resourcePath = ConcatWSeparator.Concat(resourcePath, "\\", CustomerLogo.Name);

                if (!string.IsNullOrEmpty(resourcePath)) {
                    File.Copy(CustomerLogo.Path, resourcePath, true);
                }
            }
            else {
                // Waiting on Result blocks only the worker thread; the unwrapped value is read as
                // a DbInfo by the completion handler.
                CmdDelReturn result = CommandDelegation.UploadCustomerLogo(AppWorkspace, CustomerLogo.Path, true).Result;
                e.Result = result.GetValue(false);
            }
        }

        private void SerializeBGW(DoWorkEventArgs e) {

            // With default credentials no password is passed to the serializer context. The bool
            // result is cast directly by the completion handler.
            e.Result = _factoryModel.Serialize(AppWorkspace.CreateObjectSerializerContext("Quavoria.Service.WebApi"
                , "Quavoria"
                , AppWorkspace.User.UseDefaultCredentials ? null : AppWorkspace.User.Password));

        }

        private void RequestIdNameTablesBGW(DoWorkEventArgs e) {
            FMLine line = e.Argument as FMLine;
            // Waiting on Result keeps the request on the worker thread; the value from
            // GetValue(false) is read as a DataSet on completion.
            CmdDelReturn result = RequestIdNameTables(line).Result;

            e.Result = result.GetValue(false);
        }

        private void UpdateIdNameTablesBGW(DoWorkEventArgs e) {
            object[] args = e.Argument as object[];
            FMLine line = (FMLine)args[0];
            QuavoriaDbType target = (QuavoriaDbType)args[1];

            CmdDelReturn result = RequestUpdateIdNameTables(line, target).Result;

            // The line and target are returned along with the reply, so the completion handler
            // knows which line's tables to store.
            e.Result = new object[] {
                result.GetValue(false),
                line,
                target
            };
        }

        private void TestDatabaseConnectionBGW(DoWorkEventArgs e) {
            object[] args = e.Argument as object[];
            FMLine line = (FMLine)args[0];
            QuavoriaDbType target = (QuavoriaDbType)args[1];

            CmdDelReturn result = RequestDatabaseConnectionTest(line, target).Result;

            // results[0] is expected to be a DbLogin; the line and target are carried along in the
            // same positions as the table update.
            e.Result = new object[] {
                result.GetValue(false),
                line,
                target
            };
        }

        private void UpdateDatabaseBGW(DoWorkEventArgs e)
        {
            object[] args = e.Argument as object[];
            FMLine line = (FMLine)args[0];
            QuavoriaDbType target = (QuavoriaDbType)args[1];

            CmdDelReturn result = RequestDatabaseUpdate(line, target).Result;

            // results[0] is expected to be a DbInfo; the completion handler uses it to set
            // CouldUpdate and pick the message.
            e.Result = new object[] {
                result.GetValue(false),
                line,
                target
            };
        }

        private void SendReloadCommandBGW(DoWorkEventArgs e) {
            // The reload result is stored in e.Result, but the completion handler shows nothing
            // for a successful Reload.
            CmdDelReturn result = SendReloadCommand().Result;
            e.Result = result.GetValue(false);
        }
        #endregion
    }
}
