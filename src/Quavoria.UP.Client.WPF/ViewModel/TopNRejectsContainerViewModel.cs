/*
 * Drives one workspace tab that runs saved Top-N rejects queries for a single production line and
 * shows the result either as a WebPal report or as a list of grouped error items. The constructor
 * wires one BackgroundWorker and starts an Initialize run at once. That run builds the container
 * of saved query view models off the UI thread, and its completion picks the selection, optionally
 * chaining straight into a LoadData run. ExecuteAction validates the selection, shows any
 * messages, then either opens the query in a new tab or starts LoadData. LoadData's completion
 * feeds TopNRejectVM or fills TopNItems. The BgwOperation field is the shared state that tells
 * both DoWork and the completion handler which job is running, so it is set before every
 * RunWorkerAsync. Property changes from child view models all arrive at
 * OnViewModelPropertyChanged, which turns them into drill-down tabs, zoom sync and report
 * refreshes.
 */
using Quavoria.Project;
using Quavoria.UP.Base;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Reports.TopNReject;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// A WorkspaceViewModel that owns the saved selections for one line, the worker that loads them
    /// and the report view model that displays results.
    /// </summary>
    public class TopNRejectsContainerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Shows every message box for this tab. After CreateNewWindow returns, IsCancel is read to
        /// learn whether the user cancelled a warning.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;
        /// <summary>
        /// Handed to default-model creation and to reset, so a fresh "Default" selection targets
        /// the same database as the initial one.
        /// </summary>
        private readonly string DbConnectionString;
        /// <summary>
        /// Forwarded to CommandDelegation and to cancellation so both go through the same execution
        /// path.
        /// </summary>
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly FMLine SelectedLine;
        /// <summary>
        /// Serves both the Initialize and LoadData jobs. IsBusy is checked before each start so two
        /// jobs never overlap.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();

        /// <summary>
        /// Set only when another tab opened this one. After initialization
        /// PostInitializeThematicViewModel uses it to pick the selection, and TransferedLoadData
        /// then decides whether data loads immediately.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;

        /// <summary>
        /// Supplies the id/name tables keyed by line name, the report environment values,
        /// LoadLastQuery and AutomaticChangePersistence.
        /// </summary>
        private readonly ConfigurationParameterModel ConfigurationParameters;

        #region ViewModelCollection
        private ContainerViewModel viewModelCollection;
        /// <summary>
        /// The setter ignores null, so once the container has been assigned by initialization it
        /// cannot be cleared through this property.
        /// </summary>
        public ContainerViewModel ViewModelCollection
        {
            get
            {
                return this.viewModelCollection;
            }
            set
            {
                // Re-assigning the same instance raises no notification.
                if (value == this.viewModelCollection || value == null) return;
                this.viewModelCollection = value;

                this.OnPropertyChanged("ViewModelCollection");
            }
        }
        #endregion

        #region SelectedViewModel
        private TopNRejectsViewModel selectedViewModel;
        public TopNRejectsViewModel SelectedViewModel
        {
            get
            {
                return this.selectedViewModel;
            }
            set
            {
                // DISSELECT VIEW MODEL
                if (value == this.selectedViewModel || value == null) return;

                // HANDLE : Only 1 can be stored last
                if (selectedViewModel != null)
                {
                    // Clears the stored-last flag on the old selection before switching, so the
                    // flag moves with the selection instead of piling up on several view models.
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel.SetPropertyChangedToIgnore();

                    value.TriggerPropertyChangeNotification();

                }

                selectedViewModel = value;

                // A selection named "Default" never receives IsStoredLast. At startup it is
                // therefore auto-run only when it is ToBeTriggered (see the LoadLastQuery check in
                // the completion handler).
                if (selectedViewModel.DisplayName != "Default")
                {
                    selectedViewModel.IsStoredLast = true;
                }

                // Syncs the label combo box to the new selection. First throws if no wrapper's
                // EnumName matches, so RejectsLabelEnumValues must be filled beforehand, which the
                // constructor does through GetEnumValues. The SelectedRejectsLabel setter then
                // writes the same label back to the already assigned selection.
                SelectedRejectsLabel = RejectsLabelEnumValues.Where(i => i.EnumName == selectedViewModel.RejectsLabel.ToString()).First();

                this.OnPropertyChanged("SelectedViewModel");
            }
        }
        #endregion

        #region Other Properties
        /// <summary>
        /// Forwards to the base value but raises its own DisplayName notification after the base
        /// stores the value.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            protected set
            {
                base.DisplayName = value;
                this.OnPropertyChanged("DisplayName");
            }
        }
        #endregion

        #region TopNItems
        /// <summary>
        /// Replaced as a whole list by LoadDynamicReport. Because the setter compares references,
        /// every load produces one change notification.
        /// </summary>
        private List<TopNErrorItemViewModel> topNItems = new List<TopNErrorItemViewModel>();
        public List<TopNErrorItemViewModel> TopNItems
        {
            get { return topNItems; }
            set
            {
                if (value == topNItems) return;
                topNItems = value;
                OnPropertyChanged("TopNItems");
            }
        }

        private ObservableCollection<ErrorGroupData> errorGroups = new ObservableCollection<ErrorGroupData>();
        public ObservableCollection<ErrorGroupData> ErrorGroups
        {
            get { return errorGroups; }
            set
            {
                if (value == errorGroups) return;
                errorGroups = value;
                OnPropertyChanged("ErrorGroups");
            }
        }
        #endregion

        #region TopNReport
        /// <summary>
        /// Created anew on each completed Initialize run. It receives data in LoadWebPalReport, and
        /// its events (drill-down, zoom) are routed to OnViewModelPropertyChanged.
        /// </summary>
        private TopNRejectViewModel topNRejectVM;
        public TopNRejectViewModel TopNRejectVM
        {
            get
            {
                return topNRejectVM;
            }
            set
            {
                if (value == topNRejectVM) return;
                topNRejectVM = value;
                OnPropertyChanged("TopNRejectVM");
            }
        }
        #endregion

        #region EnumValues
        /// <summary>
        /// Wrappers for every TopNRejectsTrigger member. SelectedEnum decides whether a drill-down
        /// opens a RejectMessages tab or another TopNRejects tab.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get
            {
                return enumValues;
            }
            set
            {
                enumValues = value;
                OnPropertyChanged("EnumValues");
            }
        }

        private LocalizedEnumWrapperViewModel selectedEnum;
        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get { return selectedEnum; }
            set
            {
                selectedEnum = value;
                OnPropertyChanged("SelectedEnum");
            }
        }
        #endregion

        #region RejectsLabelEnumValues
        /// <summary>
        /// Wrappers for every TopNRejectsLabel member, built in GetEnumValues. The selected entry
        /// is mirrored into the selected view model's RejectsLabel.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> rejectsLabelEnumValues;
        public ObservableCollection<LocalizedEnumWrapperViewModel> RejectsLabelEnumValues
        {
            get
            {
                return rejectsLabelEnumValues;
            }
            set
            {
                rejectsLabelEnumValues = value;
                OnPropertyChanged("RejectsLabelEnumValues");
            }
        }

        private LocalizedEnumWrapperViewModel selectedRejectsLabel;
        /// <summary>
        /// Parses the wrapper's EnumName back into TopNRejectsLabel and pushes it to the selection.
        /// While a view model is selected, the value must be non-null and must name a real member,
        /// otherwise the dereference or Enum.Parse throws.
        /// </summary>
        public LocalizedEnumWrapperViewModel SelectedRejectsLabel
        {
            get { return selectedRejectsLabel; }
            set
            {
                selectedRejectsLabel = value;

                if (SelectedViewModel != null)
                {
                    SelectedViewModel.RejectsLabel = (TopNRejectsLabel)Enum.Parse(typeof(TopNRejectsLabel), selectedRejectsLabel.EnumName);
                }

                OnPropertyChanged("SelectedRejectsLabel");
            }
        }
        #endregion

        #region String Properties
        /// <summary>
        /// Falls back to a fixed text when no line or no line name is available.
        /// </summary>
        public string ActiveLine
        {
            get
            {
                if (SelectedLine != null && !string.IsNullOrEmpty(SelectedLine.Name))
                {
                    return SelectedLine.Name;
                }
                return "Line not defined";
            }
        }
        #endregion

        #region Boolean Buttons
        private bool startEnabled = true;
        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        private bool cancelEnabled = false;
        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        private bool isHeaderExpanded = false;
        public bool IsHeaderExpanded
        {
            get { return isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged("IsHeaderExpanded");
            }
        }

        private bool isLeftMenuExpanded = true;
        public bool IsLeftMenuExpanded
        {
            get { return isLeftMenuExpanded; }
            set
            {
                if (value == isLeftMenuExpanded) return;
                isLeftMenuExpanded = value;
                OnPropertyChanged("IsLeftMenuExpanded");
            }
        }

        private bool isRightMenuExpanded = true;
        public bool IsRightMenuExpanded
        {
            get { return isRightMenuExpanded; }
            set
            {
                if (value == isRightMenuExpanded) return;
                isRightMenuExpanded = value;
                OnPropertyChanged("IsRightMenuExpanded");
            }
        }

        private bool isOpenInNewTab = false;
        public bool IsOpenInNewTab
        {
            get { return isOpenInNewTab; }
            set
            {
                if (value == isOpenInNewTab) return;
                isOpenInNewTab = value;
                OnPropertyChanged("IsOpenInNewTab");
            }
        }

        /// <summary>
        /// Starts in report mode. Each change rewrites the group-by controls of every view model
        /// through HideTopNGroupBy.
        /// </summary>
        private bool isWebPalReport = true;
        public bool IsWebPalReport
        {
            get { return isWebPalReport; }
            set
            {
                if (value == isWebPalReport) return;
                isWebPalReport = value;

                // True forces every view model's group-by to ErrorCode and hides its selector.
                // False only shows the selector again and does not restore an earlier grouping.
                HideTopNGroupBy(value);

                OnPropertyChanged("IsWebPalReport");
            }
        }

        private bool isCollapsed = false;
        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                if (value == isCollapsed) return;
                isCollapsed = value;

                // The flag is applied to every query object view in the container, not only to the
                // selected one.
                Utility.CollapseQueryObjectViews(value, ViewModelCollection);

                OnPropertyChanged("IsCollapsed");
            }
        }

        /// <summary>
        /// Serves as the can-execute predicate of save, remove, reset and copy, so those commands
        /// stay disabled until initialization has selected a view model.
        /// </summary>
        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel != null) { return true; }
                else { return false; }
            }
        }

        public bool CanExecute
        {
            get
            {
                // StartEnabled is false while the worker runs, so this is true only with a
                // selection and an idle worker. The non-short-circuit & evaluates both operands,
                // which is harmless for two property reads.
                if (SelectedViewModel != null & StartEnabled) { return true; }
                else { return false; }
            }
        }

        public bool CanAdd
        {
            get
            {
                // A name of only whitespace keeps the create command disabled, as does a missing
                // selection.
                if (!string.IsNullOrWhiteSpace(NewSelectionName) & SelectedViewModel != null) { return true; }
                else { return false; }
            }
        }
        #endregion

        #region Strings

        /// <summary>
        /// Starts from a localized default name that the user overwrites before creating a new
        /// selection.
        /// </summary>
        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        public string NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName) return;
                newSelectionName = value;
                OnPropertyChanged("NewSelectionName");
            }
        }
        #endregion

        #region Commands
        private RelayCommand _executeCommand;
        /// <summary>
        /// No can-execute predicate here. ExecuteAction itself ignores calls without a selection or
        /// while the worker is busy.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand == null)
                {
                    _executeCommand = new RelayCommand(param => this.ExecuteAction());
                }
                return _executeCommand;
            }
        }

        private RelayCommand _toggleHeaderCommand;
        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand == null)
                {
                    _toggleHeaderCommand = new RelayCommand(param => this.ToggleHeader());
                }
                return _toggleHeaderCommand;
            }
        }

        private RelayCommand _saveSelectionCommand;
        public ICommand SaveSelectionCommand
        {
            get
            {
                if (_saveSelectionCommand == null)
                {
                    // Persists the whole container, not just the selected view model.
                    _saveSelectionCommand = new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection), param => this.IsSelectedViewModel);
                }
                return _saveSelectionCommand;
            }
        }

        private RelayCommand _createSelectionCommand;
        public ICommand CreateSelectionCommand
        {
            get
            {
                if (_createSelectionCommand == null)
                {
                    // The copy returned by Utility becomes the selection. Passing
                    // OnViewModelPropertyChanged makes the copy's events reach this class like
                    // those of the initial view models.
                    _createSelectionCommand = new RelayCommand(param => SelectedViewModel = (TopNRejectsViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged), param => this.CanAdd);
                }
                return _createSelectionCommand;
            }
        }

        private RelayCommand _removeSelectionCommand;
        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand == null)
                {
                    // Removal is delegated together with the handler so Utility can detach or
                    // re-attach it for the affected view models.
                    _removeSelectionCommand = new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged), param => this.IsSelectedViewModel);
                }
                return _removeSelectionCommand;
            }
        }

        private RelayCommand _resetSelectionCommand;
        public ICommand ResetSelectionCommand
        {
            get
            {
                if (_resetSelectionCommand == null)
                {
                    // Replaces the selection with a freshly built default and saves the collection
                    // (see ResetSelection2Default).
                    _resetSelectionCommand = new RelayCommand(param => this.ResetSelection2Default(), param => this.IsSelectedViewModel);
                }
                return _resetSelectionCommand;
            }
        }

        private RelayCommand _toggleLeftMenuCommand;
        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                if (_toggleLeftMenuCommand == null)
                {
                    // ToggleMenu(true) flips the left menu, false the right one.
                    _toggleLeftMenuCommand = new RelayCommand(param => this.ToggleMenu(true));
                }
                return _toggleLeftMenuCommand;
            }
        }

        private RelayCommand _toggleRightMenuCommand;
        public ICommand ToggleRightMenuCommand
        {
            get
            {
                if (_toggleRightMenuCommand == null)
                {
                    _toggleRightMenuCommand = new RelayCommand(param => this.ToggleMenu(false));
                }
                return _toggleRightMenuCommand;
            }
        }

        private RelayCommand _collapseSelectionsCommand;
        public ICommand CollapseSelectionsCommand
        {
            get
            {
                if (_collapseSelectionsCommand == null)
                {
                    // Collapses the views directly without touching IsCollapsed, so that flag can
                    // disagree with the views afterwards.
                    _collapseSelectionsCommand = new RelayCommand(param => Utility.CollapseQueryObjectViews(true, ViewModelCollection));
                }
                return _collapseSelectionsCommand;
            }
        }

        private RelayCommand _expandSelectionsCommand;
        public ICommand ExpandSelectionsCommand
        {
            get
            {
                if (_expandSelectionsCommand == null)
                {
                    // Expands directly, the counterpart of the collapse command, likewise leaving
                    // IsCollapsed unchanged.
                    _expandSelectionsCommand = new RelayCommand(param => Utility.CollapseQueryObjectViews(false, ViewModelCollection));
                }
                return _expandSelectionsCommand;
            }
        }

        private RelayCommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // CancelEnabled is true only between DoWork starting and the completion
                    // handler, so cancel can be clicked only during a running job.
                    _cancelCommand = new RelayCommand(param => Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal), param => CancelEnabled);
                }
                return _cancelCommand;
            }
        }


        private RelayCommand _copyDataToClipboardCommand;
        public ICommand CopyDataToClipboardCommand
        {
            get
            {
                if (_copyDataToClipboardCommand == null)
                {
                    // Enabled whenever something is selected, even before any data has loaded.
                    // CopyDataToClipboard swallows the resulting failures.
                    _copyDataToClipboardCommand = new RelayCommand(param => this.CopyDataToClipboard(), param => IsSelectedViewModel);
                }
                return _copyDataToClipboardCommand;
            }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// The order in the body matters. Worker handlers are attached before Initialize starts the
        /// worker, and GetEnumValues fills both enum lists before the completion handler assigns
        /// SelectedViewModel, whose setter looks up RejectsLabelEnumValues.
        /// </summary>
        public TopNRejectsContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters, string tabDisplayName, string dbConnectionString, FMLine selectedLine, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
        {
            this.TransferedViewModel = transferedViewModel;
            this.DbConnectionString = dbConnectionString;
            this.IsLocal = isLocal;
            this.AppWorkspace = commonAppWorkspace;
            this.ConfigurationParameters = configurationParameters;
            this.SelectedLine = selectedLine;
            this.DisplayName = tabDisplayName;
            this.TransferedLoadData = transferedLoadData;
            this.ExternalTrigger = externalTrigger;
            // Each tab gets its own factory, so IsCancel reflects only this tab's last dialog.
            this.messageWindowFactory = new MessageWindowFactory();
            // ********************
            // BACKGROUND WORK
            // ********************
            this.BgWorker.DoWork += new DoWorkEventHandler(Bgw_DoWork);
            this.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw_RunWorkerCompleted);
            // Lets the worker accept cancellation requests. Cancellation of the web request itself
            // goes through Utility.CancelWebApiCommand.
            this.BgWorker.WorkerSupportsCancellation = true;
            // ********************
            // GET ENUM VALUES
            // ********************
            this.GetEnumValues();

            // ********************
            // END ENUM VALUES
            // ********************

            // AUTO INIT
            this.Initialize();
        }
        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Builds tab-separated-style text: a header line from TopNReject_Record.GetPropertyNames,
        /// then one line per record of the selection's Data. Any exception, such as a null Data or
        /// a busy clipboard, is swallowed, and because Clear runs first the clipboard can be left
        /// empty.
        /// </summary>
        private void CopyDataToClipboard()
        {
            try
            {
                Clipboard.Clear();

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(TopNReject_Record.GetPropertyNames());

                foreach (TopNReject_Record item in SelectedViewModel.Data)
                {
                    sb.AppendLine(item.GetFormattedText());
                }

                // Put the string into the ClipBoard
                Clipboard.SetText(sb.ToString());

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Utility rebuilds the "Default" selection with this line's id/name table. The collection
        /// is saved right afterwards, so the reset is persisted even when automatic persistence is
        /// off.
        /// </summary>
        private void ResetSelection2Default()
        {
            SelectedViewModel = (TopNRejectsViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.TopNRejects, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);

            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        /// <summary>
        /// Refreshes the localized captions of both enum lists and of their current selections
        /// after a language switch.
        /// </summary>
        private void UpdateEnumValues()
        {
            foreach (LocalizedEnumWrapperViewModel enumValue in this.EnumValues)
            {
                enumValue.UpdateLanguage();
            }

            if (SelectedEnum != null)
            {
                SelectedEnum.UpdateLanguage();
            }

            foreach (LocalizedEnumWrapperViewModel enumValue in this.RejectsLabelEnumValues)
            {
                enumValue.UpdateLanguage();
            }

            if (SelectedRejectsLabel != null)
            {
                SelectedRejectsLabel.UpdateLanguage();
            }
        }

        /// <summary>
        /// Group-by containers are found by the string key "TopNGroupBy". The foreach cast assumes
        /// every view model in the collection is a TopNRejectsViewModel.
        /// </summary>
        private void HideTopNGroupBy(bool hide)
        {
            if (hide)
            {
                foreach (TopNRejectsViewModel viewModel in ViewModelCollection.ThematicViewModels)
                {
                    if (viewModel.ContainsQueryObjectViewModel(QueryObjectTarget.TopNGroupBy))
                    {
                        GroupByQueryObjectViewModel groupByOvm = viewModel.GetQueryObjectViewModelByKey(QueryObjectTarget.TopNGroupBy, false) as GroupByQueryObjectViewModel;
                        // Parsing "ErrorCode" yields TopNGroupBy.ErrorCode. In report mode this is
                        // the grouping every query is forced to.
                        TopNGroupBy topNGroupBy = (TopNGroupBy)Enum.Parse(typeof(TopNGroupBy), "ErrorCode");
                        groupByOvm.StaticSqlStringEnum = topNGroupBy;

                        if (viewModel.QueryObjectViewModels.Any(i => i is QueryObjectContainerViewModel && ((QueryObjectContainerViewModel)i).ViewModelContainerKey == "TopNGroupBy"))
                        {
                            (viewModel.QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel && ((QueryObjectContainerViewModel)i).ViewModelContainerKey == "TopNGroupBy").First() as QueryObjectContainerViewModel).IsVisible = false;
                        }
                    }
                }
            }
            else
            {
                // Showing the selectors again leaves the currently set grouping as it is.
                foreach (TopNRejectsViewModel viewModel in ViewModelCollection.ThematicViewModels)
                {
                    if (viewModel.ContainsQueryObjectViewModel(QueryObjectTarget.TopNGroupBy))
                    {
                        GroupByQueryObjectViewModel groupByOvm = viewModel.GetQueryObjectViewModelByKey(QueryObjectTarget.TopNGroupBy, false) as GroupByQueryObjectViewModel;

                        if (viewModel.QueryObjectViewModels.Any(i => i is QueryObjectContainerViewModel && ((QueryObjectContainerViewModel)i).ViewModelContainerKey == "TopNGroupBy"))
                        {
                            (viewModel.QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel && ((QueryObjectContainerViewModel)i).ViewModelContainerKey == "TopNGroupBy").First() as QueryObjectContainerViewModel).IsVisible = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The parameter picks the side: true toggles the left menu, false the right.
        /// </summary>
        private void ToggleMenu(bool leftOrRight)
        {
            if (leftOrRight)
            {
                IsLeftMenuExpanded = !IsLeftMenuExpanded;
            }
            else
            {
                IsRightMenuExpanded = !IsRightMenuExpanded;
            }
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        /// <summary>
        /// Does nothing if the worker is already running. From the constructor the worker is idle,
        /// so the first run always starts.
        /// </summary>
        private void Initialize()
        {
            if (!BgWorker.IsBusy)
            {
                this.BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        private void PlotDynamicReport()
        {
        }

        /// <summary>
        /// Turns a result table into TopNErrorItemViewModels. The grouping comes from the
        /// selection's "TopNGroupBy" container and falls back to ErrorCode when the selection has
        /// none.
        /// </summary>
        private void LoadDynamicReport(DataTable dataTable)
        {
            List<TopNErrorItemViewModel> tmp = new List<TopNErrorItemViewModel>();

            TopNGroupBy gr = TopNGroupBy.ErrorCode;
            if (this.SelectedViewModel.ContainsQueryObjectViewModel(QueryObjectTarget.TopNGroupBy))
            {
                QueryObjectContainerViewModel OvmTopNGroupByContainer = this.SelectedViewModel.QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel && (i as QueryObjectContainerViewModel).ViewModelContainerKey == "TopNGroupBy").First() as QueryObjectContainerViewModel;
                gr = (TopNGroupBy)Enum.Parse(typeof(TopNGroupBy), OvmTopNGroupByContainer.SelectedEnum.EnumName);
            }
            // A null table (a non-DataTable result) throws here. The method runs in the completion
            // handler, so the exception is not turned into a message.
            foreach (DataRow row in dataTable.Rows)
            {
                TopNErrorItem item = new TopNErrorItem();

                // ErrorCode grouping expects columns Cnt, ErrorCode and RejectMessage; any other
                // grouping expects Cnt and Name. DBNull leaves the field at its default, so a row
                // Cnt=12, ErrorCode=305, RejectMessage=NULL gives Cnt 12, ErrorCode 305, default
                // ErrorText and TargetErrorCode true.
                if (gr == TopNGroupBy.ErrorCode)
                {
                    if (row["Cnt"] != DBNull.Value) { item.Cnt = Convert.ToInt32(row["Cnt"]); }
                    if (row["ErrorCode"] != DBNull.Value) { item.ErrorCode = Convert.ToInt32(row["ErrorCode"]); }
                    if (row["RejectMessage"] != DBNull.Value) { item.ErrorText = row["RejectMessage"].ToString(); }
                    item.TargetErrorCode = true;
                }
                else
                {
                    if (row["Cnt"] != DBNull.Value) { item.Cnt = Convert.ToInt32(row["Cnt"]); }
                    if (row["Name"] != DBNull.Value) { item.GroupBy = row["Name"].ToString(); }
                    item.TargetErrorCode = false;
                }

                TopNErrorItemViewModel itemViewModel = new TopNErrorItemViewModel(item);
                // Each item's events reach OnViewModelPropertyChanged, like those of the report
                // view model.
                itemViewModel.PropertyChanged += new PropertyChangedEventHandler(OnViewModelPropertyChanged);
                tmp.Add(itemViewModel);
            }

            // Assigned once after the loop, so bindings see one complete list instead of
            // incremental additions.
            this.TopNItems = tmp;

            PlotDynamicReport();
        }

        /// <summary>
        /// Pushes the selection's already loaded data and a report environment into TopNRejectVM
        /// and rebuilds the report.
        /// </summary>
        private void LoadWebPalReport()
        {
            // ***********************
            // BUILD ENVIRONMENT
            // ***********************
            SortedList<string, string> environment = SelectedViewModel.ReportEnvironment;
            // Logo paths are plain string concatenation with no separator inserted, so
            // ResourcesDirectory must already end with one.
            environment["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            environment["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            environment["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            environment["Classification"] = ConfigurationParameters.Classification;
            environment["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;

            // Data and environment (including the container's zoom) are handed over before
            // UpdateReport is called, so the report is built from both.
            TopNRejectVM.InsertData(SelectedViewModel.GetData(), SelectedViewModel.ResultCount, SelectedViewModel.FilterDocRecords, null);
            TopNRejectVM.SetReportEnviroment(environment, this.ViewModelCollection.ZoomSettings);
            TopNRejectVM.UpdateReport();
        }

        /// <summary>
        /// Both enum types are resolved by assembly-qualified name. If a name does not resolve,
        /// values stays null and the following foreach throws, which aborts the constructor.
        /// </summary>
        private void GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> tmp = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            Array values = null;
            Type triggerEnumType = Type.GetType("Quavoria.UP.Base.Models.TopNRejectsTrigger, Quavoria.UP.Base");

            if (triggerEnumType != null)
            {
                values = Enum.GetValues(triggerEnumType);
            }

            string keyBase = "Enum_TopNRejectsTrigger";
            foreach (object value in values)
            {
                // Resource keys are built as base plus member name, for example
                // "Enum_TopNRejectsTrigger.RejectMessages".
                tmp.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(value.ToString(), "TopNRejectsTrigger", keyBase + "." + value.ToString())));
            }

            EnumValues = tmp;
            // The first enum member becomes the default trigger. First throws if the enum has no
            // members.
            SelectedEnum = EnumValues.First();

            tmp = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            values = null;
            Type labelEnumType = Type.GetType("Quavoria.UP.Base.Models.TopNRejectsLabel, Quavoria.UP.Base");

            if (labelEnumType != null)
            {
                values = Enum.GetValues(labelEnumType);
            }


            // Same key scheme for labels, e.g. "Enum_TopNRejectsLabel." followed by the member
            // name.
            keyBase = "Enum_TopNRejectsLabel";
            foreach (object value in values)
            {
                tmp.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(value.ToString(), "TopNRejectsLabel", keyBase + "." + value.ToString())));
            }

            RejectsLabelEnumValues = tmp;
            // Setting the default label also writes it to SelectedViewModel when one exists. At
            // construction none exists yet, so only the field is set.
            SelectedRejectsLabel = RejectsLabelEnumValues.First();
        }

        /// <summary>
        /// Opens a new tab for a clicked report item. The trigger chooses the tab type, and the
        /// current grouping chooses how the item filters the new query. itemName carries the
        /// visible value and itemId the key.
        /// </summary>
        private void CallRejectMessagesViewModelContainer(TopNRejectViewModel vm, string itemName, string itemId)
        {
            // Without a chosen trigger, drill-down defaults to RejectMessages, which opens a
            // RejectMessages tab.
            string SelectedTrigger = "RejectMessages";
            if (SelectedEnum != null)
            {
                SelectedTrigger = SelectedEnum.EnumName;
            }

            ThematicModelType thematicModelType = ThematicModelType.RejectMessages;

            // Enum.Parse throws if the wrapper's EnumName is not a TopNRejectsTrigger member.
            TopNRejectsTrigger tmpEnum = (TopNRejectsTrigger)Enum.Parse(typeof(TopNRejectsTrigger), SelectedTrigger);
            bool UsedWithTrigger = false;
            // Any trigger other than RejectMessages opens another TopNRejects tab instead, grouped
            // by error code (set below).
            if (tmpEnum != TopNRejectsTrigger.RejectMessages)
            {
                thematicModelType = ThematicModelType.TopNRejects;
                UsedWithTrigger = true;
            }

            List<KeyValueObject> tmp = new List<KeyValueObject>();
            // The new view model is created from the current selection for the same line. The
            // empty list passes no extra key/value settings.
            ThematicViewModel newTVm = this.SelectedViewModel.Create(thematicModelType, tmp, this.SelectedLine, true);

            // The id/name table comes from the same dictionary used at initialization, keyed by
            // line name.
            newTVm.UpdateIdNameTables(this.ConfigurationParameters.IdNameTableCollection[this.SelectedLine.Name]);

            if (this.SelectedViewModel.ContainsQueryObjectViewModel(QueryObjectTarget.TopNGroupBy))
            {
                QueryObjectContainerViewModel OvmTopNGroupByContainer = this.SelectedViewModel.GetQueryObjectViewModelByKey(QueryObjectTarget.TopNGroupBy, false) as QueryObjectContainerViewModel;

                if (UsedWithTrigger)
                {
                    if (newTVm.ContainsQueryObjectViewModel(QueryObjectTarget.TopNGroupBy))
                    {
                        (newTVm.GetQueryObjectViewModelByKey(QueryObjectTarget.TopNGroupBy, false) as QueryObjectContainerViewModel).SetSelectedEnum(TopNGroupBy.ErrorCode.ToString());
                    }
                }

                TopNGroupBy SelectedViewModelGroupBy = (TopNGroupBy)Enum.Parse(typeof(TopNGroupBy), OvmTopNGroupByContainer.SelectedEnum.EnumName);
                // ErrorCode grouping filters a RejectMessages target by the clicked code: the
                // ErrorCode list is cleared, switched to include mode and activated with itemName
                // as its only value. A TopNRejects target gets no extra filter on this path.
                if (SelectedViewModelGroupBy == TopNGroupBy.ErrorCode)
                {
                    if (thematicModelType == ThematicModelType.RejectMessages)
                    {
                        if (newTVm.ContainsQueryObjectViewModel(QueryObjectTarget.ErrorCode))
                        {
                            ValueListQueryObjectViewModel newTVmErrorCodeQvm = newTVm.GetQueryObjectViewModelByKey(QueryObjectTarget.ErrorCode, false) as ValueListQueryObjectViewModel;
                            newTVmErrorCodeQvm.Exclude = false;
                            newTVmErrorCodeQvm.IsActive = true;

                            if (newTVmErrorCodeQvm.ValueList.Count > 0)
                            {
                                newTVmErrorCodeQvm.ValueList.Clear();
                            }

                            newTVmErrorCodeQvm.ValueList.Add(itemName);
                        }
                    }
                }
                else
                {
                    // Unlisted grouping members leave this key empty, and the where condition is
                    // still added with it.
                    string conditionKey = "";

                    switch (SelectedViewModelGroupBy)
                    {
                        case TopNGroupBy.Type:
                            conditionKey = "MainData.Type";
                            break;
                        case TopNGroupBy.BaseType:
                            conditionKey = "MainData.BaseType";
                            break;
                        case TopNGroupBy.TestBench:
                            conditionKey = "MainData.TestBench";
                            break;
                        case TopNGroupBy.Instrument:
                            conditionKey = "ErrorData.FkInstrument";
                            break;
                        case TopNGroupBy.Parameter:
                            conditionKey = "ErrorData.FkParameter";
                            break;
                        case TopNGroupBy.Location:
                            conditionKey = "ErrorData.FkLocation";
                            break;
                        case TopNGroupBy.Mode:
                            conditionKey = "ErrorData.FkMode";
                            break;
                        case TopNGroupBy.Channel:
                            conditionKey = "ErrorData.FkChannel";
                            break;
                        default:
                            break;
                    }

                    // For other groupings the item's id filters the new query, e.g. TestBench
                    // grouping with itemId "7" adds condition ("MainData.TestBench", "7", true).
                    newTVm.ThematicModel.QueryObjectList.AddAdditionalWhereConditions(new AdditionalWhereCondition(conditionKey, itemId, true));
                }
            }



            // If the new query has an active LastN object and a report record's ErrorCode text
            // equals itemId, N takes that record's Count (e.g. itemId "305" with Count 40 gives N
            // = 40) and the object is used as a proxy.
            if (newTVm.ContainsQueryObjectViewModel(QueryObjectTarget.LastNMeasurements))
            {
                TopNQueryObjectViewModel topNOvm = newTVm.GetQueryObjectViewModelByKey(QueryObjectTarget.LastNMeasurements, false) as TopNQueryObjectViewModel;
                if (topNOvm != null)
                {
                    if (topNOvm.IsActive)
                    {
                        if (vm.GetTopNReject().Any(i => i.ErrorCode.ToString() == itemId))
                        {
                            TopNReject_Record topNRecord = vm.GetTopNReject().Where(i => i.ErrorCode.ToString() == itemId).First();
                            topNOvm.N = topNRecord.Count;
                            topNOvm.UseAsProxy = true;
                        }
                    }
                }
            }


            // The new tab uses the same output mode as this one.
            if (IsWebPalReport)
            {
                newTVm.ReturnType = WebApiReturnType.Report;
            }
            else
            {
                newTVm.ReturnType = WebApiReturnType.DataTable;
            }


            // These keys mirror the transfer parameters of this class's constructor.
            // TransferedLoadData and ExternalTrigger are both passed as true.
            SortedList<string, object> prop = new SortedList<string, object>();
            prop["ThematicModelType"] = thematicModelType;
            prop["TransferedThematicViewModel"] = newTVm;
            prop["TransferedLoadData"] = true;
            prop["ExternalTrigger"] = true;

            // The tab is added by whatever delegates are registered under "AddWorkspaceViewModel".
            // This method does not wait for or inspect their outcome.
            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", prop);
        }

        /// <summary>
        /// Same hand-off as the filtered drill-down, but always to a RejectMessages tab and without
        /// any item filter or LastN adjustment.
        /// </summary>
        private void CallRejectMessagesViewModelContainer2()
        {
            ThematicModelType thematicModelType = ThematicModelType.RejectMessages;
            List<KeyValueObject> tmp = new List<KeyValueObject>();
            ThematicViewModel newTVm = this.SelectedViewModel.Create(thematicModelType, tmp, this.SelectedLine, true);

            newTVm.UpdateIdNameTables(this.ConfigurationParameters.IdNameTableCollection[this.SelectedLine.Name]);

            if (IsWebPalReport)
            {
                newTVm.ReturnType = WebApiReturnType.Report;
            }
            else
            {
                newTVm.ReturnType = WebApiReturnType.DataTable;
            }

            SortedList<string, object> prop = new SortedList<string, object>();
            prop["ThematicModelType"] = thematicModelType;
            prop["TransferedThematicViewModel"] = newTVm;
            prop["TransferedLoadData"] = true;
            prop["ExternalTrigger"] = true;

            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", prop);
        }

        /// <summary>
        /// Runs on the worker thread through LoadFromDatabaseBGW, which blocks on .Result. Only the
        /// connection string of the model's target database is filled, built from the line and the
        /// workspace SQL host.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            CmdDelReturn conDelReturn = new CmdDelReturn();

            // ReturnType is rewritten on every run, so switching IsWebPalReport between runs takes
            // effect on the next load. Report mode asks for a DataSet, otherwise a DataTable.
            if (IsWebPalReport)
            {
                // TO WebPal 
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
                conDelReturn = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Binary, typeof(System.Data.DataSet), true);
            }
            else
            {
                // TO DataTable
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;
                conDelReturn = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Binary, typeof(System.Data.DataTable), true);
            }

            return conDelReturn;
        }

        /// <summary>
        /// Validates the selection, then either opens it in a new tab or starts a LoadData run.
        /// Without a selection, or while the worker is busy, the call does nothing.
        /// </summary>
        public void ExecuteAction()
        {

            if (SelectedViewModel != null && !BgWorker.IsBusy)
            {
                // CheckSelection reports a problem by putting a UiMessage.eType in ObjectValue and
                // the text in Key. Any other ObjectValue lets execution continue without a dialog.
                KeyValueObject kvb = SelectedViewModel.CheckSelection();

                UiMessage.eType msgType;
                if (kvb.ObjectValue is UiMessage.eType)
                {
                    msgType = (UiMessage.eType)kvb.ObjectValue;

                    MessageBoxType msgBoxType = MessageBoxType.Ok;
                    // A warning-type check result lets the user continue with Ok or stop with
                    // Cancel.
                    if (msgType == UiMessage.eType.Warning)
                    {
                        // WARNUNG MESSAGE
                        msgBoxType = MessageBoxType.OkCancel;
                    }

                    // PARAMS
                    SortedList<string, object> props = new SortedList<string, object>();
                    props["Msg"] = kvb.Key;
                    props["MsgType"] = msgType;
                    props["MsgBoxType"] = msgBoxType;

                    this.messageWindowFactory.CreateNewWindow(props);

                    // Error or plain information messages always abort the run after being
                    // shown; only the confirmed warning path continues.
                    if (this.messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok) { return; }
                }

                // In new-tab mode the collection is serialized first so the new tab sees current
                // selections. No query runs in this tab.
                if (IsOpenInNewTab)
                {
                    this.ViewModelCollection.Serialize(ThematicModelSerialization.None);
                    Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.TopNRejects);
                    return;
                }

                // BACKGROUND WORK
                this.BgwOperation = BackgoundWorkerOperation.LoadData;
                // BgwOperation was set just before, because DoWork and the completion handler both
                // branch on it.
                BgWorker.RunWorkerAsync();
            }
        }

        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();
            UpdateEnumValues();

            string displayName = LangResources.LangResources.Tab_TopNRejectsContainer;

            // PRESERVE NAME EXTRA
            if (DisplayName.Contains('('))
            {
                displayName += " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
            }

            DisplayName = displayName;

            this.OnPropertyChanged("NewSelectionName");

            // The report is rebuilt whenever the selection is valid for WebPal, without checking
            // IsWebPalReport.
            if (SelectedViewModel != null)
            {
                if (SelectedViewModel.IsValid4WebPal())
                {
                    LoadWebPalReport();
                }
            }
        }

        public override void OnClosing()
        {
            // A running web request is cancelled before closing, and selections become their
            // backup only when automatic persistence is on.
            if (CancelEnabled) { Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal); }
            if (ViewModelCollection != null)
            {
                // With automatic persistence off, the selections are serialized with None instead
                // of SetBackup.
                ViewModelCollection.Serialize((!ConfigurationParameters.AutomaticChangePersistence) ? ThematicModelSerialization.None : ThematicModelSerialization.SetBackup);
            }
            // Handlers are detached last, so a worker completion arriving after the close no
            // longer reaches this view model.
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }
        #endregion

        #region Props
        /// <summary>
        /// Shared between UI-thread code and the worker. It must not change while a job runs, which
        /// the IsBusy checks before every start ensure.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        #endregion // Props

        #region PropertyChanged Event Handler
        // --------------------------------------------------
        // ViewModel
        // TriggeredViewCommand
        // --------------------------------------------------
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Single sink for child events, dispatched by property name: drill-down and zoom from
            // TopNRejectViewModel, Update from TopNRejectsViewModel, IsFavourite from any sender.
            if (e.PropertyName == "TriggeredViewCommand")
            {
                TopNRejectViewModel topNRejectVM = sender as TopNRejectViewModel;
                if (topNRejectVM != null)
                {
                    // Reject drill-down opens a filtered tab for the clicked item. The second
                    // variant opens an unfiltered RejectMessages tab.
                    if (topNRejectVM.TriggeredViewCommand.Command == "RejectDrillDown")
                    {
                        string itemName;
                        // A missing parameter leaves the value null, and it is passed on as null.
                        topNRejectVM.TriggeredViewCommand.Parameters.TryGetValue("ItemName", out itemName);

                        string itemId;
                        topNRejectVM.TriggeredViewCommand.Parameters.TryGetValue("ItemId", out itemId);
                        CallRejectMessagesViewModelContainer(topNRejectVM, itemName, itemId);
                    }
                    else if (topNRejectVM.TriggeredViewCommand.Command == "RejectDrillDown2")
                    {
                        CallRejectMessagesViewModelContainer2();
                    }

                    // Any TriggeredViewCommand from the report is consumed here, including unknown
                    // commands.
                    return;
                }
            }
            else if (e.PropertyName == "ZoomSettings")
            {
                TopNRejectViewModel topNRejectVM = sender as TopNRejectViewModel;

                if (topNRejectVM != null)
                {
                    // Zoom is stored on the container so the next LoadWebPalReport passes it back
                    // into the report environment.
                    this.ViewModelCollection.SetZoomSettings(topNRejectVM.ZoomSettings);
                    return;
                }
            }
            else if (e.PropertyName == "Update")
            {
                TopNRejectsViewModel topNRejectVM = sender as TopNRejectsViewModel;

                if (topNRejectVM != null)
                {
                    // Update requests only rebuild the report in report mode. In list mode they
                    // are ignored.
                    if (topNRejectVM.Update && IsWebPalReport)
                    {
                        LoadWebPalReport();
                        return;
                    }
                }
            }
            else if (e.PropertyName == "IsFavourite")
            {
                // Re-raising SelectedViewModel makes bindings on it re-evaluate after a favourite
                // change.
                this.OnPropertyChanged("SelectedViewModel");
            }
        }
        #endregion

        #region Worker Threads
        /// <summary>
        /// Runs on a pool thread, so the two flag changes raise their notifications off the UI
        /// thread. IsBusy is true here, which disables Start and enables Cancel.
        /// </summary>
        void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (this.BgwOperation == BackgoundWorkerOperation.Initialize)
            {
                // The Initialize result travels in e.Result. LoadData sets e.Result only in
                // DataTable mode.
                InitializeThematicViewModelBGW(e);
            }

            if (this.BgwOperation == BackgoundWorkerOperation.LoadData)
            {
                LoadFromDatabaseBGW(e);
            }
        }

        /// <summary>
        /// IsBusy is already false here, so Start is re-enabled, Cancel disabled, and a new job can
        /// be chained from inside this handler.
        /// </summary>
        void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (e.Error != null)
            {
                UiMessage.eType msgType;
                string msg;

                // The operation name is passed along so the message can say which job failed.
                // After an error nothing else runs, so no view model is selected or loaded.
                msg = Utility.CheckErrorMessage(this.BgwOperation.ToString(), e.Error.Message, out msgType);

                // PARAMS
                SortedList<string, object> props = new SortedList<string, object>();
                props["Msg"] = msg;
                props["MsgType"] = msgType;
                props["MsgBoxType"] = MessageBoxType.Ok;

                this.messageWindowFactory.CreateNewWindow(props);

                return;
            }
            if (!e.Cancelled)
            {
                if (this.BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    // A fresh report view model per initialization, with its events routed to the
                    // shared handler.
                    TopNRejectVM = new TopNRejectViewModel();
                    TopNRejectVM.PropertyChanged += new PropertyChangedEventHandler(OnViewModelPropertyChanged);

                    // VIEWMODELS
                    if (e.Result is ContainerViewModel)
                    {
                        ViewModelCollection = e.Result as ContainerViewModel;

                        // Utility decides which view model to select, using the transferred one
                        // when present. A null result ends initialization with no selection.
                        TopNRejectsViewModel initializedViewModel = Utility.PostInitializeThematicViewModel(ViewModelCollection, this.TransferedViewModel, this.ExternalTrigger, OnViewModelPropertyChanged) as TopNRejectsViewModel;
                        if (initializedViewModel != null)
                        {
                            SelectedViewModel = initializedViewModel;
                        }
                        else
                        {
                            return;
                        }

                        // A tab opened with TransferedLoadData loads at once, skipping the
                        // validation and dialogs of ExecuteAction.
                        if (TransferedViewModel != null & TransferedLoadData == true)
                        {
                            BgwOperation = BackgoundWorkerOperation.LoadData;
                            BgWorker.RunWorkerAsync();
                            return;
                        }


                        // Non-short-circuit & and | evaluate every operand. Auto-run happens only
                        // for a tab that was not transferred, with LoadLastQuery on, and a
                        // selection that is stored last or marked ToBeTriggered.
                        if (TransferedViewModel == null & ConfigurationParameters.LoadLastQuery & (this.SelectedViewModel.IsStoredLast | this.SelectedViewModel.ToBeTriggered))
                        {
                            this.ExecuteAction();
                        }
                    }
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // The callback flag is cleared once data for the selection has arrived.
                    if (SelectedViewModel != null && SelectedViewModel.ThematicModel != null && SelectedViewModel.ThematicModel.IsCallback)
                    {
                        SelectedViewModel.ThematicModel.IsCallback = false;
                    }

                    // In report mode the worker has already written Data and ResultCount into the
                    // selection, so only validity is checked. An invalid selection shows the
                    // General_NoData info message. List mode builds the item list from the
                    // returned table.
                    if (IsWebPalReport)
                    {
                        if (SelectedViewModel.IsValid4WebPal())
                        {
                            // Load DataSet
                            LoadWebPalReport();
                        }
                        else
                        {

                            // PARAMS
                            SortedList<string, object> props = new SortedList<string, object>();
                            props["Msg"] = LangResources.LangResources.General_NoData;
                            props["MsgType"] = UiMessage.eType.Info;
                            props["MsgBoxType"] = MessageBoxType.Ok;

                            this.messageWindowFactory.CreateNewWindow(props);

                        }
                    }
                    else
                    {

                        // Load DataTable
                        LoadDynamicReport(e.Result as DataTable);
                    }
                }
            }
        }

        /// <summary>
        /// The selection is captured first so results go to the view model that was queried.
        /// Blocking on .Result keeps the worker busy until the web call finishes.
        /// </summary>
        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            var targetViewModel = SelectedViewModel;
            object result = LoadData().Result.GetValue(false);

            if (IsWebPalReport == true)
            {
                // A result that is not a DataSet makes this null. The following access throws, and
                // BackgroundWorker reports that as e.Error in the completion handler.
                DataSet tmpDataSet = result as DataSet;

                // Tables are looked up by name. A missing table leaves the previous Data or
                // ResultCount of the view model unchanged.
                if (tmpDataSet.Tables.Contains("TopNRejects"))
                {
                    // Records are converted with the view model's current RejectsLabel, so
                    // changing the label later does not convert already loaded data.
                    targetViewModel.Data = WebPalFunctions.GetTopNRejects(tmpDataSet.Tables["TopNRejects"], targetViewModel.RejectsLabel);
                }

                if (tmpDataSet.Tables.Contains("TestCountOverview"))
                {
                    targetViewModel.ResultCount = WebPalFunctions.GetTestCountOverview(tmpDataSet.Tables["TestCountOverview"]);
                }
            }
            else
            {
                e.Result = result as DataTable;
            }
        }

        /// <summary>
        /// Runs on the worker thread. It loads the stored container model for the line, wraps it,
        /// adds a "Default" TopNRejects selection, and initializes every view model with the line's
        /// id/name table and the shared handler before returning the container in e.Result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            ContainerModel fcm = ContainerModel.Create("TopNRejectsContainerViewModel", AppWorkspace.ObjectSerializerContext);
            fcm.Initialize(SelectedLine.Name);

            ContainerViewModel tmp = new ContainerViewModel(fcm, SelectedLine.Name);
            // CREATE DEFAULT
            Utility.CreateDefaultModel(tmp, "Default", ThematicModelType.TopNRejects, this.SelectedLine, this.DbConnectionString);

            foreach (ThematicViewModel viewModel in tmp.ThematicViewModels)
            {
                viewModel.Line = SelectedLine;
                viewModel.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                viewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            e.Result = tmp;
        }
        #endregion // Worker Threads
    }
}
