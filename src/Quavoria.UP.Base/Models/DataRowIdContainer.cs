/*
 * Describes one data row by pairing column names with integer ids by position, so ColumnNames[i]
 * names IdValues[i]. ContainsValues checks the row against a per-column selection list, where -1
 * stands for any value. Both lists must stay the same length and in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    public class DataRowIdContainer
    {
        public List<string> ColumnNames { get; set; }
        public List<int> IdValues { get; set; }

        public DataRowIdContainer()
        {

        }

        public DataRowIdContainer(List<string> columnNames, List<int> idValues)
        {
            this.ColumnNames = columnNames;
            this.IdValues = idValues;
        }

        /// <summary>
        /// A column that is not in ColumnNames gives IndexOf -1, and the list indexer then throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public int GetValue(string columnName)
        {
            int idx = this.ColumnNames.IndexOf(columnName);
            return this.IdValues[idx];
        }

        /// <summary>
        /// Works as an AND over every column whose list is non-empty, and returns false when all
        /// lists are empty. Example: ColumnNames {A,B} with ids {3,7}. {A:[3], B:[-1]} gives true.
        /// {A:[4], B:[7]} makes A false, so B's match cannot restore true.
        /// </summary>
        public bool ContainsValues(SortedList<string, List<int>> selectedItems)
        {
            bool ret = false;
            int searchCount = 0;
            foreach (var columnName in selectedItems.Keys)
            {
                if (selectedItems[columnName].Count > 0)
                {
                    // Every column key with a non-empty list must exist in ColumnNames, or the
                    // indexer throws.
                    int columnIdx = this.ColumnNames.IndexOf(columnName);
                    int idValue = this.IdValues[columnIdx];

                    // -1 in a selection accepts the row regardless of its id for that column.
                    if (selectedItems[columnName].Contains(-1))
                    {
                        // First search
                        if (searchCount == 0)
                            ret = true;
                        else if (ret == true)
                            ret = true;
                    }
                    else if (selectedItems[columnName].Contains(idValue))
                    {
                        // First search
                        if (searchCount == 0)
                            ret = true;
                        else if (ret == true)
                            ret = true;
                    }
                    else
                    {
                        // A result that becomes false stays false, because the matching branches
                        // only keep an existing true.
                        ret = false;
                    }
                    searchCount++;
                }
            }

            return ret;
        }
    }
}
