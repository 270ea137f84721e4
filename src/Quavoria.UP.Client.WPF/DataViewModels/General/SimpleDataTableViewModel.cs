/*
 * Loads one table of a thematic view model on a background worker, shows it as a bindable DataView
 * with sort commands for each column, and sends the user's row edits back. The public LoadData and
 * Save only set BgwOperation and start the worker when it is idle. Bgw_DoWork then blocks on the
 * async LoadData or SaveChanges, and Bgw_RunWorkerCompleted acts on the result. A loaded table
 * passes through SetDataTable, which accepts its changes, registers sort commands and sort state
 * for each non-identity column, and replaces DView. SaveChanges snapshots the changed rows in
 * savedRows, and after a successful save only rows unchanged since that snapshot are accepted.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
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
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class SimpleDataTableViewModel : ViewModelBase
    {
        /// <summary>
        /// Source table behind DView, replaced whole by SetDataTable on every successful load.
        /// </summary>
        private DataTable baseTable = new DataTable();
        /// <summary>
        /// Starts as an empty DataView with no Table, so before the first load CanAdd is true while
        /// CanSave and CanDelete are false.
        /// </summary>
        private DataView dView = new DataView();
        private readonly IWindowFactory messageWindowFactory;

        #region Construction

        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly DataSet IdNameTableDataSet;
        private readonly FMLine SelectedLine;
        private readonly bool IsEditEnabled;

        /// <summary>
        /// Replaced by the public LoadData, so DisplayName and the next load or save use the most
        /// recently passed thematic model.
        /// </summary>
        private ThematicViewModel _thematicViewModel;

        /// <summary>
        /// Index into DView, not into baseTable.Rows, because DeleteRow passes it straight to
        /// DView.Delete. It starts at 0, not -1.
        /// </summary>
        private int selectedIndex;
        private string message;

        public DataView DView
        {
            get { return dView; }
            set
            {
                if (value != dView)
                {
                    dView = value;
                    OnPropertyChanged("DView");
                }
            }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value != selectedIndex)
                {
                    selectedIndex = value;
                    OnPropertyChanged("SelectedIndex");
                }
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (value != message)
                {
                    message = value;
                    OnPropertyChanged("Message");
                }
            }
        }

        public PersistedDataViewStateModelCollection DataViewStateCollection
        {
            get { return dataViewStateCollection; }
            set
            {
                dataViewStateCollection = value;
                OnPropertyChanged("DataViewStateCollection");
            }
        }

        public SortedList<string, CommandViewModelCollection> CommandCollection
        {
            get { return commandCollection; }
            set { commandCollection = value; OnPropertyChanged("CommandCollection"); }
        }

        public IdNameTableCollectionViewModel IdNameTableList
        {
            get
            {
                return idNameTableList;
            }
            set
            {
                idNameTableList = value;
                OnPropertyChanged("IdNameTableList");
            }
        }
        /// <summary>
        /// Read through the current thematic model, so the name changes when LoadData swaps that
        /// model.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                return _thematicViewModel.DisplayName;
            }
        }

        // BackgroundWorker
        readonly BackgroundWorker BgWorker = new BackgroundWorker();
        /// <summary>
        /// Set only while the worker is idle, so Bgw_DoWork and Bgw_RunWorkerCompleted both read
        /// the operation that started the current run.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        /// <summary>
        /// Changed rows captured by SaveChanges. Each maps to a copy of its values, or to null for
        /// a deleted row, and is read back after a successful save to decide which rows to accept.
        /// </summary>
        private Dictionary<DataRow, object[]> savedRows = new Dictionary<DataRow, object[]>();

        /// <summary>
        /// Keyed by column name and never cleared, so columns from earlier loads keep their entries
        /// and a reloaded column keeps its first state.
        /// </summary>
        private PersistedDataViewStateModelCollection dataViewStateCollection = new PersistedDataViewStateModelCollection();
        private SortedList<string, CommandViewModelCollection> commandCollection = new SortedList<string, CommandViewModelCollection>();
        private IdNameTableCollectionViewModel idNameTableList = new IdNameTableCollectionViewModel();

        /// <summary>
        /// Stores the workspace and connection settings, wires the worker events before anything
        /// can start the worker, and fills the id-name tables from idNameTableDataSet. No table
        /// data is loaded until the public LoadData is called.
        /// </summary>
        public SimpleDataTableViewModel(ThematicViewModel viewModel, bool isLocal, CommonAppWorkspace commonAppWorkspace, DataSet idNameTableDataSet, string dbConnectionString, FMLine selectedLine, bool isEditEnabled = true)
        {
            DbConnectionString = dbConnectionString;
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            IdNameTableDataSet = idNameTableDataSet;
            SelectedLine = selectedLine;
            IsEditEnabled = isEditEnabled;
            _thematicViewModel = viewModel;
            messageWindowFactory = new MessageWindowFactory();

            BgWorker.DoWork += new DoWorkEventHandler(Bgw_DoWork);
            BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Bgw_RunWorkerCompleted);
            // A run that ends cancelled without an error skips all result handling in
            // Bgw_RunWorkerCompleted, apart from resetting the button flags.
            BgWorker.WorkerSupportsCancellation = true;

            Initialize();
        }
        #endregion
        #region Properties
        private bool startEnabled = true;
        public bool StartEnabled
        {
            get { return startEnabled; }
            set { if (value != startEnabled) { startEnabled = value; OnPropertyChanged("StartEnabled"); } }
        }
        private bool cancelEnabled;
        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set { if (value != cancelEnabled) { cancelEnabled = value; OnPropertyChanged("CancelEnabled"); } }
        }

        /// <summary>
        /// Checks only that DView exists, not that a table has been loaded.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (DView != null)
                    return true;
                else
                    return false;
            }
        }

        public bool CanDelete
        {
            get
            {
                // Rows.Count includes rows marked Deleted that are still pending save, so this can
                // stay true even when the view shows no rows.
                if (DView != null && DView.Table != null && SelectedIndex != -1 && DView.Table.Rows.Count != 0)
                    return true;
                else
                    return false;
            }
        }

        public bool CanSave
        {
            get
            {
                if (DView != null && DView.Table != null)
                    return true;
                else
                    return false;
            }
        }
        private ICommand _sortAscendingCommand;
        public ICommand SortAscendingCommand
        {
            get
            {
                if (_sortAscendingCommand == null)
                {
                    // The command parameter is the column name, and a null parameter makes
                    // ToString throw.
                    _sortAscendingCommand = new RelayCommand((param) => this.Sort(param.ToString(), ListSortDirection.Ascending, false));
                }

                return _sortAscendingCommand;
            }
        }

        private ICommand _sortDescendingCommand;
        public ICommand SortDescendingCommand
        {
            get
            {
                if (_sortDescendingCommand == null)
                {
                    _sortDescendingCommand = new RelayCommand((param) => this.Sort(param.ToString(), ListSortDirection.Descending, false));
                }

                return _sortDescendingCommand;
            }
        }

        private ICommand _sortClearCommand;
        public ICommand SortClearCommand
        {
            get
            {
                if (_sortClearCommand == null)
                {
                    // Uses the same Sort path as the two commands above, with the clear flag set
                    // to true.
                    _sortClearCommand = new RelayCommand((param) => this.Sort(param.ToString(), ListSortDirection.Descending, true));
                }

                return _sortClearCommand;
            }
        }

        private ICommand _enterCommand;
        public ICommand EnterCommand
        {
            get
            {
                if (_enterCommand == null)
                {
                    // Looks up the column's command collection by the parameter text; a column
                    // with no entry does nothing.
                    _enterCommand = new RelayCommand((param) => this.ExecuteCommand(param.ToString()));
                }

                return _enterCommand;
            }
        }

        private ICommand _addRowCommand;
        public ICommand AddRowCommand
        {
            get
            {
                if (_addRowCommand == null)
                    _addRowCommand = new RelayCommand(param => this.AddRow(), param => CanAdd);

                return _addRowCommand;
            }
        }

        private ICommand _deleteRowCommand;
        public ICommand DeleteRowCommand
        {
            get
            {
                if (_deleteRowCommand == null)
                    _deleteRowCommand = new RelayCommand(param => this.DeleteRow(), param => CanDelete);

                return _deleteRowCommand;
            }
        }

        private ICommand _saveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                    _saveCommand = new RelayCommand(param => this.Save(), param => CanSave);

                return _saveCommand;
            }
        }
        #endregion Properties

        #region Methods

        private void InitializeCollections()
        {
            // Each column's extended properties decide whether the column is skipped as an
            // identity column and whether its sort state is marked unique.
            foreach (DataColumn column in baseTable.Columns)
            {
                string name = column.ColumnName;
                bool isUnique = false;
                bool isPrimaryKey = false;
                bool isIdentity = false;
                if (column.ExtendedProperties.Count > 0)
                {
                    System.Collections.IDictionaryEnumerator enumerator = column.ExtendedProperties.GetEnumerator();
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        // These entries must hold bool values, because any other type makes the
                        // cast throw. Keys other than these three are ignored.
                        if (enumerator.Entry.Key.ToString() == "IsUniqueIndexColumn")
                            isUnique = (bool)enumerator.Entry.Value;
                        if (enumerator.Entry.Key.ToString() == "IsPrimaryKeyColumn")
                            isPrimaryKey = (bool)enumerator.Entry.Value;
                        if (enumerator.Entry.Key.ToString() == "IsIdentity")
                            isIdentity = (bool)enumerator.Entry.Value;
                    }
                }

                // Identity columns get no sort commands and no sort state, so ExecuteCommand finds
                // no entry for them.
                if (!isIdentity)
                {
                    // Comannds
                    ObservableCollection<CommandViewModel> commands = new ObservableCollection<CommandViewModel>()
                    {
                        new CommandViewModel(LangResources.LangResources.DataTableViewModel_SortAscending, 1, SortAscendingCommand, true, name),
                        new CommandViewModel(LangResources.LangResources.DataTableViewModel_SortDescending, 2, SortDescendingCommand, true, name),
                        new CommandViewModel(LangResources.LangResources.DataTableViewModel_SortClear, 3, SortClearCommand, true, name),
                    };

                    // The ids 1 to 3 given above are the ones UpdateLanguage maps back to the sort
                    // texts.
                    CommandViewModelCollection cmdViewModelCollection = new CommandViewModelCollection(name, commands);
                    // An existing key keeps its earlier collection, so a reload neither duplicates
                    // nor replaces a column's commands.
                    if (!CommandCollection.ContainsKey(name))
                        CommandCollection.Add(name, cmdViewModelCollection);

                    // New sort state takes isUnique from the column and fixed defaults for the
                    // rest, including Ascending.
                    if (!DataViewStateCollection.ContainsKey(name))
                    {
                        // PersistedDataViewState
                        PersistedDataViewStateModel currentDataViewState = new PersistedDataViewStateModel(name, isUnique, 0,
                            false, ListSortDirection.Ascending, null, false);
                        DataViewStateCollection.Add(currentDataViewState);
                    }
                }
            }
        }

        private void ExecuteCommand(string columnName)
        {
            if(CommandCollection.ContainsKey(columnName))
                CommandCollection[columnName].ExecuteCommand(columnName);
        }

        private void Sort(string columnName, ListSortDirection sortDirection, bool clearSorting = false)
        {
            // DataViewStateCollection.Sort builds the sort string, and assigning it replaces the
            // view's whole sort expression rather than adding to it.
            DView.Sort = DataViewStateCollection.Sort(columnName, sortDirection, clearSorting);
        }

        private void SetDataTable(DataTable dTable)
        {
            baseTable = dTable;
            // Marks every loaded row Unchanged, so only edits made after the load count as changes
            // for the next save.
            baseTable.AcceptChanges();
            InitializeCollections();
            // The new view raises DView's change notice so bindings pick it up. Any sort set on
            // the old view is not carried over, while DataViewStateCollection keeps its state.
            DView = new DataView(baseTable);
        }

        private void Initialize()
        {
            // The order matters: definitions are set first, then rows are read from the data set,
            // then view models are built from them, and RestoreSettings runs last on those view
            // models.
            IdNameTableList.Initialize(_thematicViewModel.DisplayName, _thematicViewModel.ThematicModel.IdNameTableDefinitions);
            IdNameTableList.LoadFromDataSet(IdNameTableDataSet);
            IdNameTableList.CreateViewModels();
            IdNameTableList.RestoreSettings();
        }

        public void LoadData(ThematicViewModel thematicViewModel)
        {
            _thematicViewModel = thematicViewModel;
            // When the worker is busy, the request is dropped with a notice and not queued,
            // although _thematicViewModel has already been replaced above.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.LoadData;
                BgWorker.RunWorkerAsync();
            }
            else
                UiMessage.Display(LangResources.LangResources.BackgroundWorker_Busy, UiMessage.eType.Info);
        }

        /// <summary>
        /// As with LoadData, a save requested while the worker runs is dropped with a notice and
        /// nothing is queued.
        /// </summary>
        public void Save()
        {
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.SaveDataTableChanges;
                BgWorker.RunWorkerAsync();
            }
            else
                UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
        }

        public void AddRow()
        {
            // AddNew creates a row view, and its DataRow joins the table once the edit is ended.
            // From then on it counts as Added for the next Save.
            DView.AddNew();
            Message = LangResources.LangResources.General_SaveRowInfo;
        }

        public void DeleteRow()
        {
            // Deleting an Added row removes it outright, so it never reaches savedRows. A loaded
            // row is only marked Deleted until a successful save accepts it.
            DView.Delete(SelectedIndex);
            Message = LangResources.LangResources.General_SaveRowInfo;
        }
        #endregion

        /// <summary>
        /// Renames commands in place from the current language resources, chosen by id. Ids outside
        /// 0 to 5 keep their names.
        /// </summary>
        public void UpdateLanguage()
        {
            foreach (string objName in CommandCollection.Keys)
            {
                foreach (CommandViewModel cmd in CommandCollection[objName].Commands)
                {
                    switch (cmd.Id)
                    {
                        case 0:
                            cmd.Name = LangResources.LangResources.DataTableViewModel_SetValue;
                            break;
                        case 1:
                            cmd.Name = LangResources.LangResources.DataTableViewModel_SortAscending;
                            break;
                        case 2:
                            cmd.Name = LangResources.LangResources.DataTableViewModel_SortDescending;
                            break;
                        case 3:
                            cmd.Name = LangResources.LangResources.DataTableViewModel_SortClear;
                            break;
                        case 4:
                            cmd.Name = LangResources.LangResources.DataTableViewModel_Filter;
                            break;
                        case 5:
                            cmd.Name = LangResources.LangResources.DataTableViewModel_FilterClear;
                            break;
                    }
                }
            }
        }

        private async Task<CmdDelReturn> LoadData()
        {
            // Only the connection string for the model's target database is set, built from the
            // selected line and the workspace's SQL Server host. Any other target leaves both
            // strings as they were.
            if (_thematicViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
                _thematicViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            else if (_thematicViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
                _thematicViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);

            // Set before the delegation call, which receives only the thematic model. SaveChanges
            // sets UpdateData through the same property.
            _thematicViewModel.SelectedCommand = WebApiCommand.SelectData;
            // The expected result type is DataTable, which matches the as-cast in
            // Bgw_RunWorkerCompleted.
            return await CommandDelegation.Delegate(IsLocal, _thematicViewModel.ThematicModel, AppWorkspace, SerializationType.Custom, typeof(DataTable));
        }

        private async Task<CmdDelReturn> SaveChanges()
        {
            _thematicViewModel.SelectedCommand = WebApiCommand.UpdateData;
            // Only the changed rows are sent under the "Rows" key, so the save payload stays
            // proportional to the edits rather than to the table size. The collected rows and
            // their values are kept, so that a successful save accepts only these.
            savedRows = DView.Table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Unchanged).ToDictionary(r => r, r => r.RowState == DataRowState.Deleted ? null : r.ItemArray);
            // Example: with two edited rows and one deleted row, savedRows holds three entries,
            // with the deleted one mapped to null, all captured before the request is sent.
            _thematicViewModel.SetValue("Rows", DView.Table.ConvertChangedRows());
            // The reply is expected as a bool, and Bgw_RunWorkerCompleted unboxes it directly.
            return await CommandDelegation.Delegate(IsLocal, _thematicViewModel.ThematicModel, AppWorkspace, default(SerializationType), typeof(bool));
        }

        #region Background worker

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread, where IsBusy is already true, so Start is disabled and
            // Cancel enabled for the whole run.
            StartEnabled = (!BgWorker.IsBusy);
            CancelEnabled = (BgWorker.IsBusy);

            // These are two separate checks, but each run sets only one operation, so only one
            // branch runs.
            if (BgwOperation == BackgoundWorkerOperation.LoadData)
            {
                LoadFromDatabaseBGW(e);
            }
            if (BgwOperation == BackgoundWorkerOperation.SaveDataTableChanges)
            {
                SaveChangesBGW(e);
            }
        }

        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsBusy is false by the time this handler runs, so the flags flip back to Start
            // enabled and Cancel disabled.
            StartEnabled = (!BgWorker.IsBusy);
            CancelEnabled = (BgWorker.IsBusy);

            // Exceptions thrown in DoWork arrive here, including the AggregateException raised by
            // blocking on a task's Result. The error is shown both as a status message and in a
            // message window.
            if (e.Error != null)
            {
                UiMessage.Display(e.Error.Message, e.Error.Message, UiMessage.eType.Error);
                SortedList<string, object> MsgBoxNParam = new SortedList<string, object>()
                {
                    { "Msg", e.Error.Message },
                    { "MsgType", UiMessage.eType.Error },
                    { "MsgBoxType",  MessageBoxType.Ok}
                };
                this.messageWindowFactory.CreateNewWindow(MsgBoxNParam);
            }
            else if (!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // A result that is not a DataTable is ignored, with no message.
                    DataTable dTable = e.Result as DataTable;
                    // The callback below passes the first table of the model's BaseTables, which
                    // must hold at least one table or First throws.
                    if (dTable != null)
                    {
                        SetDataTable(dTable);

                        // Counts the rows the new view shows, to choose between the no-results
                        // notice and the loaded notice.
                        if (DView.Count == 0)
                            UiMessage.Display(LangResources.LangResources.ViewGeneral_SelectionNoResults, UiMessage.eType.Info);
                        else
                            UiMessage.Display(LangResources.LangResources.ViewGeneral_SelectionLoaded, UiMessage.eType.Info);

                        // Send App-Callback
                        ApplicationCallback.CallDelegates("DataTableLoaded", _thematicViewModel.ThematicModel.BaseTables.Tables.First());
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.SaveDataTableChanges)
                {
                    // Unboxing needs a bool result; null or any other type throws here.
                    if ((bool)e.Result == true)
                    {
                        // AcceptChanges clears the Added, Modified and Deleted row states of the
                        // rows this save sent, so the next Save sends only rows edited after this
                        // point; a row edited or deleted again while the save ran stays pending. It
                        // runs only on a successful save, which keeps failed changes pending for a
                        // retry.
                        foreach (KeyValuePair<DataRow, object[]> savedRow in savedRows)
                        {
                            // Example: a row changed from 5 to 7 and saved, then changed to 9
                            // during the save, no longer matches its snapshot and stays Modified.
                            // A row captured as deleted (null) is accepted, which removes it from
                            // the table, and a row now Deleted or Detached is skipped.
                            if (savedRow.Value == null || (savedRow.Key.RowState != DataRowState.Deleted && savedRow.Key.RowState != DataRowState.Detached && savedRow.Key.ItemArray.SequenceEqual(savedRow.Value)))
                                savedRow.Key.AcceptChanges();
                        }
                        UiMessage.Display(LangResources.LangResources.General_DbChangesSuccess, UiMessage.eType.Info);
                        // Clears the pending-save note that AddRow and DeleteRow set.
                        Message = "";
                    }
                    else
                    {
                        // A false reply shows the failure text joined with the log hint, and
                        // Message keeps its pending note.
                        string msg = LangResources.LangResources.General_SaveChangesFailure + " " + LangResources.LangResources.General_AppLogDetails;
                        UiMessage.Display(msg, msg, UiMessage.eType.Error);
                    }

                    // Runs after both success and failure, passing the PalAdmin model's Rows to
                    // the listeners.
                    if (_thematicViewModel is PalAdminViewModel)
                    {
                        PalAdminViewModel palAdminModel = _thematicViewModel as PalAdminViewModel;
                        ApplicationCallback.CallDelegates("DataTableUpdated", palAdminModel.Rows);
                    }
                }
            }
        }

        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            // Blocks the worker thread until the async load finishes, so the worker stays busy for
            // the whole request.
            CmdDelReturn result = LoadData().Result;

            // GetValue(false) supplies the value that the completion handler reads as a DataTable.
            e.Result = result.GetValue(false);
        }

        private void SaveChangesBGW(DoWorkEventArgs e)
        {
            // Uses the same blocking pattern as the load. The bool it yields decides, in
            // Bgw_RunWorkerCompleted, whether the rows in savedRows are accepted.
            CmdDelReturn result = SaveChanges().Result;

            e.Result = result.GetValue(false);
        }

        #endregion
    }
}
