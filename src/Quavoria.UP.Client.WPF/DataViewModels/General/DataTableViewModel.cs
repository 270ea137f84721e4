/*
 * Presents a table loaded from the server as a sortable, filterable grid, and sends inserts,
 * deletes, single-cell edits and whole-column value changes back as server commands. Each request
 * is made by setting parameters on the thematic view model's ThematicModel and passing it to
 * CommandDelegation.Delegate, and it runs as one step of a single BackgroundWorker. The completion
 * handler reads BgwOperation to decide what the result means and often starts the next step. An
 * update goes from a DML preview, through the user's confirmation, to the update and then a local
 * rewrite of the view. Per-column view state and id/name query objects hold the filter values that
 * become the values to set and the server-side where conditions.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WebApi;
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
    /// <summary>
    /// Every method that starts the worker first checks IsBusy and drops the request with a message
    /// when it is busy. The exceptions are DataTable_ColumnChanged, which drops the edit silently,
    /// and the completion handler, which starts follow-up steps directly. So at most one request
    /// runs at a time.
    /// </summary>
    public class DataTableViewModel : ViewModelBase
    {
        private readonly string DbConnectionString;
        /// <summary>
        /// Passed unchanged to every CommandDelegation.Delegate call. It is not interpreted here.
        /// </summary>
        private readonly bool LocalOrService;
        private readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// Read only in Initialize, where IdNameTableList loads its values from it.
        /// </summary>
        private readonly DataSet IdNameTableDataSet;
        private readonly FMLine SelectedLine;
        /// <summary>
        /// Fixed at construction. It is the only condition in SetValueCommand's CanExecute.
        /// </summary>
        private readonly bool IsEditEnabled;

        /// <summary>
        /// Replaced by each public load, insert, delete or selection call. All server requests are
        /// built on its ThematicModel, so the model is shared state between consecutive requests.
        /// </summary>
        private ThematicViewModel _thematicViewModel;
        /// <summary>
        /// baseTable holds the last table received. DView wraps it and carries the current Sort and
        /// RowFilter strings.
        /// </summary>
        private DataTable baseTable = new DataTable();
        private DataView dView = new DataView();

        public DataView DView
        {
            get { return dView; }
            set
            {
                // The check compares references, so assigning any new DataView raises the
                // notification, even one over the same table.
                if (value == dView)
                    return;

                dView = value;
                OnPropertyChanged("DView");
            }
        }

        /// <summary>
        /// Replaced after an UpdateSelection or GetDistinctColumnValues step. The private setter
        /// raises no PropertyChanged, so consumers learn of new data through the
        /// "DistinctColumnsUpdated" callback.
        /// </summary>
        public DataSet DistinctColumnSet { get; private set; } = new DataSet();

        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        /// <summary>
        /// Holds per-column sort, filter and uniqueness state keyed by column name. It produces the
        /// Sort and RowFilter strings applied to DView.
        /// </summary>
        private PersistedDataViewStateModelCollection dataViewStateCollection = new PersistedDataViewStateModelCollection();
        /// <summary>
        /// Maps a column name to its menu commands, filled by InitializeCollections. Primary key
        /// columns never get an entry.
        /// </summary>
        private SortedList<string, CommandViewModelCollection> commandCollection = new SortedList<string, CommandViewModelCollection>();
        private IdNameTableCollectionViewModel idNameTableList = new IdNameTableCollectionViewModel();

        private RelayCommand _setValueCommand;
        private RelayCommand _sortAscendingCommand;
        private RelayCommand _sortDescendingCommand;
        private RelayCommand _sortClearCommand;
        private RelayCommand _filterCommand;
        private RelayCommand _filterClearCommand;
        private RelayCommand _enterCommand;
        /// <summary>
        /// This is an index into the sorted and filtered DView, not into baseTable. Insert treats
        /// any negative value as no selection.
        /// </summary>
        private int selectedIndex;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                    return;

                selectedIndex = value;
                OnPropertyChanged("SelectedIndex");
            }
        }

        /// <summary>
        /// ColumnToEdit, ValueToSet and UpdateRow carry one edit across several worker steps:
        /// check, update and view rewrite. The completion handler clears them after the
        /// UpdateDataView step.
        /// </summary>
        string ColumnToEdit;
        object ValueToSet;
        DatabaseRow UpdateRow;
        /// <summary>
        /// Holds the step the worker is running or has just finished. It is set right before each
        /// RunWorkerAsync and read by both Bgw_DoWork and Bgw_RunWorkerCompleted.
        /// </summary>
        BackgoundWorkerOperation BgwOperation;

        string message;
        public string Message
        {
            get { return message; }
            set
            {
                if (value == message)
                    return;

                message = value;
                OnPropertyChanged("Message");
            }
        }

        bool startEnabled = true;
        bool cancelEnabled = false;
        bool isSelected;
        /// <summary>
        /// Set to true when the user accepts an update preview, and cleared when that cycle ends or
        /// a step fails. While it is true, DataTable_ColumnChanged ignores edits and UpdateData
        /// builds UpdateRow from the id/name selections.
        /// </summary>
        bool updateWholeColumn;
        /// <summary>
        /// Only stored for binding. The value sent to the server is the worker argument given in
        /// LoadData.
        /// </summary>
        bool loadSchemaOnly;

        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled)
                    return;

                startEnabled = value;
                OnPropertyChanged("StartEnabled");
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
                OnPropertyChanged("CancelEnabled");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Unlike the other setters, this one raises PropertyChanged on every assignment,
                // even when the value is unchanged.
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool UpdateWholeColumn
        {
            get { return updateWholeColumn; }
            set
            {
                if (value == updateWholeColumn)
                    return;

                updateWholeColumn = value;
                OnPropertyChanged("UpdateWholeColumn");
            }
        }

        public bool LoadSchemaOnly
        {
            get { return loadSchemaOnly; }
            set
            {
                if (value == loadSchemaOnly)
                    return;

                loadSchemaOnly = value;
                OnPropertyChanged("LoadSchemaOnly");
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
            set
            {
                commandCollection = value;
                OnPropertyChanged("CommandCollection");
            }
        }

        public IdNameTableCollectionViewModel IdNameTableList
        {
            get { return idNameTableList; }
            set
            {
                idNameTableList = value;
                OnPropertyChanged("IdNameTableList");
            }
        }

        public ICommand SetValueCommand
        {
            // Each command is created on first access and cached. Every command's parameter must
            // be the column name, which is read through ToString.
            get
            {
                if (_setValueCommand == null)
                    _setValueCommand = new RelayCommand(
                        
                        param => this.SetValue(param.ToString()),
                        param => IsEditEnabled);

                return _setValueCommand;
            }
        }

        public ICommand SortAscendingCommand
        {
            get
            {
                if (_sortAscendingCommand == null)
                    _sortAscendingCommand = new RelayCommand(param => this.Sort(param.ToString(), ListSortDirection.Ascending));

                return _sortAscendingCommand;
            }
        }

        public ICommand SortDescendingCommand
        {
            get
            {
                if (_sortDescendingCommand == null)
                    _sortDescendingCommand = new RelayCommand(param => this.Sort(param.ToString(), ListSortDirection.Descending));

                return _sortDescendingCommand;
            }
        }

        public ICommand SortClearCommand
        {
            get
            {
                // Clearing reuses Sort with the clear flag set. The Descending direction is passed
                // along with it.
                if (_sortClearCommand == null)
                    _sortClearCommand = new RelayCommand(param => this.Sort(param.ToString(), ListSortDirection.Descending, true));

                return _sortClearCommand;
            }
        }

        public ICommand FilterCommand
        {
            get
            {
                // The lambda reads IdNameTableList.IdNameTableCollection each time it runs, so it
                // always uses the current list rather than the one present when the command was
                // created.
                if (_filterCommand == null)
                    _filterCommand = new RelayCommand(param => this.Filter(
                        param.ToString(), IdNameTableList.IdNameTableCollection));

                return _filterCommand;
            }
        }

        public ICommand FilterClearCommand
        {
            get
            {
                if (_filterClearCommand == null)
                    _filterClearCommand = new RelayCommand(param => this.Filter(param.ToString(), IdNameTableList.IdNameTableCollection, true));

                return _filterClearCommand;
            }
        }

        public ICommand EnterCommand
        {
            get
            {
                // Runs the command collection registered for the given column. Unknown column
                // names are ignored by ExecuteCommand.
                if (_enterCommand == null)
                    _enterCommand = new RelayCommand(param => this.ExecuteCommand(param.ToString()));

                return _enterCommand;
            }
        }

        public string ViewModelName
        {
            // Returns the runtime type name, so a derived class reports its own name. Initialize
            // passes it as the key to IdNameTableList.Initialize.
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Stores the dependencies and wires the worker once. The constructor starts no worker step
        /// itself.
        /// </summary>
        public DataTableViewModel(ThematicViewModel viewModel, bool localOrService, CommonAppWorkspace commonAppWorkspace, DataSet idNameTableDataSet, string dbConnectionString, FMLine selectedLine, bool isEditEnabled = true)
        {
            DbConnectionString = dbConnectionString;
            LocalOrService = localOrService;
            AppWorkspace = commonAppWorkspace;
            IdNameTableDataSet = idNameTableDataSet;
            SelectedLine = selectedLine;
            IsEditEnabled = isEditEnabled;

            _thematicViewModel = viewModel;

            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            // A cancelled run skips all result handling in Bgw_RunWorkerCompleted and only resets
            // the button states.
            BgWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Turns a single grid cell edit into an UpdateDataTable step. UpdateRow holds just the
        /// edited column and its proposed value. The full row goes as the worker argument and
        /// reaches UpdateData as "SingleRow". UpdateWholeColumn is false here, so the completion
        /// handler does not rewrite the view afterwards.
        /// </summary>
        void DataTable_ColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            // Skips edits that UpdateDataViewBGW makes during a whole-column cycle, and any edit
            // made while a request is running. Such edits stay local and are not sent to the
            // server.
            if (UpdateWholeColumn || BgWorker.IsBusy)
                return;

            ColumnToEdit = e.Column.ColumnName;
            ValueToSet = e.ProposedValue;
            DatabaseRow row2Edit = ConvertDataRow(e.Row);
            UpdateRow = new DatabaseRow(new object[] { ValueToSet }, new List<string> { ColumnToEdit });
            this.BgwOperation = BackgoundWorkerOperation.UpdateDataTable;
            BgWorker.RunWorkerAsync(row2Edit);
        }

        /// <summary>
        /// Builds the column menus and view states from baseTable's columns. It runs on every load,
        /// after baseTable has been replaced.
        /// </summary>
        void InitializeCollections()
        {
            foreach (DataColumn dataColumn in baseTable.Columns)
            {
                ObservableCollection<CommandViewModel> commands;
                string columnName = dataColumn.ColumnName;
                bool isUniqueIndexColumn = false;
                bool isPrimaryKeyColumn = false;

                // The two keys are read from the column's extended properties and cast to bool, so
                // their values must be booleans. A column without them counts as neither unique
                // nor primary key.
                if (dataColumn.ExtendedProperties.Count > 0)
                {
                    var enumerator = dataColumn.ExtendedProperties.GetEnumerator();
                    enumerator.Reset();

                    while (enumerator.MoveNext())
                    {
                        if (enumerator.Entry.Key.ToString() == "IsUniqueIndexColumn")
                            isUniqueIndexColumn = (bool)enumerator.Entry.Value;

                        if (enumerator.Entry.Key.ToString() == "IsPrimaryKeyColumn")
                            isPrimaryKeyColumn = (bool)enumerator.Entry.Value;
                    }
                }

                // Primary key columns get no menu and no view state, so these commands can't set,
                // sort or filter them.
                if (isPrimaryKeyColumn)
                    continue;

                // Ids 0 to 5 are what UpdateLanguage switches on to rename the commands. Set Value
                // receives !isUniqueIndexColumn, so it gets false for unique-index columns, while
                // the other five always get true.
                commands = new ObservableCollection<CommandViewModel>
                {
                    new CommandViewModel(LangResources.LangResources.DataTableViewModel_SetValue, 0, SetValueCommand, !isUniqueIndexColumn,columnName),
                    new CommandViewModel(LangResources.LangResources.DataTableViewModel_SortAscending, 1, SortAscendingCommand, true,columnName),
                    new CommandViewModel(LangResources.LangResources.DataTableViewModel_SortDescending, 2, SortDescendingCommand, true,columnName),
                    new CommandViewModel(LangResources.LangResources.DataTableViewModel_SortClear, 3, SortClearCommand, true,columnName),
                    new CommandViewModel(LangResources.LangResources.DataTableViewModel_Filter, 4, FilterCommand, true,columnName),
                    new CommandViewModel(LangResources.LangResources.DataTableViewModel_FilterClear, 5, FilterClearCommand, true,columnName)
                };

                CommandViewModelCollection cmdViewModelCollection = new CommandViewModelCollection(columnName, commands);

                // The ContainsKey guards mean a reload keeps a column's first menu and state,
                // including its sort and filter. Entries for columns missing from a new table also
                // remain.
                if (!CommandCollection.ContainsKey(columnName))
                    CommandCollection.Add(columnName, cmdViewModelCollection);

                if (!DataViewStateCollection.ContainsKey(columnName))
                {
                    var viewModel = new PersistedDataViewStateModel(columnName, isUniqueIndexColumn, 0, false,
                        ListSortDirection.Ascending, null, false);
                    // Only newly created states are hooked, so each state has exactly one handler
                    // even after many reloads.
                    viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
                    DataViewStateCollection.Add(viewModel);
                }
            }
        }

        private void ExecuteCommand(string columnName)
        {
            if (CommandCollection.ContainsKey(columnName))
                CommandCollection[columnName].ExecuteCommand(columnName);
        }

        /// <summary>
        /// Besides checking, this sets ValueToSet as a side effect. For an id/name column the value
        /// comes from the query object's selection, which must pass VerifySelection (one entry
        /// besides the wildcard, per its message), and it is stored as the column's filter value.
        /// For other columns the stored filter value is used; for example, a filter value of 5
        /// becomes ValueToSet 5. The value must then be non-null and match the baseTable column's
        /// data type.
        /// </summary>
        private bool CheckValidity(string columnName)
        {
            if (_thematicViewModel == null)
            {
                Project.UiMessage.Display("The SelectedViewModel is null. Therefore any value change will not be saved to the database. Action will be aborted.", UiMessage.eType.Error);
                return false;
            }

            if (String.IsNullOrEmpty(columnName))
            {
                Project.UiMessage.Display("The column name was not passed as an argument to the function!", UiMessage.eType.Error);
                return false;
            }

            if (IdNameTableList.ContainsQueryObject(columnName))
            {
                QueryObject queryObject = IdNameTableList.GetQueryObjectByKey(columnName);

                if (!queryObject.VerifySelection())
                {
                    UiMessage.Display("Please select only 1 entry (excluding the wildcard)!", UiMessage.eType.Error);
                    return false;
                }

                this.ValueToSet = queryObject.GetSelectedValue();
                DataViewStateCollection.SetFilterValue(columnName, ValueToSet);
            }
            else
                this.ValueToSet = DataViewStateCollection.GetFilterValue(columnName);

            if (this.ValueToSet == null)
            {
                Project.UiMessage.Display($"{LangResources.LangResources.General_SetValueInfo} for column '{columnName}'", UiMessage.eType.Error);
                return false;
            }

            if (!Utility.CheckIfDataTypesMatch(ValueToSet, baseTable.Columns[columnName].DataType))
            {
                Project.UiMessage.Display(LangResources.LangResources.General_DataTypesNotMatching, UiMessage.eType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts the confirm-then-update flow. The server first generates the DML for preview
        /// (CheckDMLOperation), and the update only runs after the user accepts it. If the worker
        /// is busy the request is dropped with an info message.
        /// </summary>
        private void SetValue(string columnName)
        {
            if (BgWorker.IsBusy)
            {
                Project.UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
                return;
            }

            if (!this.CheckValidity(columnName))
                return;

            // ColumnToEdit is set only after validation succeeds. CheckDmlOperation and later
            // UpdateData build UpdateRow for this column.
            this.ColumnToEdit = columnName;
            // Active grid filters are copied into the thematic model before the preview request,
            // so the server-side query narrows to the filtered rows.
            this.TransferRowFilterToQueryObjectCollection();
            this.BgwOperation = BackgoundWorkerOperation.CheckDMLOperation;
            this.BgWorker.RunWorkerAsync(SqlCommandType.Update);
        }

        /// <summary>
        /// DataViewStateCollection builds the full sort string from all column states. Assigning it
        /// re-sorts DView in place without reloading.
        /// </summary>
        private void Sort(string columnName, ListSortDirection sortDirection, bool clearSorting = false)
        {
            this.DView.Sort = DataViewStateCollection.Sort(columnName, sortDirection, clearSorting);
        }

        /// <summary>
        /// Works like Sort, with the RowFilter string produced by the column states from the filter
        /// and the id/name collection.
        /// </summary>
        private void Filter(string columnName, IdNameTableCollection idNameTableCollection, bool clearFiltering = false)
        {
            this.DView.RowFilter = DataViewStateCollection.Filter(columnName, idNameTableCollection, clearFiltering);
        }

        /// <summary>
        /// For each filtered column, an id/name column's query object is merged into the thematic
        /// model. An existing one receives the values through TransferValues; otherwise the object
        /// is added. Any other column becomes an additional where condition carrying its filter
        /// value.
        /// </summary>
        private void TransferRowFilterToQueryObjectCollection()
        {
            foreach (var filteredItem in DataViewStateCollection.Collection.Where(i => i.IsFiltered))
            {
                if (IdNameTableList.ContainsQueryObject(filteredItem.ColumnName))
                {
                    QueryObject qObject = IdNameTableList.GetQueryObjectByKey(filteredItem.ColumnName);

                    if (_thematicViewModel.ContainsQueryObject(filteredItem.ColumnName))
                        _thematicViewModel.GetQueryObjectByKey(filteredItem.ColumnName).TransferValues(qObject);
                    else
                        _thematicViewModel.ThematicModel.QueryObjectList.AddToList(qObject);
                }
                else
                    _thematicViewModel.ThematicModel.QueryObjectList.SqlAdditionalWhereConditions.Add(new AdditionalWhereCondition(filteredItem.ColumnName, filteredItem.FilterValue, true));
            }
        }

        /// <summary>
        /// Tags id/name columns with extended properties before the table is adopted.
        /// "MultiSelection" mirrors the query object's flag. "Referenced2Table" is set to true only
        /// for database-sourced query objects, and it is written whether or not the key is already
        /// present.
        /// </summary>
        private void SetDataTable(DataTable dTable)
        {
            foreach (DataColumn dataColumn in dTable.Columns)
            {
                if (IdNameTableList.ContainsQueryObject(dataColumn.ColumnName))
                {
                    IdNameTableQueryObject idNameTableQueryObject = IdNameTableList.GetQueryObjectByKey(dataColumn.ColumnName) as IdNameTableQueryObject;

                    if (idNameTableQueryObject != null)
                    {
                        if (idNameTableQueryObject.MultiSelection)
                            dataColumn.ExtendedProperties.Add("MultiSelection", true);
                        else
                            dataColumn.ExtendedProperties.Add("MultiSelection", false);

                        if (idNameTableQueryObject.Source == QueryObjectSource.Database)
                        {
                            if (dataColumn.ExtendedProperties.ContainsKey("Referenced2Table"))
                                dataColumn.ExtendedProperties["Referenced2Table"] = true;
                            else
                                dataColumn.ExtendedProperties.Add("Referenced2Table", true);
                        }
                    }
                }
            }

            // Order matters. The command menus are built before ColumnChanged is hooked up, and a
            // new DataView is created last. The new view takes over the previous Sort and RowFilter
            // strings, as the kept column states still hold them.
            baseTable = dTable;
            this.InitializeCollections();
            baseTable.ColumnChanged += DataTable_ColumnChanged;
            DView = new DataView(baseTable, DView.RowFilter, DView.Sort, DataViewRowState.CurrentRows);
        }

        /// <summary>
        /// Copies every column's value and name in table column order, so Values[i] always belongs
        /// to ColumnNames[i]. For example, a row with columns Id and Name holding 3 and "A" gives
        /// values [3, "A"] and names ["Id", "Name"].
        /// </summary>
        private DatabaseRow ConvertDataRow(DataRow dataRow)
        {
            object[] values = new object[dataRow.Table.Columns.Count];
            List<string> columnNames = new List<string>();
            int index = 0;

            foreach (DataColumn dataColumn in dataRow.Table.Columns)
            {
                values[index] = dataRow[dataColumn.ColumnName];
                columnNames.Add(dataColumn.ColumnName);
                index++;
            }

            return new DatabaseRow(values, columnNames);
        }

        /// <summary>
        /// Prepares the id/name lists. The connection string and query target are set before
        /// Initialize, so the following calls see them. The calls then run in order: definitions
        /// from the thematic model, values from IdNameTableDataSet, view models, and restored
        /// settings. The thematic view model passed to the constructor must not be null.
        /// </summary>
        public void Initialize()
        {
            IdNameTableList.ParamDbConnectionString = DbConnectionString;
            IdNameTableList.QueryTarget = QuavoriaDbType.ParamDb;
            IdNameTableList.Initialize(ViewModelName, _thematicViewModel.ThematicModel.IdNameTableDefinitions);
            IdNameTableList.LoadFromDataSet(IdNameTableDataSet);
            IdNameTableList.CreateViewModels();
            IdNameTableList.RestoreSettings();
        }

        /// <summary>
        /// Stores the thematic view model for this and later requests, then runs a LoadData step. A
        /// true loadSchemaOnly reaches the server as the "LoadSchemaOnly" parameter.
        /// </summary>
        public void LoadData(ThematicViewModel thematicViewModel, bool loadSchemaOnly = false)
        {
            _thematicViewModel = thematicViewModel;
            this.LoadSchemaOnly = loadSchemaOnly;

            if (!BgWorker.IsBusy)
            {
                this.BgwOperation = BackgoundWorkerOperation.LoadData;
                this.BgWorker.RunWorkerAsync(loadSchemaOnly);
            }
            else
                Project.UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
        }

        /// <summary>
        /// Starts with an insert preview. The actual insert runs only after the user accepts it in
        /// the completion handler, and a full reload follows.
        /// </summary>
        public void InsertData(ThematicViewModel thematicViewModel)
        {
            _thematicViewModel = thematicViewModel;

            if (!BgWorker.IsBusy)
            {
                this.BgwOperation = BackgoundWorkerOperation.CheckDMLOperation;
                this.BgWorker.RunWorkerAsync(SqlCommandType.Insert);
            }
            else
                Project.UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
        }

        /// <summary>
        /// A declined login confirmation ends the call before the worker is checked. After the
        /// preview is accepted, the delete runs and its results are shown. Unlike insert, no reload
        /// follows.
        /// </summary>
        public void DeleteData(ThematicViewModel thematicViewModel)
        {
            _thematicViewModel = thematicViewModel;

            if (!Utility.OpenLogin(LangResources.LangResources.General_ConfirmDelete, "password"))
                return;

            if (!BgWorker.IsBusy)
            {
                this.BgwOperation = BackgoundWorkerOperation.CheckDMLOperation;
                this.BgWorker.RunWorkerAsync(SqlCommandType.Delete);
            }
            else
                Project.UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
        }

        /// <summary>
        /// Runs an UpdateSelection step. Its DataSet result replaces DistinctColumnSet, with no
        /// reload afterwards.
        /// </summary>
        public void UpdateSelection(ThematicViewModel thematicViewModel, bool includeWhere)
        {
            _thematicViewModel = thematicViewModel;

            if (!BgWorker.IsBusy)
            {
                this.BgwOperation = BackgoundWorkerOperation.UpdateSelection;
                this.BgWorker.RunWorkerAsync(includeWhere);
            }
            else
                Project.UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
        }

        /// <summary>
        /// Uses the same request as UpdateSelection. The difference is in the completion handler,
        /// which afterwards starts a schema-only LoadData.
        /// </summary>
        public void GetDistinctColumnValues(ThematicViewModel thematicViewModel, bool includeWhere)
        {
            _thematicViewModel = thematicViewModel;

            if (!BgWorker.IsBusy)
            {
                this.BgwOperation = BackgoundWorkerOperation.GetDistinctColumnValues;
                this.BgWorker.RunWorkerAsync(includeWhere);
            }
            else
                Project.UiMessage.Display("The background worker is currently processing another operation.", UiMessage.eType.Info);
        }

        /// <summary>
        /// Renames commands by the ids given in InitializeCollections. Ids outside 0 to 5 are left
        /// as they are.
        /// </summary>
        public void UpdateLanguage()
        {
            foreach (string key in CommandCollection.Keys)
            {
                foreach (CommandViewModel command in CommandCollection[key].Commands)
                {
                    switch (command.Id)
                    {
                        case 0: command.Name = LangResources.LangResources.DataTableViewModel_SetValue; break;
                        case 1: command.Name = LangResources.LangResources.DataTableViewModel_SortAscending; break;
                        case 2: command.Name = LangResources.LangResources.DataTableViewModel_SortDescending; break;
                        case 3: command.Name = LangResources.LangResources.DataTableViewModel_SortClear; break;
                        case 4: command.Name = LangResources.LangResources.DataTableViewModel_Filter; break;
                        case 5: command.Name = LangResources.LangResources.DataTableViewModel_FilterClear; break;
                    }
                }
            }

            IdNameTableList.UpdateLanguage();
        }

        /// <summary>
        /// Uses the UpdateSelection web command and expects a DataSet. That result becomes
        /// DistinctColumnSet.
        /// </summary>
        private async Task<CmdDelReturn> UpdateSelection(bool includeWherePart)
        {
            // Each request first calls SetDefaultValues4Properties(false) on the shared model and
            // then sets its own command and parameters.
            _thematicViewModel.SetDefaultValues4Properties(false);
            _thematicViewModel.SetValue("IncludeWherePart", includeWherePart);
            _thematicViewModel.SelectedCommand = WebApiCommand.UpdateSelection;

            return await CommandDelegation.Delegate(LocalOrService, _thematicViewModel.ThematicModel,
                AppWorkspace, SerializationType.Custom, typeof(DataSet), true);
        }

        /// <summary>
        /// Expects a DataTable. The Custom serialization matches UpdateSelection, while the DML
        /// requests below use Xml.
        /// </summary>
        private async Task<CmdDelReturn> LoadData(bool loadSchemaOnly)
        {
            _thematicViewModel.SetDefaultValues4Properties(false);
            _thematicViewModel.SetValue("LoadSchemaOnly", loadSchemaOnly);
            _thematicViewModel.SelectedCommand = WebApiCommand.SelectData;

            return await CommandDelegation.Delegate(LocalOrService, _thematicViewModel.ThematicModel,
                AppWorkspace, SerializationType.Custom, typeof(DataTable), true);
        }

        /// <summary>
        /// Serves two paths. A cell edit passes the edited row as singleRow and UpdateRow already
        /// holds one column. A whole-column update passes null and rebuilds UpdateRow from the
        /// id/name selections for ColumnToEdit.
        /// </summary>
        private async Task<CmdDelReturn> UpdateData(DatabaseRow singleRow)
        {
            _thematicViewModel.SetDefaultValues4Properties(false);
            _thematicViewModel.SelectedCommand = WebApiCommand.UpdateData;

            if (singleRow != null)
                _thematicViewModel.SetValue("SingleRow", singleRow);

            if (this.UpdateWholeColumn)
                this.UpdateRow = DataViewStateCollection.TransferIdNameTableCollectionToDataRow(IdNameTableList.IdNameTableCollection, this.ColumnToEdit);

            // UpdateRow is sent only when it names at least one column.
            if (UpdateRow.ColumnNames.Count != 0)
                _thematicViewModel.SetValue("UpdateRow", UpdateRow);

            return await CommandDelegation.Delegate(LocalOrService, _thematicViewModel.ThematicModel, 
                AppWorkspace, SerializationType.Xml, typeof(List<SqlCommandObject>), true);
        }

        /// <summary>
        /// The row to copy is the selected row of the sorted and filtered view. When nothing is
        /// selected or the view is empty, it is built from the id/name selections. SelectedIndex is
        /// read when this step runs, not when the preview ran.
        /// </summary>
        private async Task<CmdDelReturn> InsertData()
        {
            _thematicViewModel.SetDefaultValues4Properties(false);
            _thematicViewModel.SelectedCommand = WebApiCommand.InsertData;

            DatabaseRow row2Copy;

            // & evaluates both sides. The grid's row index is used against the sorted and filtered
            // DView.
            if ((this.SelectedIndex > -1) & (DView.Count != 0))
                row2Copy = ConvertDataRow(DView[this.SelectedIndex].Row);
            else
                row2Copy = DataViewStateCollection.TransferIdNameTableCollectionToDataRow(IdNameTableList.IdNameTableCollection);

            // An empty row is not sent.
            if (row2Copy.ColumnNames.Count != 0)
                _thematicViewModel.SetValue("Row2Copy", row2Copy);

            return await CommandDelegation.Delegate(LocalOrService, _thematicViewModel.ThematicModel, 
                AppWorkspace, SerializationType.Xml, typeof(List<SqlCommandObject>), true);
        }

        /// <summary>
        /// Only the command is set here. Which rows are affected depends on whatever the thematic
        /// model already holds.
        /// </summary>
        private async Task<CmdDelReturn> DeleteData()
        {
            _thematicViewModel.SetDefaultValues4Properties(false);
            _thematicViewModel.SelectedCommand = WebApiCommand.DeleteData;

            return await CommandDelegation.Delegate(LocalOrService, _thematicViewModel.ThematicModel, 
                AppWorkspace, SerializationType.Xml, typeof(List<SqlCommandObject>), true);
        }

        /// <summary>
        /// Requests a preview of the DML operations with the same parameters the real step will
        /// send, plus "CommandType". For any other command type no "CommandType" is set. The result
        /// list's first entry later decides which step follows.
        /// </summary>
        private async Task<CmdDelReturn> CheckDmlOperation(SqlCommandType commandType)
        {
            _thematicViewModel.SetDefaultValues4Properties(false);
            _thematicViewModel.SelectedCommand = WebApiCommand.CheckDmlOperation;

            if (commandType == SqlCommandType.Update)
            {
                // UpdateRow is rebuilt here, and again in UpdateData during the whole-column
                // cycle.
                this.UpdateRow = DataViewStateCollection.TransferIdNameTableCollectionToDataRow(IdNameTableList.IdNameTableCollection, this.ColumnToEdit);

                if (UpdateRow.ColumnNames.Count != 0)
                    _thematicViewModel.SetValue("UpdateRow", UpdateRow);

                _thematicViewModel.SetValue("CommandType", SqlCommandType.Update);
            }
            else if (commandType == SqlCommandType.Insert)
            {
                DatabaseRow row2Copy;

                if ((this.SelectedIndex > -1) & (DView.Count != 0))
                    row2Copy = ConvertDataRow(DView[this.SelectedIndex].Row);
                else
                    row2Copy = DataViewStateCollection.TransferIdNameTableCollectionToDataRow(IdNameTableList.IdNameTableCollection);

                if (row2Copy.ColumnNames.Count != 0)
                    _thematicViewModel.SetValue("Row2Copy", row2Copy);

                _thematicViewModel.SetValue("CommandType", SqlCommandType.Insert);
            }
            else if (commandType == SqlCommandType.Delete)
            {
                _thematicViewModel.SetValue("CommandType", SqlCommandType.Delete);
            }

            return await CommandDelegation.Delegate(LocalOrService, _thematicViewModel.ThematicModel, 
                AppWorkspace, SerializationType.Xml, typeof(List<SqlDmlOperation>), true);
        }

        /// <summary>
        /// Runs only while UpdateWholeColumn is true, so the edits made here do not trigger
        /// DataTable_ColumnChanged and a round trip per row. Only rows visible in DView are
        /// changed, matching the filtered set the server updated. The rows are changed on the UI
        /// thread through the dispatcher, since the grid is bound to DView.
        /// </summary>
        private void UpdateDataViewBGW(DoWorkEventArgs e)
        {
            // Dispatcher.Invoke blocks the worker thread until the UI thread has rewritten every
            // visible row, so the step completes only after the grid is updated.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (DataRowView rowView in DView)
                {
                    rowView.BeginEdit();

                    foreach (string columnName in UpdateRow.ColumnNames)
                    {
                        int dataTableIndex = baseTable.Columns.IndexOf(columnName);
                        int databaseRowColumnIndex = UpdateRow.ColumnNames.IndexOf(columnName);
                        DataColumn column = baseTable.Columns[dataTableIndex];

                        if (ValueToSet.Equals(true))
                            ValueToSet = 1;
                        else if (ValueToSet.Equals(false))
                            ValueToSet = 0;

                        // Each value is converted to the baseTable column's type. For example, a
                        // value of 5 held as Int64 becomes Int32 5 for an Int32 column.
                        rowView[columnName] = Convert.ChangeType(UpdateRow.Values[databaseRowColumnIndex], column.DataType);
                    }

                    rowView.EndEdit();
                }
            });
        }

        private void UpdateSelectionBGW(DoWorkEventArgs e)
        {
            // Blocking on .Result keeps the worker thread busy until the request finishes. An
            // exception reaches Bgw_RunWorkerCompleted as e.Error, wrapped in an
            // AggregateException.
            CmdDelReturn result = UpdateSelection((bool)e.Argument).Result;
            // The object from GetValue becomes e.Result. The completion handler type-checks it per
            // operation.
            e.Result = result.GetValue();
        }

        private void CheckDMLCommandBGW(DoWorkEventArgs e)
        {
            CmdDelReturn result = this.CheckDmlOperation((SqlCommandType)e.Argument).Result;
            e.Result = result.GetValue();
        }

        private void LoadFromDatabaseBGW(DoWorkEventArgs e)
        {
            CmdDelReturn result = this.LoadData((bool)e.Argument).Result;
            e.Result = result.GetValue();
        }

        /// <summary>
        /// e.Argument is the edited row for a cell edit. On the whole-column path it is the boxed
        /// false, which the as cast turns into null.
        /// </summary>
        private void UpdateDataTableBGW(DoWorkEventArgs e)
        {
            CmdDelReturn result = this.UpdateData(e.Argument as DatabaseRow).Result;
            e.Result = result.GetValue();
        }

        private void InsertIntoDataTableBGW(DoWorkEventArgs e)
        {
            CmdDelReturn result = this.InsertData().Result;
            e.Result = result.GetValue();
        }

        private void DeleteFromDataTableBGW(DoWorkEventArgs e)
        {
            CmdDelReturn result = this.DeleteData().Result;
            e.Result = result.GetValue();
        }

        /// <summary>
        /// Runs on the worker thread. IsBusy is true here, so Start is disabled and Cancel enabled,
        /// and these property changes are raised from that thread. The checks are independent ifs,
        /// but BgwOperation holds one value, so exactly one branch runs, or none for an unlisted
        /// value.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            this.StartEnabled = !BgWorker.IsBusy;
            this.CancelEnabled = BgWorker.IsBusy;

            if (this.BgwOperation == BackgoundWorkerOperation.LoadData)
                LoadFromDatabaseBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.UpdateDataTable)
                UpdateDataTableBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.UpdateDataView)
                UpdateDataViewBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.CheckDMLOperation)
                CheckDMLCommandBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.InsertIntoDataTable)
                InsertIntoDataTableBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.DeleteFromDataTable)
                DeleteFromDataTableBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.UpdateSelection)
                UpdateSelectionBGW(e);
            if (this.BgwOperation == BackgoundWorkerOperation.GetDistinctColumnValues)
                UpdateSelectionBGW(e);
        }

        /// <summary>
        /// Runs on the context that started the worker. IsBusy is already false, so the buttons are
        /// reset and the follow-up steps below can restart the same worker. The chains are: update
        /// preview, then update, then an optional view rewrite; insert preview, then insert, then
        /// reload; delete preview, then delete; distinct values, then schema-only reload.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.StartEnabled = !BgWorker.IsBusy;
            this.CancelEnabled = BgWorker.IsBusy;

            if (e.Error != null)
            {
                string msg = $"{LangResources.LangResources.General_BgwExceptionPart1} '{this.BgwOperation}' {LangResources.LangResources.General_BgwExceptionPart2}{LangResources.LangResources.General_AppLogDetails}";
                UiMessage.Display(msg, msg, UiMessage.eType.Fatal);
                // A failed step ends a whole-column cycle as well.
                this.UpdateWholeColumn = false;
            }
            else if (!e.Cancelled)
            {
                if (this.BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // A result that isn't a DataTable leaves the grid untouched, with no message.
                    DataTable dataTable = e.Result as DataTable;

                    if (dataTable != null)
                    {
                        SetDataTable(dataTable);

                        // The count is taken after the kept RowFilter is applied, so "no results"
                        // can also mean the filter hides every loaded row.
                        if (DView.Count == 0)
                            UiMessage.Display(LangResources.LangResources.ViewGeneral_SelectionNoResults, UiMessage.eType.Info);
                        else
                            UiMessage.Display(LangResources.LangResources.ViewGeneral_SelectionLoaded, UiMessage.eType.Info);
                    }
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.UpdateDataTable)
                {
                    List<SqlCommandObject> commandObjects = e.Result as List<SqlCommandObject>;

                    if (commandObjects != null)
                        Utility.ShowResultDialog(commandObjects);

                    // The local view is rewritten only for a whole-column update that the server
                    // reports as touching more than one row. A single-row cell edit already shows
                    // the value in the grid. Otherwise a whole-column cycle ends here.
                    if (this.UpdateWholeColumn && commandObjects != null && commandObjects.Count > 0 && commandObjects[0].Result > 1)
                    {
                        // For example, with commandObjects[0].Result of 12 the view rewrite runs.
                        // With 1 or 0 the flag is cleared instead.
                        this.BgwOperation = BackgoundWorkerOperation.UpdateDataView;
                        this.BgWorker.RunWorkerAsync();
                    }
                    else
                        this.UpdateWholeColumn = false;

                    // Raised after every UpdateDataTable step, also when commandObjects is null.
                    ApplicationCallback.CallDelegates("DataTableUpdated", new List<object> { commandObjects });
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.UpdateDataView)
                {
                    // After a view rewrite the cycle started by SetValue ends here. Clearing the
                    // flag and the edit fields lets DataTable_ColumnChanged react to single cell
                    // edits again.
                    if (this.UpdateWholeColumn)
                        this.UpdateWholeColumn = false;

                    this.ColumnToEdit = null;
                    this.ValueToSet = null;
                    this.UpdateRow = null;
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.CheckDMLOperation)
                {
                    // A non-list result, or Cancel in the dialog, ends here with no further step.
                    // UpdateWholeColumn stays false after a cancel.
                    if (e.Result is List<SqlDmlOperation> dmlOperations)
                    {
                        if (Utility.ShowResultDialog(dmlOperations) == MessageBoxResult.Cancel)
                            return;

                        if (dmlOperations.First().CommandType == SqlCommandType.Update)
                        {
                            // The flag is set before the step starts, so UpdateData rebuilds
                            // UpdateRow from the selections and any cell events raised meanwhile
                            // are ignored.
                            this.UpdateWholeColumn = true;
                            this.BgwOperation = BackgoundWorkerOperation.UpdateDataTable;
                            // This false becomes a null SingleRow in UpdateDataTableBGW.
                            this.BgWorker.RunWorkerAsync(false);
                        }
                        else if (dmlOperations.First().CommandType == SqlCommandType.Insert)
                        {
                            this.BgwOperation = BackgoundWorkerOperation.InsertIntoDataTable;
                            this.BgWorker.RunWorkerAsync();
                        }
                        else if (dmlOperations.First().CommandType == SqlCommandType.Delete)
                        {
                            this.BgwOperation = BackgoundWorkerOperation.DeleteFromDataTable;
                            this.BgWorker.RunWorkerAsync();
                        }
                    }
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.InsertIntoDataTable)
                {
                    if (e.Result is List<SqlCommandObject> commandObjects)
                        Utility.ShowResultDialog(commandObjects);

                    // The reload always follows the insert, even when the result isn't a list, so
                    // the grid shows the new row.
                    this.BgwOperation = BackgoundWorkerOperation.LoadData;
                    this.BgWorker.RunWorkerAsync(false);
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.DeleteFromDataTable)
                {
                    // The delete step ends with the result dialog. The grid keeps its current
                    // rows.
                    if (e.Result is List<SqlCommandObject> commandObjects)
                        Utility.ShowResultDialog(commandObjects);
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.GetDistinctColumnValues)
                {
                    if (e.Result is DataSet result)
                    {
                        DistinctColumnSet = result;

                        // Times the "DistinctColumnsUpdated" callbacks and writes the duration to
                        // the console.
                        DateTime timeNow = DateTime.Now;

                        ApplicationCallback.CallDelegates("DistinctColumnsUpdated", null);

                        DateTime timeStop = DateTime.Now;
                        Console.WriteLine(timeStop.Subtract(timeNow).TotalSeconds.ToString() + " Total Duration: After Update DistinctColumnValues");
                    }

                    // The reload passes true, so only the schema is requested after distinct
                    // values arrive.
                    this.BgwOperation = BackgoundWorkerOperation.LoadData;
                    this.BgWorker.RunWorkerAsync(true);
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.UpdateSelection)
                {
                    if (e.Result is DataSet result)
                    {
                        DistinctColumnSet = result;

                        DateTime timeNow = DateTime.Now;

                        ApplicationCallback.CallDelegates("DistinctColumnsUpdated", null);

                        Console.WriteLine(DateTime.Now.Subtract(timeNow).TotalSeconds.ToString() + " Total Duration: After Update Selection");
                    }
                }
            }
        }

        /// <summary>
        /// Keeps an id/name column's query object selection in step with its view state. When a
        /// state's FilterValue changes, the same value is set as the selection of the query object
        /// with that column name. Other properties and columns without a query object are ignored.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FilterValue")
            {
                PersistedDataViewStateModel viewModel = sender as PersistedDataViewStateModel;

                if (viewModel == null)
                    return;

                if (IdNameTableList.ContainsQueryObject(viewModel.ColumnName))
                    IdNameTableList.GetQueryObjectByKey(viewModel.ColumnName).SetSelectedValue(viewModel.FilterValue);
            }
        }
    }
}
