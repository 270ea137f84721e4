using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Represents parameters for resampling.
    /// </summary>
    public class ResamplingParametersModel : ThematicModel, IReadableTable, IEditableTable
    {
        /// <summary>
        /// Gets or sets a value indicating weather data shall be selected.
        /// </summary>
        public bool SelectData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating weather data shall be inserted.
        /// </summary>
        public bool InsertData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating weather data shall be updated.
        /// </summary>
        public bool UpdateData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating weather data shall be deleted.
        /// </summary>
        public bool DeleteData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating weather only the schema of a given table will be loaded.
        /// </summary>
        public bool LoadSchemaOnly { get; set; }

        /// <summary>
        /// Gets or sets a value storing the amount of a maximum number of rows to be loaded.
        /// </summary>
        public int LoadNRows { get; set; }

        /// <summary>
        /// Gets or sets the SQL command type.
        /// </summary>
        public SqlCommandType CommandType { get; set; }

        /// <summary>
        /// Gets or sets value representing the row to update.
        /// </summary>
        public DatabaseRow Row2Update { get; set; }

        /// <summary>
        /// Gets or sets value representing the row to copy.
        /// </summary>
        public DatabaseRow Row2Copy { get; set; }

        /// <summary>
        /// Gets or sets value representing a single database row.
        /// </summary>
        public DatabaseRow SingleRow { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether where part shall be included in an SQL update.
        /// </summary>
        public bool IncludeWherePart { get; set; }

        /// <summary>
        /// Gets or sets the target name (e.g. channel, blocklength...)
        /// </summary>
        public string DeleteTarget { get; set; }

        /// <summary>
        /// Gets thematic model type the current thematic model belongs to.
        /// </summary>
        public override string Name => ThematicModelType.ResamplingParameters.ToString();

        /// <summary>
        /// Initializes a new instance of the <see cref="ResamplingParametersModel"/> class.
        /// </summary>
        public ResamplingParametersModel() : base()
        {
            // The parameterless constructor only sets the target and does not call Initialize, so
            // tables and query definitions stay unset until Initialize runs.
            Target = QuavoriaDbType.ParamDb;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResamplingParametersModel"/> class.
        /// </summary>
        /// <param name="displayName">Display name of the thematic model.</param>
        /// <param name="line">Identifier of the fm-line the model belongs to.</param>
        public ResamplingParametersModel(string displayName, FMLine line) : base(ThematicModelType.ResamplingParameters, displayName, line, QuavoriaDbType.ParamDb)
        {
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResamplingParametersModel"/> class.
        /// </summary>
        /// <param name="displayName">Display name of the thematic model.</param>
        /// <param name="line">Identifier of the fm-line the model belongs to.</param>
        /// <param name="connectionString">Database connection string.</param>
        public ResamplingParametersModel(string displayName, FMLine line, string connectionString) : base(ThematicModelType.ResamplingParameters, displayName, line, QuavoriaDbType.ParamDb)
        {
            // The connection string and query target are set before Initialize so the query object
            // list is initialized with them in place.
            QueryObjectList.ParamDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ParamDb;
            Initialize();
        }

        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => { });
            // Unlike the general model, every command here only tests the connection and returns
            // null; a failed test throws.
            DbLogin testLogin = dbManager.TestDatabaseConnection(3);
            if (!testLogin.Success)
            {
                throw new Exception($"The database connection failed: {testLogin.ErrorMessage}");
            }
            return null;
        }

        /// <summary>
        /// Sets the default values for all resampling thematic model specific properties.
        /// </summary>
        public override void SetDefaultValues4Properties()
        {
            // Resets only the per-request state to a plain select; the Select, Insert, Update and
            // Delete flags and the row limit are left unchanged.
            CommandType = SqlCommandType.Select;
            SelectedCommand = WebApiCommand.SelectData;
            Row2Copy = null;
            Row2Update = null;
            SingleRow = null;
            IncludeWherePart = false;
            DeleteTarget = string.Empty;
        }

        /// <summary>
        /// Sets thematic model values defined by request.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">Property value.</param>
        public override void SetValue(string propertyName, object value)
        {
            PropertyInfo pi = GetType().GetProperty(propertyName);
            if (pi != null)
            {
                // Same reflection rule as SetThematicModelProperties: unknown names are skipped
                // and values must convert with Convert.ChangeType.
                pi.SetValue(this, Convert.ChangeType(value, pi.PropertyType));
            }
        }

        /// <summary>
        /// Initializes the passed instance of a <see cref="ResamplingParametersModel"/>. First the required properties
        /// are set, if not created by a json-string, and the query objects and definitions are intialized.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            // Every call replaces the base tables and restores the flags and a row limit of 1000,
            // overwriting values set earlier.
            BaseTables = new TableSelectionObject(new List<string>() { "Resampling" });
            SelectData = true;
            InsertData = false;
            UpdateData = false;
            DeleteData = false;
            LoadSchemaOnly = false;
            LoadNRows = 1000;
            SelectedCommand = WebApiCommand.SelectData;
            CommandType = SqlCommandType.Select;
            IncludeWherePart = false;
            // Definitions are appended to the existing lists, so calling Initialize twice on the
            // same instance adds each definition again.
            InitializeQueryObjectDefinitions();
            // The query object list is built from the definitions just added, so this must follow
            // InitializeQueryObjectDefinitions.
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        /// <summary>
        /// Create a copy of the thematic model with new name.
        /// </summary>
        /// <param name="newDisplayName">The thematic model new name.</param>
        /// <param name="isBackup">Flag indicating, whether copy is from active, or from backup update job thematic model container.</param>
        /// <returns>Copy of the model.</returns>
        public override ThematicModel MakeCopy(string newDisplayName, bool isBackup = false)
        {
            // The constructor already runs Initialize, so the initializer values below overwrite
            // the defaults it set. BaseTables is shared by reference with the original, while the
            // query object list is a separate copy.
            ResamplingParametersModel copy = new ResamplingParametersModel(newDisplayName, Line)
            {
                SelectData = SelectData,
                InsertData = InsertData,
                UpdateData = UpdateData,
                DeleteData = DeleteData,
                SelectedCommand = SelectedCommand,
                LoadSchemaOnly = LoadSchemaOnly,
                LoadNRows = LoadNRows,
                CommandType = CommandType,
                QueryObjectList = QueryObjectList.MakeCopy(newDisplayName, Name),
                Target = Target,
                ReturnType = ReturnType,
                BaseTables = BaseTables
            };
            return copy;
        }

        /// <summary>
        /// Initializes resampling thematic model properties itself.
        /// </summary>
        /// <param name="thematicModelProperties">List of thematic model properties.</param>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (KeyValueObject kvObject in thematicModelProperties)
            {
                // Keys containing a dot are skipped, since they address nested objects rather than
                // properties of this model.
                if (!kvObject.Key.Contains("."))
                {
                    PropertyInfo pi = GetType().GetProperty(kvObject.Key);
                    if (pi != null)
                    {
                        pi.SetValue(this, Convert.ChangeType(kvObject.ObjectValue, pi.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// Initializes all query object and id-name-table definitions.
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            // These three entries act as query filters, ordered by DisplayIndex 1 to 3, and are
            // combined with AND.
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ResamplingProcedure, "Resampling.ResampProcId",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("DisplayIndex", 1),
                        new KeyValueObject("IdNameTable.ReferencedTable", "TpResamp"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ResamplingGroup, "Resampling.ResampGroupId",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("DisplayIndex", 2),
                        new KeyValueObject("IdNameTable.ReferencedTable", "ResamplingGroup"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Mode, "Resampling.ModeId",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("DisplayIndex", 3),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Mode"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            // The remaining entries are lookup tables only. Location excludes the id value -1 and
            // the wildcard entry from its choices.
            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Location, "Resampling.LocationId",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 1),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Location"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int>() { -1 })
                }));

            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Channel, "Resampling.ChannelId",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Channel"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.SensorGroup, "Resampling.SensorGroupId",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("IdNameTable.ReferencedTable", "SensorGroup"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ProcessingUnit, "Resampling.ProcessingUnit",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("IdNameTable.ReferencedTable", "ProcessingUnit"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            // Block length, revisions per block and send-every-x-revision are sorted by Id rather
            // than by the default order.
            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.BlockLength, "Resampling.BlockLen",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("SortBy", "Id"),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Resampling_BlockLength"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            // Resampling type names are localized through the string resource key
            // "Resampling_Type".
            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ResamplingType, "Resampling.ResamplingType",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("IdNameTable.LocalizedString", true),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Resampling_Type"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        new KeyValueObject("IdNameTable.StringResourceKey", "Resampling_Type")
                }));

            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.RevisionPerBlock, "Resampling.RevPerBlock",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("SortBy", "Id"),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Resampling_RevisionPerBlock"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));

            IdNameTableDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.SendEveryXRevision, "Resampling.SendEveryXrev",
                QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>()
                {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("ExcludeWildcard", true),
                        new KeyValueObject("DisplayIndex", 0),
                        new KeyValueObject("SortBy", "Id"),
                        new KeyValueObject("IdNameTable.ReferencedTable", "Resampling_SendEveryXRevision"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
                }));
        }
    }
}
