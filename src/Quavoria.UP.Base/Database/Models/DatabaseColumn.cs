/*
 * Column metadata for a database table. Schema facts are set at construction. Index and reference
 * flags are filled in afterwards by DatabaseTable.LoadColumnState and GetTableReferencedToColumn.
 * Both constructors start with an empty ExtendedProperties list.
 */
using System.Collections.Generic;

namespace Quavoria.UP.Base.Database.Models {
    public class DatabaseColumn {
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string DataType { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsBitMask { get; set; }
        public bool IsNonIndexedColumn { get; set; }
        public bool IsUniqueIndexColumn { get; set; }
        public bool IsPrimaryKeyColumn { get; set; }
        public bool IsReferenced2Table { get; set; }
        public bool IsReferenceLocalized { get; set; }
        public bool ExpandByReference { get; set; }
        public string ExpandByTableNotReferenced { get; set; }
        public bool ExpandByDefaultValue { get; set; }
        public object DefaultValue { get; set; }
        public string Label { get; set; }
        public List<ExtendedProperty> ExtendedProperties { get; set; }

        public DatabaseColumn() {
            ExtendedProperties = new List<ExtendedProperty>();
        }

        /// <summary>
        /// The index and reference flags stay false here. They are derived later from the owning
        /// table's indexes and relationships.
        /// </summary>
        public DatabaseColumn(string tableName, string columnName, string dataType, bool isNullable, bool isIdentity, bool isBitMask, object defaultValue) {
            TableName = tableName;
            ColumnName = columnName;
            DataType = dataType;
            IsNullable = isNullable;
            IsIdentity = isIdentity;
            IsBitMask = isBitMask;
            DefaultValue = defaultValue;
            ExtendedProperties = new List<ExtendedProperty>();
        }

        /// <summary>
        /// Compares only table name, column name and data type, ignoring nullability, identity,
        /// default value and every flag. col must not be null. String inequality is ordinal and
        /// case-sensitive, so "int" and "INT" count as different.
        /// </summary>
        public bool CompareColumnStructure(DatabaseColumn col) {
            var isEqual = true;
            if(TableName!=col.TableName) {
                isEqual = false;
            }
            if (ColumnName != col.ColumnName) {
                isEqual = false;
            }
            if (DataType != col.DataType) {
                isEqual = false;
            }
            return isEqual;
        }
    }
}
