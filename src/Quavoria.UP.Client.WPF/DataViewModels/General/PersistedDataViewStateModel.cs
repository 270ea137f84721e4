/*
 * Records the saved sort and filter state of one data-view column: its name, whether it is a
 * unique index column, its position and direction in a multi-column sort, and its filter value and
 * flag. Only FilterValue, IsFiltered and IsSorted raise change notifications. ColumnName,
 * UniqueIndexColumn, SortOrder and SortDirection are plain properties.
 */
using System.ComponentModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class PersistedDataViewStateModel : ViewModelBase
    {

        private object? filterValue;
        private bool isFiltered;
        private bool isSorted;

        public PersistedDataViewStateModel()
        {

        }

        /// <summary>
        /// Values are assigned through the property setters, so the null-ignoring rule of
        /// FilterValue applies here too.
        /// </summary>
        public PersistedDataViewStateModel(string columnName, bool uniqueIndexColumn, int sortOrder, bool isSorted,
            ListSortDirection sortDirection, object? filterValue, bool isFiltered)
        {
            ColumnName = columnName;
            UniqueIndexColumn = uniqueIndexColumn;
            SortOrder = sortOrder;
            IsSorted = isSorted;
            SortDirection = sortDirection;
            FilterValue = filterValue;
            IsFiltered = isFiltered;
        }
        public string ColumnName { get; set; }
        public bool UniqueIndexColumn { get; set; }
        public int SortOrder { get; set; }
        public ListSortDirection SortDirection { get; set; }

        public object? FilterValue
        {
            get => filterValue;

            set
            {
                // The non-short-circuit | evaluates both tests. A null value is ignored, so once
                // set FilterValue cannot go back to null through this setter. == on object
                // compares references, not values.
                if (filterValue == value | value == null) return;
                filterValue = value;

                OnPropertyChanged("FilterValue");
            }
        }

        public bool IsFiltered
        {
            get => isFiltered;

            set
            {
                // Equal values return early, so PropertyChanged fires only on a real change.
                if (isFiltered == value) return;
                isFiltered = value;
                OnPropertyChanged("IsFiltered");
            }
        }

        public bool IsSorted
        {
            get => isSorted;

            set
            {
                if (isSorted == value) return;
                isSorted = value;
                OnPropertyChanged("IsSorted");
            }
        }
    }
}
