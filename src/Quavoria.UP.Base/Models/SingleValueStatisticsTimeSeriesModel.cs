/*
 * Configures and runs a single-value statistics query that returns a time series from the result
 * database. Initialize must run before use: it creates default parameter objects, builds the
 * query-object definitions and hands the filtered set to QueryObjectList. ExecuteCommand checks
 * the database connection and then delegates to IResultDbCommands, passing this model as the query
 * description. SetValue and SetThematicModelProperties assign properties by name through
 * reflection, including those of the two parameter objects, and MakeCopy duplicates both parameter
 * objects along with the query list.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models.ResultDatabase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class SingleValueStatisticsTimeSeriesModel : SingleValueStatisticsModel, ISingleValueStatisticsTimeSeries
    {
        public override string Name { get { return ThematicModelType.SingleValueStatisticsTimeSeries.ToString(); } }

        public SvalStatParameters BaseParameters { get; set; }
        public SvalStatDistParameters DistributionParameters { get; set; }

        public SingleValueStatisticsTimeSeriesModel() : base(ThematicModelType.SingleValueStatisticsTimeSeries) 
        {
            StatisticsType = SingleValueStatistics.TimeSeries;
        }

        public SingleValueStatisticsTimeSeriesModel(string displayName, FMLine line) : base(ThematicModelType.SingleValueStatisticsTimeSeries, displayName, line)
        {
            StatisticsType = SingleValueStatistics.TimeSeries;
        }

        /// <summary>
        /// Also points the query list at the given result-database connection and marks the result
        /// database as its target; the other constructors leave both unchanged.
        /// </summary>
        public SingleValueStatisticsTimeSeriesModel(string displayName, FMLine line, string connectionString) : base(ThematicModelType.SingleValueStatisticsTimeSeries, displayName, line)
        {
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            StatisticsType = SingleValueStatistics.TimeSeries;
        }

        /// <summary>
        /// A failed connection test throws with the manager's error message. Only the Report return
        /// type produces data: LoadIdNameTables fetches the protocol cross-reference, and any other
        /// command fetches the time series. Every other return type yields null.
        /// </summary>
        public async override Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => { });
            var loginStatus = dbManager.TestDatabaseConnection(3);
            if (loginStatus.Success == false)
            {
                throw new Exception("The database connection failed: " + loginStatus.ErrorMessage);
            }
            object retVal = null;

            switch (ReturnType)
            {
                case WebApiReturnType.Report:
                    {
                        if (SelectedCommand == WebApiCommand.LoadIdNameTables)
                        {
                            retVal = (dbManager.DbCommands as IResultDbCommands).GetProtocolCrossReference(dbManager);
                        }
                        else
                        {
                            retVal = (dbManager.DbCommands as IResultDbCommands).GetSingleValuesTimeSeries(dbManager, this);
                        }
                        break;
                    }
            }
            return retVal;
        }


        /// <summary>
        /// Sets a public property of this model by name, ignoring unknown names. Convert.ChangeType
        /// throws when the value cannot be converted to the property's type, for example text that
        /// is not a number for an int property.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            PropertyInfo pInfo = this.GetType().GetProperty(propertyName);
            if (pInfo != null)
            {
                pInfo.SetValue(this, Convert.ChangeType(value, pInfo.PropertyType), null);
            }
        }

        /// <summary>
        /// Order matters here. The parameter objects are created only when null, so values restored
        /// beforehand survive. The definitions must be built before they are filtered against the
        /// excluded targets and passed to QueryObjectList.Initialize together with the restore
        /// flag.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            // These four targets are left out of this model's query objects.
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>()
            {
                QueryObjectTarget.AdditionalInfo,
                QueryObjectTarget.AdditionalKeys,
                QueryObjectTarget.ReferenceUnits,
                QueryObjectTarget.ShiftNames,
            };

            SelectedCommand = WebApiCommand.SelectData;
            
            if(BaseParameters == null)
            {
                BaseParameters = new SvalStatParameters();
            }

            if(DistributionParameters == null)
            {
                DistributionParameters = new SvalStatDistParameters();
            }

            CreateQueryObjectDefinitions();

            QueryObjectList.Initialize(Name, QueryObjectsDefinitions.Where(i => !ExcludeQueryObjectDefinitions.Contains(i.Target)).ToList(), restore);
        }


        /// <summary>
        /// The copy gets its own query list under the new name and both parameter objects through
        /// their Copy methods. CopyBaseProperties carries over the base state, with isBackup passed
        /// through.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var copy = new SingleValueStatisticsTimeSeriesModel(newName, Line)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, Name),
            };

            copy.CopyBaseProperties(this, isBackup);

            copy.BaseParameters = this.BaseParameters.Copy();
            copy.DistributionParameters = this.DistributionParameters.Copy();
            
            return copy;
        }

        /// <summary>
        /// Keys are either a plain property name or "Parent.Child"; for example,
        /// "BaseParameters.Name" sets Name on BaseParameters. Only BaseParameters and
        /// DistributionParameters are handled as parents, so any other dotted key changes nothing.
        /// Only the first two segments are used, and unknown names are skipped without error.
        /// </summary>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {   
            foreach(KeyValueObject keyValueObject in thematicModelProperties)
            {
                if(keyValueObject.Key.Contains("."))
                {
                    string parentPropertyName = keyValueObject.Key.Split('.')[0];
                    string childPropertyName = keyValueObject.Key.Split('.')[1];

                    PropertyInfo pInfo = this.GetType().GetProperty(parentPropertyName);
                    if (pInfo != null)
                    {
                        pInfo = pInfo.PropertyType.GetProperty(childPropertyName);
                        if (pInfo != null)
                        {
                            if(parentPropertyName == "BaseParameters")
                            {
                                pInfo.SetValue(this.BaseParameters, Convert.ChangeType(keyValueObject.ObjectValue, pInfo.PropertyType), null);
                            }
                            if (parentPropertyName == "DistributionParameters")
                            {
                                pInfo.SetValue(this.DistributionParameters, Convert.ChangeType(keyValueObject.ObjectValue, pInfo.PropertyType), null);
                            }
                        }
                    }
                } 
                else
                {
                    PropertyInfo pInfo = this.GetType().GetProperty(keyValueObject.Key);
                    if (pInfo != null)
                    {
                        pInfo.SetValue(this, Convert.ChangeType(keyValueObject.ObjectValue, pInfo.PropertyType), null);
                    }
                }
            }
        }

        public override void CreateQueryObjectDefinitions()
        {
            base.CreateQueryObjectDefinitions();
        }

        /// <summary>
        /// Returns the name selected for the Instrument query target through the base class lookup.
        /// </summary>
        public string GetSelectedInstrument()
        {
            return GetSelectedItemName(QueryObjectTarget.Instrument);
        }
    }
}
