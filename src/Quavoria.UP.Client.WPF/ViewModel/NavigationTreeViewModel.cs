/*
 * Drives navigation over a tree of NavigationTreeItemViewModel items built from a root
 * NavigationModule. Construction registers application callbacks for password verification and
 * line selection, then builds the tree. It subscribes to PropertyChanged on the root and every
 * descendant, and flattens all items below the root into AllChildren. When an item raises
 * IsSelected, IsHome or IsReturn, OnViewModelPropertyChanged moves SelectedModel, and
 * SwitchNavigation picks the level shown in WorkspaceNavigation. For selected items that name a
 * ViewModel, SwitchNavigation also opens the matching workspace through the ViewModelManager,
 * after active-line and permission checks. OnClosing undoes the callback registrations and event
 * subscriptions.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.LangResources;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class NavigationTreeViewModel : WorkspaceViewModel
    {
        #region private
        /// <summary>
        /// Opens modal message windows described by a property list with the keys Msg, MsgType and
        /// MsgBoxType.
        /// </summary>
        private readonly IWindowFactory messageWindowFactory;

        private FactoryModel _factoryModel;

        private readonly NavigationModule _rootNavigationModule;

        // --- workspace View Models ---
        private readonly ViewModelManager _workspaceViewModelManager;

        // --- References to host components ---
        private readonly CommonAppWorkspace _commonAppWorkspace;

        // --- Flags ---
        private readonly bool IsLocal;

        /// <summary>
        /// Holds the last bool received through the PasswordVerified callback. When true,
        /// CheckPermission grants access even if the web API permission check fails.
        /// </summary>
        private bool PasswordVerified;

        // --- commands ---
        private RelayCommand _toggleMenuCommand;

        // --- navigation ---
        private NavigationTreeItemViewModel rootItem;

        /// <summary>
        /// Holds the item whose Children form the level currently shown. SwitchNavigation assigns
        /// it only items that have children; construction assigns the root.
        /// </summary>
        private WorkspaceViewModel _WorkspaceNavigation;

        /// <summary>
        /// Holds the item most recently navigated to. The setter ignores null, so after
        /// construction this never goes back to null.
        /// </summary>
        private NavigationTreeItemViewModel selectedModel;

        /// <summary>
        /// Backs SelectedItem. The event handlers assign this field directly so that the property
        /// setter, which would run SelectItemViewModel and a second SwitchNavigation, is bypassed.
        /// </summary>
        private NavigationTreeItemViewModel selectedItem;

        /// <summary>
        /// Lists every item below the root in depth-first order, without the root itself. Selection
        /// lookups by Instance search this list.
        /// </summary>
        private ObservableCollection<NavigationTreeItemViewModel> allChildren = new ObservableCollection<NavigationTreeItemViewModel>();

        private FMLine activeLine;

        private bool cancelEnabled;

        private bool startEnabled = true;

        /// <summary>
        /// The menu starts expanded, and ToggleMenuCommand flips it.
        /// </summary>
        private bool isMenuExpanded = true;

        private bool rememberSelection;
        #endregion

        #region public
        public NavigationTreeItemViewModel RootItem
        {
            get { return rootItem; }
            set
            {
                // Null is ignored, so once RootItem is set it cannot be cleared through the
                // property.
                if (value == null)
                {
                    return;
                }
                rootItem = value;
                OnPropertyChanged("RootItem");
            }
        }

        public WorkspaceViewModel WorkspaceNavigation
        {
            get
            {
                return _WorkspaceNavigation;
            }

            set
            {
                if (value == _WorkspaceNavigation)
                    return;
                _WorkspaceNavigation = value;
                OnPropertyChanged("WorkspaceNavigation");
            }
        }

        public NavigationTreeItemViewModel SelectedModel
        {
            get
            {
                return selectedModel;
            }

            set
            {
                if (value == null)
                {
                    return;
                }
                selectedModel = value;
                OnPropertyChanged("SelectedModel");
            }
        }

        public NavigationTreeItemViewModel SelectedItem
        {
            get
            {
                return selectedItem;
            }

            set
            {
                if (value == null)
                {
                    return;
                }
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
                // This runs navigation for selection changes coming from a binding. A null value
                // returns earlier, so it neither clears the selection nor navigates.
                SelectItemViewModel(selectedItem);
            }
        }

        public ObservableCollection<NavigationTreeItemViewModel> AllChildren
        {
            get
            {
                return allChildren;
            }

            set
            {
                if (value == null)
                {
                    return;
                }
                allChildren = value;
                OnPropertyChanged("AllChildren");
            }
        }

        public IEnumerable<NavigationTreeItemViewModel> ExecutableCommands
        {
            get
            {
                // Returns the items that have a non-empty ViewModel name. Where is lazy, so the
                // sequence reflects AllChildren at enumeration time. When no such item exists, a
                // new empty collection is returned.
                if (AllChildren.Any(i => !string.IsNullOrEmpty(i.ViewModel)))
                {
                    return AllChildren.Where(i => !string.IsNullOrEmpty(i.ViewModel));
                }

                return new ObservableCollection<NavigationTreeItemViewModel>();
            }
        }

        public FMLine ActiveLine
        {
            get
            {
                return activeLine;
            }

            set
            {
                if (value == activeLine)
                    return;
                activeLine = value;
                OnPropertyChanged("ActiveLine");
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
        #endregion

        #region constructor
        public NavigationTreeViewModel(bool isLocal, CommonAppWorkspace commonAppWorkspace, ViewModelManager workspaceViewModelManager,
                                        NavigationModule rootNavigationModule)
        {
            IsLocal = isLocal;
            _factoryModel = commonAppWorkspace.FactoryModel;
            _commonAppWorkspace = commonAppWorkspace;
            _workspaceViewModelManager = workspaceViewModelManager;
            _rootNavigationModule = rootNavigationModule;

            // The factory is created here rather than passed in, so every instance shows its
            // messages through MessageWindowFactory.
            messageWindowFactory = new MessageWindowFactory();

            RegisterCallbacks();
            InitializeNavigationView();
        }
        #endregion constructor

        #region properties
        public bool StartEnabled
        {
            get
            {
                return startEnabled;
            }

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
            get
            {
                return cancelEnabled;
            }

            set
            {
                if (value == cancelEnabled)
                    return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        public bool IsMenuExpanded
        {
            get
            {
                return isMenuExpanded;
            }

            set
            {
                if (value == isMenuExpanded)
                    return;
                isMenuExpanded = value;
                OnPropertyChanged("IsMenuExpanded");
            }
        }


        public bool RememberSelection
        {
            get
            {
                return rememberSelection;
            }
            private set
            {
                if (value == rememberSelection)
                    return;
                rememberSelection = value;
                OnPropertyChanged("RememberSelection");
            }
        }

        // --- commands ---
        public ICommand ToggleMenuCommand
        {
            get
            {
                if (_toggleMenuCommand == null)
                {
                    _toggleMenuCommand = new RelayCommand(param => ToggleMenu(),
                                                          param => true);
                }
                return _toggleMenuCommand;
            }
        }
        #endregion properties

        #region methods
        private void RegisterCallbacks()
        {
            // Handlers are registered under these names, and ClearCallbacks and OnClosing remove
            // the same name and handler pairs.
            ApplicationCallback.AddToCb("PasswordVerified", OnPasswordVerified);
            ApplicationCallback.AddToCb("SelectedLineChanged", OnSelectedLineChanged);
        }

        public void ClearCallbacks()
        {
            ApplicationCallback.RemoveFromCbList("PasswordVerified", OnPasswordVerified);
            ApplicationCallback.RemoveFromCbList("SelectedLineChanged", OnSelectedLineChanged);
        }
        #endregion methods

        #region callbacks
        protected void OnPasswordVerified(Object tag)
        {
            // A tag that is not a bool is ignored and leaves the previous PasswordVerified value
            // in place.
            if (tag != null && tag is bool)
            {
                bool isVerified = (bool)tag;
                PasswordVerified = isVerified;
            }
        }

        protected void OnSelectedLineChanged(Object tag)
        {
            // Any other tag, including null, is ignored, so ActiveLine cannot be cleared through
            // this callback.
            if (tag is FMLine)
            {
                FMLine line = (FMLine)tag;
                ActiveLine = line;
            }
        }

        private void ToggleMenu()
        {
            IsMenuExpanded = !IsMenuExpanded;
        }

        private void InitializeNavigationView()
        {
            RootItem = new NavigationTreeItemViewModel(_rootNavigationModule);
            // Marking the root as base collapses it, so only its children are visible.
            RootItem.IsBase = true;
            // The root is subscribed on its own because AddPropertyChanged below walks only its
            // descendants.
            RootItem.PropertyChanged += OnViewModelPropertyChanged;

            SelectedModel = RootItem;
            AddPropertyChanged(RootItem.Children);
            // AllChildren is cleared before refilling so that running this again starts from an
            // empty list.
            if (AllChildren.Count != 0)
            {
                AllChildren.Clear();
            }
            GetAllChildren(SelectedModel.Children);
            // The display starts at the root level, which shows the root's direct children.
            WorkspaceNavigation = SelectedModel;
        }

        private bool SwitchNavigation(bool isSelected)
        {
            // In remote mode with no web API, navigation is refused. The SelectedModel already
            // assigned by the caller stays as it is.
            if (!IsLocal && !_commonAppWorkspace.WebApiAvailable)
            {
                return false;
            }

            // This check runs for home and return too, so with no active line the message window
            // appears there as well. Only a selection is actually stopped by it.
            bool activeLineSet = CheckActiveLine();
            if (isSelected && !activeLineSet)
            {
                return false;
            }

            // Only items with children change the shown level. A leaf keeps the current level and
            // can still open a workspace below.
            if (SelectedModel.Children.Count > 0)
            {
                WorkspaceNavigation = SelectedModel;
            }

            if (isSelected && !string.IsNullOrEmpty(SelectedModel.ViewModel))
            {
                // The value is always true here, because a selection without an active line has
                // already returned above.
                _workspaceViewModelManager.CanTriggerViewModel = activeLineSet;
                // ActiveLine is not null at this point for the same reason. Both connection
                // strings are built against the workspace's SQL Server host.
                _workspaceViewModelManager.ResultDbConnectionString = ActiveLine.ResultDb.GetConnectionString(_commonAppWorkspace.SqlServerHost);
                _workspaceViewModelManager.ParamDbConnectionString = ActiveLine.ParamDb.GetConnectionString(_commonAppWorkspace.SqlServerHost);

                // The module's ViewModel text must match a ThematicModelType name; an entry
                // naming a screen this program does not contain says so.
                if (!Enum.TryParse(SelectedModel.ViewModel, out ThematicModelType type))
                {
                    // An item with children whose name does not parse only switches the level,
                    // while a leaf also shows the message. Enum.TryParse as called here is
                    // case-sensitive and also accepts numeric text.
                    if (SelectedModel.Children.Count == 0)
                        UiMessage.Display($"{SelectedModel.Label}: this screen is not part of this program.", UiMessage.eType.Info);
                }
                else if (CheckPermission(type))
                {
                    // The workspace opens only after parsing succeeded and the permission check
                    // passed.
                    _workspaceViewModelManager.TriggerViewModel(type);
                }
            }

            // Returns true even when the name did not parse or permission was denied. Only the two
            // early exits return false, and false makes the event handler skip updating
            // SelectedItem.
            return true;
        }


        private void GetAllChildren(ObservableCollection<NavigationTreeItemViewModel> pvmList)
        {
            foreach (NavigationTreeItemViewModel model in pvmList)
            {
                // The Contains check keeps an item from being listed twice if the walk is repeated
                // over the same items.
                if (!AllChildren.Contains(model))
                {
                    AllChildren.Add(model);
                }

                if (model.Children.Count != 0)
                {
                    GetAllChildren(model.Children);
                }
            }
        }

        private void SelectItemViewModel(NavigationTreeItemViewModel selectedItem)
        {
            if (selectedItem != null)
            {
                // dont switch if no line is selected
                if (!CheckActiveLine())
                {
                    return;
                }

                // SelectedModel must be set before SwitchNavigation because SwitchNavigation reads
                // it.
                SelectedModel = selectedItem;
                SwitchNavigation(true);
            }
            else
            {
                UiMessage.Display("Please select an item.", UiMessage.eType.MsgApp);
            }
        }

        private bool CheckActiveLine()
        {
            if (ActiveLine == null)
            {
                // Shows the localized message asking for an active line, as a UI message box with
                // only an OK button.
                SortedList<string, object> properties = new SortedList<string, object>
                {
                  { "Msg", LangResources.LangResources.Nvg_SetActiveLine },
                  { "MsgType", UiMessage.eType.MsgUi },
                  { "MsgBoxType", MessageBoxType.Ok }
                };
                messageWindowFactory.CreateNewWindow(properties);
                return false;
            }
            return true;
        }

        private bool CheckPermission(ThematicModelType thematicModelType)
        {
            if (IsLocal)
            {
                // In local mode every thematic model is allowed without asking the permission
                // model.
                return true;
            }

            // The non-short-circuit | means VerifyWebApiRequest is always called, even when
            // PasswordVerified is already true, and either result being true grants access. The
            // request checks SelectData for the active line's name and the enum name of the model
            // type.
            if (_commonAppWorkspace.PermissionModel.VerifyWebApiRequest(ActiveLine.Name, thematicModelType.ToString(),
                                                            WebApiCommand.SelectData,
                                                            _commonAppWorkspace.User.GetUserName(), _commonAppWorkspace.User.GetUserGroups())
                | PasswordVerified)
            {
                return true;
            }

            SortedList<string, object> properties = new SortedList<string, object>
            {
              { "Msg", LangResources.LangResources.Nvg_CheckThematicModelPermission },
              { "MsgType", UiMessage.eType.MsgUi },
              { "MsgBoxType", MessageBoxType.Ok }
            };
            // A denied request shows the localized permission message and returns false, so no
            // workspace is opened.
            messageWindowFactory.CreateNewWindow(properties);
            return false;
        }

        public override void OnClosing()
        {
            // Removes the same callbacks as ClearCallbacks, then detaches the root and every
            // descendant. This matches the subscriptions made in InitializeNavigationView.
            ApplicationCallback.RemoveFromCbList("PasswordVerified", OnPasswordVerified);
            ApplicationCallback.RemoveFromCbList("SelectedLineChanged", OnSelectedLineChanged);
            RootItem.PropertyChanged -= OnViewModelPropertyChanged;
            DetachPropertyChanged(RootItem.Children);
        }

        public override void UpdateLanguage()
        {
            if (WorkspaceNavigation != null)
            {
                // The shown level is refreshed first, and RootItem.UpdateLanguage then walks the
                // whole tree.
                WorkspaceNavigation.UpdateLanguage();
            }

            RootItem.UpdateLanguage();
        }

        public void UpdateFactoryModel(FactoryModel factoryModel)
        {
            // Only the stored model is replaced; nothing already built is rebuilt.
            _factoryModel = factoryModel;
        }
        #endregion methods

        #region command callbacks
        private void AddPropertyChanged(ObservableCollection<NavigationTreeItemViewModel> pvmList)
        {
            foreach (NavigationTreeItemViewModel model in pvmList)
            {
                // Subscribes depth-first. Items added to any Children collection later are not
                // subscribed.
                model.PropertyChanged += OnViewModelPropertyChanged;
                if (model.Children.Count != 0)
                {
                    AddPropertyChanged(model.Children);
                }
            }
        }

        private void DetachPropertyChanged(ObservableCollection<NavigationTreeItemViewModel> pvmList)
        {
            foreach (NavigationTreeItemViewModel model in pvmList)
            {
                model.PropertyChanged -= OnViewModelPropertyChanged;
                if (model.Children.Count != 0)
                {
                    DetachPropertyChanged(model.Children);
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // Only a change to true is acted on, and the items' own commands never set these
                // flags back to false.
                if (((NavigationTreeItemViewModel)sender).IsSelected)
                {
                    try
                    {
                        NavigationTreeItemViewModel item = ((NavigationTreeItemViewModel)sender);
                        // SelectedModel is set before the switch, so it stays on this item even
                        // when SwitchNavigation returns false.
                        SelectedModel = item;

                        if (!SwitchNavigation(true))
                        {
                            return;
                        }

                        // Single throws when no item or more than one item has this Instance, and
                        // the catch below shows the item's label with the error. The root is not
                        // in AllChildren, so selecting it would also end up in the catch.
                        selectedItem = AllChildren.Where(i => i.Instance ==
                        item.Instance).Single();

                        // The change is raised by hand because the field was assigned directly.
                        OnPropertyChanged("SelectedItem");
                    }
                    catch (Exception ex)
                    {
                        UiMessage.Display(((NavigationTreeItemViewModel)sender).Label + ": " + ex.Message, UiMessage.eType.MsgErr);
                    }
                }
            }
            else if (e.PropertyName == "IsHome")
            {
                if (((NavigationTreeItemViewModel)sender).IsHome)
                {
                    try
                    {
                        // Home always goes to the root, whichever item raised it.
                        SelectedModel = RootItem;

                        // Passing false means no workspace is opened; only the shown level returns
                        // to the root's children.
                        if (!SwitchNavigation(false))
                        {
                            return;
                        }

                        // The selection is cleared and the view is notified, because the root has
                        // no entry in AllChildren.
                        selectedItem = null;

                        OnPropertyChanged("SelectedItem");
                    }
                    catch (Exception ex)
                    {
                        UiMessage.Display(((NavigationTreeItemViewModel)sender).Label + ": " + ex.Message, UiMessage.eType.MsgErr);
                    }
                }
            }
            else if (e.PropertyName == "IsReturn")
            {
                if (((NavigationTreeItemViewModel)sender).IsReturn)
                {
                    try
                    {
                        // For the root, Parent is null and the setter ignores it, so SelectedModel
                        // keeps its previous value.
                        SelectedModel = ((NavigationTreeItemViewModel)sender).Parent;

                        if (!SwitchNavigation(false))
                        {
                            return;
                        }

                        // Going back to the base level clears the selection, because the root
                        // cannot be looked up in AllChildren.
                        if (SelectedModel.IsBase)
                        {
                            selectedItem = null;
                        }
                        else
                        {
                            selectedItem = AllChildren.Where(i => i.Instance ==
                            SelectedModel.Instance).Single();
                        }

                        OnPropertyChanged("SelectedItem");
                    }
                    catch (Exception ex)
                    {
                        UiMessage.Display(((NavigationTreeItemViewModel)sender).Label + ": " + ex.Message, UiMessage.eType.MsgErr);
                    }
                }
            }
        }
        #endregion
    }
}
