/*
 * Groups the ColumnValue entries selected from one table. Either constructor leaves ColumnValues
 * non-null.
 */
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models {
    public class SelectionColumnObject {
        public string TableName { get; set; }
        public List<ColumnValue> ColumnValues { get; set; }

        public SelectionColumnObject() {
            ColumnValues = new List<ColumnValue>();
        }

        public SelectionColumnObject(string tableName, List<ColumnValue> columnValues = null) {
            TableName = tableName;
            // A null argument, including the default, becomes a new empty list.
            if (columnValues == null) {
                ColumnValues = new List<ColumnValue>();
            } else {
                ColumnValues = columnValues;
            }
        }
    }
}
