/*
 * Runs the main report window: it opens, reuses and closes report tabs, keeps the favourite
 * queries, imports and exports them as JSON, and reruns a dashboard query on a timer. A chosen
 * query first rewrites its type's container file. Its tab then either opens at once through
 * TriggerViewModel, or the application is asked to switch lines and the run finishes in the
 * SelectedLineChanged callback. ActiveLine, the pending flags TriggerStoredSelection and
 * TriggerDashboard, and DashboardActive are shared by these paths and decide whether a tab is
 * added or refreshed. Stored queries load on a background worker from construction, and OnClosing
 * unhooks callbacks, timer and tabs.
 */
namespace Quavoria.UP.Client.WPF.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Quavoria.Project;
    using static Quavoria.Project.UiMessage;
    using Quavoria.UP.Base;
    using Quavoria.UP.Base.Interfaces;
    using Quavoria.UP.Base.LangResources;
    using Quavoria.UP.Base.Models;
    using Quavoria.UP.Client.WebApi;
    using Quavoria.UP.Client.WPF.DataViewModels.General;
    using Quavoria.UP.Client.WPF.Models;
    using Quavoria.UP.Client.WPF.Services;
    using Quavoria.UP.Client.WPF.Windows;
    using Quavoria.UP.Mvvm.WPF.ViewModel;

    public class ViewModelManager : ViewModelBase, IFileDragDropTarget
    {
        #region Fields

        /// <summary>
        /// Used for one job only: loading the stored queries once, started at the end of the
        /// constructor. Its two handlers are attached in the constructor and detached again in
        /// OnClosing, before the tabs are cleared.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
        /// <summary>
        /// Mirrors whether the worker is idle. It is set at the start of DoWork and again when the
        /// worker completes, so it reads false only while the stored queries are loading.
        /// </summary>
        private bool startEnabled = true;

        private RelayCommand _toggleMenuCommand;

        private RelayCommand _toggleFavoritesMenuCommand;

        private RelayCommand _removeAllTabsCommand;

        private RelayCommand _exportCommand;

        private RelayCommand _importCommand;

        /// <summary>
        /// Gate read first in TriggerViewModel. While it is false, every request to open or refresh
        /// a tab returns at once, without a message and without touching the container files or the
        /// tab strip.
        /// </summary>
        private bool canTriggerViewModel = true;

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread it was created on, so each
        /// dashboard rerun adds or refreshes tabs on that thread rather than on a pool thread.
        /// </summary>
        private DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Shows the message boxes of this class and the favourites import dialog. Import reads the
        /// dialog's outcome back from the factory's IsCancel right after the call returns.
        /// </summary>
        private IWindowFactory messageWindowFactory;
        /// <summary>
        /// False means a remote Web API. TriggerViewModel then refuses report types that the
        /// connected API version does not offer and shows a message instead of a tab.
        /// </summary>
        private readonly bool IsLocal;
        private readonly CommonAppWorkspace AppWorkspace;
        private readonly FileDownloadSettings DownloadSettings;
        private readonly ConfigurationParameterModel ConfigurationParameters;
        /// <summary>
        /// Set to true in the constructor and not changed anywhere in this class. It is handed to
        /// the admin, resampling and index tabs when they are created.
        /// </summary>
        private readonly bool IsEditEnabled;
        private bool PasswordVerified;
        /// <summary>
        /// Reads and writes the favourites JSON files for Import and ExportFavorites. It is built
        /// in the constructor from a file stream service and a JSON serializer.
        /// </summary>
        private IFileSerializationService FileSerializationService;
        /// <summary>
        /// Readonly and assigned only in the constructor, so after construction it always holds
        /// LoadModels and both worker handlers take that branch.
        /// </summary>
        private readonly BackgoundWorkerOperation BgwOperation;
        /// <summary>
        /// Joined with a member name in GetEnumValues, with a dot between them, to form the
        /// resource key of each report menu entry.
        /// </summary>
        private const string enumResourcesKeyPrefix = "Enum_ThematicModelType";
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        private LocalizedEnumWrapperViewModel selectedReportEnum;
        /// <summary>
        /// Tabs popped out of the strip. Each tab added here gets its own ViewModelHost window from
        /// FloatingWorkspaces_CollectionChanged, and a Reset closes all of those windows.
        /// </summary>
        private ObservableCollection<WorkspaceViewModel> _floatingWorkspaces;
        /// <summary>
        /// Tabs docked in the strip. Adding and removing items wires and unwires their close,
        /// pop-out, pop-in and selection handlers in Workspaces_CollectionChanged.
        /// </summary>
        private ObservableCollection<WorkspaceViewModel> _workspaces;
        /// <summary>
        /// Last view built by the View getter. It is returned as is only when StoredSelections is
        /// null; every other read builds a new one or returns null.
        /// </summary>
        private ICollectionView view;
        private ThematicModel selection;
        /// <summary>
        /// Favourite queries, with Label acting as the key: every add path checks the label first.
        /// The collection is replaced whole when the background load finishes and changed in place
        /// everywhere else.
        /// </summary>
        private ObservableCollection<ThematicModel> storedSelections = new ObservableCollection<ThematicModel>();
        /// <summary>
        /// Runs parallel to storedSelections, with one wrapper per favourite. ExportFavorites
        /// writes the queries of the wrappers whose IsSelected is true.
        /// </summary>
        private ObservableCollection<FavoritesThematicViewModel> storedFavorites = new ObservableCollection<FavoritesThematicViewModel>();
        /// <summary>
        /// Dashboard refresh period in whole minutes. The default of 5 matches the five-minute
        /// timer interval set in the constructor.
        /// </summary>
        private int dashboardInterval = 5;
        private bool dashboardActive;
        private bool cancelEnabled;
        private bool isMenuExpanded;
        private bool isFavoritesMenuExpanded = true;
        /// <summary>
        /// Reused for every import: it is cleared, refilled from the file and handed to the
        /// favourites dialog, where the user checks the entries to keep.
        /// </summary>
        private List<FavoritesThematicViewModel> importedFavoriteViewModels = new List<FavoritesThematicViewModel>();

        /// <summary>
        /// Set only from the LoadLastQuery callback, and only when its tag is a bool.
        /// </summary>
        private bool triggerLastQuery;

        /// <summary>
        /// Pending flag for a stored query. TriggerSelection sets it, and it is cleared once the
        /// tab opens, either at once or in OnSelectedLineChanged after the line switch.
        /// </summary>
        private bool triggerStoredSelection;

        /// <summary>
        /// Same role as triggerStoredSelection, but for the dashboard query. OnSelectedLineChanged
        /// checks it only when no stored query is pending.
        /// </summary>
        private bool triggerDashboard;

        /// <summary>
        /// Query rerun by the dashboard timer. Once set, its setter cannot bring it back to null,
        /// so CanTriggerDashboard stays true from then on.
        /// </summary>
        private ThematicModel selectionDashboard;

        #endregion

        #region Constructors

        /// <summary>
        /// Wires the background worker and the dashboard timer, registers the application
        /// callbacks, and starts loading the stored queries in the background at once. Favourites
        /// appear only after that load completes.
        /// </summary>
        public ViewModelManager(bool isLocal, CommonAppWorkspace commonAppWorkspace,
            FileDownloadSettings downloadSettings, ConfigurationParameterModel configurationParameters)
        {
            this.IsLocal = isLocal;
            this.AppWorkspace = commonAppWorkspace;
            this.DownloadSettings = downloadSettings;
            this.ConfigurationParameters = configurationParameters;
            IsEditEnabled = true;
            // DoWork runs on a pool thread. RunWorkerCompleted is raised through the
            // synchronization context captured by RunWorkerAsync, so on the UI thread when this
            // object is built there.
            this.BgWorker.DoWork += this.Bgw_DoWork;
            this.BgWorker.RunWorkerCompleted += this.Bgw_RunWorkerCompleted;
            this.BgWorker.WorkerSupportsCancellation = true;
            this.dispatcherTimer = new DispatcherTimer();
            // The tick handler is attached now, but no tick can arrive until DashboardActive
            // starts the timer.
            this.dispatcherTimer.Tick += new EventHandler(this.DashboardInterval_Tick);
            // Matches the default dashboardInterval of 5 minutes. The timer is not started here,
            // only once DashboardActive becomes true.
            this.dispatcherTimer.Interval = new TimeSpan(0, 5, 0);
            this.messageWindowFactory = new MessageWindowFactory();
            // The report menu is built synchronously, so EnumValues is filled before any binding
            // reads it.
            this.EnumValues = this.GetEnumValues();
            // From here on other parts of the application can call into this instance.
            // ClearCallbacks, run from OnClosing, removes the same six keys again.
            this.RegisterCallbacks();
            FileSerializationService = new FileSerializationService(new FileStreamService(), new JsonObjectSerializer());
            // The operation must be set before RunWorkerAsync, because DoWork branches on it.
            BgwOperation = BackgoundWorkerOperation.LoadModels;
            // The load runs in the background, so StoredSelections and StoredFavorites stay empty
            // until Bgw_RunWorkerCompleted replaces them, and only if favourites were found.
            this.BgWorker.RunWorkerAsync();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set from outside this class. It is handed to every report tab except the resampling and
        /// index tabs, which take ParamDbConnectionString instead.
        /// </summary>
        public string ResultDbConnectionString { get; set; }
        /// <summary>
        /// Handed only to the resampling and index tabs; no other tab reads it.
        /// </summary>
        public string ParamDbConnectionString { get; set; }
        /// <summary>
        /// Set by the SelectedLineChanged callback. New tabs open on this line unless a transferred
        /// view model brings its own, and menu reports refuse to open while it is null.
        /// </summary>
        public FMLine ActiveLine { get; set; }

        /// <summary>
        /// Raises a change on every set, even when the same collection is assigned again.
        /// </summary>
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValues
        {
            get => this.enumValues;
            set
            {
                this.enumValues = value;
                OnPropertyChanged(nameof(EnumValues));
            }
        }

        /// <summary>
        /// Picking a report from the menu opens its tab. With no active line, a message is shown
        /// and the tab is not opened, but the value is still stored and PropertyChanged is not
        /// raised.
        /// </summary>
        public LocalizedEnumWrapperViewModel SelectedReportEnum
        {
            get => this.selectedReportEnum;
            set
            {
                // A value equal to the current one returns here, so choosing the same menu entry
                // twice in a row runs the check and opens its tab only once.
                if (value == this.selectedReportEnum)
                {
                    return;
                }

                // The value is stored before the line check. After a refused pick, the same entry
                // therefore counts as already chosen and is ignored by the check above until
                // another value is set.
                this.selectedReportEnum = value;

                if (this.selectedReportEnum != null)
                {
                    if (!CheckActiveLine())
                    {
                        return;
                    }

                    // EnumName must match a ThematicModelType member name, or Enum.Parse throws.
                    var thematicModelType =
                        (ThematicModelType)Enum.Parse(typeof(ThematicModelType), this.selectedReportEnum.EnumName);

                    // The menu passes no transferred view model, tab name or line, so a new tab
                    // gets the localized default name, numbered if needed, and opens on
                    // ActiveLine.
                    TriggerViewModel(thematicModelType);
                }

                // Reached after a tab was requested or when the value is null. A pick refused by
                // CheckActiveLine returns earlier and raises nothing.
                OnPropertyChanged(nameof(SelectedReportEnum));
            }
        }

        /// <summary>
        /// Created on first read, so the CollectionChanged handler is attached exactly once, when
        /// the collection is made.
        /// </summary>
        public ObservableCollection<WorkspaceViewModel> FloatingWorkspaces
        {
            get
            {
                if (this._floatingWorkspaces == null)
                {
                    this._floatingWorkspaces = new ObservableCollection<WorkspaceViewModel>();
                    this._floatingWorkspaces.CollectionChanged += this.FloatingWorkspaces_CollectionChanged;
                }

                return this._floatingWorkspaces;
            }
        }

        /// <summary>
        /// Holds the window created for the most recently popped-out tab. Earlier windows stay open
        /// but are reachable only through Application.Current.Windows.
        /// </summary>
        private ViewModelHost FloatingWindow { get; set; }

        /// <summary>
        /// Created on first read like FloatingWorkspaces, so the CollectionChanged handler is
        /// attached exactly once.
        /// </summary>
        public ObservableCollection<WorkspaceViewModel> Workspaces
        {
            get
            {
                if (this._workspaces == null)
                {
                    this._workspaces = new ObservableCollection<WorkspaceViewModel>();
                    this._workspaces.CollectionChanged += this.Workspaces_CollectionChanged;
                }

                return this._workspaces;
            }
        }

        /// <summary>
        /// Returns a fresh default view over the favourite selections, sorted by Label. It returns
        /// null when none are favourites. Each read builds a new filtered sequence, so callers must
        /// raise View again after any change.
        /// </summary>
        public ICollectionView View
        {
            get
            {
                if (StoredSelections == null)
                {
                    return this.view;
                }
                else if (StoredSelections.Any(i => i.IsFavourite))
                {
                    this.view = CollectionViewSource.GetDefaultView(StoredSelections.Where(i => i.IsFavourite));
                    // The filtered sequence is new on each call, so its default view starts with
                    // no sort descriptions.
                    this.view.SortDescriptions.Add(new SortDescription("Label", ListSortDirection.Ascending));
                    return this.view;
                }

                return null;
            }
        }

        /// <summary>
        /// The setter also raises View, because View is derived from this collection and is not
        /// notified otherwise.
        /// </summary>
        public ObservableCollection<ThematicModel> StoredSelections
        {
            get => storedSelections;
            private set
            {
                storedSelections = value;
                OnPropertyChanged(nameof(StoredSelections));
                OnPropertyChanged(nameof(View));
            }
        }

        /// <summary>
        /// Only the load completion replaces this collection; Import and the favourites callbacks
        /// add and remove items in place.
        /// </summary>
        public ObservableCollection<FavoritesThematicViewModel> StoredFavorites
        {
            get => storedFavorites;
            private set
            {
                storedFavorites = value;
                OnPropertyChanged(nameof(StoredFavorites));
            }
        }

        /// <summary>
        /// Exposes the list that the import dialog edits. Its contents change on every import, as
        /// Import clears it first.
        /// </summary>
        public List<FavoritesThematicViewModel> ImportedFavoriteViewModels => importedFavoriteViewModels;

        /// <summary>
        /// Null is ignored. Any other value, even the same one again, reruns the query.
        /// </summary>
        public ThematicModel Selection
        {
            get => this.selection;

            set
            {
                if (value == null)
                {
                    return;
                }

                // Stored before TriggerSelection, because TriggerSelectionViewModel reads the
                // query back from Selection rather than from the argument.
                this.selection = value;
                TriggerSelection(this.selection);
                // Raised after the query has run, even when the same query was set again and so
                // produced no value change.
                OnPropertyChanged(nameof(Selection));
            }
        }

        /// <summary>
        /// Setting a dashboard query switches the dashboard on, which starts the timer, and runs
        /// the query at once. Null is ignored, so the dashboard cannot be cleared through this
        /// setter.
        /// </summary>
        public ThematicModel SelectionDashboard
        {
            get => this.selectionDashboard;

            set
            {
                if (value == null)
                {
                    return;
                }

                // Stored first for the same reason as Selection: TriggerDashboardViewModel and the
                // timer tick read the query from SelectionDashboard.
                this.selectionDashboard = value;
                DashboardActive = true;
                // DashboardActive is already true at this point, so the Create methods refresh a
                // matching open tab through ExecuteAction rather than adding another.
                TriggerSelection(this.selectionDashboard, true);
                OnPropertyChanged(nameof(SelectionDashboard));
                // CanTriggerDashboard is computed from SelectionDashboard and has no setter, so
                // its change has to be raised by hand here.
                OnPropertyChanged(nameof(CanTriggerDashboard));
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
                if (value == this.startEnabled)
                {
                    return;
                }

                this.startEnabled = value;
                OnPropertyChanged(nameof(StartEnabled));
            }
        }

        public bool CancelEnabled
        {
            get
            {
                return this.cancelEnabled;
            }

            set
            {
                if (value == this.cancelEnabled)
                {
                    return;
                }

                this.cancelEnabled = value;
                OnPropertyChanged(nameof(CancelEnabled));
            }
        }

        public bool CanTriggerViewModel
        {
            get
            {
                return this.canTriggerViewModel;
            }

            set
            {
                if (value == this.canTriggerViewModel)
                {
                    return;
                }

                this.canTriggerViewModel = value;
                OnPropertyChanged(nameof(CanTriggerViewModel));
            }
        }

        /// <summary>
        /// Becomes true with the first dashboard query and stays true, because the
        /// SelectionDashboard setter ignores null.
        /// </summary>
        public bool CanTriggerDashboard
        {
            get
            {
                if (this.SelectionDashboard == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Starting or stopping the dashboard starts or stops the refresh timer. The timer runs
        /// only while this is true and the interval is at least one minute.
        /// </summary>
        public bool DashboardActive
        {
            get => this.dashboardActive;
            set
            {
                if (value == this.dashboardActive)
                {
                    return;
                }

                this.dashboardActive = value;

                // The single & evaluates both operands. The outcome is the same as && here,
                // because both are plain bool reads.
                if (value & this.DashboardInterval >= 1)
                {
                    // DashboardInterval never takes a value below 1, so in practice the timer
                    // starts whenever the dashboard is switched on.
                    this.dispatcherTimer.Start();
                }
                else
                {
                    // Switching off only stops the timer; SelectionDashboard and
                    // CanTriggerDashboard keep their values, and the next ticks no longer come.
                    this.dispatcherTimer.Stop();
                }

                OnPropertyChanged(nameof(DashboardActive));
            }
        }

        /// <summary>
        /// Refresh interval in whole minutes. Values below 1 are ignored, so the timer never gets a
        /// zero or negative period. For example, 5 gives a period of 0:05:00.
        /// </summary>
        public int DashboardInterval
        {
            get => this.dashboardInterval;
            set
            {
                if (value < 1)
                {
                    return;
                }

                this.dashboardInterval = value;
                // TimeSpan(0, value, 0) takes whole minutes, so 5 gives 0:05:00 and 90 gives
                // 1:30:00.
                this.dispatcherTimer.Interval = new TimeSpan(0, Convert.ToInt32(value), 0);
                OnPropertyChanged(nameof(DashboardInterval));
            }
        }

        public bool IsMenuExpanded
        {
            get
            {
                return this.isMenuExpanded;
            }
            set
            {
                if (value == this.isMenuExpanded)
                {
                    return;
                }

                this.isMenuExpanded = value;
                OnPropertyChanged(nameof(IsMenuExpanded));
            }
        }

        /// <summary>
        /// Starts expanded, while the report menu starts collapsed.
        /// </summary>
        public bool IsFavoritesMenuExpanded
        {
            get => this.isFavoritesMenuExpanded;
            set
            {
                if (value == this.isFavoritesMenuExpanded)
                {
                    return;
                }

                this.isFavoritesMenuExpanded = value;
                OnPropertyChanged(nameof(IsFavoritesMenuExpanded));
            }
        }

        public bool TriggerLastQuery
        {
            get => this.triggerLastQuery;
            set
            {
                if (value == this.triggerLastQuery)
                {
                    return;
                }

                this.triggerLastQuery = value;
                OnPropertyChanged(nameof(TriggerLastQuery));
            }
        }

        public bool TriggerStoredSelection
        {
            get => this.triggerStoredSelection;
            set
            {
                if (value == this.triggerStoredSelection)
                {
                    return;
                }

                this.triggerStoredSelection = value;
                OnPropertyChanged(nameof(this.TriggerStoredSelection));
            }
        }

        public bool TriggerDashboard
        {
            get => this.triggerDashboard;
            set
            {
                if (value == this.triggerDashboard)
                {
                    return;
                }

                this.triggerDashboard = value;
                OnPropertyChanged(nameof(this.TriggerDashboard));
            }
        }

        /// <summary>
        /// Localized dashboard help text, read from the resources on each access, so it follows the
        /// current language.
        /// </summary>
        public string Info => LangResources.LangResources.ResDict_Dashboard_Info;

        /// <summary>
        /// Each command here is created on first read and then reused. The command parameter is
        /// ignored in all five.
        /// </summary>
        public ICommand ToggleMenuCommand
        {
            get
            {
                if (this._toggleMenuCommand == null)
                {
                    this._toggleMenuCommand = new RelayCommand(
                        param => this.ToggleMenu());
                }

                return this._toggleMenuCommand;
            }
        }

        /// <summary>
        /// Flips the favourites panel between expanded and collapsed through the property, which
        /// raises the change.
        /// </summary>
        public ICommand ToggleFavoritesMenuCommand
        {
            get
            {
                if (this._toggleFavoritesMenuCommand == null)
                {
                    this._toggleFavoritesMenuCommand = new RelayCommand(
                        param => IsFavoritesMenuExpanded = !IsFavoritesMenuExpanded);
                }

                return this._toggleFavoritesMenuCommand;
            }
        }

        /// <summary>
        /// Closes every docked and floating tab through ClearWorkspaces, giving each tab OnClosing
        /// first.
        /// </summary>
        public ICommand RemoveAllTabsCommand
        {
            get
            {
                if (this._removeAllTabsCommand == null)
                {
                    this._removeAllTabsCommand = new RelayCommand(
                        param => RemoveAllTabs());
                }

                return this._removeAllTabsCommand;
            }
        }

        /// <summary>
        /// Import through a file dialog. A dropped file takes the same route through OnFileDrop and
        /// Import.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                if (this._importCommand == null)
                {
                    this._importCommand = new RelayCommand(
                        param => ImportFavorites());
                }

                return this._importCommand;
            }
        }

        /// <summary>
        /// Writes the checked favourites. It does nothing when none is checked.
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                if (this._exportCommand == null)
                {
                    this._exportCommand = new RelayCommand(
                        param => ExportFavorites());
                }

                return this._exportCommand;
            }
        }


        #endregion

        #region FileDragDrop

        /// <summary>
        /// Only the first dropped file is used, and only when its extension is .json in any letter
        /// case. An empty array does nothing.
        /// </summary>
        public void OnFileDrop(string[] filepaths)
        {
            if (filepaths.Length == 0)
            {
                return;
            }

            // Path.GetExtension returns an empty string for a name without an extension, which
            // fails this test, while a name such as DATA.JSON passes because case is ignored.
            if (!Path.GetExtension(filepaths[0]).Equals(".json", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // Uses the same Import as the dialog, so the selection dialog appears for dropped
            // files too.
            Import(filepaths[0]);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the checked favourites to a JSON file picked by the user. Nothing is written when
        /// none are checked or the dialog is cancelled.
        /// </summary>
        private void ExportFavorites()
        {
            if (StoredFavorites.Any(i => i.IsSelected))
            {
                string fileName = "";
                var dlg = new Microsoft.Win32.SaveFileDialog();
                // Default name offered in the dialog. DefaultExt adds .json when the user types a
                // name without an extension.
                dlg.FileName = "WebPalViewer_ExportedFavorites";
                dlg.DefaultExt = ".json";
                dlg.Filter = "JSON files (.json)|*.json";
                
                // SpecialFolder.Personal is the user's documents folder on Windows.
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                
                // Display Save dialog box
                var result = dlg.ShowDialog();

                // fileName stays empty on cancel, and that skips the write below.
                if (result == true) 
                    fileName = dlg.FileName; 

                // Built in StoredFavorites order from the wrapped queries, even when the dialog
                // was cancelled. It is written only if a file name was picked.
                List < ThematicModel >  thematicModels = StoredFavorites.Where(i => i.IsSelected).Select(i => (i.ThematicModel)).ToList();

                if (!string.IsNullOrEmpty(fileName))
                {
                    // A failing write is caught here and nothing is reported to the user, so an
                    // export can end without a file and without a message.
                    try
                    {
                        FileSerializationService.Write(thematicModels, fileName);
                    }
                    catch (Exception)
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Lets the user pick a JSON file and hands its path to Import. A cancelled dialog does
        /// nothing.
        /// </summary>
        private void ImportFavorites()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            // Preset to the same base name that ExportFavorites offers.
            dlg.FileName = "WebPalViewer_ExportedFavorites";
            dlg.DefaultExt = ".json";
            dlg.Filter = "JSON files (.json)|*.json";

            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            // Display OpenFileDialog by calling ShowDialog method
            var result = dlg.ShowDialog();

            // ShowDialog returns a nullable bool, and only true continues; false and null end the
            // import.
            if (result == true)
            {
                string fileName = dlg.FileName;

                Import(fileName);
            }
        }

        /// <summary>
        /// Reads a list of queries from a JSON file and lets the user choose in a dialog which ones
        /// to keep. Chosen entries are merged into the favourites and the container files by Label.
        /// A file that does not read as a list of queries does nothing, and exceptions are
        /// swallowed.
        /// </summary>
        private void Import(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                try
                {
                    // The pattern match fails when Read returns null or any object that is not a
                    // List of ThematicModel, so such a file is ignored without a message.
                    if (FileSerializationService.Read(typeof(List<ThematicModel>), fileName) is List<ThematicModel> thematicModels)
                    {
                        // The import list is cleared and then filled without duplicate labels. The
                        // first entry in the file wins for each label.
                        ImportedFavoriteViewModels.Clear();
                        foreach (var tm in thematicModels)
                        {
                            // string.Equals is ordinal and case-sensitive here, so two entries
                            // labelled Shift A and shift a are both kept.
                            if (!ImportedFavoriteViewModels.Any(i => i.Label.Equals(tm.Label)))
                            {
                                // Each entry gets a fresh wrapper, separate from any stored
                                // favourite with the same label.
                                FavoritesThematicViewModel viewModel = new FavoritesThematicViewModel(tm);
                                ImportedFavoriteViewModels.Add(viewModel);
                            }
                        }

                        string note = LangResources.LangResources.ResDict_Favorites_ImportedNote;
                        // The note is passed under the Label key, with OK and Cancel buttons, to
                        // the favourites window rather than to a plain message box.
                        SortedList<string, object> parameters = new SortedList<string, object>()
                        {{"Label", note}, { "MsgType", eType.Info }, {"MsgBoxType", MessageBoxType.OkCancel}};
                        // The dialog edits the IsSelected flags of these wrappers in place, which
                        // is how the user's choice reaches the lines below.
                        this.messageWindowFactory.CreateFavoritesWindow(parameters, ImportedFavoriteViewModels);
                        // Cancelling the dialog leaves stored favourites and files unchanged.
                        if (this.messageWindowFactory.IsCancel)
                        {
                            return;
                        }

                            // With nothing checked, the import ends here and neither the
                            // favourites nor any file change.
                            if (ImportedFavoriteViewModels.Any(i => i.IsSelected))
                        {
                            foreach (var item in ImportedFavoriteViewModels.Where(i => i.IsSelected))
                            {
                                // Labels act as the key for favourites, so an imported label that
                                // already exists keeps the stored entry.
                                if (!StoredSelections.Any(i => i.Label.Equals(item.Label)))
                                {
                                    // The wrapper's query instance is added, so StoredSelections
                                    // and StoredFavorites then share one object for this entry.
                                    StoredSelections.Add(item.ThematicModel);
                                }

                                if (!StoredFavorites.Any(i => i.Label.Equals(item.Label)))
                                {
                                    // The dialog's wrapper itself is stored, still with IsSelected
                                    // true, so it starts checked for the next export.
                                    StoredFavorites.Add(item);
                                }
                            }
                                
                            // View is rebuilt from scratch in its getter, so it has to be raised
                            // again after StoredSelections changes in place.
                            OnPropertyChanged(nameof(View));

                            // All checked entries go to the container files, including those
                            // skipped above for a known label, because
                            // AddToContainerModelAndSerialize checks labels again against each
                            // file.
                            AddToContainerModelAndSerialize(
                                ImportedFavoriteViewModels.Where(i => i.IsSelected).Select(i => i.ThematicModel)
                                    .ToList());
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// Adds imported queries to the container file of their report type. Entries whose Label
        /// already exists there are skipped. A file is rewritten only when at least one entry was
        /// added, and types with no container here are ignored.
        /// </summary>
        private void AddToContainerModelAndSerialize(List<ThematicModel> thematicModels)
        {
            // Grouping is by exact type, so ResultHistory and ResultHistoryCount form two groups.
            // Each group builds its own ContainerModel for the same container name and serializes
            // it separately.
            foreach (var filteredGroupedResult in thematicModels.GroupBy(i => i.ThematicModelType))
            {
                ThematicModelType thematicModelType = filteredGroupedResult.Key;

                ContainerModel containerModel = null;

                // This type-to-container table also appears in SerializeContainerModel and
                // LoadSerializedModelsBGW. A new report type with stored queries has to be added
                // in all three.
                if (thematicModelType == ThematicModelType.TestResultCount)
                {
                    containerModel = ContainerModel.Create("TestResultCountContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.TopNRejects)
                {
                    containerModel = ContainerModel.Create("TopNRejectsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.RejectMessages)
                {
                    containerModel = ContainerModel.Create("RejectMessagesContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.RejectsByShift)
                {
                    containerModel = ContainerModel.Create("RejectsByShiftContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.SingleValueStatistics
                         || thematicModelType == ThematicModelType.SingleValueStatisticsTable
                         || thematicModelType == ThematicModelType.SingleValueStatisticsBoxplot
                         || thematicModelType == ThematicModelType.SingleValueStatisticsTimeSeries)
                {
                    containerModel = ContainerModel.Create("SingleValueStatisticsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.ResultHistory
                         || thematicModelType == ThematicModelType.ResultHistoryCount
                         || thematicModelType == ThematicModelType.ResultHistoryRejects)
                {
                    containerModel = ContainerModel.Create("ResultHistoryContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.AllTests)
                {
                    containerModel = ContainerModel.Create("AllTestsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.SerialNumber)
                {
                    containerModel = ContainerModel.Create("SerialNumberContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.LinesActivity)
                {
                    containerModel = ContainerModel.Create("LinesActivityContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.CurrentRejects)
                {
                    containerModel = ContainerModel.Create("CurrentRejectsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.DatabaseMonitoring)
                {
                    containerModel = ContainerModel.Create("DatabaseMonitoringContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }

                // Types without an entry above, for example PalAdmin or ClavisIndex, leave
                // containerModel null, so their imported queries are kept only in memory.
                if (containerModel != null)
                {
                    bool changedAny = false;
                    foreach (ThematicModel tm in filteredGroupedResult)
                    {
                        // A label already in the file keeps the stored query, mirroring the label
                        // rule of the in-memory favourites.
                        if (!containerModel.Models.Any(i => i.Label.Equals(tm.Label)))
                        {
                            // SetBackup is called before the model is added, so the stored entry
                            // carries its backup state.
                            tm.SetBackup();
                            containerModel.AddToModels(tm);
                            changedAny = true;
                        }
                    }

                    // An import that adds nothing to this container leaves its file untouched.
                    if (changedAny)
                    {
                        containerModel.Serialize();
                    }
                }
            }
        }

        /// <summary>
        /// Every key registered here must be removed in ClearCallbacks, or the callback list keeps
        /// a reference to this instance.
        /// </summary>
        private void RegisterCallbacks()
        {
            // Opens a tab on request from another part of the application, for example with a view
            // model handed over under TransferedThematicViewModel.
            ApplicationCallback.AddToCb("AddWorkspaceViewModel", this.OnWorkspaceViewModelToBeCreated);

            // The verified state is only stored in PasswordVerified.
            ApplicationCallback.AddToCb("PasswordVerified", this.OnPasswordVerified);

            ApplicationCallback.AddToCb("LoadLastQuery", this.OnLoadLastQuery);

            // This callback completes the deferred opening that CallOnSelectedLine starts.
            ApplicationCallback.AddToCb("SelectedLineChanged", this.OnSelectedLineChanged);

            // These two keep the favourites in step when another part of the application adds or
            // removes a query.
            ApplicationCallback.AddToCb("AddSelectionToFavourites", this.OnAddSelectionToFavourites);

            ApplicationCallback.AddToCb("RemoveSelectionFromFavourites", this.OnRemoveSelectionFromFavourites);
        }

        /// <summary>
        /// Only an FMLine tag updates ActiveLine. A pending stored selection takes precedence over
        /// a pending dashboard run.
        /// </summary>
        protected void OnSelectedLineChanged(object tag)
        {
            // Tags of any other type leave ActiveLine and both pending flags unchanged.
            if (tag is FMLine selectedLine)
            {
                // ActiveLine is set before the pending run, so the Trigger methods now see the
                // requested line and take their direct branch. For example, a query for L2 while
                // L1 is active asks for L2; when L2 arrives here, the names match and the tab
                // opens.
                ActiveLine = selectedLine;

                // A line change that this class asked for through CallOnSelectedLine finishes
                // here. The pending flag is cleared before the tab is triggered, so later line
                // changes do not reopen the stored query.
                if (TriggerStoredSelection)
                {
                    TriggerStoredSelection = false;
                    TriggerSelectionViewModel();
                }
                else if (TriggerDashboard)
                {
                    TriggerDashboard = false;
                    TriggerDashboardViewModel();
                }
            }
        }

        /// <summary>
        /// Stores the flag only when the tag is a bool; other tags are ignored.
        /// </summary>
        protected void OnLoadLastQuery(object tag)
        {
            if (tag != null && tag is bool)
            {
                var loadLastQuery = (bool)tag;
                TriggerLastQuery = loadLastQuery;
            }
        }

        /// <summary>
        /// Only a bool tag is taken; other tags leave PasswordVerified as it was.
        /// </summary>
        protected void OnPasswordVerified(object tag)
        {
            if (tag != null && tag is bool)
            {
                var passwordVerified = (bool)tag;
                PasswordVerified = passwordVerified;
            }
        }

        /// <summary>
        /// Opens a tab on request from other parts of the application. A request without
        /// "ThematicModelType" is ignored. Optional keys default to null, false or an empty name.
        /// </summary>
        protected void OnWorkspaceViewModelToBeCreated(object tag)
        {
            if (tag is SortedList<string, object>)
            {
                var parameters = tag as SortedList<string, object>;
                // An empty list is ignored in the same way as a request without a type.
                if (parameters.Count > 0)
                {
                    if (!parameters.ContainsKey("ThematicModelType"))
                    {
                        return;
                    }

                    // An unboxing cast: a value of an unrelated type throws an
                    // InvalidCastException here.
                    var viewModelToTriggerType = (ThematicModelType)parameters["ThematicModelType"];

                    ThematicViewModel transferedThematicViewModel = null;

                    if (parameters.ContainsKey("TransferedThematicViewModel"))
                    {
                        // The as casts turn a value of the wrong type into null instead of
                        // throwing, so a bad optional entry falls back to the default.
                        transferedThematicViewModel = parameters["TransferedThematicViewModel"] as ThematicViewModel;
                    }

                    QueryObjectCollection queryObjectCollection = null;

                    if (parameters.ContainsKey("QueryObjectCollection"))
                    {
                        queryObjectCollection = parameters["QueryObjectCollection"] as QueryObjectCollection;
                    }

                    string tabDisplayName = "";
                    if (parameters.ContainsKey("TabDisplayName"))
                    {
                        // Any object is accepted here and turned into text with ToString.
                        tabDisplayName = parameters["TabDisplayName"].ToString();
                    }

                    bool transferedLoadData = false;
                    if (parameters.ContainsKey("TransferedLoadData"))
                    {
                        // Unlike the as casts above, a non-bool value here throws on the cast.
                        transferedLoadData = (bool)parameters["TransferedLoadData"];
                    }

                    bool externalTrigger = false;
                    if (parameters.ContainsKey("ExternalTrigger"))
                    {
                        externalTrigger = (bool)parameters["ExternalTrigger"];
                    }
                    // The sender's tab name and load flag pass through unchanged, and no line is
                    // given, so a dashboard refresh can only match the name-only tab types.
                    TriggerViewModel(viewModelToTriggerType, transferedThematicViewModel, queryObjectCollection,
                        transferedLoadData, externalTrigger, tabDisplayName);
                }
            }
        }

        /// <summary>
        /// Adds a favourite to both collections unless its Label is already there.
        /// </summary>
        protected void OnAddSelectionToFavourites(object tag)
        {
            if (tag != null)
            {
                if (tag is ThematicModel thematicModel)
                {
                    // Labels are compared with ordinal string equality, as in Import, so the
                    // stored entry wins over a new one with the same label.
                    if (!StoredSelections.Any(i => i.Label.Equals(thematicModel.Label)))
                    {
                        StoredSelections.Add(thematicModel);
                    }

                    if (!StoredFavorites.Any(i => i.Label.Equals(thematicModel.Label)))
                    {
                        StoredFavorites.Add(new FavoritesThematicViewModel(thematicModel));
                    }

                    OnPropertyChanged(nameof(View));
                }
            }
        }

        /// <summary>
        /// Removes the first entry with a matching Label from each collection, if one exists.
        /// </summary>
        protected void OnRemoveSelectionFromFavourites(object tag)
        {
            if (tag != null)
            {
                if (tag is ThematicModel thematicModel)
                {
                    if (StoredSelections.Any(i => i.Label.Equals(thematicModel.Label)))
                    {
                        // Any has just proved that a match exists, so First cannot throw here.
                        StoredSelections.Remove(StoredSelections.Where(i => i.Label.Equals(thematicModel.Label)).First());
                    }

                    if (StoredFavorites.Any(i => i.Label.Equals(thematicModel.Label)))
                    {
                        StoredFavorites.Remove(StoredFavorites.Where(i => i.Label.Equals(thematicModel.Label)).First());
                    }

                    OnPropertyChanged(nameof(View));
                }
            }
        }

        /// <summary>
        /// Used by RemoveAllTabsCommand and nothing else in this class.
        /// </summary>
        private void RemoveAllTabs()
        {
            ClearWorkspaces();
        }

        /// <summary>
        /// Rewrites the stored queries of the matching container so that only entries whose
        /// DisplayName equals the chosen query are flagged ToBeTriggered. The file is left
        /// untouched when the type has no container or the container holds no models.
        /// </summary>
        private void SerializeContainerModel(ThematicModel thematicModel)
        {
            if (thematicModel != null)
            {
                ThematicModelType thematicModelType = thematicModel.ThematicModelType;

                ContainerModel containerModel = null;

                if (thematicModelType == ThematicModelType.TestResultCount)
                {
                    containerModel = ContainerModel.Create("TestResultCountContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.TopNRejects)
                {
                    containerModel = ContainerModel.Create("TopNRejectsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.RejectMessages)
                {
                    containerModel = ContainerModel.Create("RejectMessagesContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.RejectsByShift)
                {
                    containerModel = ContainerModel.Create("RejectsByShiftContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.SingleValueStatistics
                         || thematicModelType == ThematicModelType.SingleValueStatisticsTable
                         || thematicModelType == ThematicModelType.SingleValueStatisticsBoxplot
                         || thematicModelType == ThematicModelType.SingleValueStatisticsTimeSeries)
                {
                    containerModel = ContainerModel.Create("SingleValueStatisticsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.ResultHistory
                         || thematicModelType == ThematicModelType.ResultHistoryCount
                         || thematicModelType == ThematicModelType.ResultHistoryRejects)
                {
                    containerModel = ContainerModel.Create("ResultHistoryContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.AllTests)
                {
                    containerModel = ContainerModel.Create("AllTestsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.SerialNumber)
                {
                    containerModel = ContainerModel.Create("SerialNumberContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.LinesActivity)
                {
                    containerModel = ContainerModel.Create("LinesActivityContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.CurrentRejects)
                {
                    containerModel = ContainerModel.Create("CurrentRejectsContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                else if (thematicModelType == ThematicModelType.DatabaseMonitoring)
                {
                    containerModel = ContainerModel.Create("DatabaseMonitoringContainerViewModel",
                        this.AppWorkspace.ObjectSerializerContext);
                }
                // An empty container is not written, since it holds nothing to flag.
                if (containerModel != null && containerModel.Models.Count > 0)
                {
                    // With stored names Week, Day and Week and a chosen Week, the flags become
                    // true, false and true.
                    foreach (ThematicModel tm in containerModel.Models)
                    {
                        // Entries are compared by DisplayName, so every stored entry sharing that
                        // name is flagged too.
                        if (tm.DisplayName != thematicModel.DisplayName)
                        {
                            tm.ToBeTriggered = false;
                        }
                        else
                        {
                            tm.ToBeTriggered = true;
                        }
                    }

                    // Written once after all flags are set, whether or not any flag changed, and
                    // before TriggerSelection opens any tab.
                    containerModel.Serialize();
                }
            }
        }

        /// <summary>
        /// Shows a message and returns false when no line is active.
        /// </summary>
        private bool CheckActiveLine()
        {
            if (this.ActiveLine == null)
            {
                SortedList<string, object> parameters = new SortedList<string, object>()
                {
                    { "Msg", LangResources.LangResources.Nvg_SetActiveLine },
                    { "MsgType", eType.Exception },
                    {"MsgBoxType", MessageBoxType.Ok}
                };
                // Shown as an error-type message with an OK button; the caller stops when this
                // returns false.
                this.messageWindowFactory.CreateNewWindow(parameters);
                return false;
            }

            return true;
        }

        private void ToggleMenu()
        {
            this.IsMenuExpanded = !this.IsMenuExpanded;
        }

        /// <summary>
        /// Each tick reruns the dashboard query. TriggerSelection returns at once if no dashboard
        /// selection is set.
        /// </summary>
        private void DashboardInterval_Tick(object sender, EventArgs e)
        {
            // Each tick also rewrites the query's container file through SerializeContainerModel
            // before the tab is refreshed.
            TriggerSelection(SelectionDashboard, true);
        }

        /// <summary>
        /// Opens or refreshes the dashboard tab, switching lines first when the query belongs to a
        /// line other than ActiveLine.
        /// </summary>
        private void TriggerDashboardViewModel()
        {
            if (this.SelectionDashboard != null)
            {
                // An empty SelectedLine does nothing, and the TriggerDashboard flag set by
                // TriggerSelection stays true.
                if (!string.IsNullOrEmpty(this.SelectionDashboard.SelectedLine))
                {
                    // These two report types take their line from the query parameters. They are
                    // opened right away even if ActiveLine differs, with no line switch first.
                    List<ThematicModelType> usingLineFromParam = new List<ThematicModelType>() {ThematicModelType.LinesActivity, ThematicModelType.CurrentRejects };
                    // With no active line yet, the selected line is switched to first.
                    if (ActiveLine?.Name != this.SelectionDashboard.SelectedLine && !usingLineFromParam.Contains(this.SelectionDashboard.ThematicModelType))
                    {
                        // TriggerDashboard stays true here; OnSelectedLineChanged clears it and
                        // calls this method again once the line has switched.
                        CallOnSelectedLine(this.SelectionDashboard);
                    }
                    else
                    {
                        // No line switch is awaited, so the pending flag is cleared here.
                        this.TriggerDashboard = false;
                        // SelectedLine is passed as line, which the Create methods use to find an
                        // open tab for the same line while the dashboard runs.
                        TriggerViewModel(this.SelectionDashboard.ThematicModelType, null, null, false, false, "", this.SelectionDashboard.SelectedLine);
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as TriggerDashboardViewModel, for a query picked from the favourites through
        /// Selection.
        /// </summary>
        private void TriggerSelectionViewModel()
        {
            if (this.Selection != null)
            {
                if (!string.IsNullOrEmpty(this.Selection.SelectedLine))
                {
                    // The same two report types as in TriggerDashboardViewModel take their line
                    // from the query and skip the line switch.
                    List<ThematicModelType> usingLineFromParam = new List<ThematicModelType>() { ThematicModelType.LinesActivity, ThematicModelType.CurrentRejects };
                    if (this.ActiveLine?.Name != this.Selection.SelectedLine && !usingLineFromParam.Contains(this.Selection.ThematicModelType))
                    {
                        CallOnSelectedLine(this.Selection);
                        // This is where the second TriggerViewModel is being called.
                    }
                    else
                    {
                        // This is where the first TriggerViewModel is being called. No line switch
                        // is awaited, so the pending flag is cleared here.
                        this.TriggerStoredSelection = false;
                        TriggerViewModel(
                            this.Selection.ThematicModelType, null, null, false, false, "", this.Selection.SelectedLine);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the container file first, so that only the chosen query is flagged ToBeTriggered,
        /// and then sets the matching pending flag. If the selection names another line, the open
        /// tab is only built later, when the SelectedLineChanged callback arrives; otherwise the tab
        /// opens at once and the flag is cleared.
        /// </summary>
        private void TriggerSelection(ThematicModel thematicModel, bool triggerDashboard = false)
        {
            if (thematicModel == null)
            {
                return;
            }

            // The file is written before any tab opens, in the deferred case as well, so the flags
            // are in place by the time the line switch completes.
            this.SerializeContainerModel(thematicModel);

            //This is where things start "in real" for the WPF Client
            if (triggerDashboard)
            {
                // The flag is set before the call: the direct branch clears it, and the deferred
                // branch relies on it being set when SelectedLineChanged arrives.
                this.TriggerDashboard = true;
                this.TriggerDashboardViewModel();
            }
            else
            {
                // Same rule for a stored query, with its own flag, so a dashboard run and a
                // favourite run keep separate pending state.
                this.TriggerStoredSelection = true;
                this.TriggerSelectionViewModel();
            }
        }

        /// <summary>
        /// Asks the rest of the application to switch to the query's line. The report is then
        /// opened from OnSelectedLineChanged, once ActiveLine holds that line.
        /// </summary>
        private void CallOnSelectedLine(ThematicModel thematicModel)
        {
            // Only the line name is sent, not the query; the query is read back later from
            // Selection or SelectionDashboard.
            ApplicationCallback.CallDelegates(
                "TriggerSelectedLineChanged",
                thematicModel.SelectedLine);
        }

        /// <summary>
        /// Builds the report menu. Only enum members listed in the table below appear, ordered by
        /// the key there. For example, TestResultCount comes first and LinesActivity last.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            var list = new List<LocalizedEnumWrapperViewModel>();

            Array enumValueArray = null;
            // The enum type is resolved by assembly-qualified name. If that fails, enumValueArray
            // stays null and the loop below throws.
            var enumType = Type.GetType("Quavoria.UP.Base.Models.ThematicModelType, Quavoria.UP.Base");
            if (enumType != null)
            {
                // Enum.GetValues returns the members ordered by value, so the final menu order
                // comes only from the sort below.
                enumValueArray = Enum.GetValues(enumType);
            }

            var resourcesKeyPrefix = enumResourcesKeyPrefix;

            // Members missing from this table, such as PalAdmin or CurrentRejects, are left out of
            // the report menu even though TriggerViewModel can open them.
            var enumSorting = new SortedList<int, ThematicModelType>()
            {
                {1, ThematicModelType.TestResultCount },
                {2, ThematicModelType.RejectsByShift },
                {3, ThematicModelType.TopNRejects },
                {4, ThematicModelType.RejectMessages },
                {5, ThematicModelType.SerialNumber },
                {6, ThematicModelType.AllTests },
                {7, ThematicModelType.SingleValueStatistics },
                {8, ThematicModelType.ResultHistory },
                {9, ThematicModelType.LinesActivity },
           
            };
                
            foreach (var item in enumValueArray)
            {
                // The table is scanned once by Any and again by First; the key found becomes the
                // entry's SortId.
                if (enumSorting.Any(i => (ThematicModelType)item == i.Value))
                {
                    var sortingItem = enumSorting.Where(i => (ThematicModelType)item == i.Value).First();
                    // The resource key is the prefix plus the member name, for example
                    // "Enum_ThematicModelType.TestResultCount".
                    list.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), nameof(ThematicModelType), $"{resourcesKeyPrefix}.{item.ToString()}", sortingItem.Key)));
                }
            }

            // Sorted by SortId, so the menu follows the table keys 1 to 9 whatever the enum's own
            // order.
            return new ObservableCollection<LocalizedEnumWrapperViewModel>(list.OrderBy(i => i.SortId));
        }

        /// <summary>
        /// Opens a test result count tab, or reruns an open one for the same line while the
        /// dashboard runs. The line argument is used only for that lookup; a new tab opens on
        /// ActiveLine or the transferred line.
        /// </summary>
        private void CreateTestResultCountContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            // The caller's tab name replaces the localized default when one is given.
            string tabDisplayName = LangResources.LangResources.Tab_TestResultCountContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            // The count includes every tab whose name contains the base name, whatever its report
            // type.
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            TestResultCountContainerViewModel viewModelToTrigger;
            // While the dashboard runs, an open tab with this name for the same line is refreshed
            // through ExecuteAction rather than duplicated. Otherwise a new tab is added.
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as TestResultCountContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as TestResultCountContainerViewModel).ActiveLine == line).First() as TestResultCountContainerViewModel;
                // ExecuteAction reruns the query in the open tab, which keeps its name; no new tab
                // is added.
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                // Tab names are matched with Contains, so numbered copies also count. With
                // "Counts" and "Counts (2)" already open, currentCount is 2 and the new tab is
                // named "Counts (3)".
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                // A transferred view model brings its own line. Otherwise the tab opens on the
                // active line.
                viewModelToTrigger = new TestResultCountContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                // Adding raises Workspaces_CollectionChanged, which attaches the close, pop-out
                // and selection handlers.
                this.Workspaces.Add(viewModelToTrigger);
            }

            // Setting IsSelected after the add lets the new selection handler call
            // SetActiveWorkspace. In the refresh branch the tab was attached earlier, so the same
            // happens.
            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Same pattern as CreateTestResultCountContainer; this tab also gets the download settings
        /// and the RejectMessages report type.
        /// </summary>
        private void CreateRejectMessagesContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_RejectMessagesContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            RejectMessagesContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectMessagesContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectMessagesContainerViewModel).ActiveLine == line).First() as RejectMessagesContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {

                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new RejectMessagesContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.DownloadSettings,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger, RejectMessagesReportType.RejectMessages);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Opens the all-tests report with the same open-or-refresh and numbering rules.
        /// </summary>
        private void CreateAllTestsContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_AllTestsContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            // The All Tests tab reuses the reject-messages view model and differs only by its
            // report type, so the dashboard lookup casts to that type.
            RejectMessagesContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectMessagesContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectMessagesContainerViewModel).ActiveLine == line).First() as RejectMessagesContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {

                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new RejectMessagesContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.DownloadSettings,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                     transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger,RejectMessagesReportType.AllTests);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Opens the serial-number report with the same open-or-refresh and numbering rules.
        /// </summary>
        private void CreateSerialNumberContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_SerialNumberContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            // The serial-number tab also reuses the reject-messages view model, with the
            // SerialNumber report type.
            RejectMessagesContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectMessagesContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectMessagesContainerViewModel).ActiveLine == line).First() as RejectMessagesContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {

                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new RejectMessagesContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.DownloadSettings,
                    this.ConfigurationParameters,
                     tabDisplayName,
                    this.ResultDbConnectionString,
                     transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger, RejectMessagesReportType.SerialNumber);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Top-N rejects tab, with the same rules and line matching as the test result count tab.
        /// </summary>
        private void CreateTopNRejectsContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_TopNRejectsContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            TopNRejectsContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as TopNRejectsContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as TopNRejectsContainerViewModel).ActiveLine == line).First() as TopNRejectsContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {

                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new TopNRejectsContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// All-single-values tab. It has no line parameter, so the dashboard refresh takes the
        /// first tab whose name matches.
        /// </summary>
        private void CreateAllSingleValuesContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_AllSingleValuesContainer;

            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            AllSingleValuesContainerViewModel viewModelToTrigger;
            // This report type does not match on line, so any open tab whose name contains the
            // base name is refreshed while the dashboard runs.
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).First() as AllSingleValuesContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new AllSingleValuesContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                   transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Rejects-by-shift tab, with the same pattern and line matching.
        /// </summary>
        private void CreateRejectsByShiftContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_RejectsByShiftContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            RejectsByShiftContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectsByShiftContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as RejectsByShiftContainerViewModel).ActiveLine == line).First() as RejectsByShiftContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new RejectsByShiftContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Single values of one serial. As with the all-single-values tab, the dashboard refresh
        /// matches by name only.
        /// </summary>
        private void CreateSingleValuesOfSerialContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_SingleValuesOfSerialContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            SingleValuesOfSerialContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).First() as SingleValuesOfSerialContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger =
                    new SingleValuesOfSerialContainerViewModel(this.IsLocal, this.AppWorkspace, this.ConfigurationParameters,
                        tabDisplayName, this.ResultDbConnectionString,
                    transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Serves all four single value statistics types, so they share one default tab name and
        /// count toward each other's numbering.
        /// </summary>
        private void CreateSingleValuesStatisticsContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_SingleValueStatisticsContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            SingleValueStatisticsContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as SingleValueStatisticsContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as SingleValueStatisticsContainerViewModel).ActiveLine == line).First() as SingleValueStatisticsContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                // Unlike most tabs, this one also receives the download settings.
                viewModelToTrigger =
                    new SingleValueStatisticsContainerViewModel(this.IsLocal, this.AppWorkspace, this.DownloadSettings,
                        this.ConfigurationParameters,
                        tabDisplayName, this.ResultDbConnectionString,
                   transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Admin tabs are always opened anew, even while the dashboard is active. The
        /// duplicate-name numbering still applies.
        /// </summary>
        private void CreatePalAdminContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_PalAdminContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            if (currentCount > 0)
            {
                tabDisplayName += " (" + (currentCount + 1) + ")";
            }

            // Gets IsEditEnabled in addition to the usual arguments, and opens on the transferred
            // line or ActiveLine.
            PalAdminContainerViewModel viewModelToTrigger =
                new PalAdminContainerViewModel(this.IsLocal, this.AppWorkspace, this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString, transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, this.IsEditEnabled, transferedThematicViewModel, transferedLoadData, externalTrigger);
            this.Workspaces.Add(viewModelToTrigger);
            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Serves all three result history types, which share one default tab name and numbering.
        /// </summary>
        private void CreateResultHistoryContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_ResultHistoryContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            ResultHistoryContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName) && (i as ResultHistoryContainerViewModel).ActiveLine == line))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName) && (i as ResultHistoryContainerViewModel).ActiveLine == line).First() as ResultHistoryContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new ResultHistoryContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel == null ? ActiveLine : transferedThematicViewModel.Line, transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Lines activity tab. Its constructor receives no line; only the transferred view model is
        /// passed on.
        /// </summary>
        private void CreateLinesActivityContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_LinesActivityContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            LinesActivityContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).First() as LinesActivityContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new LinesActivityContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel,transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Current rejects tab; as with lines activity, no line is handed to the constructor.
        /// </summary>
        private void CreateCurrentRejectsContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_CurrentRejectsContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            CurrentRejectsContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).First() as CurrentRejectsContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new CurrentRejectsContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Database monitoring tab; no line is handed over, and the dashboard refresh matches by
        /// name only.
        /// </summary>
        private void CreateDatabaseMonitoringContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false, string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_DatabaseMonitoringContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            DatabaseMonitoringContainerViewModel viewModelToTrigger;
            if (this.DashboardActive && Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                viewModelToTrigger = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).First() as DatabaseMonitoringContainerViewModel;
                viewModelToTrigger.ExecuteAction();
            }
            else
            {
                if (currentCount > 0)
                {
                    tabDisplayName += " (" + (currentCount + 1) + ")";
                }

                viewModelToTrigger = new DatabaseMonitoringContainerViewModel(
                    this.IsLocal,
                    this.AppWorkspace,
                    this.ConfigurationParameters,
                    tabDisplayName,
                    this.ResultDbConnectionString,
                    transferedThematicViewModel, transferedLoadData, externalTrigger);
                this.Workspaces.Add(viewModelToTrigger);
            }

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Resampling parameters tab, always opened anew, even while the dashboard runs.
        /// </summary>
        private void CreateResamplingParametersContainer(
            ThematicViewModel transferedThematicViewModel = null, bool transferedLoadData = false, bool externalTrigger = false,
            string tabName = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_ResamplingParametersContainer;

            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            if (currentCount > 0)
            {
                tabDisplayName += " (" + (currentCount + 1) + ")";
            }

            // This report needs ActiveLine and an IdNameTableCollection entry for its name. The
            // indexer throws if the key is absent.
            ResamplingParametersContainerViewModel viewModelToTrigger =
                new ResamplingParametersContainerViewModel(this.IsLocal, this.AppWorkspace,
                    this.ConfigurationParameters.IdNameTableCollection[this.ActiveLine.Name],
                    tabDisplayName,
                    this.ParamDbConnectionString, ActiveLine, this.IsEditEnabled, transferedThematicViewModel, transferedLoadData, externalTrigger);
            this.Workspaces.Add(viewModelToTrigger);

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// Index tab, always opened anew, even while the dashboard runs.
        /// </summary>
        private void CreateClavisIndexContainer(ThematicViewModel transferedThematicViewModel = null,
            bool transferedLoadData = false, bool externalTrigger = false,
            string tabName = "", string line = "")
        {
            string tabDisplayName = LangResources.LangResources.Tab_ClavisIndexContainer;
            if (!string.IsNullOrEmpty(tabName))
            {
                tabDisplayName = tabName;
            }

            int currentCount = 0;
            if (Workspaces.Any(i => i.DisplayName.Contains(tabDisplayName)))
            {
                currentCount = Workspaces.Where(i => i.DisplayName.Contains(tabDisplayName)).Count();
            }

            if (currentCount > 0)
            {
                tabDisplayName += " (" + (currentCount + 1) + ")";
            }

            // Like the resampling report, this reads the active line's id/name table entry by key
            // and takes the parameter database connection.
            ClavisIndexContainerViewModel viewModelToTrigger =
                new ClavisIndexContainerViewModel(this.IsLocal, this.AppWorkspace,
                    this.ConfigurationParameters.IdNameTableCollection[this.ActiveLine.Name],
                    tabDisplayName,
                    this.ParamDbConnectionString, ActiveLine, this.IsEditEnabled, transferedThematicViewModel, transferedLoadData, externalTrigger);
            this.Workspaces.Add(viewModelToTrigger);

            viewModelToTrigger.IsSelected = true;
        }

        /// <summary>
        /// This is the central entry point that maps a report type to the method that opens or
        /// refreshes its tab. Nothing is done while CanTriggerViewModel is false.
        /// </summary>
        public void TriggerViewModel(ThematicModelType thematicModelType,
            ThematicViewModel transferedThematicViewModel = null,
            QueryObjectCollection queryObjectCollection = null,
            bool loadData = false, bool externalTrigger = false, string tabDisplayName="", string line = "")
        {
            // The checks run in order: this gate, the Web API feature check and the id/name table
            // check. The first one that fails ends the call, the last two with a message.
            if (!this.CanTriggerViewModel)
            {
                return;
            }

            // With a remote Web API, report types that the connected API version does not offer
            // are refused with a message, and no tab is opened.
            if (!this.IsLocal & !Base.ApiVersion.Features.AvailableForCurrentWebApi(thematicModelType))
            {
                // The message ends with the client's API version. The test above uses the single
                // &, so the feature check runs for a local connection as well; only the combined
                // result matters.
                SortedList<string, object> parameters = new SortedList<string, object>()
                {
                    {"Msg", $"{LangResource.CommandDelegation_CommandIncompatibleWithWebApi} {Base.ApiVersion.Versions.This.ToString()}"},
                    {"MsgType", eType.Exception},
                    { "MsgBoxType", MessageBoxType.Ok}
                };
                this.messageWindowFactory.CreateNewWindow(parameters);
                return;
            }

            // This check applies only to view models transferred from another tab. It stops there
            // when the active line has no id/name tables configured.
            if (ActiveLine != null && !ConfigurationParameters.IdNameTableCollection.ContainsKey(ActiveLine.Name) && transferedThematicViewModel != null)
            {
                // This check fails only for a transferred view model on an active line without
                // id/name tables, so menu and stored queries pass it.
                SortedList<string, object> parameters = new SortedList<string, object>()
                {
                    {"Msg", LangResources.LangResources.ViewModelManager_NoIdNameTables},
                    {"MsgType", eType.Exception },
                    { "MsgBoxType", MessageBoxType.Ok}
                };
                this.messageWindowFactory.CreateNewWindow(parameters);
                return;
            }

            // Each case hands over the parameters its Create method accepts. Types without a line
            // parameter drop line.
            switch (thematicModelType)
            {
                // The three result history types share one container method and so one tab name.
                case ThematicModelType.ResultHistoryRejects:
                    CreateResultHistoryContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.ResultHistoryCount:
                    CreateResultHistoryContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName, line);
                    break;
                case ThematicModelType.ResultHistory:
                    CreateResultHistoryContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                // Admin tabs take no line and are never reused.
                case ThematicModelType.PalAdmin:
                    CreatePalAdminContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                // All four single value statistics types open the same container.
                case ThematicModelType.SingleValueStatisticsTable:
                    CreateSingleValuesStatisticsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.SingleValueStatisticsTimeSeries:
                    CreateSingleValuesStatisticsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.SingleValueStatistics:
                    CreateSingleValuesStatisticsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.SingleValueStatisticsBoxplot:
                    CreateSingleValuesStatisticsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.SingleValuesOfSerial:
                    CreateSingleValuesOfSerialContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                case ThematicModelType.RejectsByShift:
                    CreateRejectsByShiftContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.AllSingleValues:
                    CreateAllSingleValuesContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                case ThematicModelType.TestResultCount:
                    CreateTestResultCountContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.AllTests:
                    CreateAllTestsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.SerialNumber:
                    CreateSerialNumberContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.RejectMessages:
                    CreateRejectMessagesContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName,line);
                    break;
                case ThematicModelType.TopNRejects:
                    CreateTopNRejectsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName, line);
                    break;
                // Needs a non-null ActiveLine with an id/name table entry, because the method
                // indexes that table by the line's name.
                case ThematicModelType.ResamplingParameters:
                    CreateResamplingParametersContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                case ThematicModelType.ClavisIndex:
                    CreateClavisIndexContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName, line);
                    break;
                case ThematicModelType.LinesActivity:
                    CreateLinesActivityContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                case ThematicModelType.CurrentRejects:
                    CreateCurrentRejectsContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                case ThematicModelType.DatabaseMonitoring:
                    CreateDatabaseMonitoringContainer(transferedThematicViewModel, loadData, externalTrigger, tabDisplayName);
                    break;
                // Report types with no case here only show an information message.
                default:
                    UiMessage.Display("The ContainerViewModel for the ThematicModelType '" + thematicModelType.ToString() + "' does not yet exist.", eType.Info);
                    break;

            }
        }

        /// <summary>
        /// Passes a language change on to docked tabs, floating tabs and the report menu entries.
        /// </summary>
        public void UpdateLanguage()
        {
            foreach (WorkspaceViewModel workspaceViewModel in Workspaces)
            {
                // Null entries are skipped in both tab lists; menu entries are not checked for
                // null.
                if (workspaceViewModel != null)
                {
                    workspaceViewModel.UpdateLanguage();
                }
            }
            foreach (WorkspaceViewModel workspaceViewModel in FloatingWorkspaces)
            {
                if (workspaceViewModel != null)
                {
                    workspaceViewModel.UpdateLanguage();
                }
            }
            foreach (var viewModel in EnumValues)
            {
                viewModel.UpdateLanguage();
            }
        }

        /// <summary>
        /// Removal matches key and handler. Each handler here is a method group on this instance
        /// and so equals the delegate registered in RegisterCallbacks.
        /// </summary>
        public void ClearCallbacks()
        {
            ApplicationCallback.RemoveFromCbList(
                "AddWorkspaceViewModel",
                this.OnWorkspaceViewModelToBeCreated);

            ApplicationCallback.RemoveFromCbList(
                "PasswordVerified",
                this.OnPasswordVerified);

            ApplicationCallback.RemoveFromCbList(
                "LoadLastQuery",
                this.OnLoadLastQuery);

            ApplicationCallback.RemoveFromCbList(
                "SelectedLineChanged",
                this.OnSelectedLineChanged);

            ApplicationCallback.RemoveFromCbList(
                "AddSelectionToFavourites",
                this.OnAddSelectionToFavourites);

            ApplicationCallback.RemoveFromCbList(
                "RemoveSelectionFromFavourites",
                this.OnRemoveSelectionFromFavourites);
        }

        /// <summary>
        /// Unhooks callbacks, the timer and the worker before the tabs close, so no tick or
        /// callback reaches a closing tab.
        /// </summary>
        public void OnClosing()
        {
            this.ClearCallbacks();
            this.dispatcherTimer.Stop();
            this.dispatcherTimer.Tick -= this.DashboardInterval_Tick;
            this.BgWorker.DoWork -= this.Bgw_DoWork;
            this.BgWorker.RunWorkerCompleted -= this.Bgw_RunWorkerCompleted;
            // Tabs close last, after no timer tick or callback can start a new one.
            this.ClearWorkspaces();
        }

        /// <summary>
        /// Lets outside code raise PropertyChanged for any property name of this class.
        /// </summary>
        public void TriggerPropertyChangedNotification(string property)
        {
            OnPropertyChanged(property);
        }

        /// <summary>
        /// Every tab gets OnClosing before its collection is cleared. Clearing raises Reset, which
        /// closes the floating window; the floating tabs lose their pop-in handler first, so
        /// closing their windows does not bring them back into the strip.
        /// </summary>
        private void ClearWorkspaces()
        {
            var list = new List<WorkspaceViewModel>();
            foreach (WorkspaceViewModel viewModel in this.Workspaces)
            {
                // OnClosing runs while the tab is still in the collection, as in
                // OnWorkspaceRequestClose.
                viewModel.OnClosing();
                list.Add(viewModel);
            }

            if (this.Workspaces.Count > 0)
            {
                // Clear raises Reset, not Remove, so the Remove branch of
                // Workspaces_CollectionChanged does not run for these tabs; the handler only
                // forwards WorkspacesCollectionChanged.
                this.Workspaces.Clear();
            }

            foreach (WorkspaceViewModel viewModel in this.FloatingWorkspaces)
            {
                viewModel.RequestPopIn -= this.OnWorkspaceRequestPopIn;
                viewModel.OnClosing();
            }

            if (this.FloatingWorkspaces.Count > 0)
            {
                // Raises Reset, which makes FloatingWorkspaces_CollectionChanged close every
                // ViewModelHost window.
                this.FloatingWorkspaces.Clear();
            }
        }

        /// <summary>
        /// A new window is shown for each popped-out tab, but FloatingWindow keeps only the most
        /// recent one. Reset closes every floating window.
        /// </summary>
        private void FloatingWorkspaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // Add is always called with a single tab here, so NewItems holds one item, which
                // becomes the window's DataContext.
                this.FloatingWindow = new ViewModelHost() {DataContext = e.NewItems[0]};
                // Show is non-modal, so several floating windows can be open at once.
                this.FloatingWindow.Show();
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // ToList takes a snapshot first, because closing a window changes
                // Application.Current.Windows while it is being enumerated.
                foreach (ViewModelHost floatingWindow in Application.Current.Windows.OfType<ViewModelHost>().ToList())
                {
                    floatingWindow.Close();
                }
            }

            // Raised for every action, including Remove, which opens or closes no window here.
            ApplicationCallback.CallDelegates("WorkspacesCollectionChanged", null);
        }

        /// <summary>
        /// Tabs added to the strip get close, pop-out and selection handlers. Removed tabs lose
        /// them.
        /// </summary>
        private void Workspaces_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (WorkspaceViewModel wvm in e.NewItems)
                {
                    wvm.RequestClose += this.OnWorkspaceRequestClose;
                    wvm.RequestPopOut += this.OnWorkspaceRequestPopOut;
                    // A docked tab must not react to pop-in, so that handler is taken off.
                    // Removing a handler that is not attached does nothing.
                    wvm.RequestPopIn -= this.OnWorkspaceRequestPopIn;
                    wvm.PropertyChanged += this.OnWorkspaceViewModelPropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (WorkspaceViewModel wvm in e.OldItems)
                {
                    wvm.RequestClose -= this.OnWorkspaceRequestClose;
                    // Pop-in is attached when a tab leaves the strip, the reverse of the other
                    // handlers, so a popped-out tab can return. A closed tab gets it as well.
                    wvm.RequestPopIn += this.OnWorkspaceRequestPopIn;
                    wvm.RequestPopOut -= this.OnWorkspaceRequestPopOut;

                    wvm.PropertyChanged -= this.OnWorkspaceViewModelPropertyChanged;
                }
            }

            // Raised for every action, as in the floating list handler.
            ApplicationCallback.CallDelegates("WorkspacesCollectionChanged", null);
        }

        /// <summary>
        /// When a tab becomes selected, it is made current and marked as the active tab.
        /// </summary>
        private void OnWorkspaceViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // Deselection is ignored; only the tab that becomes selected triggers
                // SetActiveWorkspace.
                if ((sender as WorkspaceViewModel).IsSelected)
                {
                    WorkspaceViewModel wvm = sender as WorkspaceViewModel;
                    this.SetActiveWorkspace(wvm);
                }
            }
        }

        /// <summary>
        /// Popping out moves the tab from the strip to the floating list. Removing it first
        /// detaches its strip handlers.
        /// </summary>
        private void OnWorkspaceRequestPopOut(object sender, EventArgs e)
        {
            WorkspaceViewModel wvm = sender as WorkspaceViewModel;
            // Removing first swaps the strip handlers for the pop-in handler before the floating
            // Add opens the window.
            this.Workspaces.Remove(wvm);
            this.FloatingWorkspaces.Add(wvm);
        }

        private void OnWorkspaceRequestPopIn(object sender, EventArgs e)
        {
            WorkspaceViewModel wvm = sender as WorkspaceViewModel;
            // This Remove does not close a window, because FloatingWorkspaces_CollectionChanged
            // acts only on Add and Reset.
            this.FloatingWorkspaces.Remove(wvm);
            // Re-adding to the strip re-attaches the close, pop-out and selection handlers and
            // drops pop-in.
            this.Workspaces.Add(wvm);
            // Selected only after the add, so the selection handler is attached and the tab
            // becomes the active one.
            wvm.IsSelected = true;
        }

        /// <summary>
        /// OnClosing is called before removal, so the tab releases its resources while still
        /// attached.
        /// </summary>
        private void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            WorkspaceViewModel wvm = sender as WorkspaceViewModel;
            wvm.OnClosing();
            // Removing raises Remove, which detaches the tab's strip handlers.
            this.Workspaces.Remove(wvm);
        }

        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            // The default view of Workspaces is shared by every binding that uses it, so
            // MoveCurrentTo changes the current item they all see.
            var collectionView = CollectionViewSource.GetDefaultView(this.Workspaces);

            if (collectionView != null)
            {
                collectionView.MoveCurrentTo(workspace);

                // With Counts and Counts (2) open, selecting the second marks only that tab
                // active, since the names differ.
                foreach (WorkspaceViewModel wvm in this.Workspaces)
                {
                    // The active tab is matched by DisplayName. The duplicate numbering keeps the
                    // names apart.
                    if (wvm.DisplayName == workspace.DisplayName)
                    {
                        wvm.IsTabActive = true;
                    }
                    else
                    {
                        wvm.IsTabActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread. Only the LoadModels operation does any work.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // IsBusy is true while DoWork runs, so this sets StartEnabled false and CancelEnabled
            // true.
            this.StartEnabled = !this.BgWorker.IsBusy;
            this.CancelEnabled = this.BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.LoadModels)
            {
                // e is passed on so the loader can hand its list back through e.Result.
                LoadSerializedModelsBGW(e);
            }
        }

        /// <summary>
        /// Runs after the load. Favourites are replaced only on success and only when at least one
        /// loaded query is flagged as favourite. Otherwise the empty collections from the field
        /// initialisers stay.
        /// </summary>
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // By the time RunWorkerCompleted is raised, IsBusy is false again, so both flags flip
            // back.
            this.StartEnabled = !this.BgWorker.IsBusy;
            this.CancelEnabled = this.BgWorker.IsBusy;

            // An exception thrown while loading arrives in e.Error, and the favourites then stay
            // as they were.
            if (e.Error == null && !e.Cancelled)
            {
                if (BgwOperation == BackgoundWorkerOperation.LoadModels)
                {
                    if (e.Result is List<ThematicModel> loadedSerializedModels)
                    {
                        if (loadedSerializedModels.Any(i => i.IsFavourite))
                        {
                            // Set through the property so that StoredSelections and View raise
                            // their change notifications.
                            this.StoredSelections =
                                new ObservableCollection<ThematicModel>(loadedSerializedModels.Where(i => i.IsFavourite));
                            // Each wrapper holds the same query instance as StoredSelections, one
                            // wrapper per favourite.
                            this.StoredFavorites = new ObservableCollection<FavoritesThematicViewModel>(loadedSerializedModels.Where(i => i.IsFavourite).Select(i => new FavoritesThematicViewModel(i)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the stored queries of every container type into one list. The result is handed
        /// to RunWorkerCompleted through e.Result.
        /// </summary>
        private void LoadSerializedModelsBGW(DoWorkEventArgs e)
        {
            // Runs on the worker thread. Each Create builds the container of one report type from
            // the shared serializer context.
            ContainerModel containerModelTestResultCount = ContainerModel.Create("TestResultCountContainerViewModel",
                this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelTopNRejects = ContainerModel.Create(
                "TopNRejectsContainerViewModel",
                this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelRejectMessages = ContainerModel.Create(
                "RejectMessagesContainerViewModel",
                this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelRejectsByShift = ContainerModel.Create(
                "RejectsByShiftContainerViewModel",
                this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelSingleValueStatistics =
                ContainerModel.Create("SingleValueStatisticsContainerViewModel",
                    this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelResultHistory =
                ContainerModel.Create("ResultHistoryContainerViewModel", this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelAllTests =
                ContainerModel.Create("AllTestsContainerViewModel", this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelSerialNumber =
                ContainerModel.Create("SerialNumberContainerViewModel", this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelLinesActivity =
                ContainerModel.Create("LinesActivityContainerViewModel", this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelCurrentRejects =
                ContainerModel.Create("CurrentRejectsContainerViewModel", this.AppWorkspace.ObjectSerializerContext);
            ContainerModel containerModelDatabaseMonitoring =
                ContainerModel.Create("DatabaseMonitoringContainerViewModel", this.AppWorkspace.ObjectSerializerContext);
           
            // The list order follows the AddRange calls below. Favourites keep that order in
            // StoredSelections, while View sorts them by Label.
            List<ThematicModel> thematicModels = new List<ThematicModel>();

            thematicModels.AddRange(containerModelTestResultCount.Models);
            thematicModels.AddRange(containerModelTopNRejects.Models);
            thematicModels.AddRange(containerModelRejectMessages.Models);
            thematicModels.AddRange(containerModelRejectsByShift.Models);
            thematicModels.AddRange(containerModelSingleValueStatistics.Models);
            thematicModels.AddRange(containerModelResultHistory.Models);
            thematicModels.AddRange(containerModelAllTests.Models);
            thematicModels.AddRange(containerModelSerialNumber.Models);
            thematicModels.AddRange(containerModelLinesActivity.Models);
            thematicModels.AddRange(containerModelCurrentRejects.Models);
            thematicModels.AddRange(containerModelDatabaseMonitoring.Models);
           
            // The list goes back through e.Result, which Bgw_RunWorkerCompleted reads.
            e.Result = thematicModels;
        }

        #endregion
    }
}
