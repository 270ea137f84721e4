/*
 * Index metadata: the owning table, name, type, primary-key and unique flags, and the columns the
 * index covers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Database.Models {
    public class DatabaseIndex {
        public string TableName { get; set; }
        public string IndexName { get; set; }
        public string IndexType { get; set; }
        public List<DatabaseColumn> Columns { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsUnique { get; set; }

        public DatabaseIndex() {
            Columns = new List<DatabaseColumn>();
        }

        public DatabaseIndex(string tableName, string indexName, string indexType, bool isPrimaryKey,bool isUnique,List<DatabaseColumn> columns) {
            IndexName = indexName;
            TableName = tableName;
            IndexType = indexType;
            IsPrimaryKey = isPrimaryKey;
            IsUnique = isUnique;
            Columns = columns;
        }

        /// <summary>
        /// Matches by ColumnName with case-sensitive equality. DatabaseTable.LoadColumnState, by
        /// contrast, matches column instances by reference.
        /// </summary>
        public bool ContainsColumn(string column) {
            if (Columns.Any(i=>i.ColumnName==column)) {
                return true;
            }
            return false;
        }
    }
}
