/*
 * Hosts one WPF workspace tab that queries and shows single-value statistics for one production
 * line, as a Table, a Boxplot or a TimeSeries. The tab's long operations run one at a time on a
 * single BackgroundWorker, and BgwOperation records which step is running. When the constructor
 * starts the Initialize step, each completed step chooses and starts the next one: build the
 * thematic view models, create the three report view models, then either load data for a
 * transferred selection, fetch the protocol cross-reference table, or re-run the last stored
 * query. The StatisticsType of SelectedViewModel decides the request's return type, which report
 * view model receives the data, and the export and clipboard formats. OnViewModelPropertyChanged
 * is the shared event handler for both the thematic and the report view models, and it routes
 * drill-downs, action windows, report refreshes and zoom changes.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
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
using Quavoria.UP.Reporting.WPF.Reports.SvalStatistic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class SingleValueStatisticsContainerViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// The only worker for every long operation, so only one request runs at a time; callers
        /// set BgwOperation before each RunWorkerAsync so that Bgw_DoWork and
        /// Bgw_RunWorkerCompleted know which step is in progress.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        private readonly IWindowFactory messageWindowFactory;

        /// <summary>
        /// Handed to Utility.CreateDefaultModel and Utility.ResetSelection2Default when default
        /// selections are built; queries themselves take their connection strings from SelectedLine
        /// and AppWorkspace.SqlServerHost.
        /// </summary>
        private readonly string DbConnectionString;
        /// <summary>
        /// Passed unchanged to every CommandDelegation call and to Utility.CancelWebApiCommand, so
        /// one flag decides how all requests from this tab are delegated.
        /// </summary>
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        /// <summary>
        /// Provides AverageArchives for archive download requests and OpenDownloadedFile, which
        /// decides whether a finished download is opened or only reported.
        /// </summary>
        private readonly FileDownloadSettings DownloadSettings;

        /// <summary>
        /// Its Name is the key for every ConfigurationParameters.IdNameTableCollection lookup, and
        /// its ResultDb, ParamDb and Archive settings supply connection strings and archive paths;
        /// most members dereference it without a null check.
        /// </summary>
        private readonly FMLine SelectedLine;
        /// <summary>
        /// Set when another tab opens this one; CallSingleValueStatisticsContainer sends a view
        /// model under the names TransferedThematicViewModel, TransferedLoadData and
        /// ExternalTrigger, and these three fields hold the matching constructor arguments.
        /// </summary>
        private readonly ThematicViewModel TransferedViewModel;
        /// <summary>
        /// When true and a transferred view model exists, the InitializeReports completion goes
        /// directly to LoadData instead of loading the cross-reference table or the last stored
        /// query.
        /// </summary>
        private readonly bool TransferedLoadData;
        private readonly bool ExternalTrigger;
        private readonly ConfigurationParameterModel ConfigurationParameters;

        /// <summary>
        /// Written before a run starts and read again in Bgw_RunWorkerCompleted to choose the
        /// follow-up step, so it must not change while the worker is busy.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        /// <summary>
        /// Set to true only when the cross-reference load starts from the InitializeReports
        /// completion; the cross-reference completion reads it, clears it and may then run the last
        /// stored query. A load started after LoadData sets it to false, so that load never re-runs
        /// the query.
        /// </summary>
        private bool rerunAfterCrossReference;

        #region properties

        /// <summary>
        /// Overridden so that UpdateLanguage and the constructor raise a change notification when
        /// they rename the tab.
        /// </summary>
        public override string DisplayName
        {
            get { return base.DisplayName; }
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get { return enumValues; }
            set
            {
                enumValues = value;
                OnPropertyChanged("EnumValues");
            }
        }

        public string ActiveLine
        {
            get
            {
                // When no line or no line name is available, the header shows a fixed English text
                // and not a localized resource.
                if (SelectedLine != null && !string.IsNullOrEmpty(SelectedLine.Name))
                {
                    return SelectedLine.Name;
                }
                return "Line not defined";
            }
        }

        /// <summary>
        /// Bgw_DoWork clears this flag and Bgw_RunWorkerCompleted sets it again, following
        /// BgWorker.IsBusy, so the start button is disabled while a step runs.
        /// </summary>
        private bool startEnabled = true;
        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled)
                {
                    return;
                }
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        /// <summary>
        /// The mirror image of StartEnabled: true only while a worker step runs. It gates
        /// CancelCommand, and OnClosing checks it to decide whether a running web request has to be
        /// cancelled.
        /// </summary>
        private bool cancelEnabled = false;
        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled)
                {
                    return;
                }
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        private bool isHeaderExpanded;
        public bool IsHeaderExpanded
        {
            get { return isHeaderExpanded; }
            set
            {
                if (value == isHeaderExpanded)
                {
                    return;
                }
                isHeaderExpanded = value;
                OnPropertyChanged("IsHeaderExpanded");
            }
        }

        private bool isLeftMenuExpanded = true;
        public bool IsLeftMenuExpanded
        {
            get { return isLeftMenuExpanded; }
            set
            {
                if (value == isLeftMenuExpanded)
                {
                    return;
                }
                isLeftMenuExpanded = value;
                OnPropertyChanged("IsLeftMenuExpanded");
            }
        }

        private bool isRightMenuExpanded = true;
        public bool IsRightMenuExpanded
        {
            get { return isRightMenuExpanded; }
            set
            {
                if (value == isRightMenuExpanded)
                {
                    return;
                }
                isRightMenuExpanded = value;
                OnPropertyChanged("IsRightMenuExpanded");
            }
        }

        private bool isOpenInNewTab;
        public bool IsOpenInNewTab
        {
            get { return isOpenInNewTab; }
            set
            {
                if (value == isOpenInNewTab)
                {
                    return;
                }
                isOpenInNewTab = value;
                OnPropertyChanged("IsOpenInNewTab");
            }
        }

        /// <summary>
        /// Chooses the report-based path. LoadData sends a request only when this is true,
        /// LoadFromDatabaseBGW converts results only when it is true, and report refreshes and
        /// drill-down return types also depend on it.
        /// </summary>
        private bool isWebPalReport = true;
        public bool IsWebPalReport
        {
            get { return isWebPalReport; }
            set
            {
                if (value == isWebPalReport)
                {
                    return;
                }
                isWebPalReport = value;
                OnPropertyChanged("IsWebPalReport");
            }
        }

        /// <summary>
        /// Besides storing the flag, the setter passes the new state to
        /// Utility.CollapseQueryObjectViews for the whole collection, the same call the collapse
        /// and expand commands make with true and false.
        /// </summary>
        private bool isCollapsed;
        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                if (value == isCollapsed)
                {
                    return;
                }
                isCollapsed = value;
                Utility.CollapseQueryObjectViews(value, ViewModelCollection);
                OnPropertyChanged("IsCollapsed");
            }
        }

        private ContainerViewModel viewModelCollection;
        /// <summary>
        /// A null value is ignored, so once the Initialize step has assigned the container it
        /// cannot be cleared through this property.
        /// </summary>
        public ContainerViewModel ViewModelCollection
        {
            get { return viewModelCollection; }
            set
            {
                if (value == viewModelCollection
                    || value == null)
                {
                    return;
                }
                viewModelCollection = value;
                OnPropertyChanged("ViewModelCollection");
            }
        }

        private SingleValueStatisticsViewModel selectedViewModel;
        /// <summary>
        /// Selecting a view model updates three things: IsStoredLast on the old and new selection,
        /// the change-notification state of both, and SelectedEnum. Null and the current value are
        /// ignored.
        /// </summary>
        public SingleValueStatisticsViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                if (value == selectedViewModel
                    || value == null)
                {
                    return;
                }

                // These steps run only when a previous selection exists. The previous one loses
                // its last-stored mark and is told to ignore property changes, and the incoming
                // one re-raises its notifications so bindings refresh.
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }

                selectedViewModel = value;

                // The selection named "Default" never becomes IsStoredLast, so the automatic
                // re-run of the last query does not pick it up on that flag alone.
                if (selectedViewModel.DisplayName != "Default")
                {
                    selectedViewModel.IsStoredLast = true;
                }
                // GetEnumValues creates one wrapper for each enum member, so First finds a match.
                // Because selectedViewModel is already replaced at this point, the SelectedEnum
                // setter's call to SwitchSelectedViewModel sees matching types and does nothing,
                // which stops the two setters from recursing.
                SelectedEnum = EnumValues.Where(i => i.EnumName == selectedViewModel.StatisticsType.ToString()).First();
                OnPropertyChanged("SelectedViewModel");
            }
        }

        private bool downloadFile;
        public bool DownloadFile
        {
            get { return downloadFile; }
            set
            {
                if (value == downloadFile) return;
                downloadFile = value;
                OnPropertyChanged("DownloadFile");
            }
        }

        private LocalizedEnumWrapperViewModel selectedEnum;
        /// <summary>
        /// The first assignment only records the value, because selectedEnum is still null. Later
        /// changes, for example when the user picks Boxplot, rebuild the selection as that type
        /// before the new value is stored.
        /// </summary>
        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get { return selectedEnum; }
            set
            {
                if (value == selectedEnum)
                {
                    return;
                }

                // SwitchSelectedViewModel sets SelectedViewModel, which assigns SelectedEnum again
                // with the same wrapper. That nested call finds matching types and only stores and
                // notifies, so the outer setter then stores the same value a second time.
                if (selectedEnum != null)
                {
                    SwitchSelectedViewModel(value.EnumName);
                }

                selectedEnum = value;
                OnPropertyChanged("SelectedEnum");
            }
        }

        /// <summary>
        /// Pre-filled from a language resource. CanAdd requires it to be non-blank before
        /// CreateSelectionCommand may use it as the name of a new selection.
        /// </summary>
        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        public string NewSelectionName
        {
            get { return newSelectionName; }
            set
            {
                if (value == newSelectionName)
                {
                    return;
                }
                newSelectionName = value;
                OnPropertyChanged("NewSelectionName");
            }
        }

        /// <summary>
        /// The three report view models stay null until InitializeReportsBGW creates them.
        /// LoadWebPalReport dereferences them, so it must not run before the InitializeReports
        /// step.
        /// </summary>
        private SvalStatTableViewModel singleValueStatisticsTableVM;
        public SvalStatTableViewModel SingleValueStatisticsTableVM
        {
            get { return singleValueStatisticsTableVM; }
            set
            {
                if (value == singleValueStatisticsTableVM)
                {
                    return;
                }
                singleValueStatisticsTableVM = value;
                OnPropertyChanged("SingleValueStatisticsTableVM");
            }
        }

        private SvalStatStickViewModel singleValueStatisticsBoxplotVM;
        public SvalStatStickViewModel SingleValueStatisticsBoxplotVM
        {
            get { return singleValueStatisticsBoxplotVM; }
            set
            {
                if (value == singleValueStatisticsBoxplotVM)
                {
                    return;
                }
                singleValueStatisticsBoxplotVM = value;
                OnPropertyChanged("SingleValueStatisticsBoxplotVM");
            }
        }

        private SvalStatDisViewModel singleValueStatisticsTimeSeriesVM;
        public SvalStatDisViewModel SingleValueStatisticsTimeSeriesVM
        {
            get { return singleValueStatisticsTimeSeriesVM; }
            set
            {
                if (value == singleValueStatisticsTimeSeriesVM)
                {
                    return;
                }
                singleValueStatisticsTimeSeriesVM = value;
                OnPropertyChanged("SingleValueStatisticsTimeSeriesVM");
            }
        }

        /// <summary>
        /// Backing field for ProgressValue, which archive downloads update through ReportProgress.
        /// </summary>
        private float progressValue;
        /// <summary>
        /// True only when a selection exists and no worker step is running.
        /// </summary>
        public bool CanExecute
        {
            get
            {
                if (SelectedViewModel != null && StartEnabled)
                {
                    return true;
                }
                return false;
            }
        }

        public bool CanAdd
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(NewSelectionName)
                    && SelectedViewModel != null)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsSelectedViewModel
        {
            get
            {
                if (SelectedViewModel != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True only when the selected view model is one of the three concrete statistics types and
        /// its Data list is non-null and has at least one record. Any other subtype returns false.
        /// </summary>
        public bool CanExport
        {
            get
            {
                if (SelectedViewModel != null)
                {
                    if (SelectedViewModel is SingleValueStatisticsBoxplotViewModel)
                    {
                        if ((SelectedViewModel as SingleValueStatisticsBoxplotViewModel).Data != null
                         && (SelectedViewModel as SingleValueStatisticsBoxplotViewModel).Data.Count > 0
                            )
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (SelectedViewModel is SingleValueStatisticsTimeSeriesViewModel)
                    {
                        if ((SelectedViewModel as SingleValueStatisticsTimeSeriesViewModel).Data != null
                         && (SelectedViewModel as SingleValueStatisticsTimeSeriesViewModel).Data.Count > 0
                            )
                        {
                            return true;
                        }
                        return false;
                    }
                    else if (SelectedViewModel is SingleValueStatisticsTableViewModel)
                    {
                        if ((SelectedViewModel as SingleValueStatisticsTableViewModel).Data != null
                         && (SelectedViewModel as SingleValueStatisticsTableViewModel).Data.Count > 0
                            )
                        {
                            return true;
                        }
                        return false;
                    }
                    return false;
                }
                return false;
            }
        }

        public float ProgressValue
        {
            get { return progressValue; }
            set
            {
                if (value == progressValue) return;
                progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        #endregion properties

        #region command

        /// <summary>
        /// This command has no can-execute predicate, so ExecuteAction's own checks for a selection
        /// and an idle worker are the only guard.
        /// </summary>
        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand == null)
                {
                    _executeCommand = new RelayCommand(param => ExecuteAction()
                                                );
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
                    _toggleHeaderCommand = new RelayCommand(param => ToggleHeader()
                                                );
                }
                return _toggleHeaderCommand;
            }
        }

        /// <summary>
        /// Persists every selection in the collection through Utility; it is enabled whenever a
        /// selection exists.
        /// </summary>
        public ICommand SaveSelectionCommand
        {
            get
            {
                if (_saveSelectionCommand == null)
                {
                    _saveSelectionCommand = new RelayCommand(
                        param => Utility.SaveViewModelSelection(ViewModelCollection),
                        param => IsSelectedViewModel
                        );
                }
                return _saveSelectionCommand;
            }
        }

        /// <summary>
        /// Utility creates a copy of the current selection under NewSelectionName, wires it to
        /// OnViewModelPropertyChanged and returns it. The result is cast and made the new
        /// selection, which also resynchronises SelectedEnum.
        /// </summary>
        public ICommand CreateSelectionCommand
        {
            get
            {
                if (_createSelectionCommand == null)
                {
                    _createSelectionCommand = new RelayCommand(param => SelectedViewModel = (SingleValueStatisticsViewModel)Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged),
                                                param => CanAdd
                                                );
                }
                return _createSelectionCommand;
            }
        }

        /// <summary>
        /// Removes the current selection from the collection and unhooks it from this tab's handler
        /// through Utility.
        /// </summary>
        public ICommand RemoveSelectionCommand
        {
            get
            {
                if (_removeSelectionCommand == null)
                {
                    _removeSelectionCommand = new RelayCommand(param => Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged),
                                                param => IsSelectedViewModel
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
                    _resetSelectionCommand = new RelayCommand(param => ResetSelection2Default(),
                                                param => IsSelectedViewModel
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
                    _toggleLeftMenuCommand = new RelayCommand(param => ToggleMenu(true)
                                                );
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
                    _toggleRightMenuCommand = new RelayCommand(param => ToggleMenu(false)
                                                );
                }
                return _toggleRightMenuCommand;
            }
        }

        /// <summary>
        /// Enabled through CanExport, so an export never starts for an empty or missing Data list.
        /// </summary>
        public ICommand Export2CsvCommand
        {
            get
            {
                if (_export2CsvCommand == null)
                {
                    _export2CsvCommand = new RelayCommand(
                        param => Utility.Export2Csv(SelectedViewModel),
                        param => CanExport
                        );
                }
                return _export2CsvCommand;
            }
        }

        public ICommand CollapseSelectionsCommand
        {
            get
            {
                if (_collapseSelectionsCommand == null)
                {
                    _collapseSelectionsCommand = new RelayCommand(
                        param => Utility.CollapseQueryObjectViews(true, ViewModelCollection)
                        );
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
                    _expandSelectionsCommand = new RelayCommand(
                        param => Utility.CollapseQueryObjectViews(false, ViewModelCollection)
                        );
                }
                return _expandSelectionsCommand;
            }
        }

        /// <summary>
        /// Enabled only while a worker step runs, because CancelEnabled follows BgWorker.IsBusy.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(
                         param => Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal),
                         param => CancelEnabled
                     );
                }
                return _cancelCommand;
            }
        }

        /// <summary>
        /// Enabled for any selection, including one whose Data is still null; CopyDataToClipboard's
        /// catch handles that case.
        /// </summary>
        public ICommand CopyDataToClipboardCommand
        {
            get
            {
                if (_copyDataToClipboardCommand == null)
                {
                    _copyDataToClipboardCommand = new RelayCommand(
                         param => CopyDataToClipboard(),
                         param => IsSelectedViewModel
                     );
                }
                return _copyDataToClipboardCommand;
            }
        }

        #endregion command

        #region command fields

        /// <summary>
        /// Each command is created lazily by its getter and cached here, so bindings receive the
        /// same instance for the tab's whole lifetime.
        /// </summary>
        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _saveSelectionCommand;
        private RelayCommand _createSelectionCommand;
        private RelayCommand _removeSelectionCommand;
        private RelayCommand _resetSelectionCommand;
        private RelayCommand _toggleLeftMenuCommand;
        private RelayCommand _toggleRightMenuCommand;
        private RelayCommand _export2CsvCommand;
        private RelayCommand _collapseSelectionsCommand;
        private RelayCommand _expandSelectionsCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _copyDataToClipboardCommand;

        #endregion command fields

        public SingleValueStatisticsContainerViewModel(bool isLocal,
                                            CommonAppWorkspace commonAppWorkspace,
            FileDownloadSettings downloadSettings,
                                            ConfigurationParameterModel configurationParameters,
                                            string tabDisplayName,
                                            string dbConnectionString,
                                            FMLine selectedLine,
                                            ThematicViewModel transferedViewModel = null,
            bool transferedLoadData = false,
            bool externalTrigger = false)
        {
            TransferedViewModel = transferedViewModel;
            DbConnectionString = dbConnectionString;
            IsLocal = isLocal;
            AppWorkspace = commonAppWorkspace;
            DownloadSettings = downloadSettings;
            ConfigurationParameters = configurationParameters;
            SelectedLine = selectedLine;
            DisplayName = tabDisplayName;
            TransferedLoadData = transferedLoadData;
            ExternalTrigger = externalTrigger;
            // The same factory instance shows every message box and command window. ExecuteAction
            // reads its IsCancel after each window to learn which button was pressed.
            messageWindowFactory = new MessageWindowFactory();

            // The handlers are attached here and detached in OnClosing. WorkerSupportsCancellation
            // only allows cancellation requests; no code in this class calls CancelAsync.
            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // EnumValues must be filled before Initialize, because the Initialize completion sets
            // SelectedViewModel, whose setter searches EnumValues.
            EnumValues = GetEnumValues();
            Initialize();
        }

        /// <summary>
        /// Writes a header line from the matching record type's property names, then one formatted
        /// line for each record. A selection of any other type leaves the clipboard holding an
        /// empty string.
        /// </summary>
        private void CopyDataToClipboard()
        {
            try
            {
                Clipboard.Clear();
                var builder = new StringBuilder();
                if (SelectedViewModel is SingleValueStatisticsBoxplotViewModel)
                {
                    builder.AppendLine(SvalStatisticAverage_Record.GetPropertyNames());
                    foreach (var item in (SelectedViewModel as SingleValueStatisticsBoxplotViewModel).Data)
                    {
                        builder.AppendLine(item.GetFormattedText());
                    }
                }
                else
                if (SelectedViewModel is SingleValueStatisticsTableViewModel)
                {
                    builder.AppendLine(SvalStatisticTable_Record.GetPropertyNames());
                    foreach (var item in (SelectedViewModel as SingleValueStatisticsTableViewModel).Data)
                    {
                        builder.AppendLine(item.GetFormattedText());
                    }
                }
                else
                if (SelectedViewModel is SingleValueStatisticsTimeSeriesViewModel)
                {
                    builder.AppendLine(SvalStatistic_Record.GetPropertyNames());
                    foreach (var item in (SelectedViewModel as SingleValueStatisticsTimeSeriesViewModel).Data)
                    {
                        builder.AppendLine(item.GetFormattedText());
                    }
                }
                // Any exception, such as a clipboard failure or a null Data list, ends here with
                // no message; by then the clipboard has already been cleared.
                Clipboard.SetText(builder.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the selection's StatisticsType to the matching ThematicModelType and lets Utility
        /// rebuild the default selection from the line's id-name tables. The result is then saved,
        /// so the reset persists. A selection must exist, and the line name must be a key in
        /// IdNameTableCollection.
        /// </summary>
        private void ResetSelection2Default()
        {
            if (SelectedViewModel.StatisticsType == SingleValueStatistics.Table)
            {
                SelectedViewModel = (SingleValueStatisticsTableViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.SingleValueStatisticsTable, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);
            }
            else if (SelectedViewModel.StatisticsType == SingleValueStatistics.Boxplot)
            {
                SelectedViewModel = (SingleValueStatisticsBoxplotViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.SingleValueStatisticsBoxplot, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);
            }
            else if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries)
            {
                SelectedViewModel = (SingleValueStatisticsTimeSeriesViewModel)Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.SingleValueStatisticsTimeSeries, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged);
            }
            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        /// <summary>
        /// Switch the selected view model to the new viewmodel of the enum type.
        /// </summary>
        /// <param name="newEnum"></param>
        private void SwitchSelectedViewModel(string newEnum)
        {
            // A no-op when the requested type equals the current one. Otherwise the handler is
            // detached before the old view model leaves the collection, so it stops sending events
            // to this tab.
            if (SelectedViewModel.StatisticsType.ToString() != newEnum)
            {
                SelectedViewModel.DetachPropertyChangedEventHandler(OnViewModelPropertyChanged);

                // Only the report that belongs to the outgoing type is cleared, so the view does
                // not keep showing that type's old chart or table.
                if (SelectedViewModel.StatisticsType == SingleValueStatistics.Boxplot && SingleValueStatisticsBoxplotVM != null)
                {
                    SingleValueStatisticsBoxplotVM.ClearReport();
                }
                if (SelectedViewModel.StatisticsType == SingleValueStatistics.Table && SingleValueStatisticsTableVM != null)
                {
                    SingleValueStatisticsTableVM.ClearReport();
                }
                if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries && SingleValueStatisticsTimeSeriesVM != null)
                {
                    SingleValueStatisticsTimeSeriesVM.ClearReport();
                }

                SingleValueStatisticsViewModel vmNew;
                // Each case creates an empty view model of the new type for the same line. The old
                // one is removed by its DisplayName and line name before SelectedViewModel is
                // replaced, because that lookup needs the old object. An unrecognised name matches
                // no case and re-attaches the handler to the unchanged selection.
                switch (newEnum)
                {
                    case "Table":
                        vmNew = (SingleValueStatisticsViewModel)SelectedViewModel.Create(ThematicModelType.SingleValueStatisticsTable, new List<KeyValueObject>(), SelectedLine, false);
                        ViewModelCollection.RemoveViewModel(SelectedViewModel.DisplayName, SelectedViewModel.Line.Name);
                        ViewModelCollection.AddViewModel(vmNew);
                        SelectedViewModel = vmNew;
                        break;

                    case "Boxplot":
                        vmNew = (SingleValueStatisticsViewModel)SelectedViewModel.Create(ThematicModelType.SingleValueStatisticsBoxplot, new List<KeyValueObject>(), SelectedLine, false);
                        ViewModelCollection.RemoveViewModel(SelectedViewModel.DisplayName, SelectedViewModel.Line.Name);
                        ViewModelCollection.AddViewModel(vmNew);
                        SelectedViewModel = vmNew;
                        break;

                    case "TimeSeries":
                        vmNew = (SingleValueStatisticsViewModel)SelectedViewModel.Create(ThematicModelType.SingleValueStatisticsTimeSeries, new List<KeyValueObject>(), SelectedLine, false);
                        ViewModelCollection.RemoveViewModel(SelectedViewModel.DisplayName, SelectedViewModel.Line.Name);
                        ViewModelCollection.AddViewModel(vmNew);
                        SelectedViewModel = vmNew;
                        break;
                }

                SelectedViewModel.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }
        }

        /// <summary>
        /// Resolves the SingleValueStatistics enum from its assembly-qualified name at runtime and
        /// wraps each member with a resource key such as "Enum_SingleValueStatistics.TimeSeries".
        /// If the type cannot be resolved, lArray stays null and the foreach throws, so the
        /// constructor fails.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> pViewModelCollection = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            Array lArray = null;

            Type enumType = System.Type.GetType("Quavoria.UP.Base.Models.SingleValueStatistics, Quavoria.UP.Base");

            if (enumType != null)
            {
                lArray = Enum.GetValues(enumType);
            }

            string lKey = "Enum_SingleValueStatistics";
            foreach (Enum aEnum in lArray)
            {
                string lEnumValue = aEnum.ToString();

                pViewModelCollection.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(lEnumValue, "SingleValueStatistics", lKey + "." + lEnumValue)));
            }

            return pViewModelCollection;
        }

        /// <summary>
        /// A true argument toggles the left menu and false toggles the right one, as the two toggle
        /// commands pass them.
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
        /// Starts the Initialize step, which is skipped if a step is already running; its
        /// completion starts the rest of the startup sequence.
        /// </summary>
        private void Initialize()
        {
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        private void LoadWebPalReport()
        {
            // Report settings are written into the selected view model's ReportEnvironment list.
            // Logo paths are plain string concatenations, so ResourcesDirectory must already end
            // with a path separator.
            SortedList<string, string> reportEnvironment = SelectedViewModel.ReportEnvironment;
            reportEnvironment["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            reportEnvironment["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;

            reportEnvironment["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            reportEnvironment["Classification"] = ConfigurationParameters.Classification;
            reportEnvironment["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;

            // For each type the sequence is the same: insert data, apply the environment and the
            // zoom settings shared through the collection, then redraw. For TimeSeries and Table
            // the line's serial/date sort expressions are copied into the parameters before
            // GetParameters reads them, so the sort rules go into the report.
            if (SelectedViewModel.StatisticsType == SingleValueStatistics.Boxplot)
            {
                SingleValueStatisticsBoxplotViewModel boxplotViewModel = SelectedViewModel as SingleValueStatisticsBoxplotViewModel;
                SingleValueStatisticsBoxplotVM.InsertData(boxplotViewModel.GetData(), boxplotViewModel.SeriesDescriptorRecords, boxplotViewModel.FilterDocRecords, boxplotViewModel.Parameters.GetParameters(), null);
                SingleValueStatisticsBoxplotVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
                SingleValueStatisticsBoxplotVM.UpdateReport();
            }
            else if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries)
            {
                SingleValueStatisticsTimeSeriesViewModel timeSeriesViewModel = SelectedViewModel as SingleValueStatisticsTimeSeriesViewModel;
                if (SelectedLine != null)
                {
                    timeSeriesViewModel.BaseParameters.SerialDateSortRegExp = SelectedLine.SerialDateSortRegExp;
                    timeSeriesViewModel.BaseParameters.SerialDateSortRegExpGrouping = SelectedLine.SerialDateSortRegExpGrouping;
                }
                SingleValueStatisticsTimeSeriesVM.InsertData(timeSeriesViewModel.GetData(), timeSeriesViewModel.SeriesDescriptorRecords, timeSeriesViewModel.BaseParameters.GetParameters(), timeSeriesViewModel.DistributionParameters.GetParameters(), timeSeriesViewModel.FilterDocRecords, null);
                SingleValueStatisticsTimeSeriesVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
                SingleValueStatisticsTimeSeriesVM.UpdateReport();
            }
            else if (SelectedViewModel.StatisticsType == SingleValueStatistics.Table)
            {
                SingleValueStatisticsTableViewModel tableViewModel = SelectedViewModel as SingleValueStatisticsTableViewModel;
                if (SelectedLine != null)
                {
                    tableViewModel.Parameters.SerialDateSortRegExp = SelectedLine.SerialDateSortRegExp;
                    tableViewModel.Parameters.SerialDateSortRegExpGrouping = SelectedLine.SerialDateSortRegExpGrouping;
                }
                SingleValueStatisticsTableVM.InsertData(tableViewModel.GetData(), tableViewModel.SeriesDescriptorRecords, tableViewModel.FilterDocRecords, tableViewModel.Parameters.GetParameters(), null);
                SingleValueStatisticsTableVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
                SingleValueStatisticsTableVM.UpdateReport();
            }
        }

        /// <summary>
        /// Called through the copy action of the command window; a missing or empty "Serial" entry
        /// leaves the clipboard untouched.
        /// </summary>
        private void CopySerial(SortedList<string, object> args)
        {
            string value = "";
            if (args.ContainsKey("Serial"))
            {
                value = args["Serial"].ToString();
            }
            if (!string.IsNullOrEmpty(value))
            {
                Clipboard.SetText(value);
            }
        }

        /// <summary>
        /// Called through the download action of the command window; a missing or empty "PkIdent"
        /// entry means no download starts.
        /// </summary>
        private void DownloadArchive(SortedList<string, object> args)
        {
            string value = "";
            if (args.ContainsKey("PkIdent"))
            {
                value = args["PkIdent"].ToString();
            }
            if (!string.IsNullOrEmpty(value))
            {
                CallForDownloadAndOpenArchive(value);
            }
        }

        /// <summary>
        /// Both actions share one parameter list holding the clicked record's PkIdent and Serial,
        /// so whichever action the user picks gets the same identifiers.
        /// </summary>
        private void CallActionCommandView(string pkIdent, string serial)
        {
            Action<SortedList<string, object>> action4copy = delegate (SortedList<string, object> s)
            {
                CopySerial(s);
            };
            Action<SortedList<string, object>> action4Download = delegate (SortedList<string, object> s)
            {
                DownloadArchive(s);
            };
            var parameters = new SortedList<string, object>()
            {
                { "PkIdent", pkIdent },
                { "Serial", serial }
            };
            var values = new ObservableCollection<CommandActionViewModel>
            {
                new CommandActionViewModel(0, LangResources.LangResources.ActionCommand_Clipboard,LangResources.LangResources.ActionCommand_Copy, action4copy, parameters),
                new CommandActionViewModel(1, LangResources.LangResources.ActionCommand_DownloadArchive, LangResources.LangResources.ActionCommand_Download, action4Download, parameters)
            };
            var commandCollection = new CommandActionCollection("test", values);
            string message = LangResources.LangResources.ActionCommand_Label;
            var args = new SortedList<string, object>()
            {
                { "Label", message },
                { "MsgType", UiMessage.eType.Info },
                { "MsgBoxType", MessageBoxType.Ok }
            };

            messageWindowFactory.CreateCommandWindow(args, commandCollection);
        }

        /// <summary>
        /// Drill-down from the boxplot report: opens a new TimeSeries tab preselected on the
        /// clicked group. The boxplot cast assumes the current selection is a boxplot, which holds
        /// when the event comes from the stick report.
        /// </summary>
        private void CallSingleValueStatisticsContainer(string hyperlinkArgument)
        {
            var transferedViewModel = SelectedViewModel.Create(ThematicModelType.SingleValueStatisticsTimeSeries, new List<KeyValueObject>(), SelectedLine, true);
            transferedViewModel.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
            var target = (SelectedViewModel as SingleValueStatisticsBoxplotViewModel).Parameters.GroupBy;

            string selectedItem;
            // The argument is comma-separated and "-1" marks an empty slot; "-1,17,-1" selects
            // "17". If every entry is "-1", no tab is opened.
            var splitArray = hyperlinkArgument.Split(',').ToList();
            if (splitArray.Any(i => i != "-1"))
            {
                selectedItem = splitArray.Where(i => i != "-1").First();
            }
            else
            {
                return;
            }

            // The clicked item is preselected only when the new model has a query object for the
            // boxplot's GroupBy target.
            if (transferedViewModel.ContainsQueryObjectViewModel(target))
            {
                (transferedViewModel.GetQueryObjectViewModelByKey(target, false) as IdNameTableQueryObjectViewModel).SetSelectedItem4Callback(selectedItem);
            }

            if (IsWebPalReport)
            {
                transferedViewModel.ReturnType = WebApiReturnType.Report;
            }
            else
            {
                transferedViewModel.ReturnType = WebApiReturnType.None;
            }

            // The new tab is requested with TransferedLoadData and ExternalTrigger set to true, so
            // it loads data as soon as its reports are initialised.
            ApplicationCallback.CallDelegates("AddWorkspaceViewModel",
                                              new SortedList<string, object>()
                                              {
                                                { "ThematicModelType", ThematicModelType.SingleValueStatisticsTimeSeries },
                                                { "TransferedThematicViewModel", transferedViewModel },
                                                { "TransferedLoadData", true},
                                                {"ExternalTrigger",true}
                                              });
        }

        /// <summary>
        /// The pkIdent travels as the worker argument. A request made while another step runs is
        /// dropped without any message.
        /// </summary>
        private void CallForDownloadAndOpenArchive(string pkIdent)
        {
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.DownloadArchive;
                BgWorker.RunWorkerAsync(pkIdent);
            }
        }

        /// <summary>
        /// Points the query list at the line's result or parameter database, sets SelectData and,
        /// on the report path, awaits CommandDelegation for a DataSet (TimeSeries, Table) or a
        /// DataTable (Boxplot). Off the report path no request is sent and an empty CmdDelReturn is
        /// returned.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            CmdDelReturn result = new CmdDelReturn();

            // For TimeSeries and Table, wildcard selections are expanded into explicit items just
            // for the request and turned back into wildcards afterwards, so the stored selection
            // keeps its wildcard form.
            if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries
                || SelectedViewModel.StatisticsType == SingleValueStatistics.Table)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.Wildcard2SelectedItems(SelectedViewModel.MultipleSelectionTargets);
            }

            SelectedViewModel.ThematicModel.SelectedCommand = WebApiCommand.SelectData;

            if (IsWebPalReport)
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;

                if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries
                    || SelectedViewModel.StatisticsType == SingleValueStatistics.Table)
                {
                    result = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Custom, typeof(DataSet), true);
                }
                else if (SelectedViewModel.StatisticsType == SingleValueStatistics.Boxplot)
                {
                    result = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Custom, typeof(DataTable), true);
                }
            }
            else
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.None;
            }

            if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries
                || SelectedViewModel.StatisticsType == SingleValueStatistics.Table)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.SelectedItems2Wildcard(SelectedViewModel.MultipleSelectionTargets);
            }
            return result;
        }

        /// <summary>
        /// This changes SelectedCommand and ReturnType on the selected model and leaves them
        /// changed; LoadData sets both again before its own request, so later data loads are
        /// unaffected.
        /// </summary>
        private async Task<CmdDelReturn> LoadProtocolCrossReferenceData()
        {
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
            {
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);
            }
            // The cross-reference table is always asked for as a Report DataTable, whatever
            // IsWebPalReport is set to.
            SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
            SelectedViewModel.ThematicModel.SelectedCommand = WebApiCommand.LoadIdNameTables;
            return await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Custom, typeof(DataTable), true);
        }

        private async Task<CmdDelReturn> DownloadArchiveFile(string pkIdent, FMLine line)
        {
            // Uses a separate, throw-away GeneralThematicModel, so the download request does not
            // disturb the selected view model's query state.
            GeneralThematicModel thematicModel = new GeneralThematicModel("DownloadArchiveFile", line, QuavoriaDbType.ResultDb);
            thematicModel.SelectedCommand = WebApiCommand.DownloadArchive;
            thematicModel.ReturnType = WebApiReturnType.File;
            thematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);

            thematicModel.AddRequestParameter(new KeyValueObject(nameof(DownloadSettings.AverageArchives), DownloadSettings.AverageArchives));
            thematicModel.AddRequestParameter(new KeyValueObject("PkIdent", pkIdent));
            thematicModel.AddRequestParameter(new KeyValueObject("BasePath", SelectedLine.Archive.Path));
            thematicModel.AddRequestParameter(new KeyValueObject("AlternativePath", SelectedLine.Archive.AlternativePath));

            // With UsePresentationParameters on, each non-empty configuration value takes
            // precedence over the line archive's value, one entry at a time; with it off, both
            // presentation entries come from the line archive.
            if (ConfigurationParameters.UsePresentationParameters)
            {
                if (!string.IsNullOrEmpty(ConfigurationParameters.PresentationBasePath))
                {
                    thematicModel.AddRequestParameter(new KeyValueObject("PresentationPath", ConfigurationParameters.PresentationBasePath));
                }
                else
                {
                    thematicModel.AddRequestParameter(new KeyValueObject("PresentationPath", SelectedLine.Archive.PresentationPath));
                }

                if (!string.IsNullOrEmpty(ConfigurationParameters.PresentationReport))
                {
                    thematicModel.AddRequestParameter(new KeyValueObject("PresentationReportValue", ConfigurationParameters.PresentationReport));
                }
                else
                {
                    thematicModel.AddRequestParameter(new KeyValueObject("PresentationReportValue", SelectedLine.Archive.PresentationReportValue));
                }
            }
            else
            {
                thematicModel.AddRequestParameter(new KeyValueObject("PresentationPath", SelectedLine.Archive.PresentationPath));
                thematicModel.AddRequestParameter(new KeyValueObject("PresentationReportValue", SelectedLine.Archive.PresentationReportValue));
            }

            thematicModel.AddRequestParameter(new KeyValueObject("Line", line.Name));

            // Progress callbacks go to ReportProgress, which updates the bound ProgressValue.
            var progress = new Progress<float>(ReportProgress);
            return await CommandDelegation.DownloadArchiveFile(IsLocal, thematicModel, DownloadSettings, AppWorkspace, pkIdent, line.Name, true, progress);
        }

        /// <summary>
        /// Runs a selection through its validation dialogs and then either opens it in a new tab or
        /// starts LoadData on the worker. It does nothing without a selection or while a step runs,
        /// and the worker completions also call it to re-run a stored query.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel != null
                && !BgWorker.IsBusy)
            {
                bool isValid = false;
                // selection
                var selectionResult = SelectedViewModel.CheckSelection();
                UiMessage.eType msgType = UiMessage.eType.Info;

                // CheckSelection signals a problem by putting a UiMessage.eType in ObjectValue. An
                // Info or Error message (box type Ok) always stops the run; a Warning asks
                // OK/Cancel and continues on OK.
                if (selectionResult.ObjectValue is UiMessage.eType)
                {
                    msgType = (UiMessage.eType)selectionResult.ObjectValue;
                    MessageBoxType msgBoxType = MessageBoxType.Ok;
                    if (msgType == UiMessage.eType.Warning)
                    {
                        msgBoxType = MessageBoxType.OkCancel;
                    }

                    var args = new SortedList<string, object>()
                    {
                        { "Msg", selectionResult.Key },
                        { "MsgType", msgType },
                        { "MsgBoxType", msgBoxType }
                    };

                    messageWindowFactory.CreateNewWindow(args);
                    if (messageWindowFactory.IsCancel || msgBoxType == MessageBoxType.Ok)
                    {
                        return;
                    }
                }

                // result
                string checkPrerequisite = SelectedViewModel.CheckSelectionPrerequisite();

                // A non-empty prerequisite text is shown as a warning with OK/Cancel, and the run
                // continues only on OK.
                if (!string.IsNullOrEmpty(checkPrerequisite))
                {
                    var args = new SortedList<string, object>()
                    {
                        { "Msg", checkPrerequisite },
                        { "MsgType", UiMessage.eType.Warning },
                        { "MsgBoxType", MessageBoxType.OkCancel }
                    };

                    messageWindowFactory.CreateNewWindow(args);
                    if (messageWindowFactory.IsCancel)
                    {
                        return;
                    }
                }

                // For TimeSeries the permutation check alone decides validity. Its message is
                // shown as an OK-only warning, so when the check fails the run stops after the
                // user has seen the reason.
                if (SelectedViewModel.StatisticsType == SingleValueStatistics.TimeSeries)
                {
                    string msg = "";
                    isValid = SelectedViewModel.CheckSelectionPermutations(ref msg);

                    if (!string.IsNullOrEmpty(msg))
                    {
                        var args = new SortedList<string, object>()
                        {
                            { "Msg", msg },
                            { "MsgType", UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(args);
                    }
                }
                else if (SelectedViewModel.StatisticsType == SingleValueStatistics.Table)
                {
                    // For Table a non-empty permutation-count message is offered as a OK/Cancel
                    // prompt; on Yes the run is valid no matter what the count is.
                    var msg = SelectedViewModel.GetSelectionPermutationsCount();
                    if (!string.IsNullOrEmpty(msg))
                    {
                        msg += " " + LangResources.LangResources.ViewGeneral_Continue;

                        var args = new SortedList<string, object>()
                        {
                            { "Msg", msg },
                            { "MsgType", UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.OkCancel }
                        };

                        messageWindowFactory.CreateNewWindow(args);
                        if (messageWindowFactory.IsCancel)
                        {
                            return;
                        }
                    }
                    isValid = true;
                }
                else if (SelectedViewModel.StatisticsType == SingleValueStatistics.Boxplot)
                {
                    string msg = "";
                    isValid = SelectedViewModel.CheckMultipleSelection(ref msg);

                    if (!string.IsNullOrEmpty(msg))
                    {
                        var args = new SortedList<string, object>()
                        {
                            { "Msg", msg },
                            { "MsgType", UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.Ok }
                        };

                        messageWindowFactory.CreateNewWindow(args);
                    }
                    (SelectedViewModel as SingleValueStatisticsBoxplotViewModel).SetGroupBy();
                }

                if (isValid)
                {
                    if (IsOpenInNewTab)
                    {
                        // The selection's Name is parsed as a ThematicModelType member name, so it
                        // must match one exactly or Enum.Parse throws.
                        Utility.OpenInNewTab(SelectedViewModel, (ThematicModelType)Enum.Parse(typeof(ThematicModelType), SelectedViewModel.Name));
                    }
                    else
                    {
                        BgwOperation = BackgoundWorkerOperation.LoadData;
                        BgWorker.RunWorkerAsync();
                    }
                }
            }
        }

        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();

            // Rebuilds the tab title in the new language and keeps any parenthesised suffix. A
            // title "Statistik (L1)" becomes the translated resource text followed by " (L1)".
            string tabname = LangResources.LangResources.Tab_SingleValueStatisticsContainer;
            if (DisplayName.Contains('('))
            {
                tabname += " " + DisplayName.Substring(DisplayName.IndexOf('('),
                                                     DisplayName.Length - DisplayName.IndexOf('('));
            }
            DisplayName = tabname;

            foreach (var item in EnumValues)
            {
                item.UpdateLanguage();
            }

            // Re-raises NewSelectionName so bound views read it again after the language change.
            OnPropertyChanged("NewSelectionName");

            // A report that already holds valid data is rebuilt, so its labels appear in the new
            // language.
            if (SelectedViewModel != null && SelectedViewModel.IsValid4WebPal())
            {
                LoadWebPalReport();
            }
        }

        public override void OnClosing()
        {
            // A running web request is cancelled first, so no request keeps running after the tab
            // is gone.
            if (CancelEnabled)
            {
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);
            }

            if (ViewModelCollection != null)
            {
                // Selections are persisted when the tab closes; with AutomaticChangePersistence
                // on they also become their backup.
                ViewModelCollection.Serialize(
                    (!ConfigurationParameters.AutomaticChangePersistence) ? ThematicModelSerialization.None : ThematicModelSerialization.SetBackup);
            }

            // Once the handlers are detached, a step that is still running ends without
            // Bgw_RunWorkerCompleted running, so no follow-up step can start on a closed tab.
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }

        private void ReportProgress(float value)
        {
            ProgressValue = value;
        }

        /// <summary>
        /// Dispatches on the property name. The same handler serves the thematic view models, the
        /// id-name query objects and the three report view models, so each branch first checks the
        /// sender's type.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TriggeredViewCommand")
            {
                // A stick-report "RejectDrillDown" command opens a TimeSeries tab for the clicked
                // group; a table-report "SvalStatistic" command opens the copy/download window for
                // the clicked record.
                var stickSender = sender as SvalStatStickViewModel;
                if (stickSender != null)
                {
                    if (stickSender.TriggeredViewCommand.Command == "RejectDrillDown")
                    {
                        stickSender.TriggeredViewCommand.Parameters.TryGetValue("Argument", out string rejectHyperlinkArgument);
                        CallSingleValueStatisticsContainer(rejectHyperlinkArgument);
                    }
                }
                else
                {
                    SvalStatTableViewModel tableSender = sender as SvalStatTableViewModel;
                    if (tableSender != null &&
                        (
                        tableSender.TriggeredViewCommand.Command == "SvalStatistic"
                        )
                        )
                    {
                        tableSender.TriggeredViewCommand.Parameters.TryGetValue("Serial", out string serial);
                        tableSender.TriggeredViewCommand.Parameters.TryGetValue("PkIdent", out string pkIdent);
                        CallActionCommandView(pkIdent, serial);
                    }
                }
            }
            else if (e.PropertyName == "Update")
            {
                // A selection that signals Update with its flag set triggers a report rebuild, but
                // only on the report path.
                if (sender is SingleValueStatisticsViewModel)
                {
                    if ((sender as SingleValueStatisticsViewModel).Update)
                    {
                        if (IsWebPalReport)
                        {
                            LoadWebPalReport();
                        }
                    }
                }
            }
            else if (e.PropertyName == "IsDropDownOpen")
            {
                if (sender is IdNameTableQueryObjectViewModel)
                {
                    var item = sender as IdNameTableQueryObjectViewModel;
                    // When a drop-down for one of the five cross-referenced targets closes and the
                    // line's cross-reference table is loaded, Utility updates which of those five
                    // query objects stay enabled, based on the item just changed.
                    if (!item.IsDropDownOpen)
                    {
                        var keys = new List<string>() { "Instrument", "Parameter", "Location", "Mode", "Instance" };
                        if (keys.Contains(item.Target.ToString())
                            && ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables.Contains("ProtocolCrossReference"))
                        {
                            Utility.UpdateQuinterIsEnabled(SelectedViewModel.QueryObjectViewModels.Where(i => keys.Contains(i.Target.ToString())),
                                ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables["ProtocolCrossReference"],
                                item);
                        }
                    }
                }
            }
            else if (e.PropertyName == "ZoomSettings")
            {
                // Zoom changes from any report are copied to the collection, and LoadWebPalReport
                // hands those shared settings to whichever report it builds next.
                if (sender is SvalStatStickViewModel)
                {
                    ViewModelCollection.SetZoomSettings((sender as SvalStatStickViewModel).ZoomSettings);
                }
                else if (sender is SvalStatDisViewModel)
                {
                    ViewModelCollection.SetZoomSettings((sender as SvalStatDisViewModel).ZoomSettings);
                }
                else if (sender is SvalStatTableViewModel)
                {
                    ViewModelCollection.SetZoomSettings((sender as SvalStatTableViewModel).ZoomSettings);
                }
            }
            else if (e.PropertyName == "IsFavourite")
            {
                // Re-raises SelectedViewModel so bindings that depend on the favourite flag are
                // read again.
                OnPropertyChanged("SelectedViewModel");
            }
        }

        #region BW

        /// <summary>
        /// Runs on the worker thread while IsBusy is true, so Start is disabled and Cancel enabled
        /// for the whole step. Only the branch matching BgwOperation runs, and DownloadFile stays
        /// true during a download until the completion clears it.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.DownloadArchive)
            {
                DownloadFile = true;
                DownloadArchiveBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.Initialize)
            {
                InitializeThematicViewModelBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.LoadData)
            {
                LoadFromDatabaseBGW();
            }

            if (BgwOperation == BackgoundWorkerOperation.LoadProtocolCrossReference)
            {
                LoadProtocolCrossReferenceBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.InitializeReports)
            {
                InitializeReportsBGW();
            }
        }

        /// <summary>
        /// IsBusy is false by the time completion runs, so both buttons return to their idle state.
        /// A worker error is turned into a message by Utility.CheckErrorMessage using the step's
        /// name, and no follow-up step runs.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            DownloadFile = false;
            if (e.Error != null)
            {
                string msg;
                msg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out UiMessage.eType pMsgType);
                var args = new SortedList<string, object>()
                {
                    { "Msg", msg },
                    { "MsgType", pMsgType },
                    { "MsgBoxType", MessageBoxType.Ok }
                };

                messageWindowFactory.CreateNewWindow(args);
            }
            else if (!e.Cancelled)
            {
                // Stores the container built on the worker and lets Utility choose the initial
                // selection, taking the transferred model and ExternalTrigger into account.
                // Without a selection the chain stops here, and the report view models are never
                // created.
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    var cm = e.Result as ContainerViewModel;
                    if (cm != null)
                    {
                        ViewModelCollection = cm;

                        var initializedViewModel = Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) as SingleValueStatisticsViewModel;
                        if (initializedViewModel != null)
                        {
                            SelectedViewModel = initializedViewModel;
                        }
                        else
                        {
                            return;
                        }

                        BgwOperation = BackgoundWorkerOperation.InitializeReports;
                        BgWorker.RunWorkerAsync();
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.InitializeReports)
                {
                    // After the reports exist, exactly one follow-up runs: load data for a
                    // transferred selection, fetch the missing cross-reference table (which may
                    // re-run the last query afterwards), or re-run the stored or triggered last
                    // query directly when LoadLastQuery is set.
                    if (TransferedViewModel != null && TransferedLoadData)
                    {
                        BgwOperation = BackgoundWorkerOperation.LoadData;
                        BgWorker.RunWorkerAsync();
                    }
                    else
                    {
                        if (!ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables.Contains("ProtocolCrossReference"))
                        {
                            BgwOperation = BackgoundWorkerOperation.LoadProtocolCrossReference;
                            rerunAfterCrossReference = true;
                            BgWorker.RunWorkerAsync();
                        }
                        else
                        {
                            if (TransferedViewModel == null && ConfigurationParameters.LoadLastQuery && (SelectedViewModel.IsStoredLast || SelectedViewModel.ToBeTriggered))
                            {
                                ExecuteAction();
                            }
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // On the report path a valid result is drawn and anything else produces a "no
                    // data" message. In both cases the cross-reference table is fetched afterwards
                    // if it is still missing, this time without a query re-run.
                    if (IsWebPalReport)
                    {
                        if (SelectedViewModel.IsValid4WebPal())
                        {
                            LoadWebPalReport();
                        }
                        else
                        {
                            var args = new SortedList<string, object>()
                            {
                                { "Msg", LangResources.LangResources.General_NoData },
                                { "MsgType", UiMessage.eType.Info },
                                { "MsgBoxType", MessageBoxType.Ok }
                            };

                            messageWindowFactory.CreateNewWindow(args);
                        }
                    }

                    if (!ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables.Contains("ProtocolCrossReference"))
                    {
                        BgwOperation = BackgoundWorkerOperation.LoadProtocolCrossReference;
                        rerunAfterCrossReference = false;
                        BgWorker.RunWorkerAsync();
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadProtocolCrossReference)
                {
                    // The returned table is added to the line's id-name tables. The name check
                    // afterwards passes only if the table arrived named "ProtocolCrossReference";
                    // Utility then recomputes enabled states for all five targets, and the null
                    // argument means no single item triggered it.
                    var table = e.Result as DataTable;
                    if (table != null)
                    {
                        ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables.Add(table);

                        var keys = new List<string>() { "Instrument", "Parameter", "Location", "Mode", "Instance" };
                        if (ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables.Contains("ProtocolCrossReference"))
                        {
                            Utility.UpdateQuinterIsEnabled(SelectedViewModel.QueryObjectViewModels.Where(i => keys.Contains(i.Target.ToString())),
                                ConfigurationParameters.IdNameTableCollection[SelectedLine.Name].Tables["ProtocolCrossReference"],
                                null);
                        }
                    }

                    // The flag is read and cleared before ExecuteAction, so that run's own
                    // follow-up steps start from a cleared flag.
                    bool rerun = rerunAfterCrossReference;
                    rerunAfterCrossReference = false;
                    if (rerun && TransferedViewModel == null && SelectedViewModel.IsStoredLast && ConfigurationParameters.LoadLastQuery)
                    {
                        ExecuteAction();
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.DownloadArchive)
                {
                    // The worker result is the local path of the downloaded file. If the file is
                    // missing, a warning names its folder; otherwise the file is opened or a
                    // success message links to the folder, as OpenDownloadedFile decides.
                    var serialPath = e.Result as string;
                    if (serialPath != null)
                    {
                        if (!File.Exists(serialPath))
                        {
                            var args = new SortedList<string, object>()
                            {
                                { "Msg", LangResources.LangResources.General_DownloadNotFound + " " + Path.GetDirectoryName(serialPath) },
                                { "MsgType", UiMessage.eType.Warning },
                                { "MsgBoxType", MessageBoxType.Ok }
                            };

                            messageWindowFactory.CreateNewWindow(args);
                        }
                        else
                        {
                            if (DownloadSettings.OpenDownloadedFile)
                            {
                                Utility.OpenFile(ConfigurationParameters.PresentationPath, serialPath);
                            }
                            else
                            {
                                var args = new SortedList<string, object>()
                                {
                                    { "Msg", LangResources.LangResources.General_DownloadSuccess },
                                    { "Link", Path.GetDirectoryName(serialPath) },
                                    { "MsgType", UiMessage.eType.Info },
                                    { "MsgBoxType", MessageBoxType.Ok }
                                };

                                messageWindowFactory.CreateNewWindow(args);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the three report view models and subscribes this tab's handler to each, which
        /// the drill-down, action and zoom branches depend on.
        /// </summary>
        private void InitializeReportsBGW()
        {
            SingleValueStatisticsTableVM = new SvalStatTableViewModel();
            SingleValueStatisticsBoxplotVM = new SvalStatStickViewModel();
            SingleValueStatisticsTimeSeriesVM = new SvalStatDisViewModel();

            SingleValueStatisticsTableVM.PropertyChanged += OnViewModelPropertyChanged;
            SingleValueStatisticsBoxplotVM.PropertyChanged += OnViewModelPropertyChanged;
            SingleValueStatisticsTimeSeriesVM.PropertyChanged += OnViewModelPropertyChanged;
        }

        private void LoadProtocolCrossReferenceBGW(DoWorkEventArgs e)
        {
            // Blocks the worker thread until the async request finishes. A result that is not a
            // DataTable becomes null, and the completion then skips adding a table.
            object result = LoadProtocolCrossReferenceData().Result.GetValue(false);
            e.Result = result as DataTable;
        }

        private void LoadFromDatabaseBGW()
        {
            // Keeps the view model that started the request, so the converted data goes to it even
            // if the user changes the selection while the load runs.
            var targetViewModel = SelectedViewModel;
            object commandResult = LoadData().Result.GetValue(false);

            // Off the report path nothing is converted, which matches LoadData sending no request
            // there.
            if (IsWebPalReport)
            {
                if (targetViewModel.StatisticsType == SingleValueStatistics.Boxplot)
                {
                    (targetViewModel as SingleValueStatisticsBoxplotViewModel).Data = WebPalFunctions.GetSingleValueTimeSeriesBoxplot(commandResult as DataTable, (ISingleValueStatisticsBoxplot)targetViewModel.ThematicModel);
                }
                else if (targetViewModel.StatisticsType == SingleValueStatistics.TimeSeries)
                {
                    (targetViewModel as SingleValueStatisticsTimeSeriesViewModel).Data = WebPalFunctions.GetSingleValueTimeSeries(commandResult as DataSet, (ISingleValueStatisticsTimeSeries)targetViewModel.ThematicModel);
                }
                else if (targetViewModel.StatisticsType == SingleValueStatistics.Table)
                {
                    (targetViewModel as SingleValueStatisticsTableViewModel).Data = WebPalFunctions.GetSingleValueTimeSeriesTable(commandResult as DataSet, (ISingleValueStatisticsTable)targetViewModel.ThematicModel);
                }
            }
        }

        private void DownloadArchiveBGW(DoWorkEventArgs e)
        {
            // The argument is the pkIdent that CallForDownloadAndOpenArchive passed to
            // RunWorkerAsync.
            string pkIdent = e.Argument.ToString();
            CmdDelReturn result = DownloadArchiveFile(pkIdent, SelectedLine).Result;
            e.Result = result.GetValue(false);
        }

        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            //Creates the datamodel for WPF
            ContainerModel containerModel = ContainerModel.Create("SingleValueStatisticsContainerViewModel", AppWorkspace.ObjectSerializerContext);

            //the dataModel will be initialized, because the viewModels needs a initialized dataModel
            containerModel.Initialize(SelectedLine.Name);

            //the viewModel which contains the dataviewModels will be initialized with the initialized dataModel
            var lContainer = new ContainerViewModel(containerModel, SelectedLine.Name);

            //then dataviewModels will be initialized
            Utility.CreateDefaultModel(lContainer, "Default", ThematicModelType.SingleValueStatisticsTimeSeries, SelectedLine, DbConnectionString);

            // Each thematic view model gets the line, is initialised from that line's id-name
            // tables and is wired to this tab's handler before the container goes to the
            // completion handler.
            foreach (var item in lContainer.ThematicViewModels)
            {
                item.Line = SelectedLine;
                item.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                item.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);
            }

            e.Result = lContainer;
        }

        #endregion BW
    }
}
