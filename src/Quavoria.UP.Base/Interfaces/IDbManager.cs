/*
 * Declares the database access contract. Query parameters are collected in SqlParameters through
 * AddParameterWithValue or AddParameterWithValueAndType. ExecuteNonQuery, the ExecuteScalar forms,
 * ExecuteStoredProcedure, GetDataTable and the Fill methods each take includeParamters and
 * clearParametersThereafter flags for those collected parameters. SqlCommandObjects holds a
 * command list that ExecuteSqlCommands and ExecuteAndLogSqlCommands take no further arguments for.
 * IsException and ExceptionMessage hold error state, and SetDbCommandsInstance picks the
 * IDbCommands for a QuavoriaDbType.
 */
using Quavoria.UP.Base.Database.Models;
using System.Collections.Generic;
using System.Data;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IDbManager
    {
        #region Public Properties

        ICancellationService CancellationService { get; set; }
        bool IsException { get; set; }
        string ExceptionMessage { get; set; }
        string ConnectionString { get; set; }
        IDbCommands DbCommands { get; set; }
        List<SqlParameterObject> SqlParameters { get; }
        List<SqlCommandObject> SqlCommandObjects { get; }

        #endregion

        #region Public Methods

        string GetKeyFromConnectionString(string key);
        string GetConnectionStringWithoutKey(string key);
        void ReplaceKeyFromConnectionString(string key, object value);
        bool UpdateTable(DataTable table, string cmd);
        /// <summary>
        /// These defaults recur through the FillDataSet overloads: a timeout of 360 and both
        /// parameter flags true. Only this method takes an optional sqlConnection, null by default.
        /// </summary>
        int ExecuteNonQuery(string cmd, object sqlConnection = null, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        /// <summary>
        /// This overload and the string form below differ by first parameter type. An int argument
        /// binds here and yields bool; a string binds to the int-returning form.
        /// </summary>
        bool ExecuteScalar(int index, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        int ExecuteScalar(string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true, bool notifyOnException = true);
        object ExecuteScalarReturnObject(string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        bool ExecuteStoredProcedure(string procedure, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        DataTable GetDataTable(string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        bool FillDataTable(DataTable dTable, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        bool FillDataSet(DataSet dSet, string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        /// <summary>
        /// Paging overload: startRecord and maxRecords come before tableName, unlike the other
        /// FillDataSet.
        /// </summary>
        bool FillDataSet(DataSet dSet, int startRecord, int maxRecords, string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true);
        void AddParameterWithValue(string parameterName, object value, ParameterDirection direction = ParameterDirection.Input);
        void AddParameterWithValueAndType(string parameterName, object type, object value, ParameterDirection direction = ParameterDirection.Input);
        void SetDbCommandsInstance(QuavoriaDbType dbType);
        string ReturnVersionNumber();
        /// <summary>
        /// Its commandTimeout defaults to 3, far below the 360 used by the execute methods.
        /// </summary>
        DbLogin TestDatabaseConnection(int commandTimeout = 3);
        bool ExecuteAndLogSqlCommands(string user);
        void SetConnectionString(string connectionString);
        bool ExecuteSqlCommands();
        DbInfo ExecuteSqlCommandsFromScript(List<string> commands);
        DbInfo UploadLogo2BackendDatabase(string fileName, string path);

        #endregion
    }
}
