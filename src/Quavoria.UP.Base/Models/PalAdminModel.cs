using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// This thematic model is used to read and write data from a table in the database.
    /// It is used by the Pal admin page to retrieve and save changed database rows.
    /// </summary>
    public class PalAdminModel: ThematicModel, IReadableTable, IEditableSimpleTable
    {
        public override string Name => ThematicModelType.PalAdmin.ToString();

        /// <summary>
        /// If true, the database data of the table should be loaded and sent to the client
        /// in the response as a serialized DataSet object.
        /// If false, a table schema only should be delivered to the client.
        /// </summary>
        public bool SelectData { get; set; }

        /// <summary>
        /// If true, no data rows but only the table schema will be read from the database.<br/>
        /// If false, data rows are read. The number of rows is specified in the property
        /// 'LoadNRows'.
        /// </summary>
        public bool LoadSchemaOnly { get; set; }

        /// <summary>
        /// This property specifies how many rows to load from each table in the database.<br/>
        /// It is only used if the property 'LoadSchemaOnly' is false.
        /// </summary>
        public int LoadNRows { get; set; }

        /// <summary>
        /// This property is used when this thematic model is used to update or delete rows
        /// in the underlying database table. If set to true, the where part of the
        /// database command is also set. If false, the where part is omitted.<br/>
        /// An update or delete without a where condition would update or delete all rows.
        /// </summary>
        public bool IncludeWherePart { get; set; }
        
        /// <summary>
        /// The list of rows that are to be updated or deleted from the underlying database table.<br/>
        /// This list is only used to produce SQL commands that modify table rows.
        /// </summary>
        public List<DatabaseRowDML> Rows { get; set; } = new List<DatabaseRowDML>();

        public PalAdminModel() : base(ThematicModelType.PalAdmin)
        {
            // The parameterless constructor sets only the target and does not call Initialize, so
            // the property defaults and query object definitions stay unset until Initialize is
            // called.
            Target = QuavoriaDbType.ResultDb;
        }

        /// <summary>
        /// Creates a PalAdminModel without an explicit connection string.
        /// </summary>
        /// <param name="displayName"></param>
        /// <param name="line"></param>
        public PalAdminModel(string displayName, FMLine line) : base(ThematicModelType.PalAdmin, displayName, line, QuavoriaDbType.ResultDb)
        {
            // Initialize sets the defaults: data is selected, 1000 rows per table, select command,
            // no where part.
            Initialize();
        }

        public PalAdminModel(string displayName, FMLine line, string connectionString) : base(ThematicModelType.PalAdmin, displayName, line, QuavoriaDbType.ResultDb)
        {
            // The explicit connection string and target must be on the query object list before
            // Initialize runs, so that later loads use this database.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize();
        }

        /// <summary>
        /// This method connects to the database and executes the command indicated by the property <b>SelectedCommand</b>.<br/>
        /// It returns the loaded data or the result of the executed SQL commands.
        /// </summary>
        /// <param name="dbManager"></param>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            // The empty Task.Run only gives the async method an await; all database work below
            // runs synchronously on the calling thread.
            await Task.Run(() => 
            {
                return;
            });
            
            //database connection
            DbLogin dbLogin = dbManager.TestDatabaseConnection(3);
            // The connection is tested with the argument 3 before anything else, so a failed login
            // ends in an exception instead of a partly executed command.
            if (!dbLogin.Success)
                throw new Exception("The database connection failed: " + dbLogin.ErrorMessage);

            //add the standard quavoria tables
            AddTables(dbManager);
            
            // Stays null when SelectedCommand is neither SelectData nor UpdateData, so the caller
            // receives null for any other command.
            object result = null;

            //Execute only select commands (selecting more than one table is possible)
            if (SelectedCommand == WebApiCommand.SelectData)
            {
                // AddTables must run first because the table info is loaded for the tables
                // collected in BaseTables.Tables, which Initialize leaves empty.
                List<DatabaseTable> databaseTables = dbManager.DbCommands.LoadDbTablesInfo(dbManager, BaseTables.Tables, true);
                result = dbManager.DbCommands.LoadDataTable(dbManager, this, databaseTables);
            }
            else if (SelectedCommand == WebApiCommand.UpdateData)
            {
                // The rows are first turned into SQL commands on the manager; ExecuteSqlCommands
                // then runs what was queued there, so the order of these two calls matters.
                dbManager.DbCommands.ConvertDatabaseRows2SqlCommands(dbManager, Rows);
                result = dbManager.ExecuteSqlCommands();
            }

            return result;
        }

        public override void SetValue(string propertyName, object value)
        {
            PropertyInfo property = GetType().GetProperty(propertyName);
            if (property != null)
            {
                // Convert.ChangeType throws when the value cannot be converted, for example "abc"
                // for an int property, and a null value fails for value-type properties such as
                // bool or int.
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType));
            }
        }

        public override void Initialize(bool restore = false)
        {
            BaseTables = new TableSelectionObject(new List<string>());
            // The definitions are cleared before being rebuilt, so a repeated Initialize never
            // leaves duplicate entries in the list.
            if (QueryObjectsDefinitions.Count > 0)
                QueryObjectsDefinitions.Clear();

            InitializeQueryObjectDefinitions();

            SelectData = true;
            LoadSchemaOnly = false;
            LoadNRows = 1000;
            SelectedCommand = WebApiCommand.SelectData;
            // The where part is off by default, so an update or delete affects all rows unless a
            // client explicitly sets it to true.
            IncludeWherePart = false;
        }

        public override ThematicModel MakeCopy(string newDisplayName, bool isBackup = false)
        {
            // IncludeWherePart and Rows are not carried over, so the copy starts with no where
            // part and an empty row list.
            var copy = new PalAdminModel(newDisplayName, Line)
            {
                SelectData = this.SelectData,
                SelectedCommand = this.SelectedCommand,
                LoadSchemaOnly = this.LoadSchemaOnly,
                LoadNRows = this.LoadNRows
            };
            copy.CopyBaseProperties(this, isBackup);

            return copy;
        }

        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            //Als API wird eine JSON-Nachricht mit einer Liste von Key-Value-Paaren
            //geschickt. Diese Objekte werden auf die Key-Value-Objekte der Properties und Queryobjects abgebildet.
            foreach (KeyValueObject keyValueObject in thematicModelProperties)
            {
                //Nested parameters are skipped here
                if (keyValueObject.Key.Contains("."))
                    continue;

                // Keys that do not match a public property name are ignored silently; the same
                // conversion rules as in SetValue apply.
                PropertyInfo property = GetType().GetProperty(keyValueObject.Key);
                if (property != null)
                {
                    property.SetValue(this, Convert.ChangeType(keyValueObject.ObjectValue, property.PropertyType));
                }
            }
        }

        public override void CreateQueryObjectDefinitions()
        {
            this.InitializeQueryObjectDefinitions();
        }

        private void InitializeQueryObjectDefinitions()
        {
            // These definitions go into IdNameTableDefinitions, not QueryObjectsDefinitions, so
            // clearing QueryObjectsDefinitions in Initialize does not remove them; the Any checks
            // keep each target from being added twice.
            if (!IdNameTableDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
                IdNameTableDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ErrorGroups, "AceErrorSelection.GroupId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 1),
                            new KeyValueObject("SortBy", "Name"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "AceErrorGroup"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        }));
            }

            if (!IdNameTableDefinitions.Any(i => i.Target == QueryObjectTarget.ShiftNames))
            {
                IdNameTableDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ShiftNames, "ShiftMinutes.ShiftId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 1),
                            new KeyValueObject("SortBy", "Name"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "ShiftNames"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        }));
            }
        }
    }
}
