/*
 * Runs a two-pane admin tab in which a pick from the PalAdmin enum decides which database tables a
 * master pane (A) and a detail pane (B) show. The constructor lists the enum values, registers two
 * application callbacks and starts a BackgroundWorker that builds the PalAdminViewModels named
 * "ModelA" and "ModelB". When the worker completes, a SimpleDataTableViewModel is wrapped around
 * each one, and any enum pick made earlier is applied. Executing loads A. When the
 * "DataTableLoaded" callback names A's first base table, B loads, and selecting a row in A filters
 * B through a referenced column. The "DataTableUpdated" callback copies inserted rows into B's
 * id/name lists and into the shared configuration tables, and OnClosing unregisters the callbacks
 * and worker handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows.Input;

using System.Data;

using Quavoria.Project;

using Quavoria.UP.Base;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Client.WebApi;

using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.DataViewModels.General;

using Quavoria.UP.Mvvm.WPF.ViewModel;

using DataRowExtensions = Quavoria.UP.Base.Database.DataRowExtensions;

namespace Quavoria.UP.Client.WPF.ViewModel {
    public class PalAdminContainerViewModel : WorkspaceViewModel {
        #region Private Members
        /// <summary>
        /// Runs only the initialisation job. Both handlers read BgwOperation to find out which job
        /// is running, so that field has to be set before RunWorkerAsync.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();

        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly FMLine SelectedLine;
        private readonly bool IsEditEnabled;
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;
        /// <summary>
        /// Its IdNameTableCollection is indexed by SelectedLine.Name. That entry is handed to both
        /// table view models and is also appended to when OnDataTableUpdated sees inserts.
        /// </summary>
        private readonly ConfigurationParameterModel ConfigurationParameters;

        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _toggleLeftMenuCommand;

        private bool startEnabled = true;
        private bool isFilterMenuExpanded = true;
        /// <summary>
        /// Set by Initialize just before the worker starts, then read by Bgw_DoWork on the worker
        /// thread and by Bgw_RunWorkerCompleted afterwards.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        #endregion
        #region Properties
        public PalAdminViewModel ViewModelA {
            get => viewModelA;
            set {
                // Null is ignored, so once a view model has been assigned this property cannot be
                // cleared back to null.
                if (value == viewModelA || value == null) return;
                viewModelA = value;
                OnPropertyChanged("ViewModelA");
            }
        }
        private PalAdminViewModel viewModelA;

        public PalAdminViewModel ViewModelB {
            get => viewModelB;
            set {
                if (value == viewModelB || value == null) return;
                viewModelB = value;
                OnPropertyChanged("ViewModelB");
            }
        }
        private PalAdminViewModel viewModelB;

        public SimpleDataTableViewModel DTableViewModelA {
            get => dTableViewModelA;
            set {
                if (value == dTableViewModelA) return;
                dTableViewModelA = value;
                OnPropertyChanged("DTableViewModelA");
            }
        }
        private SimpleDataTableViewModel dTableViewModelA;

        public SimpleDataTableViewModel DTableViewModelB {
            get => dTableViewModelB;
            set {
                if (value == dTableViewModelB) return;
                dTableViewModelB = value;
                OnPropertyChanged("DTableViewModelB");
            }
        }
        private SimpleDataTableViewModel dTableViewModelB;
        /// <summary>
        /// Filled once by GetEnumValues in the constructor. Unlike the other setters, this one
        /// raises a change notification even when the same collection is assigned again.
        /// </summary>
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues {
            get => enumValues;
            set {
                enumValues = value;
                OnPropertyChanged("EnumValues");
            }
        }
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;

        /// <summary>
        /// The setter calls SwitchBaseTable before it stores the value. That method reads
        /// ViewModelA, ViewModelB and both table view models, so it is only called once the
        /// background initialisation has created all four; an earlier pick is applied when it
        /// completes. A null value is not filtered out here and is dereferenced for its EnumName.
        /// </summary>
        public LocalizedEnumWrapperViewModel SelectedEnum {
            get => selectedEnum;
            set {
                if (value == selectedEnum) return;

                if (ViewModelA != null && ViewModelB != null && DTableViewModelA != null && DTableViewModelB != null) {
                    SwitchBaseTable(value.EnumName);
                }
                selectedEnum = value;
                OnPropertyChanged("SelectedEnum");
            }
        }
        private LocalizedEnumWrapperViewModel selectedEnum;
        /// <summary>
        /// Uses the runtime type, so a derived class reports its own name rather than this one.
        /// </summary>
        public string ViewModelName => GetType().Name;
        public override string DisplayName {
            get => base.DisplayName;
            protected set {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion
        #region Constructor
        public PalAdminContainerViewModel(
            bool isLocal, 
            CommonAppWorkspace commonAppWorkspace,
            ConfigurationParameterModel configurationParameters,
            string tabDisplayName,
            string dbConnectionString, 
            FMLine selectedLine, 
            bool isEditEnabled = true,
            ThematicViewModel transferedViewModel = null,
            bool transferedLoadData = false,
            bool externalTrigger = false
        ) {
            TransferedViewModel = transferedViewModel;
            DbConnectionString = dbConnectionString;
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            ConfigurationParameters = configurationParameters;
            SelectedLine = selectedLine;
            IsEditEnabled = isEditEnabled;
            DisplayName = tabDisplayName;
            TransferedLoadData = transferedLoadData;
            ExternalTrigger = externalTrigger;

            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // The enum list and callback registration come before Initialize. The worker's
            // completion handler reads the fields assigned above, so they must all be set before
            // it starts.
            EnumValues = GetEnumValues();
            Register4Callbacks();
            Initialize();
        }
        #endregion

        #region Public Interface
        public bool StartEnabled {
            get => startEnabled;
            set {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }
        public bool CancelEnabled {
            get => cancelEnabled;
            set {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }
        private bool cancelEnabled;

        public bool IsHeaderExpanded {
            get => isHeaderExpanded;
            set {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                
                OnPropertyChanged("IsHeaderExpanded");
            }
        }
        private bool isHeaderExpanded;
        public bool IsFilterMenuExpanded {
            get => isFilterMenuExpanded;
            set {
                if (value == isFilterMenuExpanded) return;
                isFilterMenuExpanded = value;
                OnPropertyChanged("IsFilterMenuExpanded");
            }
        }
        /// <summary>
        /// StartEnabled is false while the worker runs, so executing stays blocked until
        /// initialisation finishes and an enum value has been picked.
        /// </summary>
        public bool CanExecute {
            get {
                if (StartEnabled && SelectedEnum != null) {
                    return true;
                } else {
                    return false;
                }
            }
        }
        public ICommand ExecuteCommand {
            get {
                if (_executeCommand == null) {
                    // Created lazily on first access. Its can-execute predicate is CanExecute,
                    // which gates Load.
                    _executeCommand = new RelayCommand(
                        param => Load(), param => CanExecute
                    );
                }
                return _executeCommand;
            }
        }
        public ICommand ToggleHeaderCommand {
            get {
                if (_toggleHeaderCommand == null) {
                    _toggleHeaderCommand = new RelayCommand(
                        param => ToggleHeader()
                    );
                }
                return _toggleHeaderCommand;
            }
        }
        public ICommand ToggleLeftMenuCommand {
            get {
                if (_toggleLeftMenuCommand == null) {
                    _toggleLeftMenuCommand = new RelayCommand(
                        param => ToggleMenu()
                    );
                }
                return _toggleLeftMenuCommand;
            }
        }


        #endregion
        #region Private Interface
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues() {
            var result = new ObservableCollection<LocalizedEnumWrapperViewModel>();

            Array enums = null;

            // Testing if type exists
            var enumType = Type.GetType("Quavoria.UP.Base.Models.PalAdmin, Quavoria.UP.Base");
            if (enumType != null) {
                // Type exists, enums extracted
                enums = Enum.GetValues(enumType);
            }

            // Each resource key is this prefix, a dot and the value's name. For example, a value
            // ShiftTimes gets the key "Enum_PalAdmin.ShiftTimes".
            string keyBase = "Enum_PalAdmin";

            foreach (var value in enums) {
                result.Add(new LocalizedEnumWrapperViewModel(
                    new LocalizedEnumWrapper(
                        value.ToString(), "PalAdmin", keyBase + "." + value.ToString())
                        ));
            }
            return result;
        }
        /// <summary>
        /// Empties both base table lists and clears and drops both data views before adding the
        /// table names for the new pick. For "ReferenceSerials", A gets one table and B none, so
        /// Load fills only A and OnDataTableLoaded skips B. A name not listed below leaves both
        /// lists empty, so Load does nothing.
        /// </summary>
        private void SwitchBaseTable(string enumName) {
            this.ViewModelA.BaseTables.Reset();
            this.ViewModelB.BaseTables.Reset();

            if (this.DTableViewModelA.DView != null) {
                if (this.DTableViewModelA.DView.Table != null) {
                    // Clear removes the rows from the DataTable itself, not only the view's link
                    // to it, so the old data is gone before the view reference is dropped.
                    this.DTableViewModelA.DView.Table.Clear();
                }
                this.DTableViewModelA.DView = null;
            }
                
            if (this.DTableViewModelB.DView != null) {
                if (this.DTableViewModelB.DView.Table != null) {
                    this.DTableViewModelB.DView.Table.Clear();
                }
                this.DTableViewModelB.DView = null;
            }
            switch (enumName) {
                case "ShiftTimes":
                    this.ViewModelA.BaseTables.Tables.Add("ShiftNames");
                    this.ViewModelB.BaseTables.Tables.Add("ShiftMinutes");
                    break;
                case "ErrorGroups":
                    this.ViewModelA.BaseTables.Tables.Add("AceErrorGroup");
                    this.ViewModelB.BaseTables.Tables.Add("AceErrorSelection");
                    break;
                case "ReferenceSerials":
                    this.ViewModelA.BaseTables.Tables.Add("ReferenceSerials");
                    break;
                case "ReferenceTypes":
                    this.ViewModelA.BaseTables.Tables.Add("ReferenceTypes");
                    break;
            }
        }
        /// <summary>
        /// These keys must match the ones used in OnClosing, or the handlers stay registered after
        /// the tab closes.
        /// </summary>
        private void Register4Callbacks() {
            ApplicationCallback.AddToCb("DataTableLoaded", new ApplicationCallbackDelegate(OnDataTableLoaded));
            ApplicationCallback.AddToCb("DataTableUpdated", new ApplicationCallbackDelegate(OnDataTableUpdated));
        }
        private void ToggleMenu() {
            IsFilterMenuExpanded = !IsFilterMenuExpanded;
        }
        private void ToggleHeader() {
            IsHeaderExpanded = !IsHeaderExpanded;
        }
        /// <summary>
        /// The IsBusy check makes a second call while the worker is still running do nothing.
        /// </summary>
        private void Initialize() {
            if (!BgWorker.IsBusy) {
                this.BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Only A loads here. B is started later by OnDataTableLoaded, which keeps A loading before
        /// B. DTableViewModelA is only created from a non-null ViewModelA, so checking it also
        /// covers ViewModelA.
        /// </summary>
        private void Load() {
            if (DTableViewModelA != null && ViewModelA.BaseTables.Tables.Count > 0) {
                DTableViewModelA.LoadData(ViewModelA);
            }
        }


        #endregion

        #region Overrides
        public override void OnClosing()
        {
            // Removes by the same keys Register4Callbacks used, and detaches the worker handlers,
            // so nothing calls back into this instance after closing.
            ApplicationCallback.RemoveFromCbList("DataTableLoaded", new ApplicationCallbackDelegate(OnDataTableLoaded));
            ApplicationCallback.RemoveFromCbList("DataTableUpdated", new ApplicationCallbackDelegate(OnDataTableUpdated));
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        /// <summary>
        /// Only table A is told to refresh its language. The tab name is rebuilt from the resource
        /// and keeps any suffix starting at the first '('. For example, "Old (L1)" becomes the new
        /// resource text followed by " (L1)".
        /// </summary>
        public override void UpdateLanguage() {
            DTableViewModelA?.UpdateLanguage();
            string tempTabName = LangResources.LangResources.Tab_PalAdminContainer;
            if (DisplayName.Contains('(')) {
                tempTabName += " " + this.DisplayName.Substring(
                    this.DisplayName.IndexOf('('), DisplayName.Length - this.DisplayName.IndexOf('('));
            }
            DisplayName = tempTabName;
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// OnDataTableUpdated is a callback function for when the connected database is upated via a Query
        /// It handles adding a new line to the local ShiftNamesTable
        /// </summary>
        /// <param name="tag"></param>
        protected void OnDataTableUpdated(object tag) {
            // For DatabaseRowDML updated
            List<DatabaseRowDML> dmlRowUpdated = tag as List<DatabaseRowDML>;
            // Any tag that is not a List<DatabaseRowDML> is ignored. B's IdNameTableList must also
            // exist, because new items are added to the query objects it holds.
            if (dmlRowUpdated != null && DTableViewModelB != null && DTableViewModelB.IdNameTableList != null)
            {
                foreach (DatabaseRowDML dmlRow in dmlRowUpdated)
                {
                    // Maps the changed table to the query object key. ShiftNames maps to
                    // ShiftNames and AceErrorGroup maps to ErrorGroups; any other table stays
                    // Undefined and is looked up under that name.
                    var target = QueryObjectTarget.Undefined;
                    switch(dmlRow.ParentTable)
                    {
                        case "ShiftNames":
                            target = QueryObjectTarget.ShiftNames;
                            break;
                        case "AceErrorGroup":
                            target = QueryObjectTarget.ErrorGroups;
                            break;
                    }
                    // Only inserts are handled; updates and deletes pass through without effect.
                    if (dmlRow.CommandType == SqlCommandType.Insert) {
                        var queryObjectViewmodel = DTableViewModelB.IdNameTableList.GetQueryObjectViewModelByKey(target.ToString()) as IdNameTableQueryObjectViewModel;
                        if (queryObjectViewmodel != null) {
                            IdNameTableItem item = new IdNameTableItem();
                            // Values are stored in the same order as ColumnNames, so each column's
                            // position gives its value. If a column is missing, the item keeps its
                            // default Id or Name, and the Id value must be a boxed int for the
                            // cast to succeed.
                            int idIndex = dmlRow.ColumnNames.IndexOf("Id");
                            int nameIndex = dmlRow.ColumnNames.IndexOf("Name");
                            if (idIndex != -1) {
                                item.Id = (int)dmlRow.Values[idIndex];
                            }
                            if (nameIndex != -1) {
                                item.Name = dmlRow.Values[nameIndex].ToString();
                            }
                            // The new item is marked as updated before UpdateItemsList rebuilds
                            // the list shown from IdNameTable.Items.
                            item.IsUpdated = true;
                            queryObjectViewmodel.IdNameTable.Items.Add(item);
                            queryObjectViewmodel.UpdateItemsList();
                        }
                        /**
                         * When new names are added, we also need to update the ConfigurationParameter.IdNameTableCollection
                         * Otherwise, they do not become available until the app is closed and re-opened
                         */
                        foreach (DataTable table in this.ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables)
                        {
                            // This runs for every insert, even if no query object was found. The
                            // match is by substring, so any table whose name contains the parent
                            // table name gets the row. Values are added in DML column order, which
                            // must line up with that table's columns. AcceptChanges then marks the
                            // row as unchanged so it is not treated as a pending edit.
                            if (table.TableName.Contains(dmlRow.ParentTable))
                            {
                                table.Rows.Add(dmlRow.Values.ToArray());
                                table.AcceptChanges();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// OnDataTableLoaded is a callback function for when the connected database 
        /// tells the system that it needs the next SimpleDataTable to start loading the datafrom the query
        /// </summary>
        /// <param name="tag"></param>
        protected void OnDataTableLoaded(object tag) {
            // The tag is expected to be the name of the table that just finished loading. Any
            // other type becomes null and is ignored.
            var nextTable = tag as string;
            // B loads only when the finished table is A's first base table, so notifications about
            // other tables, including B's own, do not start it again.
            if (nextTable != null && ViewModelA != null && ViewModelA.BaseTables.Tables.Count > 0 && nextTable.Equals(ViewModelA.BaseTables.Tables[0])) {
                // DTableViewModelB is only created from a non-null ViewModelB, so this check also
                // covers ViewModelB before it is passed to LoadData.
                if (DTableViewModelB != null && ViewModelB.BaseTables.Tables.Count > 0) {
                    DTableViewModelB.LoadData(ViewModelB);
                }
            }
        }
        /// <summary>
        /// Attached to both table view models but acts only when the one whose DisplayName is
        /// "ModelA" changes SelectedIndex while B has a view. The filter compares B's first
        /// referenced column with the selected A row's value in A's first unique column. For
        /// example, unique "Id", referenced "GroupId" and a selected Id of 7 give "[GroupId] = 7".
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            // This add query-field dependent automatic filtering between tables
            if (e.PropertyName == "SelectedIndex" && (sender as SimpleDataTableViewModel).DisplayName == "ModelA" && DTableViewModelB.DView != null) {
                if (DTableViewModelA.SelectedIndex > -1) {
                    List<String> unqiueColumnsA =
                        DataRowExtensions.GetUnqiueColumns(DTableViewModelA.DView.Table);
                    List<String> referencedColumnsB =
                            DataRowExtensions.GetReferencedColumns(DTableViewModelB.DView.Table);

                    string keyA = unqiueColumnsA.First();
                    string filterColumnB = "[" + referencedColumnsB.First() + "]" + " = " + DTableViewModelA.DView[DTableViewModelA.SelectedIndex][keyA];
                    DTableViewModelB.DView.RowFilter = filterColumnB;
                } else {
                    // With no selection in A, the filter is cleared and B shows all its rows
                    // again.
                    DTableViewModelB.DView.RowFilter = "";
                }
            }
        }
        #endregion

        #region BackGround Worker Routines
        /// <summary>
        /// Runs on a worker thread, where IsBusy is true, so Start is disabled and Cancel enabled
        /// for the duration of the job.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e) {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.Initialize) {
                this.InitializeThematicViewModelBGW();
            }
        }
        /// <summary>
        /// By the time this runs, BackgroundWorker has already set IsBusy back to false, so Start
        /// is re-enabled and Cancel disabled.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // The table view models are built only after a successful, uncancelled initialisation.
            // Both receive the same IdNameTableCollection entry for the selected line's name, so
            // that name must exist in the collection.
            if (e.Error == null && !e.Cancelled && BgwOperation == BackgoundWorkerOperation.Initialize) {
                if (ViewModelA != null) {
                    DTableViewModelA = new SimpleDataTableViewModel(
                        ViewModelA,
                        IsLocal,
                        AppWorkspace,
                        this.ConfigurationParameters.IdNameTableCollection[this.SelectedLine.Name],
                        DbConnectionString,
                        SelectedLine,
                        IsEditEnabled
                    );
                    DTableViewModelA.PropertyChanged += OnViewModelPropertyChanged;
                }

                if (ViewModelB != null) {
                    DTableViewModelB = new SimpleDataTableViewModel(
                        ViewModelB,
                        IsLocal,
                        AppWorkspace,
                        this.ConfigurationParameters.IdNameTableCollection[this.SelectedLine.Name],
                        DbConnectionString,
                        SelectedLine,
                        IsEditEnabled
                    );
                    DTableViewModelB.PropertyChanged += OnViewModelPropertyChanged;
                }

                // The SelectedEnum setter skips SwitchBaseTable while the four view models are
                // missing. This call applies any pick made during initialisation, using the
                // backing field so that no change notification is raised.
                if (selectedEnum != null && DTableViewModelA != null && DTableViewModelB != null) {
                    SwitchBaseTable(selectedEnum.EnumName);
                }
            }
        }
        /// <summary>
        /// Builds both models on the worker thread and only then publishes them through the
        /// properties. The name "ModelA" is the same literal OnViewModelPropertyChanged compares a
        /// table view model's DisplayName against.
        /// </summary>
        private void InitializeThematicViewModelBGW() {
            PalAdminViewModel localViewModelA =
                new PalAdminViewModel(new PalAdminModel("ModelA", SelectedLine, DbConnectionString));
            PalAdminViewModel localViewModelB =
                new PalAdminViewModel(new PalAdminModel("ModelB", SelectedLine, DbConnectionString));

            ViewModelA = localViewModelA;
            ViewModelB = localViewModelB;
        }



        #endregion
    }

}
