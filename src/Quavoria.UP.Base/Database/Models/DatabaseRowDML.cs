/*
 * Describes one insert, update or delete for ConvertChangedRows in DataRowExtensions: the target
 * table, the values and column names to write, and the key values and key column names that match
 * the stored row. Inserts leave the key lists empty and deletes leave the value lists empty.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.LangResources;
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models
{
    public class DatabaseRowDML
    {
        public SqlCommandType CommandType { get; set; }
        public string ParentTable { get; set; }
        public List<object> Values { get; set; } = new List<object>();
        public List<string> ColumnNames { get; set; } = new List<string>();
        public List<object> IdValues { get; set; } = new List<object>();
        public List<string> IdColumnNames { get; set; } = new List<string>();
        public DatabaseRowDML()
        {
        }

        /// <summary>
        /// Leaves CommandType at its default value and ParentTable null.
        /// </summary>
        public DatabaseRowDML(List<object> values, List<string> columnNames)
        {
            this.Values = values;
            this.ColumnNames = columnNames;
        }

        public DatabaseRowDML(List<object> values, List<string> columnNames,  SqlCommandType commandType, List<object> idValues, List<string> idColumnNames, string parentTable)
        {
            this.Values = values;
            this.ColumnNames = columnNames;
            this.CommandType = commandType;
            this.IdValues = idValues;
            this.IdColumnNames = idColumnNames;
            this.ParentTable = parentTable;
        }
    }
}
