/*
 * Hosts a database-monitoring tab that keeps a list of factory lines, a collection of saved query
 * selections and the table shown in the grid. One BackgroundWorker runs two operations, chosen by
 * BgwOperation. At construction it builds the selection container and a default selection. On
 * ExecuteAction it sends a SelectData command for the chosen lines and turns the returned DataSet
 * into a table. Checking or unchecking a line is mapped by OnViewModelPropertyChanged onto the
 * selected model's Lines, and switching selection re-syncs the check boxes from that list.
 * Bgw_RunWorkerCompleted either installs the container and may auto-run the last query, or renders
 * the loaded data.
 */
using Quavoria.Project.Json;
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
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// Derives from WorkspaceViewModel and overrides its DisplayName, OnClosing and UpdateLanguage
    /// members.
    /// </summary>
    public class DatabaseMonitoringContainerViewModel : WorkspaceViewModel
    {
        private readonly IWindowFactory messageWindowFactory;
        /// <summary>
        /// Read only by ResetSelection2Default, which passes it on when a selection is rebuilt as
        /// the default model.
        /// </summary>
        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// Set by the constructor together with the two flags below. With LoadLastQuery they
        /// decide, after initialization, which selection is chosen and whether a query starts on
        /// its own.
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
        private RelayCommand _toggleRightMenuCommand;
        private RelayCommand _collapseSelectionsCommand;
        private RelayCommand _expandSelectionsCommand;
        private RelayCommand _toggleMenuCommand;        
        
        /// <summary>
        /// Tells Bgw_DoWork and Bgw_RunWorkerCompleted which operation the shared worker is
        /// running. It is set just before each RunWorkerAsync call and read again on completion, so
        /// it has to stay unchanged while the worker is busy.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
                
        private ContainerViewModel viewModelCollection;
        public ContainerViewModel ViewModelCollection
        {
            get { return viewModelCollection; }
            set
            {
                // Null and the same instance are both ignored, so this setter cannot clear the
                // collection.
                if (value == viewModelCollection || value == null) return;
                viewModelCollection = value;
                OnPropertyChanged(nameof(ViewModelCollection));
            }
        }

        private DatabaseMonitoringViewModel selectedViewModel;
        public DatabaseMonitoringViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                // Null is ignored. When a previous selection exists, it loses its stored-last mark
                // and stops forwarding change notifications, and the new one re-raises its own.
                // The very first assignment skips this step.
                if (value == selectedViewModel || value == null) return;
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;

                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }
                selectedViewModel = value;
                // Every selection except the one named Default becomes the stored-last one, which
                // the load-last-query check after initialization looks at.
                if (selectedViewModel.DisplayName != "Default") selectedViewModel.IsStoredLast = true;

                // Re-syncs the line check boxes to the new selection's Lines before the change is
                // announced.
                SetSelectedLines();

                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }

        public override String DisplayName 
        {
            get { return base.DisplayName; }
            // Raises its own change notification so the tab header follows the renaming done in
            // UpdateLanguage.
            protected set { base.DisplayName = value; OnPropertyChanged(nameof(DisplayName)); }                    
        }

        /// <summary>
        /// Holds one view model per factory line, filled once in Initialize. Each is subscribed to
        /// OnViewModelPropertyChanged, so its IsSelected drives the selected model's Lines.
        /// </summary>
        public ObservableCollection<FMLineViewModel> Lines { get; } = new ObservableCollection<FMLineViewModel>();

        /// <summary>
        /// Holds the last DataSet returned by a load, so LoadDynamicReport can rebuild Table when
        /// the selection raises Update without fetching again.
        /// </summary>
        private DataSet Data { get; set; } = null;

        private DataTable table;
        public DataTable Table
        {
            get { return table; }
            set
            {
                table = value;
                OnPropertyChanged(nameof(Table));
            }
        }

        private DataGridCellInfo selectedCell = new DataGridCellInfo();
        public DataGridCellInfo SelectedCell
        {
            get { return selectedCell; }
            set
            {
                selectedCell = value;

                // Only DataRowView items are examined. The row field read is the column's
                // DisplayIndex plus one, and any failure to parse that value as a database size is
                // caught and ignored.
                if (selectedCell.Item is DataRowView rowView)
                {
                    String cellValue = rowView.Row[selectedCell.Column.DisplayIndex + 1].ToString();

                    if (!String.IsNullOrEmpty(cellValue))
                    {
                        try
                        {
                            WebPalFunctions.DatabaseSize d = JsonObjectSerializer.DeSerialize<WebPalFunctions.DatabaseSize>(cellValue);
                        }
                        catch { }
                    }
                }

                OnPropertyChanged(nameof(SelectedCell));
            }
        }

        /// <summary>
        /// Runs both initialization and data loads off the UI thread; the constructor wires its
        /// handlers and enables cancellation.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();

        public DatabaseMonitoringContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters,
            string tabDisplayName, string dbConnectionString, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
        {
            TransferedViewModel = transferedViewModel;
            DbConnectionString = dbConnectionString;
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            ConfigurationParameters = configurationParameters;
            DisplayName = tabDisplayName;
            TransferedLoadData = transferedLoadData;
            ExternalTrigger = externalTrigger;
            // This factory shows every message box in this class and is also passed along when a
            // running command is cancelled on close.
            messageWindowFactory = new MessageWindowFactory();

            // Handlers are attached before Initialize, because Initialize starts the worker
            // straight away.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            Initialize();
        }
        
        private bool cancelEnabled;

        private bool startEnabled = true;
        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged(nameof(StartEnabled));
            }
        }

        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged(nameof(CancelEnabled));
            }
        }

        private bool isHeaderExpanded;
        public bool IsHeaderExpanded
        {
            get { return isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged(nameof(IsHeaderExpanded));
            }
        }

        private bool isMenuExpanded = true;
        public bool IsMenuExpanded
        {
            get { return isMenuExpanded; }
            set
            {
                if (value == isMenuExpanded) return;
                isMenuExpanded = value;
                OnPropertyChanged(nameof(IsMenuExpanded));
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
                OnPropertyChanged(nameof(IsLeftMenuExpanded));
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
                OnPropertyChanged(nameof(IsRightMenuExpanded));
            }
        }

        private bool isOpenInNewTab;
        public bool IsOpenInNewTab
        {
            get { return isOpenInNewTab; }
            set
            {
                if (value == isOpenInNewTab) return;
                isOpenInNewTab = value;
                OnPropertyChanged(nameof(IsOpenInNewTab));
            }
        }

        public bool IsSelectedViewModel => SelectedViewModel != null ? true : false;

        /// <summary>
        /// True only while a selection exists and no load is running, because StartEnabled follows
        /// the worker state.
        /// </summary>
        public bool CanExecute => (SelectedViewModel != null) && StartEnabled ? true : false;

        /// <summary>
        /// Requires a non-blank NewSelectionName and a selected model; this gates
        /// CreateSelectionCommand.
        /// </summary>
        public bool CanAdd => (String.IsNullOrWhiteSpace(NewSelectionName) == false && SelectedViewModel != null) ? true : false;

        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        public string NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName) return;
                newSelectionName = value;
                OnPropertyChanged(nameof(NewSelectionName));
            }
        }

        private bool isTransposeLines;
        public bool IsTransposeLines
        {
            get { return isTransposeLines; }
            set
            {
                if (value == isTransposeLines) return;
                isTransposeLines = value;
                OnPropertyChanged(nameof(IsTransposeLines));
            }
        }

        /// <summary>
        /// Each command is created on first access and reused afterwards; commands built without a
        /// predicate are always enabled.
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
                // Saving, removing and resetting are enabled only while a selection exists.
                if (_saveSelectionCommand == null)
                    _saveSelectionCommand = new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection),
                        param => { return (IsSelectedViewModel); });
                return _saveSelectionCommand;
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                // Creates the new selection from the current one under NewSelectionName and makes
                // it the selected model, which also re-syncs the line check boxes.
                if (_createSelectionCommand == null)
                    _createSelectionCommand = new RelayCommand(param =>
                            SelectedViewModel = (DatabaseMonitoringViewModel)Utility.NewViewModelSelection(SelectedViewModel,
                                NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged),
                        param => { return (CanAdd); });
                return _createSelectionCommand;
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand == null)
                    _removeSelectionCommand = new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel,
                                                                    ViewModelCollection, OnViewModelPropertyChanged),
                    param => { return (IsSelectedViewModel); });
                return _removeSelectionCommand;
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                if (_resetSelectionCommand == null)
                    _resetSelectionCommand = new RelayCommand(param => ResetSelection2Default(),
                        param => { return (IsSelectedViewModel); });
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
                if (_collapseSelectionsCommand == null)
                    _collapseSelectionsCommand = new RelayCommand(param => Utility.
                        CollapseQueryObjectViews(true, ViewModelCollection));
                return _collapseSelectionsCommand;
            }
        }
        
        public ICommand ExpandSelectionsCommand
        {
            get
            {
                if (_expandSelectionsCommand == null)
                    _expandSelectionsCommand = new RelayCommand(param => Utility.
                        CollapseQueryObjectViews(false, ViewModelCollection));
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

        /// <summary>
        /// Removes the first entry whose key matches; AddToLines never adds a duplicate key, so
        /// that is the only one. Needs SelectedViewModel to be set.
        /// </summary>
        private void RemoveFromLines(String line)
        {
            if (SelectedViewModel.Lines.Any(i => i.Key == line))
            {
                SelectedViewModel.Lines.Remove(SelectedViewModel.Lines.Where(i => i.Key == line).First());
            }
        }

        /// <summary>
        /// New entries get an empty value; Load later fills it with the line's connection string.
        /// </summary>
        private void AddToLines(String lineName)
        {
            if (!SelectedViewModel.Lines.Any(i => i.Key == lineName))
            {
                SelectedViewModel.Lines.Add(new KeyValueObject(lineName, ""));
            }
        }

        /// <summary>
        /// Makes each line's check box match the selected model's Lines. If none ends up checked,
        /// the first line is checked, and through OnViewModelPropertyChanged that also adds it to
        /// the model, so a selection is not left without lines while any line exists.
        /// </summary>
        private void SetSelectedLines()
        {
            foreach (var line in Lines)
            {
                if (SelectedViewModel.Lines.Any(i => i.Key == line.Name))
                {
                    if (line.IsSelected == false) line.IsSelected = true;
                }
                else
                {
                    line.IsSelected = false;
                }
            }

            if (Lines.Count > 0)
            {
                if (!Lines.Any(i => i.IsSelected == true))
                    Lines.First().IsSelected = true;
            }
        }

        private void ToggleLinesMenu()
        {
            IsMenuExpanded = (IsMenuExpanded == true) ? false : true;
        }


        #region "DatabaseMonitoringContainerViewModel -> CardView"

        /// <summary>
        /// Replaces the selected model with a fresh DatabaseMonitoring default built on an empty
        /// DataSet, then saves the whole collection so the reset is kept.
        /// </summary>
        private void ResetSelection2Default()
        {
            SelectedViewModel = (DatabaseMonitoringViewModel)Utility.ResetSelection2Default(
                ViewModelCollection, SelectedViewModel, ThematicModelType.DatabaseMonitoring,
                null, DbConnectionString, new DataSet(), OnViewModelPropertyChanged);
            Utility.SaveViewModelSelection(ViewModelCollection); 
        }

        #endregion "DatabaseMonitoringContainerViewModel -> CardView"

        /// <summary>
        /// Passing true toggles the left menu; passing false toggles the right one.
        /// </summary>
        private void ToggleMenu(Boolean leftOrRight)
        {
            if (leftOrRight)
            {
                IsLeftMenuExpanded = (IsLeftMenuExpanded == true) ? false : true;
            }
            else
            {
                IsRightMenuExpanded = (IsRightMenuExpanded == true) ? false : true;
            }
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = (IsHeaderExpanded == true) ? false : true;
        }

        /// <summary>
        /// Called from the constructor. Lines are built only when the workspace carries a factory
        /// model with lines; otherwise the list stays empty and SetSelectedLines has nothing to
        /// sync.
        /// </summary>
        private void Initialize()
        {
            if (AppWorkspace != null && AppWorkspace.FactoryModel != null 
                && AppWorkspace.FactoryModel.Lines != null)
            {
                foreach (var item in AppWorkspace.FactoryModel.Lines)
                {
                    FMLineViewModel line = new FMLineViewModel(item, null);                    
                    line.PropertyChanged += OnViewModelPropertyChanged;
                    Lines.Add(line);
                }
            }

            // Starts the Initialize operation. The container arrives later in
            // Bgw_RunWorkerCompleted, so SelectedViewModel is still null when the constructor
            // returns.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Builds the grid table from a loaded DataSet using the selected model's colour
        /// thresholds; a null or table-less DataSet leaves Table unchanged. It runs after each load
        /// and again whenever the selection raises Update, so the transpose flag and thresholds are
        /// reapplied to cached data.
        /// </summary>
        private void LoadDynamicReport(DataSet dataSet)
        {
            if (dataSet != null && dataSet.Tables.Count > 0)
            {
                var t = WebPalFunctions.GetDatabaseMonitoring(dataSet, SelectedViewModel.GetColorThresholds());
                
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
        /// Swaps rows and columns. For example, input columns Name, Size, Used with rows (db1, 10,
        /// 5) and (db2, 20, 7) give columns Name, db1, db2 and rows (Size, 10, 20) and (Used, 5,
        /// 7). First-column values become column names, so they must be unique, because a DataTable
        /// rejects duplicate column names. Every value is copied as a string.
        /// </summary>
        private DataTable GenerateTransposedTable(DataTable inputTable)
        {
            DataTable outputTable = new DataTable();

            // Add columns by looping rows
            // Header row's first column is same as in inputTable
            outputTable.Columns.Add(inputTable.Columns[0].ColumnName.ToString());

            // Header row's second column onwards, 'inputTable's first column taken
            foreach (DataRow inRow in inputTable.Rows)
            {
                String newColName = inRow[0].ToString();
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
                    String colValue = inputTable.Rows[cCount][rCount].ToString();

                    newRow[cCount + 1] = colValue;
                }
                outputTable.Rows.Add(newRow);
            }

            return outputTable;
        }

        /// <summary>
        /// Refreshes each chosen line's value with its connection string and drops entries for
        /// lines no longer in Lines. It then delegates the thematic model as a SelectData request
        /// that expects a DataSet. For any other command, the empty CmdDelReturn created here is
        /// returned.
        /// </summary>
        private async Task<CmdDelReturn> Load(String lineName = "")
        {
            var del = new CmdDelReturn();
            for (int index = 0; index < SelectedViewModel.Lines.Count; index++)
            {
                var line = SelectedViewModel.Lines[index];
                if (Lines.Any(i => i.Name == line.Key))
                {
                    FMLineViewModel l = Lines.Where(i => i.Name == line.Key).First();
                    line.ObjectValue = l.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
                }
                else
                {
                    RemoveFromLines(line.Key);
                    // Removal shifts later entries down one place, so the index steps back to
                    // revisit the same slot. With keys A, B, C and B missing, removing B at index
                    // 1 moves C to index 1, and C is checked next.
                    index--;
                }
            }

            // Only SelectData triggers a request; ExecuteAction always sets this command before
            // starting a load.
            if (SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
            {
                // The return type is set to DataTable before each delegation.
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;

                del = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace,
                          SerializationType.Custom, typeof(DataSet), true);
            }

            return del;
        }

        /// <summary>
        /// First cancels a running command, then writes the selections, then detaches the worker
        /// handlers so a later completion no longer reaches this view model.
        /// </summary>
        public override void OnClosing()
        {            
            if (CancelEnabled)
            {
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);                
            }

            if (ViewModelCollection != null)
            {
                // The written selections become their backup only when AutomaticChangePersistence is true.
                ViewModelCollection.Serialize(this.ConfigurationParameters.AutomaticChangePersistence == true ? ThematicModelSerialization.SetBackup : ThematicModelSerialization.None);
            }

            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        /// <summary>
        /// Runs the selected query; it does nothing when no selection exists or the worker is busy.
        /// The selection check, the empty-lines check and the new-tab option can each end it before
        /// the worker starts.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel != null && !BgWorker.IsBusy)
            {
                {
                    // The command is set before the check and stays set, so the completion handler
                    // knows to render the result.
                    SelectedViewModel.SelectedCommand = WebApiCommand.SelectData;
                    {
                        KeyValueObject keyValue = SelectedViewModel.CheckSelection();
                        // When the selection has a problem, CheckSelection puts a message type in
                        // ObjectValue and the message text in Key.
                        if (keyValue.ObjectValue is eType message)
                        {
                            MessageBoxType messageBoxType = MessageBoxType.Ok;
                            if (message == eType.Warning)
                            {
                                messageBoxType = MessageBoxType.OkCancel;
                            }
                            SortedList<String, object> values = new SortedList<String, object> {
                                { "Msg", keyValue.Key } ,
                                { "MsgType", message },
                                { "MsgBoxType", messageBoxType } };
                            messageWindowFactory.CreateNewWindow(values);

                            // An Ok box, used for any type other than Warning, always ends the
                            // run. An OkCancel warning ends it only when the user cancels.
                            if (messageWindowFactory.IsCancel || messageBoxType == MessageBoxType.Ok) return;
                        }

                        // A selection with no lines never starts a load.
                        if (SelectedViewModel.Lines.Count == 0)
                        {
                            SortedList<String, object> values = new SortedList<String, object> {
                                { "Msg", "Please select at least 1 line." } ,
                                { "MsgType", eType.Warning },
                                { "MsgBoxType", MessageBoxType.OkCancel } };
                            messageWindowFactory.CreateNewWindow(values);
                            return;
                        }
                                                                                                                        
                        // Opening in a new tab hands the selection to another tab and skips the
                        // local load.
                        if (IsOpenInNewTab)
                        {
                            Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.DatabaseMonitoring);
                            return;
                        }

                        BgwOperation = BackgoundWorkerOperation.LoadData;
                        BgWorker.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Swaps in the localized tab title but keeps any suffix starting at the first opening
        /// parenthesis. A title of Monitoring (2) becomes the translated title, a space and (2).
        /// </summary>
        public override void UpdateLanguage()
        {
            String displayName = LangResources.LangResources.Tab_DatabaseMonitoringContainer;

            if (DisplayName.Contains('('))
            {
                displayName = displayName + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
            }
            DisplayName = displayName;
        }

        /// <summary>
        /// Routes change notifications from lines and selections. A line's IsSelected adds it to or
        /// removes it from the selected model's Lines. A selection's Update set to true redraws
        /// Table from the cached Data. IsFavourite re-announces SelectedViewModel so bound views
        /// refresh. Any other property is ignored.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FMLineViewModel lineViewModel)
            {
                if (e.PropertyName == nameof(FMLineViewModel.IsSelected))
                {
                    if (lineViewModel.IsSelected)
                    {
                        AddToLines(lineViewModel.Name);
                    }
                    else
                    {
                        RemoveFromLines(lineViewModel.Name);
                    }
                    return;
                }
            }
            else if (sender is DatabaseMonitoringViewModel dbMonitoringModel)
            {
                if (e.PropertyName == nameof(DatabaseMonitoringViewModel.Update))
                {
                    if (dbMonitoringModel.Update == true)
                    {
                        LoadDynamicReport(Data);
                        return;
                    }
                }
                else if (e.PropertyName == nameof(DatabaseMonitoringViewModel.IsFavourite))
                {
                    OnPropertyChanged(nameof(SelectedViewModel));
                    return;
                }
            }
            
        }

        /// <summary>
        /// Runs on the worker thread. IsBusy is already true here, so Start is disabled and Cancel
        /// is enabled for the duration.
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

        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsBusy is already false when completion is raised, so Start is enabled again and
            // Cancel disabled. This is also what lets ExecuteAction below start a new run.
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // An error is reported with a text that CheckErrorMessage picks from the operation
            // name and the message, and no result is used.
            if (e.Error != null)
            {
                String msg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out eType msgType);
                SortedList<String, object> values = new SortedList<String, object> {
                            { "Msg", msg } ,
                            { "MsgType", msgType },
                            { "MsgBoxType",  MessageBoxType.Ok } };
                messageWindowFactory.CreateNewWindow(values);
                return;
            }

            if (!e.Cancelled)
            {

                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    // A result of any other type leaves the view model without a container or
                    // selection.
                    if (e.Result is ContainerViewModel viewModelContainer)
                    {
                        ViewModelCollection = viewModelContainer;
                        SelectedViewModel = (DatabaseMonitoringViewModel)Utility.
                            PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged);
                        // A transferred model with its load flag always runs at once. Without a
                        // transferred model, the query runs only when LoadLastQuery is on and the
                        // chosen selection is the stored-last one or is marked to be triggered.
                        if (TransferedViewModel != null & TransferedLoadData)
                        {
                            ExecuteAction();
                        }
                        else if (TransferedViewModel == null && ConfigurationParameters.LoadLastQuery 
                            && (SelectedViewModel.IsStoredLast || SelectedViewModel.ToBeTriggered))
                        {                            
                            ExecuteAction();
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    if (SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
                    {
                        // A null or non-DataSet result is stored as null, and LoadDynamicReport
                        // then leaves Table unchanged.
                        Data = e.Result as DataSet;
                        LoadDynamicReport(Data);
                    }
                }
            }
        }

        /// <summary>
        /// Blocks the worker thread on Load until the delegation finishes, then passes its value to
        /// the completion handler as a DataSet, or null.
        /// </summary>
        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            if (SelectedViewModel.SelectedCommand == WebApiCommand.SelectData)
            {
                Object obj = this.Load().Result.GetValue();
                e.Result = obj as DataSet;
            }

        }

        /// <summary>
        /// Runs on the worker thread and creates a container for all lines. It adds a default model
        /// named Default on a wildcard line. Every thematic view model then gets that line, is
        /// initialized with an empty DataSet and is subscribed to OnViewModelPropertyChanged. The
        /// container is returned through e.Result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            var modelContainer = ContainerModel.Create("DatabaseMonitoringContainerViewModel", AppWorkspace.ObjectSerializerContext);
            modelContainer.Initialize("*");
            var viewModelContainer = new ContainerViewModel(modelContainer, "*");

            FMLine fmLine = new FMLine("*", true);

            //CraeteModel
            Utility.CreateDefaultModel(viewModelContainer, "Default", ThematicModelType.DatabaseMonitoring, fmLine, "");

            //Initializes Model and viewModel. Returns ViewModel for Display
            foreach (var viewModel in viewModelContainer.ThematicViewModels)
            {
                viewModel.Line = fmLine;
                viewModel.Initialize(new DataSet());

                viewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            e.Result = viewModelContainer;
        }
    }
}
