/*
 * Describes one column reference in a selection: the owning table, the column, an optional alias,
 * value and aggregate function, and an Ignore flag.
 */
namespace Quavoria.UP.Base.Database.Models {
    public class ColumnValue {
        public string ParentTable { get; set; }
        public string ColumnName { get; set; }
        public string AliasName { get; set; }
        public object Value { get; set; }
        public string AggregateFunction { get; set; }
        public bool Ignore { get; set; }

        public ColumnValue() {

        }

        /// <summary>
        /// Leaves AliasName, Value and AggregateFunction null. Ignore defaults to false.
        /// </summary>
        public ColumnValue(string parentTable,string columnName, bool ignore=false) {
            ParentTable = parentTable;
            ColumnName = columnName;
            Ignore = ignore;
        }

        public ColumnValue(string parentTable, string columnName, string aliasName, object value = null, string aggregateFunction = null, bool ignore = false) {
            ParentTable = parentTable;
            ColumnName = columnName;
            AliasName = aliasName;
            Value = value;
            AggregateFunction = aggregateFunction;
            Ignore = ignore;
        }
    }
}
