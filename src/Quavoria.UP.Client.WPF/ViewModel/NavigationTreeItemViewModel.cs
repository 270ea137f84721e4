/*
 * Holds one node of a navigation tree built from a NavigationModule and its SubModules. Calling
 * the public constructor for a root module builds the whole subtree, because the private
 * constructor recurses over SubModules. Each child keeps a reference to its parent and a depth one
 * greater than the parent's. Label and Info come from localized strings keyed by the module's
 * Instance, and UpdateLanguage refreshes them for the whole subtree. The Home, Return and Select
 * commands only raise flag properties, so whoever listens to each item's PropertyChanged decides
 * what navigation follows.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class NavigationTreeItemViewModel : WorkspaceViewModel
    {
        #region private
        // --- commands ---
        private RelayCommand _homeCommand;

        /// <summary>
        /// Like the other command fields, this one is created on the first read of its property and
        /// reused afterwards.
        /// </summary>
        private RelayCommand _returnCommand;

        private RelayCommand _selectCommand;

        // --- structure attributes ---
        private ObservableCollection<NavigationTreeItemViewModel> _children;

        /// <summary>
        /// This is null for the item made by the public constructor, and the private constructor
        /// sets it for every descendant. Nothing in this class changes it afterwards.
        /// </summary>
        private NavigationTreeItemViewModel _parent;

        // --- attributes ---
        public readonly NavigationModule _module;

        /// <summary>
        /// This can stay null after construction when no translation exists, because the fallback
        /// in GetLanguageResource returns the current, still unset, Label.
        /// </summary>
        private string label;

        /// <summary>
        /// When the info resource is missing this falls back to Label, not to the previous Info
        /// text.
        /// </summary>
        private string info;

        private bool _isSelected;

        private bool _isReturn;

        private bool _isHome;

        private bool _isBase;

        private int _level;

        /// <summary>
        /// Until IsBase is set to true this holds Visibility.Visible, which is the enum's zero
        /// value.
        /// </summary>
        private Visibility _visibility;
        #endregion private

        #region public
        // navigation tree structure
        public ObservableCollection<NavigationTreeItemViewModel> Children
        {
            get
            {
                return _children;
            }

            set
            {
                // Replacing the collection does not touch the Parent or Level of the new items;
                // those keep the values set when each item was constructed.
                _children = value;
                OnPropertyChanged("Children");
            }
        }

        public NavigationTreeItemViewModel Parent
        {
            get
            {
                return _parent;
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
        #endregion public

        #region constructors
        #region caller
        /// <summary>
        /// Constructor.
        /// <param name="module"></param>
        /// </summary>
        public NavigationTreeItemViewModel(NavigationModule module) : this(module, null)
        {
        }
        #endregion caller

        #region service
        /// <summary>
        /// Constructor.
        /// <param name="module"></param>
        /// <param name="parent"></param>
        /// </summary>
        private NavigationTreeItemViewModel(NavigationModule module, NavigationTreeItemViewModel parent)
        {
            this._module = module;
            this._parent = parent;
            if (_parent != null)
            {
                // Level starts at 0, so this gives the parent's level plus one: the root is 0, its
                // children 1 and its grandchildren 2. It must run before the children are built
                // below, because each child reads this Level.
                Level += _parent.Level + 1;
            }

            // Each child is built with this item as its parent, and its own constructor recurses
            // in the same way. The whole subtree therefore exists once the outermost constructor
            // returns.
            _children = new ObservableCollection<NavigationTreeItemViewModel>(
                from child in _module.SubModules
                select new NavigationTreeItemViewModel(child, this)
                );


            // Label is assigned before Info because GetInfoResource falls back to Label when no
            // info text exists.
            Label = GetLanguageResource(Instance);
            Info = GetInfoResource(Instance);
        }
        #endregion service
        #endregion constructors

        #region properties
        public string Label
        {
            get
            {
                return label;
            }

            set
            {
                label = value;
                OnPropertyChanged("Label");
            }
        }

        public string Info
        {
            get
            {
                return info;
            }

            set
            {
                info = value;
                OnPropertyChanged("Info");
            }
        }

        public string Instance
        {
            get
            {
                return _module.Instance;
            }

            set
            {
                // This writes through to the module without raising a change or refreshing Label
                // and Info. Those texts follow only on the next UpdateLanguage.
                _module.Instance = value;
            }
        }

        public string ViewModel
        {
            get
            {
                return _module.ViewModel;
            }

            set
            {
                _module.ViewModel = value;
            }
        }

        public bool Favorite
        {
            get
            {
                return _module.Favorite;
            }

            set
            {
                _module.Favorite = value;
                OnPropertyChanged("Favorite");
            }
        }

        // --- commands ---
        #region HomeCommand

        public ICommand HomeCommand
        {
            get
            {
                if (_homeCommand == null)
                {
                    // The command can always execute, and running it only sets IsHome.
                    _homeCommand = new RelayCommand(param => Home(),
                                                    param => true);
                }
                return _homeCommand;
            }
        }
        #endregion HomeCommand

        #region ReturnCommand

        public ICommand ReturnCommand
        {
            get
            {
                if (_returnCommand == null)
                {
                    _returnCommand = new RelayCommand(param => Return(),
                                                    param => true);
                }
                return _returnCommand;
            }
        }
        #endregion ReturnCommand

        #region SelectCommand

        public ICommand SelectCommand
        {
            get
            {
                if (_selectCommand == null)
                {
                    _selectCommand = new RelayCommand(param => Select(),
                                                    param => true);
                }
                return _selectCommand;
            }
        }
        #endregion SelectCommand


        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // There is no equality check, so setting true again raises IsSelected again.
                // Nothing in this class sets the flag back to false.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsReturn
        {
            get
            {
                return _isReturn;
            }

            set
            {
                _isReturn = value;
                OnPropertyChanged("IsReturn");
            }
        }

        public bool IsHome
        {
            get
            {
                return _isHome;
            }

            set
            {
                _isHome = value;
                OnPropertyChanged("IsHome");
            }
        }

        public bool IsBase
        {
            get
            {
                return _isBase;
            }

            set
            {
                // Unlike the flag properties above, this returns early when the value is
                // unchanged, so Visibility is only written on a real change.
                if (value == _isBase)
                    return;
                _isBase = value;
                if (value)
                {
                    // An item marked as base is hidden, so a view bound to Visibility shows only
                    // its children.
                    Visibility = Visibility.Collapsed;
                }
                else
                {
                    Visibility = Visibility.Visible;
                }
                OnPropertyChanged("IsBase");
            }
        }

        public int Level
        {
            get
            {
                return _level;
            }

            set
            {
                if (value == _level)
                    return;
                _level = value;
                OnPropertyChanged("Level");
            }
        }

        public Visibility Visibility
        {
            get
            {
                return _visibility;
            }

            set
            {
                if (value == _visibility)
                    return;
                _visibility = value;
                OnPropertyChanged("Visibility");
            }
        }
        #endregion properties

        #region methods
        public override void UpdateLanguage()
        {
            Label = GetLanguageResource(Instance);
            Info = GetInfoResource(Instance);
            // Children are refreshed by PropagateLanguage rather than by calling UpdateLanguage on
            // each one. Each descendant is visited depth-first and resolves texts with its own
            // Instance.
            PropagateLanguage(Children);
        }

        private void PropagateLanguage(ObservableCollection<NavigationTreeItemViewModel> pvmList)
        {
            foreach (NavigationTreeItemViewModel model in pvmList)
            {
                model.Label = model.GetLanguageResource(model.Instance);
                model.Info = model.GetInfoResource(model.Instance);

                if (model.Children.Count != 0)
                {
                    PropagateLanguage(model.Children);
                }
            }
        }

        private string GetLanguageResource(string instance)
        {
            // For an Instance of "Start", the key looked up is "NavigationMain_Start".
            string label = Utility.GetLocalizedString("NavigationMain_" + instance);
            if (string.IsNullOrEmpty(label))
            {
                // Falls back to the current Label so a missing translation keeps the previous text
                // instead of blanking it; during propagation this is the descendant's own label.
                return Label;
            }
            return label;
        }

        private string GetInfoResource(string instance)
        {
            // The key gets an "_Info" suffix, as in "NavigationMain_Start_Info". A missing text
            // returns the item's current Label instead of an empty Info.
            string info = Utility.GetLocalizedString("NavigationMain_" + instance + "_Info");
            if (string.IsNullOrEmpty(info))
            {
                return Label;
            }
            return info;
        }
        #endregion methods

        #region callbacks
        private void Home()
        {
            // This only raises the flag, and because the setter has no equality check, every call
            // notifies listeners again.
            IsHome = true;
        }

        private void Return()
        {
            IsReturn = true;
        }

        private void Select()
        {
            IsSelected = true;
        }
        #endregion callbacks
    }
}
