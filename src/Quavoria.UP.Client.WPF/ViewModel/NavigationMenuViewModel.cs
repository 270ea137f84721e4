/*
 * Holds the navigation trees of a workspace menu, both in the order given and in a SortedList
 * keyed by each tree's RootItem.Instance. It subscribes to every tree's PropertyChanged so that a
 * tree reporting a new SelectedModel gets its menu expanded, and OnClosing detaches those
 * handlers. Language updates go through the keyed list and menu collapse through the ordered list,
 * reaching every tree.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class NavigationMenuViewModel : WorkspaceViewModel
    {
        #region Fields

        /// <summary>
        /// Keeps constructor order for CollapseMenus; the keyed list is used for language updates
        /// and for unsubscribing.
        /// </summary>
        private readonly List<NavigationTreeViewModel> _navigationTreeViewModels;
        /// <summary>
        /// Start begins enabled and cancel disabled, and both setters skip the notification when
        /// the value is unchanged.
        /// </summary>
        private bool startEnabled = true;
        private bool cancelEnabled;

        #endregion Fields

        #region Properties

        public SortedList<string, NavigationTreeViewModel> NavigationTreeViewModels
        {
            get => navigationTreeViewModels;
            set => navigationTreeViewModels = value;
        }

        /// <summary>
        /// The protected setter raises DisplayName after the base setter runs.
        /// </summary>
        public override string DisplayName { get => base.DisplayName;
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged(nameof(DisplayName), false);
            }
        }
        private SortedList<string, NavigationTreeViewModel>  navigationTreeViewModels = new SortedList<string, NavigationTreeViewModel>();

        #endregion Properties

        #region Constructors

        public NavigationMenuViewModel(List<NavigationTreeViewModel> navigationTreeViewModels)
        {
            if (navigationTreeViewModels == null)
                throw new System.ArgumentNullException("navigationModules");

            _navigationTreeViewModels = navigationTreeViewModels;

            foreach (var item in _navigationTreeViewModels)
            {
                // SortedList.Add throws ArgumentException if two trees share the same
                // RootItem.Instance, so each instance must be unique.
                NavigationTreeViewModels.Add(item.RootItem.Instance, item);
                item.PropertyChanged += NavMod_PropertyChanged;
            }
        }

        #endregion Constructors

        #region Public Properties
        public bool StartEnabled
        {
            get => startEnabled;
            set
            {
                if (value == startEnabled) { return; }

                startEnabled = value;
                base.OnPropertyChanged("StartEnabled", false);
            }
        }

        public bool CancelEnabled
        {
            get => cancelEnabled;
            set
            {
                if (value == cancelEnabled) { return; }

                cancelEnabled = value;
                base.OnPropertyChanged("CancelEnabled", false);
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Detaches the handler from each tree in the keyed list, which matches the subscriptions
        /// made in the constructor.
        /// </summary>
        public override void OnClosing()
        {
            foreach (string key in NavigationTreeViewModels.Keys)
            {
                NavigationTreeViewModels[key].PropertyChanged -= NavMod_PropertyChanged;
            }

        }
        
        public void CollapseMenus()
        {
            foreach (NavigationTreeViewModel item in _navigationTreeViewModels)
            {
                item.IsMenuExpanded = false;
            }
        }

        #endregion Public Methods

        public override void UpdateLanguage()
        {
            foreach (string key in NavigationTreeViewModels.Keys)
            {
                NavigationTreeViewModels[key].UpdateLanguage();
            }
        }

        #region Private Methods

        private void NavMod_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedModel":
                    NavigationTreeViewModel navModTemp = sender as NavigationTreeViewModel;

                    // This only expands: selecting a model never collapses a menu, and other
                    // property names are ignored.
                    if (!navModTemp.IsMenuExpanded)
                    {
                        navModTemp.IsMenuExpanded = true;
                    }
                    break;
            }
        }

        #endregion Private Methods
    }
}
