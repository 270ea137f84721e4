/*
 * Models a result-database query that reports rejects per shift, returning the rejects table
 * together with a test count overview. Unlike the simpler models, Initialize keeps the existing
 * query object list: it first ensures an error-group filter definition exists, then builds the
 * list from the definitions. Before querying, ExecuteCommand refreshes the base-type flag from the
 * query object list, so the database commands receive a model with a current flag. MakeCopy
 * carries over a renamed copy of the query object list instead of the one built by its
 * constructor.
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
    public class RejectsByShiftModel : ThematicModel, IRejectsByShift
    {
        #region Properties

        public override string Name => ThematicModelType.RejectsByShift.ToString();

        /// <summary>
        /// Joins a localized prefix followed by ": " (omitted when the lookup is empty), then
        /// DisplayName or Name if DisplayName is empty, then the selected line in parentheses. With
        /// prefix "Rejects by shift", no display name and line "L1", the result is "Rejects by
        /// shift: RejectsByShift (L1)".
        /// </summary>
        public override string Label => (string.IsNullOrEmpty(Util.GetLocalizedString("Enum_ThematicModelType.RejectsByShift")) ? "" : Util.GetLocalizedString("Enum_ThematicModelType.RejectsByShift") + ": ") + (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName) + (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");

        public int ShiftId { get; set; }

        public bool IsBaseType { get; set; }

        #endregion

        #region Constructors

        public RejectsByShiftModel() : base(ThematicModelType.RejectsByShift) { }

        public RejectsByShiftModel(string displayName, FMLine line)
            : base(ThematicModelType.RejectsByShift, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        /// <summary>
        /// Here the connection settings are written before Initialize, which works because this
        /// Initialize initializes the existing list instead of assigning a new one.
        /// </summary>
        public RejectsByShiftModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.RejectsByShift, displayName, line, QuavoriaDbType.ResultDb)
        {
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A Report yields a DataSet with the rejects table first and the count overview second. If
        /// either query returns null, or the return type is not Report, the result is null and no
        /// partial DataSet is produced.
        /// </summary>
        public override async Task<dynamic> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => {});  // Prevent warning CS1998.

            // Get connection database login.
            var testLogin = dbManager.TestDatabaseConnection();
            if (!testLogin.Success)
            {
                throw new Exception("The database connection failed: " + testLogin.ErrorMessage);
            }

            dynamic result = null;

            if (ReturnType == WebApiReturnType.Report)
            {
                // This is set on the model before it is passed to GetRejectsByShift, so the
                // command sees the flag for the current query objects.
                IsBaseType = QueryObjectList.IsBaseType();

                var resultDbCommands = dbManager.DbCommands as IResultDbCommands;
                var dataTable = resultDbCommands.GetRejectsByShift(dbManager, this);
                if (dataTable == null)
                    return result;

                var countOverviewDataTable = resultDbCommands.GetTestCountOverview(dbManager, this);
                if (countOverviewDataTable == null)
                    return result;

                var dataSet = new DataSet
                {
                    Tables = { dataTable, countOverviewDataTable }
                };
                return dataSet;
            }

            return result;
        }

        public override void SetValue(string propertyName, dynamic value)
        {
            var p = GetType().GetProperty(propertyName);
            if (p != null)
            {
                p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
            }
        }

        /// <summary>
        /// The definitions must be completed before QueryObjectList.Initialize reads them. The
        /// restore flag is passed through unchanged.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            SelectedCommand = WebApiCommand.SelectData;
            InitializeQueryObjectDefinitions();
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        /// <summary>
        /// The constructor's Initialize builds a list, which the object initializer then replaces
        /// with a copy of this model's list under the new name. Of the model-specific fields, only
        /// ShiftId is copied; IsBaseType is recomputed on each report execution.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var model = new RejectsByShiftModel(newName, Line)
            {
                QueryObjectList = QueryObjectList.MakeCopy(newName, Name)
            };
            model.CopyBaseProperties(this, isBackup);
            model.ShiftId = ShiftId;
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
                    p.SetValue(this, Convert.ChangeType(keyValue.ObjectValue, p.PropertyType), null);
                }
            }
        }

        /// <summary>
        /// Rebuilds the base definitions, then adds the error-group filter back into the rebuilt
        /// set.
        /// </summary>
        public override void CreateQueryObjectDefinitions()
        {
            base.CreateQueryObjectDefinitions();
            InitializeQueryObjectDefinitions();
        }

        /// <summary>
        /// The target check keeps Initialize and CreateQueryObjectDefinitions from adding a second
        /// error-group definition when both run.
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
                // This is a multi-select filter on AceErrorSelection.GroupId, AND-concatenated
                // into the WHERE clause. It references AceErrorGroup by Id and adds two preset
                // items with ids -3 and -2.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ErrorGroups, "AceErrorSelection.GroupId",
                    QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ResultDb,
                    new List<KeyValueObject>
                    {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject("MultiSelection", true),
                        new KeyValueObject("DisplayIndex", 12),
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
        }

        #endregion
    }
}
