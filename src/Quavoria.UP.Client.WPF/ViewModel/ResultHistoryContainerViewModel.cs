/*
 * Holds one tab that lets the user pick a result-history query (count or rejects) for the selected
 * line, run it, and show the result in a matching report view model. A single BackgroundWorker
 * runs three chained steps, Initialize, then InitializeReports, then optionally LoadData; the
 * BgwOperation field tells both worker handlers which step is running, so only one step runs at a
 * time. Changing SelectedEnum can swap the selected view model for a new one of the other history
 * type, and SelectedViewModel keeps SelectedEnum in step. Property changes from the thematic,
 * parameter and report view models all go to OnViewModelPropertyChanged, which marks reloads,
 * toggles query-object visibility, redraws the report or stores zoom. OnClosing cancels a running
 * command, serializes the selections and unhooks the worker.
 */
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Mvvm.WPF.Model;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.WPF.Reports.ResultCountHistory;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class ResultHistoryContainerViewModel : WorkspaceViewModel
    {

        #region Fields

        /// <summary>
        /// Shows every modal prompt in this class; right after CreateNewWindow its IsCancel
        /// property is read to learn whether the user chose Cancel.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;

        /// <summary>
        /// One worker shared by all steps; callers check IsBusy first because RunWorkerAsync throws
        /// InvalidOperationException while a run is in progress.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        /// <summary>
        /// Passed on when the default selection is created and when a selection is reset to
        /// default.
        /// </summary>
        private readonly string DbConnectionString;

        /// <summary>
        /// Forwarded unchanged to CommandDelegation.Delegate and Utility.CancelWebApiCommand.
        /// </summary>
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// Its Name keys IdNameTableCollection and the container model, and its ResultDb and
        /// ParamDb give the query connection strings; only ActiveLine checks it for null.
        /// </summary>
        private readonly FMLine SelectedLine;
        /// <summary>
        /// With TransferedLoadData set, a non-null TransferedViewModel makes the data load start
        /// right after the reports are created; when null, LoadLastQuery may run the query instead.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        /// <summary>
        /// Only passed to Utility.PostInitializeThematicViewModel when choosing the first
        /// selection.
        /// </summary>
        private readonly bool ExternalTrigger;

        /// <summary>
        /// Supplies the per-line id-name tables, report logos and classification text,
        /// LoadLastQuery and AutomaticChangePersistence.
        /// </summary>
        private readonly ConfigurationParameterModel ConfigurationParameters;

        /// <summary>
        /// Each command is built on first access of its property and cached in its field.
        /// </summary>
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

        private RelayCommand _cancelCommand;

        private RelayCommand _copyDataToClipboardCommand;

        /// <summary>
        /// Set before every RunWorkerAsync and read by both Bgw_DoWork and Bgw_RunWorkerCompleted,
        /// so it must not change while the worker runs or the completed handler takes the wrong
        /// branch.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;

        private ContainerViewModel viewModelCollection;
        private ResultHistoryViewModel selectedViewModel;
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        private LocalizedEnumWrapperViewModel selectedEnum;
        /// <summary>
        /// Report view models created in InitializeReportsBGW; until then they are null and
        /// LoadWebPalReport cannot run.
        /// </summary>
        private ResultCountHistoryViewModel resultHistoryCountVM;
        private Quavoria.UP.Reporting.WPF.Reports.ResultHistoryRejects.ResultHistoryRejectsViewModel resultHistoryRejectsVM;

        /// <summary>
        /// Cleared in Bgw_DoWork and restored in Bgw_RunWorkerCompleted, which gates CanExecute.
        /// </summary>
        private bool startEnabled = true;
        private bool cancelEnabled;
        private bool isHeaderExpanded;
        private bool isLeftMenuExpanded = true;
        private bool isRightMenuExpanded = true;
        private bool isOpenInNewTab;
        /// <summary>
        /// When false, LoadData sends no request and no report is drawn after loading.
        /// </summary>
        private bool isWebPalReport = true;
        private bool isCollapsed;
        /// <summary>
        /// Localized once at construction; UpdateLanguage only raises a notification for it and
        /// never re-reads the resource.
        /// </summary>
        private string newSelectionName = Quavoria.UP.Client.WPF.LangResources.LangResources.ThematicViewModel_NewSelectionName;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Worker handlers are attached and EnumValues filled before Initialize starts the worker,
        /// because the completed handler selects a view model and that setter looks its type up in
        /// EnumValues.
        /// </summary>
        public ResultHistoryContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ConfigurationParameterModel configurationParameters, string tabDisplayName, string dbConnectionString, FMLine selectedLine, ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false)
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

            // Must hold an entry for every HistoryType, since the SelectedViewModel setter calls
            // First() on it and throws when none matches.
            EnumValues = GetEnumValues();
            Initialize();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Null and the current instance are ignored, so once set the collection cannot be cleared
        /// through this property.
        /// </summary>
        public ContainerViewModel ViewModelCollection
        {
            get { return viewModelCollection; }
            set
            {
                if (value == viewModelCollection || value == null)
                    return;

                viewModelCollection = value;
                OnPropertyChanged("ViewModelCollection");
            }
        }

        /// <summary>
        /// Null is ignored. The first assignment only stores the value; later ones either open the
        /// value in another tab (IsOpenInNewTab) and leave this tab unchanged, or clear
        /// IsStoredLast on the old view model, silence its change tracking and re-notify the new
        /// one before storing it.
        /// </summary>
        public ResultHistoryViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                if (value == selectedViewModel || value == null)
                    return;

                if (selectedViewModel != null)
                {
                    if (IsOpenInNewTab)
                    {
                        // value.Name must spell a ThematicModelType member exactly, or Enum.Parse
                        // throws ArgumentException.
                        Utility.OpenInNewTab(value, (ThematicModelType)Enum.Parse(typeof(ThematicModelType), value.Name));
                        return;
                    }
                    else
                    {
                        selectedViewModel.IsStoredLast = false;
                        selectedViewModel.SetPropertyChangedToIgnore();
                        value.TriggerPropertyChangeNotification();
                    }
                }

                selectedViewModel = value;

                // The "Default" selection never becomes stored-last, so LoadLastQuery only re-runs
                // it automatically when ToBeTriggered is set.
                if (selectedViewModel.DisplayName != "Default")
                    selectedViewModel.IsStoredLast = true;

                // Re-enters the SelectedEnum setter with the new view model's own type, so
                // CheckSelectedViewModel and SwitchSelectedViewModel find equal type names and
                // return without prompting or replacing; this is what ends the chain of setters.
                SelectedEnum = EnumValues.Where(i => i.EnumName == selectedViewModel.HistoryType.ToString()).First();

                OnPropertyChanged("SelectedViewModel");
            }
        }

        public override string DisplayName
        {
            get
            {
                return base.DisplayName;
            }
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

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

        /// <summary>
        /// The first assignment just stores the entry. A later change to another type first asks
        /// CheckSelectedViewModel and keeps the old entry if the user cancels; otherwise
        /// SwitchSelectedViewModel replaces the selection, which sets this property again through
        /// the SelectedViewModel setter before the outer call stores the same entry and notifies a
        /// second time.
        /// </summary>
        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get
            {
                return selectedEnum;
            }

            set
            {
                if (value == selectedEnum)
                    return;

                if (selectedEnum != null)
                {
                    if (!CheckSelectedViewModel(value.EnumName)) { return; }
                    SwitchSelectedViewModel(value.EnumName);
                }

                selectedEnum = value;

                OnPropertyChanged("SelectedEnum");
            }
        }

        public ResultCountHistoryViewModel ResultHistoryCountVM
        {
            get { return resultHistoryCountVM; }
            set
            {
                if (value == resultHistoryCountVM) return;
                resultHistoryCountVM = value;
                OnPropertyChanged("ResultHistoryCountVM");
            }
        }
        public Quavoria.UP.Reporting.WPF.Reports.ResultHistoryRejects.ResultHistoryRejectsViewModel ResultHistoryRejectsVM
        {
            get { return resultHistoryRejectsVM; }
            set
            {
                if (value == resultHistoryRejectsVM) return;
                resultHistoryRejectsVM = value;
                OnPropertyChanged("ResultHistoryRejectsVM");
            }
        }

        /// <summary>
        /// Bound text; falls back to a fixed English string when no line or no line name is set.
        /// </summary>
        public String ActiveLine
        {
            get
            {
                if (SelectedLine != null && !String.IsNullOrEmpty(SelectedLine.Name))
                {
                    return SelectedLine.Name;
                }
                else
                {
                    return "Line not defined";
                }
            }
        }

        public bool StartEnabled
        {
            get
            {
                return this.startEnabled;
            }
            set
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        public bool CancelEnabled
        {
            get { return this.cancelEnabled; }
            set
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        public bool IsHeaderExpanded
        {
            get { return this.isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded) return;
                isHeaderExpanded = value;
                OnPropertyChanged("IsHeaderExpanded");
            }
        }

        public bool IsLeftMenuExpanded
        {
            get
            {
                return this.isLeftMenuExpanded;
            }
            set
            {
                if (value == isLeftMenuExpanded) return;
                isLeftMenuExpanded = value;
                OnPropertyChanged("IsLeftMenuExpanded");
            }
        }

        public bool IsRightMenuExpanded
        {
            get
            {
                return this.isRightMenuExpanded;
            }
            set
            {
                if (value == isRightMenuExpanded) return;
                isRightMenuExpanded = value;
                OnPropertyChanged("IsRightMenuExpanded");
            }
        }

        public bool IsOpenInNewTab
        {
            get
            {
                return this.isOpenInNewTab;
            }
            set
            {
                if (value == isOpenInNewTab) return;
                isOpenInNewTab = value;
                OnPropertyChanged("IsOpenInNewTab");
            }
        }

        public bool IsWebPalReport
        {
            get { return this.isWebPalReport; }
            set
            {
                if (value == isWebPalReport) return;
                isWebPalReport = value;
                OnPropertyChanged("IsWebPalReport");
            }
        }

        /// <summary>
        /// Besides storing the flag, pushes the collapsed state into every query-object view of the
        /// collection.
        /// </summary>
        public bool IsCollapsed
        {
            get { return this.isCollapsed; }
            set
            {
                if (value == isCollapsed) return;
                isCollapsed = value;
                Utility.CollapseQueryObjectViews(value, ViewModelCollection);

                OnPropertyChanged("IsCollapsed");
            }
        }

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
        /// False while the worker runs, since StartEnabled is cleared during each step.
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
        /// Requires a non-whitespace name, so a name of only spaces cannot create a selection.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(NewSelectionName) && SelectedViewModel != null)
                    return true;
                else
                    return false;
            }
        }

        public String NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName) return;
                newSelectionName = value;
                OnPropertyChanged("NewSelectionName");
            }
        }

        #endregion Properties

        #region Commands

        /// <summary>
        /// Has no CanExecute predicate; ExecuteAction does its own null and busy checks.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand == null)
                {
                    _executeCommand = new RelayCommand(param => ExecuteAction());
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
                    _toggleHeaderCommand = new RelayCommand(param => ToggleHeader());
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
                    _saveSelectionCommand = new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection), param => IsSelectedViewModel);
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
                    // The copy from Utility.NewViewModelSelection is assigned through the
                    // SelectedViewModel setter, so with IsOpenInNewTab it opens in another tab; a
                    // result that is not a ResultHistoryViewModel throws InvalidCastException.
                    _createSelectionCommand = new RelayCommand(param => SelectedViewModel = (ResultHistoryViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged), param => CanAdd);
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
                    // Removes through Utility without assigning SelectedViewModel here.
                    _removeSelectionCommand = new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged), param => IsSelectedViewModel);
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
                    _resetSelectionCommand = new RelayCommand(param => ResetSelection2Default(), param => IsSelectedViewModel);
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
                    _toggleLeftMenuCommand = new RelayCommand(param => ToggleMenu(true));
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
                    _toggleRightMenuCommand = new RelayCommand(param => ToggleMenu(false));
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
                    // These two commands call Utility directly and leave the IsCollapsed property
                    // unchanged.
                    _collapseSelectionsCommand = new RelayCommand(param => Utility.CollapseQueryObjectViews(true, ViewModelCollection));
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
                    _expandSelectionsCommand = new RelayCommand(param => Utility.CollapseQueryObjectViews(false, ViewModelCollection));
                }
                return _expandSelectionsCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    // Enabled only while a worker step runs, because CancelEnabled is set true in
                    // Bgw_DoWork and false on completion.
                    _cancelCommand = new RelayCommand(param => Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal), param => CancelEnabled);
                }
                return _cancelCommand;
            }
        }

        public ICommand CopyDataToClipboardCommand
        {
            get
            {
                if (_copyDataToClipboardCommand == null)
                {
                    _copyDataToClipboardCommand = new RelayCommand(param => CopyDataToClipboard(), param => IsSelectedViewModel);
                }
                return _copyDataToClipboardCommand;
            }
        }

        #endregion Commands

        #region CommandsActions

        /// <summary>
        /// Builds tab-separated-style text from the selected view model's records: a header from
        /// the record type's property names, then one formatted line per record. Any exception is
        /// caught without a message; since Clear runs first, a failure before SetText leaves the
        /// clipboard empty.
        /// </summary>
        private void CopyDataToClipboard()
        {
            try
            {
                Clipboard.Clear();
                StringBuilder sb = new StringBuilder();

                // Selection-side count view model, a different type from the report model
                // ResultCountHistoryViewModel.
                var vmC = SelectedViewModel as ResultHistoryCountViewModel;
                if (vmC != null)
                {
                    sb.AppendLine(ResultCountHistory_Record.GetPropertyNames());
                    foreach (var item in vmC.GetData())
                    {
                        sb.AppendLine(item.GetFormattedText());
                    }
                    
                }
                else
                {
                    // The unqualified rejects type here is the selection-side view model, not the
                    // fully qualified report view model of the same simple name; any other type
                    // leaves the builder empty.
                    var vmR = SelectedViewModel as ResultHistoryRejectsViewModel;
                    if (vmR != null)
                    {
                        sb.AppendLine(ResultHistoryRejects_Record.GetPropertyNames());
                        foreach (var item in vmR.GetData())
                        {
                            sb.AppendLine(item.GetFormattedText());
                        }
                    }  
                }
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception)
            {

            }
            
        }

        /// <summary>
        /// Replaces the selection with a fresh default of the same history type built with the
        /// line's id-name tables, then writes all selections; for any other HistoryType only the
        /// save runs.
        /// </summary>
        private void ResetSelection2Default()
        {
            if (SelectedViewModel.HistoryType == ResultHistoryType.ResultHistoryCount)
            {
                SelectedViewModel = (ResultHistoryCountViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.ResultHistoryCount, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);
            }
            else if (SelectedViewModel.HistoryType == ResultHistoryType.ResultHistoryRejects)
            {
                SelectedViewModel = (ResultHistoryRejectsViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.ResultHistoryRejects, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);
            }

            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        /// <summary>
        /// Returns false only when the type really changes, the current view model holds data
        /// (IsValid4WebPal) and the user cancels the warning; e.g. Count with loaded data switching
        /// to Rejects prompts, while Count with no data switches silently.
        /// </summary>
        private bool CheckSelectedViewModel(string newEnum)
        {
            bool result = true;
            if (SelectedViewModel.HistoryType.ToString() != newEnum)
            {
                if (SelectedViewModel.IsValid4WebPal())
                {
                    SortedList<string, object> props = new SortedList<string, object>() {
                            { "Msg", Quavoria.UP.Client.WPF.LangResources.LangResources.SelectedViewModel_ContainsData },
                            { "MsgType", Quavoria.Project.UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.OkCancel }
                        };

                    messageWindowFactory.CreateNewWindow(props);
                    if (messageWindowFactory.IsCancel)
                    {
                        return false;
                    }
                    else
                    {
                        result = true;
                    }
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Unhooks the change handler from the old view model, creates an empty-parameter view
        /// model of the new type, swaps it into the collection by display name and line, and
        /// selects it. The rejects view model also gets the line's id-name tables and
        /// PostInitialize before it is added; the count view model does not.
        /// </summary>
        private void SwitchSelectedViewModel(string newEnum)
        {
            if (SelectedViewModel.HistoryType.ToString() != newEnum)
            {
                SelectedViewModel.DetachPropertyChangedEventHandler(OnViewModelPropertyChanged);

                ResultHistoryViewModel vm;

                switch (newEnum)
                {
                    case "ResultHistoryCount":
                        vm = (ResultHistoryCountViewModel)SelectedViewModel.Create(ThematicModelType.ResultHistoryCount, new List<KeyValueObject>(), SelectedLine, false);
                        ViewModelCollection.RemoveViewModel(SelectedViewModel.DisplayName, SelectedViewModel.Line.Name);
                        ViewModelCollection.AddViewModel(vm);
                        SelectedViewModel = vm;
                        break;

                    case "ResultHistoryRejects":
                        vm = (ResultHistoryRejectsViewModel)SelectedViewModel.Create(ThematicModelType.ResultHistoryRejects, new List<KeyValueObject>(), SelectedLine, false);
                        vm.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                        vm.PostInitialize();
                        ViewModelCollection.RemoveViewModel(SelectedViewModel.DisplayName, SelectedViewModel.Line.Name);
                        ViewModelCollection.AddViewModel(vm);
                        SelectedViewModel = vm;
                        break;

                    default:
                        break;
                }
                // Hooks whatever is selected now: the new view model, or the old one again when
                // newEnum matched no case.
                SelectedViewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }
        }

        /// <summary>
        /// Finds ResultHistoryType by its assembly-qualified name through reflection and wraps each
        /// member, in the order Enum.GetValues returns them, with a localized label.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> result = new ObservableCollection<LocalizedEnumWrapperViewModel>();

            Array vals = null;
            Type type = Type.GetType("Quavoria.UP.Base.Models.ResultHistoryType, Quavoria.UP.Base");
            if (type != null)
            {
                vals = Enum.GetValues(type);
            }

            const string resource = "Enum_ResultHistoryType";
            foreach (var item in vals)
            {
                // Each entry uses the resource key "Enum_ResultHistoryType.<value>", for example
                // "Enum_ResultHistoryType.ResultHistoryCount".
                result.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), "ResultHistoryType", resource + "." + item.ToString())));
            }
            return result;
        }

        /// <summary>
        /// True toggles the left menu, false the right one.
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
        /// Starts the first step only when the worker is idle; its completion chains the remaining
        /// steps.
        /// </summary>
        private void Initialize()
        {
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Skips when nothing is selected or a step is running. It may ask to confirm a history
        /// update, then shows any message from CheckSelection; with IsOpenInNewTab the query is
        /// opened in another tab and not loaded here, otherwise the LoadData step starts.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel != null)
            {
                if (!BgWorker.IsBusy)
                {
                    if (SelectedViewModel.Parameters.UpdateHistoryData)
                    {
                        SortedList<string, object> props = new SortedList<string, object>() {
                            { "Msg", Quavoria.UP.Client.WPF.LangResources.LangResources.ThematicViewModel_UpdateResultHistory },
                            { "MsgType", Quavoria.Project.UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.OkCancel }
                        };

                        messageWindowFactory.CreateNewWindow(props);
                        if (messageWindowFactory.IsCancel)
                        {
                            return;
                        }
                    }

                    // ObjectValue carries the message type and Key the message text when the
                    // selection has a problem.
                    var result = SelectedViewModel.CheckSelection();

                    // handling error info
                    if (result.ObjectValue is Quavoria.Project.UiMessage.eType)
                    {
                        var msType = (Quavoria.Project.UiMessage.eType)result.ObjectValue;
                        var msgBoxType = MessageBoxType.Ok;

                        // An Error or other type gets an Ok box and always aborts after it closes;
                        // a Warning gets OkCancel and continues only on OK.
                        if (msType == Quavoria.Project.UiMessage.eType.Warning)
                            msgBoxType = MessageBoxType.OkCancel;

                        SortedList<string, object> props = new SortedList<string, object>() {
                            { "Msg", result.Key },
                            { "MsgType", msType },
                            { "MsgBoxType", msgBoxType }
                        };

                        messageWindowFactory.CreateNewWindow(props);
                        if (messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok)
                        {
                            return;
                        }
                    }

                    if (IsOpenInNewTab)
                    {
                        Utility.OpenInNewTab(SelectedViewModel, (ThematicModelType)Enum.Parse(typeof(ThematicModelType), SelectedViewModel.Name));
                        return;
                    }

                    BgwOperation = BackgoundWorkerOperation.LoadData;
                    BgWorker.RunWorkerAsync();
                }
            }         
        }

        /// <summary>
        /// Writes logo paths and classification settings into the selected view model's
        /// ReportEnvironment, then passes data, filter records and parameters to the report of the
        /// same history type before setting its environment and zoom and redrawing. Logo paths are
        /// plain concatenation, so ResourcesDirectory needs a trailing separator.
        /// </summary>
        private void LoadWebPalReport()
        {
            SortedList<string, string> reportEnvironment = SelectedViewModel.ReportEnvironment;
            reportEnvironment["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            reportEnvironment["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            reportEnvironment["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            reportEnvironment["Classification"] = ConfigurationParameters.Classification;
            reportEnvironment["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;

            if (SelectedViewModel.HistoryType == ResultHistoryType.ResultHistoryCount)
            {
                var vm = SelectedViewModel as ResultHistoryCountViewModel;
                ResultHistoryCountVM.InsertData(vm.GetData(), vm.FilterDocRecords, vm.Parameters.GetParameters());
                ResultHistoryCountVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
                ResultHistoryCountVM.UpdateReport();
            }
            else if (SelectedViewModel.HistoryType == ResultHistoryType.ResultHistoryRejects)
            {
                ResultHistoryRejectsViewModel vm = SelectedViewModel as ResultHistoryRejectsViewModel;
                ResultHistoryRejectsVM.InsertData(vm.GetData(), vm.FilterDocRecords, vm.Parameters.GetParameters(), vm.RejectsParameters.GetParameters());
                ResultHistoryRejectsVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
                ResultHistoryRejectsVM.UpdateReport();
            }
        }

        /// <summary>
        /// Runs on the worker thread and is awaited through Result in LoadFromDatabaseBGW. Only the
        /// connection string of the model's Target database is set; other targets keep theirs. With
        /// IsWebPalReport a report request is sent expecting a DataSet for count and a DataTable
        /// for rejects; otherwise an empty CmdDelReturn comes back and no request is made.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            // set correct Connection String, based on selected Target
            if (SelectedViewModel.ThematicModel.Target == Base.Database.Models.QuavoriaDbType.ResultDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            else if (SelectedViewModel.ThematicModel.Target == Base.Database.Models.QuavoriaDbType.ParamDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }

            CmdDelReturn result = new CmdDelReturn();
            SelectedViewModel.ThematicModel.SelectedCommand = WebApiCommand.SelectData;
            if (IsWebPalReport)
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
                if (SelectedViewModel.HistoryType == ResultHistoryType.ResultHistoryCount)
                {
                    result = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, Base.WebApi.SerializationType.Binary, typeof(System.Data.DataSet), true);
                }
                else if (SelectedViewModel.HistoryType == ResultHistoryType.ResultHistoryRejects)
                {
                    result = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, Base.WebApi.SerializationType.Binary, typeof(System.Data.DataTable), true);
                }
            }
            else
            {
                SelectedViewModel.ThematicModel.ReturnType = Base.Models.WebApiReturnType.None;
            }
            return result;
        }

        /// <summary>
        /// Keeps everything from the first '(' of the old name, e.g. "Title (L1)" becomes the new
        /// localized title plus " (L1)". Also relabels the type entries and redraws the report when
        /// the selection has data.
        /// </summary>
        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();
            string displayName = Quavoria.UP.Client.WPF.LangResources.LangResources.Tab_ResultHistoryContainer;
            if (DisplayName.Contains('('))
            {
                displayName = displayName + " " + DisplayName.Substring(DisplayName.IndexOf('('), DisplayName.Length - DisplayName.IndexOf('('));
            }
            DisplayName = displayName;

            foreach (var item in EnumValues)
            {
                item.UpdateLanguage();
            }

            OnPropertyChanged("NewSelectionName");

            if (SelectedViewModel != null && SelectedViewModel.IsValid4WebPal())
            {
                LoadWebPalReport();
            }
        }

        #endregion CommandsActions

        #region Methods

        /// <summary>
        /// Cancels a running command first, then serializes the selections, then detaches the
        /// worker handlers so a late completion no longer reaches this instance.
        /// </summary>
        public override void OnClosing()
        {
            if (CancelEnabled)
            {
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);
            }
            if (ViewModelCollection != null)
            {
                // With automatic persistence on, the written selections also become their backup;
                // otherwise they are only written.
                ViewModelCollection.Serialize(ConfigurationParameters.AutomaticChangePersistence ? ThematicModelSerialization.SetBackup : ThematicModelSerialization.None);
            }
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        #endregion Methods

        #region EventHandler

        /// <summary>
        /// Receives changes from the thematic view models, their parameter view models and both
        /// report view models; each property name selects one reaction.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TriggeredViewCommand")
            {
                // just triggered by the command as no properties has been changed in thr ui
                return;
            }
            else if (e.PropertyName == "WeeklyOrDaily")
            {
                // Switching weekly and daily only marks that the rejects data must be reloaded;
                // nothing is fetched here.
                var vm = SelectedViewModel as ResultHistoryRejectsViewModel;
                if (vm != null)
                {
                    vm.PropertiesWithMandatoryReloadChanged = true;                
                }
            }
            else if (e.PropertyName == "TopNOrErrorGroups")
            {
                var vm = SelectedViewModel as ResultHistoryRejectsViewModel;
                if (vm != null)
                {
                    vm.PropertiesWithMandatoryReloadChanged = true;
                }
                // Only a ResultHistoryRejectsParametersViewModel may raise this name, since sender
                // is dereferenced after the cast. True shows the error-code filter and hides the
                // error-group filter, false the reverse; both are deactivated so neither stays
                // applied after the switch.
                var val = (sender as ResultHistoryRejectsParametersViewModel).TopNOrErrorGroups;
                SelectedViewModel.SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorGroups, "IsVisible", !val);
                SelectedViewModel.SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorGroups, "IsActive", false);

                SelectedViewModel.SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorCode, "IsVisible", val);
                SelectedViewModel.SetQueryObjectViewModelProperty(QueryObjectTarget.ErrorCode, "IsActive", false);
            }
            else if (e.PropertyName == "Update")
            {
                // Redraws the report only when the sender's Update flag is true and report mode is
                // on.
                var vm = sender as ResultHistoryViewModel;
                if (vm != null)
                {
                    if (vm.Update)
                    {
                        if (IsWebPalReport)
                        {
                            LoadWebPalReport();
                        }
                    }
                }
            }
            else if (e.PropertyName == "ZoomSettings")
            {
                // Zoom changed in either report is stored in the collection, and LoadWebPalReport
                // passes it back on the next redraw.
                var vmC = sender as ResultCountHistoryViewModel;
                if (vmC != null)
                {
                    ViewModelCollection.SetZoomSettings(vmC.ZoomSettings);
                }
                else
                {
                    var vmR = sender as Quavoria.UP.Reporting.WPF.Reports.ResultHistoryRejects.ResultHistoryRejectsViewModel;
                    if (vmR != null)
                    {
                        ViewModelCollection.SetZoomSettings(vmR.ZoomSettings);
                    }
                }
            }
            else if (e.PropertyName == "IsFavourite")
            {
                // Re-raises SelectedViewModel so bindings that read its favourite state refresh.
                OnPropertyChanged("SelectedViewModel");
            }
        }

        /// <summary>
        /// Runs on a pool thread while IsBusy is true, so Start turns off and Cancel on.
        /// BgwOperation is fixed for the run, so exactly one of the three branches does work.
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
                LoadFromDatabaseBGW();
            }
            if (BgwOperation == BackgoundWorkerOperation.InitializeReports)
            {
                InitializeReportsBGW();
            }
        }

        /// <summary>
        /// IsBusy is already false here, which turns Start back on and Cancel off. An error shows a
        /// message and stops the chain; otherwise the next step is chosen from the one that just
        /// finished.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (e.Error != null)
            {
                Quavoria.Project.UiMessage.eType msTyp;
                string msg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out msTyp);

                SortedList<string, object> props = new SortedList<string, object>() {
                        { "Msg", msg },
                        { "MsgType", msTyp },
                        { "MsgBoxType", MessageBoxType.Ok }
                    };

                messageWindowFactory.CreateNewWindow(props);
                return;
            }

            // If the operation was successful, save result into current session
            if (!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    ContainerViewModel cVM = e.Result as ContainerViewModel;
                    if (cVM != null)
                    {
                        ViewModelCollection = cVM;
                        // Picks the view model to show first; if it is not a
                        // ResultHistoryViewModel the chain stops and the reports are never
                        // created.
                        if (Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) is ResultHistoryViewModel vm)
                        {
                            SelectedViewModel = vm;
                        }
                        else
                        {
                            return;
                        }

                        // Restarting from the completed handler works because IsBusy is already
                        // false.
                        BgwOperation = BackgoundWorkerOperation.InitializeReports;
                        BgWorker.RunWorkerAsync();
                        return;
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.InitializeReports)
                {
                    // A transferred view model with TransferedLoadData loads at once; without one,
                    // LoadLastQuery re-runs a stored-last or to-be-triggered selection through
                    // ExecuteAction, including its prompts.
                    if (TransferedViewModel != null && TransferedLoadData)
                    {
                        BgwOperation = BackgoundWorkerOperation.LoadData;
                        BgWorker.RunWorkerAsync();
                        return;
                    }
                    else if (TransferedViewModel == null && ConfigurationParameters.LoadLastQuery && (SelectedViewModel.IsStoredLast || SelectedViewModel.ToBeTriggered))
                    {
                        ExecuteAction();
                        return;
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // After a load the report is drawn only when data arrived; otherwise a
                    // success-type "no data" box appears.
                    if (IsWebPalReport)
                    {
                        if (SelectedViewModel.IsValid4WebPal())
                        {
                            LoadWebPalReport();
                        }
                        else
                        {
                            SortedList<string, object> props = new SortedList<string, object>() {
                                { "Msg", Quavoria.UP.Client.WPF.LangResources.LangResources.General_NoData },
                                { "MsgType", Quavoria.Project.UiMessage.eType.Success },
                                { "MsgBoxType", MessageBoxType.Ok }
                            };
                            messageWindowFactory.CreateNewWindow(props);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates both report view models and routes their changes, such as ZoomSettings, to
        /// OnViewModelPropertyChanged.
        /// </summary>
        private void InitializeReportsBGW()
        {
            ResultHistoryRejectsVM = new Quavoria.UP.Reporting.WPF.Reports.ResultHistoryRejects.ResultHistoryRejectsViewModel();
            ResultHistoryCountVM = new ResultCountHistoryViewModel();
            ResultHistoryRejectsVM.PropertyChanged += OnViewModelPropertyChanged;
            ResultHistoryCountVM.PropertyChanged += OnViewModelPropertyChanged;
        }

        /// <summary>
        /// Captures SelectedViewModel before the request so the records go to the view model that
        /// issued the query, then blocks this worker thread on the task and converts the raw table
        /// data into that view model's records.
        /// </summary>
        private void LoadFromDatabaseBGW()
        {
            var targetViewModel = SelectedViewModel;
            var loadTask = LoadData();
            var resLoadData = loadTask.Result;

            object data = resLoadData.GetValue(false);

            if (IsWebPalReport)
            {
                if (targetViewModel.HistoryType == ResultHistoryType.ResultHistoryCount)
                {
                    (targetViewModel as ResultHistoryCountViewModel).Data = WebPalFunctions.GetResultHistoryCount(data as System.Data.DataSet, (IResultHistory)targetViewModel.ThematicModel);
                }
                else if (targetViewModel.HistoryType == ResultHistoryType.ResultHistoryRejects)
                {
                    (targetViewModel as ResultHistoryRejectsViewModel).Data = WebPalFunctions.GetResultHistoryRejects(data as System.Data.DataTable, (IResultHistoryRejects)(targetViewModel.ThematicModel));
                }
            }
        }

        /// <summary>
        /// Builds the container model for this class and line, ensures a "Default" count selection,
        /// and prepares each view model with the line, its id-name tables and the change handler.
        /// Where a test-repetition filter exists its "DirectTest" option is removed; First() throws
        /// if that option is missing, and the exception reaches the completed handler as e.Error.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            ContainerModel cM = ContainerModel.Create("ResultHistoryContainerViewModel", AppWorkspace.ObjectSerializerContext);
            cM.Initialize(SelectedLine.Name);
            ContainerViewModel cVM = new ContainerViewModel(cM, SelectedLine.Name);
            Utility.CreateDefaultModel(cVM, "Default", ThematicModelType.ResultHistoryCount, SelectedLine, DbConnectionString);

            foreach (ThematicViewModel vm in cVM.ThematicViewModels)
            {
                vm.Line = SelectedLine;
                vm.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                vm.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);

                if (vm.ContainsQueryObjectViewModel(QueryObjectTarget.TestRepetition))
                {
                    if (vm.GetQueryObjectViewModelByKey(QueryObjectTarget.TestRepetition, false) is StaticSqlQueryObjectViewModel qo)
                    {
                        int index = qo.EnumValues.IndexOf(qo.EnumValues.Where(i => i.EnumName == "DirectTest").First());
                        qo.EnumValues.RemoveAt(index);
                    }
                }
                vm.PostInitialize();
            }

            // Handed to Bgw_RunWorkerCompleted, which assigns it to ViewModelCollection on the
            // starting thread.
            e.Result = cVM;
        }

        #endregion EventHandler
    }
}
