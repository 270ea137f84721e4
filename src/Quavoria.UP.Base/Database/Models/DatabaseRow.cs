/*
 * Holds one row as a values array and a list of column names that pair up by position.
 */
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models
{
    public class DatabaseRow
    {
        /// <summary>
        /// The default array holds one null element, not zero elements.
        /// </summary>
        public object[] Values { get; set; } = new object[1];
        public List<string> ColumnNames { get; set; } = new List<string>();

        public DatabaseRow()
        {
        }

        public DatabaseRow(object[] values, List<string> columnNames)
        {
            this.Values = values;
            this.ColumnNames = columnNames;
        }
    }
}
