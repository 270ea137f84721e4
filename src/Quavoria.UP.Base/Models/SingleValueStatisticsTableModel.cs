using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Table form of the single-value statistics, with its own table parameters, a Serial filter
    /// and sort options from SingleValuesSort.
    /// </summary>
    public class SingleValueStatisticsTableModel : SingleValueStatisticsModel, ISingleValueStatisticsTable
    {
        /// <summary>
        /// The name doubles as the key passed to QueryObjectList.Initialize and MakeCopy.
        /// </summary>
        public override string Name => ThematicModelType.SingleValueStatisticsTable.ToString();

        /// <summary>
        /// Statistics function-specific parameters which are not Filter objects
        /// </summary>
        public SvalStatTableParameters Parameters { get; set; }

        /// <summary>
        /// Standard constructor needed for deserialization
        /// </summary>
        public SingleValueStatisticsTableModel()
            : base(ThematicModelType.SingleValueStatisticsTable) // is needed to have correct WebApiCommands in model element!
        {
            // The base constructor used here does not initialize, so the caller must call
            // Initialize before Parameters is set.
            StatisticsType = SingleValueStatistics.Table;
        }

        public SingleValueStatisticsTableModel(string displayName, FMLine line)
            : base(ThematicModelType.SingleValueStatisticsTable, displayName, line)
        {
            // The base constructor has already run Initialize by now, with this type's override,
            // so Parameters exists.
            StatisticsType = SingleValueStatistics.Table;
        }

        public SingleValueStatisticsTableModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.SingleValueStatisticsTable, displayName, line)
        {
            // Set after the base constructor has initialized, so the query object list has already
            // been built before this connection string is assigned.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            StatisticsType = SingleValueStatistics.Table;
        }

        /// <summary>
        /// Command/Query from DatabaseCommands class which calls the specialized
        /// delegation function to trigger the SQL stored procedure based on the thematic model type
        /// </summary>
        /// <param name="dbManager">Database connection that should be used</param>
        /// <returns></returns>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            // Completes at once; the checks and the query below then run synchronously on the
            // caller's thread.
            await Task.Run(() => { });

            // Tests the connection before any query and throws with the reported error message if
            // it fails.
            var testConnection = dbManager.TestDatabaseConnection(3);
            if (!testConnection.Success)
            {
                throw new Exception(@"The database connection failed: " + testConnection.ErrorMessage);
            }

            object returnValue = null;
            // Any return type other than Report yields null.
            if (ReturnType == WebApiReturnType.Report)
            {
                if (SelectedCommand == WebApiCommand.LoadIdNameTables)
                {
                    // LoadIdNameTables returns the protocol cross reference instead of the
                    // statistics table.
                    returnValue = (dbManager.DbCommands as IResultDbCommands).GetProtocolCrossReference(dbManager);
                }
                else
                {
                    // The cast gives null if DbCommands is not an IResultDbCommands, and the call
                    // then throws.
                    returnValue = (dbManager.DbCommands as IResultDbCommands).GetSingleValuesTable(dbManager, this);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Set the parameter property which holds the name parameter.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // Same reflection lookup as in the base class; unknown names are ignored and
            // conversion errors throw.
            var prop = GetType().GetProperty(propertyName);

            if (prop != null)
            {
                prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType));
            }
        }

        /// <summary>
        /// Initializes the SingleValues Thematic model
        /// </summary>
        /// <param name="restore"></param>
        public override void Initialize(bool restore = false)
        {
            // define the query object targets which should not be added to the query object list initially
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>()
            {
                QueryObjectTarget.AdditionalInfo,
                QueryObjectTarget.AdditionalKeys,
                QueryObjectTarget.ReferenceUnits,
                QueryObjectTarget.ShiftNames,
            };

            // Resets the command on each initialization, as in the base class.
            SelectedCommand = WebApiCommand.SelectData;

            // Keeps parameters restored by deserialization and only creates defaults when none
            // exist.
            if (Parameters == null)
            {
                Parameters = new SvalStatTableParameters();
            }

            // Create the filter object definitions
            CreateQueryObjectDefinitions();

            // Initialize the query object list with the definitions
            QueryObjectList.Initialize(Name,
                QueryObjectsDefinitions.Where(i => !ExcludeQueryObjectDefinitions.Contains(i.Target)).ToList(), restore);
        }

        /// <summary>
        /// Creates a copy of this SingleValuesModel with a new name
        /// </summary>
        /// <param name="newName">New name of the model</param>
        /// <param name="isBackup"></param>
        /// <returns>The new copy of the model</returns>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // The constructor initializes the new model; the copied list and parameters then
            // replace the generated ones.
            SingleValueStatisticsTableModel singleValuesModel = new SingleValueStatisticsTableModel(newName, Line)
            {
                QueryObjectList = QueryObjectList.MakeCopy(newName, Name)
            };

            singleValuesModel.CopyBaseProperties(this, isBackup);
            // Parameters are copied last so the copy does not share this instance's parameter
            // object.
            singleValuesModel.Parameters = Parameters.Copy();

            return singleValuesModel;
        }

        /// <summary>
        /// Sets the ThematicModels properties from a list of KeyValueObjects
        /// </summary>
        /// <param name="thematicModelProperties"></param>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            // Only "Parameters.X" dotted keys are applied; other dotted keys and anything beyond
            // the second segment are ignored.
            foreach (var item in thematicModelProperties)
            {
                // child class parameteres of query filter objects do have a "."
                if (item.Key.Contains(@"."))
                {
                    var topLvlProp = item.Key.Split('.')[0];
                    var secLvlProp = item.Key.Split('.')[1];

                    var prop = GetType().GetProperty(topLvlProp);
                    if (prop != null)
                    {
                        prop = prop.PropertyType.GetProperty(secLvlProp);
                        if (prop != null)
                        {
                            // Sets the value on the current Parameters instance, which must not be
                            // null at this point.
                            if (topLvlProp == "Parameters")
                            {
                                prop.SetValue(Parameters, Convert.ChangeType(item.ObjectValue, prop.PropertyType));
                            }
                        }
                    }
                }
                else
                {
                    var prop = GetType().GetProperty(item.Key);

                    if (prop != null)
                    {
                        prop.SetValue(this, Convert.ChangeType(item.ObjectValue, prop.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the SingleValuesModel-specific query object definitions
        /// </summary>
        public override void CreateQueryObjectDefinitions()
        {
            // Base definitions come first so the Serial and OrderBy guards see what already
            // exists.
            base.CreateQueryObjectDefinitions();
            InitializeQueryObjectDefinitions();
        }

        /// <summary>
        /// Initializes query object definitions for the single values table
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            #region Serial

            // Serial is a value-list filter on MainData.Serial at display index 4.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Serial))
            {
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.Serial,
                    queryKey: @"MainData.Serial",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.ValueList,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject(@"DisplayIndex", 4),
                    }
                ));
            }

            #endregion Serial

            #region OrderBy

            // The sort entry uses a placeholder column and is omitted from the WHERE clause; its
            // choices come from the SingleValuesSort enum.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.OrderBy))
            {
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.OrderBy,
                    queryKey: @"Dummy.Dummy",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.OrderBy,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.Omit),
                        new KeyValueObject(@"DisplayIndex", 17),
                        new KeyValueObject(@"OrderByEnumName", nameof(SingleValuesSort)),
                    }
                ));
            }

            #endregion OrderBy
        }
    }
}
