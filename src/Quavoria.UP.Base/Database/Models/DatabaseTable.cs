/*
 * Table metadata with its columns, indexes and reference relationships, plus methods that derive
 * per-column flags from them. LoadColumnState needs Indexes filled, and GetTableReferencedToColumn
 * needs Relationships filled. IsUniqueIndexColumn and IsPrimaryKeyColumn only read the stored
 * flags, so they need LoadColumnState to have run. Each of the two loaders rewrites the flags of
 * every column on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Database.Models {
    public class DatabaseTable {
        public string TableName { get; set; }
        public string Owner { get; set; }
        public int Rows { get; set; }
        public string Database { get; set; }
        public bool IsValidTable { get; set; }
        public List<TableRelationship> Relationships { get; set; }
        public List<DatabaseColumn> Columns { get; set; }
        public List<DatabaseIndex> Indexes { get; set; }

        public DatabaseTable() {
            Relationships = new List<TableRelationship>();
            Columns = new List<DatabaseColumn>();
        }

        public DatabaseTable(string tableName) {
            TableName = tableName;
            Relationships = new List<TableRelationship>();
            Columns = new List<DatabaseColumn>();
            Indexes = new List<DatabaseIndex>();
        }

        public DatabaseTable(string tableName, string owner, int rows, string database) {
            TableName = tableName;
            Owner = owner;
            Rows = rows;
            Database = database;
            Relationships = new List<TableRelationship>();
            Columns = new List<DatabaseColumn>();
            Indexes = new List<DatabaseIndex>();
        }

        public DatabaseTable(string tableName, List<TableRelationship> relationships, List<DatabaseColumn> columns, List<DatabaseIndex> indexes) {
            TableName = tableName;
            Relationships = relationships;
            Columns = columns;
            Indexes = indexes;
        }

        /// <summary>
        /// Index columns are matched to table columns by reference through List.Contains, because
        /// DatabaseColumn does not override Equals. An index built from separate column objects
        /// with the same names therefore leaves every column flagged as unindexed.
        /// </summary>
        public void LoadColumnState() {
            foreach(var col in Columns) {
                /* unique properties*/
                if ((Indexes.Any(i => i.IsUnique && !i.IsPrimaryKey && i.Columns.Contains(col))) || (Indexes.Any(i => i.IsUnique && i.IsPrimaryKey && i.Columns.Count>1 && i.Columns.Contains(col)))) {
                    col.IsUniqueIndexColumn = true;
                } else {
                    col.IsUniqueIndexColumn = false;
                }
                // Only a single-column primary key sets this flag; composite keys were handled as
                // unique above.
                if (Indexes.Any(i => i.IsPrimaryKey && i.Columns.Count==1 && i.Columns.Contains(col))) {
                    col.IsPrimaryKeyColumn = true;
                } else {
                    col.IsPrimaryKeyColumn = false;
                }
                // Any index at all, unique or not, counts as indexed here.
                if (!Indexes.Any(i => i.Columns.Contains(col))) {
                    col.IsNonIndexedColumn = true;
                } else {
                    col.IsNonIndexedColumn = false;
                }
            }
        }

        /// <summary>
        /// Matches relationships by ColumnName alone; the relationship's TableName is not checked.
        /// </summary>
        public void GetTableReferencedToColumn() {
            foreach(var col in Columns) {
                if(Relationships.Any(i=>i.ColumnName==col.ColumnName)) {
                    col.IsReferenced2Table = true;
                }else {
                    col.IsReferenced2Table = false;
                }
            }
        }

        /// <summary>
        /// Returns the first index in list order that covers the column, or null if none does. A
        /// column in several indexes yields only the first one.
        /// </summary>
        public DatabaseIndex GetIndexByColumn(string column) {
            if (Indexes.Any(i => i.ContainsColumn(column))) {
                return Indexes.Where(i => i.ContainsColumn(column)).First();
            }
            return null;
        }

        /// <summary>
        /// Reads the flag stored by LoadColumnState rather than recomputing it. An unknown name
        /// gives false, and Single throws if two columns share the name.
        /// </summary>
        public bool IsUniqueIndexColumn(string columnName) {
            if (Columns.Any(i => i.ColumnName == columnName)) {
                if (Columns.Where(i => i.ColumnName == columnName).Single().IsUniqueIndexColumn) {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same lookup as IsUniqueIndexColumn, applied to the primary-key flag.
        /// </summary>
        public bool IsPrimaryKeyColumn(string columnName) {
            if (Columns.Any(i => i.ColumnName == columnName)) {
                if (Columns.Where(i => i.ColumnName == columnName).Single().IsPrimaryKeyColumn) {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
