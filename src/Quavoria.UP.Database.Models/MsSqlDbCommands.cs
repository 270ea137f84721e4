/*
 * Builds SQL Server filter text, catalog queries and maintenance commands, and runs them through
 * the IDbManager passed to each method. A filter is built in a fixed path: GetSqlWhereString
 * restricts the active query objects, joins their parts with AND/OR through GetSqlWherePartString,
 * appends the additional conditions, prefixes WHERE and wraps the result for TOP-N. Most parts add
 * their values to that manager as named parameters, so the returned text only runs with the same
 * manager's parameter list. Schema helpers read sys catalog views for columns, foreign keys and
 * indexes, and LoadDbTablesInfo combines them per table. The remaining methods load lookup tables,
 * check existence, back up and restore, turn row edits into DML text and apply versioned update
 * scripts.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Quavoria.UP.Database.Models
{
    /// <summary>
    /// Implements IDbCommands for SQL Server. Apart from CommandName the class keeps no state, so
    /// every method works on the connection string, parameter list and command list held by the
    /// IDbManager it receives.
    /// </summary>
    public class MsSqlDbCommands : IDbCommands
    {
        #region Properties

        public string CommandName { get; set; }

        #endregion

        #region Constructors

        public MsSqlDbCommands()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills one DataSet with every lookup table listed in the IdNameTables table of the
        /// parameter database, the result database or both. Each table is stored under an alias
        /// such as "ParamDb.ShiftNames" or "ResultDb.ModeId", so both databases can share the set.
        /// The ParamDb block runs first, then the ResultDb block; each switches the manager's
        /// connection string and command set, so after the call the manager points at the last
        /// database loaded. A block is skipped when its flag is false or its connection string is
        /// empty, and it throws when the database is unreachable or the list table cannot be read.
        /// </summary>
        public DataSet LoadIdNameTables(IDbManager dbManager, GeneralThematicModel generalThematicModel, bool loadResultDbTables, bool loadParamDbTables, bool updateDatabase = false)
        {
            DataSet resultSet = new DataSet();

            if (loadParamDbTables && !string.IsNullOrEmpty(generalThematicModel.QueryObjectList.ParamDbConnectionString))
            {
                //Set connection string.
                dbManager.ConnectionString = generalThematicModel.QueryObjectList.ParamDbConnectionString;
                // The command set and the model's Target are switched before UpdateDatabase,
                // because UpdateDatabase chooses both the script file and the connection string
                // from Target.
                dbManager.SetDbCommandsInstance(Quavoria.UP.Base.Database.Models.QuavoriaDbType.ParamDb);

                generalThematicModel.Target = Quavoria.UP.Base.Database.Models.QuavoriaDbType.ParamDb;
                // In this block the update runs before the connection is tested; the ResultDb
                // block below tests the connection first and updates afterwards.
                if (updateDatabase)
                {
                    UpdateDatabase(dbManager, generalThematicModel);
                }

                // A failed test throws with the connection string appended to the message, so the
                // caller can see which database was unreachable.
                if (dbManager.TestDatabaseConnection(3).Success)
                {
                    // IdNameTables holds one table name per row in its Name column; sorting by
                    // name fixes the order in which the tables are added to the DataSet.
                    DataTable idNameTables = dbManager.GetDataTable("IdNameTable", "SELECT Name FROM IdNameTables ORDER BY Name ASC", 360, true, true);

                    if (idNameTables != null)
                    {
                        foreach (DataRow row in idNameTables.Rows)
                        {
                            string tableName = row["Name"].ToString();
                            string tableAlias = "ParamDb." + tableName;
                            string selectCommand = "SELECT * FROM " + tableName;

                            // IndexOf returns -1 for an alias not yet in the DataSet, so a name
                            // listed twice is loaded only once.
                            int existingTableIndex = resultSet.Tables.IndexOf(tableAlias);

                            if (existingTableIndex == -1)
                            {
                                //Add a new DataTable to the DataSet.
                                dbManager.FillDataSet(resultSet, tableAlias, selectCommand, 360, true, true);
                            }
                        }
                    }
                    else
                    {
                        // A null list table is reported as one exception text built from the two
                        // resource messages.
                        throw new Exception(LangResource.MsSqlDbCommands_DatabaseUpdateRequired + LangResource.MsSqlDbCommands_IdNameTablesMissing);
                    }
                }
                else
                {
                    throw new Exception(LangResource.MsSqlDbCommands_ConnectionFailure + dbManager.ConnectionString);
                }
            }

            if (loadResultDbTables && !string.IsNullOrEmpty(generalThematicModel.QueryObjectList.ResultDbConnectionString))
            {
                //Set connection string.
                dbManager.ConnectionString = generalThematicModel.QueryObjectList.ResultDbConnectionString;

                // Unlike the ParamDb block, the connection is tested before the command set,
                // Target and update are switched.
                if (dbManager.TestDatabaseConnection(3).Success)
                {
                    dbManager.SetDbCommandsInstance(Quavoria.UP.Base.Database.Models.QuavoriaDbType.ResultDb);
                    generalThematicModel.Target = Quavoria.UP.Base.Database.Models.QuavoriaDbType.ResultDb;
                    if (updateDatabase)
                    {
                        UpdateDatabase(dbManager, generalThematicModel);
                    }

                    DataTable idNameTables = dbManager.GetDataTable("IdNameTable", "SELECT Name FROM IdNameTables ORDER BY Name ASC", 360, true, true);

                    if (idNameTables != null)
                    {
                        foreach (DataRow row in idNameTables.Rows)
                        {
                            string tableName = row["Name"].ToString();
                            string tableAlias = "ResultDb." + tableName;
                            string selectCommand = "SELECT * FROM " + tableName;

                            // Some result-database lookups get a narrowed query. ShiftNames gains
                            // a computed AddInfo column from dbo.GetShiftOffset2, and the five id
                            // tables keep only ids that occur in the matching foreign-key column
                            // of ProtocolCrossReference. Example: InstrumentId becomes "SELECT *
                            // FROM InstrumentId WHERE Id IN (SELECT DISTINCT FkInstrument FROM
                            // ProtocolCrossReference)". Any other name keeps the plain SELECT *.
                            switch (tableName)
                            {
                                case "ShiftNames":
                                    selectCommand = "SELECT Id, Name, [dbo].[GetShiftOffset2](Id) as AddInfo FROM ShiftNames";
                                    break;
                                case "InstrumentId":
                                    selectCommand += " WHERE Id IN (SELECT DISTINCT FkInstrument FROM ProtocolCrossReference)";
                                    break;
                                case "InstrParamId":
                                    selectCommand += " WHERE Id IN (SELECT DISTINCT FkParam FROM ProtocolCrossReference)";
                                    break;
                                case "InstanceId":
                                    selectCommand += " WHERE Id IN (SELECT DISTINCT FkInstance FROM ProtocolCrossReference)";
                                    break;
                                case "LocationId":
                                    selectCommand += " WHERE Id IN (SELECT DISTINCT FkLocation FROM ProtocolCrossReference)";
                                    break;
                                case "ModeId":
                                    selectCommand += " WHERE Id IN (SELECT DISTINCT FkMode FROM ProtocolCrossReference)";
                                    break;
                            }

                            int existingTableIndex = resultSet.Tables.IndexOf(tableAlias);

                            if (existingTableIndex == -1)
                            {
                                //Add a new DataTable to the DataSet.
                                dbManager.FillDataSet(resultSet, tableAlias, selectCommand, 360, true, true);
                            }
                        }
                    }
                    else
                    {
                        throw new Exception(LangResource.MsSqlDbCommands_DatabaseUpdateRequired + LangResource.MsSqlDbCommands_IdNameTablesMissing);
                    }
                }
                else
                {
                    throw new Exception(LangResource.MsSqlDbCommands_ConnectionFailure + dbManager.ConnectionString);
                }
            }

            // The DataSet is empty when both flags are false or both connection strings are empty.
            return resultSet;
        }

        /// <summary>
        /// Lists the foreign keys in which tableName is either the referencing (parent) table or
        /// the referenced table, read from sys.foreign_keys and sys.foreign_key_columns. A null or
        /// empty name returns an empty list without a query.
        /// </summary>
        public List<TableRelationship> GetTableRelationships(IDbManager databaseManager, string tableName)
        {
            List<TableRelationship> result = new List<TableRelationship>();

            if (!String.IsNullOrEmpty(tableName))
            {
                // Single quotes are doubled so the name fits inside the quoted object_id('...')
                // literal; object_id also accepts a schema-qualified name.
                string safeTableName = tableName.Replace("'", "''");
                // The query yields one row per column pair of each constraint, with FK_table and
                // FK_column on the referencing side and PK_table and PK_column on the referenced
                // side. sys.tables is joined with LEFT JOIN, so PK_table comes back NULL, read as
                // an empty string, when the referenced object is not in sys.tables.
                string selectCommand = @"SELECT Fk.name AS [Constraint],
                                object_name(Fk.parent_object_id) AS FK_table,
                                col_name(Fk.parent_object_id, Fk_Cl.parent_column_id) AS FK_column,
                                TbR.name AS PK_table,
                                col_name(Fk.referenced_object_id, Fk_Cl.referenced_column_id) AS PK_column

                                FROM sys.foreign_keys Fk
                                LEFT JOIN sys.tables TbR ON TbR.object_id = Fk.referenced_object_id
                                JOIN sys.foreign_key_columns Fk_Cl ON Fk_Cl.constraint_object_id = Fk.object_id

                                WHERE Fk.parent_object_id = object_id('" + safeTableName + "') OR Fk.referenced_object_id = object_id('" + safeTableName + "')";

                DataTable dTable = databaseManager.GetDataTable(tableName, selectCommand, 360, true, true);
                foreach (DataRow row in dTable.Rows)
                {
                    TableRelationship rel = new TableRelationship(row["Constraint"].ToString(), row["FK_table"].ToString(),
                                                                       row["FK_column"].ToString(), row["PK_table"].ToString(),
                                                                       row["PK_column"].ToString());
                    // Rows are de-duplicated by constraint name, so a constraint over several
                    // columns keeps only its first column pair. Example: a two-column key FK_A
                    // returns two rows, and the second row is dropped.
                    if (!result.Any(i => i.RelationshipName == rel.RelationshipName))
                    {
                        result.Add(rel);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Describes each column of tableName in column_id order, with type name, nullability,
        /// identity flag and default definition, then attaches the column-level extended properties
        /// of the dbo table of that name. A null or empty name returns an empty list.
        /// </summary>
        public List<DatabaseColumn> GetTableColumns(IDbManager databaseManager, string tableName)
        {
            List<DatabaseColumn> result = new List<DatabaseColumn>();

            if (!String.IsNullOrEmpty(tableName))
            {
                string safeTableName = tableName.Replace("'", "''");
                // sys.types is joined on system_type_id, which several type names can share, so
                // one column can come back in several rows; the de-duplication below keeps the
                // first row per column name. DefaultValue is NULL for a column with no default
                // constraint because of the LEFT JOIN.
                string selectCommand = @"SELECT col.name AS ColumnName, ty.name AS DataType, col.is_nullable AS IsNullable, con.definition AS DefaultValue, col.is_identity As IsIdentity 
                                        FROM sys.columns col INNER JOIN sys.types ty ON col.system_type_id = ty.system_type_id
                                        LEFT JOIN sys.default_constraints con ON col.default_object_id = con.object_id
                                        WHERE col.object_id = object_id('" + safeTableName + "') ORDER BY col.column_id";

                DataTable dTable = databaseManager.GetDataTable("dummy", selectCommand, 360, true, true);

                foreach (DataRow row in dTable.Rows)
                {
                    // IsNullable and IsIdentity are cast straight to bool, which matches the bit
                    // columns the query returns. DefaultValue is passed as the raw cell, so a
                    // column without a default gets DBNull.Value.
                    DatabaseColumn col = new DatabaseColumn(tableName, row["ColumnName"].ToString(), row["DataType"].ToString(), (bool)row["IsNullable"], (bool)row["IsIdentity"], false, row["DefaultValue"]);
                    if (!result.Any(i => i.ColumnName == col.ColumnName))
                    {
                        result.Add(col);
                    }
                }

                //Extended properties for columns. 
                string extPropsSelectCommand = @"SELECT clmns.name as ColumnName, 
                                           p.name AS ExtendedPropertyName,
                                           CAST(p.value AS sql_variant) AS ExtendedPropertyValue
                                        FROM
                                           sys.tables AS tbl
                                           INNER JOIN sys.all_columns AS clmns ON clmns.object_id = tbl.object_id
                                           INNER JOIN sys.extended_properties AS p ON p.major_id = tbl.object_id AND p.minor_id = clmns.column_id AND p.class=1
                                        WHERE
                                           SCHEMA_NAME(tbl.schema_id)='dbo'
                                           and tbl.name='" + safeTableName + "'";

                // This second query returns class 1 extended properties whose minor_id is a column
                // id, limited to the dbo schema and matched on the bare table name.
                DataTable extPropsTable = databaseManager.GetDataTable("dummy", extPropsSelectCommand, 360, true, true);
                foreach (DataRow row in extPropsTable.Rows)
                {
                    string columnName = row["ColumnName"].ToString();
                    string extPropName = row["ExtendedPropertyName"].ToString();
                    object extPropValue = row["ExtendedPropertyValue"];

                    // Properties are attached only to columns already found above. Single relies
                    // on the de-duplicated list holding exactly one entry per name, which the
                    // earlier check ensures.
                    if (result.Any(i => i.ColumnName == columnName))
                    {
                        DatabaseColumn col = result.Where(i => i.ColumnName == columnName).Single();
                        ExtendedProperty extProp = new ExtendedProperty(extPropName, extPropValue);
                        col.ExtendedProperties.Add(extProp);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the indexes of tableName from one row per indexed column and pairs each column
        /// with its DatabaseColumn object from databaseColumns, so index and table share the same
        /// column objects. databaseColumns must hold every indexed column exactly once, because
        /// Single throws otherwise; LoadDbTablesInfo passes the list it has just read with
        /// GetTableColumns for the same table.
        /// </summary>
        public List<DatabaseIndex> GetTableIndexes(IDbManager databaseManager, string tableName, List<DatabaseColumn> databaseColumns)
        {
            List<DatabaseIndex> result = new List<DatabaseIndex>();

            if (!String.IsNullOrEmpty(tableName))
            {
                // The inner join to sys.index_columns drops heaps, which have no key columns, so
                // only named indexes appear. Included columns are listed as well, because
                // index_columns holds them too, and there is no ORDER BY, so rows arrive in no
                // fixed order.
                string selectCommand = @"SELECT 
                                         TableName = t.name,
                                         IndexName = ind.name,
                                         IndexType = ind.type_desc,
	                                     ColumnName = col.name,
                                         IsPrimaryKey = ind.is_primary_key,
	                                     IsUniqueIndex = ind.is_unique	 
                                    FROM 
                                         sys.indexes ind 
                                    INNER JOIN 
                                         sys.index_columns ic ON  ind.object_id = ic.object_id and ind.index_id = ic.index_id 
                                    INNER JOIN 
                                         sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id
                                    INNER JOIN 
                                         sys.tables t ON ind.object_id = t.object_id
                                    WHERE t.object_id = OBJECT_ID('" + tableName.Replace("'", "''") + "')";

                DataTable dTable = databaseManager.GetDataTable("dummy", selectCommand, 360, true, true);
                foreach (DataRow row in dTable.Rows)
                {
                    string columnName = row["ColumnName"].ToString();
                    // A new DatabaseIndex is built for every row but kept only when its name is
                    // new; otherwise only the row's column is added to the index already in the
                    // list. Example: an index IX over columns A and B gives two rows and ends as
                    // one DatabaseIndex with Columns [A, B].
                    DatabaseIndex idx = new DatabaseIndex(tableName, row["IndexName"].ToString(), row["IndexType"].ToString(), (bool)row["IsPrimaryKey"], (bool)row["IsUniqueIndex"], new List<DatabaseColumn>());
                    idx.Columns.Add(databaseColumns.Where(i => i.ColumnName == columnName).Single());
                                        
                    if (!result.Any(i => i.IndexName == idx.IndexName))
                    {
                        result.Add(idx);
                    }
                    else
                    {
                        result.Where(i => i.IndexName == idx.IndexName).Single().Columns.Add(databaseColumns.Where(i => i.ColumnName == columnName).Single());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads full metadata for each named table and, when loadReferencedTables is true, for the
        /// tables on the other side of its relationships, one level deep: related tables get their
        /// own columns, relationships and indexes, but their relationships are not followed
        /// further. Every table goes through the same five steps: columns, relationships, indexes,
        /// then GetTableReferencedToColumn and LoadColumnState, which run only after the three
        /// lists are assigned.
        /// </summary>
        public List<DatabaseTable> LoadDbTablesInfo(IDbManager databaseManager, List<string> tableNames, bool excludePrimaryKeyReferences = true, bool loadReferencedTables = true)
        {
            List<DatabaseTable> dbTables = new List<DatabaseTable>();

            foreach (string table in tableNames)
            {
                DatabaseTable baseTable = new DatabaseTable(table);
                if (dbTables.Any(i => i.TableName == table))
                {
                    baseTable = dbTables.Where(i => i.TableName == table).Single();
                }
                // Columns are loaded first because GetTableIndexes looks up each indexed column in
                // this list.
                baseTable.Columns = GetTableColumns(databaseManager, table);
                baseTable.Relationships = GetTableRelationships(databaseManager, table);
                baseTable.Indexes = GetTableIndexes(databaseManager, table, baseTable.Columns);
                baseTable.GetTableReferencedToColumn();
                baseTable.LoadColumnState();
                dbTables.Add(baseTable);

                List<TableRelationship> relationships = new List<TableRelationship>();
                // With excludePrimaryKeyReferences, only relationships that point from this table
                // to another table are followed. If the table has none of those, the condition
                // fails and the full list, including relationships that point at this table, is
                // used instead.
                if (excludePrimaryKeyReferences & baseTable.Relationships.Any(i => i.ReferencedTable != baseTable.TableName))
                {
                    relationships = baseTable.Relationships.Where(i => i.ReferencedTable != baseTable.TableName).ToList();
                }
                else
                {
                    relationships = baseTable.Relationships;
                }

                if (loadReferencedTables)
                {
                    foreach (TableRelationship rel in relationships)
                    {
                        DatabaseTable dTable = new DatabaseTable();
                        // For a relationship that points at the base table, the other side is the
                        // referencing table (TableName); otherwise it is the referenced table.
                        if (rel.ReferencedTable == baseTable.TableName)
                        {
                            dTable = new DatabaseTable(rel.TableName);

                        }
                        else
                        {
                            dTable = new DatabaseTable(rel.ReferencedTable);
                        }

                        // The related table is queried even when it is already in dbTables; the
                        // check below then drops the new object.
                        dTable.Columns = GetTableColumns(databaseManager, dTable.TableName);
                        dTable.Relationships = GetTableRelationships(databaseManager, dTable.TableName);
                        dTable.Indexes = GetTableIndexes(databaseManager, dTable.TableName, dTable.Columns);
                        dTable.GetTableReferencedToColumn();
                        dTable.LoadColumnState();
                        if (!dbTables.Any(i => i.TableName == dTable.TableName))
                        {
                            dbTables.Add(dTable);
                        }
                    }
                }
            }

            return dbTables;
        }

        public string GetSqlWhereString(IDbManager databaseManager, QueryObjectCollection qoc, int displayIndex = 0, bool omitWhere = false, List<IdNameTableItem> selections = null)
        {
            string sqlString = "";
            List<QueryObject> queryObjects = RestrictQueryObjectList(qoc, displayIndex);
            AndOrConcatenation(databaseManager, queryObjects, ref sqlString, selections);
            AddAdditionalWhereParts(databaseManager, qoc, ref sqlString);

            //WHERE clause
            if (!omitWhere & !String.IsNullOrEmpty(sqlString))
            {
                // With omitWhere the caller can place the conditions after a WHERE of its own, so
                // the keyword is left out.
                sqlString = " WHERE " + sqlString;
            }

            // The TOP-N step receives omitWhere because its proxy form rebuilds the whole string
            // and then adds the keyword itself.
            AddTopNQuery(databaseManager, qoc, omitWhere, ref sqlString);

            return sqlString;
        }

        /// <summary>
        /// Same steps as GetSqlWhereString without the TOP-N step, so a TopNQueryObject never
        /// changes this result.
        /// </summary>
        public string GetSqlWhereStringOnly(IDbManager databaseManager, QueryObjectCollection qoc, int displayIndex = 0, bool omitWhere = false, List<IdNameTableItem> selections = null)
        {
            string sqlString = "";
            List<QueryObject> queryObjects = RestrictQueryObjectList(qoc, displayIndex);
            AndOrConcatenation(databaseManager, queryObjects, ref sqlString, selections);
            AddAdditionalWhereParts(databaseManager, qoc, ref sqlString);

            //WHERE clause
            if (!omitWhere & !String.IsNullOrEmpty(sqlString))
            {
                sqlString = " WHERE " + sqlString;
            }

            return sqlString;
        }

        /// <summary>
        /// Uses only the first OrderByQueryObject in the collection, whether active or not, and
        /// joins its items as "Key ASC" or "Key DESC" separated by commas. Example: items Time
        /// descending and Serial ascending give " ORDER BY Time DESC,Serial ASC". No such object,
        /// or an empty item list, returns an empty string.
        /// </summary>
        public string GetSqlOrderByString(QueryObjectCollection qoc)
        {
            string sqlString = "";

            if (qoc.QueryObjects.Any(i => i is OrderByQueryObject))
            {
                OrderByQueryObject qO = qoc.QueryObjects.Where(i => i is OrderByQueryObject).First() as OrderByQueryObject;

                if (qO.OrderByItems.Count > 0)
                {
                    sqlString = " ORDER BY ";

                    foreach (SortObject item in qO.OrderByItems)
                    {
                        sqlString += item.Key + (item.Direction == ListSortDirection.Ascending ? " ASC" : " DESC");

                        // The last item is found by reference, so the comma is left off only after
                        // that item.
                        if (item != qO.OrderByItems.Last())
                        {
                            sqlString += ",";
                        }
                    }
                }
            }

            return sqlString;
        }

        /// <summary>
        /// Keeps the active query objects, then, for a positive displayIndex, those whose
        /// DisplayIndex is below it, then, if IncludedKeys names at least one remaining target,
        /// only those targets. Example: displayIndex 3 keeps objects with DisplayIndex 0, 1 and 2.
        /// If no remaining object matches IncludedKeys, the key filter is skipped rather than
        /// leaving the list empty.
        /// </summary>
        private List<QueryObject> RestrictQueryObjectList(QueryObjectCollection qoc, int displayIndex)
        {
            List<QueryObject> queryObject = qoc.QueryObjects.Where(i => i.IsActive).ToList();
            if (displayIndex > 0)
            {
                queryObject = queryObject.Where(i => i.DisplayIndex < displayIndex).ToList();
            }

            if (qoc.IncludedKeys.Count > 0 & queryObject.Any(i => qoc.IncludedKeys.Contains(i.Target)))
            {
                queryObject = queryObject.Where(i => qoc.IncludedKeys.Contains(i.Target)).ToList();
            }

            // IncludedKeys is cleared on every call that finds it non-empty, so a key restriction
            // applies to one filter string only; the next call on the same collection sees no keys
            // unless they are set again.
            if (qoc.IncludedKeys.Count > 0)
            {
                qoc.IncludedKeys.Clear();
            }

            return queryObject;
        }

        /// <summary>
        /// Appends the AND-type parts as one parenthesised group, then each OR-type part in its own
        /// parentheses joined by OR, into the string passed by reference. Parts that give an empty
        /// string are skipped, and objects with any other SqlWhereConstruction value are ignored.
        /// Example: AND parts a and b with OR part c give " (a AND b) OR (c)"; only OR parts c and
        /// d give " (c) OR (d)".
        /// </summary>
        private void AndOrConcatenation(IDbManager databaseManager, List<QueryObject> queryObjects, ref string sqlString, List<IdNameTableItem> selections = null)
        {
            foreach (QueryObject item in queryObjects.Where(i => i.SqlWhereConstruction == SqlWhere.AndConcatenation))
            {
                string whereString = GetSqlWherePartString(item, databaseManager, queryObjects, selections);

                if (!String.IsNullOrEmpty(whereString))
                {
                    if (String.IsNullOrEmpty(sqlString))
                    {
                        sqlString += " (" + whereString;
                    }
                    else
                    {
                        sqlString += " AND " + whereString;
                    }
                }
            }

            // Both callers pass an empty string, so any text here came from the AND loop, which
            // opened the parenthesis this closes.
            if (!String.IsNullOrEmpty(sqlString))
            {
                sqlString += ")";
            }

            // Each OR part gets its own parentheses; with no AND group the first one starts the
            // text without a leading OR.
            foreach (QueryObject item in queryObjects.Where(i => i.SqlWhereConstruction == SqlWhere.OrConcatenation))
            {
                string whereString = GetSqlWherePartString(item, databaseManager, queryObjects, selections);

                if (!String.IsNullOrEmpty(whereString))
                {
                    if (String.IsNullOrEmpty(sqlString))
                    {
                        sqlString += " (" + whereString + ")";
                    }
                    else
                    {
                        sqlString += " OR (" + whereString + ")";
                    }
                }
            }
        }

        private void AddAdditionalWhereParts(IDbManager databaseManager, QueryObjectCollection qoc, ref string sqlString)
        {
            if (qoc.SqlAdditionalWhereConditions.Count > 0 & databaseManager != null)
            {
                // GroupBy keeps keys in order of first appearance and collects every ObjectValue
                // for each key.
                var groups = qoc.SqlAdditionalWhereConditions.GroupBy(p => p.Key, p => p.ObjectValue, (key, g) => new { Key = key, Values = g.ToList() });

                foreach (var item in groups)
                {
                    //For a single value.
                    if (item.Values.Count == 1)
                    {
                        // UseParameter is read from the first condition with this key, so all
                        // conditions sharing a key are handled the same way.
                        if (qoc.SqlAdditionalWhereConditions.Where(i => i.Key == item.Key).First().UseParameter)
                        {
                            // The tag keeps only the part after the first dot: key
                            // "MainData.Serial" becomes "@Serial", while a key without a dot is
                            // used whole.
                            string tag = "@" + item.Key;
                            if (item.Key.Contains("."))
                            {
                                tag = "@" + item.Key.Split('.')[1];
                            }

                            if (String.IsNullOrEmpty(sqlString))
                            {
                                sqlString += item.Key + " = " + tag;
                            }
                            else
                            {
                                sqlString += " AND " + item.Key + " = " + tag;
                            }

                            // The value enters the manager's parameter list at the same moment its
                            // tag enters the text, keeping both in step.
                            databaseManager.AddParameterWithValue(tag, item.Values.First(), ParameterDirection.Input);
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(sqlString))
                            {
                                // Without a parameter the value is appended right after the key
                                // with no operator, so the stored value must carry its own
                                // operator and spacing; for example key Result with value " > 5"
                                // gives "Result > 5". A null value leaves the key alone.
                                sqlString += item.Key + item.Values.First()?.ToString();
                            }
                            else
                            {
                                sqlString += " AND " + item.Key + item.Values.First()?.ToString();
                            }
                        }
                    }
                    else if (item.Values.Count > 1)
                    {
                        if (qoc.SqlAdditionalWhereConditions.Where(i => i.Key == item.Key).First().UseParameter)
                        {
                            string sqlPart = item.Key + " IN ({0})";

                            if (!String.IsNullOrEmpty(sqlString))
                            {
                                sqlPart = " AND " + item.Key + " IN ({0})";
                            }

                            // Each value gets a tag from "@tag", the key and its position.
                            // Example: key Type with three values gives "Type IN (@tagType0,
                            // @tagType1, @tagType2)", and the three values are added as parameters
                            // in the same order.
                            string[] tags = item.Values.Select((s, i) => "@tag" + item.Key + i).ToArray();
                            string inClause = string.Join(", ", tags);
                            sqlString =
                                sqlString
                                + (string.Format(sqlPart, inClause));

                            for (int i = 0; i < tags.Length; i++)
                            {
                                databaseManager.AddParameterWithValue(tags[i], item.Values[i], ParameterDirection.Input);
                            }
                        }
                        else
                        {
                            string sqlPart = item.Key + " IN ({0})";

                            if (!String.IsNullOrEmpty(sqlString))
                            {
                                sqlPart = " AND " + item.Key + " IN ({0})";
                            }

                            // Without parameters the values' text is joined as it stands, so
                            // string values must already carry their quotes; a null value becomes
                            // an empty entry.
                            string[] tags = item.Values.Select((s, i) => s?.ToString()).ToArray();
                            string inClause = string.Join(", ", tags);
                            sqlString =
                                sqlString
                                + (string.Format(sqlPart, inClause));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the first TopNQueryObject in the collection is active, rewrites sqlString so that
        /// only rows whose SubKey is among the top N SubKey values remain. The inner query is
        /// "SELECT DISTINCT TOP(N) SubKey,OrderBy FromPart ... ORDER BY OrderBy ASC|DESC", wrapped
        /// as "SubKey IN (SELECT SubKey FROM (...) q)". Which filter goes inside the TOP-N query
        /// depends on UseAsProxy and on whether a DateTimeQueryObject exists.
        /// </summary>
        private void AddTopNQuery(IDbManager databaseManager, QueryObjectCollection qoc, bool whereOmitted, ref string sqlString)
        {
            //Add TopN into SQL WHERE String.
            if (qoc.QueryObjects.Any(i => i is TopNQueryObject))
            {
                TopNQueryObject topNqO = qoc.QueryObjects.Where(i => i is TopNQueryObject).First() as TopNQueryObject;
                if (topNqO.IsActive)
                {
                    // In proxy mode the whole current filter moves inside the TOP-N query and the
                    // outer filter becomes only the IN test. Example: N 10, SubKey Serial and
                    // filter " WHERE x" give " WHERE Serial IN (SELECT Serial FROM (SELECT
                    // DISTINCT TOP(10) Serial,... WHERE x ORDER BY ...) q)". If WHERE was omitted
                    // earlier, the keyword is supplied here before the filter.
                    if (topNqO.UseAsProxy)
                    {
                        sqlString = " WHERE " + topNqO.SubKey + " IN (SELECT " + topNqO.SubKey + " FROM (SELECT DISTINCT TOP(" + topNqO.N + ") " + topNqO.SubKey + "," + topNqO.OrderBy + " " + topNqO.FromPart + " " + (whereOmitted ? "WHERE" : "") + sqlString + " ORDER BY " + topNqO.OrderBy + " " + (topNqO.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC") + ") q)";
                    }
                    else
                    {
                        // Outside proxy mode the current filter stays outside and the IN test is
                        // added after AND, or after a new WHERE when the filter is empty; inside
                        // the TOP-N query only the date range is applied when an active
                        // DateTimeQueryObject exists.
                        if (qoc.QueryObjects.Any(i => i is DateTimeQueryObject))
                        {
                            DateTimeQueryObject dateTimeQO = qoc.QueryObjects.Where(i => i is DateTimeQueryObject).First() as DateTimeQueryObject;
                            if (dateTimeQO.IsActive)
                            {
                                // The date part is built again from the whole collection; with the
                                // TOP-N object active and N above 0, GetSqlWherePartString leaves
                                // out the lower bound, so only "<= @dateUntil" can appear here.
                                string dateRangeSqlString = GetSqlWherePartString(dateTimeQO, databaseManager, qoc.QueryObjects);

                                string noDate = "";
                                if (String.IsNullOrEmpty(dateRangeSqlString))
                                {
                                    dateRangeSqlString = noDate;
                                }
                                else if (!String.IsNullOrEmpty(dateRangeSqlString) & !String.IsNullOrEmpty(noDate))
                                {
                                    dateRangeSqlString += " AND " + noDate;
                                }

                                // Example: filter " WHERE x", N 5, SubKey Serial and date part
                                // "Time <= @dateUntil" give " WHERE x AND Serial IN (SELECT Serial
                                // FROM (SELECT DISTINCT TOP(5) Serial,... WHERE Time <= @dateUntil
                                // ORDER BY ...) q)".
                                sqlString = (String.IsNullOrEmpty(sqlString) ? " WHERE " : sqlString + " AND ") + topNqO.SubKey + " IN (SELECT " + topNqO.SubKey + " FROM (SELECT DISTINCT TOP(" + topNqO.N + ") " + topNqO.SubKey + "," + topNqO.OrderBy + " " + topNqO.FromPart + " " + (!String.IsNullOrEmpty(dateRangeSqlString) ? " WHERE " + dateRangeSqlString : " ") + " ORDER BY " + topNqO.OrderBy + " " + (topNqO.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC") + ") q)";
                            }
                            else
                            {
                                // With the DateTimeQueryObject inactive the TOP-N query gets no
                                // WHERE at all.
                                string dateRangeSqlString = "";
                                sqlString = (String.IsNullOrEmpty(sqlString) ? " WHERE " : sqlString + " AND ") + topNqO.SubKey + " IN (SELECT " + topNqO.SubKey + " FROM (SELECT DISTINCT TOP(" + topNqO.N + ") " + topNqO.SubKey + "," + topNqO.OrderBy + " " + topNqO.FromPart + " " + (!String.IsNullOrEmpty(dateRangeSqlString) ? " WHERE " + dateRangeSqlString : " ") + " ORDER BY " + topNqO.OrderBy + " " + (topNqO.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC") + ") q)";
                            }
                        }
                        else
                        {
                            // Without any DateTimeQueryObject the inner filter is the group of
                            // additional conditions whose Identifier is "HasErrorEntries", built
                            // by GetAdditionalWhereParts; when there are none the TOP-N query has
                            // no WHERE.
                            string hasErrorSqlString = GetAdditionalWhereParts("HasErrorEntries", databaseManager, qoc);

                            sqlString = (String.IsNullOrEmpty(sqlString) ? " WHERE " : sqlString + " AND ") + topNqO.SubKey + " IN (SELECT " + topNqO.SubKey + " FROM (SELECT DISTINCT TOP(" + topNqO.N + ") " + topNqO.SubKey + "," + topNqO.OrderBy + " " + topNqO.FromPart + " " + (!String.IsNullOrEmpty(hasErrorSqlString) ? " WHERE " + hasErrorSqlString : " ") + " ORDER BY " + topNqO.OrderBy + " " + (topNqO.SortDirection == ListSortDirection.Ascending ? "ASC" : "DESC") + ") q)";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same text as AddAdditionalWhereParts, but only from conditions whose
        /// Identifier equals identifier, and returns it instead of appending. Tags follow the same
        /// rules and their values are added to databaseManager. Returns an empty string when no
        /// condition matches or databaseManager is null.
        /// </summary>
        private string GetAdditionalWhereParts(string identifier, IDbManager databaseManager, QueryObjectCollection qoc)
        {
            string result = "";
            if (qoc.SqlAdditionalWhereConditions.Count > 0 && databaseManager != null && qoc.SqlAdditionalWhereConditions.Any(i => i.Identifier == identifier))
            {
                var groups = qoc.SqlAdditionalWhereConditions.Where(i => i.Identifier == identifier).GroupBy(p => p.Key, p => p.ObjectValue, (key, g) => new { Key = key, Values = g.ToList() });

                foreach (var item in groups)
                {
                    //For a single value.
                    if (item.Values.Count == 1)
                    {
                        if (qoc.SqlAdditionalWhereConditions.Where(i => i.Key == item.Key).First().UseParameter)
                        {
                            string tag = "@" + item.Key;
                            if (item.Key.Contains("."))
                            {
                                tag = "@" + item.Key.Split('.')[1];
                            }

                            if (String.IsNullOrEmpty(result))
                            {
                                result += item.Key + " = " + tag;
                            }
                            else
                            {
                                result += " AND " + item.Key + " = " + tag;
                            }

                            databaseManager.AddParameterWithValue(tag, item.Values.First(), ParameterDirection.Input);
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(result))
                            {
                                result += item.Key + item.Values.First()?.ToString();
                            }
                            else
                            {
                                result += " AND " + item.Key + item.Values.First()?.ToString();
                            }
                        }
                    }
                    else if (item.Values.Count > 1)
                    {
                        if (qoc.SqlAdditionalWhereConditions.Where(i => i.Key == item.Key).First().UseParameter)
                        {
                            string sqlPart = item.Key + " IN ({0})";

                            if (!String.IsNullOrEmpty(result))
                            {
                                sqlPart = " AND " + item.Key + " IN ({0})";
                            }

                            string[] tags = item.Values.Select((s, i) => "@tag" + item.Key + i).ToArray();
                            string inClause = string.Join(", ", tags);
                            result +=
                                (string.Format(sqlPart, inClause));

                            for (int i = 0; i < tags.Length; i++)
                            {
                                databaseManager.AddParameterWithValue(tags[i], item.Values[i], ParameterDirection.Input);
                            }
                        }
                        else
                        {
                            string sqlPart = item.Key + " IN ({0})";

                            if (!String.IsNullOrEmpty(result))
                            {
                                sqlPart = " AND " + item.Key + " IN ({0})";
                            }

                            string[] tags = item.Values.Select((s, i) => s?.ToString()).ToArray();
                            string inClause = string.Join(", ", tags);
                            result +=
                                (string.Format(sqlPart, inClause));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Turns one query object into a condition string, choosing the branch by the object's
        /// runtime class name, so a class with any other name yields an empty string. When
        /// GetStaticSqlString is set the text comes from GetStaticSqlString; otherwise most
        /// branches add the object's values to databaseManager as parameters named after its
        /// target. An empty result means no condition, and the callers skip it.
        /// </summary>
        public string GetSqlWherePartString(QueryObject queryObject, IDbManager databaseManager = null, List<QueryObject> queryObjects = null, List<IdNameTableItem> selections = null)
        {
            string result = "";
            string type = queryObject.GetType().Name;

            switch (type)
            {
                // Static SQL objects produce text only through GetStaticSqlString; with the flag
                // off they add nothing.
                case "StaticSqlQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject, databaseManager, queryObjects);
                    }
                    break;
                // Without a databaseManager no date condition is built, since both bounds are
                // passed only as parameters.
                case "DateTimeQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject);
                    }
                    else if (databaseManager != null)
                    {
                        DateTimeQueryObject qo = queryObject as DateTimeQueryObject;
                        bool topNActive = false;

                        // An active TOP-N object with N above 0 suppresses the lower bound; the
                        // upper bound is still applied.
                        if (queryObjects.Any(i => i is TopNQueryObject))
                        {
                            TopNQueryObject topNqO = queryObjects.Where(i => i is TopNQueryObject).First() as TopNQueryObject;
                            if (topNqO.IsActive & topNqO.N > 0)
                            {
                                topNActive = true;
                            }
                        }

                        // DateTime.MinValue marks an unset bound. Example with QueryKey Time: only
                        // From set gives "Time >= @dateFrom"; both set give "Time >= @dateFrom AND
                        // Time <= @dateUntil". The parameter names are fixed, and GetFirstTest,
                        // GetLastTest, GetCurrentRejects and GetDirectTest refer to them by these
                        // names.
                        if (qo.From != DateTime.MinValue & !topNActive)
                        {
                            result += queryObject.QueryKey + " >= @dateFrom";
                            databaseManager.AddParameterWithValueAndType("@dateFrom", SqlDbType.DateTime, qo.From, ParameterDirection.Input);
                        }

                        if (qo.Until != DateTime.MinValue)
                        {
                            result += (String.IsNullOrEmpty(result) ? "" : " AND ") + queryObject.QueryKey + " <= @dateUntil";
                            databaseManager.AddParameterWithValueAndType("@dateUntil", SqlDbType.DateTime, qo.Until, ParameterDirection.Input);
                        }
                    }
                    break;
                case "GroupByQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject);
                    }
                    break;
                case "ValueRangeQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject, databaseManager, queryObjects);
                    }
                    else
                    {
                        ValueRangeQueryObject qO = queryObject as ValueRangeQueryObject;

                        // A null or empty bound, or both bounds equal to "0", means no range, and
                        // the method returns at once without adding parameters.
                        if (qO.From == null || qO.To == null || String.IsNullOrEmpty(qO.From.ToString()) || String.IsNullOrEmpty(qO.To.ToString()) || (qO.From.ToString() == "0" & qO.To.ToString() == "0"))
                        {
                            return "";
                        }

                        string fromTag = "@from" + qO.Target.ToString();
                        string toTag = "@to" + qO.Target.ToString();

                        // Both bounds are inclusive. Example: target X and QueryKey K give "(K >=
                        // @fromX AND K <= @toX)".
                        databaseManager.AddParameterWithValue(fromTag, qO.From, ParameterDirection.Input);
                        databaseManager.AddParameterWithValue(toTag, qO.To, ParameterDirection.Input);

                        result = "(" + qO.QueryKey + " >= " + fromTag + " AND " + qO.QueryKey + " <= " + toTag + ")";
                    }
                    break;
                case "ValueListQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject, databaseManager, queryObjects);
                    }
                    else
                    {
                        ValueListQueryObject qO = queryObject as ValueListQueryObject;

                        string excludeCommand = "";
                        // Exclude inverts every form below: NOT IN, NOT LIKE, inverted serial
                        // comparisons and "= 0" error checks, with AND instead of OR between
                        // values.
                        if (qO.Exclude)
                        {
                            excludeCommand = " NOT ";
                        }

                        // An empty value list yields no condition.
                        if (qO.ValueList.Count > 0)
                        {
                            // Serial parsing compares dbo.ParseNumberFromSerial(Serial, start,
                            // length) with each value, and a value containing "-" is split into a
                            // range. Example: values "100-200" and "305" for target X give "((...
                            // >= @X0a AND ... <= @X0b) OR (... = @X1))". Tags use IndexOf, so a
                            // repeated value gets the index of its first occurrence.
                            if (qO.ParseSerial)
                            {
                                result += "(";
                                foreach (object value in qO.ValueList)
                                {
                                    if (value.ToString().Contains("-"))
                                    {
                                        string[] values = value.ToString().Split('-');

                                        string valueStartTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString() + "a";
                                        databaseManager.AddParameterWithValue(valueStartTag, values[0], ParameterDirection.Input);

                                        string valueEndTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString() + "b";
                                        databaseManager.AddParameterWithValue(valueEndTag, values[1], ParameterDirection.Input);

                                        if (qO.Exclude)
                                        {
                                            result += "(dbo.ParseNumberFromSerial(Serial, " + qO.ParseSerialStart.ToString() + ", " + qO.ParseSerialLength.ToString() + ") < " + valueStartTag + " OR dbo.ParseNumberFromSerial(Serial, " + qO.ParseSerialStart.ToString() + ", " + qO.ParseSerialLength.ToString() + ") > " + valueEndTag + ")";
                                        }
                                        else
                                        {
                                            result += "(dbo.ParseNumberFromSerial(Serial, " + qO.ParseSerialStart.ToString() + ", " + qO.ParseSerialLength.ToString() + ") >= " + valueStartTag + " AND dbo.ParseNumberFromSerial(Serial, " + qO.ParseSerialStart.ToString() + ", " + qO.ParseSerialLength.ToString() + ") <= " + valueEndTag + ")";
                                        }
                                    }
                                    else
                                    {
                                        string valueTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString();
                                        databaseManager.AddParameterWithValue(valueTag, value, ParameterDirection.Input);

                                        if (qO.Exclude)
                                        {
                                            result += "(dbo.ParseNumberFromSerial(Serial, " + qO.ParseSerialStart.ToString() + ", " + qO.ParseSerialLength.ToString() + ") != " + valueTag + ")";
                                        }
                                        else
                                        {
                                            result += "(dbo.ParseNumberFromSerial(Serial, " + qO.ParseSerialStart.ToString() + ", " + qO.ParseSerialLength.ToString() + ") = " + valueTag + ")";
                                        }
                                    }

                                    if (value != qO.ValueList.Last())
                                    {
                                        result += qO.Exclude ? " AND " : " OR ";
                                    }
                                }
                                result += ")";
                            }
                            else
                            {
                                // If any value contains the LIKE wildcard %, every value in the
                                // list is compared with LIKE, joined by OR, or by AND when
                                // excluding. For ErrorData this case returns an empty condition.
                                if (qO.ValueList.Any(i => i.ToString().Contains("%")))
                                {
                                    if (qO.MainKey == "ErrorData")
                                    {
                                        return result;
                                    }

                                    result = " (";
                                    string sqlPartial = qO.QueryKey + excludeCommand + " LIKE ";
                                    foreach (object value in qO.ValueList)
                                    {
                                        string valueTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString();
                                        databaseManager.AddParameterWithValue(valueTag, value, ParameterDirection.Input);

                                        if (value != qO.ValueList.Last())
                                        {
                                            result += sqlPartial + valueTag + (qO.Exclude ? " AND " : " OR ");
                                        }
                                        else
                                        {
                                            result += sqlPartial + valueTag;
                                        }
                                    }
                                    result += ")";
                                }
                                else
                                {
                                    // ErrorData values are tested through database functions on
                                    // PkIdent rather than an IN list. A SequentialErrors parameter
                                    // equal to true makes each value use dbo.ContainsError;
                                    // otherwise inclusion compares dbo.FirstError(PkIdent) with
                                    // the value and exclusion uses dbo.FirstError2(PkIdent, value)
                                    // = 0.
                                    if (qO.MainKey == "ErrorData")
                                    {
                                        result = " (";
                                        foreach (object value in qO.ValueList)
                                        {
                                            string valueTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString();
                                            databaseManager.AddParameterWithValue(valueTag, value, ParameterDirection.Input);

                                            if (qO.Parameters.Count > 0)
                                            {
                                                if (qO.Parameters.Any(i => i.Key == "SequentialErrors"))
                                                {
                                                    // Equals(true) matches only a boxed boolean true;
                                                    // the string "true" does not count.
                                                    if (qO.Parameters.Where(i => i.Key == "SequentialErrors").First().ObjectValue.Equals(true))
                                                    {
                                                        if (qO.Exclude)
                                                        {
                                                            if (value != qO.ValueList.Last())
                                                            {
                                                                result += "dbo.ContainsError(PkIdent, " + valueTag + ") = 0 AND ";
                                                            }
                                                            else
                                                            {
                                                                result += "dbo.ContainsError(PkIdent, " + valueTag + ") = 0 ";
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (value != qO.ValueList.Last())
                                                            {
                                                                result += "dbo.ContainsError(PkIdent, " + valueTag + ") = 1 OR ";
                                                            }
                                                            else
                                                            {
                                                                result += "dbo.ContainsError(PkIdent, " + valueTag + ") = 1 ";
                                                            }
                                                        }

                                                        // continue skips the FirstError text below for this
                                                        // value.
                                                        continue;
                                                    }
                                                }
                                            }

                                            if (qO.Exclude)
                                            {
                                                if (value != qO.ValueList.Last())
                                                {
                                                    result += "dbo.FirstError2(PkIdent, " + valueTag + ") = 0 AND ";
                                                }
                                                else
                                                {
                                                    result += "dbo.FirstError2(PkIdent, " + valueTag + ") = 0";
                                                }
                                            }
                                            else
                                            {
                                                if (value != qO.ValueList.Last())
                                                {
                                                    result += "(dbo.FirstError(PkIdent) = " + valueTag + ") OR ";
                                                }
                                                else
                                                {
                                                    result += "(dbo.FirstError(PkIdent) = " + valueTag + ") ";
                                                }
                                            }
                                        }
                                        result += ")";
                                        // This break leaves the switch, so the IN list below is
                                        // not built for ErrorData.
                                        break;
                                    }

                                    // Plain case: "K IN (@X0,@X1)", or "K NOT  IN (...)" when
                                    // excluding, with one parameter per value.
                                    result += queryObject.QueryKey + excludeCommand + " IN (";
                                    foreach (object value in qO.ValueList)
                                    {
                                        string valueTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString();
                                        databaseManager.AddParameterWithValue(valueTag, value, ParameterDirection.Input);

                                        if (value != qO.ValueList.Last())
                                        {
                                            result += valueTag + ",";
                                        }
                                        else
                                        {
                                            result += valueTag;
                                        }
                                    }

                                    result += ")";
                                }
                            }
                        }
                    }
                    break;
                case "BooleanQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject);
                    }
                    else
                    {
                        BooleanQueryObject qO = queryObject as BooleanQueryObject;

                        // If both IsTrue and IsFalse are set, the later assignment wins and the
                        // condition is "= 0"; with neither set there is no condition.
                        if (qO.IsTrue)
                        {
                            result = queryObject.QueryKey + " = 1";
                        }

                        if (qO.IsFalse)
                        {
                            result = queryObject.QueryKey + " = 0";
                        }
                    }
                    break;
                case "IdNameTableQueryObject":
                    if (queryObject.GetStaticSqlString)
                    {
                        result = GetStaticSqlString(queryObject);
                    }
                    else
                    {
                        // Items named "*" are ignored, so a selection of only "*" never produces
                        // an IN list. ReferenceOrBase picks the referenced table and column when
                        // true and the base table and column when false.
                        IdNameTableQueryObject qO = queryObject as IdNameTableQueryObject;

                        if (qO.IdNameTable != null)
                        {
                            if (qO.IdNameTable.SelectedItems.Count > 0)
                            {
                                if (qO.IdNameTable.SelectedItems.Any(i => i.Name != "*"))
                                {
                                    // & binds tighter than |, so this reads (BaseColumnBitmask and
                                    // not ReferenceOrBase) or (ReferencedColumnBitmask and
                                    // ReferenceOrBase): when the chosen column is a bitmask,
                                    // values are tested bit by bit inside parentheses instead of
                                    // with IN.
                                    if (qO.IdNameTable.BaseColumnBitmask & !qO.IdNameTable.ReferenceOrBase | qO.IdNameTable.ReferencedColumnBitmask & qO.IdNameTable.ReferenceOrBase)
                                    {
                                        result += "(";
                                    }
                                    else if (!qO.IdNameTable.ReferenceOrBase)
                                    {
                                        // A non-bitmask column opens an IN list here, and the id
                                        // list further down closes it.
                                        result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] In (";
                                    }
                                    else
                                    {
                                        result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] In (";
                                    }

                                    // When selections holds entries for this target, the selected
                                    // items are narrowed to those also found there, compared with
                                    // IdNameTableItem's equality.
                                    List<IdNameTableItem> selectedItems = qO.IdNameTable.SelectedItems.Where(i => i.Name != "*").ToList();
                                    if (selections != null)
                                    {
                                        if (selections.Any(i => i.ParentObject == qO.Target.ToString()))
                                        {
                                            selectedItems = selectedItems.Intersect(selections.Where(i => i.ParentObject == qO.Target.ToString())).ToList();
                                        }
                                    }

                                    if (qO.IdNameTable.BaseColumnBitmask & !qO.IdNameTable.ReferenceOrBase | qO.IdNameTable.ReferencedColumnBitmask & qO.IdNameTable.ReferenceOrBase)
                                    {
                                        // Each bitmask item becomes "[T].[C] & id != 0" and id 0
                                        // becomes "[T].[C] = 0", joined by OR. Example: ids 0 and
                                        // 4 give "([T].[C] = 0  OR [T].[C] & 4 != 0 )". The
                                        // referenced column is tested first, so it is used
                                        // whenever ReferencedColumnBitmask is set.
                                        if (qO.IdNameTable.ReferencedColumnBitmask)
                                        {
                                            foreach (IdNameTableItem item in selectedItems)
                                            {
                                                if (item.Id == 0)
                                                {
                                                    if (item == selectedItems.Last())
                                                    {
                                                        result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] = 0 ";
                                                    }
                                                    else
                                                    {
                                                        result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] = 0  OR ";
                                                    }
                                                }
                                                else
                                                {
                                                    if (item == selectedItems.Last())
                                                    {
                                                        result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] & " + item.Id.ToString() + " != 0 ";
                                                    }
                                                    else
                                                    {
                                                        result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] & " + item.Id.ToString() + " != 0  OR ";
                                                    }
                                                }
                                            }
                                        }
                                        else if (qO.IdNameTable.BaseColumnBitmask)
                                        {
                                            foreach (IdNameTableItem item in selectedItems)
                                            {
                                                if (item.Id == 0)
                                                {
                                                    if (item == selectedItems.Last())
                                                    {
                                                        result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] = 0 ";
                                                    }
                                                    else
                                                    {
                                                        result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] = 0  OR ";
                                                    }
                                                }
                                                else
                                                {
                                                    if (item == selectedItems.Last())
                                                    {
                                                        result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] & " + item.Id.ToString() + " != 0 ";
                                                    }
                                                    else
                                                    {
                                                        result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] & " + item.Id.ToString() + " != 0  OR ";
                                                    }
                                                }
                                            }
                                        }
                                        result += ")";
                                    }
                                    else if (qO.IdNameTable.UseFilterId)
                                    {
                                        result += string.Join(",", selectedItems.Select(i => i.FilterId)) + ")";
                                    }
                                    else
                                    {
                                        result += string.Join(",", selectedItems.Select(i => i.Id)) + ")";
                                    }
                                }
                                else if (qO.IdNameTable.ExcludedIdValues.Count > 0)
                                {
                                    string exclude = string.Join(",", qO.IdNameTable.ExcludedIdValues);

                                    if (!qO.IdNameTable.ReferenceOrBase)
                                    {
                                        if (!qO.IdNameTable.BaseColumnBitmask)
                                        {
                                            result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] NOT IN (" + exclude + ")";
                                        }
                                    }
                                    else if (!qO.IdNameTable.ReferencedColumnBitmask)
                                    {
                                        result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] NOT IN (" + exclude + ")";
                                    }
                                }
                                else
                                {
                                    // Otherwise an entry in selections for this target pins the
                                    // column to the first such entry's id, for example "[T].[C] =
                                    // 5".
                                    if (selections != null)
                                    {
                                        if (selections.Any(i => i.ParentObject == qO.Target.ToString()))
                                        {
                                            if (!qO.IdNameTable.ReferenceOrBase)
                                            {
                                                result += "[" + qO.IdNameTable.BaseTable + "].[" + qO.IdNameTable.BaseColumn + "] = ";
                                            }
                                            else
                                            {
                                                result += "[" + qO.IdNameTable.ReferencedTable + "].[" + qO.IdNameTable.ReferencedColumn + "] = ";
                                            }

                                            result += selections.Where(i => i.ParentObject == qO.Target.ToString()).First().Id.ToString();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Routes an object that has a StaticSqlStringEnum to the builder for its Target; a null
        /// enum or an unlisted target returns an empty string. Each builder unboxes the enum to its
        /// own enum type, so a value of another type makes that cast throw.
        /// </summary>
        public string GetStaticSqlString(QueryObject qo, IDbManager databaseManager = null, List<QueryObject> queryObjects = null)
        {
            string result = "";

            if (qo.StaticSqlStringEnum != null)
            {
                switch (qo.Target)
                {
                    case QueryObjectTarget.AdditionalInfo:
                        result = SetAdditionalInfo(qo, databaseManager, queryObjects);
                        break;
                    case QueryObjectTarget.ErrorSequence:
                        result = SetErrorSequence(qo);
                        break;
                    case QueryObjectTarget.ErrorGroups:
                        result = SetErrorGroups(qo);
                        break;
                    case QueryObjectTarget.ErrorCategories:
                        result = SetErrorCategories(qo);
                        break;
                    case QueryObjectTarget.ReferenceUnits:
                        result = SetReferenceUnits(qo);
                        break;
                    case QueryObjectTarget.TopNGroupBy:
                        // TopNGroupBy produces no text; it writes the grouping columns into the
                        // object itself, and the result stays empty.
                        SetTopNGroupBy(qo);
                        break;
                    case QueryObjectTarget.TestRepetition:
                        result = SetTestRepetition(qo, queryObjects);
                        break;
                    case QueryObjectTarget.ShiftNames:
                        result = SetShiftNames(qo);
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        public string SetAdditionalInfo(QueryObject queryObject, IDbManager databaseManager, List<QueryObject> queryObjects)
        {
            string sqlString = "";
            ValueListQueryObject qO = queryObject as ValueListQueryObject;
            if (qO != null)
            {
                AdditionalInfo additionalInfo = (AdditionalInfo)qO.StaticSqlStringEnum;
                string addValSqlStr = "";

                //Get Ids.
                if (qO.ValueList.Count > 0)
                {
                    // A value containing % switches all values to LIKE tests joined by OR; Include
                    // or Exclude changes only the PkIdent test, not this part.
                    if (qO.ValueList.Any(i => i.ToString().Contains("%")))
                    {
                        addValSqlStr = "SELECT Id FROM AdditionalValues WHERE ";

                        string sqlPartial = qO.QueryKey + " LIKE ";
                        foreach (object value in qO.ValueList)
                        {
                            string valueTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString();
                            databaseManager.AddParameterWithValue(valueTag, value, ParameterDirection.Input);

                            if (value != qO.ValueList.Last())
                            {
                                addValSqlStr += sqlPartial + valueTag + " OR ";
                            }
                            else
                            {
                                addValSqlStr += sqlPartial + valueTag;
                            }
                        }
                    }
                    else
                    {
                        addValSqlStr += "SELECT Id FROM AdditionalValues WHERE " + qO.QueryKey + " IN (";
                        foreach (object value in qO.ValueList)
                        {
                            string valueTag = "@" + qO.Target.ToString() + qO.ValueList.IndexOf(value).ToString();
                            databaseManager.AddParameterWithValue(valueTag, value, ParameterDirection.Input);

                            if (value != qO.ValueList.Last())
                            {
                                addValSqlStr += valueTag + ",";
                            }
                            else
                            {
                                addValSqlStr += valueTag;
                            }
                        }

                        addValSqlStr += ")";
                    }

                    switch (additionalInfo)
                    {
                        case AdditionalInfo.Include:
                            sqlString += " PkIdent IN ";
                            break;
                        case AdditionalInfo.Exclude:
                            sqlString += " PkIdent NOT IN ";
                            break;
                    }

                    if (queryObjects.Any(i => i.Target == QueryObjectTarget.AdditionalKeys))
                    {
                        // Only the first AdditionalKeys object is read, cast to
                        // IdNameTableQueryObject.
                        IdNameTableQueryObject idNameQO = queryObjects.Where(i => i.Target == QueryObjectTarget.AdditionalKeys).First() as IdNameTableQueryObject;
                        if (idNameQO.IdNameTable.SelectedItems.Count > 0 & !idNameQO.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                        {
                            // Selected keys are written into the text as plain ids, not as
                            // parameters.
                            sqlString += " (SELECT FkIdent FROM AdditionalInfo WHERE KeyId IN (" + string.Join(",", idNameQO.IdNameTable.SelectedItems.Select(i => i.Id)) + ")";
                            sqlString += " AND ValueId IN (" + addValSqlStr + "))";
                        }
                        else
                        {
                            sqlString += " (SELECT FkIdent FROM AdditionalInfo WHERE ValueId IN (" + addValSqlStr + "))";
                        }
                    }
                }
            }

            return sqlString;
        }

        /// <summary>
        /// Picks one fixed condition from the selected ids, checking 0, then 1, then -1, so the
        /// first of these found wins. 0 tests MainData.Type against the types named in
        /// ReferenceTypes, 1 tests MainData.Serial against ReferenceSerials, and -1 tests both,
        /// joined by OR when including and by AND when excluding. Any other ids give an empty
        /// string.
        /// </summary>
        public string SetReferenceUnits(QueryObject queryObject)
        {
            string sqlString = "";

            IdNameTableQueryObject qO = queryObject as IdNameTableQueryObject;
            if (qO != null)
            {
                ReferenceUnits referenceUnits = (ReferenceUnits)qO.StaticSqlStringEnum;

                switch (referenceUnits)
                {
                    case ReferenceUnits.Include:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Id == 0))
                            {
                                sqlString = "MainData.Type IN (Select Id FROM TypeId INNER JOIN ReferenceTypes ON TypeId.Name = ReferenceTypes.Name)";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == 1))
                            {
                                sqlString = "MainData.Serial IN (Select Name FROM ReferenceSerials)";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -1))
                            {
                                sqlString = "(MainData.Type IN (Select Id FROM TypeId INNER JOIN ReferenceTypes ON TypeId.Name = ReferenceTypes.Name) OR MainData.Serial IN (Select Name FROM ReferenceSerials))";
                            }
                        }
                        break;
                    case ReferenceUnits.Exclude:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Id == 0))
                            {
                                sqlString = "MainData.Type NOT IN (Select Id FROM TypeId INNER JOIN ReferenceTypes ON TypeId.Name = ReferenceTypes.Name)";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == 1))
                            {
                                sqlString = "MainData.Serial NOT IN (Select Name FROM ReferenceSerials)";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -1))
                            {
                                sqlString = "(MainData.Type NOT IN (Select Id FROM TypeId INNER JOIN ReferenceTypes ON TypeId.Name = ReferenceTypes.Name) AND MainData.Serial NOT IN (Select Name FROM ReferenceSerials))";
                            }
                        }
                        break;
                }
            }
            return sqlString;
        }

        /// <summary>
        /// Ids -3, -2 and -1 are checked in that order, and each replaces the whole selection: -3
        /// tests MainData.Result against 2 and 4, -2 calls dbo.IsWarning, and -1 gives no
        /// condition. Other ids each call dbo.ErrorGroupSelection2, joined by OR for Include and
        /// AND for Exclude, with parentheses once there are two or more. Example: Include with ids
        /// 5 and 7 gives "(dbo.ErrorGroupSelection2(MainData.PkIdent, 5) = 1 OR
        /// dbo.ErrorGroupSelection2(MainData.PkIdent, 7) = 1)".
        /// </summary>
        public string SetErrorGroups(QueryObject queryObject)
        {
            string sqlString = "";

            IdNameTableQueryObject qO = queryObject as IdNameTableQueryObject;
            if (qO != null)
            {
                ErrorGroups errorGroups = (ErrorGroups)qO.StaticSqlStringEnum;

                switch (errorGroups)
                {
                    case ErrorGroups.Include:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -3))
                            {
                                sqlString = "MainData." + "Result" + " IN (2,4)";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -2))
                            {
                                sqlString = "[dbo].[IsWarning] (ErrorData.FkIdent, MainData.Result) = 1";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -1))
                            {
                                sqlString = "";
                            }
                            else
                            {
                                foreach (IdNameTableItem item in qO.IdNameTable.SelectedItems)
                                {
                                    if (item != qO.IdNameTable.SelectedItems.Last())
                                    {
                                        sqlString += "dbo.ErrorGroupSelection2(MainData.PkIdent, " + item.Id.ToString() + ") = 1 OR ";
                                    }
                                    else
                                    {
                                        sqlString += "dbo.ErrorGroupSelection2(MainData.PkIdent, " + item.Id.ToString() + ") = 1";
                                    }
                                }

                                if (qO.IdNameTable.SelectedItems.Count > 1)
                                {
                                    sqlString = "(" + sqlString + ")";
                                }
                            }
                        }
                        break;
                    case ErrorGroups.Exclude:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -3))
                            {
                                sqlString = "MainData." + "Result" + " NOT IN (2,4)";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -2))
                            {
                                sqlString = "[dbo].[IsWarning] (ErrorData.FkIdent, MainData.Result) = 0";
                            }
                            else if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -1))
                            {
                                sqlString = "";
                            }
                            else
                            {
                                foreach (IdNameTableItem item in qO.IdNameTable.SelectedItems)
                                {
                                    if (item != qO.IdNameTable.SelectedItems.Last())
                                    {
                                        sqlString += "dbo.ErrorGroupSelection2(MainData.PkIdent, " + item.Id.ToString() + ") = 0 AND ";
                                    }
                                    else
                                    {
                                        sqlString += "dbo.ErrorGroupSelection2(MainData.PkIdent, " + item.Id.ToString() + ") = 0";
                                    }
                                }

                                if (qO.IdNameTable.SelectedItems.Count > 1)
                                {
                                    sqlString = "(" + sqlString + ")";
                                }
                            }
                        }
                        break;
                }
            }
            return sqlString;
        }

        /// <summary>
        /// Same pattern with dbo.ContainsErrorCategory on ErrorData.FkIdent: id -1 anywhere in the
        /// selection gives no condition, and other ids are joined with OR (= 1) when including and
        /// with AND (= 0) when excluding, in parentheses when there are two or more. Example:
        /// Exclude with id 3 alone gives "dbo.ContainsErrorCategory(ErrorData.FkIdent, 3) = 0".
        /// </summary>
        public string SetErrorCategories(QueryObject queryObject)
        {
            string sqlString = "";
            IdNameTableQueryObject qO = queryObject as IdNameTableQueryObject;
            if (qO != null)
            {
                ErrorCategories category = (ErrorCategories)qO.StaticSqlStringEnum;

                switch (category)
                {
                    case ErrorCategories.Include:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -1))
                            {
                                sqlString = "";
                            }
                            else
                            {
                                foreach (IdNameTableItem item in qO.IdNameTable.SelectedItems)
                                {
                                    if (item != qO.IdNameTable.SelectedItems.Last())
                                    {
                                        sqlString += "dbo.ContainsErrorCategory(ErrorData.FkIdent, " + item.Id.ToString() + ") = 1 OR ";
                                    }
                                    else
                                    {
                                        sqlString += "dbo.ContainsErrorCategory(ErrorData.FkIdent, " + item.Id.ToString() + ") = 1";
                                    }
                                }

                                if (qO.IdNameTable.SelectedItems.Count > 1)
                                {
                                    sqlString = "(" + sqlString + ")";
                                }
                            }
                        }
                        break;
                    case ErrorCategories.Exclude:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Id == -1))
                            {
                                sqlString = "";
                            }
                            else
                            {
                                foreach (IdNameTableItem item in qO.IdNameTable.SelectedItems)
                                {
                                    if (item != qO.IdNameTable.SelectedItems.Last())
                                    {
                                        sqlString += "dbo.ContainsErrorCategory(ErrorData.FkIdent, " + item.Id.ToString() + ") = 0 AND ";
                                    }
                                    else
                                    {
                                        sqlString += "dbo.ContainsErrorCategory(ErrorData.FkIdent, " + item.Id.ToString() + ") = 0";
                                    }
                                }

                                if (qO.IdNameTable.SelectedItems.Count > 1)
                                {
                                    sqlString = "(" + sqlString + ")";
                                }
                            }
                        }
                        break;
                }
            }
            return sqlString;
        }

        /// <summary>
        /// AllErrors adds no condition, FirstError keeps rows with ErrorData.Nr equal to 0, and
        /// NErrors keeps rows with Nr up to N taken from the object's parameters.
        /// </summary>
        public string SetErrorSequence(QueryObject queryObject)
        {
            string sqlString = "";
            StaticSqlQueryObject qO = queryObject as StaticSqlQueryObject;
            if (qO != null)
            {
                ErrorSequence errorSequence = (ErrorSequence)qO.StaticSqlStringEnum;

                switch (errorSequence)
                {
                    case ErrorSequence.AllErrors:
                        break;
                    case ErrorSequence.FirstError:
                        sqlString = GetFirstError();
                        break;
                    case ErrorSequence.NErrors:
                        sqlString = GetNErrors(qO);
                        break;
                }
            }
            return sqlString;
        }

        /// <summary>
        /// Each selected shift id calls dbo.FilterForShift2 with MainData.[Time]; inclusion joins
        /// the tests with OR (= 1) and exclusion with AND (= 0), always in parentheses. A "*" item
        /// anywhere in the selection gives no condition. Example: Include with ids 1 and 2 gives
        /// "([dbo].[FilterForShift2](1, MainData.[Time]) = 1 OR [dbo].[FilterForShift2](2,
        /// MainData.[Time]) = 1)".
        /// </summary>
        public string SetShiftNames(QueryObject queryObject)
        {
            string sqlString = "";
            IdNameTableQueryObject qO = queryObject as IdNameTableQueryObject;
            if (qO != null)
            {
                ShiftNames shiftNamesInclude = (ShiftNames)qO.StaticSqlStringEnum;

                switch (shiftNamesInclude)
                {
                    case ShiftNames.Include:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                            {
                                sqlString = "";
                            }
                            else
                            {
                                sqlString = "(";
                                foreach (IdNameTableItem item in qO.IdNameTable.SelectedItems)
                                {
                                    sqlString += "[dbo].[FilterForShift2](" + item.Id.ToString() + ", MainData.[Time]) = 1";

                                    if (item != qO.IdNameTable.SelectedItems.Last())
                                    {
                                        sqlString += " OR ";
                                    }
                                }
                                sqlString += ")";
                            }
                        }
                        break;
                    case ShiftNames.Exclude:
                        if (qO.IdNameTable.SelectedItems.Count > 0)
                        {
                            if (qO.IdNameTable.SelectedItems.Any(i => i.Name == "*"))
                            {
                                sqlString = "";
                            }
                            else
                            {
                                sqlString = "(";
                                foreach (IdNameTableItem item in qO.IdNameTable.SelectedItems)
                                {
                                    sqlString += "[dbo].[FilterForShift2](" + item.Id.ToString() + ", MainData.[Time]) = 0";

                                    if (item != qO.IdNameTable.SelectedItems.Last())
                                    {
                                        sqlString += " AND ";
                                    }
                                }
                                sqlString += ")";
                            }
                        }
                        break;
                }
            }
            return sqlString;
        }

        private string GetFirstError()
        {
            return "ErrorData.Nr = 0";
        }

        /// <summary>
        /// N defaults to 5 when the parameter is absent; a value of 3 or "3" gives "ErrorData.Nr
        /// &lt;= 3". Convert.ToInt32 throws on a non-numeric value.
        /// </summary>
        private string GetNErrors(StaticSqlQueryObject queryObject)
        {
            int n = 5;

            if (queryObject.Parameters != null)
            {
                if (queryObject.Parameters.Any(i => i.Key == "N"))
                {
                    n = Convert.ToInt32(queryObject.Parameters.Where(i => i.Key == "N").First().ObjectValue);
                }
            }

            return "ErrorData.Nr <= " + n.ToString();
        }

        public string SetTestRepetition(QueryObject queryObject, List<QueryObject> queryObjects)
        {
            string sqlString = "";

            StaticSqlQueryObject qO = queryObject as StaticSqlQueryObject;
            if (qO != null)
            {
                TestRepetition testRepetition = (TestRepetition)qO.StaticSqlStringEnum;

                switch (testRepetition)
                {
                    case TestRepetition.FirstTest:
                        sqlString = GetFirstTest(queryObjects);
                        break;
                    case TestRepetition.LastTest:
                        sqlString = GetLastTest(queryObjects);
                        break;
                    case TestRepetition.CurrentRejects:
                        sqlString = GetCurrentRejects(queryObjects);
                        break;
                    case TestRepetition.DirectTest:
                        sqlString = GetDirectTest(qO, queryObjects);
                        break;
                    case TestRepetition.NTests:
                        sqlString = GetNTests(qO);
                        break;
                }
            }
            return sqlString;
        }

        /// <summary>
        /// MinOrd and MaxOrd bound MainData.Ordinal, and a bound of 0 or less is left out. Example:
        /// MinOrd 2 and MaxOrd 4 give " ( MainData.Ordinal &gt;= 2 AND  MainData.Ordinal &lt;= 4)
        /// ".
        /// </summary>
        private string GetNTests(StaticSqlQueryObject queryObject)
        {
            string sqlString = "";
            int minOrd = 0;
            int maxOrd = 0;

            if (queryObject.Parameters != null)
            {
                if (queryObject.Parameters.Any(i => i.Key == "MinOrd"))
                {
                    minOrd = Convert.ToInt32(queryObject.Parameters.Where(i => i.Key == "MinOrd").First().ObjectValue);
                }
                if (queryObject.Parameters.Any(i => i.Key == "MaxOrd"))
                {
                    maxOrd = Convert.ToInt32(queryObject.Parameters.Where(i => i.Key == "MaxOrd").First().ObjectValue);
                }
            }

            if (minOrd > 0)
            {
                sqlString += " MainData.Ordinal >= " + minOrd.ToString();
            }

            if (maxOrd > 0)
            {
                if (!String.IsNullOrEmpty(sqlString))
                {
                    sqlString += " AND ";
                }
                sqlString +=  " MainData.Ordinal <= " + maxOrd.ToString();
            }

            sqlString = " (" + sqlString + ") ";
            return sqlString;
        }

        private string GetFirstTest(List<QueryObject> queryObjects)
        {
            bool dateActive = false;

            if (queryObjects.Any(i => i.Target == QueryObjectTarget.Time))
            {
                // The object with target Time is cast to DateTimeQueryObject, and only its
                // IsActive flag is read.
                if ((queryObjects.Where(i => i.Target == QueryObjectTarget.Time).First() as DateTimeQueryObject).IsActive)
                {
                    dateActive = true;
                }
            }

            return " (   (MainData.Ordinal = 1)   OR (     (SELECT Count(*) FROM MainData t       WHERE t.Serial = MainData.Serial " + " AND t.Type = MainData.Type   "
            + "  AND t.Time < MainData.Time " + "  AND t.TestKind = MainData.TestKind " + "  AND t.Time < "
            + (dateActive ? "@dateUntil" : "GETDATE()") +  ")      = 0 )  ) ";
        }

        private string GetLastTest(List<QueryObject> queryObjects)
        {
            bool dateActive = false;

            if (queryObjects.Any(i => i.Target == QueryObjectTarget.Time))
            {
                if ((queryObjects.Where(i => i.Target == QueryObjectTarget.Time).First() as DateTimeQueryObject).IsActive)
                {
                    dateActive = true;
                }
            }

            return " (    (MainData.TimeOfNextMeasurement IS NULL)"
                     + "    OR (       (SELECT COUNT(*) FROM MainData t         "
                     + "  WHERE t.Serial = MainData.Serial " + " AND t.Type = MainData.Type  " + " AND t.Time > MainData.Time"
                     + " AND  t.Time < " + (dateActive ? "@dateUntil" : "GETDATE()") + "  " + " AND t.TestKind = MainData.TestKind) "
                     + "    = 0)  ) ";
        }

        /// <summary>
        /// Joins four alternatives with OR, each relative to rows of the same Serial, Type and
        /// TestKind: a first test also flagged last; a first test not flagged last with no row from
        /// its time to the cut-off having another Result; a later test flagged last with no earlier
        /// rows or whose highest earlier Ordinal has another Result; and a later test meeting that
        /// earlier-row condition with no later row before the cut-off having another Result.
        /// </summary>
        private string GetCurrentRejects(List<QueryObject> queryObjects)
        {
            bool dateActive = false;

            if (queryObjects.Any(i => i.Target == QueryObjectTarget.Time))
            {
                if ((queryObjects.Where(i => i.Target == QueryObjectTarget.Time).First() as DateTimeQueryObject).IsActive)
                {
                    dateActive = true;
                }
            }

            return " (  ((MainData.ThisLast = 1) AND (MainData.Ordinal = 1) )  OR  (  (MainData.Ordinal = 1) "
                    + "AND  (MainData.ThisLast = 0)   "
                    + "AND  ( SELECT COUNT(*) FROM  MainData e "
                    + "WHERE e.Serial = MainData.Serial    "
                    + "AND e.Type = MainData.Type  "
                    + "AND e.TestKind = MainData.TestKind     "
                    + "AND e.Time > = MainData.Time "
                    + "AND  e.Time <  " + (dateActive ? "@dateUntil" : "GETDATE()")
                    + "   AND e.Result <> MainData.Result)"
                    + "  = 0  )  OR  (  (MainData.Ordinal > 1) "
                    + "AND  (MainData.ThisLast = 1)  "
                    + "AND ( "
                    + NrUnitsOfSameKind()
                    + " = 0  OR   ( SELECT COUNT(*) "
                    + "FROM  MainData e WHERE e.Serial = MainData.Serial    "
                    + "AND e.Type = MainData.Type AND e.TestKind = MainData.TestKind     "
                    + "AND e.Ordinal =  "
                    + LastOrdinalOfSameKind() + "   AND e.Result <> MainData.Result)"
                    + "  > 0  ) )  "
                    + "OR  "
                    + "MainData.Ordinal > 1 AND (   "
                        + "(     ( " + NrUnitsOfSameKind()
                        + " = 0         "
                        + "OR         "
                        + "(( SELECT COUNT(*) FROM  MainData e WHERE e.Serial = MainData.Serial         "
                        + "AND e.Type = MainData.Type AND e.TestKind = MainData.TestKind         "
                        + "AND e.Ordinal =  " + LastOrdinalOfSameKind() + "        "
                        + "AND e.Result <> MainData.Result)  > 0)      "
                        + ")     "
                        + "AND     "
                        + "( SELECT COUNT(*) FROM  MainData e WHERE e.Serial = MainData.Serial     "
                        + "AND e.Type = MainData.Type AND e.TestKind = MainData.TestKind      "
                        + "AND e.Time > MainData.Time AND  e.Time < "
                        + (dateActive ? "@dateUntil" : "GETDATE()") + "     "
                        + "AND e.Result <> MainData.Result)  "
                        + "= 0    )  )  )";
        }

        private string GetDirectTest(StaticSqlQueryObject queryObject, List<QueryObject> queryObjects)
        {
            string sqlString = "";

            bool dateActive = false;
            if (queryObjects.Any(i => i.Target == QueryObjectTarget.Time))
            {
                if ((queryObjects.Where(i => i.Target == QueryObjectTarget.Time).First() as DateTimeQueryObject).IsActive)
                {
                    dateActive = true;
                }
            }

            if (!dateActive)
            {
                return "";
            }

            // maxRep 0 and maxMinutes 180 apply when the parameters are absent.
            int nrRep = 0;
            int maxMinutes = 180;
            int maxRep = 0;

            if (queryObject.Parameters != null)
            {
                if (queryObject.Parameters.Any(i => i.Key == "MaxMinutes"))
                {
                    // Parameter values go through Convert.ToInt32, so numeric strings and boxed
                    // numbers are both accepted, and anything else throws.
                    maxMinutes = Convert.ToInt32(queryObject.Parameters.Where(i => i.Key == "MaxMinutes").First().ObjectValue);
                }
                if (queryObject.Parameters.Any(i => i.Key == "MaxRep"))
                {
                    maxRep = Convert.ToInt32(queryObject.Parameters.Where(i => i.Key == "MaxRep").First().ObjectValue);
                }
                if (queryObject.Parameters.Any(i => i.Key == "NrRep"))
                {
                    nrRep = Convert.ToInt32(queryObject.Parameters.Where(i => i.Key == "NrRep").First().ObjectValue);
                }
            }

            // NrRep overrides MaxRep: NrRep 2 sets maxRep to 3, so the ordinal-based variant
            // accepts b with Ordinal 3, or b with Ordinal 2 flagged last.
            if (nrRep > 0)
            {
                maxRep = nrRep + 1;
            }

            // With both limits positive the text depends only on maxMinutes: pairs are split by
            // whether b comes more than maxMinutes after a, whether b's Result differs from a's,
            // and whether b is flagged last or its next measurement falls outside the window;
            // either a's or b's PkIdent is returned depending on the case.
            if (maxRep > 0 & maxMinutes > 0)
            {
                sqlString = " (  ((MainData.ThisLast = 1) AND (MainData.Ordinal = 1))  "
                            + "OR PkIdent IN ( SELECT a.PkIdent FROM MainData a INNER JOIN MainData b ON "
                            + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " WHERE " + " a.Ordinal = 1 AND b.Ordinal = 2 " + " AND DATEDIFF(mi, a.[Time], b.[Time]) > "
                            + maxMinutes + " AND a.Time > = @dateFrom AND a.Time < @dateUntil " + " )" + " "
                            + " OR PkIdent IN (" + " SELECT b.PkIdent FROM MainData a INNER JOIN MainData b " + " ON "
                            + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result <> a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes  + " AND b.Time > = @dateFrom AND "
                            + "b.Time < @dateUntil AND a.Time < @dateUntil AND b.ThisLast = 1" + " )" + " "
                            + " OR PkIdent IN (" + " SELECT b.PkIdent FROM MainData a INNER JOIN MainData b " + " ON "
                            + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result <> a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            + " AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            + " AND b.Time > = @dateFrom AND b.Time < @dateUntil AND a.Time < @dateUntil" + " )" + " "
                            + " OR PkIdent IN (" + " SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " + " ON "
                            + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result = a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes + " AND a.Time > = @dateFrom "
                            + " AND a.Time < @dateUntil " + " AND b.Time > = @dateFrom "
                            + " AND b.ThisLast = 1" + " )" + " "
                            + " OR PkIdent IN (" + " SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " + " ON "
                            + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result = a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            + " AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            + " AND a.Time > = @dateFrom AND a.Time < @dateUntil " + " AND b.Time > = @dateFrom "
                            + " )" + " " + " OR PkIdent IN (" + " SELECT a.PkIdent FROM MainData a INNER JOIN MainData b "
                            + " ON " + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result = a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            + " AND b.Time > = @dateFrom AND b.Time < @dateUntil " + " AND a.Time > = @dateFrom "
                            + " AND a.Time < @dateUntil " + " AND b.ThisLast = 1" + " )" + " "
                            + " OR PkIdent IN (" + " SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " + " ON "
                            + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result = a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            + " AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            + " AND b.Time > = @dateFrom AND b.Time < @dateUntil " + " AND a.Time > = @dateFrom "
                            + " AND a.Time < @dateUntil " + " )" + " " + " OR PkIdent IN (" + " SELECT b.PkIdent "
                            + " FROM MainData a INNER JOIN MainData b " + " ON " + " b.Serial = a.Serial "
                            + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind " + " AND b.Result <> a.Result"
                            + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1" + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= "
                            + maxMinutes + " AND b.Time > = @dateFrom AND b.Time < @dateUntil "
                            + " AND a.Time > = @dateFrom AND a.Time < @dateUntil " + " AND b.ThisLast = 1" + " )" + " "
                            + " OR PkIdent IN (" + " SELECT b.PkIdent " + " FROM MainData a INNER JOIN MainData b "
                            + " ON " + " b.Serial = a.Serial " + " AND b.[Type] = a.[Type] " + " AND b.TestKind = a.TestKind "
                            + " AND b.Result <> a.Result" + " WHERE " + " a.Ordinal = 1 AND b.Ordinal > 1"
                            + " AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            + " AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            + " AND b.Time > = @dateFrom AND b.Time < @dateUntil " + " AND a.Time > = @dateFrom "
                            + " AND a.Time < @dateUntil " + " )) ";
            }
            else if (maxRep > 0 & maxMinutes == 0)
            {
                // With maxMinutes 0 the time window is dropped and b is limited by Ordinal: equal
                // to maxRep, or above 1 and below maxRep while flagged last. b's PkIdent is
                // returned when its Result differs from a's, and a's PkIdent when the Results
                // match.
                sqlString = " (  ((MainData.ThisLast = 1) AND (MainData.Ordinal = 1))  "+ 
                    "OR " + 
                    "PkIdent IN " + 
                    "( " + 
                    "SELECT b.PkIdent FROM MainData a INNER JOIN MainData b " + 
                    "ON " + 
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result <> a.Result WHERE " + 
                    " a.Ordinal = 1 " + 
                    " AND b.Time > = @dateFrom AND "+
                    "b.Time < @dateUntil AND a.Time < @dateUntil " +
                    "AND ((b.Ordinal = " + maxRep.ToString() + ")  " +  
                    "OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1)) )  "

                    + "OR PkIdent " + 
                    "IN " + 
                    "( " + 
                    "SELECT b.PkIdent FROM MainData a INNER JOIN MainData b " + 
                    "ON " + 
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result <> a.Result" +
                    " WHERE "+ 
                    "a.Ordinal = 1 " + 
                    "AND b.Time > = @dateFrom AND "+
                    "b.Time < @dateUntil AND a.Time < @dateUntil " +
                    "AND ((b.Ordinal = " + maxRep.ToString() + ")  OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1))" +
                    ")  "

                    + "OR PkIdent " + 
                    "IN " + 
                    "( " + 
                    "SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " +
                    "ON " + 
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result = a.Result " +
                    "WHERE " +
                    "a.Ordinal = 1 " +
                    "AND a.Time > = @dateFrom AND a.Time < @dateUntil  AND b.Time >= @dateFrom  AND ((b.Ordinal = " + maxRep.ToString() + ")  OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1)) )  " 


                    + "OR PkIdent " + 
                    "IN " + 
                    "( " + 
                    "SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " + 
                    "ON " + 
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result = a.Result" +
                    " WHERE " + 
                    " a.Ordinal = 1 " + 
                    " AND a.Time > = @dateFrom AND a.Time < @dateUntil " +
                    " AND b.Time > = @dateFrom AND ((b.Ordinal = " + maxRep.ToString() + ")  OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1))) "


                    + "OR PkIdent " + 
                    "IN " + 
                    "( " + 
                    "SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " + 
                    "ON " + 
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result = a.Result" +
                    " WHERE " + 
                    " a.Ordinal = 1 " + 
                    "AND b.Time > = @dateFrom AND b.Time < @dateUntil " +
                    "AND a.Time > = @dateFrom AND a.Time < @dateUntil AND ((b.Ordinal = " + maxRep.ToString() + ")  OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1)) "+
                    ")  "

                    + "OR PkIdent " + 
                    "IN " + 
                    "( " + 
                    "SELECT a.PkIdent FROM MainData a INNER JOIN MainData b " + 
                    "ON " + 
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result = a.Result" +
                    " WHERE " + 
                    " a.Ordinal = 1 " + 
                    "AND b.Time > = @dateFrom AND b.Time < @dateUntil " +
                    "AND a.Time > = @dateFrom AND a.Time < @dateUntil AND ((b.Ordinal = " + maxRep.ToString() + ")  OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1)) "+
                    ")  "

                    + "OR PkIdent " + 
                    "IN " + 
                    "( " + 
                    "SELECT b.PkIdent " +
                    "FROM MainData a INNER JOIN MainData b " +
                    "ON " +
                    "b.Serial = a.Serial"+ 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result <> a.Result" +
                    " WHERE " +
                    "a.Ordinal = 1 " +
                    "AND b.Time > = @dateFrom AND b.Time < @dateUntil " +
                    "AND a.Time > = @dateFrom AND a.Time < @dateUntil " +
                    "AND ((b.Ordinal = " + maxRep.ToString() + ")  OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1)) "+
                    ") " +

                    "OR PkIdent " +
                    "IN " +
                    "( " +
                    "SELECT b.PkIdent " +
                    "FROM MainData a INNER JOIN MainData b " +
                    "ON " +
                    "b.Serial = a.Serial" + 
                    " AND b.[Type] = a.[Type]" +
                    " AND b.TestKind = a.TestKind" +
                    " AND b.Result <> a.Result" +
                    " WHERE " +
                    "a.Ordinal = 1 " +
                    "AND b.Time > = @dateFrom AND b.Time < @dateUntil " +
                    "AND a.Time > = @dateFrom AND a.Time < @dateUntil " +
                    "AND ((b.Ordinal = " + maxRep.ToString() + ")  " +
                    "OR (b.Ordinal > 1 AND b.Ordinal < " + maxRep.ToString() + " AND b.ThisLast = 1)) "+
                    ") " +

                    ") ";
            }
            else if (maxRep == 0 & maxMinutes > 0)
            {
                // With maxRep 0 the subqueries have the same window-based shapes as the first
                // variant and depend only on maxMinutes.
                sqlString = " (  ((MainData.ThisLast = 1) AND (MainData.Ordinal = 1))"

                            +" OR PkIdent IN"
                            +" ("
                            +" SELECT a.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial" 
                            +" AND b.[Type] = a.[Type]" 
                            +" AND b.TestKind = a.TestKind"
                            +" WHERE"
                            +" a.Ordinal = 1 AND b.Ordinal = 2"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) > " + maxMinutes
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" )  "

                            +" OR PkIdent IN"
                            +" ("
                            +" SELECT b.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial" 
                            +" AND b.[Type] = a.[Type]" 
                            +" AND b.TestKind = a.TestKind" 
                            +" AND b.Result <> a.Result"
                            +" WHERE "
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND b.Time > = @dateFrom AND b.Time < @dateUntil"
                            +" AND a.Time < @dateUntil AND b.ThisLast = 1"
                            +" )"
                            
                            +" OR PkIdent IN "
                            +" ("
                            +" SELECT b.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial"
                            +" AND b.[Type] = a.[Type]"
                            +" AND b.TestKind = a.TestKind"
                            +" AND b.Result <> a.Result"
                            +" WHERE"
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            +" AND b.Time > = @dateFrom AND b.Time < @dateUntil"
                            +" AND a.Time < @dateUntil"
                            +" )  "

                            +" OR PkIdent IN"
                            +" ( "
                            +" SELECT a.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial" 
                            +" AND b.[Type] = a.[Type]" 
                            +" AND b.TestKind = a.TestKind" 
                            +" AND b.Result = a.Result"
                            +" WHERE "
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" AND b.Time >= @dateFrom"
                            +" AND b.ThisLast = 1"
                            +" )  "

                            +" OR PkIdent IN"
                            +" ( "
                            +" SELECT a.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial"
                            +" AND b.[Type] = a.[Type]"
                            +" AND b.TestKind = a.TestKind"
                            +" AND b.Result = a.Result"
                            +" WHERE"
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" AND b.Time > = @dateFrom"
                            +" )  "

                            +" OR PkIdent IN"
                            +" ("
                            +" SELECT a.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial"
                            +" AND b.[Type] = a.[Type]"
                            +" AND b.TestKind = a.TestKind"
                            +" AND b.Result = a.Result"
                            +" WHERE"
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND b.Time > = @dateFrom AND b.Time < @dateUntil"
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" AND b.ThisLast = 1"
                            +" )  "

                            +" OR PkIdent IN"
                            +" ("  
                            +" SELECT a.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial"
                            +" AND b.[Type] = a.[Type]"
                            +" AND b.TestKind = a.TestKind"
                            +" AND b.Result = a.Result"
                            +" WHERE"
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            +" AND b.Time > = @dateFrom  AND b.Time < @dateUntil"
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" )"

                            +" OR PkIdent IN" 
                            +" (" 
                             +" SELECT b.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial"
                            +" AND b.[Type] = a.[Type]"
                            +" AND b.TestKind = a.TestKind"
                            +" AND b.Result <> a.Result"
                            +" WHERE"
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= "+ maxMinutes
                            +" AND b.Time > = @dateFrom AND b.Time < @dateUntil"
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" AND b.ThisLast = 1"
                            +" )"

                            +" OR PkIdent IN "
                            +" ("
                            +" SELECT b.PkIdent FROM MainData a INNER JOIN MainData b"
                            +" ON"
                            +" b.Serial = a.Serial" 
                            +" AND b.[Type] = a.[Type]"
                            +" AND b.TestKind = a.TestKind"
                            +" AND b.Result <> a.Result"
                            +" WHERE "
                            +" a.Ordinal = 1 AND b.Ordinal > 1"
                            +" AND DATEDIFF(mi, a.[Time], b.[Time]) <= " + maxMinutes
                            +" AND DATEDIFF(mi, a.[Time], b.[TimeOfNextMeasurement]) > " + maxMinutes
                            +" AND b.Time > = @dateFrom AND b.Time < @dateUntil"
                            +" AND a.Time > = @dateFrom AND a.Time < @dateUntil"
                            +" )"
                            +" ) "; 

            }

            return sqlString;
        }

        /// <summary>
        /// Correlated subquery giving the highest Ordinal among earlier rows (Time before
        /// MainData.Time) with the same Serial, Type and TestKind; it is NULL when no such row
        /// exists.
        /// </summary>
        private string LastOrdinalOfSameKind()
        {
            return " (Select Max(Ordinal) FROM MainData o WHERE o.Serial = MainData.Serial "
                                                     + "   AND o.Type = MainData.Type"
                                                     + " AND o.TestKind = MainData.TestKind" + " AND o.Time < MainData.Time) ";
        }

        /// <summary>
        /// Correlated subquery counting earlier rows with the same Serial, Type and TestKind; 0
        /// means the current row has no earlier test.
        /// </summary>
        private string NrUnitsOfSameKind()
        {
            return " (Select Count(*) FROM MainData o WHERE o.Serial = MainData.Serial "
                                                     + "   AND o.Type = MainData.Type"
                                                     + " AND o.TestKind = MainData.TestKind" + " AND o.Time < MainData.Time) ";
        }

        /// <summary>
        /// Writes the select list and the GROUP BY list for the chosen grouping into the object.
        /// Each choice aliases its columns as ErrorCode, RejectMessage and Category, so code
        /// reading the grouped result can use the same names whichever grouping is picked. A value
        /// not listed leaves both properties unchanged.
        /// </summary>
        public void SetTopNGroupBy(QueryObject queryObject)
        {
            GroupByQueryObject qO = queryObject as GroupByQueryObject;
            if (qO != null)
            {
                // StaticSqlStringEnum is unboxed to TopNGroupBy, so it must hold a value of that
                // enum.
                TopNGroupBy topNGroupBy = (TopNGroupBy)qO.StaticSqlStringEnum;

                switch (topNGroupBy)
                {
                    case TopNGroupBy.ErrorCode:
                        qO.GroupByTarget = "ErrorData.FkInternCode AS ErrorCode, ErrorCodes.Text as RejectMessage, ErrorData.FkInternCode as Category";
                        qO.GroupBy = "ErrorData.FkInternCode, ErrorCodes.Text";
                        break;
                    case TopNGroupBy.Type:
                        qO.GroupByTarget = "TypeId.Id AS ErrorCode, TypeId.Name as RejectMessage, TypeId.Name as Category";
                        qO.GroupBy = "TypeId.Id, TypeId.Name";
                        break;
                    case TopNGroupBy.BaseType:
                        qO.GroupByTarget = "BaseTypeId.Id AS ErrorCode, BaseTypeId.Text as RejectMessage, BaseTypeId.Text as Category";
                        qO.GroupBy = "BaseTypeId.Id, BaseTypeId.Text";
                        break;
                    case TopNGroupBy.TestBench:
                        qO.GroupByTarget = "BenchId.Id AS ErrorCode, BenchId.Name as RejectMessage, BenchId.Name as Category";
                        qO.GroupBy = "BenchId.Id, BenchId.Name";
                        break;
                    case TopNGroupBy.Instrument:
                        qO.GroupByTarget = "InstrumentId.Id AS ErrorCode, InstrumentId.Text as RejectMessage, InstrumentId.Text as Category";
                        qO.GroupBy = "InstrumentId.Id, InstrumentId.Text";
                        break;
                    case TopNGroupBy.Parameter:
                        qO.GroupByTarget = "InstrParamId.Id AS ErrorCode, InstrParamId.Text as RejectMessage, InstrParamId.Text as Category";
                        qO.GroupBy = "InstrParamId.Id, InstrParamId.Text";
                        break;
                    case TopNGroupBy.Mode:
                        qO.GroupByTarget = "ModeId.Id AS ErrorCode, ModeId.Text as RejectMessage, ModeId.Text as Category";
                        qO.GroupBy = "ModeId.Id, ModeId.Text";
                        break;
                    case TopNGroupBy.Location:
                        qO.GroupByTarget = "LocationId.Id AS ErrorCode, LocationId.Text as RejectMessage, LocationId.Text as Category";
                        qO.GroupBy = "LocationId.Id, LocationId.Text";
                        break;
                    case TopNGroupBy.Channel:
                        qO.GroupByTarget = "InstanceId.Id AS ErrorCode, InstanceId.Text as RejectMessage, InstanceId.Text as Category";
                        qO.GroupBy = "InstanceId.Id, InstanceId.Text";
                        break;
                }
            }
        }

        /// <summary>
        /// Looks up a user table (type 'U') by name in sys.objects, with quotes doubled for the
        /// literal. Any exception, from the query or from converting its result, is swallowed and
        /// reported as false.
        /// </summary>
        public bool DatabaseTableExists(IDbManager dbManager, string tableName)
        {
            bool result = false;

            try
            {
                string queryCommand = "SELECT object_id FROM sys.objects WHERE type = 'U' AND name = '" + tableName?.Replace("'", "''") + "'; ";

                // Convert.ToInt32 of a null result is 0, so a table that is not found also reads
                // as false.
                if (Convert.ToInt32(dbManager.ExecuteScalarReturnObject(queryCommand, 360, true, true)) > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// Maps the number before the first dot of the server's version string to a year through
        /// the table below; a string starting "13." gives 2016, and numbers outside 9 to 16 give 0.
        /// A non-numeric first part makes Convert.ToInt32 throw, and nothing here catches it.
        /// </summary>
        public int ReturnSqlVersionNumber(IDbManager dbManager)
        {
            string versionProduct = dbManager.ReturnVersionNumber();
            string versionNumber = versionProduct.Split('.')[0];
            int versionYear = 0;

            switch (Convert.ToInt32(versionNumber))
            {
                case 9:
                    versionYear = 2005;
                    break;
                case 10:
                    versionYear = 2008;
                    break;
                case 11:
                    versionYear = 2012;
                    break;
                case 12:
                    versionYear = 2014;
                    break;
                case 13:
                    versionYear = 2016;
                    break;
                case 14:
                    versionYear = 2017;
                    break;
                case 15:
                    versionYear = 2019;
                    break;
                case 16:
                    versionYear = 2022;
                    break;
            }

            return versionYear;
        }

        /// <summary>
        /// Finds the column id for colName in the object named tableName, matching sys.objects by
        /// name only, of any object type. Any non-zero converted result means the column exists;
        /// exceptions are swallowed and reported as false.
        /// </summary>
        public bool DatabaseColumExists(IDbManager dbManager, string tableName, string colName)
        {
            bool result = false;

            try
            {
                string queryCommand = "SELECT column_id FROM sys.columns WHERE object_id = (SELECT object_id FROM sys.objects WHERE name = '" + tableName?.Replace("'", "''") + "') AND name = '" + colName?.Replace("'", "''") + "'";

                if (Convert.ToInt32(dbManager.ExecuteScalarReturnObject(queryCommand, 360, true, true)) != 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// Checks master.dbo.sysdatabases for the name, written as an N'' literal with quotes
        /// doubled. Any exception ends as false; if the call returns null, ToString throws and the
        /// catch turns that into false as well.
        /// </summary>
        public bool DatabaseExists(IDbManager dbManager, string databaseName)
        {
            bool result = false;

            try
            {
                string queryCommand = "SELECT name FROM master.dbo.sysdatabases WHERE name = N'" + databaseName?.Replace("'", "''") + "'";

                if (!String.IsNullOrEmpty(dbManager.ExecuteScalarReturnObject(queryCommand, 360, true, true).ToString()))
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {

            }

            return result;
        }

        /// <summary>
        /// Delegates to the manager's connection test with the argument 3, the same value
        /// LoadIdNameTables passes.
        /// </summary>
        public DbLogin TestDatabaseConnection(IDbManager dbManager)
        {
            return dbManager.TestDatabaseConnection(3);
        }

        /// <summary>
        /// Writes a full backup of database to path\database_yyyy-MM-dd_HH-mm-ss.bak, the stamp
        /// taken from identifier, adding a backslash only when path lacks one. WITH INIT overwrites
        /// any backup sets already in that file. The name doubles ] for the bracketed identifier
        /// and the file name doubles quotes for the literal. An exception, a recorded manager
        /// exception or a cancellation from the manager's CancellationService returns false.
        /// </summary>
        public bool BackupDatabase(IDbManager dbManager, string database, string path, DateTime identifier)
        {
            try {
                // The format uses hyphens and an underscore, so the stamp contains no colons or
                // slashes that a file name cannot hold.
                string dateNow = identifier.ToString("yyyy-MM-dd_HH-mm-ss");
                string fullName = "";
                if (!path.EndsWith("\\"))
                {
                    fullName = path + @"\" + database + @"_" + dateNow + ".bak";
                }
                else
                {
                    fullName = path + database + @"_" + dateNow + ".bak";
                }

                string queryCommand = "BACKUP DATABASE [" + database.Replace("]", "]]") + "] TO DISK = '"+ fullName.Replace("'", "''") + "' WITH INIT";	
            
                // BACKUP reports no affected rows, so a run without an exception or cancel is
                // the success.
                dbManager.IsException = false;
                // IsException was cleared just before this call, so the check after it reflects
                // this backup only.
                dbManager.ExecuteNonQuery(queryCommand, null, 3600, true, true);
                if (!dbManager.IsException && !dbManager.CancellationService.IsCancelled) {
                    return true;
                }
                else { 
                    return false; 
                }            
            }catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Restores the database named in the manager's connection string; the databaseName
        /// argument is overwritten before use. The connection moves to master for the restore, and
        /// its Database key is set back afterwards, also after an exception. The script takes the
        /// most recent full backup (type 'D') of that database recorded in msdb, forces single-user
        /// mode with immediate rollback of open transactions, restores with REPLACE and returns to
        /// multi-user mode.
        /// </summary>
        public bool RestoreDatabase(IDbManager dbManager, string databaseName)
        {
            try
            {
                databaseName = dbManager.GetKeyFromConnectionString("Database");

                // Connecting to master keeps this session out of the database being restored,
                // since RESTORE needs exclusive use of it.
                dbManager.ReplaceKeyFromConnectionString("Database", "master");

                string queryCommand = @"DECLARE @DatabaseName nvarchar(128),   
                                            @BackupFile nvarchar(260);

                                    SET @DatabaseName = '" + databaseName?.Replace("'", "''") + @"';

                                    SELECT @BackupFile=[physical_device_name] FROM [msdb].[dbo].[backupmediafamily]
                                    WHERE [media_set_id] =(SELECT TOP 1 [media_set_id] FROM msdb.dbo.backupset
                                    WHERE database_name=@DatabaseName AND type='D' ORDER BY backup_start_date DESC);

                                    EXEC('ALTER DATABASE [' + @DatabaseName + '] SET SINGLE_USER WITH ROLLBACK IMMEDIATE');
                                    EXEC('RESTORE DATABASE [' + @DatabaseName + '] FROM DISK = ''' + @BackupFile + ''' WITH REPLACE');
                                    EXEC('ALTER DATABASE [' + @DatabaseName + '] SET MULTI_USER');";

                dbManager.ExecuteNonQuery(queryCommand, null, 3600, true, true);
                dbManager.ReplaceKeyFromConnectionString("Database", databaseName);

                return true;
            }
            catch (Exception ex)
            {
                // If reading the Database key itself threw, databaseName still holds the argument,
                // and that value is written back.
                dbManager.ReplaceKeyFromConnectionString("Database", databaseName);

                return false;
            }
        }

        /// <summary>
        /// Builds the select through Utility.GetSelectCommand from the table metadata, honouring
        /// LoadSchemaOnly and LoadNRows, loads it as a DataTable named "Data", then passes that
        /// table and dTables to Utility.TransferDataTableMetadata.
        /// </summary>
        public DataTable LoadDataTable(IDbManager dbManager, IReadableTable table, List<DatabaseTable> dTables)
        {
            string sqlCommand = Utility.GetSelectCommand(dTables, table, table.LoadSchemaOnly, table.LoadNRows);

            DataTable dataTable = dbManager.GetDataTable("Data", sqlCommand, 360, true, true); 
            Utility.TransferDataTableMetadata(dataTable, dTables);

            return dataTable;
        }

        /// <summary>
        /// Replaces the manager's SqlCommandObjects with one UPDATE, INSERT or DELETE statement per
        /// row, in row order; rows of any other command type add nothing. Values are matched to
        /// columns by position and rendered as SQL literals by Utility.GetSqlConformedValue, so
        /// Values must run parallel to ColumnNames and IdValues to IdColumnNames. Nothing is
        /// executed here.
        /// </summary>
        public void ConvertDatabaseRows2SqlCommands(IDbManager dbManager, List<DatabaseRowDML> rows)
        {
            dbManager.SqlCommandObjects.Clear();

            foreach (DatabaseRowDML row in rows)
            {
                if (row.CommandType == SqlCommandType.Update)
                {
                    string updateCommand = "UPDATE " + row.ParentTable + " SET ";

                    foreach (string column in row.ColumnNames)
                    {
                        // IndexOf finds the first column with this name, so a repeated column name
                        // takes the first value.
                        updateCommand += column + " = " + Utility.GetSqlConformedValue(row.Values[row.ColumnNames.IndexOf(column)]);

                        if (column != row.ColumnNames.Last())
                        {
                            updateCommand += ",";
                        }
                    }

                    updateCommand += " WHERE ";

                    // Each key column becomes "column = value", and the pairs are joined with AND,
                    // so a row is matched only when all key columns agree.
                    foreach (string idColumn in row.IdColumnNames)
                    {
                        updateCommand += idColumn + " = " + Utility.GetSqlConformedValue(row.IdValues[row.IdColumnNames.IndexOf(idColumn)]);
                        if (idColumn != row.IdColumnNames.Last())
                        {
                            updateCommand += " AND ";
                        }
                    }

                    SqlCommandObject command = new SqlCommandObject(row.ParentTable, SqlCommandType.Update, "", updateCommand);
                    dbManager.SqlCommandObjects.Add(command);
                }
                else if (row.CommandType == SqlCommandType.Insert)
                {
                    // INSERT names no columns, so ColumnNames and Values must cover every column
                    // of the table in the table's own column order.
                    string insertCommand = "INSERT INTO " + row.ParentTable + " VALUES ( ";

                    foreach (string column in row.ColumnNames)
                    {
                        insertCommand += Utility.GetSqlConformedValue(row.Values[row.ColumnNames.IndexOf(column)]);

                        if (column != row.ColumnNames.Last())
                        {
                            insertCommand += ",";
                        }
                        else
                        {
                            insertCommand += ")";
                        }
                    }

                    SqlCommandObject command = new SqlCommandObject(row.ParentTable, SqlCommandType.Insert, "", insertCommand);
                    dbManager.SqlCommandObjects.Add(command);
                }
                else if (row.CommandType == SqlCommandType.Delete)
                {
                    string deleteCommand = "DELETE FROM " + row.ParentTable + " WHERE ";

                    foreach (string idColumn in row.IdColumnNames)
                    {
                        deleteCommand += idColumn + " = " + Utility.GetSqlConformedValue(row.IdValues[row.IdColumnNames.IndexOf(idColumn)]);
                        if (idColumn != row.IdColumnNames.Last())
                        {
                            deleteCommand += " AND ";
                        }
                    }

                    SqlCommandObject command = new SqlCommandObject(row.ParentTable, SqlCommandType.Delete, "", deleteCommand);
                    dbManager.SqlCommandObjects.Add(command);
                }
            }
        }

        /// <summary>
        /// Keeps DbScriptVersion at one recorded version: inserts the value when the table is empty
        /// and otherwise overwrites Version in every row. Quotes are doubled for the literal.
        /// </summary>
        public void UpdateSqlScriptVersion(IDbManager dbManager, string version)
        { 
            string safeVersion = version?.Replace("'", "''");
            string queryCommand = @"IF (SELECT COUNT(*) FROM [dbo].[DbScriptVersion]) = 0
                              BEGIN INSERT INTO [dbo].[DbScriptVersion] VALUES('" + safeVersion + "') END ELSE BEGIN " 
                                + " UPDATE [dbo].[DbScriptVersion] SET Version = '" + safeVersion + "' END";
            dbManager.ExecuteScalar(queryCommand, 360, true, true, false);
        }

        /// <summary>
        /// Brings the database chosen by the model's Target up to the version of the matching
        /// script in the SqlScripts folder next to the executing assembly. It prepares the
        /// DbScriptVersion table, reads the stored version, compares it with the script's version,
        /// and runs the script's commands only when the script is newer; the new version is stored
        /// only after a successful run. Without the file, or for a Target other than ResultDb or
        /// ParamDb, it returns a DbInfo carrying only an error message.
        /// </summary>
        public DbInfo UpdateDatabase(IDbManager dbManager, GeneralThematicModel generalThematicModel)
        {
            DbInfo result = new DbInfo();

            //Go through database update scripts and execute Sql based on the database version.
            string updateScriptFilePath = "";

            if (generalThematicModel.Target == QuavoriaDbType.ResultDb)
            {
                // The manager's connection string is overwritten here, so the caller's connection
                // is replaced by the one for Target.
                dbManager.ConnectionString = generalThematicModel.QueryObjectList.ResultDbConnectionString;
                // CodeBase is a URI, so it is turned into a path and unescaped; a folder name with
                // a space arrives as %20 and UnescapeDataString turns it back into a space.
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                updateScriptFilePath = Uri.UnescapeDataString(Path.GetDirectoryName(uri.Uri.AbsolutePath)) + @"\SqlScripts\ResultDbUpdateScript.sql";
            }
            else if (generalThematicModel.Target == QuavoriaDbType.ParamDb)
            {
                dbManager.ConnectionString = generalThematicModel.QueryObjectList.ParamDbConnectionString;
                var uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                updateScriptFilePath = Uri.UnescapeDataString(Path.GetDirectoryName(uri.Uri.AbsolutePath)) + @"\SqlScripts\ParamDbUpdateScript.sql";
            }

            if (!File.Exists(updateScriptFilePath))
            {
                result.ErrorMessage = "UpdateDatabase: " + LangResource.MsSqlDbCommands_UpdateFileNotFound;
                return result;
            }

            //Remove redundant version entries.
            string queryCommand = @"IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[DbScriptVersion]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
                            BEGIN
                            IF ((SELECT name FROM sys.columns WHERE object_id = (SELECT object_id FROM sys.objects WHERE name = 'DbScriptVersion') AND name = 'Id') IS NOT NULL)
	                            BEGIN
		                            DROP TABLE [DbScriptVersion]
	                            END
                            END

                            IF NOT EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[DbScriptVersion]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
                            BEGIN
                                CREATE TABLE [dbo].[DbScriptVersion]([Version] [nvarchar](15) NOT NULL) ON [PRIMARY]
                            END";

            // This batch drops a DbScriptVersion table that has an Id column and creates the
            // single-column table when none exists, so the version query below sees only one
            // layout.
            dbManager.ExecuteScalar(queryCommand, 360, true, true, true);

            queryCommand = @"IF EXISTS (SELECT * FROM dbo.sysobjects WHERE id = object_id(N'[dbo].[DbScriptVersion]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)
                            BEGIN
                                SELECT [Version] FROM DbScriptVersion
                            END";

            // A null dbVersion is treated as no recorded version and forces the update.
            object dbVersion = dbManager.ExecuteScalarReturnObject(queryCommand, 360, true, true);

            // The using block closes the script stream on every exit, including exceptions from
            // the version comparison.
            using (FileStream fs = new FileStream(updateScriptFilePath, FileMode.Open))
            {
                // The version is read from the open stream first, and the same stream is later
                // passed to ReadUpdateSqlScript when an update is needed.
                string updateScriptVersion = Utility.GetVersionFromUpdateSqlScript(fs);

                bool updateRequired = false;
                if (dbVersion == null)
                {
                    updateRequired = true;
                }
                else
                {
                    // Versions are compared as three dot-separated integers, major first. Example:
                    // stored 1.4.9 and script 1.5.0 have equal majors and 5 > 4, so the update
                    // runs; stored 1.5.0 and script 1.5.0 give no update, and the default DbInfo
                    // is returned. Each side needs at least three numeric parts, or the indexing
                    // or the conversion throws.
                    string[] dbVersionComponents = dbVersion.ToString().Split('.');
                    string[] updateScriptVersionComponents = updateScriptVersion.Split('.');

                    if (Convert.ToInt32(updateScriptVersionComponents[0]) > Convert.ToInt32(dbVersionComponents[0]))
                    {
                        updateRequired = true;
                    }
                    else if (Convert.ToInt32(updateScriptVersionComponents[0]) == Convert.ToInt32(dbVersionComponents[0]))
                    {
                        if (Convert.ToInt32(updateScriptVersionComponents[1]) > Convert.ToInt32(dbVersionComponents[1]))
                        {
                            updateRequired = true;
                        }
                        else if (Convert.ToInt32(updateScriptVersionComponents[1]) == Convert.ToInt32(dbVersionComponents[1]))
                        {
                            if (Convert.ToInt32(updateScriptVersionComponents[2]) > Convert.ToInt32(dbVersionComponents[2]))
                            {
                                updateRequired = true;
                            }
                        }
                    }
                }

                if (updateRequired)
                {
                    List<string> sqlContent = Utility.ReadUpdateSqlScript(fs);
                    // An empty script counts as success but leaves the stored version unchanged.
                    if (sqlContent.Count > 0)
                    {
                        // The script's commands run through the manager, and its DbInfo replaces
                        // the result returned to the caller.
                        result = dbManager.ExecuteSqlCommandsFromScript(sqlContent);
                        if (result.Success)
                        {
                            // The version is written through the manager's current DbCommands, the
                            // instance chosen by SetDbCommandsInstance, which need not be this
                            // object.
                            dbManager.DbCommands.UpdateSqlScriptVersion(dbManager, updateScriptVersion);
                        }
                    }
                    else
                    {
                        result.Success = true;
                    }
                }
            }

            return result;
        }

        #endregion
    }
}
