/*
 * Wraps one IdNameTableItem row for binding. Each data property reads and writes the wrapped model
 * directly, and every real change is also recorded in EditedColumns, keyed by property name, as a
 * value already formatted as literal text. Setters follow one order: they ignore an unchanged
 * value, write the model, record the edit, and then raise the change notification. IsSelected and
 * IsFiltered are presentation state kept only in this object and never recorded as edits.
 * SetPresentationPropertyNoChangeNotification and TriggerChangeNotification let an owning view
 * model set that state without notifying, or raise notifications on demand.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Globalization;
using System.Reflection;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class IdNameTableItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The row passed to the constructor; setters change it in place, so any holder of the same
        /// row object sees edits immediately.
        /// </summary>
        public readonly IdNameTableItem IdNameTableItemBase;

        private bool isSelected;
        private bool _isFiltered;
        /// <summary>
        /// Pending edits keyed by column name, each holding the formatted value of the latest
        /// change to that column; editing a column again overwrites its entry rather than adding
        /// another.
        /// </summary>
        private SortedList<string, object> editedColumns = new SortedList<string, object>();

        public IdNameTableItemViewModel(IdNameTableItem idNameTableItemBase)
        {
            // A null row is rejected here, since every property reads through it.
            IdNameTableItemBase = idNameTableItemBase ?? throw new ArgumentNullException(nameof(idNameTableItemBase));
        }

        public int Id
        {
            get { return IdNameTableItemBase.Id; }
            set
            {
                // The early return keeps an unchanged value from being recorded as an edit or
                // raising a notification; every data setter below uses the same guard.
                if (value == IdNameTableItemBase.Id) return;
                IdNameTableItemBase.Id = value;
                AddEditedColumn("Id", value);
                OnPropertyChanged("Id", false);
            }
        }

        public string Name
        {
            get { return IdNameTableItemBase.Name; }
            set
            {
                if (value == IdNameTableItemBase.Name) return;
                IdNameTableItemBase.Name = value;
                AddEditedColumn("Name", value);
                OnPropertyChanged("Name", false);
            }
        }

        public bool IsAvailable
        {
            get { return IdNameTableItemBase.IsAvailable; }
            set
            {
                if (value == IdNameTableItemBase.IsAvailable) return;
                IdNameTableItemBase.IsAvailable = value;
                AddEditedColumn("IsAvailable", value);
                OnPropertyChanged("IsAvailable", false);
            }
        }

        public bool IsEnabled
        {
            get { return IdNameTableItemBase.IsEnabled; }
            set
            {
                if (value == IdNameTableItemBase.IsEnabled) return;
                IdNameTableItemBase.IsEnabled = value;
                AddEditedColumn("IsEnabled", value);
                OnPropertyChanged("IsEnabled", false);
            }
        }

        public string ResourceKey
        {
            get { return IdNameTableItemBase.ResourceKey; }
            set
            {
                if (value == IdNameTableItemBase.ResourceKey) return;
                IdNameTableItemBase.ResourceKey = value;
                AddEditedColumn("ResourceKey", value);
                OnPropertyChanged("ResourceKey", false);
            }
        }

        public override string DisplayName
        {
            get
            {
                // A missing key or the key "*" falls back to the raw Name; any other key is looked
                // up through Utility.GetLocalizedString, so the result depends on the current
                // language.
                if (string.IsNullOrEmpty(IdNameTableItemBase.ResourceKey) || IdNameTableItemBase.ResourceKey == "*")
                {
                    return Name;
                }
                return  Utility.GetLocalizedString(IdNameTableItemBase.ResourceKey);

            }
        }

        public string ParentObject
        {
            get { return IdNameTableItemBase.ParentObject; }
            set
            {
                if (value == IdNameTableItemBase.ParentObject) return;
                IdNameTableItemBase.ParentObject = value;
                AddEditedColumn("ParentObject", value);
                OnPropertyChanged("ParentObject", false);
            }
        }

        public int FilterId
        {
            get { return IdNameTableItemBase.FilterId; }
            set
            {
                if (value == IdNameTableItemBase.FilterId) return;
                IdNameTableItemBase.FilterId = value;
                AddEditedColumn("FilterId", value);
                OnPropertyChanged("FilterId", false);
            }
        }

        public object AddInfo
        {
            get { return IdNameTableItemBase.AddInfo; }
            set
            {
                // For this object-typed property the comparison is by reference, so an equal but
                // distinct boxed value still counts as a change; the value is recorded in
                // EditedColumns unformatted.
                if (value == IdNameTableItemBase.AddInfo) return;
                IdNameTableItemBase.AddInfo = value;
                AddEditedColumn("AddInfo", value);
                OnPropertyChanged("AddInfo", false);
            }
        }

        public string FilterName
        {
            get { return IdNameTableItemBase.FilterName; }
            set
            {
                if (value == IdNameTableItemBase.FilterName) return;
                IdNameTableItemBase.FilterName = value;
                AddEditedColumn("FilterName", value);
                OnPropertyChanged("FilterName", false);
            }
        }

        public SortedList<string, object> EditedColumns
        {
            get
            {
                return editedColumns;
            }
            set
            {
                // Replacing the list swaps the whole set of recorded edits, and later edits go
                // into the new list.
                if (value == editedColumns) return;
                editedColumns = value;
                OnPropertyChanged("EditedColumns", false);
            }
        }

        #region Presentation Properties

        /// <summary>
        /// Neither written to the model nor recorded in EditedColumns; the owning query view model
        /// listens for this notification to maintain its selection lists.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected;}
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged("IsSelected", false);
            }
        }

        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                if (value == _isFiltered) return;
                _isFiltered = value;
                OnPropertyChanged("IsFiltered", false);
            }
        }

        #endregion

        /// <summary>
        /// Sets IsSelected or IsFiltered without raising PropertyChanged, so listeners such as the
        /// owner's selection handler are not told. Any other property name is ignored, and the
        /// value must unbox to bool or the cast throws.
        /// </summary>
        public void SetPresentationPropertyNoChangeNotification(string property, object value)
        {
            switch (property)
            {
                case "IsSelected":
                    isSelected = (bool)value;
                    return;
                case "IsFiltered":
                    _isFiltered = (bool)value;
                    return;
            }
        }

        /// <summary>
        /// Raises a notification for any name, including computed ones such as DisplayName that
        /// have no setter.
        /// </summary>
        public void TriggerChangeNotification(string property)
        {
            OnPropertyChanged(property, false);
        }

        /// <summary>
        /// Formats the value according to the declared type of the property with this name, found
        /// by reflection, so columnName must be a public property of this class. Strings become
        /// quoted text, booleans "1" or "0", and DateTime becomes the text NULL for
        /// DateTime.MinValue or otherwise a quoted US-English short date; any other type is stored
        /// as given. Example: setting Name to O'Brien stores 'O''Brien', and setting IsEnabled to
        /// false stores "0".
        /// </summary>
        private void AddEditedColumn(string columnName, object value)
        {
            // The first edit of a column adds an entry; the block after this one repeats the same
            // formatting but overwrites the existing entry.
            if (!EditedColumns.ContainsKey(columnName))
            {
                var info = this.GetType().GetProperty(columnName);
                if (info.PropertyType.Name == "String")
                {
                    // Text is wrapped in single quotes; quotes inside the value are
                    // doubled, and null becomes ''.
                    EditedColumns.Add(columnName, "'" + value?.ToString().Replace("'", "''") + "'");
                    return;
                }
                if (info.PropertyType.Name == "Boolean")
                {
                    if ((bool)value)
                    {
                        EditedColumns.Add(columnName, "1");
                        return;
                    }
                    else
                    {
                        EditedColumns.Add(columnName, "0");
                        return;
                    }
                }
                if (info.PropertyType.Name == "DateTime")
                {
                    DateTime myValue = Convert.ToDateTime(value);
                    if (myValue == DateTime.MinValue)
                    {
                        // Uses the indexer rather than Add; the indexer also inserts when the key
                        // is absent.
                        EditedColumns[columnName] = "NULL";
                        return;
                    }
                    EditedColumns.Add(columnName, "'" + myValue.ToString("d", new CultureInfo("en-US")) + "'");
                    return;
                }
                EditedColumns.Add(columnName, value);
                return;
            }
            // The column was already recorded, so the same formatting rules apply and the result
            // replaces the earlier value; only the latest edit is kept.
            var propertyInfo = this.GetType().GetProperty(columnName);
            if (propertyInfo.PropertyType.Name == "String")
            {
                EditedColumns[columnName] = "'" + value?.ToString().Replace("'", "''") + "'";
                return;
            }
            if (propertyInfo.PropertyType.Name == "Boolean")
            {
                if ((bool)value)
                {
                    EditedColumns[columnName] = "1";
                    return;
                }
                else
                {
                    EditedColumns[columnName] = "0";
                    return;
                }
            }
            if (propertyInfo.PropertyType.Name == "DateTime")
            {
                DateTime myValue = Convert.ToDateTime(value);
                if (myValue == DateTime.MinValue)
                {
                    EditedColumns[columnName] = "NULL";
                    return;
                }
                EditedColumns[columnName] = "'" + myValue.ToString("d", new CultureInfo("en-US")) + "'";
                return;
            }
            // Int32 properties such as Id and FilterId, and the object-typed AddInfo, match none
            // of the checks above, so the raw value is kept.
            EditedColumns[columnName] = value;

        }
    }
}
