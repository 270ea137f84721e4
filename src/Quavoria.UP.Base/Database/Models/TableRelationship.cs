/*
 * One reference link: a named relationship from a column of one table to a column of a referenced
 * table.
 */
namespace Quavoria.UP.Base.Database.Models {
    public class TableRelationship {
        public string RelationshipName { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string ReferencedTable { get; set; }
        public string ReferencedColumn { get; set; }

        public TableRelationship() {

        }

        /// <summary>
        /// DatabaseTable.GetTableReferencedToColumn matches on ColumnName, so that value decides
        /// which column gets flagged.
        /// </summary>
        public TableRelationship(string relationshipName, string tableName, string columnName,string referencedTable,string referencedColumn) {
            RelationshipName = relationshipName;
            TableName = tableName;
            ColumnName = columnName;
            ReferencedTable = referencedTable;
            ReferencedColumn = referencedColumn;
        }
    }
}
