/*
 * Drives a tab that shows current reject figures per line in a grid and lets the user jump from a
 * grid cell to a test-result-count tab. The constructor wires one BackgroundWorker and runs it
 * first to build the container of saved selections, and its completion picks the selected view
 * model and may start a query at once. ExecuteAction checks the selection and runs the same worker
 * again to load a DataSet through CommandDelegation, which LoadDynamicReport turns into Table,
 * transposed if asked. BgwOperation tells DoWork and RunWorkerCompleted which of the two jobs is
 * running, and property-changed events keep the check boxes in Lines in step with the selected
 * view model's Lines list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.Project.Json;
using Quavoria.UP.Client.WebApi;
using static Quavoria.UP.Base.Utility.WebPalFunctions;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class CurrentRejectsContainerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Shows the message boxes built in ExecuteAction, Bgw_RunWorkerCompleted and OnClosing;
        /// the boxes take their text, type and buttons from a SortedList of arguments.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;
        readonly string DbConnectionString;
        readonly bool IsLocal;
        readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// The view model and flag passed in by the opener of this tab. Bgw_RunWorkerCompleted
        /// reads them once, after initialization, to pick the selected view model and to decide
        /// whether to run the query straight away.
        /// </summary>
        readonly ThematicViewModel TransferedViewModel;
        readonly bool TransferedLoadData;
        readonly bool ExternalTrigger;
        readonly ConfigurationParameterModel ConfigurationParameters;

        #region Properties + Variables
        #region Variables Commands
        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _saveSelectionCommand;
        private RelayCommand _createSelectionCommand;
        private RelayCommand _removeSelectionCommand;
        private RelayCommand _resetSelectionCommand;
        private RelayCommand _toggleLeftMenuCommand;
        private RelayCommand _toggleRightMenuCommand;
        private RelayCommand _collapseSelectionsCommand;
        private RelayCommand _expandSelectionsCommand;
        private RelayCommand _toggleMenuCommand;
        #endregion


        /// <summary>
        /// Tells the shared worker which job it runs. ExecuteAction and Initialize set it just
        /// before RunWorkerAsync, and Bgw_RunWorkerCompleted reads it again, so it must not change
        /// while the worker is busy.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;

        #region Fields
        private ContainerViewModel viewModelCollection;
        /// <summary>
        /// Holds the saved selections built by InitializeThematicViewModelBGW. Null is ignored, so
        /// once set it can only be replaced, never cleared.
        /// </summary>
        public ContainerViewModel ViewModelCollection
        {
            get
            {
                return viewModelCollection;
            }
            set
            {
                if (value == viewModelCollection) { return; }
                if (value == null) { return; }

                viewModelCollection = value;
                OnPropertyChanged("ViewModelCollection");
            }
        }
        private CurrentRejectsViewModel selectedViewModel;
        /// <summary>
        /// Switching selections hands the "stored last" mark from the old view model to the new
        /// one, except to one named "Default". The old one is set to ignore property changes and
        /// the new one re-sends its notifications. This swap only happens when there was a previous
        /// selection, so the very first assignment skips it. SetSelectedLines then ticks the line
        /// check boxes that match the new selection.
        /// </summary>
        public CurrentRejectsViewModel SelectedViewModel
        {
            get
            {
                return selectedViewModel;
            }
            set
            {
                if (value == selectedViewModel) { return; }
                if (value == null) { return; }

                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;

                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }

                selectedViewModel = value;
                if (selectedViewModel.DisplayName!="Default")
                    selectedViewModel.IsStoredLast = true;
                SetSelectedLines();


                OnPropertyChanged("SelectedViewModel");
            }
        }
        public override string DisplayName
        {
            get { return base.DisplayName; }
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }
        #endregion

        #region CollectionProperties
        /// <summary>
        /// One entry per factory line, filled once in Initialize. Each entry's IsSelected changes
        /// are routed through OnViewModelPropertyChanged into the selected view model's Lines.
        /// </summary>
        public ObservableCollection<FMLineViewModel> Lines { get; } = new ObservableCollection<FMLineViewModel>();
        #endregion

        /// <summary>
        /// The last DataSet loaded by a query. It is kept so LoadDynamicReport can rebuild Table
        /// when a view model raises "Update", without sending a new query.
        /// </summary>
        DataSet Data { get; set; }
        DataTable table;
        public DataTable Table
        {
            get { return table; }
            set
            {
                table = value;
                OnPropertyChanged("Table");
            }
        }
        DataGridCellInfo selectedCell;
        /// <summary>
        /// Clicking a cell reads the row value one column past the clicked column's display index,
        /// so a click on display index 2 reads Row[3]. That value is parsed as JSON into
        /// RejectStatsByBench. If its Line is a key of IdNameTableCollection, a test-result-count
        /// tab is opened at once. Otherwise "TriggerSelectedLineChanged" is raised with the line
        /// name. Empty values skip parsing, and parse or open failures are swallowed, so the setter
        /// still raises SelectedCell.
        /// </summary>
        public DataGridCellInfo SelectedCell
        {
            get
            {
                return selectedCell;
            }
            set
            {
                selectedCell = value;
                if (selectedCell != null)
                {
                    DataRowView dataRowView = selectedCell.Item as DataRowView;
                    if (dataRowView != null)
                    {
                        string cellValue = dataRowView.Row[selectedCell.Column.DisplayIndex + 1].ToString();
                        if (!string.IsNullOrEmpty(cellValue))
                        {
                            try
                            {
                                RejectStatsByBench RejectStatsByBench = JsonObjectSerializer.DeSerialize<RejectStatsByBench>(cellValue);
                                if (RejectStatsByBench != null)
                                {
                                    if (ConfigurationParameters.IdNameTableCollection.ContainsKey(RejectStatsByBench.Line))
                                    {
                                        CallTestResultCountViewModelContainer(RejectStatsByBench);
                                    }
                                    else
                                    {
                                        ApplicationCallback.CallDelegates("TriggerSelectedLineChanged", RejectStatsByBench.Line);
                                    }
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
                OnPropertyChanged("SelectedCell");
            }
        }

        #region Background Worker
        /// <summary>
        /// One worker serves both jobs, initialization and data loading. Its handlers are attached
        /// in the constructor and detached in OnClosing.
        /// </summary>
        readonly BackgroundWorker BgWorker = new BackgroundWorker();
        #endregion

        #region Properties
        bool startEnabled = true;
        /// <summary>
        /// Cleared while the worker runs and set again when it finishes. CanExecute also reads it.
        /// </summary>
        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled) { return; }

                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        bool cancelEnabled = false;
        /// <summary>
        /// True only while the worker runs. OnClosing reads it to cancel a pending web API command.
        /// </summary>
        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled) { return; }

                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        bool isHeaderExpanded = false;
        public bool IsHeaderExpanded
        {
            get { return isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded) { return; }

                isHeaderExpanded = value;
                OnPropertyChanged("IsHeaderExpanded");
            }
        }

        bool isMenuExpanded = true;
        public bool IsMenuExpanded
        {
            get { return isMenuExpanded; }
            set
            {
                if (value == isMenuExpanded) { return; }

                isMenuExpanded = value;
                OnPropertyChanged("IsMenuExpanded");
            }
        }

        bool isLeftMenuExpanded = true;
        public bool IsLeftMenuExpanded
        {
            get { return isLeftMenuExpanded; }
            set
            {
                if (value == isLeftMenuExpanded) { return; }

                isLeftMenuExpanded = value;
                OnPropertyChanged("IsLeftMenuExpanded");
            }
        }
        bool isRightMenuExpanded = true;
        public bool IsRightMenuExpanded
        {
            get { return isRightMenuExpanded; }
            set
            {
                if (value == isRightMenuExpanded) { return; }

                isRightMenuExpanded = value;
                OnPropertyChanged("IsRightMenuExpanded");
            }
        }
        bool isOpenInNewTab = false;
        public bool IsOpenInNewTab
        {
            get { return isOpenInNewTab; }
            set
            {
                if (value == isOpenInNewTab) { return; }

                isOpenInNewTab = value;
                OnPropertyChanged("IsOpenInNewTab");
            }
        }
        /// <summary>
        /// True once initialization has produced a selected view model. The save, remove and reset
        /// commands use it as their can-execute check.
        /// </summary>
        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Needs both a selected view model and an idle worker.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (SelectedViewModel != null & StartEnabled)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// CreateSelectionCommand allows a new selection only when a non-blank name has been typed
        /// and a view model is selected.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(NewSelectionName) & SelectedViewModel != null)
                    return true;
                else
                    return false;
            }
        }

        string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        public string NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName) { return; }

                newSelectionName = value;
                OnPropertyChanged("NewSelectionName");
            }
        }
        /// <summary>
        /// Only read by LoadDynamicReport, so changing it alters the grid on the next load or
        /// "Update", not at once.
        /// </summary>
        bool isTransposeLines = false;
        public bool IsTransposeLines
        {
            get { return isTransposeLines; }
            set
            {
                if (value == isTransposeLines) { return; }

                isTransposeLines = value;
                OnPropertyChanged("IsTransposeLines");
            }
        }

        #endregion

        #endregion

        #region CTor
        /// <summary>
        /// The setup order matters. Fields are stored first, then the worker handlers are attached,
        /// and only then does Initialize start the worker, which needs AppWorkspace and the
        /// handlers in place.
        /// </summary>
        public CurrentRejectsContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters, string tabDisplayName,
                                                string dbConnectionString, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
        {
            TransferedViewModel = transferedViewModel;
            DbConnectionString = dbConnectionString;
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            ConfigurationParameters = configurationParameters;
            DisplayName = tabDisplayName;
            TransferedLoadData = transferedLoadData;
            ExternalTrigger = externalTrigger;

            messageWindowFactory = new MessageWindowFactory();

            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // Registers with the app-wide callback list; ClearCallbacks, called from OnClosing,
            // removes the entry again.
            RegisterCallbacks();
            Initialize();
        }
        #endregion CTor

        private void RegisterCallbacks()
        {
            ApplicationCallback.AddToCb("SelectedLineChanged", OnSelectedLineChanged);
        }

        /// <summary>
        /// Runs when the line-changed callback carries an FMLine. It re-reads the cell that is
        /// still selected, in the same way as the SelectedCell setter, and opens the
        /// test-result-count tab for it without the IdNameTableCollection check. Other tag types
        /// are ignored.
        /// </summary>
        protected void OnSelectedLineChanged(object tag)
        {
            // User selected a line.
            if (tag is FMLine)
            {
                if (SelectedCell != null)
                {
                    DataRowView dataRowView = SelectedCell.Item as DataRowView;
                    if (dataRowView != null)
                    {
                        string cellValue = dataRowView.Row[SelectedCell.Column.DisplayIndex + 1].ToString();
                        if (!string.IsNullOrEmpty(cellValue))
                        {
                            try
                            {
                                RejectStatsByBench RejectStatsByBench = JsonObjectSerializer.DeSerialize<RejectStatsByBench>(cellValue);
                                if (RejectStatsByBench != null)
                                {
                                    CallTestResultCountViewModelContainer(RejectStatsByBench);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
        }

        public void ClearCallbacks()
        {
            ApplicationCallback.RemoveFromCbList("SelectedLineChanged", OnSelectedLineChanged);
        }
        #region UI Logic
        /// <summary>
        /// Removes only the first entry with a matching key, and does nothing when the key is
        /// absent. This lets SetSelectedLines clear check boxes of lines the selection never held.
        /// </summary>
        private void RemoveFromLines(string line)
        {
            if (!(SelectedViewModel.Lines.Any(i => i.Key == line)))
                return;

            SelectedViewModel.Lines.Remove(SelectedViewModel.Lines.Where(i => i.Key == line).First());

        }

        /// <summary>
        /// Duplicate names are refused, so the selection holds each line key at most once. The
        /// value starts empty and is filled with a connection string in Load.
        /// </summary>
        private void AddToLines(string lineName)
        {
            if (SelectedViewModel.Lines.Any(i => i.Key == lineName))
                return;

            SelectedViewModel.Lines.Add(new KeyValueObject(lineName, ""));
        }

        /// <summary>
        /// Ticks each line that the selected view model lists and clears the rest. The
        /// `!line.IsSelected` guard avoids setting a value that is already true. If nothing ends up
        /// ticked but lines exist, the first line is ticked. Through OnViewModelPropertyChanged
        /// this also adds that line to the selection, so a selection is never left with no line
        /// when lines exist.
        /// </summary>
        private void SetSelectedLines()
        {
            foreach (FMLineViewModel line in Lines)
            {
                if (SelectedViewModel.Lines.Any(i => i.Key == line.Name))
                {
                    if (!line.IsSelected)
                        line.IsSelected = true;
                }
                else
                {
                    line.IsSelected = false;
                }
            }

            if (Lines.Count > 0)
            {
                if (!Lines.Any(i => i.IsSelected))
                    Lines.First().IsSelected = true;
            }
        }

        private void ToggleLinesMenu()
        {
            IsMenuExpanded = !IsMenuExpanded;
        }

        /// <summary>
        /// Replaces the selected view model with a default one built on an empty DataSet, then
        /// saves every selection in the collection.
        /// </summary>
        private void ResetSelection2Default()
        {
            SelectedViewModel = (CurrentRejectsViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.CurrentRejects, null, DbConnectionString, new DataSet(), OnViewModelPropertyChanged);
            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        private void ToggleMenu(bool leftOrRight)
        {
            if (leftOrRight)
                IsLeftMenuExpanded = !IsLeftMenuExpanded;
            else
                IsRightMenuExpanded = !IsRightMenuExpanded;
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }
        #endregion UI Logic

        #region Main Logic

        /// <summary>
        /// The line check boxes are built here, on the calling thread, before the worker starts.
        /// The null checks leave Lines empty when there is no workspace or factory model. The
        /// worker is only started when idle; in the constructor it always is.
        /// </summary>
        private void Initialize()
        {
            if (AppWorkspace != null && AppWorkspace.FactoryModel != null && AppWorkspace.FactoryModel.Lines != null)
            {
                foreach (FMLine item in AppWorkspace.FactoryModel.Lines)
                {
                    FMLineViewModel flvm = new FMLineViewModel(item, null);
                    flvm.PropertyChanged += OnViewModelPropertyChanged;
                    Lines.Add(flvm);
                }
            }

            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds the grid table from the first result through GetCurrentRejects, using the
        /// selected view model's colour thresholds. A null DataSet or one with no tables leaves
        /// Table unchanged.
        /// </summary>
        private void LoadDynamicReport(DataSet dataSet)
        {
            if (dataSet != null)
            {
                if (dataSet.Tables.Count > 0)
                {
                    DataTable tableNew = WebPalFunctions.GetCurrentRejects(dataSet, SelectedViewModel.GetColorThresholds());
                    if (IsTransposeLines)
                    {
                        Table = GenerateTransposedTable(tableNew);
                    }
                    else
                    {
                        Table = tableNew;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps rows and columns. Input rows become output columns named by their first cell, and
        /// input columns from the second one on become output rows named by their header. Example:
        /// columns Name, A, B with rows r1 and r2 give columns Name, r1, r2 with rows A and B.
        /// DataTable refuses duplicate column names, so two rows with the same first value make
        /// Columns.Add throw.
        /// </summary>
        DataTable GenerateTransposedTable(DataTable inputTable)
        {
            DataTable outputTable = new DataTable();

            // Add columns by looping rows

            // Header row's first column is same as in inputTable
            outputTable.Columns.Add(inputTable.Columns[0].ColumnName.ToString());

            // Header row's second column onwards, 'inputTable's first column taken
            foreach (DataRow inRow in inputTable.Rows)
            {
                string newColName = inRow[0].ToString();
                outputTable.Columns.Add(newColName);
            }

            // Add rows by looping columns        
            for (int rCount = 1; rCount <= inputTable.Columns.Count - 1; rCount++)
            {
                DataRow newRow = outputTable.NewRow();

                // First column is inputTable's Header row's second column
                newRow[0] = inputTable.Columns[rCount].ColumnName.ToString();
                for (int cCount = 0; cCount <= inputTable.Rows.Count - 1; cCount++)
                {
                    string colValue = inputTable.Rows[cCount][rCount].ToString();
                    newRow[cCount + 1] = colValue;
                }
                outputTable.Rows.Add(newRow);
            }
            return outputTable;
        }

        /// <summary>
        /// Opens a test-result-count tab for the line and bench of the clicked cell. The line must
        /// be one of Lines, or nothing happens. The current view model's model line is also set to
        /// that line. The new view model gets the line's id-name tables, so the line must be a key
        /// of IdNameTableCollection, which the SelectedCell setter checks first.
        /// </summary>
        private void CallTestResultCountViewModelContainer(RejectStatsByBench rejectStatsByBench)
        {
            if (!(Lines.Any(i => i.Name == rejectStatsByBench.Line)))
                return;

            SelectedViewModel.ThematicModel.Line = Lines.Where(i => i.Name == rejectStatsByBench.Line).First().Line;

            ThematicViewModel selectedViewModel = SelectedViewModel.Create(ThematicModelType.TestResultCount,
                                                                           new List<KeyValueObject>(),
                                                                           Lines.Where(i => i.Name == rejectStatsByBench.Line).First().Line,
                                                                           true);

            selectedViewModel.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[rejectStatsByBench.Line]);

            if (selectedViewModel.ContainsQueryObjectViewModel(QueryObjectTarget.TestBench))
            {
                IdNameTableQueryObjectViewModel vmQueryObject = selectedViewModel.GetQueryObjectViewModelByKey(QueryObjectTarget.TestBench, false) as IdNameTableQueryObjectViewModel;

                // "*" keeps the bench filter in its default active state; any other bench turns
                // the filter on before the bench is selected.
                if (rejectStatsByBench.TestBench != "*")
                    vmQueryObject.IsActive = true;

                vmQueryObject.SetSelectedItem4Callback(rejectStatsByBench.TestBench);
            }

            // These arguments let the receiver of "AddWorkspaceViewModel" open a tab that loads
            // data at once and treats the call as an external trigger.
            SortedList<string, object> Args = new SortedList<string, object>
            {
                { "ThematicModelType", ThematicModelType.TestResultCount},
                { "TransferedThematicViewModel", selectedViewModel },
                { "TransferedLoadData",  true},
                { "ExternalTrigger",  true}
            };
            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", Args);
        }

        /// <summary>
        /// Runs on the worker thread. It fills each selected line's value with the connection
        /// string of that line's result database on the workspace's SQL host. Selected lines not
        /// found in Lines are dropped. When the command is not SelectData, the empty CmdDelReturn
        /// built at the start is returned.
        /// </summary>
        private async Task<CmdDelReturn> Load(string lineName = "")
        {
            CmdDelReturn pmCommandDelegation = new CmdDelReturn();

            for (int index = 0; index < SelectedViewModel.Lines.Count; index++)
            {
                KeyValueObject line = SelectedViewModel.Lines[index];

                if (Lines.Any(i => i.Name == line.Key))
                {
                    FMLineViewModel LineViewModel = Lines.Where(i => i.Name == line.Key).First();
                    line.ObjectValue = LineViewModel.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
                }
                else
                {
                    RemoveFromLines(line.Key);
                    // RemoveFromLines shifts later items down by one, so the index is stepped back
                    // to visit the item now at the same position.
                    index--;
                }
            }

            if (SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
            {
                // The result is requested as plain data, not a report, and deserialized as a
                // DataSet, which is the form LoadDynamicReport expects.
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;
                pmCommandDelegation = await CommandDelegation.Delegate(IsLocal,
                                                                       SelectedViewModel.ThematicModel,
                                                                       AppWorkspace,
                                                                       SerializationType.Custom,
                                                                       typeof(DataSet),
                                                                       true);
            }

            return pmCommandDelegation;
        }
        #endregion Main Logic

        #region OnClosing LifeCycle Management
        /// <summary>
        /// Callbacks are cleared first so the app-wide list stops calling this closing tab. A
        /// running query is cancelled, selections are written, and the worker handlers are
        /// detached.
        /// </summary>
        public override void OnClosing()
        {
            ClearCallbacks();
            if (CancelEnabled)
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);

            if (ViewModelCollection != null)
            {
                // With AutomaticChangePersistence on, the written selections also become their
                // backup. Otherwise they are only written.
                ViewModelCollection.Serialize(ConfigurationParameters.AutomaticChangePersistence ?
                                              ThematicModelSerialization.SetBackup :
                                              ThematicModelSerialization.None);
            }

            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }
        #endregion OnClosing LifeCycle Management

        #region WebApi

        #region CurrentRejects
        /// <summary>
        /// Starts a query for the selected view model. Nothing happens with no selection or a busy
        /// worker. The command is set to SelectData first, which Load, LoadFromDatabaseBGW and
        /// Bgw_RunWorkerCompleted all test.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel != null)
            {
                if(!BgWorker.IsBusy)
                {
                    SelectedViewModel.SelectedCommand = WebApiCommand.SelectData;

                    KeyValueObject check = SelectedViewModel.CheckSelection();
                    Project.UiMessage.eType msgType;
                    // CheckSelection reports a problem by putting a message type in ObjectValue.
                    // Errors get an OK box, and anything else gets a OK/Cancel box.
                    if (check.ObjectValue is Project.UiMessage.eType)
                    {
                        msgType = (Project.UiMessage.eType)check.ObjectValue;

                        MessageBoxType msgBoxType = MessageBoxType.OkCancel;

                        if (msgType == Project.UiMessage.eType.Error)
                            msgBoxType = MessageBoxType.Ok;

                        SortedList<string, object> args = new SortedList<string, object>
                        {
                            { "Msg", check.Key },
                            { "MsgType", msgType},
                            { "MsgBoxType", msgBoxType}
                        };

                        messageWindowFactory.CreateNewWindow(args);
                        // An error box always stops the run. A OK/Cancel box stops it only when
                        // the window reports cancel.
                        if (messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok)
                            return;
                    }


                    // Checked after CheckSelection, so a selection that passed the OK/Cancel box
                    // can still be stopped here when it has no lines.
                    if (SelectedViewModel.Lines.Count == 0)
                    {
                        SortedList<string, object> args = new SortedList<string, object>
                        {
                            { "Msg", "Please select at least 1 line." },
                            { "MsgType", Project.UiMessage.eType.Error},
                            { "MsgBoxType", MessageBoxType.Ok}
                        };

                        messageWindowFactory.CreateNewWindow(args);
                        return;
                    }

                    // With this option the selection goes to a new tab and this tab's worker is
                    // not started.
                    if (IsOpenInNewTab)
                    {
                        Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.CurrentRejects);
                        return;
                    }

                    BgwOperation = BackgoundWorkerOperation.LoadData;
                    BgWorker.RunWorkerAsync();
                }
            }
        }
        #endregion CurrentRejects

        #region Backgorund Worker
        /// <summary>
        /// Runs on the worker thread. IsBusy is already true here, so Start is disabled and Cancel
        /// enabled while the job runs.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.Initialize)
            {
                InitializeThematicViewModelBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.LoadData)
            {
                LoadFromDatabaseBGW(e);
            }
        }

        /// <summary>
        /// IsBusy is false again here, so Start comes back and Cancel goes away. On error, only a
        /// message is shown and Table and the selection are left alone. A cancelled run changes
        /// nothing.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (e.Error != null)
            {
                // The message box type is OK/Cancel here, but no answer is acted on.
                string msg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out Project.UiMessage.eType msgtype);
                SortedList<string, object> args = new SortedList<string, object>
                {
                    { "Msg", msg},
                    { "MsgType", msgtype},
                    { "MsgBoxType", MessageBoxType.OkCancel}
                };
                messageWindowFactory.CreateNewWindow(args);
                return;
            }
            if(!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    if (e.Result is ContainerViewModel)
                    {
                        ViewModelCollection = (ContainerViewModel)e.Result;
                        // Picks the view model to show from the new collection, taking the
                        // transferred one into account. Assigning it also ticks the matching line
                        // check boxes.
                        SelectedViewModel = (CurrentRejectsViewModel)Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged);

                        // A transferred view model asking for data runs at once. Otherwise a run
                        // happens only without a transferred view model, when LoadLastQuery is on,
                        // and when the selection is stored last or marked to be triggered.
                        if (TransferedViewModel != null & TransferedLoadData)
                        {
                            ExecuteAction();
                        }
                        else
                        {
                            if ((TransferedViewModel == null) && ConfigurationParameters.LoadLastQuery && (SelectedViewModel.IsStoredLast || SelectedViewModel.ToBeTriggered))
                            {
                                ExecuteAction();
                            }
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    if (SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
                    {
                        // Data may be null when the worker's result was not a DataSet, and
                        // LoadDynamicReport then leaves Table as it was.
                        Data = e.Result as DataSet;
                        LoadDynamicReport(Data);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the worker thread on Load until the web API call returns. The result is stored
        /// only when it is a DataSet, and null otherwise.
        /// </summary>
        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            if (SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
            {
                CmdDelReturn pmCommandDelegation = Load().Result;
                object pmResult = pmCommandDelegation.GetValue();

                e.Result = pmResult as DataSet;
            }
        }

        /// <summary>
        /// Builds a fresh container with the "*" line and a "Default" CurrentRejects model. Each
        /// view model gets the empty line, an empty DataSet and the property-changed handler before
        /// the container is returned as the worker's result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            ContainerModel model = ContainerModel.Create("CurrentRejectsContainerViewModel", AppWorkspace.ObjectSerializerContext);
            model.Initialize("*");
            ContainerViewModel containerViewModel = new ContainerViewModel(model, "*");
            FMLine emptyLine = new FMLine("*", true);
            Utility.CreateDefaultModel(containerViewModel, "Default", ThematicModelType.CurrentRejects, emptyLine, "");

            foreach (ThematicViewModel item in containerViewModel.ThematicViewModels)
            {
                item.Line = emptyLine;
                item.Initialize(new DataSet());
                item.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }
            e.Result = containerViewModel;
        }
        #endregion Backgorund Worker
        #endregion WebApi

        /// <summary>
        /// Keeps any bracketed suffix of the tab name and replaces only the text before it.
        /// Example: "Old name (L1)" becomes the localized tab name followed by " (L1)". Names
        /// without '(' get the plain localized text.
        /// </summary>
        public override void UpdateLanguage()
        {
            string newDisplayName = LangResources.LangResources.Tab_CurrentRejectsContainer;
            if(DisplayName.Contains('('))
                newDisplayName += " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));

            DisplayName = newDisplayName;
        }

        #region Events
        /// <summary>
        /// Line check boxes edit the selected view model's Lines: ticked adds, cleared removes. A
        /// CurrentRejectsViewModel raising "Update" with Update true rebuilds Table from the cached
        /// Data. "IsFavourite" re-raises SelectedViewModel so bindings on it refresh.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FMLineViewModel lineViewModel = sender as FMLineViewModel;
            if (lineViewModel != null)
            {
                if (e.PropertyName == "IsSelected")
                {
                    if (lineViewModel.IsSelected)
                        AddToLines(lineViewModel.Name);
                    else
                        RemoveFromLines(lineViewModel.Name);
                }
            }
            else
            {
                CurrentRejectsViewModel thematicViewModel = sender as CurrentRejectsViewModel;
                if (thematicViewModel != null)
                {
                    if (e.PropertyName == "Update")
                    {
                        if (thematicViewModel.Update)
                        {
                            LoadDynamicReport(Data);
                        }
                    }
                    else if (e.PropertyName == "IsFavourite")
                    {
                        OnPropertyChanged("SelectedViewModel");
                    }
                }
            }
        }
        #endregion Events

        #region Commands + Command Implementation
        /// <summary>
        /// Each command is created on first read and reused after that, so bindings always see the
        /// same instance.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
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
                if (_saveSelectionCommand == null)
                    _saveSelectionCommand = new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection), param => IsSelectedViewModel);

                return _saveSelectionCommand;
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                if (_createSelectionCommand == null)
                    _createSelectionCommand = new RelayCommand(param =>
                    {
                        SelectedViewModel = (CurrentRejectsViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged);
                    },
                                                              param => CanAdd);

                return _createSelectionCommand;
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand == null)
                    _removeSelectionCommand = new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged), param => IsSelectedViewModel);

                return _removeSelectionCommand;
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                if (_resetSelectionCommand == null)
                    _resetSelectionCommand = new RelayCommand(param => { ResetSelection2Default(); }, param => IsSelectedViewModel);
                return _resetSelectionCommand;
            }
        }

        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                if (_toggleLeftMenuCommand == null)
                    _toggleLeftMenuCommand = new RelayCommand(param => ToggleMenu(true));

                return _toggleLeftMenuCommand;
            }
        }

        public ICommand ToggleRightMenuCommand
        {
            get
            {
                if (_toggleRightMenuCommand == null)
                    _toggleRightMenuCommand = new RelayCommand(param => ToggleMenu(false));

                return _toggleRightMenuCommand;
            }
        }

        public ICommand CollapseSelectionsCommand
        {
            get
            {
                // Both commands use one helper; true collapses the query object views of every
                // selection and false expands them.
                if (_collapseSelectionsCommand == null)
                    _collapseSelectionsCommand = new RelayCommand(param => Utility.CollapseQueryObjectViews(true, ViewModelCollection));

                return _collapseSelectionsCommand;
            }
        }

        public ICommand ExpandSelectionsCommand
        {
            get
            {
                if (_expandSelectionsCommand == null)
                    _expandSelectionsCommand = new RelayCommand(param => Utility.CollapseQueryObjectViews(false, ViewModelCollection));

                return _expandSelectionsCommand;
            }
        }

        public ICommand ToggleMenuCommand
        {
            get
            {
                if (_toggleMenuCommand == null)
                    _toggleMenuCommand = new RelayCommand(param => ToggleLinesMenu());

                return _toggleMenuCommand;
            }
        }

        #endregion Commands + Command Implementation
    }
}
