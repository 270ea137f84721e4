/*
 * A WPF workspace view model that loads the resampling parameter selections for one line on a
 * background worker, then builds a data table view model bound to the selection chosen after
 * loading. The constructor registers two application callbacks and starts the worker. Bgw_DoWork
 * builds the container of thematic view models off the UI thread. Bgw_RunWorkerCompleted then sets
 * ViewModelCollection, SelectedViewModel and DTableViewModel in that order and requests distinct
 * column values. After that, ExecuteAction picks insert, load, delete or schema-only load from the
 * selection's flags, and property changes on each selection's model drive which id/name items are
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Base.Models;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class ResamplingParametersContainerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Used by ExecuteAction to show the CheckSelection message. Its IsCancel is read right
        /// after CreateNewWindow to decide whether the action continues.
        /// </summary>
        readonly IWindowFactory messageWindowFactory;

        readonly string DbConnectionString;

        readonly bool LocalOrService;

        readonly CommonAppWorkspace AppWorkspace;
        
        readonly DataSet IdNameTableDataSet;

        readonly FMLine SelectedLine;

        readonly bool IsEditEnabled;

        RelayCommand _executeCommand;

        RelayCommand _newResamplingListCommand;

        RelayCommand _newResamplingGroupCommand;

        RelayCommand _toggleHeaderCommand;

        RelayCommand _saveSelectionCommand;

        RelayCommand _createSelectionCommand;

        RelayCommand _removeSelectionCommand;

        RelayCommand _resetSelectionCommand;

        RelayCommand _toggleFilterMenuCommand;

        /// <summary>
        /// Set just before RunWorkerAsync and read in both DoWork and RunWorkerCompleted. Only the
        /// Initialize value leads to any work in this class.
        /// </summary>
        BackgoundWorkerOperation BgwOperation;

        ContainerViewModel viewModelCollection;
        public ContainerViewModel ViewModelCollection
        {
            get { return viewModelCollection; }
            set
            {
                // Null is ignored, so once a collection is assigned this setter cannot clear it.
                if (value == viewModelCollection || value == null)
                    return;
                viewModelCollection = value;
                OnPropertyChanged(nameof(ViewModelCollection));
            }
        }

        ResamplingParametersViewModel selectedViewModel;
        public ResamplingParametersViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                // Re-selecting the same item or assigning null leaves the selection and its event
                // wiring unchanged.
                if (value == selectedViewModel || value == null)
                    return;
                // On the first assignment no handlers are moved, because
                // InitializeThematicViewModelBGW already attached OnViewModelPropertyChanged to
                // every entry.
                if (selectedViewModel != null)
                {
                    // With IsOpenInNewTab set, the chosen selection opens in another tab and the
                    // current SelectedViewModel stays as it was.
                    if (IsOpenInNewTab)
                    {
                        Utility.OpenInNewTab(value, ThematicModelType.ResamplingParameters);
                        return;
                    }

                    selectedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                    value.PropertyChanged += OnViewModelPropertyChanged;

                    // The old selection is told to ignore further changes, and the new one
                    // re-raises its notifications so bound controls and the handler see its
                    // current values.
                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }
                if (selectedViewModel != null && IsOpenInNewTab)
                    return;
                selectedViewModel = value;
                // Reads ViewModelCollection, so the collection must be assigned before the first
                // selection, as Bgw_RunWorkerCompleted does.
                foreach (ThematicViewModel viewModel in ViewModelCollection.ThematicViewModels)
                {
                    if (viewModel.IsStoredLast)
                        viewModel.IsStoredLast = false;
                }
                OnPropertyChanged(nameof(SelectedViewModel));
            }
        }

        readonly ThematicViewModel TransferedViewModel;

        readonly bool TransferedLoadData;

        readonly bool ExternalTrigger;

        /// <summary>
        /// A single worker is used for initialization; the IsBusy checks in Initialize and
        /// ExecuteAction keep runs from overlapping.
        /// </summary>
        readonly BackgroundWorker BgWorker = new BackgroundWorker();

        /// <summary>
        /// Starts true and is flipped by the worker handlers: false while DoWork runs, then back to
        /// true on completion.
        /// </summary>
        bool startEnabled = true;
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

        bool cancelEnabled;
        public bool CancelEnabled
        {
            get { return cancelEnabled;}
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged(nameof(CancelEnabled));
            }
        }

        DataTableViewModel dTableViewModel;
        public DataTableViewModel DTableViewModel
        {
            get { return dTableViewModel; }
            set
            {
                if (value == dTableViewModel)
                    return;
                dTableViewModel = value;
                OnPropertyChanged(nameof(DTableViewModel));
            }
        }

        bool isHeaderExpanded;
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

        bool isFilterMenuExpanded = true;
        public bool IsFilterMenuExpanded
        {
            get { return isFilterMenuExpanded; }
            set
            {
                if (value == isFilterMenuExpanded) return;
                isFilterMenuExpanded = value;
                OnPropertyChanged(nameof(IsFilterMenuExpanded));
            }
        }

        bool isOpenInNewTab;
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

        public bool IsSelectedViewModel
        {
           get { return SelectedViewModel != null; }
        }

        /// <summary>
        /// True only when a selection exists and StartEnabled is set, so it stays false until
        /// initialization has finished.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (SelectedViewModel != null && StartEnabled)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Name passed to Utility.NewViewModelSelection when CreateSelectionCommand runs.
        /// </summary>
        string newSelectionName = "NewSelection";
        public string NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName)
                    return;
                newSelectionName = value;
                OnPropertyChanged(nameof(NewSelectionName));
            }
        }

        public string ViewModelName
        {
            // Uses the runtime type, so a derived class reports its own name.
            get { return GetType().Name; }
        }

        public override string DisplayName
        {
            get { return base.DisplayName; }
            // Raises DisplayName explicitly after the base setter runs.
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        /// <summary>
        /// selectedLine must not be null, because the worker reads its Name, and commonAppWorkspace
        /// supplies the serializer context for ContainerModel.Create.
        /// </summary>
        public ResamplingParametersContainerViewModel(bool localOrService, CommonAppWorkspace commonAppWorkspace, DataSet idNameTableDataSet, string tabDisplayName, string dbConnectionString, FMLine selectedLine, bool isEditEnabled = true, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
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
            // The handlers are attached before Initialize calls RunWorkerAsync, so the completion
            // of the first run reaches Bgw_RunWorkerCompleted.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;
            // The callbacks are registered before loading begins; OnDistinctColumnsUpdated does
            // nothing until ViewModelCollection and DTableViewModel are set.
            Register4Callbacks();
            // Starts loading asynchronously, so the constructor returns while ViewModelCollection,
            // SelectedViewModel and DTableViewModel are still null.
            Initialize();
        }

        /// <summary>
        /// Each command is created on first access and the same instance is returned afterwards, so
        /// bindings keep a single command object.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand == null)
                {
                    _executeCommand = new RelayCommand(
                        param => ExecuteAction());
                }
                return _executeCommand;
            }
        }

        public ICommand NewResamplingListCommand
        {
            get
            {
                if (_newResamplingListCommand == null)
                {
                    _newResamplingListCommand = new RelayCommand(
                        param => NewTableEntry("ResamplingList")
                        );
                }
                return _newResamplingListCommand;
            }
        }

        public ICommand NewResamplingGroupCommand
        {
            get
            {
                if (_newResamplingGroupCommand == null)
                {
                    _newResamplingGroupCommand = new RelayCommand(
                        param => NewTableEntry("ResamplingGroup")
                        );
                }
                return _newResamplingGroupCommand;
            }
        }

        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand == null)
                {
                    _toggleHeaderCommand = new RelayCommand(
                        param => ToggleHeader()
                        );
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
                    // Every selection command can run only once IsSelectedViewModel is true, which
                    // means after initialization has completed.
                    _saveSelectionCommand = new RelayCommand(
                        param => Utility.SaveViewModelSelection(ViewModelCollection),
                        param => IsSelectedViewModel == true
                        );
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
                    // The returned selection goes through the SelectedViewModel setter, so handler
                    // moves, the IsStoredLast reset and the new-tab option apply to it.
                    _createSelectionCommand = new RelayCommand(
                        param => SelectedViewModel = (ResamplingParametersViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged),
                        param => IsSelectedViewModel == true
                        );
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
                        param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged),
                        param => IsSelectedViewModel == true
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
                    _resetSelectionCommand = new RelayCommand(
                        param => Utility.ResetViewModelSelection(SelectedViewModel),
                        param => IsSelectedViewModel == true
                        );
                }
                return _resetSelectionCommand;
            }
        }

        public ICommand ToggleFilterMenuCommand
        {
            get
            {
                if (_toggleFilterMenuCommand == null)
                {
                    _toggleFilterMenuCommand = new RelayCommand(
                        param => ToggleMenu()
                        );
                }
                return _toggleFilterMenuCommand;
            }
        }

        void Register4Callbacks()
        {
            ApplicationCallback.AddToCb("DataTableUpdated", OnDataTableUpdated);
            ApplicationCallback.AddToCb("DistinctColumnsUpdated", OnDistinctColumnsUpdated);
        }

        void ToggleMenu()
        {
            IsFilterMenuExpanded = !IsFilterMenuExpanded;
        }

        void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        void Initialize()
        {
            // If the worker is busy the call does nothing; no run is queued for later.
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        void ExecuteAction()
        {
            // Before initialization completes SelectedViewModel is null, so the DTableViewModel
            // calls below are only reached after it exists.
            if (SelectedViewModel != null && !BgWorker.IsBusy)
            {
                KeyValueObject checkResult = SelectedViewModel.CheckSelection();
                UiMessage.eType msgType = UiMessage.eType.Info;
                // A window is shown only when CheckSelection returns an eType in ObjectValue; the
                // entry's Key is used as the message text.
                if (checkResult.ObjectValue is UiMessage.eType)
                {
                    msgType = (UiMessage.eType)checkResult.ObjectValue;
                    MessageBoxType msgBoxType = MessageBoxType.Ok;
                    // A warning gets OK/Cancel and continues only if OK is chosen. Any other type
                    // gets OK alone, which always returns at the next check, so errors and info
                    // messages stop the action.
                    if (msgType == UiMessage.eType.Warning)
                        msgBoxType = MessageBoxType.OkCancel;
                    SortedList<string, object> sl = new SortedList<string, object>()
                        {
                            { "Msg", checkResult.Key},
                            { "MsgType", msgType},
                            { "MsgBoxType", msgBoxType}
                        };

                    messageWindowFactory.CreateNewWindow(sl);

                    if (messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok)
                        return;
                }

                // The flags are tested in a fixed order and only the first true one runs: with
                // InsertData and SelectData both true only Insert is called, and with none true
                // nothing happens.
                if(SelectedViewModel.InsertData.Equals(true))
                {
                    Insert();
                }
                else if (SelectedViewModel.SelectData.Equals(true))
                {
                    Load();
                }
                else if (SelectedViewModel.DeleteData.Equals(true))
                {
                    Delete();
                }
                else if (SelectedViewModel.LoadSchemaOnly.Equals(true))
                {
                   Load(true);
                }
            }
        }

        void Insert()
        {
            DTableViewModel.InsertData(SelectedViewModel);
        }

        void Delete()
        {
            DTableViewModel.DeleteData(SelectedViewModel);
        }

        /// <summary>
        /// updateOnly is passed as true only for LoadSchemaOnly and becomes LoadData's second
        /// argument.
        /// </summary>
        void Load(bool updateOnly = false)
        {
            if (updateOnly)
            {
                DTableViewModel.LoadData(SelectedViewModel, true);
                return;
            }
            DTableViewModel.LoadData(SelectedViewModel);
        }

        void UpdateSelection()
        {
            // Passes true to UpdateSelection, whereas GetDistinctColumnValues passes false.
            DTableViewModel.UpdateSelection(SelectedViewModel, true);
        }

        void GetDistinctColumnValues()
        {
            DTableViewModel.GetDistinctColumnValues(SelectedViewModel, false);
        }

        /// <summary>
        /// true shows guidance text and enables the id/name items through
        /// SetIdNameTableItemsIsEnabled. false clears the text and recomputes enablement from
        /// DTableViewModel.DistinctColumnSet.
        /// </summary>
        void AdjustSelectionBox(bool enableAll)
        {
            if(enableAll)
            {
                DTableViewModel.Message = "Please select a row from the DataTable the values of which are to be used as default values for the inserted selection. Alternatively select default values from the DataTable column headers.";
                foreach (ThematicViewModel viewModel in ViewModelCollection.ThematicViewModels)
                {
                    Utility.SetIdNameTableItemsIsEnabled(viewModel.QueryObjectViewModels);
                }
            }
            else
            {
                DTableViewModel.Message = "";
                foreach(ThematicViewModel viewModel in ViewModelCollection.ThematicViewModels)
                {
                    Utility.UpdateIdNameTableItemsIsEnabled(viewModel.QueryObjectViewModels, DTableViewModel.DistinctColumnSet);
                }
            }
        }

        void NewTableEntry(string table)
        {
           
        }

        /// <summary>
        /// Both calls are null-conditional, so this works while initialization is still running;
        /// DisplayName must not be null for Contains.
        /// </summary>
        public override void UpdateLanguage()
        {
            DTableViewModel?.UpdateLanguage();
            ViewModelCollection?.UpdateLanguage();
            string name = LangResources.LangResources.Tab_ResamplingParametersContainer;
            // Keeps everything from the first '(' onward. For example, DisplayName "Resampling
            // (L1)" with a translated resource "Neuabtastung" becomes "Neuabtastung (L1)".
            if (DisplayName.Contains('('))
                name = name + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
            DisplayName = name;
        }

        protected void OnDataTableUpdated(object tag)
        {
            List<object> tagInfo = tag as List<object>;
            if (tagInfo != null)
            {
                int nRows = tagInfo.Count;
            }
        }

        protected void OnDistinctColumnsUpdated(object tag)
        {
            // The callback can fire before the worker finishes; it is ignored until both the
            // collection and the table view model exist.
            if (ViewModelCollection == null || DTableViewModel == null)
                return;
            foreach (ThematicViewModel viewModel in ViewModelCollection.ThematicViewModels)
            {
                // Re-derives which id/name items are enabled from the table's current distinct
                // column set, for every thematic view model.
                Utility.UpdateIdNameTableItemsIsEnabled(viewModel.QueryObjectViewModels, DTableViewModel.DistinctColumnSet);
            }
        }

        /// <summary>
        /// Senders come from the models, not the view models. A flag switching on calls
        /// AdjustSelectionBox(true), and switching off triggers nothing here.
        /// </summary>
        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ResamplingParametersModel)
            {
                ResamplingParametersModel model = sender as ResamplingParametersModel;
                if (e.PropertyName == "InsertData" && model.InsertData)
                    AdjustSelectionBox(true);
                if (e.PropertyName == "UpdateOnly" && model.LoadSchemaOnly)
                    AdjustSelectionBox(true);
                if (e.PropertyName == "SelectData" && model.SelectData)
                    AdjustSelectionBox(true);
                if (e.PropertyName == "DeleteData" && model.DeleteData)
                    AdjustSelectionBox(true);
            }
            // An IsSelected change from any sender refreshes the table selection unless the
            // current selection is inserting.
            if (e.PropertyName == "IsSelected")
                if (SelectedViewModel.InsertData.Equals(false))
                    UpdateSelection();               
        }

        void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsBusy is true while DoWork runs, so this disables start and enables cancel.
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;
            if (BgwOperation == BackgoundWorkerOperation.Initialize)
                InitializeThematicViewModelBGW(e);
        }

        void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // By completion IsBusy is false again, which re-enables start and disables cancel.
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;
            // On error or cancellation nothing is assigned, so ViewModelCollection and
            // DTableViewModel stay null and the selection commands remain disabled.
            if (e.Error == null && !(e.Cancelled) && BgwOperation == BackgoundWorkerOperation.Initialize)
            {
                ContainerViewModel tmp = e.Result as ContainerViewModel;
                if (tmp != null)
                {
                    // Order matters: the SelectedViewModel setter iterates the collection, the
                    // DataTableViewModel constructor takes the selection, and distinct values need
                    // an initialized table view model.
                    ViewModelCollection = tmp;
                    SelectedViewModel = (ResamplingParametersViewModel)Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger);
                    DTableViewModel = new DataTableViewModel(SelectedViewModel, LocalOrService, AppWorkspace, IdNameTableDataSet, DbConnectionString, SelectedLine, IsEditEnabled);
                    DTableViewModel.Initialize();
                    GetDistinctColumnValues();
                }
            }
        }

        void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            // Builds the persisted container for this view model key and fills it for the selected
            // line's name.
            ContainerModel dataModel = ContainerModel.Create("ResamplingParametersContainerViewModel", AppWorkspace.ObjectSerializerContext);
            dataModel.Initialize(SelectedLine.Name);
            ContainerViewModel containerViewModel = new ContainerViewModel(dataModel, SelectedLine.Name);
            // A fresh "Default" selection is always built. The first existing entry with that name
            // is removed and the new one is appended, so [A, Default, B] becomes [A, B, Default].
            ResamplingParametersViewModel defaultViewModel = new ResamplingParametersViewModel(new ResamplingParametersModel("Default", SelectedLine, DbConnectionString));
            if (containerViewModel.ThematicViewModels.Any(i => i.DisplayName == "Default"))
            {
                containerViewModel.ThematicViewModels.Remove(containerViewModel.ThematicViewModels.Where(i => i.DisplayName == "Default").First());
            }
            containerViewModel.ThematicViewModels.Add(defaultViewModel);
            // Every entry, including the new default, gets the line, the id/name data set and the
            // property-changed handler before the container leaves the worker.
            foreach (ThematicViewModel viewModel in containerViewModel.ThematicViewModels)
            {
                viewModel.Line = SelectedLine;
                viewModel.Initialize(IdNameTableDataSet);
                viewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }
            // The container reaches Bgw_RunWorkerCompleted as e.Result, where it is cast back to
            // ContainerViewModel.
            e.Result = containerViewModel;
        }
   }
}
