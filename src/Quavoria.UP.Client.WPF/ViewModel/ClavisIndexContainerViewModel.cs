/*
 * Runs a WPF workspace tab where the user picks a named ClavisIndex query selection and runs
 * insert, load, delete or schema-only load actions through a DataTableViewModel. The constructor
 * wires a BackgroundWorker and starts it at once. The worker thread builds a ContainerViewModel of
 * selections for the given FMLine. The completion handler then installs that collection, takes the
 * active selection from Utility.PostInitializeThematicViewModel, creates and initializes the
 * DataTableViewModel and requests distinct column values. Property changes raised by the selection
 * view models come back through OnViewModelPropertyChanged, which updates id/name item enablement
 * or refreshes the table selection, and every action expects DTableViewModel, which exists only
 * after that completion handler has run.
 */
using System;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.Models;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.Project;
using System.Data;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Base.Models;
using System.Linq;
using Quavoria.UP.Client.WPF.LangResources;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// Construction arguments are kept unchanged so they can be handed to the DataTableViewModel
    /// once background initialization completes.
    /// </summary>
    public class ClavisIndexContainerViewModel : WorkspaceViewModel
    {
        private readonly IWindowFactory messageWindowFactory;
        private readonly string DbConnectionString;
        private readonly bool LocalOrService;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly DataSet IdNameTableDataSet;
        private readonly FMLine SelectedLine;
        private readonly bool IsEditEnabled;
        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _saveSelectionCommand;
        private RelayCommand _createSelectionCommand;
        private RelayCommand _removeSelectionCommand;
        private RelayCommand _resetSelectionCommand;
        private RelayCommand _toggleFilterMenuCommand;
        /// <summary>
        /// One worker is reused for every background run; BgwOperation must be set before
        /// RunWorkerAsync because both DoWork and RunWorkerCompleted branch on it.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new();
        private BackgoundWorkerOperation BgwOperation;
        private ContainerViewModel viewModelCollection;
        private ClavisIndexViewModel selectedViewModel;
        private bool startEnabled = true;
        private bool cancelEnabled;
        private bool isHeaderExpanded;
        private bool isOpenInNewTab;
        private bool isFilterMenuExpanded = true;
        private string newSelectionName = "NewSelection";
        /// <summary>
        /// Passed together with ExternalTrigger to Utility.PostInitializeThematicViewModel, whose
        /// result becomes the initial selection.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;
        private DataTableViewModel dTableViewModel;
        /// <summary>
        /// True only while OnDistinctColumnsUpdated re-evaluates item enablement; IsSelected
        /// notifications arriving in that window do not call UpdateSelection.
        /// </summary>
        private bool UpdateIsEnabledProperty;

        public ClavisIndexContainerViewModel(bool localOrService, CommonAppWorkspace commonAppWorkspace, DataSet idNameTableDataSet, 
                                           string tabDisplayName, string dbConnectionString, FMLine selectedLine, 
                                           bool isEditEnabled = true, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, 
                                           bool externalTrigger = false)
        {
            TransferedViewModel = transferedViewModel;
            DbConnectionString = dbConnectionString;
            LocalOrService = localOrService;
            AppWorkspace = commonAppWorkspace;
            IdNameTableDataSet = idNameTableDataSet;
            SelectedLine = selectedLine;
            IsEditEnabled = isEditEnabled;
            DisplayName = tabDisplayName;
            TransferedLoadData = transferedLoadData;
            ExternalTrigger = externalTrigger;
            messageWindowFactory = new MessageWindowFactory();

            // Handlers are attached before Initialize starts the worker, so the first run's
            // completion is always delivered.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // Callbacks are registered before the worker starts; OnDistinctColumnsUpdated copes
            // with an early call by returning until both the collection and the table view model
            // exist.
            Register4Callbacks();
            Initialize();
        }

        #region Public Properties
        public ContainerViewModel ViewModelCollection
        {
            get => viewModelCollection;
            set
            {
                // Null is ignored, so the collection can be replaced through this setter but never
                // cleared.
                if (value == viewModelCollection || value == null)
                    return;

                viewModelCollection = value;
                OnPropertyChanged();
            }
        }

        public ClavisIndexViewModel SelectedViewModel
        {
            get => selectedViewModel;
            set
            {
                if (value == selectedViewModel || value == null)
                    return;

                // On the first assignment (selectedViewModel still null) this block is skipped,
                // because InitializeThematicViewModel has already attached the handler to every
                // entry.
                if (selectedViewModel != null)
                {
                    // With IsOpenInNewTab on, choosing another selection opens it in a separate
                    // tab and leaves the current selection and its subscriptions as they are.
                    if (IsOpenInNewTab)
                    {
                        Utility.OpenInNewTab(value, ThematicModelType.ClavisIndex);
                        return;
                    }
                    // Moves the change subscription from the old selection to the new one before
                    // muting the old one and making the new one re-raise its notifications.
                    selectedViewModel.PropertyChanged -= OnViewModelPropertyChanged;

                    value.PropertyChanged += OnViewModelPropertyChanged;

                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }

                if (selectedViewModel != null && IsOpenInNewTab)
                    return;

                selectedViewModel = value;

                // Clears IsStoredLast on every entry, including the one just selected;
                // ViewModelCollection has to be set first, which the completion handler guarantees
                // for the initial selection.
                foreach (var viewModel in ViewModelCollection.ThematicViewModels)
                    if (viewModel.IsStoredLast)
                        viewModel.IsStoredLast = false;

                OnPropertyChanged();
            }
        }

        public DataTableViewModel DTableViewModel
        {
            get => dTableViewModel;
            set
            {
                if (value == dTableViewModel)
                    return;

                dTableViewModel = value;
                OnPropertyChanged();
            }
        }

        public string ViewModelName => GetType().Name;

        public override string DisplayName
        {
            get => base.DisplayName;

            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged();
            }
        }

        public bool StartEnabled
        {
            get => startEnabled;
            set
            {
                if (value == startEnabled)
                    return;

                startEnabled = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public bool IsFilterMenuExpanded
        {
            get => isFilterMenuExpanded;
            set
            {
                if (value == isFilterMenuExpanded)
                    return;

                isFilterMenuExpanded = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }

        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// False while a background run holds StartEnabled at false, as well as when nothing is
        /// selected.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (SelectedViewModel != null && StartEnabled)
                    return true;

                return false;
            }
        }

        public string NewSelectionName
        {
            get => newSelectionName;
            set
            {
                if (value == newSelectionName)
                    return;

                newSelectionName = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Public Commands
        public ICommand ExecuteCommand
        {
            get
            {
                // Each command is created on first access and the same instance is returned
                // afterwards.
                return _executeCommand ??= new RelayCommand(param => ExecuteAction());
            }
        }

        public ICommand ToggleHeaderCommand
        {
            get
            {
                return _toggleHeaderCommand ??= new RelayCommand(param => ToggleHeader());
            }
        }

        public ICommand SaveSelectionCommand
        {
            get
            {
                // The save, create, remove and reset commands are enabled only while a selection
                // exists.
                return _saveSelectionCommand ??= new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection), param => IsSelectedViewModel);
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                return _createSelectionCommand ??= new RelayCommand(param =>
                {
                    // The selection returned by Utility goes through the SelectedViewModel setter,
                    // so with IsOpenInNewTab on it opens in a new tab instead of replacing the
                    // current one.
                    SelectedViewModel = (ClavisIndexViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName,
                                                ViewModelCollection, OnViewModelPropertyChanged);
                }, param => IsSelectedViewModel);
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                return _removeSelectionCommand ??= new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection,
                                                OnViewModelPropertyChanged), param => IsSelectedViewModel);
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                return _resetSelectionCommand ??= new RelayCommand(param => Utility.ResetViewModelSelection(SelectedViewModel), param => IsSelectedViewModel);
            }
        }

        public ICommand ToggleFilterMenuCommand
        {
            get
            {
                return _toggleFilterMenuCommand ??= new RelayCommand(param => ToggleMenu());
            }
        }
        #endregion

        private void Register4Callbacks()
        {
            ApplicationCallback.AddToCb("DataTableUpdated", OnDataTableUpdated);
            ApplicationCallback.AddToCb("DistinctColumnsUpdated", OnDistinctColumnsUpdated);
        }

        private void ToggleMenu()
        {
            IsFilterMenuExpanded = !IsFilterMenuExpanded;
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        private void Initialize()
        {
            // If the worker is already busy the request is dropped, not queued.
            if (BgWorker.IsBusy == false)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        private void ExecuteAction()
        {
            if (SelectedViewModel != null && BgWorker.IsBusy == false)
            {
                // CheckSelection can return a message type in ObjectValue, with the message text
                // in Key; any other ObjectValue skips the dialog.
                KeyValueObject kv = SelectedViewModel.CheckSelection();

                if (kv.ObjectValue is UiMessage.eType msgType)
                {
                    var msgBtnType = MessageBoxType.Ok;
                    if (msgType == UiMessage.eType.Decision)
                        msgBtnType = MessageBoxType.OkCancel;

                    if (messageWindowFactory != null)
                    {
                        var properties = new SortedList<string, object> { { "Msg", kv.Key }, { "MsgType", msgType }, { "MsgBoxType", msgBtnType } };
                        messageWindowFactory.CreateNewWindow(properties);

                        // A plain Ok message always stops execution. A Decision message lets
                        // execution continue only when the window does not report cancel.
                        if (messageWindowFactory.IsCancel || msgBtnType == MessageBoxType.Ok)
                            return;
                    }
                }

                // Only the first set flag is acted on, tested in the order insert, select, delete,
                // schema-only; if none is set, nothing happens.
                if (SelectedViewModel.InsertData.Equals(true))
                {
                    Insert();
                    return;
                }

                if (SelectedViewModel.SelectData.Equals(true))
                {
                    Load();
                    return;
                }

                if (SelectedViewModel.DeleteData.Equals(true))
                {
                    Delete();
                    return;
                }

                if (SelectedViewModel.LoadSchemaOnly.Equals(true))
                {
                    Load(true);
                    return;
                }
            }
        }

        private void Insert()
        {
            DTableViewModel.InsertData(SelectedViewModel);
        }

        private void Delete()
        {
            DTableViewModel.DeleteData(SelectedViewModel);
        }

        /// <summary>
        /// The schema-only path calls LoadData with true as its second argument, and a normal load
        /// uses LoadData's default.
        /// </summary>
        private void Load(bool updateOnly = false)
        {
            if (updateOnly)
            {
                DTableViewModel.LoadData(SelectedViewModel, true);
                return;
            }

            DTableViewModel.LoadData(SelectedViewModel);
        }

        private void UpdateSelection()
        {
            DTableViewModel.UpdateSelection(SelectedViewModel, true);
        }

        private void GetDistinctColumnValues()
        {
            DTableViewModel.GetDistinctColumnValues(SelectedViewModel, false);
        }

        /// <summary>
        /// Only the true branch is reached from OnViewModelPropertyChanged. The false branch clears
        /// the hint and re-derives enablement from the table's DistinctColumnSet, the same way
        /// OnDistinctColumnsUpdated does.
        /// </summary>
        private void AdjustSelectionBox(bool enableAll)
        {
            if (enableAll)
            {
                DTableViewModel.Message = "Please select a row from the DataTable the values of which are to be used as default values for the inserted selection. Alternatively select default values from the DataTable column headers.";

                foreach (var viewModel in ViewModelCollection.ThematicViewModels)
                    Utility.SetIdNameTableItemsIsEnabled (viewModel.QueryObjectViewModels);

                return;
            }

            DTableViewModel.Message = "";

            foreach (var viewModel in ViewModelCollection.ThematicViewModels)
                Utility.UpdateIdNameTableItemsIsEnabled (viewModel.QueryObjectViewModels, DTableViewModel.DistinctColumnSet);
        }

        #region Language
        public override void UpdateLanguage()
        {
            DTableViewModel?.UpdateLanguage();
            ViewModelCollection?.UpdateLanguage();

            string displayName = LangResources.LangResources.Tab_ClavisIndexContainer;
            if (DisplayName.Contains('('))
            {
                var startIndex = DisplayName.IndexOf('(');
                var length = DisplayName.Length - DisplayName.IndexOf('(');
                displayName += " " + DisplayName.Substring(startIndex, length);
            }

            DisplayName = displayName;
        }
        #endregion

        #region Callbacks
        protected void OnDataTableUpdated(object tag)
        {
            if ((tag is List<object> parameterList) && parameterList.Count > 0)
            {
                var bleObjVm = parameterList[0];
            }
        }

        /// <summary>
        /// Before background initialization completes, either reference is null and the callback is
        /// ignored.
        /// </summary>
        protected void OnDistinctColumnsUpdated(object tag)
        {
            if (ViewModelCollection == null || DTableViewModel == null)
                return;

            // The flag brackets the loop so IsSelected changes raised while items are re-enabled
            // do not each trigger UpdateSelection.
            UpdateIsEnabledProperty = true;

            foreach (var viewModel in ViewModelCollection.ThematicViewModels)
                Utility.UpdateIdNameTableItemsIsEnabled(viewModel.QueryObjectViewModels, DTableViewModel.DistinctColumnSet);

            UpdateIsEnabledProperty = false;
        }
        #endregion

        #region Event Handler
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any mode flag that turns true puts the selection box into the "enable all" state
            // with its hint text; turning a flag false changes nothing here.
            if (sender is ClavisIndexViewModel)
            {
                ClavisIndexViewModel viewModel = sender as ClavisIndexViewModel;
                if (e.PropertyName == "InsertData" && viewModel.InsertData == true)
                    AdjustSelectionBox(true);

                // A notification named UpdateOnly triggers this when the sender's LoadSchemaOnly
                // is true.
                if (e.PropertyName == "UpdateOnly" && viewModel.LoadSchemaOnly == true)
                    AdjustSelectionBox(true);

                if (e.PropertyName == "SelectData" && viewModel.SelectData == true)
                    AdjustSelectionBox(true);

                if (e.PropertyName == "DeleteData" && viewModel.DeleteData == true)
                    AdjustSelectionBox(true);
            }

            // This check applies to notifications from any sender, not only selection view models,
            // and it reads SelectedViewModel, not the sender. Table selection is refreshed unless
            // the current selection is in insert mode or a distinct-column refresh is running.
            if (e.PropertyName == "IsSelected")
            {
                if (SelectedViewModel.InsertData.Equals(false) && UpdateIsEnabledProperty == false)
                    UpdateSelection();
            }
        }
        #endregion
        #region Backgound Worker
        /// <summary>
        /// Runs on a worker thread, where IsBusy is true, so Start is disabled and Cancel enabled
        /// for the duration of the run.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.Initialize)
                InitializeThematicViewModel(e);
        }

        /// <summary>
        /// Raised after the worker stops reporting busy, so Start becomes enabled again and Cancel
        /// disabled.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            // After an error or cancellation, ViewModelCollection, SelectedViewModel and
            // DTableViewModel keep their previous values, which are null after the first run.
            if (e.Error == null && !e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    ContainerViewModel vmc = e.Result as ContainerViewModel;
                    
                    if (vmc != null)
                    {
                        ViewModelCollection = vmc;

                        // The collection must be set before the selection, because the
                        // SelectedViewModel setter iterates ViewModelCollection, and the selection
                        // must exist before it is passed to the DataTableViewModel.
                        SelectedViewModel = (ClavisIndexViewModel)Utility.PostInitializeThematicViewModel(ViewModelCollection,
                                                                     TransferedViewModel, ExternalTrigger);

                        DTableViewModel = new DataTableViewModel(
                            SelectedViewModel,
                            LocalOrService,
                            AppWorkspace,
                            IdNameTableDataSet,
                            DbConnectionString,
                            SelectedLine,
                            IsEditEnabled);

                        DTableViewModel.Initialize();

                        // Runs only after DTableViewModel.Initialize; any DistinctColumnsUpdated
                        // callback that follows finds both references set.
                        GetDistinctColumnValues();
                    }
                }
            }
        }

        private void InitializeThematicViewModel(DoWorkEventArgs e)
        {
            // The container model is created under this view model's type name and then
            // initialized with the selected line's name.
            ContainerModel model = ContainerModel.Create("ClavisIndexContainerViewModel", AppWorkspace.ObjectSerializerContext);
            model.Initialize(SelectedLine.Name);

            ContainerViewModel viewModelCollection = new (model, SelectedLine.Name);

            // Erstellen der augenblicklichen Kriterienauswahl der Datenbankabfrage
            var currentSelection = new ClavisIndexViewModel(
                new ClavisIndexModel("Default", SelectedLine, DbConnectionString));

            // Only the first entry named "Default" is removed and a freshly built one is appended,
            // so one stored Default is replaced, not duplicated.
            if (viewModelCollection.ThematicViewModels.Any(i => i.DisplayName == "Default"))
                viewModelCollection.ThematicViewModels.Remove(
                    viewModelCollection.ThematicViewModels.Where(i => i.DisplayName == "Default").First());

            viewModelCollection.ThematicViewModels.Add(currentSelection);

            // Every entry, including the new Default, gets the current line, is initialized
            // against the id/name dataset and is wired to OnViewModelPropertyChanged.
            foreach (var viewModel in viewModelCollection.ThematicViewModels)
            {
                viewModel.Line = SelectedLine;

                viewModel.Initialize(IdNameTableDataSet);

                viewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            // The collection is handed to Bgw_RunWorkerCompleted through e.Result instead of being
            // assigned here on the worker thread.
            e.Result = viewModelCollection;
        }
        #endregion
    }
}
