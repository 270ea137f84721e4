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
    /// Boxplot form of the single-value statistics, with stick parameters and sort options from
    /// SingleValuesBoxplotSort.
    /// </summary>
    public class SingleValueStatisticsBoxplotModel : SingleValueStatisticsModel, ISingleValueStatisticsBoxplot
    {
        /// <summary>
        /// The name doubles as the key passed to QueryObjectList.Initialize and MakeCopy.
        /// </summary>
        public override string Name => ThematicModelType.SingleValueStatisticsBoxplot.ToString();

        /// <summary>
        /// Statistics function-specific parameters which are not Filter objects
        /// </summary>
        public SvalStatStickParameters Parameters { get; set; }

        /// <summary>
        /// Standard constructor needed for deserialization
        /// </summary>
        public SingleValueStatisticsBoxplotModel()
            : base(ThematicModelType.SingleValueStatisticsBoxplot)
        {
            // Parameters stays null until Initialize is called.
            StatisticsType = SingleValueStatistics.Boxplot;
        }

        public SingleValueStatisticsBoxplotModel(string displayName, FMLine line)
            : base(ThematicModelType.SingleValueStatisticsBoxplot, displayName, line)
        {
            // The base constructor has already initialized this model, so Parameters exists.
            StatisticsType = SingleValueStatistics.Boxplot;
        }

        public SingleValueStatisticsBoxplotModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.SingleValueStatisticsBoxplot, displayName, line)
        {
            // Set after the query object list has been initialized by the base constructor.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            StatisticsType = SingleValueStatistics.Boxplot;
        }

        /// <summary>
        /// Command/Query from DatabaseCommands class which calls the specialized
        /// delegation function to trigger the SQL stored procedure based on the thematic model type
        /// </summary>
        /// <param name="dbManager">Database connection that should be used</param>
        /// <returns></returns>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            // Completes at once; the work below runs synchronously.
            await Task.Run(() => { });

            // A failed connection test throws before any query is issued.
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
                    returnValue = (dbManager.DbCommands as IResultDbCommands).GetProtocolCrossReference(dbManager);
                }
                else
                {
                    // Throws if DbCommands is not an IResultDbCommands.
                    returnValue = (dbManager.DbCommands as IResultDbCommands).GetSingleValuesBoxplot(dbManager, this);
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
            // Unknown names are ignored; conversion errors throw.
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

            // Resets the command on each initialization.
            SelectedCommand = WebApiCommand.SelectData;

            // Keeps deserialized parameters and creates defaults only when missing.
            if (Parameters == null)
            {
                Parameters = new SvalStatStickParameters();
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
            // The copied list replaces the one built by the constructor.
            SingleValueStatisticsBoxplotModel singleValuesModel = new SingleValueStatisticsBoxplotModel(newName, Line)
            {
                QueryObjectList = QueryObjectList.MakeCopy(newName, Name)
            };

            singleValuesModel.CopyBaseProperties(this, isBackup);
            // A separate parameter copy, so the models do not share state.
            singleValuesModel.Parameters = Parameters.Copy();

            return singleValuesModel;
        }

        /// <summary>
        /// Sets the ThematicModels properties from a list of KeyValueObjects
        /// </summary>
        /// <param name="thematicModelProperties"></param>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            // Only "Parameters.X" dotted keys reach the parameters; other dotted keys are dropped.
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
                            // Requires Parameters to be non-null.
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
            // Base definitions first, so the OrderBy guard can detect an existing entry.
            base.CreateQueryObjectDefinitions();
            InitializeQueryObjectDefinitions();
        }

        /// <summary>
        /// Initialize query object definitions for the single values boxplot
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            #region OrderBy

            // Like the table sort at display index 17, but its choices come from the
            // SingleValuesBoxplotSort enum.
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
                        new KeyValueObject(@"OrderByEnumName", nameof(SingleValuesBoxplotSort)),
                    }
                ));
            }

            #endregion OrderBy
        }
    }
}
