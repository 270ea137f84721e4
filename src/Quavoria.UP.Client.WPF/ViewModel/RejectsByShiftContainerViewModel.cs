/*
 * Hosts a reject-by-shift workspace tab for one test line. On construction a single
 * BackgroundWorker builds the line's container of saved selections. When that finishes, the report
 * view model is wired up, a selection is chosen, and a data load may start automatically. The
 * BgwOperation field tells the worker's DoWork and RunWorkerCompleted handlers which job is
 * running, so it is set before every RunWorkerAsync call and must not change mid-run. Loaded rows
 * come back either as a report DataSet or as a plain DataTable, depending on IsWebPalReport.
 * Drill-down commands from the report open a reject-messages tab through ApplicationCallback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Quavoria.Project;
using static Quavoria.Project.UiMessage;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Reports.RejectByShift;

namespace Quavoria.UP.Client.WPF.ViewModel;

public class RejectsByShiftContainerViewModel : WorkspaceViewModel
    {
        private readonly Client.WPF.Models.IWindowFactory messageWindowFactory;
        private readonly string DbConnectionString;
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly FMLine SelectedLine;
        /// <summary>
        /// One worker serves both initialization and data loading. Every caller checks IsBusy first
        /// because RunWorkerAsync throws InvalidOperationException while a run is in progress.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        /// <summary>
        /// TransferedViewModel, TransferedLoadData and ExternalTrigger come from whoever opened
        /// this tab. After initialization they decide which selection is shown and whether loading
        /// starts at once.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;
        private readonly ConfigurationParameterModel ConfigurationParameters;

        #region Commands

        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _saveSelectionCommand;
        private RelayCommand _createSelectionCommand;
        private RelayCommand _resetSelectionCommand;
        private RelayCommand _removeSelectionCommand;
        private RelayCommand _toggleLeftMenuCommand;
        private RelayCommand _collapseSelectionsCommand;
        private RelayCommand _expandSelectionsCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _copyDataToClipboardCommand;

        #endregion

        #region Member Fields

        /// <summary>
        /// Read by both Bgw_DoWork and Bgw_RunWorkerCompleted to pick their branch. Its value
        /// therefore has to stay fixed from RunWorkerAsync until completion.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;

        private ContainerViewModel viewModelCollection;

        private RejectsByShiftViewModel selectedViewModel;

        /// <summary>
        /// Stays null until initialization completes, because Bgw_RunWorkerCompleted creates it
        /// there. LoadWebPalReport dereferences it, so report rendering depends on initialization
        /// having finished.
        /// </summary>
        private RejectByShiftViewModel rejectByShiftVM;

        private bool cancelEnabled;
        private bool isHeaderExpanded;
        private bool isOpenInNewTab;
        private bool isCollapsed;

        #endregion

        #region Public Properties

        public ContainerViewModel ViewModelCollection
        {
            get { return viewModelCollection; }
            set
            {
                // A null value is ignored, so once a container is set it can be replaced but never
                // cleared.
                if (value == viewModelCollection || value == null) return;
                viewModelCollection = value;
                OnPropertyChanged("ViewModelCollection");
            }
        }

        /// <summary>
        ///     Currently selected viewmodel.
        /// </summary>
        public RejectsByShiftViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                RejectsByShiftViewModel viewModel = value;
                if
                (
                    viewModel == selectedViewModel
                    || viewModel == null
                ) return;
                // This block runs only when replacing an earlier selection. The old one loses its
                // IsStoredLast flag and is set to ignore property changes, and the new one
                // re-raises its notifications. On the very first assignment none of this happens.
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel
                        .SetPropertyChangedToIgnore();
                    viewModel
                        .TriggerPropertyChangeNotification();
                }
                selectedViewModel = viewModel;
                // The selection named "Default" is never flagged as stored last. A selection that
                // is flagged can be run automatically after initialization when LoadLastQuery is
                // enabled.
                if (selectedViewModel.DisplayName != "Default")
                {
                    selectedViewModel.IsStoredLast = true;
                }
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

        public RejectByShiftViewModel RejectByShiftVM
        {
            get { return rejectByShiftVM; }
            set
            {
                if (value == rejectByShiftVM) return;
                rejectByShiftVM = value;
                OnPropertyChanged("RejectByShiftVM");
            }
        }

        #endregion

        #region Constructor

        public RejectsByShiftContainerViewModel(
            bool isLocal,
            CommonAppWorkspace commonAppWorkspace,
            ConfigurationParameterModel configurationParameters,
            string tabDisplayName,
            string dbConnectionString,
            FMLine selectedLine,
            ThematicViewModel transferedViewModel = null,
            bool transferedLoadData = false,
            bool externalTrigger = false
        )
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

            BgWorker.DoWork +=
                Bgw_DoWork;
            BgWorker.RunWorkerCompleted +=
                Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            Initialize();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Used by UI to display the name of the test line.
        /// </summary>
        public string ActiveLine
        {
            get
            {
                // Falls back to fixed text when no line is set or the line has a null or empty
                // name.
                if (SelectedLine is not null
                    && !string.IsNullOrEmpty(SelectedLine.Name))
                    return SelectedLine.Name;
                return "Line not defined";
            }
        }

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

        public bool IsWebPalReport
        {
            get { return isWebPalReport; }
            set
            {
                if (value == isWebPalReport) return;
                isWebPalReport = value;
                OnPropertyChanged("IsWebPalReport");
            }
        }

        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                if (value == isCollapsed)
                    return;
                isCollapsed = value;
                // Besides storing the flag, it pushes the collapsed or expanded state to every
                // query-object view in the container.
                Utility
                    .CollapseQueryObjectViews(value, ViewModelCollection);
                OnPropertyChanged("IsCollapsed");
            }
        }

        public bool IsSelectedViewModel
        {
            get { return SelectedViewModel is not null; }
        }

        public bool CanExecute
        {
            get
            {
                // True only when a selection exists and no worker run is active, since the worker
                // sets StartEnabled false while it runs.
                if (SelectedViewModel is not null
                    && StartEnabled)
                    return true;
                return false;
            }
        }

        public bool CanAdd
        {
            get
            {
                // Adding a selection needs a non-blank name (whitespace-only names are rejected)
                // and an existing selection to copy from.
                if (!string.IsNullOrWhiteSpace(NewSelectionName)
                    && SelectedViewModel is not null)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Defaults: Start is enabled before any run, the left menu is open, and report mode is on.
        /// Report mode makes LoadData request a DataSet.
        /// </summary>
        private bool startEnabled = true;
        private bool isLeftMenuExpanded = true;
        private bool isWebPalReport = true;

        /// <summary>
        /// Read from the language resources once, when the instance is created. UpdateLanguage
        /// raises a change notification for it but does not reassign it.
        /// </summary>
        private string newSelectionName =
            LangResources.LangResources.ThematicViewModel_NewSelectionName;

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

        #region Command Properties

        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand is null)
                {
                    // No can-execute predicate is given, so ExecuteAction does its own checks for
                    // a missing selection and a busy worker.
                    _executeCommand = new RelayCommand(param =>
                    {
                        ExecuteAction();
                    });
                }
                return _executeCommand;
            }
        }

        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand is null)
                {
                    _toggleHeaderCommand = new RelayCommand(param =>
                    {
                        ToggleHeader();
                    });
                }
                return _toggleHeaderCommand;
            }
        }

        public ICommand SaveSelectionCommand
        {
            get
            {
                if (_saveSelectionCommand is null)
                {
                    _saveSelectionCommand = new RelayCommand(param =>
                    {
                        Utility.SaveViewModelSelection(ViewModelCollection);
                    }, param => IsSelectedViewModel);
                }
                return _saveSelectionCommand;
            }
        }

        public ICommand CreateSelectionCommand
        {
            get
            {
                if (_createSelectionCommand is null)
                {
                    _createSelectionCommand = new RelayCommand(param =>
                    {
                        // The selection returned by Utility becomes the current one. The cast
                        // requires Utility to return a RejectsByShiftViewModel.
                        SelectedViewModel = (RejectsByShiftViewModel) Utility
                            .NewViewModelSelection(
                                SelectedViewModel,
                                NewSelectionName,
                                ViewModelCollection,
                                OnViewModelPropertyChanged);
                    }, param => CanAdd);
                }
                return _createSelectionCommand;
            }
        }

        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand is null)
                {
                    _removeSelectionCommand = new RelayCommand(param =>
                    {
                        // Removal is handed to Utility, along with the handler to detach.
                        // SelectedViewModel is not reassigned in this command.
                        Utility.RemoveViewModelSelection(
                            SelectedViewModel,
                            ViewModelCollection,
                            OnViewModelPropertyChanged);
                    }, param => IsSelectedViewModel);
                }
                return _removeSelectionCommand;
            }
        }

        public ICommand ResetSelectionCommand
        {
            get
            {
                if (_resetSelectionCommand is null)
                {
                    _resetSelectionCommand = new RelayCommand(param =>
                    {
                        ResetSelection2Default();
                    }, param => IsSelectedViewModel);
                }
                return _resetSelectionCommand;
            }
        }

        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                if (_toggleLeftMenuCommand is null)
                {
                    _toggleLeftMenuCommand = new RelayCommand(param =>
                        {
                            ToggleMenu(true);
                        });
                }
                return _toggleLeftMenuCommand;
            }
        }

        public ICommand CollapseSelectionsCommand
        {
            get
            {
                if (_collapseSelectionsCommand is null)
                {
                    _collapseSelectionsCommand = new RelayCommand(param =>
                    {
                        Utility
                            .CollapseQueryObjectViews(true, ViewModelCollection);
                    }
                    );
                }
                return _collapseSelectionsCommand;
            }
        }

        public ICommand ExpandSelectionsCommand
        {
            get
            {
                if (_expandSelectionsCommand is null)
                {
                    _expandSelectionsCommand = new RelayCommand(param =>
                    {
                        Utility
                            .CollapseQueryObjectViews(false, ViewModelCollection);
                    }
                    );
                }
                return _expandSelectionsCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand is null)
                {
                    _cancelCommand = new RelayCommand(param =>
                    {
                        // Cancellation goes through Utility.CancelWebApiCommand with the workspace
                        // and the local/remote flag, and is enabled only while a worker run is
                        // active.
                        Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);
                    },
                    param => CancelEnabled);
                }
                return _cancelCommand;
            }
        }

        public ICommand CopyDataToClipboardCommand
        {
            get
            {
                if (_copyDataToClipboardCommand is null)
                {
                    _copyDataToClipboardCommand = new RelayCommand(param =>
                        {
                            CopyDataToClipboard();
                        },
                        param => IsSelectedViewModel);
                }
                return _copyDataToClipboardCommand;
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// Builds tab-separated text for the clipboard: a header line of property names, then one
        /// line per record. For example, two records give three lines. Any exception, including a
        /// failed cast of an item in Data, is caught and dropped without a message.
        /// </summary>
        private void CopyDataToClipboard()
        {
            try
            {
                Clipboard.Clear();
                StringBuilder myStringBuilder = new StringBuilder();
                myStringBuilder.AppendLine(TbRejectSv_Record.GetPropertyNames());
                foreach (TbRejectSv_Record item in SelectedViewModel.Data)
                {
                    myStringBuilder.AppendLine(item.GetFormattedText());
                }
                Clipboard.SetText(myStringBuilder.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Swaps the current selection for the one Utility returns after resetting to defaults,
        /// using the line's id/name tables. It then saves the whole collection so the reset
        /// persists.
        /// </summary>
        private void ResetSelection2Default()
        {
            SelectedViewModel = (RejectsByShiftViewModel)Utility
                .ResetSelection2Default(
                    ViewModelCollection,
                    SelectedViewModel,
                    ThematicModelType.RejectsByShift,
                    SelectedLine,
                    DbConnectionString,
                    this.ConfigurationParameters.IdNameTableCollection[SelectedLine.Name],
                    OnViewModelPropertyChanged);
            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        /// <summary>
        /// Only a true argument changes anything; false leaves every menu as it is.
        /// </summary>
        private void ToggleMenu(bool leftOrRight)
        {
            if (leftOrRight)
            {
                IsLeftMenuExpanded = !IsLeftMenuExpanded;
            }
        }

        private void ToggleHeader()
        {
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        #endregion

        #region Initialization/Loading Logic

        /// <summary>
        /// If the worker is already busy, the call returns silently and no initialization is
        /// queued.
        /// </summary>
        private void Initialize()
        {
            if (BgWorker.IsBusy)
                return;
            BgwOperation = BackgoundWorkerOperation.Initialize;
            BgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the selection's validation first, then either opens the selection in a new tab or
        /// starts a background load. Either path returns early when there is no selection or the
        /// worker is busy.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel is null
                || BgWorker.IsBusy)
                return;

            KeyValueObject result = SelectedViewModel.CheckSelection();

            // Validation reports a warning by placing an eType in ObjectValue. Any other value
            // means the run continues straight on.
            if (result.ObjectValue is eType)
            {
                #region Handling long running time and high amount of legit database requests on multiple subprocesses of a line

                SortedList<string, object> messageBoxData;
                eType messageType = (eType)result.ObjectValue;

                MessageBoxType messageBoxType = MessageBoxType.Ok;

                // Only Decision gets an OK/Cancel box. For example, Decision followed by OK
                // continues the run, while Decision followed by Cancel returns.
                if (messageType == eType.Decision)
                {
                    messageBoxType = MessageBoxType.OkCancel;
                }

                messageBoxData = new SortedList<string, object>()
                {
                    {"Msg",result.Key},
                    {"MsgType",messageType},
                    {"MsgBoxType",messageBoxType}
                };

                messageWindowFactory.CreateNewWindow(messageBoxData);

                // An Info warning always aborts the run after it is shown. A Decision aborts only
                // if the user cancels the box.
                if (messageWindowFactory.IsCancel
                    || messageBoxType == MessageBoxType.Ok)
                {
                    return;
                }
                #endregion
            }

            // Opening in a new tab returns before the worker starts, so this tab's data stays
            // unchanged.
            if (IsOpenInNewTab)
            {
                Utility.OpenInNewTab(SelectedViewModel, ThematicModelType.RejectsByShift);
                return;
            }
            BgwOperation = BackgoundWorkerOperation.LoadData;
            BgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Fills the report environment from the configuration, feeds the selection's data into the
        /// report view model, and renders it. It is called after a report-mode load and again after
        /// a language change.
        /// </summary>
        private void LoadWebPalReport()
        {
            var reportEnvArgs = SelectedViewModel.ReportEnvironment;
            // Paths are joined by plain concatenation, so ResourcesDirectory needs its own
            // trailing separator. For example, "res/" plus "logo.png" gives "res/logo.png".
            reportEnvArgs["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            reportEnvArgs["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            reportEnvArgs["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            reportEnvArgs["Classification"] = ConfigurationParameters.Classification;
            reportEnvArgs["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;
            // Falls back to an empty string when the environment has no BaseTypeOrType entry.
            string baseTypeOrType = "";
            if (reportEnvArgs.ContainsKey("BaseTypeOrType"))
            {
                baseTypeOrType = reportEnvArgs["BaseTypeOrType"];
            }

            // Data is inserted first, then the environment and the container's zoom settings are
            // applied, and UpdateReport renders the result last.
            this.RejectByShiftVM.InsertData(
                SelectedViewModel.Data,
                SelectedViewModel.ResultCount,
                baseTypeOrType,
                SelectedViewModel.FilterDocRecords);
            RejectByShiftVM.SetReportEnviroment(reportEnvArgs, ViewModelCollection.ZoomSettings);
            RejectByShiftVM.UpdateReport();
        }

        /// <summary>
        /// Builds a reject-messages query from the current selection and switches on the filters
        /// that match the clicked cell: all error sequences, the shift, the type or base type, and
        /// the error code. It then asks the application to open it in a new tab with data loading
        /// enabled.
        /// </summary>
        private void CallRejectMessagesViewModelContainer(
            string shiftId,
            string typeName,
            string errorCode
        )
        {
            var container = SelectedViewModel
                .Create(
                    ThematicModelType.RejectMessages,
                    new List<KeyValueObject>(),
                    SelectedLine
                );
            // Gives the new container the same line's id/name tables that this tab uses.
            container
                .UpdateIdNameTables(
                    this.ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);

            if (container
                .ContainsQueryObjectViewModel(QueryObjectTarget
                    .ErrorSequence))
            {
                StaticSqlQueryObjectViewModel qo = container
                    .GetQueryObjectViewModelByKey(QueryObjectTarget
                        .ErrorSequence, false) as StaticSqlQueryObjectViewModel;
                qo.IsActive = true;
                qo.SetSelectedEnum(ErrorSequence.AllErrors.ToString());
            }

            if (container.ContainsQueryObjectViewModel(QueryObjectTarget.ShiftNames))
            {
                QueryObjectContainerViewModel qOContainer =
                    container
                        .GetQueryObjectViewModelByKey(
                        QueryObjectTarget.ShiftNames)
                    as QueryObjectContainerViewModel;
                qOContainer.IsActive = true;
                if (qOContainer
                        .QueryObjectViewModels
                        .Count > 0)
                {
                    IdNameTableQueryObjectViewModel qO = qOContainer
                        .QueryObjectViewModels.First() as IdNameTableQueryObjectViewModel;
                    // Convert.ToInt32 turns a missing (null) ShiftId into 0 and throws
                    // FormatException for non-numeric text. The shift filter is set on the first
                    // entry of the shift-name container.
                    qO?.SetSelectedItem4Callback(Convert.ToInt32(shiftId));
                }
            }


            // A selection that is not base-typed filters by Type, otherwise by BaseType. The same
            // flag drives the BaseTypeOrType enum and the choice of filter further down.
            bool hasReturnType = !SelectedViewModel.IsBaseType;
            if (container.QueryObjectViewModels.Any(
                    i => i is QueryObjectContainerViewModel { ViewModelContainerKey: "BaseTypeOrType" }))
            {
                QueryObjectContainerViewModel baseTypeOrTypeContainer =
                    container
                        .QueryObjectViewModels
                        .Where(i =>
                            i is QueryObjectContainerViewModel { ViewModelContainerKey: "BaseTypeOrType" })
                        .First() as QueryObjectContainerViewModel;
                baseTypeOrTypeContainer
                    .SetSelectedEnum(hasReturnType
                        ? BaseTypeOrType.Type.ToString()
                        : BaseTypeOrType.BaseType.ToString());
                baseTypeOrTypeContainer.IsActive = true;
            }

            if (container
                    .ContainsQueryObjectViewModel(QueryObjectTarget
                        .Type)
                && container
                    .ContainsQueryObjectViewModel(
                        QueryObjectTarget.BaseType))
            {
                IdNameTableQueryObjectViewModel typeVM =
                    container.GetQueryObjectViewModelByKey(
                        QueryObjectTarget.Type) as
                        IdNameTableQueryObjectViewModel;
                IdNameTableQueryObjectViewModel baseTypeVM =
                    container.GetQueryObjectViewModelByKey(
                            QueryObjectTarget
                                .BaseType) as
                        IdNameTableQueryObjectViewModel;

                if (hasReturnType)
                {
                    typeVM.IsActive = true;
                    // A "Total" cell maps to "*" and any other type name is passed unchanged. For
                    // example, "Total" gives "*" and "A1" gives "A1".
                    typeVM.SetSelectedItem4Callback("Total" == typeName ? "*" : typeName);
                }
                else
                {
                    baseTypeVM.IsActive = true;
                    baseTypeVM.SetSelectedItem4Callback("Total" == typeName ? "*" : typeName);
                }
            }

            if (container
                .ContainsQueryObjectViewModel(QueryObjectTarget
                    .ErrorCode))
            {
                ValueListQueryObjectViewModel errorCodeVM =
                    container.GetQueryObjectViewModelByKey(QueryObjectTarget.ErrorCode,
                        false)
                        as
                        ValueListQueryObjectViewModel;
                errorCodeVM.IsActive = true;
                // The value list is emptied and then holds exactly one code. If the ErrorCode
                // parameter was missing, that entry is null.
                if (errorCodeVM.ValueList.Count > 0)
                {
                    errorCodeVM.ValueList.Clear();
                }
                errorCodeVM.ValueList.Add(errorCode);
            }

            // The new tab gets the same return mode as this one.
            if (IsWebPalReport)
            {
                container.ReturnType = WebApiReturnType.Report;
            }
            else
            {
                container.ReturnType = WebApiReturnType.DataTable;
            }

            // The keys mirror this class's constructor parameters. The new tab receives the
            // container and is told to load data immediately as an external trigger.
            ApplicationCallback
                .CallDelegates("AddWorkspaceViewModel",
                    new SortedList<string, object>
                    {
                        {
                            "ThematicModelType",
                            ThematicModelType.RejectMessages
                        },
                        {
                            "TransferedThematicViewModel",
                            container
                        },
                        {
                            "TransferedLoadData",
                            true
                        },
                        {
                            "ExternalTrigger",
                            true
                        }
                    });
        }


        /// <summary>
        /// A variant of the drill-down that presets no filters. Only the id/name tables and the
        /// return mode are copied into the new reject-messages container.
        /// </summary>
        private void CallRejectMessagesViewModelContainer2()
        {
            var container = SelectedViewModel
                .Create(
                    ThematicModelType.RejectMessages,
                    new List<KeyValueObject>(),
                    SelectedLine
                );
            container
                .UpdateIdNameTables(
                    this.ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);

            if (IsWebPalReport)
            {
                container.ReturnType = WebApiReturnType.Report;
            }
            else
            {
                container.ReturnType = WebApiReturnType.DataTable;
            }

            ApplicationCallback
                .CallDelegates("AddWorkspaceViewModel",
                    new SortedList<string, object>
                    {
                        {
                            "ThematicModelType",
                            ThematicModelType.RejectMessages
                        },
                        {
                            "TransferedThematicViewModel",
                            container
                        },
                        {
                            "TransferedLoadData",
                            true
                        },
                        {
                            "ExternalTrigger",
                            true
                        }
                    });
        }

        /// <summary>
        /// Points the query at the line's result or parameter database, using the workspace SQL
        /// host according to the model's target. It then requests the data in the shape that
        /// IsWebPalReport selects.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            if (SelectedViewModel
                    .ThematicModel.Target ==
                QuavoriaDbType.ResultDb)
            {
                SelectedViewModel
                        .ThematicModel.QueryObjectList.ResultDbConnectionString =
                    SelectedLine
                        .ResultDb.GetConnectionString(
                            AppWorkspace.SqlServerHost);
            }
            else
            if (SelectedViewModel
                    .ThematicModel.Target ==
                QuavoriaDbType.ParamDb
            )
            {
                SelectedViewModel
                        .ThematicModel.QueryObjectList.ParamDbConnectionString =
                    SelectedLine
                        .ParamDb.GetConnectionString(
                            AppWorkspace.SqlServerHost);
            }

            // IsBaseType is recomputed from the query list on every load. The drill-down later
            // reads it to choose between the Type and BaseType filters.
            SelectedViewModel.IsBaseType = SelectedViewModel.ThematicModel.QueryObjectList.IsBaseType();


            // This initial value is always replaced by one of the two branches below.
            CmdDelReturn result = new();


            // The two modes return different shapes. Report returns a DataSet and DataTable a
            // single DataTable. LoadFromDatabaseBGW casts the result according to IsWebPalReport,
            // so the requested type and that flag must stay in step.
            if (IsWebPalReport)
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
                result = await CommandDelegation
                    .Delegate(
                        IsLocal,
                        SelectedViewModel.ThematicModel,
                        AppWorkspace,
                        SerializationType.Binary,
                        typeof(DataSet)
                    );
            }
            else
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;
                result = await CommandDelegation
                    .Delegate(
                        IsLocal,
                        SelectedViewModel.ThematicModel,
                        AppWorkspace,
                        SerializationType.Binary,
                        typeof(DataTable)
                    );
            }

            return result;
        }

        #endregion

        #region Implementation of abstract base class: WorkspaceViewModel

        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();

            // Keeps the part from the first "(" to the end, as added when a container is created.
            // For example, "Rejects (2)" becomes the translated title followed by " (2)".
            // The container is updated only once ViewModelCollection has been set.
            string windowTitle =
                LangResources.LangResources.Tab_RejectsByShiftContainer;

            //Part in backets after newly created container
            if (DisplayName.Contains('('))
            {
                windowTitle += " " +
                               DisplayName.Substring(
                                   DisplayName.IndexOf('('),
                                   DisplayName.Length -
                                   DisplayName.IndexOf('(')
                               );
            }

            // The setter raises DisplayName itself, so the tab header updates.
            DisplayName = windowTitle;

            // Makes bindings re-read NewSelectionName after a language change.
            OnPropertyChanged("NewSelectionName");

            RejectsByShiftViewModel selectedViewModel = SelectedViewModel;

            // The report is rebuilt in the new language only when the current selection holds data
            // valid for it.
            if (selectedViewModel is not null
                && selectedViewModel.IsValid4WebPal())
            {
                LoadWebPalReport();
            }
        }

        public override void OnClosing()
        {
            // CancelEnabled is true only during a worker run, so a pending web request is
            // cancelled only then.
            if (CancelEnabled)
            {
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);
            }

            if (ViewModelCollection is not null)
            {
                // The container is saved with a backup only when automatic change persistence is
                // configured; otherwise it is saved with None.
                ViewModelCollection
                    .Serialize(ConfigurationParameters.AutomaticChangePersistence
                        ? ThematicModelSerialization.SetBackup
                        : ThematicModelSerialization.None);
            }

            // Unsubscribing means a run that finishes after the tab closes no longer reaches this
            // instance's handlers.
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -=
                Bgw_RunWorkerCompleted;
        }

        #endregion

        #region Event Handling and Notifications

        /// <summary>
        /// Handles property changes from the report view model and the thematic view models. It
        /// dispatches on property name: drill-down commands, zoom changes and favourite toggles.
        /// </summary>
        private void OnViewModelPropertyChanged(
            object sender,
            PropertyChangedEventArgs e
        )
        {
            if (e.PropertyName == "TriggeredViewCommand")
            {
                RejectByShiftViewModel rejectByShiftViewModel =
                    sender as RejectByShiftViewModel;

                if (rejectByShiftViewModel is not null)
                {
                    // "TsRejectByShift" carries the clicked cell's parameters, while
                    // "TsRejectByShift2" opens an unfiltered reject-messages tab.
                    if (rejectByShiftViewModel.TriggeredViewCommand.Command == "TsRejectByShift")
                    {
                        string shiftId;
                        // TryGetValue leaves the variable null when the key is absent, and null is
                        // what gets passed on.
                        rejectByShiftViewModel.TriggeredViewCommand.Parameters.TryGetValue("ShiftId", out shiftId);
                        string typeName;
                        rejectByShiftViewModel.TriggeredViewCommand.Parameters.TryGetValue("TypeName", out typeName);
                        string errorCode;
                        rejectByShiftViewModel.TriggeredViewCommand.Parameters.TryGetValue("ErrorCode", out errorCode);
                        CallRejectMessagesViewModelContainer(shiftId, typeName, errorCode);
                    }
                    else if (rejectByShiftViewModel.TriggeredViewCommand.Command == "TsRejectByShift2")
                    {
                        CallRejectMessagesViewModelContainer2();
                    }
                }
            }
            else if (e.PropertyName == "ZoomSettings")
            {
                RejectByShiftViewModel rejectByShiftViewModel = sender as RejectByShiftViewModel;
                if (rejectByShiftViewModel is not null)
                {
                    // Storing the zoom in the container lets LoadWebPalReport reapply it the next
                    // time the report is rendered.
                    ViewModelCollection.SetZoomSettings(rejectByShiftViewModel.ZoomSettings);
                }
            }
            else if (e.PropertyName == "IsFavourite")
            {
                // A favourite toggle re-raises SelectedViewModel so bindings that depend on the
                // selection refresh.
                this.OnPropertyChanged("SelectedViewModel");
            }
        }

        #endregion

        #region BackgroundWorker Events

        /// <summary>
        /// Runs on a worker thread. IsBusy is already true here, so Start is disabled and Cancel
        /// enabled for the length of the run.
        /// </summary>
        private void Bgw_DoWork(
            object sender,
            DoWorkEventArgs e
        )
        {
            StartEnabled =
                !BgWorker.IsBusy;
            CancelEnabled =
                BgWorker.IsBusy;

            // The two checks are independent, but only one can match because BgwOperation holds a
            // single value.
            if (BgwOperation ==
                BackgoundWorkerOperation.Initialize)
            {
                InitializeThematicViewModelBGW(e);
            }

            if (BgwOperation ==
                BackgoundWorkerOperation.LoadData)
            {
                LoadFromDatabaseBGW();
            }
        }

        private void Bgw_RunWorkerCompleted(
            object sender,
            RunWorkerCompletedEventArgs e
        )
        {
            // IsBusy is reported as false once the run has completed, so Start becomes enabled and
            // Cancel disabled again.
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            //If exception was raised show appropiate messagebox
            if (e != null && e.Error != null)
            {
                eType eType;
                // Utility turns the operation name and the exception text into the message shown
                // and its severity. The method then returns, so nothing else from the failed run
                // is applied.
                string eMsg = Utility.CheckErrorMessage(
                    BgwOperation.ToString(),
                    e.Error.Message,
                    out eType);

                var messageBoxData =
                    new SortedList<string, object>()
                    {
                        {"Msg",eMsg},
                        {"MsgType",eType},
                        {"MsgBoxType",MessageBoxType.Ok}
                    };
                messageWindowFactory.CreateNewWindow(messageBoxData);
                return;
            }

            if (!e.Cancelled)
            {
                //After Worker completed
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    // A fresh report view model is created on every successful initialization and
                    // subscribed to the same handler as the thematic view models.
                    RejectByShiftVM = new RejectByShiftViewModel();
                    RejectByShiftVM.PropertyChanged += OnViewModelPropertyChanged;
                    if (e.Result is ContainerViewModel containerViewModel)
                    {
                        ViewModelCollection = containerViewModel;

                        // Utility picks the selection to show, which can be the transferred one.
                        // If it is missing or not a RejectsByShiftViewModel, the method stops
                        // without selecting or loading anything.
                        RejectsByShiftViewModel rejectsByShiftViewModel =
                            Utility.PostInitializeThematicViewModel(
                            ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) as RejectsByShiftViewModel;

                        if (rejectsByShiftViewModel is not null)
                        {
                            SelectedViewModel = rejectsByShiftViewModel;
                        }
                        else
                        {
                            return;
                        }

                        // A transferred selection with the load flag set starts loading straight
                        // away, skipping validation. Without a transfer, the last-used or flagged
                        // selection is run through ExecuteAction, and only when LoadLastQuery is
                        // on.
                        if (TransferedViewModel is not null && TransferedLoadData)
                        {
                            BgwOperation = BackgoundWorkerOperation.LoadData;
                            BgWorker.RunWorkerAsync();
                        }
                        else if (TransferedViewModel is null
                                 && ConfigurationParameters.LoadLastQuery
                                 && (SelectedViewModel.IsStoredLast
                                     || SelectedViewModel.ToBeTriggered))
                        {
                            ExecuteAction();
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // In report mode, data valid for the report is rendered; anything else shows
                    // an info box saying there is no data. In table mode the data was already
                    // assigned during the load, so nothing more happens here.
                    if (IsWebPalReport && SelectedViewModel.IsValid4WebPal())
                    {
                        LoadWebPalReport();
                    }
                    else if (IsWebPalReport)
                    {
                        var messageBoxData = new SortedList<string, object>()
                        {
                            {"Msg", LangResources.LangResources.General_NoData},
                            {"MsgType", eType.Info},
                            {"MsgBoxType", MessageBoxType.Ok}
                        };
                        messageWindowFactory.CreateNewWindow(messageBoxData);
                    }
                }
            }
        }

        private void LoadFromDatabaseBGW()
        {
            // The selection is captured first so the results land on the view model that started
            // the run, even if the user switches selection meanwhile.
            var targetViewModel = SelectedViewModel;
            // Blocks this worker thread until the asynchronous request completes, then unwraps the
            // payload.
            object data =
                LoadData()
                    .Result
                    .GetValue();

            if (IsWebPalReport is false)
            {
                // A payload that is not a DataTable becomes null through the as cast before it is
                // converted.
                DataTable dataTable = data as DataTable;
                targetViewModel.Data = WebPalFunctions.GetRejectsByShift(dataTable);
            }
            else
            {
                DataSet result = data as DataSet;
                // In report mode the DataSet holds the reject rows in table 0 and the test-count
                // overview in table 1.
                targetViewModel.Data =
                    WebPalFunctions.GetRejectsByShift(result.Tables[0]);
                targetViewModel.ResultCount =
                    WebPalFunctions.GetTestCountOverview(result.Tables[1]);
            }
        }

        /// <summary>
        /// Builds the line's container from its stored definition and adds a model named "Default"
        /// through Utility. Each thematic view model is given the line and its id/name tables and
        /// is hooked to OnViewModelPropertyChanged. The container is handed to the completion
        /// handler through e.Result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            ContainerModel definitionModel = ContainerModel
                .Create(
                    "RejectsByShiftContainerViewModel",
                    AppWorkspace
                        .ObjectSerializerContext
                );
            // The definition is initialized for this line's name before the container view model
            // is built from it.
            definitionModel
                .Initialize(SelectedLine.Name);

            ContainerViewModel containerViewModel = new ContainerViewModel(
                definitionModel,
                SelectedLine.Name
            );

            Utility.CreateDefaultModel(
                containerViewModel,
                "Default",
                ThematicModelType.RejectsByShift,
                SelectedLine,
                DbConnectionString);

            //Default settings for the viewmodels
            foreach (ThematicViewModel viewModel in containerViewModel.ThematicViewModels)
            {
                viewModel.Line = SelectedLine;
                // Initialization uses the line's id/name tables from the configuration, looked up
                // by line name.
                viewModel.Initialize(
                    this.ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                viewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            e.Result = containerViewModel;
        }

        #endregion
    }
