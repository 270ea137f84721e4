/*
 * Implements IDbManager in memory for the command-builder tests. Builders queue parameters through
 * the two add methods and then call GetDataTable, which stores the SQL together with a copy of the
 * queue so tests can read both afterwards. Every other member returns a fixed answer, such as a
 * fixed server version, a successful connection test or zero affected rows.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Database.Models;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Quavoria.UP.Database.Models.Tests
{
    /// <summary>
    /// Stands in for a SQL Server session: records each query with the parameters queued for it
    /// and answers with an empty table of the asked name (null for FailingTable).
    /// </summary>
    public class RecordingDbManager : IDbManager
    {
        /// <summary>
        /// One recorded GetDataTable call; tests assert on its SQL text and look up parameter
        /// values by name.
        /// </summary>
        public class Call
        {
            public string TableName;
            public string Sql;
            public Dictionary<string, object> Parameters;
        }

        public List<Call> Calls { get; } = new List<Call>();
        /// <summary>The table whose query fails: the manager answers null, as on a database error.</summary>
        public string FailingTable { get; set; }

        public ICancellationService CancellationService { get; set; } = new CancellationService();
        public bool IsException { get; set; }
        public string ExceptionMessage { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// Defaults to the result-database command set; SetDbCommandsInstance below does nothing,
        /// so this value stays unless a test assigns it.
        /// </summary>
        public IDbCommands DbCommands { get; set; } = new MsSqlResultDbCommands();
        public List<SqlParameterObject> SqlParameters { get; } = new List<SqlParameterObject>();
        public List<SqlCommandObject> SqlCommandObjects { get; } = new List<SqlCommandObject>();

        public DataTable GetDataTable(string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true)
        {
            // ToDictionary copies the parameters at call time, so clearing the list afterwards
            // leaves the record intact; it would throw on a repeated name, which the add methods
            // below never queue.
            Calls.Add(new Call { TableName = tableName, Sql = cmd, Parameters = SqlParameters.ToDictionary(p => p.Name, p => p.Value) });
            // When a caller passes false, the parameters stay queued and appear again in the next
            // recorded call.
            if (clearParametersThereafter) SqlParameters.Clear();
            // FailingTable is null by default, so a non-null table name never matches it and the
            // call gets a table.
            return tableName == FailingTable ? null : new DataTable(tableName);
        }

        public void AddParameterWithValue(string parameterName, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            // A repeated name is ignored, so the first queued value wins, whereas MsSqlDbManager
            // keeps the later one.
            if (!SqlParameters.Any(i => i.Name == parameterName)) SqlParameters.Add(new SqlParameterObject(parameterName, value, direction));
        }

        public void AddParameterWithValueAndType(string parameterName, object type, object value, ParameterDirection direction = ParameterDirection.Input)
        {
            if (!SqlParameters.Any(i => i.Name == parameterName)) SqlParameters.Add(new SqlParameterObject(parameterName, type, value, direction));
        }

        public DbLogin TestDatabaseConnection(int commandTimeout = 3) => new DbLogin(true) { Success = true };
        /// <summary>
        /// The major version 16 is what the version test expects to map to a release year.
        /// </summary>
        public string ReturnVersionNumber() => "16.0.1000.6";
        public void SetDbCommandsInstance(QuavoriaDbType dbType) { }

        public string GetKeyFromConnectionString(string key) => "";
        public string GetConnectionStringWithoutKey(string key) => "";
        public void ReplaceKeyFromConnectionString(string key, object value) { }
        public bool UpdateTable(DataTable table, string cmd) => false;
        /// <summary>
        /// Returning 0 affected rows lets a test show that BackupDatabase does not judge success by
        /// the row count.
        /// </summary>
        public int ExecuteNonQuery(string cmd, object sqlConnection = null, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => 0;
        public bool ExecuteScalar(int index, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => false;
        public int ExecuteScalar(string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true, bool notifyOnException = true) => 0;
        public object ExecuteScalarReturnObject(string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => null;
        public bool ExecuteStoredProcedure(string procedure, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => false;
        public bool FillDataTable(DataTable dTable, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => false;
        public bool FillDataSet(DataSet dSet, string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => false;
        public bool FillDataSet(DataSet dSet, int startRecord, int maxRecords, string tableName, string cmd, int timeout = 360, bool includeParamters = true, bool clearParametersThereafter = true) => false;
        public bool ExecuteAndLogSqlCommands(string user) => false;
        public void SetConnectionString(string connectionString) { }
        public bool ExecuteSqlCommands() => false;
        public DbInfo ExecuteSqlCommandsFromScript(List<string> commands) => null;
        public DbInfo UploadLogo2BackendDatabase(string fileName, string path) => null;
    }
}
