/*
 * Keeps the per-column state models of one data view and turns them into SQL fragments. Sort,
 * Filter and the lookup methods search Collection by ColumnName. IndexList is a sorted, name-keyed
 * index filled by the collection constructor and by Add. Sort updates one column and returns the
 * ordering clause for every sorted column. Filter updates one column's flag and returns a
 * condition over every filtered column, using values from an IdNameTableCollection.
 * TransferIdNameTableCollectionToDataRow copies selected query values into the models and packs
 * the non-null filter values into a DatabaseRow.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class PersistedDataViewStateModelCollection : ViewModelBase
    {
        public ObservableCollection<PersistedDataViewStateModel> Collection { get; set; } =
            new ObservableCollection<PersistedDataViewStateModel>();

        /// <summary>
        /// SortedList keeps its keys ordered and rejects duplicate keys.
        /// </summary>
        public SortedList<string, PersistedDataViewStateModel> IndexList { get; } =
            new SortedList<string, PersistedDataViewStateModel>();

        public PersistedDataViewStateModelCollection()
        {
        }

        public PersistedDataViewStateModelCollection(ObservableCollection<PersistedDataViewStateModel> collection)
        {
            Collection = collection;
            foreach (PersistedDataViewStateModel item in Collection)
            {
                // Add throws for a repeated ColumnName, so two models with the same name make this
                // constructor fail.
                IndexList.Add(item.ColumnName, item);
            }
        }

        /// <summary>
        /// The columnname to get the model from. 
        /// If the model does not exist nothing will be changed and an empty string is returned. 
        /// The model will get the next sortorder. 
        /// Unless clearSorting is set, all models that had set isSorted as true prior will not be changed. 
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="sortDirection"></param>
        /// <param name="clearSorting"></param>
        /// <returns></returns>
        public string Sort(string columnName, ListSortDirection sortDirection, bool clearSorting = false)
        {
            if (Collection.Any(i => i.ColumnName == columnName))
            {
                // Only the first model with this name is changed. Lookups here always go through
                // Collection, not IndexList.
                var checkedModel = Collection.Where(i => i.ColumnName == columnName).First();


                if (clearSorting)
                {
                    // ColumnName was Sorted but not anymore -> Move Items that were sorted prior back.
                    if (checkedModel.IsSorted)
                    {
                        // The old position is captured before it is reset. Example: with A=1, B=2
                        // and C=3 sorted, clearing B sets B to 0 and moves C from 3 to 2, so the
                        // orders stay 1, 2 with no gap.
                        int checkedSortOrder = checkedModel.SortOrder;

                        checkedModel.IsSorted = false;
                        checkedModel.SortOrder = 0;
                        foreach (PersistedDataViewStateModel i in Collection.Where(i =>
                                     i.IsSorted & i.SortOrder > checkedSortOrder))
                        {
                            i.SortOrder -= 1;
                        }
                    }
                }

                else
                {
                    // ColumnName was already Sorted and will only be sortedDirection change
                    if (checkedModel.IsSorted & checkedModel.SortDirection != sortDirection)
                    {
                        // Only the direction changes, and the column keeps its place in the sort
                        // sequence.
                        checkedModel.SortDirection = sortDirection;
                    }
                    // Not sorted in this direction yet -> becomes the last sort column
                    else
                    {
                        // Max covers all models, including unsorted ones left at 0. A column
                        // already sorted in the same direction also lands here and moves to the
                        // end: with A=1 and B=2 both ascending, sorting A ascending again gives
                        // A=3.
                        int maxSortOrder = Collection.Max(i => i.SortOrder);
                        checkedModel.SortDirection = sortDirection;
                        checkedModel.SortOrder = maxSortOrder + 1;
                        checkedModel.IsSorted = true;
                    }
                }
            }
            else
            {
                return "";
            }

            // SQL String concatenation
            string sorted = "";
            // Ordering by SortOrder gives the sort priority. OrderBy is stable, so equal orders
            // keep their Collection order.
            IOrderedEnumerable<PersistedDataViewStateModel> orderedList = Collection
                .Where(i => i.IsSorted).OrderBy(i => i.SortOrder);

            foreach (PersistedDataViewStateModel i in orderedList)
            {
                // Each pass re-runs the ordered query for Last(), and only the final column gets
                // no trailing comma. Example: A ascending at order 1 and C descending at order 2
                // give "A ASC,C DESC".
                if (!i.Equals(orderedList.Last()))
                {
                    sorted += i.ColumnName + (i.SortDirection == ListSortDirection.Ascending ? " ASC" : " DESC") + ",";
                }
                else
                {
                    sorted += i.ColumnName + (i.SortDirection == ListSortDirection.Ascending ? " ASC" : " DESC");
                }

            }

            // Empty when no column is sorted, for example after clearing the only sorted column.
            return sorted;
        }

        /// <summary>
        /// Takes all Models. If the name exists then the value will be set to the idNameTable Values. 
        /// Clear Filtering retains the value and only sets the IsFiltered to false. 
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="idNameTableCollection"></param>
        /// <param name="clearFiltering"></param>
        /// <returns></returns>
        public string Filter(string columnName, IdNameTableCollection idNameTableCollection, bool clearFiltering = false)
        {
            // an IdNameTableCollection is given with all columnNames
            // this method first checks if the name is already there
            // and if so then sets IsFiltered = true
            // else an empty string is returned.
            // when clearFiltering = true, IsFiltered will be set false for that name.

            if (Collection.Any(i => i.ColumnName == columnName))
            {
                // Only IsFiltered changes here. FilterValue is rebuilt below for columns backed by
                // a query object and otherwise kept as stored.
                PersistedDataViewStateModel model = Collection.Where(i => i.ColumnName == columnName).First();

                if (clearFiltering)
                {
                    if (model.IsFiltered)
                    {
                        model.IsFiltered = false;
                    }
                }
                else
                {
                    model.IsFiltered = true;
                }
            }
            else
            {
                return "";
            }

            // SQLite filterstring



            string filterstring = "";
            // Deferred query: each Last() call below evaluates it again against the current
            // IsFiltered flags.
            IEnumerable<PersistedDataViewStateModel> filteredList = Collection.Where(i => i.IsFiltered);

            foreach (PersistedDataViewStateModel item in filteredList)
            {
                // Test if QueryObject exists
                if (idNameTableCollection.QueryObjects.Any(i => i.QueryKey == item.ColumnName))
                {
                    // if QuerObject Exists then test if has ALL Selected
                    var queryObjectIdNameTable = idNameTableCollection.QueryObjects.Where(i => i.QueryKey == item.ColumnName).First() as IdNameTableQueryObject;
                    // A query object with no selection adds nothing; an " AND " left at the end
                    // is trimmed before returning.
                    if (queryObjectIdNameTable.IdNameTable.SelectedItems.Count > 0)
                    {
                        // Resets the value before appending. Each += reads the growing string back
                        // through the getter, and the setter accepts it because it is not null.
                        item.FilterValue = "";

                        // A selected "*" item makes every item except "*" be listed, not only the
                        // selected ones.
                        if (queryObjectIdNameTable.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                        {
                            List<IdNameTableItem> itemCopy = queryObjectIdNameTable.IdNameTable.Items.Where(i => i.Name != "*").ToList();
                            foreach (IdNameTableItem idNameTableItem in itemCopy)
                            {
                                if (!idNameTableItem.Equals(itemCopy.Last()))
                                {
                                    // Single quotes in the id are doubled, the SQL escape for a
                                    // quote inside a string literal. Example: ids 1 and 2 on
                                    // column Site give Site = '1' OR Site = '2'.
                                    item.FilterValue += item.ColumnName + " = '" + idNameTableItem.Id.ToString().Replace("'", "''") +
                                                        "' OR ";
                                }
                                else
                                {
                                    item.FilterValue += item.ColumnName + " = '" + idNameTableItem.Id.ToString().Replace("'", "''") +
                                                        "'";
                                }
                            }
                        }
                        else
                        {
                            foreach (IdNameTableItem idNameTableItem in queryObjectIdNameTable.IdNameTable.SelectedItems)
                            {
                                if (!idNameTableItem.Equals(queryObjectIdNameTable.IdNameTable.SelectedItems.Last()))
                                {
                                    item.FilterValue += item.ColumnName + " = '" + idNameTableItem.Id.ToString().Replace("'", "''") +
                                                        "' OR ";
                                }
                                else
                                {
                                    item.FilterValue += item.ColumnName + " = '" + idNameTableItem.Id.ToString().Replace("'", "''") +
                                                        "'";
                                }
                            }
                        }

                        // Each column's OR list is wrapped in parentheses so the AND joins whole
                        // columns, for example (Site = '1' OR Site = '2') AND Shift = 'A'.
                        if (!item.Equals(filteredList.Last()))
                        {
                            filterstring += "(" + item.FilterValue + ") AND ";
                        }
                        else
                        {
                            filterstring += "(" + item.FilterValue + ")";
                        }
                    }
                }
                else if (!item.Equals(filteredList.Last()))
                {
                    filterstring += item.ColumnName + " = '" + item.FilterValue?.ToString().Replace("'", "''") + "' AND ";
                }
                else
                {
                    filterstring += item.ColumnName + " = '" + item.FilterValue?.ToString().Replace("'", "''") + "'";
                }
            }

            if (filterstring.EndsWith(" AND "))
            {
                // At most one trailing separator can remain, because skipped columns append
                // nothing.
                filterstring = filterstring.Substring(0, filterstring.Length - " AND ".Length);
            }

            // Empty when no column is filtered or none of them added a condition.
            return filterstring;
        }

        public bool ContainsKey(string columnName)
        {
            // Searches Collection, not IndexList.
            if (Collection.Any(i => i.ColumnName == columnName))
            {
                return true;
            }

            return false;
        }

        public void Add(PersistedDataViewStateModel model)
        {
            // Collection and IndexList are checked separately, so a model missing from only one of
            // them is added there. A repeated name leaves the existing model in place.
            if (!Collection.Any(i => i.ColumnName == model.ColumnName))
            {
                Collection.Add(model);
            }

            if (!IndexList.Any(i => i.Key == model.ColumnName))
            {
                IndexList.Add(model.ColumnName, model);
            }
        }

        public void SetFilterValue(string columnName, object value)
        {
            // The value goes through the FilterValue setter, so a null value is ignored. An
            // unknown column is skipped without error.
            if (Collection.Any(i => i.ColumnName == columnName))
            {
                Collection.Where(i => i.ColumnName == columnName).First().FilterValue = value;
            }
        }

        public object? GetFilterValue(string columnName)
        {
            if (Collection.Any(i => i.ColumnName == columnName))
            {
                // Returns null both for an unknown column and for a column that has no filter
                // value.
                return Collection.Where(i => i.ColumnName == columnName).First().FilterValue;
            }

            return null;

        }

        public DatabaseRow TransferIdNameTableCollectionToDataRow(IdNameTableCollection idNameTableCollection, string singleColumn = null!)
        {
            // Unique index columns are always left out. A null or empty singleColumn keeps all
            // remaining columns, and any other value narrows them to that one column.
            IEnumerable<PersistedDataViewStateModel> removeUnique = Collection.Where(i => !i.UniqueIndexColumn);

            if (!string.IsNullOrEmpty(singleColumn))
            {
                removeUnique = removeUnique.Where(i => i.ColumnName == singleColumn).ToList();
            }

            foreach (PersistedDataViewStateModel persistedDataViewStateModel in removeUnique)
            {
                // Columns without a matching query object keep their stored FilterValue. A null
                // selected value is ignored by the setter.
                if (idNameTableCollection.ContainsQueryObject(persistedDataViewStateModel.ColumnName))
                {
                    persistedDataViewStateModel.FilterValue =
                        idNameTableCollection.GetQueryObjectByKey(persistedDataViewStateModel.ColumnName)
                            .GetSelectedValue();
                }
            }
            // Models whose FilterValue is still null are dropped, so the row holds only columns
            // that have a value.
            var filteredFilterValues = removeUnique.Where(i => i.FilterValue != null);
            object?[] dataRowArray = new object?[filteredFilterValues.Count()];
            List<string> dataRowKeyList = new List<string>();

            int count = 0;
            foreach (PersistedDataViewStateModel model in filteredFilterValues)
            {
                // Values and keys are filled at the same position, so value n pairs with key n.
                // Example: Site='1', plus Shift with a null value and no query object, give values
                // ['1'] and keys ['Site'].
                dataRowArray[count] = model.FilterValue;
                dataRowKeyList.Add(model.ColumnName);
                count++;
            }
            return new DatabaseRow(dataRowArray, dataRowKeyList);
        }
    }
}
