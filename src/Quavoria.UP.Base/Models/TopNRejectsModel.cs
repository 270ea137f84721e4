/*
 * Models a result-database query for the most frequent rejects, with the count of entries starting
 * at 10. Initialize ensures an error-code filter, an error-group filter and a group-by definition
 * exist, then builds the existing query object list from them; CreateQueryObjectDefinitions adds
 * the same three back after a base rebuild. Properties can be set by name, and the key/value path
 * also handles enum-typed properties. MakeCopy keeps a renamed copy of the query object list along
 * with the count and the label choice.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class TopNRejectsModel : ThematicModel, ITopNRejects
    {
        #region Properties

        public override string Name => ThematicModelType.TopNRejects.ToString();

        /// <summary>
        /// Built like the other report labels: the localized prefix plus ": " when non-empty, then
        /// DisplayName or Name, then the line in parentheses. An empty localized string and an
        /// empty SelectedLine give just "TopNRejects" when there is no display name.
        /// </summary>
        public override string Label => (string.IsNullOrEmpty(Util.GetLocalizedString("Enum_ThematicModelType.TopNRejects")) ? "" : Util.GetLocalizedString("Enum_ThematicModelType.TopNRejects") + ": ") + (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName) + (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");

        public bool ShowCount { get; set; }

        public TopNRejectsLabel RejectsLabel { get; set; }

        /// <summary>
        /// The property initializer applies under every constructor, including the parameterless
        /// one, so the value is 10 until SetValue or a property list changes it.
        /// </summary>
        public int TopNCount { get; set; } = 10;

        #endregion

        #region Constructors

        public TopNRejectsModel() : base(ThematicModelType.TopNRejects) { }

        public TopNRejectsModel(string displayName, FMLine line)
            : base(ThematicModelType.TopNRejects, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        /// <summary>
        /// The settings are written before Initialize, which works because Initialize reuses the
        /// same list instance rather than replacing it.
        /// </summary>
        public TopNRejectsModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.TopNRejects, displayName, line, QuavoriaDbType.ResultDb)
        {
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Report returns a DataSet with the rejects table first and the test count overview
        /// second; DataTable returns only the rejects table; any other return type, or a null table,
        /// gives null.
        /// </summary>
        public override async Task<dynamic> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => { });  // Prevent warning CS1998.

            // Get connection database login.
            var testLogin = dbManager.TestDatabaseConnection();
            if (!testLogin.Success)
            {
                throw new Exception("The database connection failed: " + testLogin.ErrorMessage);
            }

            dynamic result = null;

            if (ReturnType == WebApiReturnType.Report)
            {
                var resultDbCommands = dbManager.DbCommands as IResultDbCommands;
                var dataTable = resultDbCommands.GetTopNRejects(dbManager, this);
                if (dataTable == null)
                    return result;

                // The count overview is only queried once the rejects table is known to be
                // non-null.
                var countOverviewDataTable = resultDbCommands.GetTestCountOverview(dbManager, this);
                if (countOverviewDataTable == null)
                    return result;

                var dataSet = new DataSet
                {
                    Tables = { dataTable, countOverviewDataTable }
                };
                return dataSet;
            }
            else if (ReturnType == WebApiReturnType.DataTable)
            {
                var resultDbCommands = dbManager.DbCommands as IResultDbCommands;
                var dataTable = resultDbCommands.GetTopNRejects(dbManager, this);
                return dataTable;
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Unlike SetThematicModelProperties, this uses Convert.ChangeType alone, which cannot
        /// produce enum values. A name or number for an enum-typed property such as RejectsLabel
        /// throws here.
        /// </summary>
        public override void SetValue(string propertyName, dynamic value)
        {
            var p = GetType().GetProperty(propertyName);
            if (p != null)
            {
                p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
            }
        }

        /// <summary>
        /// Definitions are completed before QueryObjectList.Initialize consumes them, and restore
        /// is passed through.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            SelectedCommand = WebApiCommand.SelectData;
            InitializeQueryObjectDefinitions();
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        /// <summary>
        /// The list built by the constructor is replaced with a copy of this model's list.
        /// TopNCount and RejectsLabel are copied after the base properties.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var model = new TopNRejectsModel(newName, Line)
            {
                QueryObjectList = QueryObjectList.MakeCopy(newName, Name)
            };
            model.CopyBaseProperties(this, isBackup);
            model.TopNCount = TopNCount;
            model.RejectsLabel = RejectsLabel;
            return model;
        }

        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (var keyValue in thematicModelProperties)
            {
                // Ignored keys contain a ".".
                if (keyValue.Key.Contains("."))
                    continue;
                var p = GetType().GetProperty(keyValue.Key);
                if (p != null)
                {
                    object rawValue = keyValue.ObjectValue;
                    // Enum-typed properties take text through Enum.Parse, which is case-sensitive
                    // and throws for an unknown name, and numbers through Enum.ToObject, which
                    // accepts values with no named member. Other types use Convert.ChangeType, so
                    // ("TopNCount", "5") sets 5.
                    var converted = p.PropertyType.IsEnum
                        ? (rawValue is string enumText ? Enum.Parse(p.PropertyType, enumText) : Enum.ToObject(p.PropertyType, rawValue))
                        : Convert.ChangeType(rawValue, p.PropertyType);
                    p.SetValue(this, converted, null);
                }
            }
        }

        /// <summary>
        /// Restores the three model-specific definitions after the base rebuilds its set.
        /// </summary>
        public override void CreateQueryObjectDefinitions()
        {
            base.CreateQueryObjectDefinitions();
            InitializeQueryObjectDefinitions();
        }

        /// <summary>
        /// Each definition is added only if its target is missing, so repeated calls cannot
        /// duplicate any of them. Their display indexes 12, 13 and 14 follow one another in the
        /// order added.
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorCode))
            {
                // This is an AND-concatenated value-list filter on ErrorData.FkInternCode.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ErrorCode, "ErrorData.FkInternCode",
                    QueryObjectSource.Database, QueryObjectType.ValueList, QuavoriaDbType.ResultDb,
                    new List<KeyValueObject>
                    {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("DisplayIndex", 12),
                     }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
                // This matches the error-group filter of the rejects-by-shift model, except that
                // its display index is 13 so it comes after the error-code filter.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ErrorGroups, "AceErrorSelection.GroupId",
                    QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ResultDb,
                    new List<KeyValueObject>
                    {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("DisplayIndex", 13),
                        new KeyValueObject("SortBy", "Name"),
                        new KeyValueObject("WrapInViewModelContainer", true),
                        new KeyValueObject("ViewModelContainerKey", "ErrorGroups"),
                        new KeyValueObject("IdNameTable.ReferencedTable", "AceErrorGroup"),
                        new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        new KeyValueObject("IdNameTable.Items", new List<IdNameTableItem>
                        {
                            new IdNameTableItem(-3, "Only Errors", "Enum_ErrorGroups.OnlyErrors", "null"),
                            new IdNameTableItem(-2, "Only Warnings", "Enum_ErrorGroups.OnlyWarnings", "null")
                        }),
                     }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.TopNGroupBy))
            {
                // Unlike the two filters above, this definition uses SqlPart.Group instead of a
                // WHERE construction. It is flagged invisible, active and expanded, with its own
                // container key.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.TopNGroupBy, "DummyTable.TopNGroupBy",
                    QueryObjectSource.Database, QueryObjectType.GroupBy, QuavoriaDbType.ResultDb,
                    new List<KeyValueObject>
                    {
                        new KeyValueObject("DisplayIndex", 14),
                        new KeyValueObject("SqlConstruction", SqlPart.Group),
                        new KeyValueObject("IsVisible", false),
                        new KeyValueObject("IsActive", true),
                        new KeyValueObject("IsMenuExpanded", true),
                        new KeyValueObject("WrapInViewModelContainer", true),
                        new KeyValueObject("ViewModelContainerKey", "TopNGroupBy"),
                    }));
            }
        }

        #endregion
    }
}
