/*
 * A WPF workspace tab that shows test-result counts for one production line. It keeps a collection
 * of saved query selections, runs the selected query in the background and feeds the counts into a
 * report view. One BackgroundWorker does both jobs: the constructor starts an Initialize pass that
 * builds the selection container, and ExecuteAction later starts a LoadData pass. BgwOperation is
 * set before each RunWorkerAsync and is read by both Bgw_DoWork and Bgw_RunWorkerCompleted, so it
 * must not change while the worker is busy. A click in the rendered report comes back through
 * OnViewModelPropertyChanged and opens a Top-N rejects tab filtered on the clicked type and bench.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Quavoria.Project;
using static Quavoria.Project.UiMessage;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Reports.ResultCountOverview;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class TestResultCountContainerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Shows prompts and errors. The same instance is also passed to
        /// Utility.CancelWebApiCommand when a running query is cancelled.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;
        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// Its Name selects the entry in ConfigurationParameters.IdNameTableCollection and keys the
        /// container model, so most methods read SelectedLine.Name directly.
        /// </summary>
        private readonly FMLine SelectedLine;
        /// <summary>
        /// Selection handed over from another tab. PostInitializeThematicViewModel uses it, and
        /// with TransferedLoadData it is loaded as soon as initialization finishes.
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
        private RelayCommand _collapseSelectionsCommand;
        private RelayCommand _expandSelectionsCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _copyDataToClipboardCommand;
        /// <summary>
        /// A single worker runs both the initialize and the load pass. Callers check IsBusy before
        /// starting it, because RunWorkerAsync on a busy worker throws.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new();
        /// <summary>
        /// Tells the DoWork and completion handlers which pass is running. Assign it before every
        /// RunWorkerAsync call.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        private ContainerViewModel viewModelCollection;
        private TestResultCountViewModel selectedViewModel;
        private bool startEnabled = true;
        private bool cancelEnabled;
        private bool isHeaderExpanded;
        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        private bool isLeftMenuExpanded = true;
        private bool isOpenInNewTab;
        /// <summary>
        /// Starts as true. It sets the query ReturnType (Report or DataTable) and decides whether a
        /// finished load is rendered into ResultCountOverviewVM.
        /// </summary>
        private bool isWebPalReport = true;
        private ResultCountOverviewViewModel resultCountOverviewVM;

        /// <summary>
        /// Copies the arguments into fields and attaches the worker handlers before calling
        /// Initialize, because Initialize starts background work that reads these fields right
        /// away.
        /// </summary>
        public TestResultCountContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters,
            string tabDisplayName, string dbConnectionString, FMLine selectedLine,
            ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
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
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;
            // Must stay last: the Initialize pass reads SelectedLine, ConfigurationParameters and
            // DbConnectionString on the worker thread.
            Initialize();
        }

        public ContainerViewModel ViewModelCollection
        {
            get => viewModelCollection;
            set
            {
                if (value == viewModelCollection) return;
                // A null value is ignored, so once the collection has been set it can only be
                // replaced, never cleared.
                if (value is null) return;
                viewModelCollection = value;
                OnPropertyChanged(nameof(ViewModelCollection));
            }
        }

        public TestResultCountViewModel SelectedViewModel
        {
            get => selectedViewModel;
            set
            {
                if (value == selectedViewModel) return;
                if (value is null) return;
                // On a switch, the old selection stops being the "last stored" one and its change
                // notifications are muted, while the new one re-raises its own. On the very first
                // assignment this block is skipped.
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }
                selectedViewModel = value;
                // The built-in "Default" selection is never marked as last stored. So with
                // LoadLastQuery set, the auto-run in Bgw_RunWorkerCompleted only happens for it
                // when ToBeTriggered is set.
                if (selectedViewModel.DisplayName != @"Default")
                    selectedViewModel.IsStoredLast = true;
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }

        /// <summary>
        /// Overridden so the tab header is notified when UpdateLanguage rewrites the name. The
        /// setter stays protected.
        /// </summary>
        public override string DisplayName
        {
            get => base.DisplayName;
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public ResultCountOverviewViewModel ResultCountOverviewVM
        {
            get => resultCountOverviewVM;
            set
            {
                if (value == resultCountOverviewVM) return;
                resultCountOverviewVM = value;
                OnPropertyChanged(nameof(ResultCountOverviewVM));
            }
        }

        public string ActiveLine
        {
            get
            {
                // Falls back to a fixed text when there is no line or the line name is empty, so
                // the header always shows something.
                if (SelectedLine is not null && !string.IsNullOrEmpty(SelectedLine.Name))
                    return SelectedLine.Name;
                return @"Line not defined";
            }
        }

        public bool StartEnabled
        {
            get => startEnabled;
            set
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged(nameof(StartEnabled));
            }
        }

        public bool CancelEnabled
        {
            get => cancelEnabled;
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged(nameof(CancelEnabled));
            }
        }

        public bool IsHeaderExpanded
        {
            get => isHeaderExpanded;
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged(nameof(IsHeaderExpanded));
            }
        }

        public bool IsLeftMenuExpanded
        {
            get => isLeftMenuExpanded;
            set
            {
                if (value == isLeftMenuExpanded) return;
                isLeftMenuExpanded = value;
                OnPropertyChanged(nameof(IsLeftMenuExpanded));
            }
        }

        public bool IsOpenInNewTab
        {
            get => isOpenInNewTab;
            set
            {
                if (value == isOpenInNewTab) return;
                isOpenInNewTab = value;
                OnPropertyChanged(nameof(IsOpenInNewTab));
            }
        }

        public bool IsWebPalReport
        {
            get => isWebPalReport;
            set
            {
                if (value == isWebPalReport) return;
                isWebPalReport = value;
                OnPropertyChanged(nameof(IsWebPalReport));
            }
        }

        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel is not null) return true;
                return false;
            }
        }

        /// <summary>
        /// True only when a selection exists and no background pass is running. StartEnabled is
        /// cleared inside Bgw_DoWork and set again on completion.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (SelectedViewModel is not null && StartEnabled) return true;
                return false;
            }
        }

        public bool CanAdd
        {
            get
            {
                // Adding needs both a non-blank name and an existing selection to copy from.
                if (!string.IsNullOrWhiteSpace(NewSelectionName) && SelectedViewModel is not null) return true;
                return false;
            }
        }

        public string NewSelectionName
        {
            get => newSelectionName;
            set
            {
                if (value == newSelectionName) return;
                newSelectionName = value;
                OnPropertyChanged(nameof(NewSelectionName));
            }
        }

        public ICommand ExecuteCommand
        {
            get
            {
                // Commands are created lazily and cached. This one has no can-execute predicate,
                // so ExecuteAction does its own null and IsBusy checks.
                _executeCommand ??= new RelayCommand(param => ExecuteAction());

                return _executeCommand;
            }
        }

        public ICommand ToggleHeaderCommand
        {
            get
            {
                _toggleHeaderCommand ??= new RelayCommand(param => ToggleHeader());
                return _toggleHeaderCommand;
            }
        }

        public ICommand SaveSelectionCommand
        {
            get
            {
                // Saves the whole selection collection, not only the selected entry.
                _saveSelectionCommand ??= new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection), param => IsSelectedViewModel);

                return _saveSelectionCommand;
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                // Utility builds the new selection from the current one under NewSelectionName and
                // wires OnViewModelPropertyChanged to it. The returned view model becomes the
                // selection.
                _createSelectionCommand ??= new RelayCommand(param => SelectedViewModel = (TestResultCountViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged), param => CanAdd);
                return _createSelectionCommand;
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                // Removal is done by Utility, which gets the handler so it can detach it.
                // SelectedViewModel is not reassigned here.
                _removeSelectionCommand ??= new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged), param => IsSelectedViewModel);

                return _removeSelectionCommand;
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                _resetSelectionCommand ??= new RelayCommand(param => ResetSelection2Default(), param => IsSelectedViewModel);
                return _resetSelectionCommand;
            }
        }

        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                _toggleLeftMenuCommand ??= new RelayCommand(param => ToggleMenu(true));
                return _toggleLeftMenuCommand;
            }
        }

        public ICommand CollapseSelectionsCommand
        {
            get
            {
                // The same helper handles collapse (true) and, in the next command, expand
                // (false).
                _collapseSelectionsCommand ??= new RelayCommand(param => Utility.CollapseQueryObjectViews(true, ViewModelCollection));
                return _collapseSelectionsCommand;
            }
        }

        public ICommand ExpandSelectionsCommand
        {
            get
            {
                _expandSelectionsCommand ??= new RelayCommand(param => Utility.CollapseQueryObjectViews(false, ViewModelCollection));
                return _expandSelectionsCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                // Cancel is enabled only while a background pass runs, because CancelEnabled
                // follows BgWorker.IsBusy.
                _cancelCommand ??= new RelayCommand(param => Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal), param => CancelEnabled);

                return _cancelCommand;
            }
        }

        public ICommand CopyDataToClipboardCommand
        {
            get
            {
                _copyDataToClipboardCommand ??= new RelayCommand(param => CopyDataToClipboard(), param => IsSelectedViewModel);
                return _copyDataToClipboardCommand;
            }
        }

        /// <summary>
        /// Builds tab-separated style text from a header row of property names, then one formatted
        /// line per record of the selected data. Any exception, including one from the clipboard,
        /// is caught, so the command gives no feedback when it fails.
        /// </summary>
        private void CopyDataToClipboard()
        {
            try
            {
                Clipboard.Clear();

                var sb = new StringBuilder();
                sb.AppendLine(TestResultCountOds_Record.GetPropertyNames());

                // The explicit foreach type casts each item of Data to TestResultCountOds_Record.
                foreach (TestResultCountOds_Record record in SelectedViewModel.Data)
                    sb.AppendLine(record.GetFormattedText());

                Clipboard.SetText(sb.ToString());
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Utility replaces the selection with a fresh default built from the line's id-name
        /// tables. The collection is saved right after, so the reset persists.
        /// </summary>
        private void ResetSelection2Default()
        {
            SelectedViewModel = (TestResultCountViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.TestResultCount,
                        SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);
            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        /// <summary>
        /// Only the left menu exists here; calling with false changes nothing.
        /// </summary>
        private void ToggleMenu(bool leftOrRight)
        {
            if (leftOrRight)
                IsLeftMenuExpanded = !IsLeftMenuExpanded;
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        private void Initialize()
        {
            // Skipped while the worker is busy, so initialization never overlaps a load.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Copies report settings from configuration into the selection's ReportEnvironment, reads
        /// the count grouping from it, then pushes data, environment and zoom into the overview
        /// view model and redraws. The logo paths are joined by plain concatenation: "res/" +
        /// "logo.png" gives "res/logo.png", so ResourcesDirectory must end with a separator. With
        /// update true, UpdateLanguage redraws the existing report after a language change.
        /// </summary>
        private void LoadWebPalReport(bool update = false)
        {
            var sl = SelectedViewModel.ReportEnvironment;
            sl["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            sl["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            sl["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            sl["Classification"] = ConfigurationParameters.Classification;
            sl["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;

            // An environment without the BaseTypeOrType key passes an empty string to InsertData.
            var baseTypeOrType = string.Empty;
            if (sl.ContainsKey("BaseTypeOrType"))
                baseTypeOrType = sl["BaseTypeOrType"];

            ResultCountOverviewVM.InsertData(SelectedViewModel.Data, baseTypeOrType, SelectedViewModel.FilterDocRecords, update: update);
            ResultCountOverviewVM.SetReportEnviroment(sl, ViewModelCollection.ZoomSettings);
            ResultCountOverviewVM.UpdateReport();
        }

        /// <summary>
        /// Opens a Top-N rejects tab for one report cell. It creates the new thematic view model
        /// from the current selection with an empty key list, points its filters at the clicked
        /// type and bench, and asks the application to add the tab with an immediate load. The
        /// value "Total" stands for all items and becomes the "*" wildcard.
        /// </summary>
        private void CallTopNRejectsViewModelContainer(string typeName, string benchName)
        {
            var trvm = SelectedViewModel.Create(ThematicModelType.TopNRejects, new List<KeyValueObject>(), SelectedLine, true);
            trvm.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);

            // When the counts were grouped by base type, the rejects query filters on the base
            // type, else on the type.
            var isType = !SelectedViewModel.IsBaseType;
            // If the rejects query has its own base-type/type switch, it is set to the same
            // grouping as the counts shown here and turned on.
            if (trvm.QueryObjectViewModels.Any(i => i is QueryObjectContainerViewModel queryObjectContainer && queryObjectContainer.ViewModelContainerKey == "BaseTypeOrType") == true)
            {
                var baseTypeOrTypeVM = trvm.QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel queryObjectContainer && queryObjectContainer.ViewModelContainerKey == "BaseTypeOrType").First() as QueryObjectContainerViewModel;
                baseTypeOrTypeVM.SetSelectedEnum(isType ? nameof(BaseTypeOrType.Type) : nameof(BaseTypeOrType.BaseType));
                baseTypeOrTypeVM.IsActive = true;
            }

            if (trvm.ContainsQueryObjectViewModel(QueryObjectTarget.Type) == true &&
                trvm.ContainsQueryObjectViewModel(QueryObjectTarget.BaseType) == true)
            {
                // Type is read into the "type" view and BaseType into the "baseType" view, and the
                // flag isType picks which of them is active. Only one filter is active at a
                // time, so the two never conflict.
                var typeVM = trvm.GetQueryObjectViewModelByKey(QueryObjectTarget.Type, false) as IdNameTableQueryObjectViewModel;
                var baseTypeVM = trvm.GetQueryObjectViewModelByKey(QueryObjectTarget.BaseType, false) as IdNameTableQueryObjectViewModel;

                if (isType)
                {
                    typeVM.IsActive = true;
                    baseTypeVM.IsActive = false;
                    typeVM.SetSelectedItem4Callback(typeName == "Total" ? "*" : typeName);
                }
                else
                {
                    baseTypeVM.IsActive = true;
                    typeVM.IsActive = false;
                    baseTypeVM.SetSelectedItem4Callback(typeName == "Total" ? "*" : typeName);
                }
            }

            // The clicked bench becomes an active test-bench filter; a "Total" bench selects every
            // bench.
            if (trvm.ContainsQueryObjectViewModel(QueryObjectTarget.TestBench) == true)
            {
                var benchVM = trvm.GetQueryObjectViewModelByKey(QueryObjectTarget.TestBench, false) as IdNameTableQueryObjectViewModel;
                benchVM.IsActive = true;
                benchVM.SetSelectedItem4Callback(benchName == "Total" ? "*" : benchName);
            }

            // When the last-N-measurements filter is active together with other non-time filters,
            // it is marked as not being used as a proxy.
            var topNVM = trvm.GetQueryObjectViewModelByKey(QueryObjectTarget.LastNMeasurements, false) as TopNQueryObjectViewModel;
            if (topNVM is not null && topNVM.IsActive == true && trvm.ContainsActiveNonTimeBasedQueryObjectViewModels() == true)
                topNVM.UseAsProxy = false;

            // The new tab asks for the same return type as this tab, so a report click opens a
            // report and a data-table tab opens a data table.
            if (IsWebPalReport == true)
                trvm.ReturnType = WebApiReturnType.Report;
            else
                trvm.ReturnType = WebApiReturnType.DataTable;

            // The keys mirror this class's constructor parameters transferedViewModel,
            // transferedLoadData and externalTrigger. TransferedLoadData true makes the receiving
            // tab start loading once it has initialized.
            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", new SortedList<string, object>() { { "ThematicModelType", ThematicModelType.TopNRejects }, { "TransferedThematicViewModel", trvm }, { "TransferedLoadData", true }, { "ExternalTrigger", true } });
        }

        /// <summary>
        /// Runs on the worker thread. It puts the line's connection string for the query's target
        /// database into the query list, sets the return type and records the grouping, then hands
        /// the model to CommandDelegation, which runs it locally or through the web API depending
        /// on IsLocal.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);

            if (IsWebPalReport == true)
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
            else
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;

            // Recorded at load time so a later report drill-down filters by the grouping of the
            // data on screen, even if the query has been edited since.
            SelectedViewModel.IsBaseType = SelectedViewModel.ThematicModel.QueryObjectList.IsBaseType();
            return await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Xml, typeof(DataTable));
        }

        /// <summary>
        /// CheckSelection returns a message key whose ObjectValue, when it is an eType, asks for a
        /// prompt. Any non-decision message shows an OK box and always aborts. A decision shows
        /// OK/Cancel and goes on only on OK. Example: a warning shows OK and returns; a decision
        /// answered with OK goes on to load.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel is not null && !BgWorker.IsBusy)
            {
                var key = SelectedViewModel.CheckSelection();
                if (key.ObjectValue is eType type)
                {
                    var boxType = MessageBoxType.Ok;
                    if (type == eType.Decision)
                        boxType = MessageBoxType.OkCancel;

                    var parameters = new SortedList<string, object>() { { "Msg", key.Key }, { "MsgType", type }, { "MsgBoxType", boxType } };
                    messageWindowFactory.CreateNewWindow(parameters);
                    if (messageWindowFactory.IsCancel || boxType == MessageBoxType.Ok)
                        return;
                }

                // In this mode the query runs in a separate tab, and this tab starts no background
                // work.
                if (IsOpenInNewTab == true)
                {
                    Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.TestResultCount);
                    return;
                }

                // The operation flag is set before the worker starts, so the handlers take the
                // load branch.
                BgwOperation = BackgoundWorkerOperation.LoadData;
                BgWorker.RunWorkerAsync();
            }
        }

        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();

            var displayname_part = LangResources.LangResources.Tab_TestResultCountContainer;
            if (DisplayName.Contains('('))
            {
                displayname_part = displayname_part + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
                DisplayName = displayname_part;
            }
            DisplayName = displayname_part;

            // The stored name is not changed. Raising the notification makes bindings read the
            // value again after the language switch.
            OnPropertyChanged(nameof(NewSelectionName));

            // The report is redrawn in place (update: true) only when the selection holds data
            // valid for it.
            if (SelectedViewModel is not null && SelectedViewModel.IsValid4WebPal() == true)
                LoadWebPalReport(true);
        }

        /// <summary>
        /// Cancels a running web-API query, saves the selection collection (as a backup when
        /// AutomaticChangePersistence is set) and detaches the worker handlers so no further
        /// callbacks reach this instance.
        /// </summary>
        public override void OnClosing()
        {
            if (CancelEnabled)
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);

            if (viewModelCollection is not null)
                viewModelCollection.Serialize(
                    ConfigurationParameters.AutomaticChangePersistence ? ThematicModelSerialization.SetBackup : ThematicModelSerialization.None
                    );

            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        /// <summary>
        /// Shared handler for the overview report and all thematic view models. A TopNReject view
        /// command opens the drill-down tab, a zoom change is stored on the collection so it is
        /// saved with it, and a favourite change re-raises SelectedViewModel so bindings refresh.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ResultCountOverviewViewModel.TriggeredViewCommand))
            {
                if (sender is ResultCountOverviewViewModel rcovm && rcovm.TriggeredViewCommand.Command == "TopNReject")
                {
                    // Whether the lookups succeed is ignored. A missing parameter leaves the out
                    // variable at its default and is passed on as is.
                    _ = rcovm.TriggeredViewCommand.Parameters.TryGetValue("TypeName", out var typeName);
                    _ = rcovm.TriggeredViewCommand.Parameters.TryGetValue("BenchName", out var benchName);
                    CallTopNRejectsViewModelContainer(typeName, benchName);
                }
            }
            else if (e.PropertyName == nameof(ResultCountOverviewViewModel.ZoomSettings))
            {
                if (sender is ResultCountOverviewViewModel rcovm)
                    ViewModelCollection.SetZoomSettings(rcovm.ZoomSettings);
            }
            else if (e.PropertyName == nameof(ThematicViewModel.IsFavourite))
            {
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread while IsBusy is already true, so Start is disabled and
        /// Cancel enabled for the whole pass.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.Initialize)
                InitializeThematicViewModelBGW(e);
            else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                LoadFromDatabaseBGW(e);
        }

        /// <summary>
        /// Raised after IsBusy has turned false, which restores Start and disables Cancel. It also
        /// lets this handler start the worker again for a chained load.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (e.Error is not null)
            {
                // The error text is checked against the operation name. The resulting message type
                // is shown in a plain OK box, and no further completion steps run.
                var errMsg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out var eType);
                var parameters = new SortedList<string, object>() { { "Msg", errMsg }, { "MsgType", eType },
                    { "MsgBoxType", MessageBoxType.Ok } };
                messageWindowFactory.CreateNewWindow(parameters);

                return;
            }

            if (!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    // A new overview view model is created and subscribed on every completed
                    // initialize pass, before the container is assigned.
                    ResultCountOverviewVM = new ResultCountOverviewViewModel();
                    ResultCountOverviewVM.PropertyChanged += OnViewModelPropertyChanged;

                    if (e.Result is ContainerViewModel cvm)
                    {
                        ViewModelCollection = cvm;

                        // If post-initialization does not produce a test-result-count selection,
                        // nothing is selected and no load starts.
                        if (Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) is TestResultCountViewModel selectedVM)
                            SelectedViewModel = selectedVM;
                        else
                            return;

                        // A selection handed over from another tab with a load request is loaded
                        // at once by switching the flag and restarting the worker.
                        if (TransferedViewModel is not null && TransferedLoadData == true)
                        {
                            BgwOperation = BackgoundWorkerOperation.LoadData;
                            BgWorker.RunWorkerAsync();
                        }
                        else if (TransferedViewModel is null && ConfigurationParameters.LoadLastQuery == true &&
                            (SelectedViewModel.IsStoredLast || SelectedViewModel.ToBeTriggered))
                        {
                            ExecuteAction();
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // In data-table mode nothing is rendered here. In report mode, a selection
                    // that isn't valid for the report gives a "no data" info box.
                    if (IsWebPalReport == true)
                    {
                        if (SelectedViewModel.IsValid4WebPal() == true)
                            LoadWebPalReport();
                        else
                        {
                            var parameters = new SortedList<string, object>() { { "Msg", LangResources.LangResources.General_NoData }, { "MsgType", eType.Info }, { "MsgBoxType", MessageBoxType.Ok } };
                            messageWindowFactory.CreateNewWindow(parameters);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The selection is captured before the query, so the result goes to the selection that
        /// started the load even if the user switches selection meanwhile. The async query is
        /// waited on synchronously, which blocks only the worker thread. A value that isn't a
        /// DataTable reaches GetTestCount as null through the as-cast.
        /// </summary>
        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            var targetViewModel = SelectedViewModel;
            var data = LoadData().Result.GetValue(false);

            targetViewModel.Data = WebPalFunctions.GetTestCount(data as DataTable);
        }

        /// <summary>
        /// Builds the selection container for this tab type and line through the workspace
        /// serializer context, ensures a "Default" selection exists, then gives each selection the
        /// line, the line's id-name tables and the shared change handler. The container goes to
        /// Bgw_RunWorkerCompleted through e.Result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            var containerModel = ContainerModel.Create(nameof(TestResultCountContainerViewModel), AppWorkspace.ObjectSerializerContext);
            containerModel.Initialize(SelectedLine.Name);
            var containerViewModel = new ContainerViewModel(containerModel, SelectedLine.Name);

            Utility.CreateDefaultModel(containerViewModel, "Default", ThematicModelType.TestResultCount, SelectedLine, DbConnectionString);

            foreach (var thematicViewModel in containerViewModel.ThematicViewModels)
            {
                thematicViewModel.Line = SelectedLine;
                thematicViewModel.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                thematicViewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            e.Result = containerViewModel;
        }
    }
}
