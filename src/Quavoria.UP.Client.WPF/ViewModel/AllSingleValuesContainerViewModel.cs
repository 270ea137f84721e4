/*
 * A WPF workspace tab that loads the "all single values" data for one line and shows it as a
 * report. The constructor starts a BackgroundWorker run that builds a ContainerViewModel holding a
 * "Default" AllSingleValuesViewModel. The completion handler installs that container, picks the
 * selection and can chain a LoadData run on the same worker. One worker and the BgwOperation field
 * serve both kinds of run: BgwOperation is set before each RunWorkerAsync, and the completion
 * handler reads it to decide how to treat the result. Loaded rows are stored on the selected view
 * model, then pushed with configuration-derived settings into AllSingleValuesVM and rendered.
 */
using static Quavoria.Project.UiMessage;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Quavoria.UP.Reporting.WPF.Reports.AllSvValues;
using System.Data;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// A tab view model whose selections, commands and loading state are bound by the view; most
    /// setters raise change notifications only when the value really changes.
    /// </summary>
    public class AllSingleValuesContainerViewModel : WorkspaceViewModel
    {
        readonly IWindowFactory messageWindowFactory;
        readonly string DbConnectionString;
        readonly bool IsLocal;
        readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// The line whose name, databases and connection settings drive both initialization and
        /// every data load.
        /// </summary>
        readonly FMLine SelectedLine;
        /// <summary>
        /// When set, this view model was handed over from elsewhere and steers which selection is
        /// chosen after initialization and whether data loads straight away.
        /// </summary>
        readonly ThematicViewModel TransferedViewModel;
        readonly bool TransferedLoadData;
        readonly bool ExternalTrigger;
        private readonly ConfigurationParameterModel ConfigurationParameters;
        /// <summary>
        /// Command fields are filled lazily on first access of the matching property and then
        /// reused.
        /// </summary>
        RelayCommand _executeCommand;
        RelayCommand _toggleHeaderCommand;
        RelayCommand _saveSelectionCommand;
        RelayCommand _createSelectionCommand;
        RelayCommand _removeSelectionCommand;
        RelayCommand _resetSelectionCommand;
        RelayCommand _toggleLeftMenuCommand;

        /// <summary>
        /// Tells Bgw_DoWork and Bgw_RunWorkerCompleted which job the shared worker is running;
        /// callers set it only while the worker is not busy.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();

        private ContainerViewModel viewModelCollection;
        public ContainerViewModel ViewModelCollection
        {
            get { return viewModelCollection; }
            set
            {
                // Null is ignored, so once a container is installed the property can be replaced
                // but never cleared.
                if (value == viewModelCollection) return;
                if (value == null) return;
                viewModelCollection = value;
                OnPropertyChanged();
            }
        }

        private AllSingleValuesViewModel selectedViewModel;
        public AllSingleValuesViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                if (value == selectedViewModel) return;
                if (value == null) return;
                // Skipped on the first assignment; on later switches the old selection loses its
                // IsStoredLast mark and its notifications are ignored, while the new one re-raises
                // its own.
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }
                selectedViewModel = value;
                // Every selection except the one named "Default" is marked as stored last, which
                // later enables the automatic load at start-up.
                if (selectedViewModel.DisplayName != "Default") selectedViewModel.IsStoredLast = true;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        private AllSvValuesViewModel allSingleValuesVM;
        public AllSvValuesViewModel AllSingleValuesVM
        {
            get { return allSingleValuesVM; }
            set
            {
                if (value == allSingleValuesVM) return;
                allSingleValuesVM = value;
                OnPropertyChanged();
            }
        }

        private bool startEnabled = true;
        private bool cancelEnabled;
        private bool isHeaderExpanded;
        private bool isLeftMenuExpanded = true;
        private bool isOpenInNewTab;
        private bool isWebPalReport = true;
        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        /// <summary>
        /// All settings are captured before Initialize runs, because the worker thread reads them;
        /// ViewModelCollection and SelectedViewModel stay null until that first run completes.
        /// </summary>
        public AllSingleValuesContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters,
            string tabDisplayName, string dbConnectionString, FMLine selectedLine, ThematicViewModel transferedViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false)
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
            // Message Windows
            messageWindowFactory = new MessageWindowFactory(); 

            //BackGroundWorker
            BgWorker.DoWork += new DoWorkEventHandler(Bgw_DoWork);
            // Completion is handled on the thread that started the worker, where the container is
            // installed and results reach the report.
            BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw_RunWorkerCompleted);
            BgWorker.WorkerSupportsCancellation = true;
            
            // Start Init
            Initialize();
        }

        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool IsHeaderExpanded
        {
            get { return isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged();
            }
        }

        public bool IsLeftMenuExpanded
        {
            get { return isLeftMenuExpanded; }
            set
            {
                if (value == isLeftMenuExpanded) return;
                isLeftMenuExpanded = value;
                OnPropertyChanged();
            }
        }

        public bool IsOpenInNewTab
        {
            get { return isOpenInNewTab; }
            set
            {
                if (value == isOpenInNewTab) return;
                isOpenInNewTab = value;
                OnPropertyChanged();
            }
        }

        public bool IsWebPalReport
        {
            get { return isWebPalReport; }
            set
            {
                if (value == isWebPalReport) return;
                isWebPalReport = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gates the save, remove and reset selection commands.
        /// </summary>
        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel != null) return true;
                return false;
            }
        }

        /// <summary>
        /// True only while a selection exists and no worker run has switched Start off.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (SelectedViewModel != null && startEnabled) return true;
                return false;
            }
        }

        public bool CanAdd
        {
            get
            {
                // A selection can be copied only with a non-blank name and an existing selection
                // to copy from.
                if (!string.IsNullOrWhiteSpace(NewSelectionName) && SelectedViewModel != null) return true;
                return false;
            }
        }

        public string NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName) return;
                newSelectionName = value;
                OnPropertyChanged();
            }
        }

        //Command Properties
        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand == null)
                {
                    // No can-execute predicate here; ExecuteAction itself ignores the call when
                    // nothing is selected or the worker is busy.
                    _executeCommand = new RelayCommand(param => ExecuteAction());
                }
                return _executeCommand;
            }
        }

        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand == null)
                {
                    _toggleHeaderCommand = new RelayCommand(param => ToggleHeader());
                }
                return _toggleHeaderCommand;
            }
        }

        public ICommand SaveSelectionCommand
        {
            get
            {
                if (_saveSelectionCommand == null)
                {
                    _saveSelectionCommand = new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection), param => this.IsSelectedViewModel);
                }
                return _saveSelectionCommand;
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                if (_createSelectionCommand == null)
                {
                    // The new selection returned by Utility replaces the current one through the
                    // setter, so the old one is unmarked and the new one marked as stored last.
                    _createSelectionCommand = new RelayCommand(param => SelectedViewModel = (AllSingleValuesViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged), param => this.CanAdd);
                }
                return _createSelectionCommand;
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand == null)
                {
                    _removeSelectionCommand = new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged), param => this.IsSelectedViewModel);
                }
                return _removeSelectionCommand;
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                if (_resetSelectionCommand == null)
                {
                    _resetSelectionCommand = new RelayCommand(param => Utility.ResetViewModelSelection(SelectedViewModel), param => this.IsSelectedViewModel);
                }
                return _resetSelectionCommand;
            }
        }

        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                if (_toggleLeftMenuCommand == null)
                {
                    _toggleLeftMenuCommand = new RelayCommand(param => this.ToggleMenu(true));
                }
                return _toggleLeftMenuCommand;
            }
        }

        /// <summary>
        /// Only true toggles the left menu; false has no effect.
        /// </summary>
        private void ToggleMenu(bool leftOrRight)
        {
            if (leftOrRight) IsLeftMenuExpanded = !IsLeftMenuExpanded;
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        private void Initialize()
        {
            // Run from the constructor, so the freshly created worker is idle and the Initialize
            // run starts.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Validates the selection, may ask the user, then either opens it in a new tab or starts a
        /// LoadData run on this tab's worker.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel != null && !BgWorker.IsBusy)
            {
                KeyValueObject checkReturn = SelectedViewModel.CheckSelection();
                // CheckSelection signals a problem by putting an eType in ObjectValue and the text
                // in Key; for example a Decision type shows an OK/Cancel box and loading goes on
                // after OK, while any other type shows an OK box and stops.
                if (checkReturn.ObjectValue is eType)
                {
                    eType msgType = (eType)checkReturn.ObjectValue;
                    var msgBoxType = MessageBoxType.Ok;
                    if (msgType == eType.Decision) msgBoxType = MessageBoxType.OkCancel;
                    SortedList<string, object> messageArguments = new SortedList<string, object>
                    {
                        { "Msg", checkReturn.Key },
                        { "MsgType", msgType },
                        { "MsgBoxType", msgBoxType }
                    };
                    messageWindowFactory.CreateNewWindow(messageArguments);
                    // An OK box is information only and always stops here; a OK/Cancel question
                    // continues only when the user does not cancel.
                    if (messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok) return;
                }
                // The new-tab route hands the selection to Utility and does not use this tab's
                // worker at all.
                if (IsOpenInNewTab)
                {
                    Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.AllSingleValues);
                }
                else
                {
                    BgwOperation = BackgoundWorkerOperation.LoadData;
                    BgWorker.RunWorkerAsync();
                }
            }
        }

        private void LoadDynamicReport()
        {
            
        }

        /// <summary>
        /// Runs after a successful load: fills the report environment, then data, then environment
        /// and zoom, and finally renders.
        /// </summary>
        private void LoadWebPalReport()
        {
            //Apply EnvironmentInfo
            SortedList<string, string> env = SelectedViewModel.ReportEnvironment;
            // Directory and file name are joined by plain concatenation, so ResourcesDirectory
            // must already end with a path separator, e.g. "C:\Res\" + "logo.png".
            env["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            env["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            env["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            env["Classification"] = ConfigurationParameters.Classification;
            env["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;
            // Data, reject messages and filter records all come from the selection that
            // LoadFromDatabaseBGW filled.
            AllSingleValuesVM.InsertData(SelectedViewModel.Data, SelectedViewModel.RejectMessages, SelectedViewModel.FilterDocRecords,null);
            AllSingleValuesVM.SetReportEnviroment(env, ViewModelCollection.ZoomSettings);
            AllSingleValuesVM.UpdateReport();
        }

        /// <summary>
        /// Runs on the worker thread; sets the connection string for the model's target database
        /// and requests the result in the shape the chosen output needs.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            // Only ResultDb and ParamDb targets get a connection string here, built from the
            // selected line and the workspace's SQL Server host; other targets keep what they had.
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb) SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb) SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            var result = new CmdDelReturn();
            // The WebPal report path asks for a Report return as a DataSet; the other path asks
            // for a single DataTable.
            if (IsWebPalReport)
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
                result = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Custom, typeof(DataSet), true);
            }
            else
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;
                result = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Custom, typeof(DataTable), true);
            }
            return result;
        }

        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();
            var displayName = LangResources.LangResources.Tab_AllSingleValuesContainer;
            // The suffix runs from the first '(' to the end of the current title.
            if (DisplayName.Contains('(')) displayName = displayName + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
            DisplayName = displayName;
            // Raises a change notification for NewSelectionName without altering its stored value.
            OnPropertyChanged("NewSelectionName");
        }

        /// <summary>
        /// Detaches both worker handlers; a run already in progress keeps going, but its completion
        /// is no longer handled by this view model.
        /// </summary>
        public override void OnClosing()
        {
            BgWorker.DoWork -= new DoWorkEventHandler(Bgw_DoWork);
            BgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(Bgw_RunWorkerCompleted);
        }

        //Events
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on a worker thread while IsBusy is true, so Start is disabled and Cancel enabled
        /// before the job chosen by BgwOperation runs.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;
            // The Initialize job returns its container through e.Result; the LoadData job writes
            // straight into the selected view model.
            if (BgwOperation == BackgoundWorkerOperation.Initialize) InitializeThematicViewModelBGW(e);
            if (BgwOperation == BackgoundWorkerOperation.LoadData) LoadFromDatabaseBGW();
        }

        /// <summary>
        /// IsBusy is already false when this runs, so Start is re-enabled and Cancel disabled; a
        /// further run may be started from here.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // First, handle the case where an exception was thrown.
            if (e.Error != null)
            {
                // The operation name and exception text are turned into the message text and its
                // type by Utility.
                string msg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out eType msgType);
                var messageArguments = new SortedList<string, object>
                        {
                            { "Msg", msg },
                            { "MsgType", msgType },
                            { "MsgBoxType", MessageBoxType.Ok }
                        };
                messageWindowFactory.CreateNewWindow(messageArguments);
            }
            else if (!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    // A fresh report view model is created on each completed Initialize run,
                    // before the container is checked.
                    AllSingleValuesVM = new AllSvValuesViewModel();
                    if (e.Result is ContainerViewModel containerViewModel)
                    {
                        ViewModelCollection = containerViewModel;
                        // If no AllSingleValuesViewModel comes back, the container stays installed
                        // but nothing is selected and no load follows.
                        if (Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) is AllSingleValuesViewModel newSelection) SelectedViewModel = newSelection; else return;
                        // A handed-over view model with its load flag starts loading at once,
                        // using the handed-over return type to pick the report path.
                        if (TransferedViewModel != null & TransferedLoadData)
                        {
                            //Transfered Load Data
                            if (TransferedViewModel.ReturnType == WebApiReturnType.Report) IsWebPalReport = true; else IsWebPalReport = false;
                            BgwOperation = BackgoundWorkerOperation.LoadData;
                            BgWorker.RunWorkerAsync();
                        }
                        else if (TransferedViewModel == null && SelectedViewModel.IsStoredLast && ConfigurationParameters.LoadLastQuery)
                        {
                            //Automatic Load Data
                            ExecuteAction();
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    if (IsWebPalReport)
                    {
                        // The selection decides whether the loaded data can be shown as a WebPal
                        // report; otherwise a "no data" note is shown.
                        if (SelectedViewModel.IsValid4WebPal())
                        {
                            LoadWebPalReport();
                        }
                        else
                        {
                            SortedList<string, object> messageArguments = new SortedList<string, object>
                            {
                               { "Msg", LangResources.LangResources.General_NoData },
                               { "MsgType", eType.Info },
                               { "MsgBoxType", MessageBoxType.Ok }
                            };
                            messageWindowFactory.CreateNewWindow(messageArguments);
                        }
                    }
                    else
                    {
                        LoadDynamicReport();
                    }
                }
            }
        }
       

        /// <summary>
        /// Runs on the worker thread and blocks on LoadData, which is acceptable here because it
        /// does not hold the UI thread.
        /// </summary>
        private void LoadFromDatabaseBGW()
        {
            // Captured once so the results go to the selection that started the load, even if
            // SelectedViewModel changes during the request.
            var targetViewModel = SelectedViewModel;
            CmdDelReturn loadResult = LoadData().Result;
            var returnObject = loadResult.GetValue(false);
            // For a report the DataSet must hold at least two tables: table 0 with the single
            // values and table 1 with reject messages matched by the selection's PkIdent.
            if (IsWebPalReport)
            {
                var dataset = returnObject as DataSet;
                targetViewModel.Data = WebPalFunctions.GetAllSingleValues(dataset.Tables[0]);
                targetViewModel.RejectMessages = WebPalFunctions.GetRejectMessages(dataset.Tables[1], targetViewModel.PkIdent);
            }
        }

        /// <summary>
        /// Builds the container named after the line with one "Default" selection, and prepares
        /// every view model in it with the line, its id/name table and the change handler.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            var container = new ContainerViewModel(new ContainerModel(), SelectedLine.Name);
            AllSingleValuesViewModel avVM = new AllSingleValuesViewModel(new AllSingleValuesModel("Default", SelectedLine, DbConnectionString));
            container.ThematicViewModels.Add(avVM);
            foreach (ThematicViewModel viewModel in container.ThematicViewModels)
            {
                viewModel.Line = SelectedLine;
                // The id/name table is looked up by the line's name in the configuration's
                // collection.
                viewModel.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                viewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }
            // The container is handed to Bgw_RunWorkerCompleted through e.Result instead of being
            // assigned from the worker thread.
            e.Result = container;
        }

    }
}
