using Quavoria.UP.Base.Database.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quavoria.UP.Base.Database
{
    /// <summary>
    /// static methods for a data table
    /// </summary>
    public static class DataRowExtensions
    {
        /// <summary>
        /// Return true if cell value in a DataRow has changed
        /// </summary>
        /// <param name="row">current DataRow</param>
        /// <param name="col">current DataColumn</param>
        /// <returns>true or false</returns>
        private static bool hasCellChanged(DataRow row, DataColumn col)
        {
            // A row without an Original version is newly added, so every column counts as changed.
            if (!row.HasVersion(System.Data.DataRowVersion.Original))
            {
                return true;
            }

            // A deleted row has no Current version, so none of its columns count as changed.
            if (!row.HasVersion(System.Data.DataRowVersion.Current))
            {
                return false;
            }

            object oldValue = row[col, System.Data.DataRowVersion.Original];
            object newValue = row[col, System.Data.DataRowVersion.Current];

            if (oldValue == System.DBNull.Value && newValue == System.DBNull.Value)
            {
                return false;
            }

            // Two non-null values are compared with Equals on their boxed values, so 1 and 1.0 of
            // different types count as a change.
            return oldValue == System.DBNull.Value || newValue == System.DBNull.Value || !oldValue.Equals(newValue);
        }

        /// <summary>
        /// Get Collumns which changed their value
        /// </summary>
        /// <param name="row">current DataRow</param>
        /// <returns>IEnumerable of DataColumns</returns>
        public static IEnumerable<DataColumn> GetChangedColumns(this DataRow row)
        {
            // Evaluated lazily; the row versions are read when the result is enumerated, not when
            // this is called.
            return row.Table.Columns.Cast<DataColumn>().Where(col => hasCellChanged(row, col));
        }

        /// <summary>
        /// Get Collumns, which contains changed value
        /// </summary>
        /// <param name="rows">current IEnumerable of DataRows</param>
        /// <returns>IEnumerable of DataColumns</returns>
        public static IEnumerable<DataColumn> GetChangedColumns(this IEnumerable<DataRow> rows)
        {
            // Union of changed columns across the rows, with each column listed once.
            return rows.SelectMany(row => row.GetChangedColumns()).Distinct();
        }

        /// <summary>
        /// Get Collumns, which contains changed value
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>IEnumerable of DataColumns</returns>
        public static IEnumerable<DataColumn> GetChangedColumns(this DataTable table)
        {
           // GetChanges returns null when nothing changed, and this then yields no columns.
           return (table.GetChanges()?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>()).GetChangedColumns();
        }

        /// <summary>
        /// Get all columns of a DataTable, which are marked as unique
        /// </summary>
        /// <param name="table">actual DataTable</param>
        /// <returns>List<string> containing the names of the unique columns of the actual DataTable</returns>
        public static List<string> GetUnqiueColumns(this DataTable table)
        {
            List<string> UniqueColumns = new List<string>();
            foreach (DataColumn col in table.Columns)
            {
                if (col.ExtendedProperties.Count > 0)
                {
                    bool isPrimaryKey = false;
                    IDictionaryEnumerator enumerator = col.ExtendedProperties.GetEnumerator();
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        DictionaryEntry entry = enumerator.Entry;
                        if (entry.Key.ToString() == "IsPrimaryKeyColumn")
                        {
                            if ((bool)enumerator.Value == true)
                            {
                                isPrimaryKey = true;
                            }
                        }
                    }
                    // The identity check runs after the primary key check so that an identity flag
                    // always overrides the primary key flag.
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        DictionaryEntry entry = enumerator.Entry;
                        if (entry.Key.ToString() == "IsIdentity")
                        {
                            if ((bool)enumerator.Value == true)
                            {
                                isPrimaryKey = false;
                            }
                        }
                    }
                    if (isPrimaryKey)
                    {
                        UniqueColumns.Add(col.ColumnName);
                    }
                }
            }

            // An identity primary key is never used, so a table keyed only by identity falls back
            // to unique index columns or to an empty list.
            if (UniqueColumns.Count == 0)
            {
                foreach (DataColumn col in table.Columns)
                {
                    if (col.ExtendedProperties.Count > 0)
                    {
                        IDictionaryEnumerator enumerator = col.ExtendedProperties.GetEnumerator();
                        enumerator.Reset();
                        while (enumerator.MoveNext())
                        {
                            DictionaryEntry entry = enumerator.Entry;
                            if (entry.Key.ToString() == "IsUniqueIndexColumn")
                            {
                                if ((bool)enumerator.Value == true)
                                {
                                    UniqueColumns.Add(col.ColumnName);
                                }
                            }
                        }
                    }
                }

            }
            return UniqueColumns;
        }

        /// <summary>
        /// Get all columns of a DataTable, which are marked as refferenced tables
        /// </summary>
        /// <param name="table">actual DataTable</param>
        /// <returns>List<string> containing the names of the referenced columns of the actual DataTable</returns>
        public static List<string> GetReferencedColumns(this DataTable table)
        {
            List<string> refColumns = new List<string>();
            foreach (DataColumn col in table.Columns)
            {
                if (col.ExtendedProperties.Count > 0)
                {
                    IDictionaryEnumerator enumerator = col.ExtendedProperties.GetEnumerator();
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        DictionaryEntry entry = enumerator.Entry;
                        if (entry.Key.ToString() == "Referenced2Table")
                        {
                            if ((bool)enumerator.Value == true)
                            {
                                refColumns.Add(col.ColumnName);
                            }
                        }
                    }
                }
            }

            return refColumns;
        }

        /// <summary>
        /// Get all columns of a DataTable, which are not identity columns
        /// </summary>
        /// <param name="table">actual DataTable</param>
        /// <returns>List<string> containing the names of the non-identity columns of the actual DataTable</returns>
        public static List<string> GetNonIdentityColumns(this DataTable table, bool useOriginalColumnName = true)
        {
            List<string> nonIdentityColumns = new List<string>();
            foreach (DataColumn col in table.Columns)
            {
                if (col.ExtendedProperties.Count > 0)
                {
                    IDictionaryEnumerator enumerator = col.ExtendedProperties.GetEnumerator();
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        DictionaryEntry entry = enumerator.Entry;
                        if (entry.Key.ToString() == "IsIdentity")
                        {
                            if ((bool)enumerator.Value == false)
                            {
                                if (useOriginalColumnName && (col.ColumnName.Contains('-')))
                                {
                                    nonIdentityColumns.Add(col.ColumnName.Split('-')[1]);
                                }
                                else
                                {
                                    nonIdentityColumns.Add(col.ColumnName);
                                }
                            }
                        }
                    }
                }
            }

            return nonIdentityColumns;
        }

        /// <summary>
        /// Get the original name of the DataTable as injected by the DbManager
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>the original name of the passed DataTable, if the original name is not found, the datatable name is returned</returns>
        public static string GetTableName(this DataTable table)
        {
            string tableName = table.TableName;
            foreach (DataColumn col in table.Columns)
            {
                if (col.ExtendedProperties.Count > 0)
                {
                    IDictionaryEnumerator enumerator = col.ExtendedProperties.GetEnumerator();
                    enumerator.Reset();
                    while (enumerator.MoveNext())
                    {
                        DictionaryEntry entry = enumerator.Entry;
                        if (entry.Key.ToString() == "TableName")
                        {
                            tableName = enumerator.Value.ToString();
                        }
                    }
                }
            }
            return tableName;
        }

        /// <summary>
        /// Convert a modified DataTable to Sql
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>List<DatabaseRowDML> containing all information needed to update rows in the database; if the tables has no constraints that could be used for rowmatching, an empty list is returned</returns>
        public static List<DatabaseRowDML> ConvertChangedRows(this DataTable table)
        {
            List<DatabaseRowDML> dmlRows = new List<DatabaseRowDML>();
            List<string> idColNames = GetUnqiueColumns(table);
            if (idColNames.Count == 0)
            {
                return dmlRows; //empty list indicate failure - an empty list means: no constraint for row matching available
            }
            // Insert rows take their values from the non-identity columns only, so Values and
            // ColumnNames line up.
            List<string> nonIdentityColNames = GetNonIdentityColumns(table);
            List<string> nonIdentityTableColNames = GetNonIdentityColumns(table, false);
            string currentTableName = GetTableName(table);
            DataTable alteredTable = table.GetChanges();
            if (alteredTable != null)
            {
                if (alteredTable.Rows != null)
                {
                    // Calls GetChanges a second time, giving a new copy; the rows are read from
                    // that copy, not from alteredTable.
                    foreach (DataRow row in table.GetChanges().Rows)
                    {
                        List<object> idValues = new List<object>();
                        if (!row.HasVersion(System.Data.DataRowVersion.Original))
                        {
                            //INSERT
                            DatabaseRowDML rowData = new DatabaseRowDML()
                            {
                                ParentTable = currentTableName,
                                Values = nonIdentityTableColNames.Select(c => row[c]).ToList(),
                                ColumnNames = nonIdentityColNames,
                                CommandType = SqlCommandType.Insert
                            };
                            dmlRows.Add(rowData);
                        }
                        else if (!row.HasVersion(System.Data.DataRowVersion.Current))
                        {
                            //DELETE
                            foreach (string colName in idColNames)
                            {
                                // Deleted rows are readable only through their Original version.
                                idValues.Add(row[colName, System.Data.DataRowVersion.Original]);
                            }
                            DatabaseRowDML rowData = new DatabaseRowDML()
                            {
                                ParentTable = currentTableName,
                                IdColumnNames = idColNames.Select(i => i.Split('-')[1]).ToList(),
                                IdValues = idValues,
                                CommandType = SqlCommandType.Delete
                            };
                            dmlRows.Add(rowData);
                        }
                        else
                        {
                            //UPDATE
                            foreach (string colName in idColNames)
                            {
                                // Original key values are used, so an edited key still matches
                                // the stored row.
                                idValues.Add(row[colName, System.Data.DataRowVersion.Original]);
                            }
                            DataColumn[] changedCols = GetChangedColumns(row).ToArray();
                            List<object> changedValues = new List<object>();
                            List<string> changedColumnNames = new List<string>();
                            foreach (DataColumn col in changedCols)
                            {
                                string colName = col.ColumnName;
                                changedValues.Add(row[colName]);
                                // Split('-')[1] keeps only the second part, so for "a-b-c" the
                                // name is "b".
                                if (col.ColumnName.Contains('-'))
                                {
                                    colName = col.ColumnName.Split('-')[1];
                                }
                                changedColumnNames.Add(colName);
                            }
                            DatabaseRowDML rowData = new DatabaseRowDML(changedValues,changedColumnNames, SqlCommandType.Update, idValues, idColNames.Select(i => i.Split('-')[1]).ToList(), currentTableName);
                            dmlRows.Add(rowData);
                        }
                    } 
                }
            }
            return dmlRows;
        }

        /// <summary>
        /// Validate table data
        /// </summary>
        /// <param name="table">DataTable</param>
        /// <returns>true, if table is valid; false, if the table contains an error in an non-identity-column</returns>
        public static bool ValidRowChanges(this DataTable table)
        {
            List<string> nonIdentityColNames = GetNonIdentityColumns(table, false);
            DataTable alteredTable = table.GetChanges();
            if (alteredTable != null)
            {
                foreach (DataRow row in alteredTable.Rows)
                {
                    if (!row.HasVersion(System.Data.DataRowVersion.Original))
                    {
                        //INSERT
                        foreach (string nonIdCol in nonIdentityColNames)
                        {
                            if (row[nonIdCol] == DBNull.Value)
                            {
                                return false;
                            }
                        }
                    }
                    else if (row.HasVersion(System.Data.DataRowVersion.Current))
                    {
                        //UPDATE
                        foreach (string nonIdCol in nonIdentityColNames)
                        {
                            if (row[nonIdCol] == DBNull.Value)
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
           
            return false;
        }
    }
}
