/*
 * Describes a query over the parameter database that starts at ClavisIndex, adds
 * ClavisIndexExtended and ClavisIndexLimitsInfo, and lets the caller filter it through a fixed set
 * of query objects. Initialize builds the base table selection and the query object definitions,
 * then hands those definitions to QueryObjectList. The two full constructors run Initialize; the
 * parameterless one does not. AddTables later reads the LimitType and Instrument selections from
 * that list, looks up extra tables for them and joins each one to ClavisIndexLimitsInfo. MakeCopy
 * and the two reflection setters move state between instances or apply it from name/value pairs.
 */
using Quavoria.UP.Base.Database;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class ClavisIndexModel : ThematicModel, IReadableTable, IThematicModel, IEditableTable
    {
        /// <summary>
        /// Fixed to the enum name, so it does not follow DisplayName. Initialize passes it to
        /// QueryObjectList.Initialize, and MakeCopy passes it to QueryObjectList.MakeCopy.
        /// </summary>
        public override string Name
        {
            get { return ThematicModelType.ClavisIndex.ToString(); }
        }

        /// <summary>
        /// SelectData, InsertData, UpdateData and DeleteData are plain flags that Initialize,
        /// MakeCopy and the reflection setters write; nothing in this class reads them.
        /// </summary>
        public bool SelectData { get; set; }

        public bool InsertData { get; set; }

        public bool UpdateData { get; set; }

        public bool DeleteData { get; set; }

        public bool LoadSchemaOnly { get; set; }

        /// <summary>
        /// Row limit: Initialize sets it to 1000 and MakeCopy carries it over.
        /// </summary>
        public int LoadNRows { get; set; }

        public SqlCommandType CommandType { get; set; }

        /// <summary>
        /// Row2Update, Row2Copy and SingleRow start unset, SetDefaultValues4Properties clears them,
        /// and MakeCopy does not carry them over.
        /// </summary>
        public DatabaseRow Row2Update { get; set; }

        public DatabaseRow Row2Copy { get; set; }

        public DatabaseRow SingleRow { get; set; }

        public bool IncludeWherePart { get; set; }

        public string DeleteTarget { get; set; }

        /// <summary>
        /// Only sets Target. None of Initialize's table or query object setup runs, so this class
        /// adds nothing to BaseTables or the query object list until Initialize is called.
        /// </summary>
        public ClavisIndexModel()
        {
            Target = QuavoriaDbType.ParamDb;
        }

        /// <summary>
        /// Runs Initialize(false), so a model built here has its base tables, join rules and query
        /// object definitions ready.
        /// </summary>
        public ClavisIndexModel(string displayName, FMLine line)
            : base(ThematicModelType.ClavisIndex, displayName, line, QuavoriaDbType.ParamDb, null)
        {
            Initialize(false);
        }

        public ClavisIndexModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.ClavisIndex, displayName, line, QuavoriaDbType.ParamDb, null)
        {
            // The connection string and query target are stored on the list before Initialize,
            // which then builds the query objects on that same list.
            QueryObjectList.ParamDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ParamDb;
            Initialize(false);
        }

        #region >> Methods

        /// <summary>
        /// Only checks that the database can be reached and fetches no data. The argument 3 is
        /// passed through as given, a failed login throws with the manager's error message, and a
        /// working one returns null.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => { });

            DbLogin login = dbManager.TestDatabaseConnection(3);
            if (!login.Success)
            {
                throw new Exception("The database connection failed: " + login.ErrorMessage);
            }

            return null;
        }

        /// <summary>
        /// Resets the command state and the row references to their starting values; the
        /// Select/Insert/Update/Delete flags and LoadNRows are left as they are.
        /// </summary>
        public override void SetDefaultValues4Properties()
        {
            CommandType = SqlCommandType.Select;
            SelectedCommand = WebApiCommand.SelectData;
            Row2Copy = null;
            Row2Update = null;
            SingleRow = null;
            IncludeWherePart = false;
            DeleteTarget = "";
        }

        /// <summary>
        /// Looks up a public property by its exact name, and an unknown name is ignored without
        /// error. Convert.ChangeType throws when the value cannot become the property's type, for
        /// example null or the text abc for LoadNRows.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
            }
        }

        /// <summary>
        /// Creates a new TableSelectionObject on every call, so any tables and join rules that
        /// AddTables added earlier are dropped. The selection starts with three tables and two join
        /// rules, and registers LimitTypeId and EvalId of ClavisIndexLimitsInfo as selection
        /// columns.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            BaseTables = new TableSelectionObject(new List<string> { "ClavisIndex", "ClavisIndexExtended", "ClavisIndexLimitsInfo" });
            BaseTables.JoinRules.Add(new SqlJoinRule(new StringPair("ClavisIndex", "ClavisIndexExtended"), SqlJoin.InnerJoin, null));
            BaseTables.JoinRules.Add(new SqlJoinRule(new StringPair("ClavisIndexExtended", "ClavisIndexLimitsInfo"), SqlJoin.LeftJoin, null));
            BaseTables.SelectionColumns.Add(new SelectionColumnObject("ClavisIndexLimitsInfo", new List<ColumnValue>
            {
                new ColumnValue("ClavisIndexLimitsInfo", "LimitTypeId", true),
                new ColumnValue("ClavisIndexLimitsInfo", "EvalId", true)
            }));

            SelectData = true;
            InsertData = false;
            UpdateData = false;
            DeleteData = false;
            LoadSchemaOnly = false;
            LoadNRows = 1000;
            SelectedCommand = WebApiCommand.SelectData;
            CommandType = SqlCommandType.Select;
            IncludeWherePart = false;

            // The definitions must be filled before QueryObjectList.Initialize, which receives
            // them together with Name and the restore flag.
            InitializeQueryObjectDefinitions();
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        /// <summary>
        /// The constructor runs Initialize for the copy, so the copy starts with the three base
        /// tables and its own query object list; that list is then replaced by a copy of this
        /// model's list.
        /// </summary>
        public override ThematicModel MakeCopy(string newDisplayName, bool isBackup = false)
        {
            var copy = new ClavisIndexModel(newDisplayName, Line);
            copy.SelectData = SelectData;
            copy.InsertData = InsertData;
            copy.UpdateData = UpdateData;
            copy.DeleteData = DeleteData;
            copy.LoadSchemaOnly = LoadSchemaOnly;
            copy.LoadNRows = LoadNRows;
            copy.CommandType = CommandType;
            // SelectedCommand is set again below from this model, so the copy ends with this
            // model's command, not SelectData.
            copy.SelectedCommand = WebApiCommand.SelectData;
            copy.QueryObjectList = QueryObjectList.MakeCopy(newDisplayName, Name);
            copy.Target = Target;
            copy.ReturnType = ReturnType;
            copy.SelectedCommand = SelectedCommand;
            // The copy keeps its own table selection, filled with this model's tables and join
            // rules, so AddTables on either model changes only that model.
            copy.BaseTables.JoinRules.Clear();
            foreach (var rule in BaseTables.JoinRules)
            {
                copy.BaseTables.JoinRules.Add(rule);
            }
            // Tables are appended only when missing, so the three base tables from the copy's
            // Initialize are not listed twice. Example: a model holding ClavisIndex,
            // ClavisIndexExtended, ClavisIndexLimitsInfo and G1 gives the copy the same four
            // tables.
            foreach (string table in BaseTables.Tables)
            {
                if (!copy.BaseTables.Tables.Contains(table))
                {
                    copy.BaseTables.Tables.Add(table);
                }
            }
            return copy;
        }

        /// <summary>
        /// First throws if the list has no Instrument or no LimitType query object.
        /// InitializeQueryObjectDefinitions defines both, so Initialize must have run before this
        /// method.
        /// </summary>
        public override void AddTables(IDbManager databaseManager)
        {
            var instrumentObject = QueryObjectList.QueryObjects.First(i => i.Target == QueryObjectTarget.Instrument) as IdNameTableQueryObject;
            var limitTypeObject = QueryObjectList.QueryObjects.First(i => i.Target == QueryObjectTarget.LimitType) as IdNameTableQueryObject;
            int limitTypeId = 0;
            int instrumentId = 0;

            // Stops without changing anything when no limit type is selected, or when any selected
            // item is the wildcard * or has Id 0. The single | evaluates every operand, so all
            // three checks always run.
            if (limitTypeObject.IdNameTable.SelectedItems.Any(i => i.Name == "*" | i.Id == 0) | limitTypeObject.IdNameTable.SelectedItems.Count == 0)
            {
                return;
            }

            // After the guard above, no selected item is *, so this takes the first selected limit
            // type and ignores any further selections.
            limitTypeId = limitTypeObject.IdNameTable.SelectedItems.First(i => i.Name != "*").Id;

            // Instrument is optional: with nothing selected, or only *, instrumentId stays 0 and
            // is passed to GetGrexTableNames as 0.
            if (instrumentObject.IdNameTable.SelectedItems.Any(i => i.Name != "*"))
            {
                instrumentId = instrumentObject.IdNameTable.SelectedItems.First(i => i.Name != "*").Id;
            }

            List<string> grexTables = DbUtility.GetGrexTableNames(databaseManager, limitTypeId, instrumentId);
            // An empty result leaves tables and join rules exactly as they were. Otherwise the
            // rules are rebuilt from the two base joins, which drops the extra rules from an
            // earlier call, while tables added by an earlier call stay in Tables.
            if (grexTables.Count > 0)
            {
                BaseTables.JoinRules.Clear();
                BaseTables.JoinRules.Add(new SqlJoinRule(new StringPair("ClavisIndex", "ClavisIndexExtended"), SqlJoin.InnerJoin, null));
                BaseTables.JoinRules.Add(new SqlJoinRule(new StringPair("ClavisIndexExtended", "ClavisIndexLimitsInfo"), SqlJoin.LeftJoin, null));

                foreach (string table in grexTables)
                {
                    if (!BaseTables.Tables.Contains(table))
                    {
                        BaseTables.Tables.Add(table);
                    }

                    // Each extra table is inner-joined to ClavisIndexLimitsInfo on both
                    // ExtClavisId and EvalId. For tables G1 and G2, JoinRules ends with four
                    // rules: the two base joins, then ClavisIndexLimitsInfo to G1 and
                    // ClavisIndexLimitsInfo to G2.
                    var joinColumns = new List<StringPair>
                    {
                        new StringPair("[ClavisIndexLimitsInfo].[ExtClavisId]", "[" + table + "].[ExtClavisId]"),
                        new StringPair("[ClavisIndexLimitsInfo].[EvalId]", "[" + table + "].[EvalId]")
                    };
                    BaseTables.JoinRules.Add(new SqlJoinRule(new StringPair("ClavisIndexLimitsInfo", table), SqlJoin.InnerJoin, joinColumns));
                }
            }
        }

        /// <summary>
        /// Sets each pair through reflection in the same way as SetValue, but skips keys that
        /// contain a dot, so only this model's own property names are set here. Unknown names are
        /// ignored, and a value that cannot be converted throws.
        /// </summary>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (KeyValueObject item in thematicModelProperties)
            {
                if (!item.Key.Contains("."))
                {
                    var property = GetType().GetProperty(item.Key);
                    if (property != null)
                    {
                        property.SetValue(this, Convert.ChangeType(item.ObjectValue, property.PropertyType), null);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one definition per filter, giving its target, the Table.Column it filters, where
        /// its values come from, its type, the database and a list of settings. DisplayIndex
        /// numbers them 1 to 15 in this order: Mode, Instrument, Parameter, Location, Channel,
        /// Signal, LimitType, TestBench, Type, Store, Measure, Evaluation, EvaluationEnum,
        /// StoreLimit, OverrideProtected. Entries are appended to the list without clearing it
        /// first.
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.TestBench, "ClavisIndexExtended.BenchId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 8),
                new KeyValueObject("IdNameTable.ReferencedTable", "TestBench"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Type, "ClavisIndexExtended.TypeId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 9),
                new KeyValueObject("IdNameTable.ReferencedTable", "Type"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Store, "ClavisIndexExtended.Store", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 10),
                new KeyValueObject("IdNameTable.ReferencedTable", "Store"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            // Measure, StoreLimit and OverrideProtected are Boolean filters that take their values
            // from string resources rather than the database, and they set no MultiSelection.
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Measure, "ClavisIndexExtended.Measure", QueryObjectSource.StringResource, QueryObjectType.Boolean, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("DisplayIndex", 11),
                new KeyValueObject("IdNameTable.ReferencedTable", "DummyTable"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "DummyColumn")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Evaluation, "ClavisIndexLimitsInfo.EvalId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 12),
                new KeyValueObject("IdNameTable.ReferencedTable", "EvalId"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.EvaluationEnum, "ClavisIndexLimitsInfo.EvalEnumId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 13),
                new KeyValueObject("IdNameTable.ReferencedTable", "EvalEnum"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.StoreLimit, "ClavisIndexLimitsInfo.StoreLimit", QueryObjectSource.StringResource, QueryObjectType.Boolean, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("DisplayIndex", 14),
                new KeyValueObject("IdNameTable.ReferencedTable", "DummyTable"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "DummyColumn")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.OverrideProtected, "ClavisIndexLimitsInfo.OverrideProtected", QueryObjectSource.StringResource, QueryObjectType.Boolean, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("DisplayIndex", 15),
                new KeyValueObject("IdNameTable.ReferencedTable", "DummyTable"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "DummyColumn")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Signal, "ClavisIndex.ApplicationSignalId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 6),
                new KeyValueObject("IdNameTable.ReferencedTable", "ApplicationSignal"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Channel, "ClavisIndex.AnaChanId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 5),
                new KeyValueObject("IdNameTable.ReferencedTable", "Channel"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            // Instrument is the only filter with MultiSelection set to false, and its choices are
            // limited to rows whose IsAvailable is 1. AddTables reads its selection.
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Instrument, "ClavisIndex.InstrumentId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", false),
                new KeyValueObject("DisplayIndex", 2),
                new KeyValueObject("IdNameTable.ReferencedTable", "Instrument"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                new KeyValueObject("IdNameTable.FilterColumn", "IsAvailable"),
                new KeyValueObject("IdNameTable.FilterColumnValues", new List<int> { 1 })
            }));
            // Parameter choices are filtered by InstrumentId, with a reference to the Instrument
            // filter.
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Parameter, "ClavisIndex.InstrParamId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 3),
                new KeyValueObject("IdNameTable.ReferencedTable", "InstrumentParam"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                new KeyValueObject("IdNameTable.FilterColumn", "InstrumentId"),
                new KeyValueObject("IdNameTable.FilterColumnReference", "Instrument")
            }));
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Mode, "ClavisIndex.ModeId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 1),
                new KeyValueObject("IdNameTable.ReferencedTable", "Mode"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            // Id -1 is excluded from the Location choices.
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.Location, "ClavisIndex.LocationId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 4),
                new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int> { -1 }),
                new KeyValueObject("IdNameTable.ReferencedTable", "Location"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id")
            }));
            // LimitType lists GrexBaseGroup rows whose LimitGrex is 1, with localized names.
            // AddTables needs a selection here before it adds any table.
            QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.LimitType, "ClavisIndexLimitsInfo.LimitTypeId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ParamDb, new List<KeyValueObject>
            {
                new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                new KeyValueObject("MultiSelection", true),
                new KeyValueObject("DisplayIndex", 7),
                new KeyValueObject("IdNameTable.ReferencedTable", "GrexBaseGroup"),
                new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                new KeyValueObject("IdNameTable.LocalizedString", true),
                new KeyValueObject("IdNameTable.FilterColumn", "LimitGrex"),
                new KeyValueObject("IdNameTable.FilterColumnValues", new List<int> { 1 })
            }));
        }

        #endregion >> Methods
    }
}
