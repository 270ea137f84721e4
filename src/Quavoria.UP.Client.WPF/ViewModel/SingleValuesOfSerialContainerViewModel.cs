/*
 * Backs a tab where the user picks a single-values-of-serial query selection for the selected
 * line, runs it against the result or parameter database, and shows the outcome as a WebPal
 * report. The constructor wires up a BackgroundWorker and starts an Initialize run. That run
 * builds a container holding one "Default" selection, and the completion handler installs it,
 * selects a view model and may start a load at once. ExecuteAction validates the current
 * selection, asks the user to confirm warnings, then either hands the selection to a new tab or
 * starts a LoadData run. The shared BgwOperation field tells the DoWork and completion handlers
 * which operation is running. Loaded data is converted on the worker thread and rendered into
 * SvalOfSerialVM when the run completes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using static Quavoria.Project.UiMessage;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.WPF.Reports.SvalOfSerial;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Client.WPF.LangResources;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class SingleValuesOfSerialContainerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Shows message boxes. ExecuteAction reads its IsCancel right after CreateNewWindow to
        /// learn whether the user cancelled a warning.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;
        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// The line whose name picks the container and the id-name table, and whose databases
        /// supply the connection strings in LoadData.
        /// </summary>
        private readonly FMLine SelectedLine;
        /// <summary>
        /// Selection handed over from another tab. Together with TransferedLoadData it makes
        /// initialization load data straight away. While it is set, the last stored query is not
        /// run automatically.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;
        private readonly ConfigurationParameterModel ConfigurationParameters;

        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _saveSelectionCommand;
        private RelayCommand _createSelectionCommand;
        private RelayCommand _removeSelectionCommand;
        private RelayCommand _resetSelectionCommand;
        private RelayCommand _toggleLeftMenuCommand;

        /// <summary>
        /// Shared by the UI and worker threads: it is set just before each RunWorkerAsync and read
        /// by both Bgw_DoWork and Bgw_RunWorkerCompleted to know which operation ran. Every writer
        /// either checks IsBusy first or runs in the completion handler, so it only changes while
        /// the worker is idle.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;

        private ContainerViewModel viewModelCollection;

        public ContainerViewModel ViewModelCollection
        {
            get
            {
                return viewModelCollection;
            }
            set
            {
                // Null is ignored, so once a container is installed it can be replaced but never
                // cleared.
                if (value == viewModelCollection || value == null) return;
                viewModelCollection = value;
                OnPropertyChanged("ViewModelCollection");
            }
        }

        private SingleValuesOfSerialViewModel selectedViewModel;

        public SingleValuesOfSerialViewModel SelectedViewModel
        {
            get
            {
                return selectedViewModel;
            }
            set
            {
                // Null is ignored, so a selection can be switched but never cleared.
                if (value == selectedViewModel || value == null) return;
                // Runs only on a switch, not on the first assignment. The outgoing view model
                // loses its stored-last mark and stops reacting to property changes. The incoming
                // one re-raises its notifications so bindings pick up its values.
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }
                selectedViewModel = value;
                // The built-in "Default" selection is not marked as stored last here, so selecting
                // it does not make it a candidate for the automatic reload in
                // Bgw_RunWorkerCompleted.
                if (selectedViewModel.DisplayName != "Default") selectedViewModel.IsStoredLast = true;
                OnPropertyChanged("SelectedViewModel");
            }
        }

        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// One worker serves both operations. Its IsBusy flag keeps Initialize and LoadData runs
        /// from overlapping, because RunWorkerAsync throws while a run is active.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        private bool startEnabled = true;
        private bool isLeftMenuExpanded = true;
        private bool isWebPalReport = true;
        private SvalOfSerialViewModel svalOfSerialVM;
        private bool cancelEnabled = false;
        private bool isHeaderExpanded = false;
        private bool isOpenInNewTab = false;
        /// <summary>
        /// Default name offered for a new selection. CanAdd requires it to be non-blank.
        /// </summary>
        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;

        public SingleValuesOfSerialContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters, string tabDisplayName,
            string dbConnectionString, FMLine selectedLine, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
        {
            TransferedViewModel = transferedViewModel;
            DbConnectionString = dbConnectionString;
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            ConfigurationParameters = configurationParameters;
            SelectedLine = selectedLine;
            DisplayName = tabDisplayName;
            TransferedLoadData = transferedLoadData;
            ExternalTrigger = externalTrigger;

            messageWindowFactory = new MessageWindowFactory();

            // Handlers are attached before Initialize starts the first run, and OnClosing removes
            // them again.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // load data
            Initialize();
        }

        public bool StartEnabled
        {
            get
            {
                return startEnabled;
            }
            set
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        public bool CancelEnabled
        {
            get
            {
                return cancelEnabled;
            }
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        public bool IsHeaderExpanded
        {
            get
            {
                return isHeaderExpanded;
            }
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged("IsHeaderExpanded");
            }
        }

        public bool IsLeftMenuExpanded
        {
            get
            {
                return isLeftMenuExpanded;
            }
            set
            {
                if (value == isLeftMenuExpanded) return;
                isLeftMenuExpanded = value;
                OnPropertyChanged("IsLeftMenuExpanded");
            }
        }

        public bool IsOpenInNewTab
        {
            get
            {
                return isOpenInNewTab;
            }
            set
            {
                if (value == isOpenInNewTab) return;
                isOpenInNewTab = value;
                OnPropertyChanged("IsOpenInNewTab");
            }
        }

        public bool IsWebPalReport
        {
            get
            {
                return isWebPalReport;
            }
            set
            {
                if (value == isWebPalReport) return;
                isWebPalReport = value;
                OnPropertyChanged("IsWebPalReport");
            }
        }

        public SvalOfSerialViewModel SvalOfSerialVM
        {
            get
            {
                return svalOfSerialVM;
            }
            set
            {
                if (value == svalOfSerialVM) return;
                svalOfSerialVM = value;
                OnPropertyChanged("SvalOfSerialVM");
            }
        }

        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel != null) return true;
                else return false;
            }
        }

        public bool CanExecute
        {
            get
            {
                // Needs both a selection and an idle worker; StartEnabled turns false while a run
                // is in progress.
                if (SelectedViewModel != null && StartEnabled) return true;
                else return false;
            }
        }

        public bool CanAdd
        {
            get
            {
                // Adding needs a non-blank name and a current selection, which is passed to
                // Utility.NewViewModelSelection.
                if (!string.IsNullOrWhiteSpace(NewSelectionName) && SelectedViewModel != null) return true;
                else return false;
            }
        }

        public string NewSelectionName
        {
            get
            {
                return newSelectionName;
            }
            set
            {
                if (value == newSelectionName) return;
                newSelectionName = value;
                OnPropertyChanged("NewSelectionName");
            }
        }

        public ICommand ExecuteCommand
        {
            get
            {
                // Commands are created on first access and cached, so the view always binds to the
                // same instance.
                if (_executeCommand == null)
                    _executeCommand = new RelayCommand(param => ExecuteAction());
                return _executeCommand;
            }
        }

        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand == null)
                    _toggleHeaderCommand = new RelayCommand(param => ToggleHeader());
                return _toggleHeaderCommand;
            }
        }

        public ICommand SaveSelectionCommand
        {
            get
            {
                // Save, remove and reset stay disabled until a selection exists.
                if (_saveSelectionCommand == null)
                    _saveSelectionCommand = new RelayCommand(
                        param => Utility.SaveViewModelSelection(ViewModelCollection),
                        param => IsSelectedViewModel
                    );
                return _saveSelectionCommand;
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                // The view model returned by Utility becomes the current selection. The cast
                // throws if it returns any other type.
                if (_createSelectionCommand == null)
                    _createSelectionCommand = new RelayCommand(
                        param => SelectedViewModel = (SingleValuesOfSerialViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged),
                        param => CanAdd
                    );
                return _createSelectionCommand;
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand == null)
                    _removeSelectionCommand = new RelayCommand(
                        param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged),
                        param => IsSelectedViewModel
                    );
                return _removeSelectionCommand;
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                if (_resetSelectionCommand == null)
                    _resetSelectionCommand = new RelayCommand(
                        param => Utility.ResetViewModelSelection(SelectedViewModel),
                        param => IsSelectedViewModel
                    );
                return _resetSelectionCommand;
            }
        }

        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                if (_toggleLeftMenuCommand == null)
                    _toggleLeftMenuCommand = new RelayCommand(
                        param => ToggleMenu(leftOrRight: true)
                    );
                return _toggleLeftMenuCommand;
            }
        }

        /// <summary>
        /// Expands/Collapses selection menu - true: left, false: right
        /// </summary>
        /// <param name="leftOrRight"></param>
        private void ToggleMenu(bool leftOrRight)
        {
            // Only the left menu is handled; a false argument changes nothing.
            if (leftOrRight)
            {
                IsLeftMenuExpanded = !IsLeftMenuExpanded;
            }
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        private void Initialize()
        {
            // Skipped while the worker is busy. When called from the constructor the worker is new
            // and idle, so the first run is always Initialize.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                // run all background tasks here
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// If all conditions are valid Execute load data in a open tab or a new tab
        /// </summary>
        public void ExecuteAction()
        {
            // Does nothing without a selection or while a run is active, which also keeps
            // BgwOperation from changing mid-run.
            if (SelectedViewModel != null && !BgWorker.IsBusy)
            {
                KeyValueObject selectionCheck = SelectedViewModel.CheckSelection();
                // CheckSelection reports a problem by putting an eType in ObjectValue, with the
                // message text in Key. Any other value means the selection passes.
                if (selectionCheck.ObjectValue is eType)
                {
                    var msgType = (eType)selectionCheck.ObjectValue;
                    var msgBoxType = MessageBoxType.Ok;
                    // Only a warning lets the user go on, with an OK/Cancel box; every other eType
                    // gets a plain OK box and always aborts. For example, a warning confirmed with
                    // OK falls through to the load, while an error shows its text and returns.
                    if (msgType == eType.Warning)
                        msgBoxType = MessageBoxType.OkCancel;
                    SortedList<string, object> messageBoxBundle = new SortedList<string, object>
                    {
                        { "Msg", selectionCheck.Key },
                        { "MsgType", msgType },
                        { "MsgBoxType", msgBoxType }
                    };
                    messageWindowFactory.CreateNewWindow(messageBoxBundle);
                    if (messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok) return;
                }

                // With IsOpenInNewTab set, the selection is handed to a new tab and no background
                // run starts here.
                if (IsOpenInNewTab)
                {
                    // open tab
                    Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.SingleValuesOfSerial);
                    return;
                }

                // run all background tasks here
                BgwOperation = BackgoundWorkerOperation.LoadData;
                BgWorker.RunWorkerAsync();
            }
        }
        
        private void LoadDynamicReport()
        {
        }

        private void LoadWebPalReport()
        {
            // Adds logo paths and classification settings from the configuration to the
            // selection's report environment before rendering.
            var reportEnvironment = SelectedViewModel.ReportEnvironment;
            // Plain concatenation, so the directory value must end with its separator: "res/" +
            // "logo.png" gives "res/logo.png".
            reportEnvironment["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            reportEnvironment["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            reportEnvironment["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            reportEnvironment["Classification"] = ConfigurationParameters.Classification;
            reportEnvironment["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;

            // Order matters: data goes in first, then environment and zoom, then UpdateReport
            // renders with both.
            SvalOfSerialVM.InsertData(SelectedViewModel.SerialDescriptorRecords, SelectedViewModel.Data, SelectedViewModel.FilterDocRecords, null);
            SvalOfSerialVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
            SvalOfSerialVM.UpdateReport();
        }

        private async Task<CmdDelReturn> LoadData()
        {
            // Only the connection string for the query's target database is set, built from the
            // line's database and the workspace's SQL Server host. Any other target gets neither
            // string here.
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            // A WebPal report needs the table with its description, so Report is requested.
            // Otherwise a plain DataTable is requested.
            if (IsWebPalReport)
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
            }
            else
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;
            }

            // Asks for an XML-serialized result with DataTable as the expected type. The local
            // flag and workspace are passed through unchanged.
            return await CommandDelegation.Delegate(
                IsLocal,
                SelectedViewModel.ThematicModel,
                AppWorkspace,
                SerializationType.Xml,
                typeof(DataTable)
            );
        }

        /// <summary>
        /// Re-applies the language to the container and the tab title, and renders the current
        /// report again when its data is valid for WebPal.
        /// </summary>
        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();
            var tabName = LangResources.LangResources.Tab_SingleValuesOfSerialContainer;
            // Keeps any parenthesised suffix from the first '(' to the end. For example, a title
            // "Values (L1)" becomes the new resource text plus " (L1)".
            if (DisplayName.Contains('('))
                tabName = tabName + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
            DisplayName = tabName;

            // Re-raises the notification so bindings read NewSelectionName again.
            OnPropertyChanged("NewSelectionName");

            if (SelectedViewModel != null && SelectedViewModel.IsValid4WebPal())
            {
                LoadWebPalReport();
            }
        }

        public override void OnClosing()
        {
            // After unsubscribing, a run that finishes once the tab is closed no longer calls back
            // into this view model.
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        //
        // Background Task
        //
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsBusy is true inside DoWork, so this disables Start and enables Cancel for the run.
            // These setters raise their notifications from the worker thread.
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;
            // One branch runs per start, chosen by BgwOperation. Exceptions thrown here arrive as
            // e.Error in the completion handler.
            if (BgwOperation == BackgoundWorkerOperation.Initialize)
                InitializeThematicViewModelBGW(e);
            if (BgwOperation == BackgoundWorkerOperation.LoadData)
                LoadFromDatabaseBGW();
        }

        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is no longer busy when the completion handler runs, so Start is enabled
            // and Cancel disabled. This is also why RunWorkerAsync and ExecuteAction can start a
            // new run further down.
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;
            // There was an error during this operation
            if (e.Error != null)
            {
                // Utility.CheckErrorMessage receives the operation name and the exception message,
                // and returns the text and message type for an OK-only box.
                var strErrMsg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out var msgType);
                SortedList<string, object> messageBoxBundle = new SortedList<string, object>
                {
                    { "Msg", strErrMsg },
                    { "MsgType", msgType },
                    { "MsgBoxType", MessageBoxType.Ok }
                };
                messageWindowFactory.CreateNewWindow(messageBoxBundle);
            }
            else
            {
                // Finished without cancellation
                if (!e.Cancelled)
                {
                    // Operation: initialize ThematicViewModel
                    if (BgwOperation == BackgoundWorkerOperation.Initialize)
                    {
                        // Created before any load, so LoadWebPalReport has a report view model to
                        // fill on the first load.
                        SvalOfSerialVM = new SvalOfSerialViewModel();

                        // Set by InitializeThematicViewModelBGW as e.Result. Without it, the tab
                        // gets no container and nothing is selected.
                        ContainerViewModel initBgwResult = e.Result as ContainerViewModel;
                        if (initBgwResult != null)
                        {
                            ViewModelCollection = initBgwResult;

                            // PostInitializeThematicViewModel yields the view model to select.
                            // Anything other than a SingleValuesOfSerialViewModel stops here, with
                            // no automatic load.
                            if (Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) is SingleValuesOfSerialViewModel tmp)
                                SelectedViewModel = tmp;
                            else return;

                            // A transferred selection with TransferedLoadData starts the load
                            // directly, skipping CheckSelection and the new-tab option in
                            // ExecuteAction. Without a transfer, a selection stored as last runs
                            // through ExecuteAction, with its checks, only when LoadLastQuery is
                            // configured.
                            if (TransferedViewModel != null && TransferedLoadData)
                            {
                                BgwOperation = BackgoundWorkerOperation.LoadData;
                                BgWorker.RunWorkerAsync();
                            }
                            else if(TransferedViewModel == null && SelectedViewModel.IsStoredLast && ConfigurationParameters.LoadLastQuery)
                            {
                                ExecuteAction();
                            }
                        }
                    }

                    // Operation: load data from Database
                    else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                    {
                        // LoadFromDatabaseBGW filled the selection's Data on the worker thread. It
                        // is rendered only when IsValid4WebPal accepts it; otherwise the user gets
                        // a "no data" info box.
                        if (IsWebPalReport)
                        {
                            if (SelectedViewModel.IsValid4WebPal())
                            {
                                LoadWebPalReport();
                            }
                            else
                            {
                                SortedList<string, object> messageBoxBundle = new SortedList<string, object>
                                {
                                    { "Msg", LangResources.LangResources.General_NoData },
                                    { "MsgType", eType.Info },
                                    { "MsgBoxType", MessageBoxType.Ok }
                                };
                                messageWindowFactory.CreateNewWindow(messageBoxBundle);
                            }
                        }
                        else
                        {
                            LoadDynamicReport();
                        }
                    }
                }
            }

        }
        private void LoadFromDatabaseBGW()
        {
            // Runs on the worker thread, so blocking on the task with .Result does not freeze the
            // UI.
            var targetViewModel = SelectedViewModel;
            // The view model captured above receives the data even if the selection changes during
            // the query. GetValue unwraps the CmdDelReturn. Exceptions from the query reach
            // e.Error wrapped in an AggregateException, because they come through Task.Result.
            object result = LoadData().Result.GetValue();
            if (IsWebPalReport)
            {
                // Converts the returned table into the selection's Data for the WebPal report. A
                // result that is not a DataTable becomes null before the conversion.
                var data = result as DataTable;
                targetViewModel.Data = WebPalFunctions.GetSingleValuesOfSerial(data);
            }
        }
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {

            // Runs on the worker thread. It builds a container named after the line, holding one
            // "Default" selection made from the line and the database connection string.
            ContainerViewModel containerViewModel = new ContainerViewModel(new ContainerModel(), SelectedLine.Name);

            SingleValuesOfSerialViewModel model = new SingleValuesOfSerialViewModel(
                    new SingleValuesOfSerialModel("Default", SelectedLine, DbConnectionString));

            containerViewModel.ThematicViewModels.Add(model);

            // Each thematic view model gets the line, the id-name table looked up by the line's
            // name, and the shared property-changed handler before the container is handed back.
            foreach (ThematicViewModel thematicViewModelTmp in containerViewModel.ThematicViewModels)
            {
                thematicViewModelTmp.Line = SelectedLine;
                thematicViewModelTmp.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                thematicViewModelTmp.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }
            // Handed to Bgw_RunWorkerCompleted as e.Result.
            e.Result = containerViewModel;
        }
    }

}
