/*
 * Holds the settings for the result-history thematic models and runs their queries against the
 * result database. ResultHistoryModel carries the shared history parameters, label and
 * initialization. Its count and rejects subclasses set HistoryType, change the Time query object
 * and filter out excluded targets before filling the query object list. The rejects subclass also
 * adds ErrorGroups and ErrorCode definitions when they are missing. The base constructors call the
 * virtual Initialize, so each subclass's own Initialize runs before the subclass constructor body
 * does. ExecuteCommand in each subclass tests the connection, then asks the result-database
 * commands for a report when ReturnType is Report.
 */
#region Using

using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

#endregion Using

namespace Quavoria.UP.Base.Models
{
    [DataContract]
    public class ResultHistoryModel : ThematicModel, IResultHistory
    {        
        #region InternalData->Length:1

        /// <summary>
        /// Copied through Parameters.Copy() in every MakeCopy here, so a copy does not share this
        /// object.
        /// </summary>
        [DataMember]
        public ResultHistoryParameters Parameters { get; set; } = new ResultHistoryParameters();
        #endregion InternalData
        #region Properties->Length:3

        public override string Name => ThematicModelType.ResultHistory.ToString();

        /// <summary>
        /// Builds "&lt;localized prefix&gt;: &lt;DisplayName or Name&gt; (&lt;SelectedLine&gt;)"
        /// and drops each part that is empty. For example, with DisplayName empty and SelectedLine
        /// "L1", a ResultHistoryCountModel shows "&lt;prefix&gt;: ResultHistoryCount (L1)". The
        /// localization key is always the ResultHistory one, even in the subclasses.
        /// </summary>
        public override string Label
        {
            get
            {
                var tmname = Util.GetLocalizedString("Enum_ThematicModelType.ResultHistory");
                return (string.IsNullOrEmpty(tmname) ? "" : tmname + ": ") +
                    (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName) +
                    (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");
            }
        }

        /// <summary>
        /// Has no DataMember, so the data-contract serializer neither writes nor reads it. Its
        /// value comes from the subclass constructors.
        /// </summary>
        public ResultHistoryType HistoryType { get; set; }

        #endregion Properties

        #region Constructors->Length:4
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultHistoryModel"/> class.
        /// </summary>
        public ResultHistoryModel()
        {
        }
        /// <summary>
        /// Defaults to ResultHistory. The subclasses pass their own type here so the base class
        /// stores it.
        /// </summary>
        public ResultHistoryModel(ThematicModelType thematicModelType = ThematicModelType.ResultHistory) : base(thematicModelType)
        {
        }

        /// <summary>
        /// Initialize is virtual, so for a subclass instance this runs the subclass's override,
        /// before the subclass constructor body has set HistoryType.
        /// </summary>
        public ResultHistoryModel(ThematicModelType thematicModelType, string displayName, FMLine line) : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        /// <summary>
        /// The connection string and query target are set before Initialize, so the query object
        /// list is initialized with them already in place.
        /// </summary>
        public ResultHistoryModel(ThematicModelType thematicModelType, string displayName, FMLine line, string connectionString) : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb)
        {
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize();
        }


        #endregion Constructors

        #region Methods->Length:6
        #region Public->Length:5
        /// <summary>
        /// The setter for writing to properties using the property name and the new value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // Public, case-sensitive property lookup. Unknown names do nothing. A value that
            // Convert.ChangeType cannot convert, or a get-only property such as Name, throws.
            var prop = this.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType));
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            // The exclusion list is rebuilt on every Initialize call, so any change made elsewhere
            // is overwritten here. Six targets are excluded.
            ExcludeQueryObjectDefinitions = new System.Collections.Generic.List<QueryObjectTarget>() { QueryObjectTarget.ReferenceUnits,
                                                                QueryObjectTarget.LastNMeasurements,
                                                                                QueryObjectTarget.AdditionalInfo,
                                                                                QueryObjectTarget.AdditionalKeys,
                                                                                QueryObjectTarget.Serial,
                                                                                QueryObjectTarget.ShiftNames};

            SelectedCommand = WebApiCommand.SelectData;
            // Unlike the subclasses, this passes the definitions unfiltered.
            // ExcludeQueryObjectDefinitions is only set, not applied, at this level.
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }


        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // Passing this.ThematicModelType keeps the copy's type. The initializer then replaces
            // the list built by the constructor's Initialize with a copy of this instance's list.
            var copy = new ResultHistoryModel(this.ThematicModelType, newName, Line)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, this.Name),
            };

            copy.CopyBaseProperties(this, isBackup);

            copy.Parameters = Parameters.Copy();

            return copy;
        }

        public override void SetThematicModelProperties(System.Collections.Generic.List<KeyValueObject> thematicModelProperties)
        {
            foreach (var pair in thematicModelProperties)
            {
                // Dotted keys are skipped, so only this model's own top-level properties are
                // assigned.
                if (!pair.Key.Contains("."))
                {
                    var prop = this.GetType().GetProperty(pair.Key);
                    if (prop != null)
                    {
                        prop.SetValue(this, Convert.ChangeType(pair.ObjectValue, prop.PropertyType));
                    }
                }
            }
        }

        public override void CreateQueryObjectDefinitions()
        {
            base.CreateQueryObjectDefinitions();
        }

        #endregion Public
    
        #endregion Methods
    }

    /// <summary>
    /// Count variant. It reports through GetResultHistoryCount and preselects the current quarter
    /// on the Time query object.
    /// </summary>
    [DataContract]
    public class ResultHistoryCountModel : ResultHistoryModel
    {
        public override string Name => ThematicModelType.ResultHistoryCount.ToString();

        #region Constructors->Length:3
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultHistoryCountModel"/> class.
        /// </summary>
        public ResultHistoryCountModel() : base(ThematicModelType.ResultHistoryCount)
        {
            // Set in the body, so it is assigned only after the base constructor has finished.
            HistoryType = ResultHistoryType.ResultHistoryCount;
        }

        /// <summary>
        /// The base constructor's Initialize call dispatches to this class's override, so the Time
        /// changes and filtering happen before HistoryType is set.
        /// </summary>
        public ResultHistoryCountModel(string displayName, FMLine line) : base(ThematicModelType.ResultHistoryCount, displayName, line)
        {
            HistoryType = ResultHistoryType.ResultHistoryCount;
        }

        /// <summary>
        /// The connection string is passed to the base constructor, which sets it before
        /// Initialize runs, so the query objects are built with it.
        /// </summary>
        public ResultHistoryCountModel(string displayName, FMLine line, string connectionString) : base(ThematicModelType.ResultHistoryCount, displayName, line, connectionString)
        {
            // Repeats what the base constructor already did before Initialize. Here it runs after
            // Initialize has finished.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            HistoryType = ResultHistoryType.ResultHistoryCount;
        }
        #endregion Constructors

        #region Methods->Length:7
        /// <summary>
        /// Unlike CurrentRejectsModel, this checks ReturnType, not SelectedCommand.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() =>
            {
            });

            // The connection is tested on every call, whatever the ReturnType. A failed login
            // throws an Exception carrying its error message.
            var dbLogin = dbManager.TestDatabaseConnection();
            if (!dbLogin.Success)
            {
                throw new Exception("The database connection failed: " + dbLogin.ErrorMessage);
            }

            object result = null;
            // Only a Report return type produces a result. Every other ReturnType yields null
            // after a successful connection test.
            if (ReturnType == WebApiReturnType.Report)
            {
                result = (dbManager.DbCommands as IResultDbCommands).GetResultHistoryCount(dbManager, this);
            }

            return result;
        }

        #region Public->Length:5

        /// <summary>
        /// The setter for writing to properties using the property name and the new value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // Same reflection setter as the base. Unknown names are ignored, and failed
            // conversions or setter-less properties throw.
            var prop = this.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType));
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            // The same six targets as ResultHistoryModel, reassigned on each call.
            ExcludeQueryObjectDefinitions = new System.Collections.Generic.List<QueryObjectTarget>() { QueryObjectTarget.ReferenceUnits,
                                                                QueryObjectTarget.LastNMeasurements,
                                                                                QueryObjectTarget.AdditionalInfo,
                                                                                QueryObjectTarget.AdditionalKeys,
                                                                                QueryObjectTarget.Serial,
                                                                                QueryObjectTarget.ShiftNames};

            SelectedCommand = WebApiCommand.SelectData;

            // The Time definition must be changed before the list is filtered and passed on, so
            // the list sees the activated, expanded Time object with its TimeBase.
            InitializeQueryObjectDefinitions();
            // Where yields the same QueryObjectInfo objects, so the filtered list shares them with
            // QueryObjectsDefinitions. Only targets absent from the exclusion list are passed.
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions.Where(i => !ExcludeQueryObjectDefinitions.Contains(i.Target)).ToList(), restore);
        }

        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // Built with the two-argument constructor, so the connection string is not passed. The
            // list copy assigned by the initializer replaces the one Initialize built.
            var copy = new ResultHistoryCountModel(newName, Line)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, this.Name),
            };

            copy.CopyBaseProperties(this, isBackup);

            // HistoryType is not copied explicitly. The constructor sets it.
            copy.Parameters = Parameters.Copy();

            return copy;
        }

        public override void SetThematicModelProperties(System.Collections.Generic.List<KeyValueObject> thematicModelProperties)
        {
            foreach (var pair in thematicModelProperties)
            {
                if (!pair.Key.Contains("."))
                {
                    // Keys with a dot are skipped, and values are converted with
                    // Convert.ChangeType.
                    var prop = this.GetType().GetProperty(pair.Key);
                    if (prop != null)
                    {
                        prop.SetValue(this, Convert.ChangeType(pair.ObjectValue, prop.PropertyType));
                    }
                }
            }
        }
        #endregion Public

        #region Private Methods->Length:1

        /// <summary>
        /// Acts only when a Time definition exists. It marks that definition active and expanded,
        /// and adds a TimeBase of CurrentQuarter.
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            if (QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Time))
            {
                var date = QueryObjectsDefinitions.Where(i => i.Target == QueryObjectTarget.Time).First();
                // First() throws an InvalidOperationException if the Time definition has no
                // IsActive or IsMenuExpanded entry.
                date.ChildClassProperties.Where(i => i.Key == "IsActive").First().ObjectValue = true;
                date.ChildClassProperties.Where(i => i.Key == "IsMenuExpanded").First().ObjectValue = true;
                // Appended on every call, with no check for an existing TimeBase entry.
                date.ChildClassProperties.Add(new Models.KeyValueObject("TimeBase", DateTimeQueryEnum.CurrentQuarter));
            }
        }
        #endregion Private Methods
        #endregion Methods
    }

    /// <summary>
    /// Rejects variant. Besides the shared parameters it carries RejectsParameters, and it adds
    /// error-group and error-code query objects.
    /// </summary>
    [DataContract]
    public class ResultHistoryRejectsModel : ResultHistoryModel, IResultHistoryRejects
    {
        #region InternalData->Length:1

        /// <summary>
        /// Copied separately from Parameters in MakeCopy.
        /// </summary>
        [DataMember]
        public ResultHistoryRejectsParameters RejectsParameters { get; set; } = new ResultHistoryRejectsParameters();
        #endregion InternalData

        #region Properties->Length:1

        public override string Name => ThematicModelType.ResultHistoryRejects.ToString();

        #endregion Properties

        #region Constructors->Length:3
        /// <summary>
        /// Initializes a new instance of the <see cref="ResultHistoryRejectsModel"/> class.
        /// </summary>
        public ResultHistoryRejectsModel() : base(ThematicModelType.ResultHistoryRejects)
        {
            // Set after the base constructor, which has no Initialize call on this path.
            HistoryType = ResultHistoryType.ResultHistoryRejects;
        }

        /// <summary>
        /// The base constructor's Initialize call runs this class's override, which adds the error
        /// query objects before HistoryType is set.
        /// </summary>
        public ResultHistoryRejectsModel(string displayName, FMLine line) : base(ThematicModelType.ResultHistoryRejects, displayName, line)
        {
            HistoryType = ResultHistoryType.ResultHistoryRejects;
        }

        /// <summary>
        /// The connection string is passed to the base constructor, which sets it before
        /// Initialize runs.
        /// </summary>
        public ResultHistoryRejectsModel(string displayName, FMLine line, string connectionString) : base(ThematicModelType.ResultHistoryRejects, displayName, line, connectionString)
        {
            // Reassigns values the base constructor set before Initialize ran.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            HistoryType = ResultHistoryType.ResultHistoryRejects;
        }

        #endregion Constructors

        #region Methods->Length:7
        /// <summary>
        /// Follows the same flow as the count variant, but calls GetResultHistoryRejects.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() =>
            {
            });

            // Tested on every call. A failure throws before any query.
            var dbLogin = dbManager.TestDatabaseConnection();
            if (!dbLogin.Success)
            {
                throw new Exception("The database connection failed: " + dbLogin.ErrorMessage);
            }

            object result = null;
            // Non-Report return types give null.
            if (ReturnType == WebApiReturnType.Report)
            {
                result = (dbManager.DbCommands as IResultDbCommands).GetResultHistoryRejects(dbManager, this);
            }

            return result;
        }

        #region Public->Length:5
        /// <summary>
        /// The setter for writing to properties using the property name and the new value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // Public, case-sensitive lookup. Unknown names are ignored.
            var prop = this.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType));
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            // Five targets are excluded. Unlike the other history models, ShiftNames is kept.
            ExcludeQueryObjectDefinitions = new System.Collections.Generic.List<QueryObjectTarget>() { QueryObjectTarget.ReferenceUnits,
                                                                QueryObjectTarget.LastNMeasurements,
                                                                                QueryObjectTarget.AdditionalInfo,
                                                                                QueryObjectTarget.AdditionalKeys,
                                                                                QueryObjectTarget.Serial};

            SelectedCommand = WebApiCommand.SelectData;

            // Adds ErrorGroups and ErrorCode if they are absent, and adjusts Time, before
            // filtering. Neither error target is excluded, so both reach the list.
            InitializeQueryObjectDefinitions();
            // Filters out the excluded targets and passes the remaining definitions, as the same
            // objects, to the query object list.
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions.Where(i => !ExcludeQueryObjectDefinitions.Contains(i.Target)).ToList(), restore);
        }


        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // Uses the two-argument constructor, then replaces the query object list with a copy
            // of this one.
            var copy = new ResultHistoryRejectsModel(newName, Line)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, this.Name),
            };

            copy.CopyBaseProperties(this, isBackup);

            copy.Parameters = Parameters.Copy();
            // Both parameter sets are copied, so the copy shares neither object with the original.
            copy.RejectsParameters = RejectsParameters.Copy();

            return copy;
        }

        public override void SetThematicModelProperties(System.Collections.Generic.List<KeyValueObject> thematicModelProperties)
        {
            foreach (var pair in thematicModelProperties)
            {
                if (!pair.Key.Contains("."))
                {
                    // Dotted keys are skipped before the reflection lookup.
                    var prop = this.GetType().GetProperty(pair.Key);
                    if (prop != null)
                    {
                        prop.SetValue(this, Convert.ChangeType(pair.ObjectValue, prop.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// After the base definitions are created, the error query objects are added, so a rebuild
        /// keeps them.
        /// </summary>
        public override void CreateQueryObjectDefinitions()
        {
            base.CreateQueryObjectDefinitions();
            InitializeQueryObjectDefinitions();
        }
        #endregion Public

        #region Private Methods->Length:1
        /// <summary>
        /// The Any guards make the ErrorGroups and ErrorCode additions happen at most once, even
        /// though both Initialize and CreateQueryObjectDefinitions call this method.
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
                // Multi-select id/name list read from AceErrorGroup.Id and wrapped under the
                // ErrorGroups container key. Two fixed items with ids -3 and -2 are appended to
                // the list's items.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ErrorGroups, "AceErrorSelection.GroupId",
                                                                           QueryObjectSource.Database,
                                                                           QueryObjectType.IdNameTable,
                                                                           QuavoriaDbType.ResultDb,
                                                                           new System.Collections.Generic.List<Models.KeyValueObject>()
                                                                           {
                                                                           new Models.KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                                                                           new Models.KeyValueObject("MultiSelection", true),
                                                                           new Models.KeyValueObject("DisplayIndex", 11),
                                                                           new Models.KeyValueObject("SortBy", "Name"),
                                                                           new Models.KeyValueObject("WrapInViewModelContainer", true),
                                                                           new Models.KeyValueObject("ViewModelContainerKey", "ErrorGroups"),
                                                                           new Models.KeyValueObject("IdNameTable.ReferencedTable", "AceErrorGroup"),
                                                                           new Models.KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                                                                           new Models.KeyValueObject("IdNameTable.Items", new System.Collections.Generic.List<IdNameTableItem>()
                                                                                                       {
                                                                                                        new IdNameTableItem(-3, "Only Errors", "Enum_ErrorGroups.OnlyErrors", "null"),
                                                                                                        new IdNameTableItem(-2, "Only Warnings", "Enum_ErrorGroups.OnlyWarnings", "null")
                                                                           }),
                                                                             }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorCode))
            {
                // A value list on ErrorData.FkInternCode, combined by AND concatenation like the
                // error groups.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(QueryObjectTarget.ErrorCode, "ErrorData.FkInternCode",
                                                                           QueryObjectSource.Database,
                                                                           QueryObjectType.ValueList,
                                                                           QuavoriaDbType.ResultDb,
                                                                           new System.Collections.Generic.List<Models.KeyValueObject>()
                                                                           {
                                                                               new Models.KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                                                                               new Models.KeyValueObject("DisplayIndex", 12),
                                                                           }));
            }

            // The same Time change as the count variant. First() throws if IsActive or
            // IsMenuExpanded is missing, and TimeBase is appended on each call.
            if (QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Time))
            {
                var date = QueryObjectsDefinitions.Where(i => i.Target == QueryObjectTarget.Time).First();
                date.ChildClassProperties.Where(i => i.Key == "IsActive").First().ObjectValue = true;
                date.ChildClassProperties.Where(i => i.Key == "IsMenuExpanded").First().ObjectValue = true;
                date.ChildClassProperties.Add(new Models.KeyValueObject("TimeBase", DateTimeQueryEnum.CurrentQuarter));
            }
        }
        #endregion Private Methods
        #endregion Methods
    }
}
