/*
 * Drives a WPF tab that shows per-line activity for a factory model's lines as a DataTable. The
 * constructor builds one selectable view model per factory line and starts a BackgroundWorker that
 * creates the saved selections container. The completion handler then picks the active selection,
 * which may run the query at once. Ticking lines edits the selected selection's Lines list, and
 * changing the selection ticks lines to match it. ExecuteAction checks the selection and runs a
 * second worker pass that sends a SelectData request. The DataSet it returns is kept in Data and
 * turned into Table, transposed on request.
 */
using static Quavoria.Project.UiMessage;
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
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// Both kinds of background work share one BackgroundWorker. The BgwOperation field tells its
    /// handlers which kind is running, so it must be set before each RunWorkerAsync call.
    /// </summary>
    public class LinesActivityContainerViewModel : WorkspaceViewModel
    {
        #region Variables and Properties

        /// <summary>
        /// Every message box here goes through this factory. ExecuteAction reads IsCancel right
        /// after CreateNewWindow to learn which button was chosen.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;

        #region Fixed Variables

        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;

        /// <summary>
        /// A selection handed in from elsewhere. PostInitializeThematicViewModel receives it, and
        /// together with TransferedLoadData it decides whether loading starts as soon as
        /// initialization finishes.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;

        /// <summary>
        /// Only two flags are read here: AutomaticChangePersistence when the tab closes and
        /// LoadLastQuery after initialization.
        /// </summary>
        private readonly ConfigurationParameterModel ConfigurationParameters;

        #endregion

        #region Container properties


        public ContainerViewModel ViewModelCollection
        {
            get => viewModelCollection;
            set
            {
                // Null is ignored, so once set the container cannot be cleared through this
                // property.
                if (value == viewModelCollection || value == null)
                    return;
                viewModelCollection = value;
                OnPropertyChanged(nameof(ViewModelCollection));
            }
        }

        public LinesActivityViewModel SelectedViewModel
        {
            get => selectedViewModel;
            set
            {
                // Null and the current value are ignored. On the first real assignment
                // selectedViewModel is still null, so the previous-selection block is skipped.
                if (value == selectedViewModel || value == null)
                    return;

                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    // The outgoing selection is set to ignore its property changes, and the
                    // incoming one raises its notifications again.
                    selectedViewModel.SetPropertyChangedToIgnore();

                    value.TriggerPropertyChangeNotification();
                }


                selectedViewModel = value;
                // Every selection except the one named "Default" is marked as the last one used.
                // The completion handler later checks this flag to decide whether to auto-run with
                // LoadLastQuery.
                if (selectedViewModel.DisplayName != "Default")
                    selectedViewModel.IsStoredLast = true;

                // The field is assigned before this call because SetSelectedLines reads
                // SelectedViewModel to tick the matching line checkboxes.
                SetSelectedLines();
                OnPropertyChanged(nameof(SelectedViewModel));
            }

        }

        #endregion

        #region Window Properties

        public override string DisplayName
        {
            get => base.DisplayName;
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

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

        #region Truckload Fieldsets Properties

        /// <summary>
        /// Set by Initialize and ExecuteAction just before RunWorkerAsync. Bgw_DoWork and
        /// Bgw_RunWorkerCompleted both read it, so they agree on which operation ran.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;

        /// <summary>
        /// The last DataSet returned by a SelectData load. It is kept so the report can be rebuilt
        /// on an "Update" notification without sending a new request.
        /// </summary>
        private DataSet Data { get; set; }

        /// <summary>
        /// One entry per factory line, shown as a checklist. Their IsSelected flags mirror the keys
        /// in SelectedViewModel.Lines.
        /// </summary>
        public ObservableCollection<FMLineViewModel> Lines { get; } = new();


        private DataTable table;
        /// <summary>
        /// Always replaced as a whole table rather than edited in place, so the setter's
        /// notification is enough to refresh the grid.
        /// </summary>
        public DataTable Table
        {
            get => table;
            set
            {
                table = value;
                OnPropertyChanged(nameof(Table));
            }
        }
        #endregion

        #region Utility Properties

        readonly BackgroundWorker BgWorker = new BackgroundWorker();

        private ContainerViewModel viewModelCollection;
        private LinesActivityViewModel selectedViewModel;

        private bool startEnabled = true;
        /// <summary>
        /// The menus start expanded and the header starts collapsed. Transposition and new-tab mode
        /// start off.
        /// </summary>
        private bool cancelEnabled, isHeaderExpanded, isMenuExpanded = true, isLeftMenuExpanded = true, isRightMenuExpanded = true, isOpenInNewTab, isTransposeLines;

        #endregion


        #endregion

        public LinesActivityContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters, string tabDisplayName, string dbConnectionString, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
        {
            this.TransferedViewModel = transferedViewModel;
            this.DbConnectionString = dbConnectionString;
            this.IsLocal = isLocal;
            this.AppWorkspace = commonAppWorkspace;
            this.ConfigurationParameters = configurationParameters;

            this.DisplayName = tabDisplayName;
            this.TransferedLoadData = transferedLoadData;
            this.ExternalTrigger = externalTrigger;

            this.messageWindowFactory = new MessageWindowFactory();

            // The handlers are attached before Initialize runs, because Initialize starts the
            // worker straight away.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // This must stay last: it starts the background initialization, which reads the fields
            // assigned above.
            this.Initialize();
        }

        #region utility properties

        public bool StartEnabled
        {
            get => startEnabled;
            set
            {
                if (value == startEnabled)
                    return;
                startEnabled = value;
                OnPropertyChanged(nameof(StartEnabled));
            }
        }

        public bool CancelEnabled
        {
            get => cancelEnabled;
            set
            {
                if (value == cancelEnabled)
                    return;
                cancelEnabled = value;
                OnPropertyChanged(nameof(CancelEnabled));
            }
        }

        public bool IsHeaderExpanded
        {
            get => isHeaderExpanded;
            set
            {
                if (value == isHeaderExpanded)
                    return;
                isHeaderExpanded = value;
                OnPropertyChanged(nameof(IsHeaderExpanded));
            }
        }

        public bool IsMenuExpanded
        {
            get => isMenuExpanded;
            set
            {
                if (value == isMenuExpanded)
                    return;
                isMenuExpanded = value;
                OnPropertyChanged(nameof(IsMenuExpanded));
            }
        }

        public bool IsLeftMenuExpanded
        {
            get => isLeftMenuExpanded;
            set
            {
                if (value == isLeftMenuExpanded)
                    return;
                isLeftMenuExpanded = value;
                OnPropertyChanged(nameof(IsLeftMenuExpanded));
            }
        }

        public bool IsRightMenuExpanded
        {
            get => isRightMenuExpanded;
            set
            {
                if (value == isRightMenuExpanded)
                    return;
                isRightMenuExpanded = value;
                OnPropertyChanged(nameof(IsRightMenuExpanded));
            }
        }

        public bool IsOpenInNewTab
        {
            get => isOpenInNewTab;
            set
            {
                if (value == isOpenInNewTab)
                    return;
                isOpenInNewTab = value;
                OnPropertyChanged(nameof(IsOpenInNewTab));
            }
        }

        public bool IsSelectedViewModel
        {
            get
            {

                if (this.SelectedViewModel != null)
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Computed on every read from the current selection and the StartEnabled flag.
        /// StartEnabled is false while the worker is running.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (this.SelectedViewModel != null && this.StartEnabled)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Used as the can-execute test of CreateSelectionCommand. A blank or whitespace-only name
        /// disables creation.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.NewSelectionName) && this.SelectedViewModel != null)
                {

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;

        public string NewSelectionName
        {
            get => newSelectionName;
            set
            {
                if (value == newSelectionName)
                    return;
                newSelectionName = value;
                OnPropertyChanged(nameof(NewSelectionName));
            }
        }

        public bool IsTransposeLines
        {
            get
            {
                return isTransposeLines;
            }

            set
            {

                if (value == isTransposeLines)
                    return;

                // Changing this flag does not rebuild Table. It only takes effect the next time
                // LoadDynamicReport runs.
                isTransposeLines = value;
                OnPropertyChanged(nameof(IsTransposeLines));


            }
        }

        #endregion

        #region utility commands

        public ICommand ExecuteCommand
        {
            get
            {
                // Each command getter builds its RelayCommand on first access and then returns the
                // cached instance, so bindings always get the same object.
                if (_executeCommand == null)
                {
                    _executeCommand = new RelayCommand((param) => this.ExecuteAction());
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
                    _toggleHeaderCommand = new RelayCommand((param) => this.ToggleHeader());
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
                    // Saves the whole selections container, not just the selected entry.
                    _saveSelectionCommand = new RelayCommand(
                        (param) => Utility.SaveViewModelSelection(ViewModelCollection),
                        param => this.IsSelectedViewModel);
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
                    // The new selection from NewViewModelSelection becomes SelectedViewModel. Its
                    // setter then ticks the lines to match it.
                    _createSelectionCommand = new RelayCommand(
                        (param) => this.SelectedViewModel = (LinesActivityViewModel)Utility.NewViewModelSelection(this.SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged),
                        param => this.CanAdd);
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
                    _removeSelectionCommand = new RelayCommand(
                        (param) => Utility.RemoveViewModelSelection(this.SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged),
                        param => this.IsSelectedViewModel
                        );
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
                    // ResetSelection2Default both resets and saves the collection.
                    _resetSelectionCommand = new RelayCommand(
                        (param) => this.ResetSelection2Default(),
                        param => this.IsSelectedViewModel
                        );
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
                    _toggleLeftMenuCommand = new RelayCommand((param) => this.ToggleMenu(true));
                }

                return _toggleLeftMenuCommand;
            }
        }

        public ICommand ToggleRightMenuCommand
        {
            get
            {
                if (_toggleRightMenuCommand == null)
                {
                    _toggleRightMenuCommand = new RelayCommand((param) => this.ToggleMenu(false));
                }

                return _toggleRightMenuCommand;
            }
        }

        public ICommand CollapseSelectionsCommand
        {
            get
            {
                if (_collapseSelectionsCommand == null)
                {
                    _collapseSelectionsCommand = new RelayCommand((param) => Utility.CollapseQueryObjectViews(true, ViewModelCollection));
                }

                return _collapseSelectionsCommand;
            }
        }

        public ICommand ExpandSelectionsCommand
        {
            get
            {
                if (_expandSelectionsCommand == null)
                {
                    _expandSelectionsCommand = new RelayCommand((param) => Utility.CollapseQueryObjectViews(false, ViewModelCollection));
                }

                return _expandSelectionsCommand;
            }
        }

        public ICommand ToggleMenuCommand
        {
            get
            {
                if (_toggleMenuCommand == null)
                {
                    _toggleMenuCommand = new RelayCommand((param) => this.ToggleLinesMenu());
                }

                return _toggleMenuCommand;
            }
        }

        #endregion

        #region Thematic Actions

        /// <summary>
        /// AddToLines never adds a key twice, so removing the first match removes the key
        /// completely. An absent key is ignored.
        /// </summary>
        private void RemoveFromLines(string line)
        {
            if (SelectedViewModel.Lines.Any(i => i.Key == line))
            {
                SelectedViewModel.Lines.Remove(SelectedViewModel.Lines.Where(i => i.Key == line).First());
            }
        }
       
        private void AddToLines(string lineName)
        {
            if (!SelectedViewModel.Lines.Any(i => i.Key == lineName))
            {
                // The value starts empty. Load fills it with the line's result database connection
                // string just before a request.
                SelectedViewModel.Lines.Add(new KeyValueObject(lineName, ""));
            }
        }

        /// <summary>
        /// Mirrors SelectedViewModel.Lines onto the line checkboxes. Each change to IsSelected
        /// passes through OnViewModelPropertyChanged when the line raises it, which adds or removes
        /// the key again.
        /// </summary>
        private void SetSelectedLines()
        {

            foreach (FMLineViewModel line in this.Lines)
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
                // If the selection names no known line, the first line is ticked. Through the
                // change handler it also becomes part of the selection, so a run always has at
                // least one line.
                if (!Lines.Any(i => i.IsSelected))
                    Lines.First().IsSelected = true;
            }
        }

        private void ToggleLinesMenu()
        {
            this.IsMenuExpanded = !this.IsMenuExpanded;
        }

        private void ResetSelection2Default()
        {
            // The default selection comes back with the LinesActivity model type and is bound to
            // the same change handler. It is saved immediately after.
            this.SelectedViewModel = (LinesActivityViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.LinesActivity, null, DbConnectionString, new(), OnViewModelPropertyChanged);
            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        private void ToggleMenu(bool leftOrRight)
        {
            if (leftOrRight)
                this.IsLeftMenuExpanded = !this.IsLeftMenuExpanded;
            else
                this.IsRightMenuExpanded = !this.IsRightMenuExpanded;

        }

        private void ToggleHeader()
        {
            this.IsHeaderExpanded = !this.IsHeaderExpanded;
        }

        #endregion

        #region WebAPI

        /// <summary>
        /// Builds the line checklist synchronously, then starts the Initialize worker pass. Without
        /// a factory model with lines, Lines stays empty.
        /// </summary>
        private void Initialize()
        {
            if (AppWorkspace != null && AppWorkspace.FactoryModel != null && AppWorkspace.FactoryModel.Lines != null)
            {
                foreach (FMLine l in AppWorkspace.FactoryModel.Lines)
                {

                    FMLineViewModel v = new FMLineViewModel(l, null);
                    // The same handler serves the lines and the selections, and it tells them
                    // apart by sender type.
                    v.PropertyChanged += new PropertyChangedEventHandler(OnViewModelPropertyChanged);

                    Lines.Add(v);
                }
            }

            // The worker is busy only if a pass already runs; in that case no second
            // initialization is started.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();

            }
        }

        /// <summary>
        /// Nothing changes when there is no data or no tables, so a failed or empty load leaves the
        /// previous Table on screen. Color thresholds come from the current selection on each call.
        /// </summary>
        private void LoadDynamicReport(DataSet dataSet)
        {
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                DataTable t = WebPalFunctions.GetLinesActivity(dataSet, SelectedViewModel.GetColorThresholds());

                if(IsTransposeLines)
                {
                    Table = GenerateTransposedTable(t);
                }
                else
                {
                    Table = t;
                }

            }

        }
        /// <summary>
        /// Swaps rows and columns, and every output column holds text. With input columns [Line,
        /// S1, S2] and rows [L1, 5, 7] and [L2, 3, 4], the output has columns [Line, L1, L2] and
        /// rows [S1, 5, 3] and [S2, 7, 4]. If two rows share a first-cell value, Columns.Add throws
        /// DuplicateNameException.
        /// </summary>
        private DataTable GenerateTransposedTable(DataTable inputTable)
        {
            DataTable outputTable = new DataTable();

            // Add columns by looping rows
            outputTable.Columns.Add(inputTable.Columns[0].ColumnName.ToString());
            // Header row's first column is same as in inputTable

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

                // First column is inputTable's Header  row's second column
                newRow[0] = inputTable.Columns[rCount].ColumnName.ToString();
                for (int cCount = 0; cCount <= inputTable.Rows.Count - 1; cCount++)
                {
                    string colValue = inputTable.Rows[cCount][rCount].ToString();
                    // The offset of one is needed because output column 0 holds the former column
                    // name.
                    newRow[cCount + 1] = colValue;
                }
                outputTable.Rows.Add(newRow);
            }
            return outputTable;
        }

        /// <summary>
        /// Runs on the worker thread through LoadFromDatabaseBGW. Before sending, it attaches a
        /// connection string to each selected line and drops keys that no longer match a known
        /// line.
        /// </summary>
        private async Task<CmdDelReturn> Load(string lineName = "")
        {
            CmdDelReturn ret = new();
            for (int i = 0; i < SelectedViewModel.Lines.Count; i++)
            {
                KeyValueObject line = SelectedViewModel.Lines[i];
                if (Lines.Any(i => i.Name == line.Key))
                {
                    FMLineViewModel lineVM = Lines.Where(i => i.Name == line.Key).First();
                    // The connection string comes from the line's result database and the
                    // workspace's SQL Server host. The request then carries it together with the
                    // line key.
                    line.ObjectValue = lineVM.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);

                }
                else
                {
                    RemoveFromLines(line.Key);
                    // Removing an entry shifts the next one into index i, so i is stepped back to
                    // check it. For example, with [A, X, B] where X is unknown, X is removed at i
                    // = 1, and B, now at index 1, is checked next.
                    i--;
                }
            }

            // Only SelectData sends a request; for any other command, the empty CmdDelReturn created
            // above is returned unchanged.
            if (this.SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
            {

                this.SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;

                // The thematic model is sent with the DataTable return type. The result is
                // expected as a DataSet with custom serialization.
                ret = await CommandDelegation.Delegate(this.IsLocal, this.SelectedViewModel.ThematicModel, this.AppWorkspace, SerializationType.Custom, typeof(DataSet), true);

            }

            return ret;

        }

        #endregion

        #region Misc

        /// <summary>
        /// Cancels a running web request, then saves the selections. They become their backup only
        /// when AutomaticChangePersistence is on, and are otherwise only written. The
        /// worker handlers are detached last, so a run that is still in flight will not update this
        /// tab afterwards.
        /// </summary>
        public override void OnClosing()
        {
            // CancelEnabled is true only between DoWork and completion, so a request is cancelled
            // only while one is running.
            if (CancelEnabled)
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);

            // ViewModelCollection is null if initialization never completed; in that case there is
            // nothing to save.
            if (ViewModelCollection != null)
            {
                ViewModelCollection.Serialize(this.ConfigurationParameters.AutomaticChangePersistence ? ThematicModelSerialization.SetBackup : ThematicModelSerialization.None);
            }

            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        public void ExecuteAction()
        {

            // A click while the worker is busy does nothing, so two loads never overlap on the
            // shared worker.
            if (SelectedViewModel != null && !BgWorker.IsBusy)
            {
                // The command is set before CheckSelection and before the worker starts, because
                // Load, LoadFromDatabaseBGW and the completion handler all branch on it.
                SelectedViewModel.SelectedCommand = WebApiCommand.SelectData;

                KeyValueObject checkRet = SelectedViewModel.CheckSelection();
                // A message is shown only when CheckSelection returns an eType.
                if (checkRet.ObjectValue is eType)
                {
                    eType resultType = (eType)checkRet.ObjectValue;
                    MessageBoxType msgBoxtype = MessageBoxType.Ok;
                    if (resultType == eType.Decision)
                        msgBoxtype = MessageBoxType.OkCancel;

                    SortedList<string, object> MessageContent = new() {
                        {"Msg", checkRet.Key },
                        {"MsgType", resultType },
                        {"MsgBoxType", msgBoxtype}
                    };

                    messageWindowFactory.CreateNewWindow(MessageContent);

                    // Only a Decision answered with OK continues. Every other result type is shown
                    // with a single OK button and stops here.
                    if (messageWindowFactory.IsCancel || msgBoxtype == MessageBoxType.Ok)
                        return;
                }

                // The run also stops here whichever button is chosen in this dialog.
                if (SelectedViewModel.Lines.Count == 0)
                {
                    SortedList<string, object> MessageContent = new() {
                        {"Msg", "Please select at least 1 line."},
                        {"MsgType", eType.Decision },
                        {"MsgBoxType", MessageBoxType.OkCancel}
                    };

                    messageWindowFactory.CreateNewWindow(MessageContent);

                    return;
                }

                // In new-tab mode the selection is handed to Utility.OpenInNewTab, and this tab
                // starts no request.
                if (this.IsOpenInNewTab)
                {
                    Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.LinesActivity);
                }
                else
                {
                    BgwOperation = BackgoundWorkerOperation.LoadData;
                    BgWorker.RunWorkerAsync();


                }
            }
        }

        public override void UpdateLanguage()
        {
            string displayName = LangResources.LangResources.Tab_LinesActivityContainer;

            //In case we can open multiple tabs from the same model type, add extra info to the tab name
            if (DisplayName.Contains('('))
                displayName = displayName + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));

            // Everything from the first '(' of the current name is kept. For a tab named "Title
            // (2)", the result is the localized title followed by " (2)".
            DisplayName = displayName;

        }

        #endregion

        #region Notifications
        /// <summary>
        /// Line events keep the selection's Lines list in step with the checkboxes. Selection
        /// events rebuild the report from cached Data or refresh bindings on SelectedViewModel.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FMLineViewModel line)
            {
                // A line check adds its name to the selection and an uncheck removes it. Both
                // helpers ignore keys that are already present or already missing.
                if (e.PropertyName == "IsSelected")
                {
                    if (line.IsSelected)
                    {
                        AddToLines(line.Name);
                    }
                    else
                    {
                        RemoveFromLines(line.Name);
                    }
                }
            }
            else if (sender is LinesActivityViewModel viewModel)
            {
                // Rebuilds the table from the last loaded Data, with the current thresholds and
                // transposition, without sending a new request.
                if (e.PropertyName == "Update" && viewModel.Update)
                {
                    LoadDynamicReport(Data);
                }
                // The selection instance stays the same, so SelectedViewModel is raised again to
                // make bindings re-read its favourite state.
                if (e.PropertyName == "IsFavourite")
                {
                    OnPropertyChanged(nameof(SelectedViewModel));
                }
            }
        }

        #endregion

        #region Background workers

        /// <summary>
        /// Runs on the worker thread while IsBusy is true, so Start is disabled and Cancel enabled
        /// for the whole pass.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // Exactly one branch matches, chosen by the operation set before RunWorkerAsync.
            if (BgwOperation == BackgoundWorkerOperation.Initialize)
                InitializeThematicViewModelBGW(e);
            if (BgwOperation == BackgoundWorkerOperation.LoadData)
                LoadFromDatabaseBGW(e);
        }

        /// <summary>
        /// By the time this handler runs the worker no longer reports busy. This re-enables Start,
        /// and it also lets ExecuteAction below start a new pass.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // Errors are shown with a text built from the operation name and the exception
            // message, and no result is used.
            if (e.Error != null)
            {
                string error_message = Utility.CheckErrorMessage(this.BgwOperation.ToString(), e.Error.Message, out eType type);


                SortedList<string, object> MessageContent = new() {
                    {"Msg", error_message },
                    {"MsgType", type },
                    {"MsgBoxType", MessageBoxType.Ok}
                };

                messageWindowFactory.CreateNewWindow(MessageContent);
                return;
            }

            // A cancelled pass changes nothing.
            if (!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    if (e.Result is ContainerViewModel viewModel)
                    {
                        ViewModelCollection = viewModel;
                        // The new container is stored first, because
                        // PostInitializeThematicViewModel picks the selection from it. The
                        // SelectedViewModel setter then ticks the matching lines.
                        SelectedViewModel = (LinesActivityViewModel)Utility.PostInitializeThematicViewModel(ViewModelCollection, this.TransferedViewModel, this.ExternalTrigger, OnViewModelPropertyChanged);

                        // The first case auto-runs a transferred selection when asked to. The
                        // second re-runs the last or triggered selection when LoadLastQuery is on.
                        // Because the setter marks every selection not named "Default" as stored
                        // last, any such selection passes the second test.
                        if (this.TransferedViewModel != null && this.TransferedLoadData)
                        {
                            this.ExecuteAction();
                            return;
                        }
                        else if (this.TransferedViewModel == null && this.ConfigurationParameters.LoadLastQuery && (this.SelectedViewModel.IsStoredLast || this.SelectedViewModel.ToBeTriggered))
                        {
                            this.ExecuteAction();
                            return;
                        }
                    }

                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // Only SelectData results are stored. A null or non-DataSet result leaves Data
                    // null, and LoadDynamicReport then keeps the old table.
                    if (this.SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
                    {
                        Data = e.Result as DataSet;
                        LoadDynamicReport(Data);
                    }
                }
            }
        }

        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            if (this.SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
            {
                // Blocks the worker thread until the request finishes, so IsBusy stays true for
                // the whole request. A result that is not a DataSet becomes null.
                var result = Load().Result.GetValue();
                e.Result = result as DataSet;
            }
        }

        /// <summary>
        /// Builds the selections container off the UI thread and hands it to the completion handler
        /// through e.Result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            // The container is created under this class name with the workspace's serializer
            // context, and "*" is passed to both Initialize and the view model.
            ContainerModel collection = ContainerModel.Create("LinesActivityContainerViewModel", AppWorkspace.ObjectSerializerContext);
            collection.Initialize("*");
            ContainerViewModel viewModel = new ContainerViewModel(collection, "*");

            // The default selection is named "Default", the name the SelectedViewModel setter
            // checks. It is bound to a wildcard line "*".
            FMLine line = new FMLine("*", true);
            Utility.CreateDefaultModel(viewModel, "Default", ThematicModelType.LinesActivity, line, "");

            // Each selection gets the shared wildcard line and an empty DataSet, and is attached
            // to the same change handler used for the line checklist.
            foreach (ThematicViewModel thematic in viewModel.ThematicViewModels)
            {
                thematic.Line = line;
                thematic.Initialize(new DataSet());
                thematic.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            e.Result = viewModel;
        }



        #endregion
    }
}
