/*
 * Hosts a reject-message report tab for one production line. It builds a container of saved query
 * selections, runs the selected query in-process or through the web API, and shows the result both
 * as a rendered report and as a checkable list. One BackgroundWorker carries four jobs:
 * initialize, load data, download archive and download wave file. The BgwOperation field picks the
 * job and must be set before each RunWorkerAsync, because the completion handler reads it again.
 * Commands from the rendered report arrive as property-change notifications and are dispatched to
 * clipboard copies, downloads or new tabs opened through ApplicationCallback.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.ContainerViewModels;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Base.Utility;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// Owns a single BackgroundWorker, so at most one initialize, load or download job runs at a
    /// time. Every caller checks IsBusy first and drops its request instead of queuing it.
    /// </summary>
    public class RejectMessagesContainerViewModel : WorkspaceViewModel
    {
        #region Fields
        /// <summary>
        /// Shows the modal message and command windows. ExecuteAction reads its IsCancel right
        /// after CreateNewWindow returns to decide whether a warning was confirmed.
        /// </summary>
        private readonly Models.IWindowFactory messageWindowFactory;
        /// <summary>
        /// Handed to Utility when the Default selection is created or reset. The queries themselves
        /// get their connection strings from SelectedLine in LoadData.
        /// </summary>
        private readonly string DbConnectionString;
        /// <summary>
        /// Passed to CommandDelegation so commands run either in-process or through the web API. In
        /// CallForDownloadAndOpenWav it also decides whether a wave file is opened straight from
        /// its path or downloaded first.
        /// </summary>
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly FileDownloadSettings DownloadSettings;
        /// <summary>
        /// The line whose databases, archive paths and id-name tables every query, download and
        /// export here uses. Its Name indexes ConfigurationParameters.IdNameTableCollection in
        /// several places.
        /// </summary>
        private readonly FMLine SelectedLine;
        /// <summary>
        /// A thematic view model handed over by another tab. After initialization it goes to
        /// PostInitializeThematicViewModel. Together with TransferedLoadData it makes the tab load
        /// data at once instead of replaying the last stored query.
        /// </summary>
        private readonly DataViewModels.General.ThematicViewModel TransferedViewModel;
        private readonly bool TransferedLoadData;
        /// <summary>
        /// Only forwarded to PostInitializeThematicViewModel; its effect is decided there.
        /// </summary>
        private readonly bool ExternalTrigger;
        private readonly ConfigurationParameterModel ConfigurationParameters;
        /// <summary>
        /// The commands below are created on first read and cached in these fields, so every
        /// binding receives the same instance.
        /// </summary>
        private RelayCommand _executeCommand;
        private RelayCommand _toggleHeaderCommand;
        private RelayCommand _saveSelectionCommand;
        private RelayCommand _createSelectionCommand;
        private RelayCommand _removeSelectionCommand;
        private RelayCommand _resetSelectionCommand;
        private RelayCommand _toggleLeftMenuCommand;
        private RelayCommand _toggleRightMenuCommand;
        private RelayCommand _serialCommand;
        private RelayCommand _export2MarvisCommand;
        private RelayCommand _export2CsvCommand;
        private RelayCommand _collapseSelectionsCommand;
        private RelayCommand _expandSelectionsCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _copyDataToClipboardCommand;
        private RelayCommand _checkAllCommand;
        private RelayCommand _clearCheckedCommand;
        private RelayCommand _checked2ClipboardCommand;
        private RelayCommand _exportList2CsvCommand;
        #endregion Fields

        #region Properties

        private ContainerViewModel viewModelCollection;
        /// <summary>
        /// Null and unchanged assignments are ignored, so once the initialization has set a
        /// container it cannot be cleared through this property.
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

        private RejectMessagesViewModel selectedViewModel;
        /// <summary>
        /// Null and unchanged values are ignored, so the selection cannot be cleared here. The
        /// first assignment after initialization only stores the model and marks it. Later switches
        /// also un-mark the old model and quiet its notifications.
        /// </summary>
        public RejectMessagesViewModel SelectedViewModel
        {
            get { return selectedViewModel; }
            set
            {
                if (value == selectedViewModel || value == null)
                    return;

                // The old model stops being the last stored query and its change notifications are
                // muted. The new model then raises its notifications so the bound views refresh
                // from it.
                if (selectedViewModel != null)
                {
                    selectedViewModel.IsStoredLast = false;
                    selectedViewModel.SetPropertyChangedToIgnore();
                    value.TriggerPropertyChangeNotification();
                }

                selectedViewModel = value;
                // Any selection other than the built-in one named Default becomes IsStoredLast.
                // The Initialize completion reads this flag, together with LoadLastQuery, to run
                // that query again automatically.
                if (selectedViewModel.DisplayName != "Default")
                    selectedViewModel.IsStoredLast = true;

                OnPropertyChanged("SelectedViewModel");
            }
        }

        /// <summary>
        /// Raises its own notification so the tab header follows every change, including the
        /// rewrite done in UpdateLanguage.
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

        /// <summary>
        /// Started only while IsBusy is false. BackgroundWorker clears IsBusy before raising
        /// RunWorkerCompleted, so the completion handler can start the next job directly.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();

        /// <summary>
        /// The checkable list shown beside the report. Each PkIdent appears at most once because
        /// LoadRejectMessages skips records already listed.
        /// </summary>
        public ObservableCollection<RejectMessagesWrapperViewModel> RejectMessages { get; set; } = new ObservableCollection<RejectMessagesWrapperViewModel>();
        private DataTable dataTable;

        private bool startEnabled = true;
        /// <summary>
        /// Defaults to true, so each load replaces the list. When false, loads accumulate and only
        /// PkIdents not yet listed are added.
        /// </summary>
        private bool clearListUponLoading = true;
        /// <summary>
        /// View model of the rendered report, created in the Initialize completion and subscribed
        /// to OnViewModelPropertyChanged. It is a different type from the thematic
        /// RejectMessagesViewModel used for SelectedViewModel, despite the shared simple name.
        /// </summary>
        private Quavoria.UP.Reporting.WPF.Reports.RejectMessages.RejectMessagesViewModel rejectMessagesVM;
        public Quavoria.UP.Reporting.WPF.Reports.RejectMessages.RejectMessagesViewModel RejectMessagesVM
        {
            get { return rejectMessagesVM; }
            set
            {
                if (value == rejectMessagesVM)
                {
                    return;
                }

                rejectMessagesVM = value;

                OnPropertyChanged("RejectMessagesVM");
            }
        }

        /// <summary>
        /// Chooses the container name and the Default model type in InitializeThematicViewModelBGW.
        /// For SerialNumber it also trims the query objects and skips the selection validation in
        /// ExecuteAction.
        /// </summary>
        private readonly RejectMessagesReportType ReportType;
        private bool cancelEnabled = false;
        private bool isHeaderExpanded = false;
        private bool isOpenInNewTab = false;
        private bool isLeftMenuExpanded = true;
        private bool isRightMenuExpanded = true;
        private bool isCollapsed = false;
        private float progressValue;
        private bool downloadFile = false;
        /// <summary>
        /// True by default. It picks Report (a DataSet) over DataTable as the return type in
        /// LoadData and in every tab opened from here. It also decides whether a finished load
        /// fills the list and the report.
        /// </summary>
        private bool isWebPalReport = true;
        /// <summary>
        /// Tells Bgw_DoWork and Bgw_RunWorkerCompleted which job the shared worker runs. It is
        /// written just before each RunWorkerAsync and must stay unchanged while the worker is
        /// busy.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        private string newSelectionName = LangResources.LangResources.ThematicViewModel_NewSelectionName;
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Stores the arguments, wires the worker handlers and starts initialization. Until the
        /// Initialize job completes, ViewModelCollection, SelectedViewModel and RejectMessagesVM
        /// are still null.
        /// </summary>
        public RejectMessagesContainerViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, FileDownloadSettings downloadSettings, ConfigurationParameterModel configurationParameters, string tabDisplayName, string dbConnectionString, FMLine selectedLine,
            DataViewModels.General.ThematicViewModel transferedViewModel = null, bool transferedLoadData = false, bool externalTrigger = false, RejectMessagesReportType reportType = RejectMessagesReportType.RejectMessages)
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
            ReportType = reportType;

            messageWindowFactory = new MessageWindowFactory();

            BgWorker.DoWork += Bgw_DoWork;
            BgWorker.RunWorkerCompleted += Bgw_RunWorkerCompleted;
            BgWorker.WorkerSupportsCancellation = true;

            // Called last so every field the background initialization reads is already assigned.
            Initialize();
        }

        #endregion Constructors

        #region Commands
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
                    // Saves the whole collection, not only the selected model. The command is
                    // enabled whenever a selection exists.
                    _saveSelectionCommand = new RelayCommand(param => Utility.SaveViewModelSelection(ViewModelCollection),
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
                    // Enabled only with a selection and a selection name that is not blank, as
                    // CanAdd checks both.
                    _createSelectionCommand = new RelayCommand(param => CreateSelection(),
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
                    _removeSelectionCommand = new RelayCommand(param => RemoveSelection(),
                        param => this.IsSelectedViewModel);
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
                        param => this.IsSelectedViewModel);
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

        public ICommand SerialCommand
        {
            get
            {
                if (_serialCommand == null)
                {
                    // Shows an information box with the key "Serial" and the text of the command
                    // parameter.
                    _serialCommand = new RelayCommand(param => TriggerCommand("Serial", param));
                }
                return _serialCommand;
            }
        }

        public ICommand Export2MarvisCommand
        {
            get
            {
                if (_export2MarvisCommand == null)
                {
                    // CanExport needs loaded records, so both exports stay disabled until a load
                    // has filled the selection's Data.
                    _export2MarvisCommand = new RelayCommand(param => Export2Marvis(), param => this.CanExport);
                }
                return _export2MarvisCommand;
            }
        }

        public ICommand Export2CsvCommand
        {
            get
            {
                if (_export2CsvCommand == null)
                {
                    _export2CsvCommand = new RelayCommand(param => Utility.Export2Csv(SelectedViewModel), param => this.CanExport);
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
                    // Collapses every query object view through Utility, but does not change
                    // IsCollapsed.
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
                    // Enabled only while a job runs, because Bgw_DoWork and Bgw_RunWorkerCompleted
                    // set CancelEnabled from BgWorker.IsBusy.
                    _cancelCommand = new RelayCommand(param => Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal), param => this.CancelEnabled);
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
                    _copyDataToClipboardCommand = new RelayCommand(param => CopyDataToClipboard(), param => this.IsSelectedViewModel);
                }
                return _copyDataToClipboardCommand;
            }
        }

        public ICommand CheckAllCommand
        {
            get
            {
                if (_checkAllCommand == null)
                {
                    _checkAllCommand = new RelayCommand(param => CheckAll());
                }
                return _checkAllCommand;
            }
        }

        public ICommand Checked2ClipboardCommand
        {
            get
            {
                if (_checked2ClipboardCommand == null)
                {
                    _checked2ClipboardCommand = new RelayCommand(param => Checked2Clipboard());
                }
                return _checked2ClipboardCommand;
            }
        }

        public ICommand ClearCheckedCommand
        {
            get
            {
                if (_clearCheckedCommand == null)
                {
                    _clearCheckedCommand = new RelayCommand(param => ClearChecked());
                }
                return _clearCheckedCommand;
            }
        }

        public ICommand ExportList2CsvCommand
        {
            get
            {
                if (_exportList2CsvCommand == null)
                {
                    // Exports only the checked list rows, whereas Export2CsvCommand exports the
                    // selected view model through Utility.
                    _exportList2CsvCommand = new RelayCommand(param => ExportRejectMessagesList2Csv());
                }
                return _exportList2CsvCommand;
            }
        }

        #endregion Commands

        #region CommandImpl
        /// <summary>
        /// Asks for a target file and writes the checked rows to it. A dialog closed without OK
        /// returns false or null, and nothing is written. An exception from writing is shown with
        /// its message appended directly to the localized failure text.
        /// </summary>
        private void ExportRejectMessagesList2Csv()
        {
            try
            {
                SaveFileDialog saveFileDialog = new SaveFileDialog
                {
                    FileName = "CsvExport",
                    DefaultExt = ".csv",
                    Filter = "Csv files (.csv)|*.csv"
                };

                var result = saveFileDialog.ShowDialog();
                if (result == true)
                {
                    // Save document
                    string filename = saveFileDialog.FileName;
                    WriteRejectMessagesToFile(filename);


                    Project.UiMessage.Display(LangResources.LangResources.ViewGeneral_ExportSuccess, Project.UiMessage.eType.Info);
                }
            }
            catch (Exception e)
            {
                string msg = LangResources.LangResources.ViewGeneral_ExportFailure + e.Message;
                UiMessage.Display(msg, msg, UiMessage.eType.Error);
            }
        }

        /// <summary>
        /// Writes one header line from the wrapper's property names, then one line per checked row
        /// in list order. With nothing checked, the file holds only the header. File.WriteAllText
        /// replaces any existing file at that path.
        /// </summary>
        private void WriteRejectMessagesToFile(string filePath)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(RejectMessagesWrapperViewModel.GetPropertyNames());

            foreach (var record in RejectMessages.Where(i => i.IsSelected))
            {
                sb.AppendLine(record.GetFormattedText());
            }
            File.WriteAllText(filePath, sb.ToString());
        }

        /// <summary>
        /// Checks every row. The count text is not refreshed because it depends only on the number
        /// of rows, which does not change.
        /// </summary>
        private void CheckAll()
        {
            foreach (var item in RejectMessages)
            {
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Copies the checked rows using the underlying record's header and line format. This
        /// differs from the wrapper format used by the CSV list export. With nothing checked, the
        /// clipboard is left untouched. An exception after Clear is discarded, so the clipboard can
        /// end up empty.
        /// </summary>
        private void Checked2Clipboard()
        {
            if (RejectMessages.Any(i => i.IsSelected))
            {
                try
                {
                    Clipboard.Clear();
                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine(Base.Models.ResultDatabase.RejectMessageOds_Record.GetPropertyNames());

                    foreach (var record in RejectMessages.Where(i => i.IsSelected))
                    {
                        sb.AppendLine(record.GetBaseObject().GetFormattedText());
                    }
                    Clipboard.SetText(sb.ToString());
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Unchecks every row, which is the opposite of CheckAll.
        /// </summary>
        private void ClearChecked()
        {
            foreach (var item in RejectMessages)
            {
                item.IsSelected = false;
            }
        }

        /// <summary>
        /// Copies every record in the selected view model's Data, not the checked list rows, in the
        /// record's own format. Any exception raised after the clipboard was cleared is discarded,
        /// leaving the clipboard empty.
        /// </summary>
        private void CopyDataToClipboard()
        {
            try
            {
                Clipboard.Clear();
                StringBuilder sb = new StringBuilder();

                sb.AppendLine(Base.Models.ResultDatabase.RejectMessageOds_Record.GetPropertyNames());

                foreach (var record in SelectedViewModel.Data)
                {
                    sb.AppendLine(record.GetFormattedText());
                }
                Clipboard.SetText(sb.ToString());
            }
            catch (Exception) { }
        }

        private void CreateSelection()
        {
            // The result of NewViewModelSelection becomes the selection. A result that is not a
            // RejectMessagesViewModel turns into null through the as-cast, and the
            // SelectedViewModel setter then ignores it.
            SelectedViewModel = Utility.NewViewModelSelection(SelectedViewModel, NewSelectionName, ViewModelCollection, OnViewModelPropertyChanged) as RejectMessagesViewModel;

            // Raised explicitly because the collection object itself is unchanged, so its setter
            // would not notify the views.
            OnPropertyChanged("ViewModelCollection");
        }

        private void RemoveSelection()
        {
            // Utility detaches this handler and removes the model from the collection.
            // SelectedViewModel is not reassigned by this method.
            Utility.RemoveViewModelSelection(SelectedViewModel, ViewModelCollection, OnViewModelPropertyChanged);

            OnPropertyChanged("ViewModelCollection");
        }

        private void ResetSelection2Default()
        {
            // Rebuilds the selection from the RejectMessages defaults for this line, using the
            // line's id-name table, and attaches this handler again.
            SelectedViewModel = Utility.ResetSelection2Default(ViewModelCollection, SelectedViewModel, ThematicModelType.RejectMessages, SelectedLine, DbConnectionString, ConfigurationParameters.IdNameTableCollection[SelectedLine.Name], OnViewModelPropertyChanged) as RejectMessagesViewModel;

            // The collection is saved immediately so the reset does not depend on the persistence
            // step in OnClosing.
            Utility.SaveViewModelSelection(ViewModelCollection);
        }

        /// <summary>
        /// Builds a MarvisSelect document and writes it as MarvisSelect.rdc into the download
        /// folder. The document holds fixed selectors for the line's result database and archive
        /// locations, plus one PkIdent per distinct record of the selection. It then reports
        /// success or failure in a message window.
        /// </summary>
        private void Export2Marvis()
        {
            MarvisSelect marvisSelect = new MarvisSelect();
            marvisSelect.Selectors.Add(new MarvisSelect.SelectorItem("Version", "1.0"));
            marvisSelect.Selectors.Add(new MarvisSelect.SelectorItem("ResultDbConnectionString", SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost)));
            marvisSelect.Selectors.Add(new MarvisSelect.SelectorItem("ArchivePath", SelectedLine.Archive.Path));
            marvisSelect.Selectors.Add(new MarvisSelect.SelectorItem("PresentationPath", SelectedLine.Archive.PresentationPath));
            marvisSelect.Selectors.Add(new MarvisSelect.SelectorItem("Rapport", SelectedLine.Archive.PresentationReportValue));

            // Records that share a PkIdent contribute one entry, the first one met. For example,
            // PkIdents 5, 5, 7 give a PidList of 5, 7.
            foreach (var item in SelectedViewModel.Data.Distinct(new KeyEqualityComparer<Base.Models.ResultDatabase.RejectMessageOds_Record>(i => i.PkIdent)))
            {
                marvisSelect.PidList.Add(item.PkIdent);
            }

            try
            {
                // Without a configured download folder, an error box is shown and nothing is
                // written.
                if (string.IsNullOrEmpty(DownloadSettings.DownloadLocation))
                {
                    UiMessage.Display("The download location is not defined.", UiMessage.eType.Error);
                    return;
                }

                string marvisSelectPath = Base.WebApi.ConcatWSeparator.Concat(DownloadSettings.DownloadLocation, "\\", "MarvisSelect.rdc");

                // File.WriteAllText replaces a MarvisSelect.rdc left by an earlier export.
                File.WriteAllText(marvisSelectPath, marvisSelect.Serialize());

                // The success message names the folder of the written file, not the file itself.
                var messageStrings = new SortedList<string, object>
                        {
                            { "Msg", LangResources.LangResources.General_DownloadSuccess + " " + Path.GetDirectoryName(marvisSelectPath) },
                            { "MsgType", UiMessage.eType.Info },
                            { "MsgBoxType", MessageBoxType.Ok },
                        };

                messageWindowFactory.CreateNewWindow(messageStrings);
            }
            catch (Exception e)
            {
                string message = "The records could not be exported." + e.Message;
                var messageStrings = new SortedList<string, object>
                        {
                            { "Msg", message },
                            { "MsgType", UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.Ok },
                        };

                messageWindowFactory.CreateNewWindow(messageStrings);
            }
        }

        /// <summary>
        /// Shows an information box with the given key and the parameter's text.
        /// </summary>
        private void TriggerCommand(string key, object parameter)
        {
            System.Windows.MessageBox.Show("This is a test for triggering the command for the selected " + key + ". The value is " + parameter.ToString(), "Info", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// True flips the left menu and false flips the right one.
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

        #endregion CommandImpl

        #region Methods

        /// <summary>
        /// Schedules the container construction on the worker. It is only called from the
        /// constructor, when the worker is still idle, so the request is not dropped.
        /// </summary>
        private void Initialize()
        {
            if (BgWorker.IsBusy == false)
            {
                BgwOperation = BackgoundWorkerOperation.Initialize;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Copies the logo, classification and classification-text settings into the selected
        /// model's report environment. It then gives the report view model the data, the additional
        /// info and the filter records, applies the environment and the collection's zoom, and
        /// renders again. It runs from the load completion, from UpdateLanguage and on an Update
        /// notification.
        /// </summary>
        private void LoadWebPalReport()
        {
            SortedList<string, string> reportEnvironment = SelectedViewModel.ReportEnvironment;
            // The logo paths are plain string concatenation. ResourcesDirectory must therefore end
            // with a separator, or the directory name runs into the file name.
            reportEnvironment["QuavoriaReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.QuavoriaReportLogo;
            reportEnvironment["CustomerReportLogo"] = ConfigurationParameters.ResourcesDirectory + ConfigurationParameters.CustomerReportLogo;
            reportEnvironment["ShowClassification"] = ConfigurationParameters.ShowClassification.ToString();
            reportEnvironment["Classification"] = ConfigurationParameters.Classification;
            reportEnvironment["ClassificationAddText"] = ConfigurationParameters.ClassificationAddText;

            RejectMessagesVM.InsertData(SelectedViewModel.GetData(), SelectedViewModel.AdditionalInfo, SelectedViewModel.FilterDocRecords, null);
            RejectMessagesVM.SetReportEnviroment(reportEnvironment, ViewModelCollection.ZoomSettings);
            // Called last, so the rendering sees both the new data and the new environment.
            RejectMessagesVM.UpdateReport();
        }

        /// <summary>
        /// Reads Serial from the action's shared parameter list. A missing or empty value leaves
        /// the clipboard unchanged.
        /// </summary>
        private void CopySerial(SortedList<string, object> args)
        {
            string serial = "";
            if (args.ContainsKey("Serial"))
            {
                serial = args["Serial"].ToString();
            }

            if (!string.IsNullOrEmpty(serial))
            {
                Clipboard.SetText(serial);
            }
        }

        /// <summary>
        /// Reads WavName the same way as CopySerial. An empty name, which is the case when no
        /// additional info matched, copies nothing.
        /// </summary>
        private void CopyWavName(SortedList<string, object> args)
        {
            string wavName = "";
            if (args.ContainsKey("WavName"))
            {
                wavName = args["WavName"].ToString();
            }

            if (!string.IsNullOrEmpty(wavName))
            {
                Clipboard.SetText(wavName);
            }
        }

        /// <summary>
        /// An empty PkIdent starts no download. Otherwise the shared worker fetches the archive,
        /// but only if it is idle.
        /// </summary>
        private void DownloadArchive(SortedList<string, object> args)
        {
            string pkIdent = "";
            if (args.ContainsKey("PkIdent"))
            {
                pkIdent = args["PkIdent"].ToString();
            }

            if (!string.IsNullOrEmpty(pkIdent))
            {
                CallForDownloadAndOpenArchive(pkIdent);
            }
        }

        /// <summary>
        /// Opens an all-single-values tab for one record. Either key is enough, and an absent key
        /// is passed as an empty string. With both empty, nothing is opened.
        /// </summary>
        private void TriggerAllSingleValues(SortedList<string, object> args)
        {
            string pkIdent = "";
            if (args.ContainsKey("PkIdent"))
            {
                pkIdent = args["PkIdent"].ToString();
            }

            string serial = "";
            if (args.ContainsKey("Serial"))
            {
                serial = args["Serial"].ToString();
            }

            if (string.IsNullOrEmpty(pkIdent) && string.IsNullOrEmpty(serial))
            {
                return;
            }

            var svViewModel = SelectedViewModel.Create(ThematicModelType.AllSingleValues, new List<KeyValueObject>
            {
                new KeyValueObject ("PkIdent", pkIdent),
                new KeyValueObject ("RejectsOnly", false),
                new KeyValueObject ("Serial", serial),
            }, SelectedLine, true);
            // The new model gets this line's id-name tables and the same return type as this tab
            // before it is handed over.
            svViewModel.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);

            if (IsWebPalReport)
                svViewModel.ReturnType = WebApiReturnType.Report;
            else
                svViewModel.ReturnType = WebApiReturnType.DataTable;

            // AddWorkspaceViewModel is a named application callback. The keys in this list must
            // match what its receiver reads, and the load and external-trigger flags are set so
            // the handed-over model is marked for loading.
            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", new SortedList<string, object>
            {
                { "ThematicModelType", ThematicModelType.AllSingleValues },
                { "TransferedThematicViewModel", svViewModel },
                { "TransferedLoadData", true },
                { "ExternalTrigger", true }
            });
        }

        /// <summary>
        /// Checks the list row whose PkIdent equals the given value. The value arrives as text and
        /// is converted with Convert.ToInt32 for each compared row. A non-numeric value throws
        /// FormatException when the list is not empty. An unknown number changes nothing. Since
        /// each PkIdent is listed once, First finds the only match.
        /// </summary>
        private void CopySerial2List(SortedList<string, object> args)
        {
            string pkIdent = "";
            if (args.ContainsKey("PkIdent"))
            {
                pkIdent = args["PkIdent"].ToString();
            }

            if (!string.IsNullOrEmpty(pkIdent))
            {
                if (RejectMessages.Any(i => i.PkIdent == Convert.ToInt32(pkIdent)))
                    RejectMessages.Where(i => i.PkIdent == Convert.ToInt32(pkIdent)).First().IsSelected = true;
            }
        }

        /// <summary>
        /// Call a window container with the CommandActionViewModel setttings
        /// </summary>
        private void CallActionCommandView(string pkIdent, string serial, string wavName)
        {
            // Each action is wrapped as a delegate that takes the parameter list, so the command
            // window can invoke it without knowing about this class.
            Action<SortedList<string, object>> copySerial2Clipboard = (s) => CopySerial(s);
            Action<SortedList<string, object>> copyWavName2Clipboard = (s) => CopyWavName(s);
            Action<SortedList<string, object>> downloadArchive = (s) => DownloadArchive(s);
            Action<SortedList<string, object>> triggerAllSvValues = (s) => TriggerAllSingleValues(s);
            Action<SortedList<string, object>> copySerial2List = (s) => CopySerial2List(s);

            // All five actions share this one list, and each action reads only the key it needs
            // from it.
            var parameters = new SortedList<string, object>
            {
                {"PkIdent", pkIdent },
                {"Serial", serial },
                {"WavName", wavName },
            };

            // Actions are numbered 0 to 4 in the order they are listed. Each has a caption and a
            // label from the language resources.
            var commandActions = new ObservableCollection<CommandActionViewModel>
            {
                new CommandActionViewModel(0,
                    LangResources.LangResources.ActionCommand_CopySerialNumber,
                    LangResources.LangResources.ActionCommand_SerialNumber,
                    copySerial2Clipboard,
                    parameters),
                new CommandActionViewModel(1,
                    LangResources.LangResources.ActionCommand_AddSerial2ListClipboard,
                    LangResources.LangResources.ActionCommand_AddSerial2ListClipboardLabel,
                    copySerial2List,
                    parameters),
                new CommandActionViewModel(2,
                    LangResources.LangResources.ActionCommand_CopyWavName,
                    LangResources.LangResources.ActionCommand_WavName,
                    copyWavName2Clipboard,
                    parameters),
                new CommandActionViewModel(3,
                    LangResources.LangResources.ActionCommand_DownloadArchive,
                    LangResources.LangResources.ActionCommand_Download,
                    downloadArchive,
                    parameters),
                new CommandActionViewModel(4,
                    LangResources.LangResources.ActionCommand_AllSvValues,
                    LangResources.LangResources.ActionCommand_AllSvValuesLabel,
                    triggerAllSvValues,
                    parameters)
            };

            var container = new CommandActionCollection("test", commandActions);

            var messageStrings = new SortedList<string, object>
                        {
                            { "Label", LangResources.LangResources.ActionCommand_Label },
                            { "MsgType", UiMessage.eType.Info },
                            { "MsgBoxType", MessageBoxType.Ok },
                        };

            // Opens the command window, which runs the chosen action with the shared parameters.
            messageWindowFactory.CreateCommandWindow(messageStrings, container);
        }

        /// <summary>
        /// Fills the checkable list from loaded records. It clears the list first when
        /// ClearListUponLoading is set, adds only PkIdents not yet listed, and attaches a wave file
        /// name taken from the record's LoadWaveFile additional-info URL. It ends by notifying
        /// RejectMessagesCount, which is the only place that count text is refreshed.
        /// </summary>
        private void LoadRejectMessages(List<Base.Models.ResultDatabase.RejectMessageOds_Record> rejectMessageOds_Records)
        {
            if (ClearListUponLoading && (RejectMessages.Count > 0))
                RejectMessages.Clear();

            foreach (var item in rejectMessageOds_Records)
            {
                // Duplicates within one load are skipped, and so are records from earlier loads
                // when accumulating. The first occurrence wins.
                if (!RejectMessages.Any(i => i.PkIdent == item.PkIdent))
                {
                    RejectMessagesWrapperViewModel viewModel = new RejectMessagesWrapperViewModel(item);

                    //Get the url to extract the wav file name
                    if (SelectedViewModel.AdditionalInfo.Any(i => Convert.ToInt32(i.PkIdent) == item.PkIdent && i.AdditionalInfoKey == LangResource.General_LoadWaveFile))
                    {
                        var wavInfo = SelectedViewModel.AdditionalInfo.Where(i => Convert.ToInt32(i.PkIdent) == item.PkIdent && i.AdditionalInfoKey == LangResource.General_LoadWaveFile).First();
                        if (!string.IsNullOrEmpty(wavInfo.AdditionalInfoUrl))
                        {
                            int from = 0;
                            int to = 0;
                            // Only backslashes count as separators. Without one, the name starts
                            // at index 0, so a path such as "a/b/x.wav" is kept whole.
                            if (wavInfo.AdditionalInfoUrl.Contains("\\"))
                            {
                                from = wavInfo.AdditionalInfoUrl.LastIndexOf("\\") + 1;
                            }
                            // The end index is the position of ".wav" plus its four characters.
                            // For "D:\\a\\b\\x12.wav", from is 10 and to is 17, giving "x12.wav".
                            // If ".wav" is absent after the start index, the name runs to the end.
                            int wavIndex = wavInfo.AdditionalInfoUrl.IndexOf(".wav", from, StringComparison.OrdinalIgnoreCase);
                            to = wavIndex >= 0 ? wavIndex + 4 : wavInfo.AdditionalInfoUrl.Length;

                            viewModel.WavName = wavInfo.AdditionalInfoUrl.Substring(from, to - from);
                        }
                    }

                    RejectMessages.Add(viewModel);
                }
            }

            OnPropertyChanged("RejectMessagesCount");
        }

        /// <summary>
        /// Text for the list header: "N° " plus the row count, for example "N° 12" for twelve rows.
        /// It is an empty string for an empty list.
        /// </summary>
        public string RejectMessagesCount
        {
            get 
            {
                if(RejectMessages.Count > 0)
                {
                    return "N° " + RejectMessages.Count.ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Opens an AllTests tab filtered to one serial, with RejectsOnly false, titled with the
        /// test-repetitions resource. UpdateLanguage in this class recognises that title and keeps
        /// it when the language changes.
        /// </summary>
        private void CallRejectMessagesViewModelContainer(string serial)
        {
            DataViewModels.General.ThematicViewModel viewModel = SelectedViewModel.Create(ThematicModelType.AllTests, new List<KeyValueObject>
            {
                new KeyValueObject ("RejectsOnly", false),
                new KeyValueObject ("Serial", serial),
            }, SelectedLine, true);

            if (IsWebPalReport)
                viewModel.ReturnType = WebApiReturnType.Report;
            else
                viewModel.ReturnType = WebApiReturnType.DataTable;

            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", new SortedList<string, object>
            {
                { "ThematicModelType", ThematicModelType.AllTests },
                { "TabDisplayName", LangResources.LangResources.Tab_RejectMessagesTestRepetitions },
                { "TransferedThematicViewModel", viewModel },
                { "TransferedLoadData", true  },
                { "ExternalTrigger", true }
            });
        }

        /// <summary>
        /// Opens a single-value statistics time-series tab preset to one measurement's context. The
        /// query objects are filled in a fixed order. Type and TestBench are optional. If the model
        /// lacks any of Instrument, Parameter, Location, Mode, Instance or TestKind, the method
        /// returns without opening a tab. It also returns when the instrument is not in its list.
        /// </summary>
        private void CallSingleValuesStatisticsViewModelContainer(string serialTime, string testKind, string instrument, string ipParam, string mode, string location, string channel, string bench, string type)
        {
            var svViewModelStat = SelectedViewModel.Create(ThematicModelType.SingleValueStatisticsTimeSeries, new List<KeyValueObject> { }, SelectedLine, true);
            svViewModelStat.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);

            // Any additional SQL conditions on the new model are cleared before the filters below
            // are set.
            svViewModelStat.ThematicModel.QueryObjectList.SqlAdditionalWhereConditions.Clear();

            // When the model has a BaseTypeOrType selector, it is switched to Type and activated.
            // Then the Type filter below matches the concrete type passed in.
            if (svViewModelStat.QueryObjectViewModels.Any(i => i is Quavoria.UP.Client.WPF.DataViewModels.General.QueryObjectContainerViewModel && ((Quavoria.UP.Client.WPF.DataViewModels.General.QueryObjectContainerViewModel)i).ViewModelContainerKey == "BaseTypeOrType"))
            {
                DataViewModels.General.QueryObjectContainerViewModel queryObject = svViewModelStat.QueryObjectViewModels.Where(i => i is Quavoria.UP.Client.WPF.DataViewModels.General.QueryObjectContainerViewModel && ((Quavoria.UP.Client.WPF.DataViewModels.General.QueryObjectContainerViewModel)i).ViewModelContainerKey == "BaseTypeOrType").First() as Quavoria.UP.Client.WPF.DataViewModels.General.QueryObjectContainerViewModel;

                queryObject.SetSelectedEnum(BaseTypeOrType.Type.ToString());
                queryObject.IsActive = true;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Type))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel testTypeQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Type, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                testTypeQuery.IsActive = true;
                testTypeQuery.SetSelectedItem4Callback(type);
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.TestBench))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel testBenchQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.TestBench, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                testBenchQuery.IsActive = true;
                testBenchQuery.SetSelectedItem4Callback(bench);
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Instrument))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel instrumentQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Instrument, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                instrumentQuery.IsActive = true;
                // Only the instrument choice is checked. A value missing from the selection list
                // shows a warning and stops before the tab opens. The results of the other
                // SetSelectedItem4Callback calls are ignored.
                if (!instrumentQuery.SetSelectedItem4Callback(instrument))
                {
                    string warning = "The Instrument is not part of the selection list: " + instrument;
                    UiMessage.Display(warning, warning, UiMessage.eType.Warning);
                    return;
                }
            }
            else
            {
                return;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Parameter))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel ipParamQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Parameter, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                ipParamQuery.IsActive = true;
                ipParamQuery.SetSelectedItem4Callback(ipParam);
            }
            else
            {
                return;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Location))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel locationQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Location, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                locationQuery.IsActive = true;
                locationQuery.SetSelectedItem4Callback(location);
            }
            else
            {
                return;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Mode))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel modeQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Mode, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                modeQuery.IsActive = true;
                modeQuery.SetSelectedItem4Callback(mode);
            }
            else
            {
                return;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Instance))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel channelQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Instance, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                channelQuery.IsActive = true;
                channelQuery.SetSelectedItem4Callback(channel);
            }
            else
            {
                return;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.TestKind))
            {
                DataViewModels.General.IdNameTableQueryObjectViewModel testKindQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.TestKind, false) as DataViewModels.General.IdNameTableQueryObjectViewModel;
                testKindQuery.IsActive = true;
                testKindQuery.SetSelectedItem4Callback(testKind);
            }
            else
            {
                return;
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.Time))
            {
                DataViewModels.General.DateTimeQueryObjectViewModel dateTimeQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.Time, false) as DataViewModels.General.DateTimeQueryObjectViewModel;
                dateTimeQuery.TimeBase = DateTimeQueryEnum.DateTime;
                dateTimeQuery.IsActive = true;

                DateTime serialDT;
                // The serial time is parsed with the invariant culture and treated as UTC. If it
                // does not parse, the time filter stays active with the range it already had.
                if (DateTime.TryParse(serialTime, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out serialDT))
                {
                    // The window runs from seven days before the measurement to two hours after
                    // it. For example, a serial time of 12:00 gives 12:00 seven days earlier up to
                    // 14:00 on the same day.
                    dateTimeQuery.SetFromUntil(serialDT.Subtract(new TimeSpan(7, 0, 0, 0)), true);
                    dateTimeQuery.SetFromUntil(serialDT.AddHours(2), false);
                }
            }

            if (svViewModelStat.ContainsQueryObjectViewModel(QueryObjectTarget.LastNMeasurements))
            {
                DataViewModels.General.TopNQueryObjectViewModel topNQuery = svViewModelStat.GetQueryObjectViewModelByKey(QueryObjectTarget.LastNMeasurements, false) as DataViewModels.General.TopNQueryObjectViewModel;
                topNQuery.IsActive = true;
                // When the model offers a last-N filter, the result is also limited to the last
                // 100 measurements.
                topNQuery.N = 100;
            }

            if (IsWebPalReport)
                svViewModelStat.ReturnType = WebApiReturnType.Report;
            else
                svViewModelStat.ReturnType = WebApiReturnType.DataTable;

            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", new SortedList<string, object>
            {
                { "ThematicModelType", ThematicModelType.SingleValueStatisticsTimeSeries },
                { "TransferedThematicViewModel", svViewModelStat },
                { "TransferedLoadData", true },
                { "ExternalTrigger", true }
            });
        }

        /// <summary>
        /// Passes the six identifying values as creation parameters instead of setting query
        /// objects. It then applies the line's id-name tables and this tab's return type before
        /// handing the model to the application.
        /// </summary>
        private void CallSingleValuesOfSerialViewModelContainer(string serial, string instrument, string ipParam, string mode, string location, string channel)
        {
            var svViewModelSoS = SelectedViewModel.Create(ThematicModelType.SingleValuesOfSerial, new List<KeyValueObject> {
                new KeyValueObject("Serial", serial),
                new KeyValueObject("Instrument", instrument),
                new KeyValueObject("IpParam", ipParam),
                new KeyValueObject("Mode", mode),
                new KeyValueObject("Location", location),
                new KeyValueObject("Channel", channel)
            }, SelectedLine, true);
            svViewModelSoS.UpdateIdNameTables(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);

            if (IsWebPalReport)
                svViewModelSoS.ReturnType = WebApiReturnType.Report;
            else
                svViewModelSoS.ReturnType = WebApiReturnType.DataTable;

            ApplicationCallback.CallDelegates("AddWorkspaceViewModel", new SortedList<string, object>
            {
                { "ThematicModelType", ThematicModelType.SingleValuesOfSerial },
                { "TransferedThematicViewModel", svViewModelSoS },
                { "TransferedLoadData", true  },
                { "ExternalTrigger", true }
            });
        }

        /// <summary>
        /// Runs only when the worker is idle. A request that arrives during another job is dropped
        /// without notice. The PkIdent becomes the worker argument that DownloadArchiveBGW reads
        /// back.
        /// </summary>
        private void CallForDownloadAndOpenArchive(string pkIdent)
        {
            if (BgWorker.IsBusy == false)
            {
                BgwOperation = BackgoundWorkerOperation.DownloadArchive;
                BgWorker.RunWorkerAsync(pkIdent);
            }
        }

        /// <summary>
        /// In local mode, the path is opened directly with the configured wave editor, or a warning
        /// is shown when the file is not there. Otherwise the file is downloaded on the worker, and
        /// the completion handler opens it or reports it.
        /// </summary>
        private void CallForDownloadAndOpenWav(string wavUrl)
        {
            if (IsLocal)
            {
                if (!File.Exists(wavUrl))
                {
                    var messageStrings = new SortedList<string, object>
                        {
                            { "Msg", "File not found: " + wavUrl},
                            { "MsgType", UiMessage.eType.Warning },
                            { "MsgBoxType", MessageBoxType.Ok },
                        };

                    messageWindowFactory.CreateNewWindow(messageStrings);
                    return;
                }
                else if (File.Exists(wavUrl))
                {
                    Utility.OpenFile(ConfigurationParameters.TasWavEditorPath, wavUrl);
                }
            }
            else
            {
                if (BgWorker.IsBusy == false)
                {
                    BgwOperation = BackgoundWorkerOperation.DownloadWav;
                    BgWorker.RunWorkerAsync(wavUrl);
                }
            }
        }

        /// <summary>
        /// Sets the connection string that matches the model's target database; any other target
        /// leaves both strings untouched. It then runs the thematic model through
        /// CommandDelegation, asking for a DataSet in report mode and a DataTable otherwise.
        /// LoadFromDatabaseBGW relies on this pairing when it casts the result.
        /// </summary>
        private async Task<CmdDelReturn> LoadData()
        {
            //first set the connection strings
            if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ResultDb)
                SelectedViewModel.ThematicModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);
            else if (SelectedViewModel.ThematicModel.Target == QuavoriaDbType.ParamDb)
                SelectedViewModel.ThematicModel.QueryObjectList.ParamDbConnectionString = SelectedLine.ParamDb.GetConnectionString(AppWorkspace.SqlServerHost);

            CmdDelReturn returnValue = new CmdDelReturn();
            //then run the command and download the data
            if (IsWebPalReport)
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.Report;
                returnValue = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Xml, typeof(DataSet), true);
            }
            else
            {
                SelectedViewModel.ThematicModel.ReturnType = WebApiReturnType.DataTable;
                returnValue = await CommandDelegation.Delegate(IsLocal, SelectedViewModel.ThematicModel, AppWorkspace, SerializationType.Xml, typeof(DataTable), true);
            }
          
            return returnValue;
        }

        /// <summary>
        /// Builds a one-off model for the DownloadArchive command with a file as its result. It
        /// attaches request parameters for the record, the archive and presentation paths, the line
        /// and the average archives. The download runs with progress fed into ProgressValue.
        /// </summary>
        private async Task<CmdDelReturn> DownloadArchiveFile(string pkIdent, FMLine line)
        {

            GeneralThematicModel fileDownloadModel = new GeneralThematicModel("DownloadArchiveFile", line, QuavoriaDbType.ResultDb)
            {
                SelectedCommand = WebApiCommand.DownloadArchive,
                ReturnType = WebApiReturnType.File
            };

            fileDownloadModel.QueryObjectList.ResultDbConnectionString = SelectedLine.ResultDb.GetConnectionString(AppWorkspace.SqlServerHost);

            // Positive DaysToInclude values are negated in place on the shared download settings,
            // so 3 becomes -3. Values that are already zero or negative stay as they are, so
            // repeated downloads never flip the sign back.
            if (DownloadSettings.AverageArchives != null && DownloadSettings.AverageArchives.Archives != null && DownloadSettings.AverageArchives.Archives.Count > 0)
            {
                foreach (var item in DownloadSettings.AverageArchives.Archives)
                {
                    if (item.DaysToInclude > 0)
                    {
                        item.DaysToInclude = -item.DaysToInclude;
                    }
                }
            }

            //Add the additional parameters to the query container that are used to adjust the filter for the required data
            fileDownloadModel.AddRequestParameter(new KeyValueObject("AverageArchives", DownloadSettings.AverageArchives?.Archives?.Any(i => i.Active) == true ? DownloadSettings.AverageArchives : new AverageArchiveCollection()));
            fileDownloadModel.AddRequestParameter(new KeyValueObject("PkIdent", pkIdent));
            fileDownloadModel.AddRequestParameter(new KeyValueObject("BasePath", SelectedLine.Archive.Path));
            fileDownloadModel.AddRequestParameter(new KeyValueObject("AlternativePath", SelectedLine.Archive.AlternativePath));

            // With UsePresentationParameters set, each configured value that is not empty
            // overrides the line's archive value. Otherwise the line's presentation path and
            // report value are sent unchanged.
            if (ConfigurationParameters.UsePresentationParameters)
            {
                if (!string.IsNullOrEmpty(ConfigurationParameters.PresentationBasePath))
                {
                    fileDownloadModel.AddRequestParameter(new KeyValueObject("PresentationPath", ConfigurationParameters.PresentationBasePath));
                }
                else
                {
                    fileDownloadModel.AddRequestParameter(new KeyValueObject("PresentationPath", SelectedLine.Archive.PresentationPath));
                }

                if (!string.IsNullOrEmpty(ConfigurationParameters.PresentationReport))
                {
                    fileDownloadModel.AddRequestParameter(new KeyValueObject("PresentationReportValue", ConfigurationParameters.PresentationReport));
                }
                else
                {
                    fileDownloadModel.AddRequestParameter(new KeyValueObject("PresentationReportValue", SelectedLine.Archive.PresentationReportValue));
                }
            }
            else
            {
                fileDownloadModel.AddRequestParameter(new KeyValueObject("PresentationPath", SelectedLine.Archive.PresentationPath));
                fileDownloadModel.AddRequestParameter(new KeyValueObject("PresentationReportValue", SelectedLine.Archive.PresentationReportValue));
            }

            // The line name is added last; it is also passed separately to DownloadArchiveFile
            // below.
            fileDownloadModel.AddRequestParameter(new KeyValueObject("Line", line.Name));

            //first setting the provider for the progress reporter
            Progress<float> progressReporter = new Progress<float>(ReportProgress);

            // IsLocal is passed along, so the same request runs either in-process or through the
            // web API.
            return await CommandDelegation.DownloadArchiveFile(IsLocal, fileDownloadModel, DownloadSettings, AppWorkspace, pkIdent, line.Name, true, progressReporter);
        }

        /// <summary>
        /// Reached only in remote mode, because CallForDownloadAndOpenWav opens local files
        /// directly. For that reason no IsLocal argument is passed.
        /// </summary>
        private async Task<CmdDelReturn> DownloadWavFile(string filePath, FMLine line)
        {
            //first setting the provider for the progress reporter
            Progress<float> progressReporter = new Progress<float>(ReportProgress);

            return await CommandDelegation.DownloadWavFile(DownloadSettings, AppWorkspace, filePath, line.Name, true, progressReporter);
        }

        /// <summary>
        /// Validates the selection, then either opens it in a new tab or starts the background
        /// load. Nothing happens without a selection or while the worker is busy. SerialNumber
        /// reports skip the validation message entirely.
        /// </summary>
        public void ExecuteAction()
        {
            if (SelectedViewModel != null && BgWorker.IsBusy == false)
            {
                var validationResult = SelectedViewModel.CheckSelection();
                if (ReportType != RejectMessagesReportType.SerialNumber)
                {
                    // CheckSelection reports a problem by putting a message type in ObjectValue
                    // and the message text in Key. Any other ObjectValue lets the run go ahead
                    // without a window.
                    if (validationResult.ObjectValue is UiMessage.eType)
                    {
                        UiMessage.eType type = (UiMessage.eType)validationResult.ObjectValue;
                        var bType = MessageBoxType.Ok;
                        if (type == UiMessage.eType.Warning)
                        {
                            bType = MessageBoxType.OkCancel;
                        }
                        var messageStrings = new SortedList<string, object>
                        {
                            { "Msg", validationResult.Key },
                            { "MsgType", type },
                            { "MsgBoxType", bType },
                        };

                        messageWindowFactory.CreateNewWindow(messageStrings);

                        // Error and information messages use an Ok box and always abort. A warning
                        // asks OK/Cancel and continues only when the user does not cancel.
                        if (messageWindowFactory.IsCancel || bType == MessageBoxType.Ok)
                        {
                            return;
                        }
                    }
                }

                //Serialize before opening a new tab
                if (this.IsOpenInNewTab)
                {
                    // The collection is serialized with None before the selection is opened
                    // elsewhere. This tab then loads nothing itself.
                    this.ViewModelCollection.Serialize(ThematicModelSerialization.None);
                    Utility.OpenInNewTab(SelectedViewModel, SelectedViewModel.ThematicModel.ThematicModelType);
                    return;
                }

                // The operation is set before the start, because Bgw_DoWork chooses its branch
                // from it.
                BgwOperation = BackgoundWorkerOperation.LoadData;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Rebuilds the tab title in the current language from the container resource, or from the
        /// test-repetitions resource when the title equals it. Any suffix from the first "(" to the
        /// end of the old title is kept. For example, "Rejects (L1)" becomes the new resource text
        /// followed by " (L1)". The report is rendered again when the selection holds data ready
        /// for WebPal.
        /// </summary>
        public override void UpdateLanguage()
        {
            ViewModelCollection?.UpdateLanguage();

            string displayName = LangResources.LangResources.Tab_RejectMessagesContainer;
            if(this.DisplayName == LangResources.LangResources.Tab_RejectMessagesTestRepetitions)
            {
                displayName= LangResources.LangResources.Tab_RejectMessagesTestRepetitions;
            }

            if( DisplayName.Contains('('))
            {
                displayName += " " + DisplayName.Substring(DisplayName.IndexOf('('), (DisplayName.Length - DisplayName.IndexOf('(')));
            }    

            DisplayName = displayName;

            // Notified so that bindings re-read NewSelectionName after the language change.
            OnPropertyChanged("NewSelectionName");

            if (SelectedViewModel != null && (SelectedViewModel.IsValid4WebPal()))
            {
                LoadWebPalReport();
            }
        }

        /// <summary>
        /// Cancels a command that is still running and saves the selections. It then detaches the
        /// worker handlers, so a job that finishes after closing is no longer handled by this tab.
        /// </summary>
        public override void OnClosing()
        {
            if (this.CancelEnabled)
            {
                Utility.CancelWebApiCommand(AppWorkspace, messageWindowFactory, IsLocal);
            }

            if (ViewModelCollection != null)
            {
                // Query selections become their backup on close only when AutomaticChangePersistence
                // is set; otherwise None is passed.
                ViewModelCollection.Serialize(ConfigurationParameters.AutomaticChangePersistence ? ThematicModelSerialization.SetBackup : ThematicModelSerialization.None);
            }

            // These two lines reverse the subscriptions made in the constructor.
            BgWorker.DoWork -= Bgw_DoWork;
            BgWorker.RunWorkerCompleted -= Bgw_RunWorkerCompleted;
        }
        #endregion Methods

        private void ReportProgress(float value)
        {
            ProgressValue = value;
        }

        /// <summary>
        /// Central handler for the report view model, the thematic view models and the collection
        /// entries. TriggeredViewCommand and ZoomSettings come from the report, Update comes from a
        /// thematic model, and IsFavourite is handled from any sender. Commands are matched by
        /// exact name, and unknown names are ignored. A parameter missing from a command arrives as
        /// null through TryGetValue.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TriggeredViewCommand")
            {
                if (sender is Quavoria.UP.Reporting.WPF.Reports.RejectMessages.RejectMessagesViewModel viewModel)
                {
                    if (viewModel.TriggeredViewCommand.Command == "DownloadArchive")
                    {
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("PkIdent", out string pkIdent);

                        CallForDownloadAndOpenArchive(pkIdent);
                    }
                    else if (viewModel.TriggeredViewCommand.Command == "DownloadWav")
                    {
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Url", out string wavUrl);

                        CallForDownloadAndOpenWav(wavUrl);
                    }
                    else if (viewModel.TriggeredViewCommand.Command == "SvValues")
                    {
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("PkIdent", out string pkIdent);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Serial", out string serial);

                        string wavName = "";

                        // The wave name is the text of the first additional-info entry with the
                        // same PkIdent. PkIdents are compared as strings, and the entry's key is
                        // not checked. Without a match, the action window gets an empty name.
                        if (SelectedViewModel != null && SelectedViewModel.AdditionalInfo != null && SelectedViewModel.AdditionalInfo.Any(i => i.PkIdent == pkIdent))
                        { 
                            wavName = SelectedViewModel.AdditionalInfo.Where(i => i.PkIdent == pkIdent).First().AdditionalInfoText;
                        }

                        CallActionCommandView(pkIdent, serial, wavName);

                    }
                    else if (viewModel.TriggeredViewCommand.Command == "TestReport")
                    {
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Serial", out string serial);

                        CallRejectMessagesViewModelContainer(serial);
                    }
                    else if (viewModel.TriggeredViewCommand.Command == "ShowStatistics")
                    {
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("SerialTime", out string serialTime);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Serial", out string serial);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("TestKind", out string testKind);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Instrument", out string instrument);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("IpParam", out string ipParam);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Location", out string location);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Mode", out string mode);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Channel", out string channel);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Bench", out string bench);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Type", out string type);

                        CallSingleValuesStatisticsViewModelContainer(serialTime, testKind, instrument, ipParam, mode, location, channel, bench, type);
                    }
                    else if (viewModel.TriggeredViewCommand.Command == "SvalOfSerial")
                    {
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Serial", out string serial);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Instrument", out string instrument);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("IpParam", out string ipParam);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Location", out string location);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Mode", out string mode);
                        viewModel.TriggeredViewCommand.Parameters.TryGetValue("Channel", out string channel);

                        CallSingleValuesOfSerialViewModelContainer(serial, instrument, ipParam, mode, location, channel);
                    }
                }
            }
            else if (e.PropertyName == "ZoomSettings")
            {
                if (sender is Quavoria.UP.Reporting.WPF.Reports.RejectMessages.RejectMessagesViewModel viewModel)
                {
                    // Zoom changes made in the report are stored in the collection, which
                    // LoadWebPalReport passes back on the next rendering.
                    ViewModelCollection.SetZoomSettings(viewModel.ZoomSettings);
                }
            }
            else if (e.PropertyName == "Update")
            {
                // Only a thematic model whose Update flag is true causes a new rendering. In
                // DataTable mode the notification is ignored.
                if (sender is RejectMessagesViewModel viewModel && viewModel.Update)
                {
                    if (IsWebPalReport)
                    {
                        LoadWebPalReport();
                    }
                }
            }
            else if(e.PropertyName == "IsFavourite")
            {
                // Raised again as SelectedViewModel so the bindings on the selection re-read it.
                OnPropertyChanged("SelectedViewModel");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, where IsBusy is true, so StartEnabled becomes false and
        /// CancelEnabled true. DownloadFile is raised for either download. Then exactly one branch
        /// runs for the current BgwOperation. An exception thrown here reaches the completion
        /// handler as e.Error.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = (!BgWorker.IsBusy);
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.DownloadArchive || BgwOperation == BackgoundWorkerOperation.DownloadWav)
            {
                DownloadFile = true;
            }

            if (BgwOperation == BackgoundWorkerOperation.Initialize)
            {
                InitializeThematicViewModelBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.LoadData)
            {
                LoadFromDatabaseBGW();
            }

            if (BgwOperation == BackgoundWorkerOperation.DownloadWav)
            {
                DownloadWavBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.DownloadArchive)
            {
                DownloadArchiveBGW(e);
            }
        }

        /// <summary>
        /// Raised on the synchronization context captured by RunWorkerAsync. IsBusy is already
        /// false at this point, so the buttons flip back and a new job may be started from inside
        /// this handler.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StartEnabled = (!BgWorker.IsBusy);
            CancelEnabled = BgWorker.IsBusy;
            DownloadFile = false;

            if (e.Error != null)
            {
                // CheckErrorMessage derives the message text and its severity from the operation
                // name and the exception text. A cancelled run shows nothing at all.
                var msg = Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out UiMessage.eType eType);
                var messageStrings = new SortedList<string, object>
                {
                    { "Msg", msg },
                    { "MsgType", eType },
                    { "MsgBoxType", MessageBoxType.Ok },
                };

                messageWindowFactory.CreateNewWindow(messageStrings);
            }
            else if (!e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.Initialize)
                {
                    // The report view model is created on this side, after the worker has built
                    // the container, and hooked to the shared handler.
                    RejectMessagesVM = new Quavoria.UP.Reporting.WPF.Reports.RejectMessages.RejectMessagesViewModel();
                    RejectMessagesVM.PropertyChanged += OnViewModelPropertyChanged;

                    ContainerViewModel newContainer = e.Result as ContainerViewModel;
                    if (newContainer != null)
                    {
                        ViewModelCollection = newContainer;
                        // Utility decides which model becomes the selection. A null result, or one
                        // that is not a RejectMessagesViewModel, stops here with no selection and
                        // no load.
                        RejectMessagesViewModel viewModel = Utility.PostInitializeThematicViewModel(ViewModelCollection, TransferedViewModel, ExternalTrigger, OnViewModelPropertyChanged) as RejectMessagesViewModel;

                        if (viewModel != null)
                        {
                            SelectedViewModel = viewModel;
                        }
                        else
                        {
                            return;
                        }

                        // A transferred model with TransferedLoadData loads immediately. Without a
                        // transfer, LoadLastQuery replays the selection when it was the last
                        // stored query or asks to be triggered.
                        if (TransferedViewModel != null && TransferedLoadData)
                        {
                            BgwOperation = BackgoundWorkerOperation.LoadData;
                            BgWorker.RunWorkerAsync();
                        }
                        else if (TransferedViewModel == null && ConfigurationParameters.LoadLastQuery && (SelectedViewModel.IsStoredLast || SelectedViewModel.ToBeTriggered))
                        {
                            ExecuteAction();
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.LoadData)
                {
                    // Only report mode updates the view here. The list is refilled and the report
                    // rendered, or a no-data message is shown when the selection is not ready for
                    // WebPal. In DataTable mode the loaded records stay on the model's Data.
                    if(IsWebPalReport)
                    {
                        if (SelectedViewModel != null)
                        {
                            LoadRejectMessages(SelectedViewModel.GetData());
                        }

                        if (SelectedViewModel.IsValid4WebPal())
                        {
                            LoadWebPalReport();
                        }
                        else
                        {
                            var messageStrings = new SortedList<string, object>
                            {
                                { "Msg", LangResources.LangResources.General_NoData },
                                { "MsgType", UiMessage.eType.Info },
                                { "MsgBoxType", MessageBoxType.Ok },
                            };

                            messageWindowFactory.CreateNewWindow(messageStrings);
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.DownloadWav)
                {
                    // The result is the downloaded file path. A null result ends silently. A path
                    // missing from disk gives a warning naming its folder. Otherwise the file
                    // opens in the wave editor, or its folder is offered as a link, depending on
                    // OpenDownloadedFile.
                    string downloadPath = e.Result as string;
                    if (downloadPath != null)
                    {
                        if (!File.Exists(downloadPath))
                        {
                            var messageStrings = new SortedList<string, object>
                            {
                                { "Msg", LangResources.LangResources.General_DownloadNotFound + " " + Path.GetDirectoryName(downloadPath) },
                                { "MsgType", UiMessage.eType.Warning },
                                { "MsgBoxType", MessageBoxType.Ok },
                            };

                            messageWindowFactory.CreateNewWindow(messageStrings);

                            return;
                        }

                        if (DownloadSettings.OpenDownloadedFile)
                        {
                            Utility.OpenFile(ConfigurationParameters.TasWavEditorPath, downloadPath);
                        }
                        else
                        {
                            var messageStrings = new SortedList<string, object>
                            {
                                { "Msg", LangResources.LangResources.General_DownloadSuccess },
                                { "Link", Path.GetDirectoryName(downloadPath) },
                                { "MsgType", UiMessage.eType.Info },
                                { "MsgBoxType", MessageBoxType.Ok },
                            };

                            messageWindowFactory.CreateNewWindow(messageStrings);
                        }
                    }
                }
                else if (BgwOperation == BackgoundWorkerOperation.DownloadArchive)
                {
                    // Handled like the wave download, except that an opened archive uses the
                    // presentation program path from the configuration.
                    string downloadPath = e.Result as string;
                    if (downloadPath != null)
                    {
                        if (!File.Exists(downloadPath))
                        {
                            var messageStrings = new SortedList<string, object>
                            {
                                { "Msg", LangResources.LangResources.General_DownloadNotFound + " " + Path.GetDirectoryName(downloadPath) },
                                { "MsgType", UiMessage.eType.Warning },
                                { "MsgBoxType", MessageBoxType.Ok },
                            };

                            messageWindowFactory.CreateNewWindow(messageStrings);

                            return;
                        }

                        if (DownloadSettings.OpenDownloadedFile)
                        {
                            Utility.OpenFile(ConfigurationParameters.PresentationPath, downloadPath);
                        }
                        else
                        {
                            var messageStrings = new SortedList<string, object>
                            {
                                { "Msg", LangResources.LangResources.General_DownloadSuccess },
                                { "Link", Path.GetDirectoryName(downloadPath) },
                                { "MsgType", UiMessage.eType.Info },
                                { "MsgBoxType", MessageBoxType.Ok },
                            };

                            messageWindowFactory.CreateNewWindow(messageStrings);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the worker and blocks on LoadData's task until the data arrive. The selection is
        /// captured before loading, and the records are written to that model. In report mode the
        /// additional info is written there too. Report mode expects the records in table 0 and the
        /// additional info in table 1 of the DataSet.
        /// </summary>
        private void LoadFromDatabaseBGW()
        {
            var targetViewModel = SelectedViewModel;
            var data = LoadData().Result.GetValue(false);
            if (!IsWebPalReport)
            {
                targetViewModel.Data = WebPalFunctions.GetRejectMessages(data as DataTable, 0);
            }
            else
            {

                DataSet dataSet = data as DataSet;
                dataTable = dataSet.Tables[0];
                targetViewModel.Data = WebPalFunctions.GetRejectMessages(dataSet.Tables[0], 0);
                targetViewModel.AdditionalInfo = WebPalFunctions.GetAdditionalInfo(dataSet.Tables[1], SelectedLine);
            }
        }

        /// <summary>
        /// The argument is the wave URL given by CallForDownloadAndOpenWav. The downloaded path
        /// goes back through e.Result.
        /// </summary>
        private void DownloadWavBGW(DoWorkEventArgs e)
        {
            string filePath = e.Argument.ToString();
            var fileResult = DownloadWavFile(filePath, SelectedLine).Result;

            e.Result = fileResult.GetValue(false);
        }

        /// <summary>
        /// The argument is the PkIdent given by CallForDownloadAndOpenArchive. The downloaded
        /// archive path goes back through e.Result.
        /// </summary>
        private void DownloadArchiveBGW(DoWorkEventArgs e)
        {
            string pkIdent = e.Argument.ToString();
            var fileResult = DownloadArchiveFile(pkIdent, SelectedLine).Result;

            e.Result = fileResult.GetValue(false);
        }

        /// <summary>
        /// Builds the container on the worker. It chooses the container name for the report type,
        /// initializes the container for the line, and adds a Default model of the matching
        /// thematic type. It then prepares every thematic model with the line, its id-name tables
        /// and this handler. The finished container goes back through e.Result.
        /// </summary>
        private void InitializeThematicViewModelBGW(DoWorkEventArgs e)
        {
            // RejectMessages reports use this class name. AllTests and SerialNumber reports are
            // created under names of their own.
            ContainerModel containerModel = ContainerModel.Create(nameof(RejectMessagesContainerViewModel), AppWorkspace.ObjectSerializerContext);

            if (ReportType == RejectMessagesReportType.AllTests)
            {
                containerModel = ContainerModel.Create("AllTestsContainerViewModel", AppWorkspace.ObjectSerializerContext);
            }
            else if (ReportType == RejectMessagesReportType.SerialNumber)
            {
                containerModel = ContainerModel.Create("SerialNumberContainerViewModel", AppWorkspace.ObjectSerializerContext);
            }

            containerModel.Initialize(this.SelectedLine.Name);

            ContainerViewModel container = new ContainerViewModel(containerModel, SelectedLine.Name);

            //Add default thematic view model
            if (ReportType == RejectMessagesReportType.RejectMessages)
            {
                Utility.CreateDefaultModel(container, "Default", ThematicModelType.RejectMessages, SelectedLine, DbConnectionString);
            }
            else if (ReportType == RejectMessagesReportType.AllTests)
            {
                Utility.CreateDefaultModel(container, "Default", ThematicModelType.AllTests, SelectedLine, DbConnectionString);
            }
            else if(ReportType == RejectMessagesReportType.SerialNumber)
            {
                Utility.CreateDefaultModel(container, "Default", ThematicModelType.SerialNumber, SelectedLine, DbConnectionString);
            }

            foreach (var item in container.ThematicViewModels)
            {
                if (ReportType == RejectMessagesReportType.SerialNumber)
                {
                    // Serial-number reports keep only the time, test-result and serial filters.
                    var included = new List<QueryObjectTarget>() { QueryObjectTarget.Time, QueryObjectTarget.TestResult, QueryObjectTarget.Serial };
                    // The loop repeats the same RemoveAll Count-1 times; one pass already leaves
                    // only Time, TestResult and Serial query objects, so later passes
                    // remove nothing. With zero or one query object the loop body never runs.
                    for (int index = 0, count = item.ThematicModel.QueryObjectList.QueryObjects.Count() - 1; index < count; index++)
                    {
                        item.ThematicModel.QueryObjectList.QueryObjects.RemoveAll(i => !included.Contains(i.Target));
                    }
                }

                // Every model, including Default, gets the line, the line's id-name tables and the
                // shared change handler before it reaches the UI.
                item.Line = SelectedLine;
                item.Initialize(ConfigurationParameters.IdNameTableCollection[SelectedLine.Name]);
                item.AttachPropertyChangedEventHandler(OnViewModelPropertyChanged);

                if (ReportType == RejectMessagesReportType.SerialNumber)
                {
                    // Serial-number reports start with an active time filter covering the last 12
                    // months.
                    if (item.GetQueryObjectViewModelByKey(QueryObjectTarget.Time, false) is DataViewModels.General.DateTimeQueryObjectViewModel queryObject)
                    {
                        queryObject.IsActive = true;
                        queryObject.TimeBase = DateTimeQueryEnum.LastNMonths;
                        queryObject.N = 12;
                    }
                }
            }

            e.Result = container;
        }

        #region Properties

        #region General

        /// <summary>
        /// Falls back to a fixed text when no line or no line name is set.
        /// </summary>
        public string ActiveLine
        {
            get
            {
                if (SelectedLine != null && !string.IsNullOrEmpty(SelectedLine.Name))
                {
                    return SelectedLine.Name;
                }

                return "Line not defined";
            }
        }

        /// <summary>
        /// Set by the worker handlers: false while a job runs and true once it completes.
        /// </summary>
        public bool StartEnabled
        {
            get => startEnabled;
            set
            {
                if (value == startEnabled)
                    return;

                startEnabled = value;

                OnPropertyChanged("StartEnabled");
            }
        }

        /// <summary>
        /// The mirror of StartEnabled. It enables CancelCommand and the cancel step in OnClosing.
        /// </summary>
        public bool CancelEnabled
        {
            get => cancelEnabled;
            set
            {
                if (value == cancelEnabled)
                    return;

                cancelEnabled = value;

                OnPropertyChanged("CancelEnabled");
            }
        }

        /// <summary>
        /// Read by LoadRejectMessages at the start of each fill; a change does not touch rows
        /// already listed.
        /// </summary>
        public bool ClearListUponLoading
        {
            get => clearListUponLoading;
            set
            {
                if (value == clearListUponLoading)
                    return;

                clearListUponLoading = value;

                OnPropertyChanged("ClearListUponLoading");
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

                OnPropertyChanged("IsHeaderExpanded");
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

                OnPropertyChanged("IsLeftMenuExpanded");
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

                OnPropertyChanged("IsRightMenuExpanded");
            }
        }

        /// <summary>
        /// When set, ExecuteAction opens the selection in another tab instead of loading it here.
        /// </summary>
        public bool IsOpenInNewTab
        {
            get => isOpenInNewTab;
            set
            {
                if(value == isOpenInNewTab)
                    return;

                isOpenInNewTab = value;

                OnPropertyChanged("IsOpenInNewTab");
            }
        }

        /// <summary>
        /// Read at the start of each load and when tabs are opened. Changing it does not alter data
        /// already loaded.
        /// </summary>
        public bool IsWebPalReport
        {
            get { return isWebPalReport; }
            set
            {
                if (value == isWebPalReport)
                    return;

                isWebPalReport = value;

                OnPropertyChanged("IsWebPalReport");
            }
        }

        /// <summary>
        /// Applies the state to every query object view in the collection before notifying. The
        /// collapse and expand commands call the same utility without updating this flag.
        /// </summary>
        public bool IsCollapsed
        {
            get { return isCollapsed; }
            set
            {
                if (value == isCollapsed)
                    return;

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
        /// True only when a selection exists and no job runs.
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
        /// True only when the selection has loaded at least one record. It gates both exports.
        /// </summary>
        public bool CanExport
        {
            get
            {
                if (SelectedViewModel != null && SelectedViewModel.Data != null && SelectedViewModel.Data.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A name that is empty or made only of whitespace disables creating a selection.
        /// </summary>
        public bool CanAdd
        {
            get
            {
                if ((!string.IsNullOrWhiteSpace(NewSelectionName)) && SelectedViewModel != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Starts with the localized default name read when the tab is constructed.
        /// </summary>
        public string NewSelectionName
        {
            get => newSelectionName;
            set
            {
                if (value == newSelectionName)
                    return;

                newSelectionName = value;

                OnPropertyChanged("NewSelectionName");
            }
        }

        /// <summary>
        /// Fed by ReportProgress during downloads. An equal value raises no notification.
        /// </summary>
        public float ProgressValue
        {
            get => progressValue;
            set
            {
                if (value == progressValue)
                    return;

                progressValue = value;

                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// True from the start of a download job until its completion handler runs. It stays false
        /// for initialize and load jobs.
        /// </summary>
        public bool DownloadFile
        {
            get => downloadFile;
            set
            {
                if (value == downloadFile)
                    return;

                downloadFile = value;

                OnPropertyChanged("DownloadFile");
            }
        }
        #endregion General
        #endregion Properties
    }
}
