/*
 * Contract for database work: reading table schema, building SQL where and order-by text from
 * query objects, connection and existence checks, backup and restore, loading data, and updating
 * the database. Most methods take the IDbManager as an argument rather than the implementation
 * holding one.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using System.Collections.Generic;
using System.Data;

namespace Quavoria.UP.Base.Interfaces {
    public interface IDbCommands {
        List<TableRelationship> GetTableRelationships(IDbManager databaseManager, string tableName);
        List<DatabaseColumn> GetTableColumns(IDbManager databaseManager, string tableName);
        /// <summary>
        /// DatabaseTable.LoadColumnState recognises index columns by reference. The columns of the
        /// returned indexes therefore have to be the table's own column instances for its flags to
        /// be set.
        /// </summary>
        List<DatabaseIndex> GetTableIndexes(IDbManager databaseManager, string tableName,List<DatabaseColumn> databaseColumns);
        /// <summary>
        /// Both flags default to true, so a call that omits them passes excludePrimaryKeyReferences
        /// and loadReferencedTables as true.
        /// </summary>
        List<DatabaseTable> LoadDbTablesInfo(IDbManager databaseManager, List<string> tableNames, bool excludePrimaryKeyReferences = true, bool loadReferencedTables = true);
        DataSet LoadIdNameTables(IDbManager dbManager, GeneralThematicModel generalThematicModel, bool loadResultDbTables, bool loadParamDbTables,bool updateDatabase=false);
        string GetSqlWhereString(IDbManager databaseManager, QueryObjectCollection qoc, int displayIndex = 0, bool omitWhere = false,List<IdNameTableItem> selections=null);
        string GetSqlWhereStringOnly(IDbManager databaseManager, QueryObjectCollection qoc, int displayIndex = 0, bool omitWhere = false, List<IdNameTableItem> selections = null);
        string GetSqlWherePartString(QueryObject queryObject, IDbManager databaseManager = null, List<QueryObject> queryObjects =null,List<IdNameTableItem> selections=null);
        string GetSqlOrderByString(QueryObjectCollection qoc);
        string GetStaticSqlString(QueryObject qo, IDbManager databaseManager = null, List<QueryObject> queryObjects = null);
        string SetReferenceUnits(QueryObject queryObject);
        string SetErrorGroups(QueryObject queryObject);
        string SetTestRepetition(QueryObject queryObject, List<QueryObject> queryObjects);
        void SetTopNGroupBy(QueryObject queryObject);
        DbLogin TestDatabaseConnection(IDbManager dbManager);
        int ReturnSqlVersionNumber(IDbManager dbManager);
        bool DatabaseExists(IDbManager dbManager, string databaseName);
        bool DatabaseTableExists(IDbManager dbManager, string tableName);
        bool DatabaseColumExists(IDbManager dbManager, string tableName,string colName);
        bool BackupDatabase(IDbManager dbManager,string database,string path, System.DateTime identifier);
        bool RestoreDatabase(IDbManager dbManager, string databaseName);
        DataTable LoadDataTable(IDbManager dbManager, IReadableTable table,List<DatabaseTable> dTables);
        void ConvertDatabaseRows2SqlCommands(IDbManager dbManager, List<DatabaseRowDML> rows);
        DbInfo UpdateDatabase(IDbManager dbManager, GeneralThematicModel generalThematicModel);
        void UpdateSqlScriptVersion(IDbManager dbManager,string version);


    }
}
