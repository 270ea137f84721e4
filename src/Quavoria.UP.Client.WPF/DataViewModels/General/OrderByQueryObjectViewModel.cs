/*
 * Edits an ordered list of sort criteria kept on an OrderByQueryObject. The constructor builds two
 * localized pick lists: the values of an enum found by the name in OrderByEnumName, and the values
 * of ListSortDirection. Choosing an entry in either list writes SortBy or SortDirection through to
 * the query object. AddCommand appends a SortObject built from those two values, and the remove,
 * up and down commands act on the SelectedValue row. RestoreSettings re-selects the pick-list
 * entries from saved values, and UpdateLanguage re-localizes both lists and rebuilds every
 * criterion's display name.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Client.WPF.ViewModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class OrderByQueryObjectViewModel : QueryObjectViewModel
    {
        /// <summary>
        /// Each command is created on the first read of its property and the same instance is
        /// returned afterwards.
        /// </summary>
        private RelayCommand _addCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _upCommand;
        private RelayCommand _downCommand;
        /// <summary>
        /// The row chosen in OrderByItems. Its setter has no equality check, so assigning the same
        /// instance still raises a notification.
        /// </summary>
        private SortObject selectedValue;
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValues;
        private ObservableCollection<LocalizedEnumWrapperViewModel> enumValuesSortDirection;
        private LocalizedEnumWrapperViewModel selectedEnum;
        private LocalizedEnumWrapperViewModel selectedEnumSortDirection;

        /// <summary>
        /// Casts the query object held by the base class; the cast holds because the constructor
        /// passes an OrderByQueryObject to the base.
        /// </summary>
        protected new OrderByQueryObject orderByQueryObject => (OrderByQueryObject)_queryObject;

        public OrderByQueryObjectViewModel(OrderByQueryObject orderByQueryObject)
            : base(orderByQueryObject)
        {
            // Both lists depend on OrderByEnumName, read from the query object given to the base
            // constructor. When that name is empty, both lists stay empty.
            EnumValues = GetEnumValues();
            EnumValuesSortDirection = GetEnumValuesSortDirection();
        }
        /// <summary>
        /// These wrapper properties write straight through to the query object and notify only when
        /// the value actually changes.
        /// </summary>
        public string OrderByEnumName
        {
            get
            {
                return orderByQueryObject.OrderByEnumName;
            }
            set
            {
                if (value == orderByQueryObject.OrderByEnumName)
                    return;
                orderByQueryObject.OrderByEnumName = value;
                OnPropertyChanged();
            }
        }
        public string SortBy
        {
            get
            {
                return orderByQueryObject.SortBy;
            }
            set
            {
                if (value == orderByQueryObject.SortBy)
                    return;
                orderByQueryObject.SortBy = value;
                OnPropertyChanged();
            }
        }
        public ListSortDirection SortDirection
        {
            get
            {
                return orderByQueryObject.SortDirection;
            }
            set
            {
                if (value == orderByQueryObject.SortDirection)
                    return;
                orderByQueryObject.SortDirection = value;
                OnPropertyChanged();
            }
        }
        public ObservableCollection<SortObject> OrderByItems
        {
            get
            {
                return orderByQueryObject.OrderByItems;
            }

            set
            {
                // The comparison is by reference, so assigning a different collection with the
                // same items still replaces it and notifies.
                if (value == orderByQueryObject.OrderByItems)
                    return;
                orderByQueryObject.OrderByItems = value;
                OnPropertyChanged();
            }
        }
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    _addCommand = new RelayCommand(
                        (param) =>
                        {
                            Add();
                        },
                        (param) => CanAdd);
                }
                return _addCommand;
            }
        }
        public ICommand RemoveCommand
        {
            get
            {
                if (_removeCommand == null)
                {
                    _removeCommand = new RelayCommand(
                        (param) =>
                        {
                            Remove();
                        },
                        (param) => IsSelected);
                }
                return _removeCommand;
            }
        }
        public ICommand UpCommand
        {
            get
            {
                if (_upCommand == null)
                {
                    _upCommand = new RelayCommand(
                        (param) =>
                        {
                            MoveUp();
                        },
                        (param) => IsSelected);
                }
                return _upCommand;
            }
        }
        public ICommand DownCommand
        {
            get
            {
                if (_downCommand == null)
                {
                    _downCommand = new RelayCommand(
                        (param) =>
                        {
                            MoveDown();
                        },
                        (param) => IsSelected);
                }
                return _downCommand;
            }
        }
        public SortObject SelectedValue
        {
            get { return selectedValue; }
            set
            {
                selectedValue = value;
                OnPropertyChanged();
            }
        }
        public bool CanAdd
        {
            get
            {
                if (SelectedEnum != null)
                    return true;
                return false;
            }
        }
        public bool IsSelected
        {
            get
            {
                if (SelectedValue != null)
                    return true;
                return false;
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
                OnPropertyChanged();
            }
        }
        public ObservableCollection<LocalizedEnumWrapperViewModel> EnumValuesSortDirection
        {
            get
            {
                return enumValuesSortDirection;
            }
            set
            {
                enumValuesSortDirection = value;
                OnPropertyChanged();
            }
        }

        public LocalizedEnumWrapperViewModel SelectedEnum
        {
            get
            {
                return selectedEnum;
            }
            set
            {
                // Setting a new entry also sets SortBy to that entry's EnumName, so SortBy always
                // follows the selection made here.
                if (value == selectedEnum)
                    return;
                selectedEnum = value;
                SortBy = selectedEnum.EnumName;
                OnPropertyChanged();
            }
        }
        public LocalizedEnumWrapperViewModel SelectedEnumSortDirection
        {
            get
            {
                return selectedEnumSortDirection;
            }
            set
            {
                if (value == selectedEnumSortDirection)
                    return;
                selectedEnumSortDirection = value;
                // Turns the selected entry's EnumName back into a ListSortDirection value and
                // stores it on the query object through SortDirection.
                SortDirection = (ListSortDirection)Enum.Parse(typeof(ListSortDirection), selectedEnumSortDirection.EnumName);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Refreshes the localized names of every list entry and of the two selections, then
        /// rebuilds the text of each existing sort criterion in the current language.
        /// </summary>
        private void UpdateEnumValues()
        {
            foreach (var item in EnumValues)
            {
                item.UpdateLanguage();
            }
            if (SelectedEnum != null)
                SelectedEnum.UpdateLanguage();
            foreach (var item in EnumValuesSortDirection)
            {
                item.UpdateLanguage();
            }
            if (SelectedEnumSortDirection != null)
                SelectedEnumSortDirection.UpdateLanguage();

            foreach (var i in OrderByItems)
            {
                // Example: OrderByEnumName "X", row key "Y", direction Ascending give the keys
                // "Enum_X.Y" and "Enum_ListSortDirection.Ascending". The name becomes "<text for
                // Y> (<text for Ascending>)", the same shape that Add builds.
                string enumkey = "Enum_" + OrderByEnumName + "." + i.Key;
                string sortkey = "Enum_ListSortDirection." + i.Direction.ToString();
                string name =  Utility.GetLocalizedString(enumkey) + " (" + Utility.GetLocalizedString(sortkey) + ")";
                i.Name = name;
            }
        }
        /// <summary>
        /// Builds the pick list for the enum named by OrderByEnumName. An empty name or an unknown
        /// type gives an empty list.
        /// </summary>
        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValues()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> enumvalues = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            if (string.IsNullOrEmpty(OrderByEnumName))
                return enumvalues;

            Array values = null;
            // Resolves the enum by name in the Quavoria.UP.Base assembly. Type.GetType returns
            // null if it is not found.
            System.Type type = System.Type.GetType("Quavoria.UP.Base.Models." + OrderByEnumName + ", Quavoria.UP.Base");
            if (type != null)
            {
                values = Enum.GetValues(type);
            }
            else
            {
                return enumvalues;
            }

            string enumkey = "Enum_" + OrderByEnumName;
            // If the type was not found, the empty list has already been returned above.
            foreach (var item in values)
            {
                // Each value gets the resource key "Enum_<OrderByEnumName>.<value>", which is also
                // the key UpdateEnumValues uses for rows in OrderByItems.
                enumvalues.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), OrderByEnumName, enumkey + "." + item.ToString())));
            }
            // The list is sorted by localized Name only here, at construction. UpdateEnumValues
            // re-localizes the names later but does not re-sort them.
            return new ObservableCollection<LocalizedEnumWrapperViewModel>(enumvalues.OrderBy(i => i.Name));
        }

        private ObservableCollection<LocalizedEnumWrapperViewModel> GetEnumValuesSortDirection()
        {
            ObservableCollection<LocalizedEnumWrapperViewModel> enumvalues = new ObservableCollection<LocalizedEnumWrapperViewModel>();
            // Left empty when no enum name is set, so both pick lists are empty together.
            if (string.IsNullOrEmpty(OrderByEnumName))
                return enumvalues;

            Array values = Enum.GetValues(typeof(ListSortDirection));
            string enumkey = "Enum_ListSortDirection";
            foreach (var item in values)
            {
                enumvalues.Add(new LocalizedEnumWrapperViewModel(new LocalizedEnumWrapper(item.ToString(), "ListSortDirection", enumkey + "." + item.ToString())));
            }
            return new ObservableCollection<LocalizedEnumWrapperViewModel>(enumvalues.OrderBy(i => i.Name));
        }
        private void Add()
        {
            // The display text combines the two currently localized selections, for example
            // "<column> (<direction>)".
            string name = SelectedEnum.Name + " (" + SelectedEnumSortDirection.Name + ")";
            // A column can appear only once. Adding a column that is already present does nothing,
            // even when a different direction is chosen.
            if (!OrderByItems.Any(i => i.Key == SortBy))
            {
                OrderByItems.Add(new SortObject(name, SortBy, SortDirection));
            }
        }
        private void Remove()
        {
            // Removes the first entry with the selected key. Since Add never adds a key twice,
            // this is the selected row for lists built through Add.
            if (OrderByItems.Any(i => i.Key == SelectedValue.Key))
            {
                OrderByItems.Remove(OrderByItems.Where(i => i.Key == SelectedValue.Key).First());
            }
        }
        private void MoveUp()
        {
            // Example: with three rows and the row at index 2 selected, the row moves to index 1.
            // The top row, index 0, stays put.
            if (OrderByItems.Count > 1)
            {
                int index = OrderByItems.IndexOf(SelectedValue);
                if (index > 0)
                {
                    OrderByItems.Move(index, index - 1);
                }
            }
        }
        private void MoveDown()
        {
            if (OrderByItems.Count > 1)
            {
                int index = OrderByItems.IndexOf(SelectedValue);
                // Example: with three rows, a row at index 2 is already last and is not moved.
                if (index < (OrderByItems.Count - 1))
                {
                    OrderByItems.Move(index, index + 1);
                }
            }
        }
        /// <summary>
        /// Restores the combo selections from the saved SortBy and SortDirection, and only when
        /// nothing is selected yet. First() throws if no enum value matches; an empty list is
        /// skipped.
        /// </summary>
        public override void RestoreSettings()
        {
            if (EnumValues != null && EnumValues.Any() && SelectedEnum == null)
            {
                if (!string.IsNullOrEmpty(SortBy))
                {
                    // Assigning SelectedEnum writes its EnumName back into SortBy. That is the
                    // same value here, so SortBy raises no change.
                    SelectedEnum = EnumValues.Where(i => i.EnumName == SortBy).First();
                }
                else
                {
                    // With no saved SortBy, the first entry in alphabetical order is chosen, and
                    // its setter then fills SortBy.
                    SelectedEnum = EnumValues.First();
                }
            }
            if (EnumValuesSortDirection != null && EnumValuesSortDirection.Any() && SelectedEnumSortDirection == null)
            {
                // The match is by the name of the current SortDirection. Assigning the entry
                // writes back the same direction, so SortDirection itself raises no change.
                SelectedEnumSortDirection = EnumValuesSortDirection.Where(i => i.EnumName == SortDirection.ToString()).First();
            }
        }

        public override void UpdateLanguage()
        {
            // The base class refreshes its own texts first; then the pick lists and the criterion
            // names are re-localized.
            base.UpdateLanguage();
            UpdateEnumValues();
        }

        /// <summary>
        /// Attach and Detach add or remove the handler on this view model's own PropertyChanged
        /// event.
        /// </summary>
        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            PropertyChanged += eventHandler;
        }

        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            PropertyChanged -= eventHandler;
        }
    }
}
