/*
 * Holds the shared state of a thematic model (target database, command, return type, query object
 * collection, table selection and option flags) and the base behaviour that derived models
 * override. The four-argument constructor with a ResultDb target fills QueryObjectsDefinitions
 * with default query object definitions, then removes any target listed in
 * ExcludeQueryObjectDefinitions. One static Create overload builds a typed derived model from a
 * template model plus key/value properties and then snapshots it as a backup; the other rebuilds a
 * model through the object serializer. Persistence goes through ObjectSerializer<ThematicModel>.
 * The XmlInclude and KnownType lists on the class let the XML and data contract serializers handle
 * the listed derived types when they work through the base type.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// ThematicModel is the base class for all thematic models
    /// Note: If there is a need to change properties (=> serialize the change), we should take the fine grained approach i.e. call 
    /// the Serialize() method only for the actual object we want to serialize and NOT for the whole ThematicModel.
    /// </summary>

    [XmlInclude(typeof(ClavisIndexModel))]
    [XmlInclude(typeof(ResamplingParametersModel))]
    [XmlInclude(typeof(TestResultCountModel))]
    [XmlInclude(typeof(RejectMessagesModel))]
    [XmlInclude(typeof(TopNRejectsModel))]
    [XmlInclude(typeof(AllSingleValuesModel))]
    [XmlInclude(typeof(GeneralThematicModel))]
    [XmlInclude(typeof(RejectsByShiftModel))]
    [XmlInclude(typeof(SingleValuesOfSerialModel))]
    [XmlInclude(typeof(SingleValueStatisticsModel))]
    [XmlInclude(typeof(SingleValueStatisticsTableModel))]
    [XmlInclude(typeof(SingleValueStatisticsBoxplotModel))]
    [XmlInclude(typeof(SingleValueStatisticsTimeSeriesModel))]
    [XmlInclude(typeof(PalAdminModel))]
    [XmlInclude(typeof(ResultHistoryModel))]
    [XmlInclude(typeof(ResultHistoryCountModel))]
    [XmlInclude(typeof(ResultHistoryRejectsModel))]
    [XmlInclude(typeof(CurrentRejectsModel))]
    [XmlInclude(typeof(LinesActivityModel))]
    [XmlInclude(typeof(RepetitiveAnalysisModel))]
    [XmlInclude(typeof(ThematicModelType))]
    [XmlInclude(typeof(DatabaseMonitoringModel))]

    [KnownType(typeof(ClavisIndexModel))]
    [KnownType(typeof(ResamplingParametersModel))]
    [KnownType(typeof(TestResultCountModel))]
    [KnownType(typeof(RejectMessagesModel))]
    [KnownType(typeof(TopNRejectsModel))]
    [KnownType(typeof(AllSingleValuesModel))]
    [KnownType(typeof(GeneralThematicModel))]
    [KnownType(typeof(RejectsByShiftModel))]
    [KnownType(typeof(SingleValuesOfSerialModel))]
    [KnownType(typeof(SingleValueStatisticsModel))]
    [KnownType(typeof(SingleValueStatisticsTableModel))]
    [KnownType(typeof(SingleValueStatisticsBoxplotModel))]
    [KnownType(typeof(SingleValueStatisticsTimeSeriesModel))]
    [KnownType(typeof(PalAdminModel))]
    [KnownType(typeof(ResultHistoryModel))]
    [KnownType(typeof(ResultHistoryCountModel))]
    [KnownType(typeof(ResultHistoryRejectsModel))]
    [KnownType(typeof(CurrentRejectsModel))]
    [KnownType(typeof(LinesActivityModel))]
    [KnownType(typeof(RepetitiveAnalysisModel))]
    [KnownType(typeof(DatabaseMonitoringModel))]
    [KnownType(typeof(ThematicModelType))]
    public class ThematicModel : ISerializableObject, IThematicModel
    {
        // Snapshot taken by SetBackup and handed out by GetBackup; it stays in memory only and is
        // left out of both XML and data contract output, so a deserialized model has no backup
        // until SetBackup is called.
        [IgnoreDataMember]
        [XmlIgnore]
        private ThematicModel _backupModel;
        // Runtime type name, so a RejectsByShiftModel instance yields "RejectsByShiftModel". Label
        // builds on it: with an empty DisplayName it is just Name; with DisplayName "Shift A" and
        // SelectedLine "L1" it is "Shift A (L1)"; with no SelectedLine it is "Shift A
        // (RejectsByShiftModel)".
        public virtual string Name => GetType().Name;
        /// <summary>
        /// The current FMLine
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public FMLine Line { get; set; }
        /// <summary>
        /// Member to support XML serialization
        /// </summary>
        public string SelectedLine { get; set; }
        /// <summary>
        /// Used when saving the modified model
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// The target QuavoriaDbType, i.e. ParamDb or ResultDb
        /// </summary>
        public QuavoriaDbType Target { get; set; }
        /// <summary>
        /// The type of the result data
        /// </summary>
        public WebApiReturnType ReturnType { get; set; }
        /// <summary>
        /// Command for querying DB data
        /// </summary>
        public WebApiCommand SelectedCommand { get; set; }
        /// <summary>
        /// The QueryObjectCollection containing all QueryObjects
        /// </summary>
        public QueryObjectCollection QueryObjectList { get; set; }
        /// <summary>
        /// A collection of QueryObjectInfo for system initiated creation of
        /// QueryObjects
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public List<QueryObjectInfo> QueryObjectsDefinitions { get; }
        /// <summary>
        /// A collection of QueryObjectInfo with definitions for the IdNameTable shown in the thematic models tables user choice panel
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public List<QueryObjectInfo> IdNameTableDefinitions { get; }
        /// <summary>
        /// A collection of QueryObjectTargets which are going to excluded from the use in the thematic model
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public List<QueryObjectTarget> ExcludeQueryObjectDefinitions { get; set; }
        /// <summary>
        /// Option to control if this model is to be stored in User Settings as the default 
        /// </summary>
        public bool IsStoredLast { get; set; }
        /// <summary>
        /// Collection of tables that given instance queries from
        /// </summary>
        public TableSelectionObject BaseTables { get; set; }
        /// <summary>
        /// Base (live) type
        /// </summary>
        public ThematicModelType ThematicModelType { get; set; }
        /// <summary>
        /// Basic label creation logic
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public virtual string Label => string.IsNullOrEmpty(DisplayName) ? Name : 
            DisplayName + (string.IsNullOrEmpty(SelectedLine) ? $" ({Name})" : $" ({SelectedLine})");
        /// <summary>
        /// Option to be able to pick a model as trigger model, subject to the models IsValid() 
        /// </summary>
        public bool IsFavourite { get; set; }
        /// <summary>
        /// Option to make a model also used a trigger model
        /// </summary>
        public bool ToBeTriggered { get; set; }
        /// <summary>
        /// Option to use a model as a trigger model for other models.
        /// </summary>
        public bool IsCallback { get; set; }

        // Blocks the parameterless Serialize() until Create(instanceName, sc) clears it, so a
        // model that was merely constructed or deserialized from XML is never written back through
        // a serializer context.
        protected bool m_isUnderConstruction = true;
        // Context used by the parameterless Serialize(); it is set by Create(instanceName, sc) and
        // by Serialize(sc), and is null otherwise.
        protected ObjectSerializerContext m_objectSerializerContext;

        /// <summary>
        /// Constructor needed for XML serialization
        /// </summary>
        public ThematicModel()
        {
            // Every collection is created here, so a serializer that fills properties after this
            // constructor finds non-null containers. ThematicModelType and Target keep their
            // default values, and no default query object definitions are added.
            Line = new FMLine();
            QueryObjectList = new QueryObjectCollection();
            QueryObjectsDefinitions = new List<QueryObjectInfo>();
            IdNameTableDefinitions = new List<QueryObjectInfo>();
            BaseTables = new TableSelectionObject();
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>();
        }

        /// <summary>
        /// Constructor for base class usage
        /// </summary>
        public ThematicModel(ThematicModelType thematicModelType)
        {
            // Same initialisation as the parameterless constructor plus the model type;
            // QueryObjectsDefinitions stays empty until CreateQueryObjectDefinitions is called.
            Line = new FMLine();
            ThematicModelType = thematicModelType;
            QueryObjectList = new QueryObjectCollection();
            QueryObjectsDefinitions = new List<QueryObjectInfo>();
            IdNameTableDefinitions = new List<QueryObjectInfo>();
            BaseTables = new TableSelectionObject();
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>();
        }

        /// <summary>
        /// Constructor for base class usage
        /// </summary>
        public ThematicModel(ThematicModelType thematicModelType, FMLine line)
        {
            // Unlike the other constructors, Line can end up null here; SelectedLine is filled
            // from the line's name only when a line is given, so a null line leaves both Line and
            // SelectedLine null.
            ThematicModelType = thematicModelType;
            Line = line;
            if (line != null)
                SelectedLine = line.Name;
            QueryObjectList = new QueryObjectCollection();
            QueryObjectsDefinitions = new List<QueryObjectInfo>();
            IdNameTableDefinitions = new List<QueryObjectInfo>();
            BaseTables = new TableSelectionObject();
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>();
        }

        /// <summary>
        /// Constructor for base class usage with predefined QueryObject definitions.
        /// </summary>
        public ThematicModel(ThematicModelType thematicModelType, string displayName, FMLine line, QuavoriaDbType target,
            List<QueryObjectTarget> excludeQueryObjectDefinitions = null)
        {
            // Only this constructor fills the default query object definitions, because it is the
            // only one that calls InitializeQueryObjectDefinitions.
            ThematicModelType = thematicModelType;
            DisplayName = displayName;
            Line = line;
            if (line != null)
                SelectedLine = line.Name;
            QueryObjectList = new QueryObjectCollection();
            QueryObjectsDefinitions = new List<QueryObjectInfo>();
            IdNameTableDefinitions = new List<QueryObjectInfo>();
            BaseTables = new TableSelectionObject();
            // A caller-supplied exclusion list is kept as that same List instance, so later
            // changes the caller makes to it also apply to this model.
            if (excludeQueryObjectDefinitions == null)
                ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>();
            else
                ExcludeQueryObjectDefinitions = excludeQueryObjectDefinitions;
            // Target and the exclusion list must both be set before the initialisation call: the
            // defaults are added only when Target is ResultDb, and the removals read
            // ExcludeQueryObjectDefinitions.
            Target = target;
            InitializeQueryObjectDefinitions();
        }

        /// <summary>
        /// Method to check the instantiated object for errors
        /// </summary>
        /// <returns></returns>
        public string IsValid()
        {
            // An empty string means the model passed every check.
            string returnValue = "";
            if (SelectedCommand == WebApiCommand.CommandUnknown)
                returnValue = "The ThematicModel's SelectedCommand is not defined.";
            // Only one message is returned. If both the command check and a collection check fail,
            // the collection message replaces the command message, because it is assigned later.
            if (QueryObjectList.QueryObjects == null)
                returnValue = "ThematicModel's QueryObjectCollection is not defined.";
            else if (QueryObjectList.QueryTarget == QuavoriaDbType.ParamDb && string.IsNullOrEmpty(QueryObjectList.ParamDbConnectionString))
                returnValue = "The connection string for the parameter database is not defined.";
            else if (QueryObjectList.QueryTarget == QuavoriaDbType.ResultDb && string.IsNullOrEmpty(QueryObjectList.ResultDbConnectionString))
                returnValue = "The connection string for the result database is not defined.";
            // Example: SelectedCommand defined, QueryTarget ResultDb and an empty
            // ResultDbConnectionString give the result-database message, while a ParamDb target
            // with a set ParamDbConnectionString gives "".
            return returnValue;
        }

        // Factory that turns a template model plus key/value properties into the derived model for
        // thematicModelType. Each derived model takes its display name and Line from the template,
        // not from the line argument, and has IsCallback set before the properties are applied.
        public static ThematicModel Create(ThematicModelType thematicModelType, List<KeyValueObject> thematicModelProperties, ThematicModel thematicModel, FMLine line, bool isCallback = false)
        {
            // Fallback result: any type not handled by the switch returns this base model, built
            // from the line argument, with IsCallback set but without the display name, without
            // the template's query objects and without the properties applied.
            var returnModel = new ThematicModel(thematicModelType, line);
            var displayName = thematicModel.DisplayName;
            returnModel.IsCallback = isCallback;
            switch (thematicModelType)
            {
                // The first three cases apply only the properties; no query objects or connection
                // string are taken from the template.
                case ThematicModelType.RepetitiveAnalysis:
                    var repetitiveAnalysisModel = new RepetitiveAnalysisModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    repetitiveAnalysisModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = repetitiveAnalysisModel;
                    break;
                case ThematicModelType.DatabaseMonitoring:
                    var databaseMonitoringModel = new DatabaseMonitoringModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    databaseMonitoringModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = databaseMonitoringModel;
                    break;
                case ThematicModelType.LinesActivity:
                    var linesActivity = new LinesActivityModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    linesActivity.SetThematicModelProperties(thematicModelProperties);
                    returnModel = linesActivity;
                    break;
                case ThematicModelType.ResultHistoryCount:
                    var resultHistoryCountModel = new ResultHistoryCountModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    // The query object settings are copied from the template, and then the result
                    // database connection string is assigned explicitly after the copy.
                    resultHistoryCountModel.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    resultHistoryCountModel.QueryObjectList.ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
                    resultHistoryCountModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = resultHistoryCountModel;
                    break;
                case ThematicModelType.ResultHistoryRejects:
                    var resultHistoryRejectsModel = new ResultHistoryRejectsModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    resultHistoryRejectsModel.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    resultHistoryRejectsModel.QueryObjectList.ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
                    resultHistoryRejectsModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = resultHistoryRejectsModel;
                    break;
                case ThematicModelType.SingleValueStatisticsTimeSeries:
                    var singleValueStatisticsTimeSeriesModel = new SingleValueStatisticsTimeSeriesModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    singleValueStatisticsTimeSeriesModel.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    singleValueStatisticsTimeSeriesModel.QueryObjectList.ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
                    singleValueStatisticsTimeSeriesModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = singleValueStatisticsTimeSeriesModel;
                    break;
                case ThematicModelType.SingleValueStatisticsBoxplot:
                    var singleValueStatisticsBoxplotModel = new SingleValueStatisticsBoxplotModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    singleValueStatisticsBoxplotModel.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    singleValueStatisticsBoxplotModel.QueryObjectList.ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
                    singleValueStatisticsBoxplotModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = singleValueStatisticsBoxplotModel;
                    break;
                case ThematicModelType.SingleValueStatisticsTable:
                    var singleValueStatisticsTableModel = new SingleValueStatisticsTableModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    singleValueStatisticsTableModel.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    singleValueStatisticsTableModel.QueryObjectList.ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
                    singleValueStatisticsTableModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = singleValueStatisticsTableModel;
                    break;
                case ThematicModelType.SingleValuesOfSerial:
                    // The nested initializer sets ResultDbConnectionString on the QueryObjectList
                    // that the constructor already created rather than replacing it; this case
                    // takes no other query object data from the template.
                    var singleValuesOfSerial = new SingleValuesOfSerialModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback,
                        QueryObjectList =
                        {
                            ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString
                        }
                    };
                    singleValuesOfSerial.SetThematicModelProperties(thematicModelProperties);
                    returnModel = singleValuesOfSerial;
                    break;
                case ThematicModelType.RejectsByShift:
                    var rejectsByShift = new RejectsByShiftModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    rejectsByShift.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    rejectsByShift.QueryObjectList.ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString;
                    rejectsByShift.SetThematicModelProperties(thematicModelProperties);
                    returnModel = rejectsByShift;
                    break;
                case ThematicModelType.AllSingleValues:
                    var allSingleValues = new AllSingleValuesModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback,
                        QueryObjectList =
                        {
                            ResultDbConnectionString = thematicModel.QueryObjectList.ResultDbConnectionString
                        }
                    };
                    allSingleValues.SetThematicModelProperties(thematicModelProperties);
                    returnModel = allSingleValues;
                    break;
                // SerialNumber, AllTests and RejectMessages all produce a RejectMessagesModel,
                // told apart by the model type passed in; these cases and the ones below copy the
                // query objects but do not assign the connection string separately.
                case ThematicModelType.SerialNumber:
                    var serialNumber = new RejectMessagesModel(displayName, thematicModel.Line, thematicModelType)
                    {
                        IsCallback = isCallback
                    };
                    serialNumber.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    serialNumber.SetThematicModelProperties(thematicModelProperties);
                    returnModel = serialNumber;
                    break;
                case ThematicModelType.AllTests:
                    var allTests = new RejectMessagesModel(displayName, thematicModel.Line, thematicModelType)
                    {
                        IsCallback = isCallback
                    };
                    allTests.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    allTests.SetThematicModelProperties(thematicModelProperties);
                    returnModel = allTests;
                    break;
                case ThematicModelType.RejectMessages:
                    var rejectMessages = new RejectMessagesModel(displayName, thematicModel.Line, thematicModelType)
                    {
                        IsCallback = isCallback
                    };
                    rejectMessages.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    rejectMessages.SetThematicModelProperties(thematicModelProperties);
                    returnModel = rejectMessages;
                    break;
                case ThematicModelType.TopNRejects:
                    var topNRejects = new TopNRejectsModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    topNRejects.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    topNRejects.SetThematicModelProperties(thematicModelProperties);
                    returnModel = topNRejects;
                    break;
                case ThematicModelType.TestResultCount:
                    var testResultCountModel = new TestResultCountModel(displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    testResultCountModel.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    testResultCountModel.SetThematicModelProperties(thematicModelProperties);
                    returnModel = testResultCountModel;
                    break;
                case ThematicModelType.SingleValueStatistics:
                    // Only this derived model also receives the model type as a constructor
                    // argument.
                    var singleValueStatistics = new SingleValueStatisticsModel(thematicModelType, displayName, thematicModel.Line)
                    {
                        IsCallback = isCallback
                    };
                    singleValueStatistics.QueryObjectList.CopyFrom(thematicModel.QueryObjectList);
                    singleValueStatistics.SetThematicModelProperties(thematicModelProperties);
                    returnModel = singleValueStatistics;
                    break;
            }
            // Every model leaving the factory, including the fallback, gets a backup that reflects
            // the applied properties, so GetBackup is non-null for factory-made models.
            returnModel.SetBackup();
            return returnModel;
        }

        /// <summary>
        /// Checks if all QueryObjects reflect common status such as global line, time, limitations and
        /// thereby should trigger an update of the global data repository
        /// </summary>
        /// <returns></returns>
        public bool IsGlobal()
        {
            // A model with no query objects counts as not global and returns false.
            if (QueryObjectList != null && QueryObjectList.QueryObjects.Count > 0)
            {
                // Targets allowed to be active in a global model; any other target may exist but
                // must be inactive.
                var included = new List<QueryObjectTarget> {
                        QueryObjectTarget.LastNMeasurements,
                        QueryObjectTarget.Time,
                        QueryObjectTarget.TestRepetition,
                        QueryObjectTarget.ReferenceUnits,
                        QueryObjectTarget.TestKind,
                        QueryObjectTarget.ShiftNames,
                        QueryObjectTarget.TopNGroupBy
                    };
                // The non-short-circuit & evaluates both sides but gives the same result as &&.
                // Example: active Time plus inactive Serial returns true; an active Serial returns
                // false.
                return !QueryObjectList.QueryObjects.Any(i => !included.Contains(i.Target) & i.IsActive);
            }

            return false;
        }
        /// <summary>
        /// Saves a copy of the current model as BackupModel
        /// </summary>
        public void SetBackup()
        {
            // MakeCopy is virtual, so what the backup holds depends on the derived model's
            // override; each call replaces the previous backup.
            _backupModel = MakeCopy(DisplayName, true);
        }
        /// <summary>
        /// Gets current BackupModel
        /// </summary>
        /// <returns></returns>
        public ThematicModel GetBackup()
        {
            // Returns null until SetBackup has run on this instance.
            return _backupModel;
        }
        /// <summary>
        /// copy thematic model properties to this instance
        /// </summary>
        /// <param name="thematicModel"></param>
        /// <param name="isBackup"></param>
        public void CopyBaseProperties(ThematicModel thematicModel, bool isBackup = false)
        {
            // The target, return type, command and table selection are always copied; DisplayName,
            // Line and QueryObjectList are never touched here.
            Target = thematicModel.Target;
            ReturnType = thematicModel.ReturnType;
            SelectedCommand = thematicModel.SelectedCommand;
            BaseTables = thematicModel.BaseTables;
            // The line name and the callback, favourite and stored-last flags are taken over only
            // when restoring from a backup.
            if (isBackup)
            {
                SelectedLine = thematicModel.SelectedLine;
                IsCallback = thematicModel.IsCallback;
                IsFavourite = thematicModel.IsFavourite;
                IsStoredLast = thematicModel.IsStoredLast;
            }
        }

        // Base version does no database work and yields null; derived models override it to run
        // their query through the given manager.
        public virtual async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            // Awaiting an empty task keeps the method truly asynchronous, so callers can treat
            // every override the same way.
            await Task.Run(() => { });
            return null;
        }

        // Sets a public property by name through reflection. An unknown name does nothing, because
        // the null-conditional call skips its arguments as well, so ChangeType is never reached.
        public virtual void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            // Convert.ChangeType must be able to convert the value: "100" becomes 100 for an int
            // property, but values it cannot convert, or a property without a setter, make the
            // call throw.
            property?.SetValue(this, System.Convert.ChangeType(value, property.PropertyType), null);
        }

        // Hook for derived models; the base has no defaults to set.
        public virtual void SetDefaultValues4Properties()
        {
            return;
        }

        // Base copy keeps the model type and the same Line but uses the Unspecified target, so it
        // gets fresh, empty query object collections and no default definitions; derived models
        // override this to carry their own state.
        public virtual ThematicModel MakeCopy(string newDisplayyName, bool isBackup = false)
        {
            return new ThematicModel(ThematicModelType, newDisplayyName, Line, QuavoriaDbType.Unspecified, null);
        }

        // Hook for derived models; the base has nothing to initialise or restore.
        public virtual void Initialize(bool restore = false)
        {
            return;
        }

        // Hook for derived models to register their tables with the database manager; the base
        // adds none.
        public virtual void AddTables(IDbManager databaseManager)
        {
        }

        // Applies each key/value pair to the public property of the same name on the runtime type,
        // with the same conversion rules and exceptions as SetValue.
        public virtual void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (var kv in thematicModelProperties)
            {
                // Dotted keys such as "Parent.Child" are skipped by this method, so only top-level
                // property names are set here.
                if (!kv.Key.Contains("."))
                {
                    var property = GetType().GetProperty(kv.Key);
                    property?.SetValue(this, System.Convert.ChangeType(kv.ObjectValue, property.PropertyType), null);
                }
            }
        }

        // Public entry to the default-definition setup. Repeating it adds no duplicates, because
        // every add is guarded, and it re-applies the exclusion list.
        public virtual void CreateQueryObjectDefinitions()
        {
            InitializeQueryObjectDefinitions();
        }

        // Builds a display string for the first query object with the given target: "" if there is
        // none or it is not an IdNameTable query object.
        public string GetSelectedItemName(QueryObjectTarget target)
        {
            string name = "";
            if (QueryObjectList.QueryObjects.Any(i => i.Target == target))
            {
                var queryObject = QueryObjectList.QueryObjects.Where(i => i.Target == target).First();
                // Example: selected items named A and B on an active query object give "A,B"; no
                // selection gives "".
                if (queryObject is IdNameTableQueryObject idNameTableQueryObject)
                {
                    if (idNameTableQueryObject.IdNameTable.SelectedItems.Count > 0)
                    {
                        name = string.Join(",", 
                            idNameTableQueryObject.IdNameTable.SelectedItems.Select(i => i.Name));
                    }
                    // An inactive IdNameTable query object always shows "*", whatever is selected.
                    if (!queryObject.IsActive)
                        name = "*";
                }
            }
            return name;
        }
        // Adds the default ResultDb query object definitions in display order and then applies the
        // exclusion list. Other targets get no defaults, but exclusions still run.
        private void InitializeQueryObjectDefinitions()
        {
            // Each block below first checks for an existing definition with the same target, so
            // calling this again or after derived models have added their own definitions never
            // creates duplicates.
            if (Target == QuavoriaDbType.ResultDb)
            {
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.LastNMeasurements))
                {
                    // The only definition marked as a proxy; it is active and expanded by default
                    // and sorts newest first.
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.LastNMeasurements, 
                        "MainData.PkIdent", 
                        QueryObjectSource.Database,
                        QueryObjectType.TopN, 
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("DisplayIndex", 1),
                            new KeyValueObject("UseAsProxy", true),
                            new KeyValueObject("N", 100),
                            new KeyValueObject("OrderBy", "MainData.[Time]"),
                            new KeyValueObject("IsActive", true),
                            new KeyValueObject("IsMenuExpanded", true),
                            new KeyValueObject("FromPart", "FROM MainData LEFT JOIN ErrorData ON MainData.PkIdent = ErrorData.FkIdent"),
                            new KeyValueObject("SortDirection", ListSortDirection.Descending)
                        }));
                }
                // Time filter, present but inactive by default.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Time))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.Time,
                        "MainData.Time",
                        QueryObjectSource.Database,
                        QueryObjectType.DateTime,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject> {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 2),
                            new KeyValueObject("IsMenuExpanded", false),
                            new KeyValueObject("IsActive", false)
                        }));
                }
                // The string-resource source and static SQL type mean this filter's values come
                // from the listed parameters rather than from a database column; it starts
                // inactive.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.TestRepetition))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.TestRepetition,
                        "DummyTable.DummyColumn",
                        QueryObjectSource.StringResource,
                        QueryObjectType.StaticSql,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 3),
                            new KeyValueObject("IsVisible", true),
                            new KeyValueObject("IsActive", false),
                            new KeyValueObject("IsMenuExpanded", false),
                            new KeyValueObject("ViewModelContainerKey", "TestRepetition"),
                            new KeyValueObject("Parameters", new List<KeyValueObject>
                            {
                                new KeyValueObject("MaxMinutes", 180),
                                new KeyValueObject("MaxRep", 0),
                                new KeyValueObject("NrRep", 0),
                                new KeyValueObject("MinOrd", 1),
                                new KeyValueObject("MaxOrd", 5)
                            })
                        }));
                }
                // Its items are fixed here rather than read from the database, with the first item
                // as the "*" entry.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ReferenceUnits))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ReferenceUnits,
                        "DummyTable.ReferenceUnits",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 4),
                            new KeyValueObject("SortBy", "Id"),
                            new KeyValueObject("WrapInViewModelContainer", true),
                            new KeyValueObject("ViewModelContainerKey", "ReferenceUnits"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "DummyTable"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "DummyColumn"),
                            new KeyValueObject("IdNameTable.Items", new List<IdNameTableItem>
                            {
                                new IdNameTableItem(-1, "*", null),
                                new IdNameTableItem(0, "Reference Types", "Enum_ReferenceUnits.ReferenceTypes", null),
                                new IdNameTableItem(1, "Reference Serials", "Enum_ReferenceUnits.ReferenceSerials", null)
                            })
                        }));
                }
                // Serial is a free value list rather than an id/name table.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Serial))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.Serial,
                        "MainData.Serial",
                        QueryObjectSource.Database,
                        QueryObjectType.ValueList,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject> {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 5),
                            new KeyValueObject("ShowParse", true)
                        }));
                }
                // Type and BaseType share display index 6 and the same view model container key,
                // so they sit together in one container.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Type))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.Type,
                        "MainData.Type",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 6),
                            new KeyValueObject("IsVisible", true),
                            new KeyValueObject("IdNameTable.ReferencedTable", "TypeId"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                            new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int>{0}),
                            new KeyValueObject("WrapInViewModelContainer", true),
                            new KeyValueObject("ViewModelContainerKey", "BaseTypeOrType"),
                        }));
                }
                // Differs from Type by using Text as the name alias and BaseTypeId as the
                // referenced table.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.BaseType))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.BaseType,
                        "MainData.BaseType",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 6),
                            new KeyValueObject("IsVisible", true),
                            new KeyValueObject("IdNameTable.NameAlias", "Text"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "BaseTypeId"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                            new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int>{0}),
                            new KeyValueObject("WrapInViewModelContainer", true),
                            new KeyValueObject("ViewModelContainerKey", "BaseTypeOrType"),
                        }));
                }
                // Test bench filter; it sets no active flag and no container key.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.TestBench))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.TestBench,
                        "MainData.TestBench",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 7),
                            new KeyValueObject("IdNameTable.ReferencedTable", "BenchId"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                            new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int>{0}),
                        }));
                }
                // The second definition, after LastNMeasurements, that is active by default; id 1
                // starts selected and id 0 is excluded from the list.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.TestKind))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.TestKind,
                        "MainData.TestKind",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 8),
                            new KeyValueObject("IsActive", true),
                            new KeyValueObject("IdNameTable.NameAlias", "Text"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "TestKindId"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                            new KeyValueObject("IdNameTable.DefaultSelectedIds", new List<int>{1}),
                            new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int>{0}),
                        }));
                }
                // Its SqlWhere.Omit setting keeps it out of the WHERE concatenation; it shares the
                // AdditionalInfo container with the next definition.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.AdditionalKeys))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.AdditionalKeys,
                        "AdditionalKeys.Name",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.Omit),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 9),
                            new KeyValueObject("SortBy", "Name"),
                            new KeyValueObject("WrapInViewModelContainer", true),
                            new KeyValueObject("ViewModelContainerKey", "AdditionalInfo"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "AdditionalKeys"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        }));
                }
                // Value list for additional values, shown in the AdditionalInfo container with the
                // exclude option hidden.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.AdditionalInfo))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.AdditionalInfo,
                        "AdditionalValues.Name",
                        QueryObjectSource.Database,
                        QueryObjectType.ValueList,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 10),
                            new KeyValueObject("ShowExclude", false),
                            new KeyValueObject("WrapInViewModelContainer", true),
                            new KeyValueObject("ViewModelContainerKey", "AdditionalInfo"),
                        }));
                }
                // The nested Parameters list starts with the shift offset switched off.
                if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ShiftNames))
                {
                    QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ShiftNames,
                        "DummyTable.DummyColumn",
                        QueryObjectSource.Database,
                        QueryObjectType.IdNameTable,
                        QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("DisplayIndex", 11),
                            new KeyValueObject("SortBy", "Id"),
                            new KeyValueObject("WrapInViewModelContainer", true),
                            new KeyValueObject("ViewModelContainerKey", "ShiftNames"),
                            new KeyValueObject("IdNameTable.ReferencedTable", "ShiftNames"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                            new KeyValueObject("Parameters", new List<KeyValueObject>
                            {
                                new KeyValueObject("UseShiftOffset", false)
                            })
                        }));
                }
            }

            // Runs for every target, not only ResultDb, so exclusions also remove definitions that
            // derived models added before this call.
            foreach (var target in ExcludeQueryObjectDefinitions)
            {
                // Only the first matching definition is removed per excluded target; the guarded
                // adds above leave at most one default per target.
                if (QueryObjectsDefinitions.Any(i => i.Target == target))
                    QueryObjectsDefinitions.Remove(QueryObjectsDefinitions.Where(i => i.Target == target).First());
            }
        }

        public string InstanceName { get; set; }

        // Restores a stored model by instance name and keeps the context, so later parameterless
        // Serialize() calls write back to the same place.
        public static ThematicModel Create(string instanceName, ObjectSerializerContext sc)
        {
            var thematicModel = ObjectSerializer<ThematicModel>.Deserialize(instanceName, sc);
            thematicModel.m_objectSerializerContext = sc;
            // Cleared only after deserialization, so no property setter that runs while the
            // serializer fills the object can trigger a save.
            thematicModel.m_isUnderConstruction = false;
            return thematicModel;
        }

        // Saves through the stored context, but only for models obtained from Create(instanceName,
        // sc); for any other instance it does nothing.
        public void Serialize()
        {
            if (m_isUnderConstruction)
                return;
            ObjectSerializer<ThematicModel>.Serialize(this, m_objectSerializerContext);
        }

        // Saves through the given context whatever the under-construction flag says, and keeps
        // that context for later parameterless saves; it does not clear the flag.
        public bool Serialize(ObjectSerializerContext sc)
        {
            // The collection's Serialize switch is on only while this save runs and is switched
            // off again before the result is returned.
            QueryObjectList.Serialize = true;
            m_objectSerializerContext = sc;
            var result = ObjectSerializer<ThematicModel>.Serialize(this, m_objectSerializerContext);
            QueryObjectList.Serialize = false;
            return result;
        }

        // Restores from an XML string without a serializer context, so the result keeps
        // m_isUnderConstruction true and Serialize() does nothing on it.
        public static ThematicModel CreateFromXml(string xml)
        {
            return ObjectSerializer<ThematicModel>.DeserializeFromXml(xml);
        }

        // Writes the model's XML into the caller's string through the ref parameter; the context
        // and flags are not involved.
        public void SerializeToXml(ref string str)
        {
            ObjectSerializer<ThematicModel>.SerializeToXml(this, ref str);
        }
    }
}
