/*
 * Runs the application's main window. A map of named panels to visibility decides which views
 * show, and the class also hosts the child view models, turns named application callbacks into
 * view updates, and drains queued UI messages on a two-second dispatcher timer. The constructor
 * attaches the message monitor, wires the background worker and the timer, restores the info log,
 * registers the callbacks and the language, and then either shows the configuration view or builds
 * the view models. In remote mode a single background worker chains a connection test, an initial
 * data request and an optional logo download. BgwOperation and BgwOperationOrigin choose the
 * branch both while the work runs and when it completes.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.WebApi;
using Quavoria.UP.Client.App.Models;
using Quavoria.UP.Client.Models;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.Version;
using Quavoria.UP.Client.WPF.ViewModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WPFLocalizeExtension.Engine;
using Timer = System.Windows.Forms.Timer;
using UiMessageQueueContainer = Quavoria.UP.Client.App.Models.UiMessageQueueContainer;
using Utility = Quavoria.UP.Client.WPF.Models.Utility;

namespace Quavoria.UP.Client.App.ViewModels
{
    /// <summary>
    /// Overrides UpdateLanguage and OnClosing from its base workspace view model. The window is
    /// expected to bind to the properties, commands and ViewsVisibility map below.
    /// </summary>
    public class MainWindowViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Opens both the error message window after a failed connection test and the new-features
        /// window.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;
        /// <summary>
        /// Ticks every two seconds on the UI thread to show queued messages. OnClosing stops it and
        /// detaches its handler.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer dispatcherTimer;
        /// <summary>
        /// One worker is shared by all three web API operations. Every start from
        /// InitializeViewModels or a callback first checks IsBusy, so at most one operation runs.
        /// The follow-up operations are started from the completed handler, where the worker is no
        /// longer busy.
        /// </summary>
        private readonly BackgroundWorker BgWorker = new BackgroundWorker();
      
        #region controls and properties
        // commands
        private RelayCommand _clearLogCommand;
        private RelayCommand _toggleLeftMenuCommand;
        private RelayCommand _toggleRightMenuCommand;
        private RelayCommand _toggleLogCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _magnifyMinusCommand;
        private RelayCommand _magnifyPlusCommand;
        private RelayCommand _magnifyRestoreCommand;

        /// <summary>
        /// Holds the message currently shown. The timer tick sets it from the queue, and the
        /// one-shot timer in wait clears it back to null.
        /// </summary>
        public InfoItem Msg
        {
            get => msg;
            set
            {
                msg = value;
                OnPropertyChanged("Msg");
            }
        }
      
        /// <summary>
        /// The initializer is only a placeholder. The constructor replaces it with the log restored
        /// from XML, which is allowed because a getter-only auto-property can be assigned in the
        /// constructor.
        /// </summary>
        public InfoLog InfoLog { get; } = new InfoLog();

        /// <summary>
        /// May be null. In local mode InitializeViewModels creates it, and in remote mode the
        /// completed handler creates it after the initial request. A failed request sets it to null
        /// if it already existed.
        /// </summary>
        public FactoryModelViewModel FactoryModelVM
        {
            get => factoryModelVM;
            set
            {
                factoryModelVM = value;
                OnPropertyChanged("FactoryModelVM");
            }
        }

        public ConfigureViewModel ConfigureVM
        {
            get => configureVM;
            set
            {
                configureVM = value;
                OnPropertyChanged("ConfigureVM");
            }
        }

        public NavigationMenuViewModel NavigationMenuVM
        {
            get => navigationMenuVM;
            set
            {
                navigationMenuVM = value;
                OnPropertyChanged("NavigationMenuVM");
            }
        }

        /// <summary>
        /// Holds one tree per enabled navigation module, keyed in practice by the root item's
        /// Instance. InitializeViewModels replaces an existing entry for the same module instead of
        /// adding a duplicate.
        /// </summary>
        public ObservableCollection<NavigationTreeViewModel> NavigationTreeVMList
        {
            get => navigationTreeVMList;
            set
            {
                navigationTreeVMList = value;
                OnPropertyChanged("NavigationTreeVMList");
            }
        }

        /// <summary>
        /// A new manager is built on every InitializeViewModels call. The old one has its callbacks
        /// cleared only on the reconfigured path.
        /// </summary>
        public ViewModelManager WorkspaceViewModelManager
        {
            get => workspaceViewModelManager;
            set
            {
                workspaceViewModelManager = value;
                OnPropertyChanged("WorkspaceViewModelManager");
            }
        }

        public LanguageSelectionViewModel LanguageModelVM
        {
            get => languageModelVM;
            set
            {
                languageModelVM = value;
                OnPropertyChanged("LanguageModelVM");
            }
        }

        public WebApiSettingsViewModel ApiSettingsVM
        {
            get => apiSettingsVM;
            set
            {
                apiSettingsVM = value;
                OnPropertyChanged("ApiSettingsVM");
            }
        }

        public FileDownloadSettingsViewModel FileDownloadVM
        {
            get => fileDownloadVM;
            set
            {
                fileDownloadVM = value;
                OnPropertyChanged("FileDownloadVM");
            }
        }

        /// <summary>
        /// Created once and kept across reconfiguration. The menu-expansion properties and
        /// ClassificationInfo read through it and fall back to false or empty text while it is
        /// null.
        /// </summary>
        public ConfigurationParameterViewModel ConfigurationParameterVM
        {
            get => configurationParameterVM;
            set
            {
                configurationParameterVM = value;
                OnPropertyChanged("ConfigurationParameterVM");
            }
        }
        #endregion controls and properties

        #region background worker 
        /// <summary>
        /// Holds the navigation modules loaded in InitializeViewModels. Its modules are filtered by
        /// the Include flags before they become tree view models.
        /// </summary>
        private NavigationTree NavTree;
        /// <summary>
        /// The message monitor attached in the constructor feeds UI messages into this container.
        /// The dispatcher timer empties it one item per tick.
        /// </summary>
        private UiMessageQueueContainer logMessageQueue = new UiMessageQueueContainer();
        private LanguageOptions LanguageOption;
        /// <summary>
        /// Read both by Bgw_DoWork to choose the work and by Bgw_RunWorkerCompleted to choose the
        /// follow-up. It must therefore be set before every RunWorkerAsync call.
        /// </summary>
        private BackgoundWorkerOperation BgwOperation;
        /// <summary>
        /// Only the InitialApiConnectionTest origin makes a successful connection test chain on
        /// into the initial request.
        /// </summary>
        private BackgoundWorkerOperationOrigin BgwOperationOrigin;
        private ObservableCollection<NavigationTreeViewModel> navigationTreeVMList = new ObservableCollection<NavigationTreeViewModel>();
        /// <summary>
        /// Starts true so the start control is usable before any background work has run.
        /// </summary>
        private bool startEnabled=true;
        private bool cancelEnabled;
        /// <summary>
        /// Stays null until the WebApiVersion callback arrives. After that it holds the localized
        /// prefix plus the reported version, and ExeVersionInfo appends it in parentheses.
        /// </summary>
        private string WebApiVersion;
        /// <summary>
        /// Exposes the container's non-generic queue, so each dequeued item has to be type-tested
        /// as InfoItem.
        /// </summary>
        public Queue LogMessageQueue
        {
            get => logMessageQueue.MessageQueue;
        }
        #endregion background worker

        #region other controls
        /// <summary>
        /// Defaults to true. OnClosing overwrites it with the factory model view model's verdict
        /// when that view model exists.
        /// </summary>
        private bool closeWindow = true;
       
        private bool isLogExpanded;
        bool notifyBell;


        /// <summary>
        /// The key set is fixed here, and the handlers only assign to these existing keys. Changing
        /// an entry does not notify the view on its own, so every handler raises the
        /// ViewsVisibility change itself. At start, only main navigation and the web API panel are
        /// visible.
        /// </summary>
        private SortedList<string, Visibility> viewsVisibility = new SortedList<string, Visibility>()
        {
            {"Workspaces", Visibility.Collapsed },
            {"Dashboard", Visibility.Collapsed },
            {"AppConfiguration", Visibility.Collapsed },
            {"MainNavigation", Visibility.Visible },
            {"WebApi", Visibility.Visible },
        };

        /// <summary>
        /// Start from the saved window size. After that they hold the size last computed by the
        /// Width and Height setters from a zoom factor.
        /// </summary>
        double BaseWidth = Properties.Settings.Default.Width;
        double BaseHeight = Properties.Settings.Default.Height;


        #endregion other controls

        /// <summary>
        /// The file version is compared with the literal 1.0.0.0. On a match the localized
        /// test-version text is used; otherwise the product version is used. For example, a product
        /// version P with WebApiVersion W yields "P (W)", and without a web API version the text is
        /// just "P".
        /// </summary>
        public string ExeVersionInfo
        {
            get
            {
                string result = Quavoria.UP.Client.App.LangResources.LangResource.General_AppTestVersion;
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                if (!myFileVersionInfo.FileVersion.Equals("1.0.0.0"))
                {
                    result = myFileVersionInfo.ProductVersion;
                }

                if (!string.IsNullOrEmpty(WebApiVersion))
                {
                    result = result + " (" + WebApiVersion + ")";
                }
                
                return result;
            }
        }

        /// <summary>
        /// Returns empty text unless ConfigurationParameterVM exists and ShowClassification is set.
        /// The resource key is "Classification_" plus the classification value. If that lookup
        /// yields nothing, the additional text is dropped as well, because it is only appended to a
        /// non-empty result. A found text T with extra text X gives " - T X".
        /// </summary>
        public string ClassificationInfo
        {
            get
            {
                string result = "";
                if (this.ConfigurationParameterVM != null)
                {
                    if (this.ConfigurationParameterVM.ShowClassification)
                    {
                        string cls = Utility.GetLocalizedString("Classification_" + this.ConfigurationParameterVM.Classification);
                        if (!string.IsNullOrEmpty(cls))
                        {
                            result = " - " + cls;
                        }

                        if (!string.IsNullOrEmpty(result))
                        {
                            result = result + " " + this.ConfigurationParameterVM.ClassificationAddText;
                        }
                    }
                }
                
                return result;
            }
        }

        /// <summary>
        /// Raised again whenever the language, the web API version or the sensitivity
        /// classification changes, because each of those alters a part of this title.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return Quavoria.UP.Client.App.LangResources.LangResource.General_AppTitle + " - " + this.ExeVersionInfo + this.ClassificationInfo;
            }
        }

        public string AppInfo
        {
            get
            {
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                AssemblyCopyrightAttribute copyright = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
                AssemblyCompanyAttribute company = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0] as AssemblyCompanyAttribute;

                return "Version: " + myFileVersionInfo.ProductVersion + Environment.NewLine + copyright.Copyright + Environment.NewLine + (string.IsNullOrEmpty(company.Company) ? "Quavoria GmbH" : company.Company);
            }
        }
        private ConfigureViewModel configureVM;
        private NavigationMenuViewModel navigationMenuVM;
        private ViewModelManager workspaceViewModelManager;
        private LanguageSelectionViewModel languageModelVM;
        private WebApiSettingsViewModel apiSettingsVM;
        private FileDownloadSettingsViewModel fileDownloadVM;
        private ConfigurationParameterViewModel configurationParameterVM;

        /// <summary>
        /// The message monitor is attached first so that messages raised during the later
        /// initialization are already queued. The worker handlers are wired before Configure
        /// because Configure can start the worker in remote mode.
        /// </summary>
        public MainWindowViewModel()
        {
            this.DisplayName = Quavoria.UP.Client.App.LangResources.LangResource.General_AppTitle;
         
            UiMessage.AttachMessageMonitorEnum(new UiMessage.OnUiMessageDelegateEnum(this.logMessageQueue.OnUiMessageText));
            this.BgWorker.DoWork += new DoWorkEventHandler(this.Bgw_DoWork);
            this.BgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.Bgw_RunWorkerCompleted);
            this.BgWorker.WorkerSupportsCancellation = true;

            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            dispatcherTimer.Start();

            // RestoreFromXML is called on a fresh instance, and its returned log replaces the
            // initialized property value.
            InfoLog infoLog = new InfoLog();
            this.InfoLog = infoLog.RestoreFromXML();

            this.messageWindowFactory = new MessageWindowFactory();

            // The callbacks are registered and the language is set up before Configure, so the
            // view models built there run under the selected language, and callbacks raised during
            // their construction find their handlers.
            RegisterCallbacks();
            InitializeLanguage();
            Configure();
        }

        #region commands
        /// <summary>
        /// Each command is created lazily on first access and then reused. The view therefore
        /// always binds to the same instance.
        /// </summary>
        public ICommand ClearLogCommand
        {
            get
            {
                if (_clearLogCommand == null)
                {
                    _clearLogCommand = new RelayCommand(param => this.ClearLog());
                }
                return _clearLogCommand;
            }
        }

        public ICommand ToggleLeftMenuCommand
        {
            get
            {
                if (_toggleLeftMenuCommand == null)
                {
                    _toggleLeftMenuCommand = new RelayCommand(param => this.ToggleLeftMenu());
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
                    _toggleRightMenuCommand = new RelayCommand(param => this.ToggleRightMenu());
                }
                return _toggleRightMenuCommand;
            }
        }

        public ICommand ToggleLogCommand
        {
            get
            {
                if (_toggleLogCommand == null)
                {
                    _toggleLogCommand = new RelayCommand(param => this.ToggleLog());
                }
                return _toggleLogCommand;
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(param => this.OnClosing());
                }
                return _closeCommand;
            }
        }
        public ICommand MagnifyMinusCommand
        {
            get
            {
                if (_magnifyMinusCommand == null)
                {
                    _magnifyMinusCommand = new RelayCommand(param => this.ZoomOut());
                }
                return _magnifyMinusCommand;
            }
        }
        public ICommand MagnifyPlusCommand
        {
            get
            {
                if (_magnifyPlusCommand == null)
                {
                    _magnifyPlusCommand = new RelayCommand(param => this.ZoomIn());
                }
                return _magnifyPlusCommand;
            }
        }
        public ICommand MagnifyRestoreCommand
        {
            get
            {
                if (_magnifyRestoreCommand == null)
                {
                    // Setting Zoom to 1 gives a size factor of 1 + (1 - 1) = 1. The window is set
                    // to its current actual size, and the setter does nothing when Zoom is already
                    // 1.
                    _magnifyRestoreCommand = new RelayCommand(param => this.Zoom=1);
                }
                return _magnifyRestoreCommand;
            }
        }

        #endregion commands

        #region ui control properties
        /// <summary>
        /// Changes are only raised when the value actually differs, which avoids repeated
        /// notifications from the worker handlers that set this on every run.
        /// </summary>
        public bool StartEnabled
        {
            get => this.startEnabled;
            set
            {
                if (value == this.startEnabled)
                {
                    return;
                }
                this.startEnabled = value;
                base.OnPropertyChanged("StartEnabled", false);
            }
        }
        public bool CancelEnabled
        {
            get => this.cancelEnabled;
            set
            {
                if (value == this.cancelEnabled)
                {
                    return;
                }
                this.cancelEnabled = value;
                base.OnPropertyChanged("CancelEnabled", false);
            }
        }
        public bool CloseWindow
        {
            get => this.closeWindow;
            set
            {
                if (value == this.closeWindow)
                {
                    return;
                }
                this.closeWindow = value;
                base.OnPropertyChanged("CloseWindow", false);
            }
        }
        /// <summary>
        /// The value is stored in ConfigurationParameterVM rather than in this class. It reads
        /// false, and writes are ignored, until that view model exists.
        /// </summary>
        public bool IsLeftMenuExpanded
        {
            get => (this.ConfigurationParameterVM != null) && this.ConfigurationParameterVM.IsLeftMenuExpanded;
            set
            {
                if ((this.ConfigurationParameterVM == null) || (value == this.ConfigurationParameterVM.IsLeftMenuExpanded))
                {
                    return;
                }
                this.ConfigurationParameterVM.IsLeftMenuExpanded = value;
                base.OnPropertyChanged("IsLeftMenuExpanded", false);
            }
        }
        public bool IsRightMenuExpanded
        {
            get => (this.ConfigurationParameterVM != null) && this.ConfigurationParameterVM.IsRightMenuExpanded;
            set
            {
                if ((this.ConfigurationParameterVM == null) || (value == this.ConfigurationParameterVM.IsRightMenuExpanded) )
                {
                    return;
                }
                this.ConfigurationParameterVM.IsRightMenuExpanded = value;
                base.OnPropertyChanged("IsRightMenuExpanded", false);
            }
        }
        public bool IsLogExpanded
        {
            get => isLogExpanded;
            set
            {
                if (value == isLogExpanded)
                {
                    return;
                }
                isLogExpanded = value;
                OnPropertyChanged("IsLogExpanded");
            }
        }
        public SortedList<string, Visibility> ViewsVisibility
        {
            get => viewsVisibility;
            set
            {
                viewsVisibility = value;
                OnPropertyChanged("ViewsVisibility");
            }
        }
        /// <summary>
        /// The setter takes a scale factor, not a width in pixels. It multiplies the main window's
        /// current ActualWidth, so it needs Application.Current.MainWindow to be set.
        /// </summary>
        public double Width
        {
            get => BaseWidth;
            set
            {
                BaseWidth = Application.Current.MainWindow.ActualWidth * value;
                OnPropertyChanged("Width");
            }
        }
        public double Height
        {
            get => BaseHeight;
            set
            {
                BaseHeight = Application.Current.MainWindow.ActualHeight * value;
                OnPropertyChanged("Height");
            }
        }

        private double zoom = Properties.Settings.Default.Zoom;
        /// <summary>
        /// Changing the zoom resizes the window inversely. For example, a zoom of 1.2 sets Width
        /// and Height to 0.8 of the current actual size, and 0.9 sets them to 1.1 of it. Each step
        /// scales the current size, not the base size, so repeated steps compound. The value is
        /// also written to the user settings and saved.
        /// </summary>
        public double Zoom
        {
            get => zoom;
            set
            {
                if (value == zoom)
                {
                    return;
                }
                zoom = value;

                this.Width = 1 + (1 - zoom);
                this.Height = 1 + (1 - zoom);

                Properties.Settings.Default.Zoom = zoom;
                Properties.Settings.Default.Save();
                OnPropertyChanged("Zoom");
            }
        }
        /// <summary>
        /// Toggled rather than set to true for each non-info message. A bound view can therefore
        /// react to every change, even when the bell is already on.
        /// </summary>
        public bool NotifyBell
        {
            get { return notifyBell; }
            set 
            {
                notifyBell = value;
                OnPropertyChanged("NotifyBell");
            }
        }

        private bool isLoaded;
        /// <summary>
        /// Every assignment, whatever its value, schedules the new-features check after one second.
        /// </summary>
        public bool IsLoaded 
        {
            get { return isLoaded; }
            set
            {
                isLoaded = value;
                this.CallFeaturesWindow();
            }
        }
        #endregion ui control properties
        /// <summary>
        /// Re-raises the title change so the localized parts are read again, and resets DisplayName
        /// from the current resource culture.
        /// </summary>
        public override void UpdateLanguage()
        {
            OnPropertyChanged("WindowTitle");
            this.DisplayName = Quavoria.UP.Client.App.LangResources.LangResource.General_AppTitle;
        }

        /// <summary>
        /// Disposes the user's password first. It then stops the timer and clears the application
        /// callback lists so no handler fires during shutdown.
        /// </summary>
        public override void OnClosing()
        {
            AppWorkspace.CommonAppWorkspace.User.Password.Dispose();

            this.dispatcherTimer.Stop();
            this.dispatcherTimer.Tick -= new EventHandler(this.DispatcherTimer_Tick);
            ApplicationCallback.ClearLists();

            InfoLog.SaveToXML();

            // The current version is written before AppWorkspace.Serialize. FeaturesWindow
            // compares against it on the next start, where it splits the string on dots and only
            // compares when there are exactly three parts.
            App.Config.Version = WebPalVersion.This.ToString();
            AppWorkspace.Serialize();

            if (WorkspaceViewModelManager != null)
            {
                this.WorkspaceViewModelManager.OnClosing();
            }

            if (FactoryModelVM != null)
            {
                bool canCloseWindow = true;
                // The factory model view model can veto the close through the ref flag. When that
                // view model is null, CloseWindow keeps its previous value.
                this.FactoryModelVM.OnClosing(ref canCloseWindow);
                CloseWindow = canCloseWindow;
            }

            // Local data is only written out when the configured persistence type is File.
            if (App.Config.LocalPersistanceType == ConnectionStoreGeneral.eConnectionType.File)
            {
                PersistData.StoreToMedium();
            }

            // unregister background worker
            this.BgWorker.DoWork -= new DoWorkEventHandler(this.Bgw_DoWork);
            this.BgWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(this.Bgw_RunWorkerCompleted);
        }

        #region initializations
        /// <summary>
        /// Each handler is registered under a string name and receives the raised event's tag as an
        /// untyped object. OnClosing clears these registrations through
        /// ApplicationCallback.ClearLists.
        /// </summary>
        private void RegisterCallbacks()
        {
            ApplicationCallback.AddToCb("LanguageChanged", new ApplicationCallbackDelegate(this.SetLanguage));
            ApplicationCallback.AddToCb("WorkspacesCollectionChanged", new ApplicationCallbackDelegate(this.OnWorkspaceCollectionChanged));
            ApplicationCallback.AddToCb("TestWebApiConnection", new ApplicationCallbackDelegate(this.OnTestWebApiConnection));

            ApplicationCallback.AddToCb("AppConfigured", new ApplicationCallbackDelegate(this.OnAppConfigured));
            ApplicationCallback.AddToCb("ShowDashboard", new ApplicationCallbackDelegate(this.OnShowDashboard));
            ApplicationCallback.AddToCb("Reconfigure", new ApplicationCallbackDelegate(this.OnReconfigure));
            ApplicationCallback.AddToCb("AppConfigurationClosed", new ApplicationCallbackDelegate(this.OnAppConfigurationClosed));
            ApplicationCallback.AddToCb("WebApiVersion", new ApplicationCallbackDelegate(this.OnWebApiVersionSent));
            ApplicationCallback.AddToCb("SensitivityClassificationChanged", new ApplicationCallbackDelegate(this.OnSensitivityClassificationChanged));
        }

        protected void OnSensitivityClassificationChanged(object tag)
        {
            OnPropertyChanged("WindowTitle");
        }
        /// <summary>
        /// A null tag is ignored entirely. A tag whose text is empty is replaced by a fixed
        /// placeholder before the localized prefix is added.
        /// </summary>
        protected void OnWebApiVersionSent(object tag)
        {
            if (tag != null)
            {
                string waVersion = tag.ToString();
                if (string.IsNullOrEmpty(waVersion))
                {
                    waVersion = "< Rev. 27781";
                }
                this.WebApiVersion = Quavoria.UP.Client.App.LangResources.LangResource.General_WebApiVersion + " " + waVersion;
                OnPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// Shows the configuration view with a fresh ConfigureViewModel and hides the workspaces.
        /// The existing view models stay in place until OnAppConfigured rebuilds them.
        /// </summary>
        protected void OnReconfigure(object tag)
        {
            this.ViewsVisibility["AppConfiguration"] = Visibility.Visible;
            this.ConfigureVM = new ConfigureViewModel(AppWorkspace.CommonAppWorkspace);
            this.ViewsVisibility["Workspaces"] = Visibility.Collapsed;

            base.OnPropertyChanged("ViewsVisibility", false);
        }

        /// <summary>
        /// Only a boolean tag is accepted, and any other tag leaves both the setting and the view
        /// unchanged. The value is stored in App.Config before it drives the Dashboard entry.
        /// </summary>
        protected void OnShowDashboard(object tag)
        {
            if(tag is bool)
            {
                bool showDashboard = (bool)tag;
                App.Config.ShowDashboard = showDashboard;
                if (App.Config.ShowDashboard)
                {
                    this.ViewsVisibility["Dashboard"] = Visibility.Visible;
                }
                else
                {
                    this.ViewsVisibility["Dashboard"] = Visibility.Collapsed;
                }

                base.OnPropertyChanged("ViewsVisibility", false);
            }  
        }

        /// <summary>
        /// In local mode a new factory model is created first, because InitializeViewModels(true)
        /// calls SetIsEnabled on it. Passing true makes the rebuild clear the callbacks of the old
        /// managers.
        /// </summary>
        protected void OnAppConfigured(object tag)
        {
            if (AppWorkspace.IsLocal)
            {
                AppWorkspace.CommonAppWorkspace.FactoryModel = FactoryModel.Create("FactoryModel", AppWorkspace.CommonAppWorkspace.ObjectSerializerContext);
            }

            InitializeViewModels(true);
            this.ViewsVisibility["AppConfiguration"] = Visibility.Collapsed;

            base.OnPropertyChanged("ViewsVisibility", false);
        }
        /// <summary>
        /// Hides the configuration panel without rebuilding anything, unlike OnAppConfigured.
        /// </summary>
        protected void OnAppConfigurationClosed(object tag)
        {
            this.ViewsVisibility["AppConfiguration"] = Visibility.Collapsed;

            OnPropertyChanged("ViewsVisibility");
        }

        /// <summary>
        /// As in InitializeViewModels, nothing is started while the worker is still busy.
        /// BgwOperationOrigin is left as it was, which only matters for TestAllServiceConnections.
        /// </summary>
        protected void OnTestWebApiConnection(object tag)
        {
            if (!BgWorker.IsBusy)
            {
                BgwOperation = BackgoundWorkerOperation.InitialRequest;
                BgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// The workspaces and the main navigation are shown alternately. For example, one floating
        /// workspace and no docked ones gives Workspaces Visible and MainNavigation Collapsed.
        /// Nothing changes while the manager is null.
        /// </summary>
        protected void OnWorkspaceCollectionChanged(object tag)
        {
            if (this.WorkspaceViewModelManager != null)
            {
                if ((this.WorkspaceViewModelManager.FloatingWorkspaces.Count == 0) && (this.WorkspaceViewModelManager.Workspaces.Count == 0))
                {
                    this.ViewsVisibility["Workspaces"] = Visibility.Collapsed;
                    this.ViewsVisibility["MainNavigation"] = Visibility.Visible;
                }
                else
                {
                    this.ViewsVisibility["Workspaces"] = Visibility.Visible;
                    this.ViewsVisibility["MainNavigation"] = Visibility.Collapsed;
                }
                base.OnPropertyChanged("ViewsVisibility", false);
            }
        }

        /// <summary>
        /// A null tag is ignored. Otherwise the name is stored in the language options, and every
        /// child view model that exists is told to refresh its localized text.
        /// </summary>
        protected void SetLanguage(object tag)
        {
            if (tag == null)
            {
                return;
            }
            string languageName = tag.ToString();

            if (LanguageOption != null)
            {
                LanguageOption.SelectedLanguageName = languageName;
            }

            UpdateLanguage();
            if (this.WorkspaceViewModelManager != null)
            {
                WorkspaceViewModelManager.UpdateLanguage();
            }

            if (FactoryModelVM != null)
            {
                FactoryModelVM.UpdateLanguage();
            }

            if (NavigationMenuVM != null)
            {
                NavigationMenuVM.UpdateLanguage();
            }

            if (this.LanguageModelVM != null)
            {
                this.LanguageModelVM.UpdateLanguage();
            }

            // Uses the backing field directly; InitializeLanguage sets it in the constructor.
            this.languageModelVM.ShowInfoNote(languageName);
        }
        #endregion initializations
        #region call features
        /// <summary>
        /// The one-second delay resumes on the UI context, so FeaturesWindow runs on the UI thread.
        /// As an async void method, its caller cannot await it or observe its exceptions.
        /// </summary>
        public async void CallFeaturesWindow()
        {
            await Task.Delay(1000);
            this.FeaturesWindow();
        }
        /// <summary>
        /// Shows the window when ShowNewFeatures is set or when no version is saved. Otherwise the
        /// saved string must have exactly three dot-separated numeric parts. It is then compared as
        /// major, minor and build with the current version, and the window is shown only when the
        /// current version is greater.
        /// </summary>
        private void FeaturesWindow()
        {
            // check if the features window should appear at next app start
            bool showNewFeatures = false;
            string configHistoricalAppVersionNo = App.Config.Version;
            Version currentVersionNo = WebPalVersion.This;

            if (App.Config.ShowNewFeatures)
            {
                showNewFeatures = true;
            }

            else if (string.IsNullOrEmpty(configHistoricalAppVersionNo))
            {
                showNewFeatures = true; // current version and config file is empty for some reason
            }

            else  // compare if the current version > config saved features window version
            {
                string[] vs = configHistoricalAppVersionNo.Split('.');
                if (vs.Length == 3)
                {
                    Version configSavedVersionNo = new Version(Convert.ToInt32(vs[0]),Convert.ToInt32(vs[1]), Convert.ToInt32(vs[2]));
                    if (currentVersionNo.CompareTo(configSavedVersionNo) > 0)
                    {
                        showNewFeatures = true; // current version > features window version
                    }
                }
            }

            if (showNewFeatures)
            {
                // Even when the window is due, nothing is shown and ShowNewFeatures is left
                // untouched if the collection has no new features for the current version.
                FeaturesCollection newFeatures = new FeaturesCollection("Test");
                if (!newFeatures.ContainsNewFeatures(currentVersionNo))
                {
                    return;
                }

                string lbl = "Test";
                SortedList<string, Object> setupValues = new SortedList<string, Object>()
                {
                    {"Label", lbl },
                    {"MsgType", UiMessage.eType.Info },
                    {"MsgBoxType", MessageBoxType.Ok },
                };

                // The window's return value decides whether it is forced to show again at the next
                // start.
                App.Config.ShowNewFeatures = this.messageWindowFactory.CreateNewFeaturesWindow(setupValues, new FeaturesCollection("Test"));
            } 
        }
        #endregion call features
        #region methods
        /// <summary>
        /// The bound is checked before stepping, so the largest zoom is about 1.55. At that zoom
        /// the size factor is 1 + (1 - 1.55) = 0.45.
        /// </summary>
        private void ZoomIn()
        {
            if (Zoom <= 1.5)
            {
                Zoom += 0.05;
            }
        }
        /// <summary>
        /// The mirrored check lets zoom fall to about 0.45, which gives a size factor of about
        /// 1.55.
        /// </summary>
        private void ZoomOut()
        {
            if (Zoom >= 0.5)
            {
                Zoom -= 0.05;
            }
        }

        /// <summary>
        /// Until the app is configured, only the configuration view is prepared. The view models
        /// are built later by OnAppConfigured, which runs when the AppConfigured callback is
        /// raised.
        /// </summary>
        private void Configure()
        {
            if (!App.Config.Configured)
            {
                // main app configuration
                this.ViewsVisibility["AppConfiguration"] = Visibility.Visible;
                this.ConfigureVM = new ConfigureViewModel(AppWorkspace.CommonAppWorkspace);
            }
            else
            {
                InitializeViewModels();
            }
        }

        /// <summary>
        /// SetCulture is handed to the language options as the delegate through which a culture is
        /// applied. The initial selection comes from the language view model's selected entry.
        /// </summary>
        private void InitializeLanguage()
        {
            this.LanguageModelVM = new LanguageSelectionViewModel(AppWorkspace.LanguageSelectionModel, App.Config.Languages);

            LanguageOption = new LanguageOptions();
            LanguageOption.SetLanguageCb(new LanguageOptions.SetLanguageDelegate(SetCulture));
            if (LanguageOption != null)
            {
                LanguageOption.SelectedLanguageName = this.LanguageModelVM.SelectedEnum.EnumName;
            }
        }

        /// <summary>
        /// Rebuilds the child view models from the workspace settings. With reconfigured true, the
        /// callbacks of the previous workspace manager and factory model view model are cleared
        /// before they are replaced. The file download and configuration parameter view models are
        /// created only once.
        /// </summary>
        private void InitializeViewModels(bool reconfigured = false)
        {
            // web api settings
            this.ApiSettingsVM = new WebApiSettingsViewModel(AppWorkspace.CommonAppWorkspace);

            if(this.FileDownloadVM == null)
            {
                this.FileDownloadVM = new FileDownloadSettingsViewModel(AppWorkspace.DownloadSettings);
            }

            if (this.ConfigurationParameterVM == null)
            {
                this.ConfigurationParameterVM = new ConfigurationParameterViewModel(AppWorkspace.ConfigurationParameters);
            }

            this.IsLeftMenuExpanded = this.ConfigurationParameterVM.IsLeftMenuExpanded;
            this.IsRightMenuExpanded = this.ConfigurationParameterVM.IsRightMenuExpanded;

            if (App.Config.ShowDashboard)
            {
                this.ViewsVisibility["Dashboard"] = Visibility.Visible;
            }
            else
            {
                this.ViewsVisibility["Dashboard"] = Visibility.Collapsed;
            }

            if (this.WorkspaceViewModelManager != null && reconfigured)
            {
                this.WorkspaceViewModelManager.ClearCallbacks();
            }

            // view model for workspace sections
            WorkspaceViewModelManager = new ViewModelManager(AppWorkspace.IsLocal, AppWorkspace.CommonAppWorkspace, AppWorkspace.DownloadSettings, AppWorkspace.ConfigurationParameters);

            // navigation tree view model for all available sections
            NavTree = Quavoria.UP.Base.Models.NavigationTree.Create("NavigationTree", AppWorkspace.CommonAppWorkspace.ObjectSerializerContext);
            // The key is built from the module's instance name. For example, instance Tools
            // becomes IncludeToolsModule and reads that flag. An instance with no matching case
            // stays disabled and gets no tree.
            foreach (NavigationModule navMod in NavTree.Modules)
            {
                bool moduleEnabled = false;
                string includeModuleName = "Include" + navMod.Instance + "Module";
                switch (includeModuleName)
                {
                    case "IncludeResultDbModule": moduleEnabled = AppWorkspace.ConfigurationParameters.IncludeResultDbModule; break;
                    case "IncludeParamDbModule": moduleEnabled = AppWorkspace.ConfigurationParameters.IncludeParamDbModule; break;
                    case "IncludeKinematicsModule": moduleEnabled = AppWorkspace.ConfigurationParameters.IncludeKinematicsModule; break;
                    case "IncludeToolsModule": moduleEnabled = AppWorkspace.ConfigurationParameters.IncludeToolsModule; break;
                }

                if(moduleEnabled)
                {
                    // if the navigation exists, clear callback from subscribed view model and craete a new one. if reconfiguration
                    if (NavigationTreeVMList.Any(i => i.RootItem.Instance == navMod.Instance))
                    {
                        NavigationTreeViewModel navToRemove = NavigationTreeVMList.Where(i => i.RootItem.Instance == navMod.Instance).First();
                        navToRemove.ClearCallbacks();

                        // remove from list and create a new view model for this module
                        NavigationTreeVMList.Remove(navToRemove);
                    }

                    NavigationTreeVMList.Add(new NavigationTreeViewModel(AppWorkspace.IsLocal, AppWorkspace.CommonAppWorkspace, WorkspaceViewModelManager, navMod));
                }
            }

            // The menu receives a copy made by ToList, so later changes to NavigationTreeVMList do
            // not reach this menu until it is rebuilt.
            NavigationMenuVM = new NavigationMenuViewModel(NavigationTreeVMList.ToList());

            // The web API panel is hidden in local mode, and the change is raised only when the
            // entry actually changes. The factory model view model is then created directly,
            // because no web API request is needed.
            if (AppWorkspace.IsLocal)
            {
                if (ViewsVisibility["WebApi"] != Visibility.Collapsed)
                {
                    this.ViewsVisibility["WebApi"] = Visibility.Collapsed;
                    base.OnPropertyChanged("ViewsVisibility", false);
                }

                AppWorkspace.CommonAppWorkspace.FactoryModel.SetIsEnabled(AppWorkspace.IsLocal);

                if (FactoryModelVM != null && reconfigured)
                {
                    this.FactoryModelVM.ClearCallbacks();
                }

                FactoryModelVM = new FactoryModelViewModel(AppWorkspace.CommonAppWorkspace, AppWorkspace.IsLocal, AppWorkspace.DownloadSettings, AppWorkspace.ConfigurationParameters);
                
            }
            else
            {
                if (ViewsVisibility["WebApi"] != Visibility.Visible)
                {
                    this.ViewsVisibility["WebApi"] = Visibility.Visible;
                    base.OnPropertyChanged("ViewsVisibility", false);
                }

                // connet to web api and obtain factory models and permissions for user. run task in background
                if (!BgWorker.IsBusy)
                {
                    this.BgwOperation = BackgoundWorkerOperation.TestAllServiceConnections;
                    this.BgwOperationOrigin = BackgoundWorkerOperationOrigin.InitialApiConnectionTest;
                    BgWorker.RunWorkerAsync();
                }
            }
        }

        private void ToggleLeftMenu()
        {
            IsLeftMenuExpanded = !IsLeftMenuExpanded;
        }

        private void ToggleRightMenu()
        {
            IsRightMenuExpanded = !IsRightMenuExpanded;
        }

        private void ToggleLog()
        {
            IsLogExpanded = !IsLogExpanded;
        }

        /// <summary>
        /// Applies the culture both to the localization dictionary that drives the bound resources
        /// and to the workspace setting.
        /// </summary>
        private void SetCulture(System.Globalization.CultureInfo ci)
        {
            LocalizeDictionary.Instance.Culture = ci;
            AppWorkspace.SelectedCulture = ci; // system settings  for windows ui
        }
        #endregion methods
        /// <summary>
        /// Empties only the in-memory log entries. The log is written to XML on closing.
        /// </summary>
        private void ClearLog()
        {
            this.InfoLog.Log.Clear();
        }
        private InfoItem msg;
        private FactoryModelViewModel factoryModelVM;

        /// <summary>
        /// Each tick shows at most one queued message and returns. A non-info message also toggles
        /// the bell. When the queue is empty and a message is still shown, the tick starts a
        /// five-second timer to clear it.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (this.LogMessageQueue.Count > 0)
            {
                if (LogMessageQueue.Dequeue() is InfoItem msg)
                {
                    this.Msg = msg;
                    if (msg.MessageType != UiMessage.eType.Info)
                    {
                        this.NotifyBell = !this.NotifyBell;
                    }
                    this.InfoLog.PrintToLog(msg);
                    return;
                }
            }

            if (this.Msg != null)
            {
                wait(5);
            }
        }

        /// <summary>
        /// A Windows Forms timer raises Tick on the thread that created it, here the UI thread. Its
        /// handler stops the timer after the first tick, so each call clears Msg at most once. Zero
        /// or negative seconds start nothing.
        /// </summary>
        private void wait(int seconds)
        {
            Timer timer = new Timer();
            if (seconds == 0 || seconds < 0)
            {
                return;
            }

            timer.Interval = seconds * 1000;
            timer.Enabled = true;
            timer.Start();

            timer.Tick += (object s, EventArgs e) =>
            {
                if (this.Msg != null)
                {
                    this.Msg = null;
                }

                timer.Stop();
            };
        }

        #region async call to web api
        /// <summary>
        /// Requests the initial data as XML, typed as InitialRequestObject, with empty file name
        /// and output path.
        /// </summary>
        private async Task<CmdDelReturn> InitialRequest()
        {
            return await CommandDelegation.InitialRequest(AppWorkspace.CommonAppWorkspace, SerializationType.Xml, typeof(InitialRequestObject), "", "", true);
        }
        /// <summary>
        /// Expects a two-element array holding the file name and the output path, as built in the
        /// completed handler. It reuses the initial-request delegation with custom serialization
        /// and no result type.
        /// </summary>
        private async Task<CmdDelReturn> DownloadReportLogo(object arg)
        {
            object[] val = arg as object[];
            string fileName = val[0].ToString();
            string outputPath = val[1].ToString();
            return await CommandDelegation.InitialRequest(AppWorkspace.CommonAppWorkspace, SerializationType.Custom, null, fileName, outputPath, true);
        }
        #endregion async call to web api

        #region test web api 
        /// <summary>
        /// Relies on ApiSettingsVM, which InitializeViewModels creates before any connection test
        /// can start.
        /// </summary>
        private async Task<CmdDelReturn> TestApiConnections()
        {
            return await this.ApiSettingsVM.TestAllServiceConnections();
        }
        #endregion test web api 
        #region background worker
        /// <summary>
        /// Runs on a worker thread, where IsBusy is already true, so the start control is disabled
        /// and cancel is enabled. At most one of the three branches matches, because BgwOperation
        /// holds a single value.
        /// </summary>
        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            StartEnabled = !BgWorker.IsBusy;
            CancelEnabled = BgWorker.IsBusy;

            if (BgwOperation == BackgoundWorkerOperation.TestAllServiceConnections)
            {
                this.TestApiConnectionsBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.InitialRequest)
            {
                InitialRequestBGW(e);
            }

            if (BgwOperation == BackgoundWorkerOperation.DownloadReportLogo)
            {
                this.DownloadReportLogoBGW(e);
            }
        }
        // finished
        private void Bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.StartEnabled = !BgWorker.IsBusy;
            this.CancelEnabled = BgWorker.IsBusy;

            // error
            if (e.Error != null)
            {
                // Only a failed connection test is reported to the user. CheckErrorMessage turns
                // the raw text into the displayed message and overwrites the initial Error type
                // through its out parameter.
                if (this.BgwOperation == BackgoundWorkerOperation.TestAllServiceConnections)
                {
                    Quavoria.Project.UiMessage.Display(e.Error.Message, e.Error.Message, Quavoria.Project.UiMessage.eType.Error);
                    Quavoria.Project.UiMessage.eType mType = Quavoria.Project.UiMessage.eType.Error;
                    string msg = Quavoria.UP.Client.WPF.Models.Utility.CheckErrorMessage(BgwOperation.ToString(), e.Error.Message, out mType);
                    SortedList<string, Object> values = new SortedList<string, Object>()
                    {
                        { "Msg", msg },
                        { "MsgType", mType },
                        { "MsgBoxType", MessageBoxType.Ok },
                    };

                    this.messageWindowFactory.CreateNewWindow(values);
                }

                // Any failed operation other than the logo download resets the factory view. If a
                // view model exists it is set to null. If not, the existing factory lines are
                // cleared and a non-local view model is built over the emptied model.
                if (this.BgwOperation != BackgoundWorkerOperation.DownloadReportLogo)
                {
                    // refresh factory model with data received from web api , this will give an error because no web the service url is not defined or it is not accesible
                    if (FactoryModelVM != null)
                    {
                        FactoryModelVM = null;
                    }
                    else
                    {
                        // clear orignal factory kie 
                        if (AppWorkspace.CommonAppWorkspace.FactoryModel != null && AppWorkspace.CommonAppWorkspace.FactoryModel.Lines.Count > 0)
                        {
                           AppWorkspace.CommonAppWorkspace.FactoryModel.Lines.Clear();
                        }
                        FactoryModelVM = new FactoryModelViewModel(AppWorkspace.CommonAppWorkspace, false, AppWorkspace.DownloadSettings, AppWorkspace.ConfigurationParameters);
                    }
                }
            }
            // success test web api
            else if (e.Cancelled == false)
            {
                if (this.BgwOperation == BackgoundWorkerOperation.TestAllServiceConnections)
                {
                    // Only a test started with the initial origin moves on to fetching the factory
                    // and permission data.
                    if (this.BgwOperationOrigin == BackgoundWorkerOperationOrigin.InitialApiConnectionTest)
                    {
                        // test connection success so start getting configuration data from web api
                        this.BgwOperation = BackgoundWorkerOperation.InitialRequest;
                        BgWorker.RunWorkerAsync();
                    }
                }
                else if (this.BgwOperation == BackgoundWorkerOperation.InitialRequest)
                {
                    // refresh factory model with data received from web api 
                    if (e.Result is InitialRequestObject)
                    {
                        InitialRequestObject obj = e.Result as InitialRequestObject;
                        AppWorkspace.CommonAppWorkspace.FactoryModel = obj.FactoryModel;
                        AppWorkspace.CommonAppWorkspace.PermissionModel = obj.PermissionModel;

                        // factory model comes from web api, override the factory model object in app workspace
                        if (FactoryModelVM != null)
                        {
                            FactoryModelVM.ClearCallbacks();
                        }

                        FactoryModelVM = new FactoryModelViewModel(AppWorkspace.CommonAppWorkspace, AppWorkspace.IsLocal, AppWorkspace.DownloadSettings, AppWorkspace.ConfigurationParameters);

                        // grant edit to admin users
                        if (AppWorkspace.CommonAppWorkspace.PermissionModel.IsAdmin(AppWorkspace.CommonAppWorkspace.User.GetUserName()))
                        {
                            FactoryModelVM.IsEditAllowed = true;
                        }

                        // override factory model from web api
                        foreach (var navigationItem in NavigationTreeVMList)
                        {
                            navigationItem.UpdateFactoryModel(AppWorkspace.CommonAppWorkspace.FactoryModel);
                        }

                        // check if the corporate logo is available in local dir, or download from web api
                        if (!string.IsNullOrEmpty(FactoryModelVM.CustomerLogo.Name))
                        {
                            AppWorkspace.ConfigurationParameters.CustomerReportLogo = FactoryModelVM.CustomerLogo.Name;
                            string resourcesPath = AppWorkspace.ConfigurationParameters.ResourcesDirectory;

                            if (!File.Exists(resourcesPath + FactoryModelVM.CustomerLogo.Name))
                            {
                                this.BgwOperation = BackgoundWorkerOperation.DownloadReportLogo;
                                object[] arg = { FactoryModelVM.CustomerLogo.Name, resourcesPath };
                                BgWorker.RunWorkerAsync(arg);
                                return;
                            }
                        }
                    }
                }
            }
        }

    /// <summary>
    /// Blocks the worker thread on Result. An exception from the awaited call therefore arrives in
    /// e.Error wrapped in an AggregateException, while one thrown by GetValue arrives as it is.
    /// </summary>
    private void InitialRequestBGW(DoWorkEventArgs e)
    {
        CmdDelReturn dsr = InitialRequest().Result;
        e.Result = dsr.GetValue();
    }

    /// <summary>
    /// Only the failure matters here: the returned value is discarded, but if GetValue or the
    /// connection test throws, the exception reaches e.Error, and the completed handler then shows
    /// the error window for TestAllServiceConnections.
    /// </summary>
    private void TestApiConnectionsBGW(DoWorkEventArgs e)
    {
        CmdDelReturn dsr = TestApiConnections().Result;
        dsr.GetValue();
    }

    /// <summary>
    /// The download result is not inspected. A thrown exception still sets e.Error, but because the
    /// operation is DownloadReportLogo, the completed handler leaves the factory model untouched.
    /// </summary>
    private void DownloadReportLogoBGW(DoWorkEventArgs e)
    {
        // e.Argument is the array passed to RunWorkerAsync by the completed handler.
        CmdDelReturn dsr = DownloadReportLogo(e.Argument).Result;
    }
    #endregion background worker
    }
}
