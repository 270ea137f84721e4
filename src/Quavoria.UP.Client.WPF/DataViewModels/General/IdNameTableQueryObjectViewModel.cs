/*
 * Presents an IdNameTableQueryObject as a selectable list. The constructor wraps each table row in
 * an IdNameTableItemViewModel, exposes the rows through a view sorted by SortBy, and wraps the
 * query parameters. Item_PropertyChanged keeps selection in step by mirroring each item's
 * IsSelected state into both SelectedItems here and the model's IdNameTable.SelectedItems, matched
 * by Id. The SetSelectedItem methods change selection by name, id or position, and RestoreSettings
 * reapplies the model's stored or default selection, with a wildcard or first-item fallback.
 * Activation state also drives the menu and can clear the UseShiftOffset parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Quavoria.UP.Base.Models;
using System.Windows.Data;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class IdNameTableQueryObjectViewModel : QueryObjectViewModel
    {
        private readonly ObservableCollection<IdNameTableItemViewModel> items;
        private readonly ListCollectionView itemsView;
        private readonly ObservableCollection<IdNameTableItemViewModel> selectedItems;
        private readonly ObservableCollection<KeyValueObjectViewModel> parameters;
        private KeyValueObjectViewModel selectedValue;

        /// <summary>
        /// Typed view of the base class's query object; the constructor passes an
        /// IdNameTableQueryObject, so the cast holds for objects built here.
        /// </summary>
        protected IdNameTableQueryObject idNameTableQueryObject => (IdNameTableQueryObject)_queryObject;

        public IdNameTableQueryObjectViewModel(IdNameTableQueryObject idNameTableQueryObject) 
            : base(idNameTableQueryObject)
        {
            items = new ObservableCollection<IdNameTableItemViewModel>(idNameTableQueryObject.IdNameTable.Items
                .Select(item => new IdNameTableItemViewModel(item))
                .ToList());
            // The sort order is taken from SortBy once, when the view is created.
            itemsView = new ListCollectionView(items);
            itemsView.SortDescriptions.Add(new SortDescription(SortBy, ListSortDirection.Ascending));
            selectedItems = new ObservableCollection<IdNameTableItemViewModel>();
            // Subscribing each item makes selection changes flow into the selected-item lists; the
            // handler runs on any property change and re-syncs from IsSelected each time.
            foreach (var item in items)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }
            parameters = new ObservableCollection<KeyValueObjectViewModel>(idNameTableQueryObject.Parameters
                .Select(item => new KeyValueObjectViewModel(item))
                .ToList());
        }

        public IdNameTableData IdNameTable
        {
            get
            {
                return idNameTableQueryObject.IdNameTable;
            }
        }

        public bool MultiSelection
        {
            get { return idNameTableQueryObject.MultiSelection; }
            set
            {
                idNameTableQueryObject.MultiSelection = value;
                OnPropertyChanged("MultiSelection", false);
            }
        }

        public bool ExcludeWildcard
        {
            get { return idNameTableQueryObject.ExcludeWildcard; }
            set
            {
                idNameTableQueryObject.ExcludeWildcard = value;
                OnPropertyChanged("ExcludeWildcard", false);
            }
        }

        public string SortBy
        {
            get { return idNameTableQueryObject.SortBy; }
            set
            {
                idNameTableQueryObject.SortBy = value;
                OnPropertyChanged("SortBy", false);
            }
        }

        public ObservableCollection<IdNameTableItemViewModel> Items => items;
        public ListCollectionView ItemsView => itemsView;
        public ObservableCollection<IdNameTableItemViewModel> SelectedItems => selectedItems;
        public ObservableCollection<KeyValueObjectViewModel> Parameters => parameters;

        public bool IsDropDownOpen
        {
            get { return idNameTableQueryObject.IsDropDownOpen; }
            set
            {
                idNameTableQueryObject.IsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen", false);
            }
        }

        public override bool IsActive
        {
            get { return _queryObject.IsActive; }
            set
            {
                // Activation opens or closes the menu to match. The parameters are then updated
                // with the inverted flag, so deactivation can clear UseShiftOffset.
                if (value == _queryObject.IsActive) return;
                _queryObject.IsActive = value;
                if (value)
                {
                    IsMenuExpanded = true;
                }
                else
                {
                    IsMenuExpanded = false;
                }

                TriggerParametersPropertyChanged(!_queryObject.IsActive);
                OnPropertyChanged("IsActive", false);
            }
        }

        public KeyValueObjectViewModel SelectedValue
        {
            get { return selectedValue; }
            set
            {
                selectedValue = value;
                OnPropertyChanged("SelectedValue", false);
            }
        }

        public bool ParametersVisible
        {
            // True when at least one query parameter exists.
            get => Parameters != null && Parameters.Count > 0;
        }

        /// <summary>
        /// Adds to the selection without clearing other items. With selectFirst true, only the
        /// first item in Items is selected, in source order rather than sorted view order.
        /// Otherwise, each item matching both name and id is selected and made current, so the last
        /// match ends as the view's current item. The defaults, name "" and id -1, match only an
        /// item with exactly those values.
        /// </summary>
        public void SetSelectedItem(string name = "", bool selectFirst = false, int id = -1)
        {
            if (Items.Count > 0)
            {
                foreach (var item in Items)
                {
                    if (item.Name==name && item.Id == id && !selectFirst)
                    {
                        if (!item.IsSelected)
                        {
                            item.IsSelected = true;
                        }
                        ItemsView.MoveCurrentTo(item);
                        continue;
                    }
                    if (item == Items.First() && selectFirst)
                    {
                        if (!item.IsSelected)
                        {
                            item.IsSelected = true;
                        }
                        ItemsView.MoveCurrentTo(item);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Selects every item with this id and leaves other selections as they are.
        /// </summary>
        public void SetSelectedItemById(int id)
        {
            if (Items.Count > 0)
            {
                foreach (var item in Items)
                {
                    if (item.Id == id)
                    {
                        if (!item.IsSelected)
                        {
                            item.IsSelected = true;
                        }
                        ItemsView.MoveCurrentTo(item);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the named items the only selection: matching items are selected and all others
        /// cleared. Returns false and changes nothing when the list is empty or no item has the
        /// name. The view's current item moves only when a match was not already selected.
        /// </summary>
        public bool SetSelectedItem4Callback(string name)
        {
            var isAvailable = false;
            if (Items.Count > 0)
            {
                if (Items.Any(i => i.Name == name) == false)
                {
                    return false;
                }

                isAvailable = true;

                foreach (var item in Items)
                {   
                    if (item.Name == name)
                    {
                        if (!item.IsSelected)
                        {
                            item.IsSelected = true;
                            ItemsView.MoveCurrentTo(item);
                        }
                    }
                    else
                    {
                        if (item.IsSelected is true)
                            item.IsSelected = false;
                    }
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// The same exclusive selection as the name overload, matched by Id instead.
        /// </summary>
        public bool SetSelectedItem4Callback(int id)
        {
            var isAvailable = false;
            if (Items.Count > 0)
            {
                if (Items.Any(i => i.Id == id) == false)
                {
                    return false;
                }

                isAvailable = true;

                foreach (var item in Items)
                {
                    if (item.Id == id)
                    {
                        if (!item.IsSelected)
                        {
                            item.IsSelected = true;
                            ItemsView.MoveCurrentTo(item);
                        }
                    }
                    else
                    {
                        if (item.IsSelected is true)
                            item.IsSelected = false;
                    }
                }
            }

            return isAvailable;
        }

        /// <summary>
        /// Returns the Id of the first item with this name, or -1 when none matches.
        /// </summary>
        public int GetId(string name)
        {
            int id = -1;
            if (Items.Any(i => i.Name == name))
            {
                return Items.Where(i => i.Name == name).First().Id;
            }
            return id;
        }

        /// <summary>
        /// Returns the Name of the first item with this id, or an empty string when none matches.
        /// </summary>
        public string GetName(int id)
        {
            string name = "";
            if (Items.Any(i => i.Id == id))
            {
                return Items.Where(i => i.Id == id).First().Name;
            }
            return name;
        }

        /// <summary>
        /// Reapplies selection in priority order: stored selections first, then default ids if
        /// nothing was stored, then a fallback. The later Count checks read the model list, which
        /// Item_PropertyChanged fills as items become selected, so these steps must run in this
        /// order.
        /// </summary>
        public override void RestoreSettings()
        {
            foreach (var item in IdNameTable.SelectedItems)
            {
                SetSelectedItem(item.Name, false, item.Id);
            }
            if (IdNameTable.SelectedItems.Count == 0 && IdNameTable.DefaultSelectedIds.Count > 0)
            {
                foreach (var id in IdNameTable.DefaultSelectedIds)
                {
                    SetSelectedItemById(id);
                }
            }
            // SetSelectedItem("*") keeps the default id -1, so the wildcard row is found only if
            // its Name is "*" and its Id is -1. Without multi-selection, or with the wildcard
            // excluded, the first item in Items is selected instead.
            if (IdNameTable.SelectedItems.Count == 0 & MultiSelection && !ExcludeWildcard)
            {
                SetSelectedItem("*");
            }
            else  if (IdNameTable.SelectedItems.Count == 0)
                SetSelectedItem(selectFirst: true);

            TriggerParametersPropertyChanged();
        }

        public override void UpdateLanguage()
        {
            base.UpdateLanguage();

            // DisplayName may come from a localized resource, so each item is told to re-read it.
            foreach (var item in Items)
            {
                item.TriggerChangeNotification("DisplayName");
            }
        }

        public void UpdateItemsList()
        {
            // Builds view models only for model rows flagged IsUpdated. A row is added only if its
            // Id is not already listed; existing entries are neither replaced nor removed. Each
            // new view model is subscribed before the Id check.
            var list = new ObservableCollection<IdNameTableItemViewModel>(IdNameTable.Items
                .Where(i => i.IsUpdated)
                .Select(item => new IdNameTableItemViewModel(item))
                .ToList());
            foreach (var item in list)
            {
                item.PropertyChanged += Item_PropertyChanged;
                if (!Items.Any(i => i.Id == item.Id))
                    Items.Add(item);
            }
        }

        // if inactive method is called from outside, we have to reset the parameter value, 
        // to keep the syc between model and viewModel
        private void TriggerParametersPropertyChanged(bool inactive = false)
        {
            // Only the parameter keyed UseShiftOffset is touched. When deactivating with its value
            // true, the value is set to false; in every other case, listeners are told to re-read
            // its IsSelected.
            if (Parameters.Count > 0)
            {
                foreach (var item in Parameters)
                {
                    if (item.Key == "UseShiftOffset")
                    {
                        if (item.ObjectValue.Equals(true) && inactive)
                        {
                            item.ObjectValue = false;
                        }
                        else
                        {
                            item.TriggerPropertyChanged("IsSelected");
                        }
                    }
                }
            }
        }

        public override void AttachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            // Subscribes the handler to this object and to each item present at the time of the
            // call.
            this.PropertyChanged += eventHandler;
            foreach (var item in Items)
            {
                item.PropertyChanged += eventHandler;
            }
        }

        public override void DetachPropertyChangedEventHandler(PropertyChangedEventHandler eventHandler)
        {
            // Unsubscribes from this object and from each item currently in Items.
            this.PropertyChanged -= eventHandler;
            foreach (var item in Items)
            {
                item.PropertyChanged -= eventHandler;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors one item's IsSelected state into both lists, matching by Id so an Id is
            // listed at most once. A deselected item is removed from SelectedItems by reference
            // and from the model list through the first row with the same Id.
            var item = sender as IdNameTableItemViewModel;
            if (item != null)
            {
                if (item.IsSelected)
                {
                    if (!SelectedItems.Any(i => i.Id == item.Id))
                        SelectedItems.Add(item);
                    if (!idNameTableQueryObject.IdNameTable.SelectedItems.Any(i => i.Id == item.Id))
                        idNameTableQueryObject.IdNameTable.SelectedItems.Add(item.IdNameTableItemBase);
                }
                else
                {
                    if (SelectedItems.Any(i => i.Id == item.Id))
                        SelectedItems.Remove(item);
                    if (idNameTableQueryObject.IdNameTable.SelectedItems.Any(i => i.Id == item.Id))
                    {
                        var selectedItem = idNameTableQueryObject.IdNameTable.SelectedItems.Where(i => i.Id == item.Id).First();
                        idNameTableQueryObject.IdNameTable.SelectedItems.Remove(selectedItem);
                    }
                }
            }
        }
    }
}
