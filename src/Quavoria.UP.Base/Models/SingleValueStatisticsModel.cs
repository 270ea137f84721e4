/*
 * Defines the shared thematic model behind the single-value statistics table and boxplot models,
 * aimed at the result database. A constructor that takes a display name and line calls the virtual
 * Initialize, which picks the excluded targets and resets the selected command. It then adds or
 * adjusts the filter definitions in QueryObjectsDefinitions and hands every definition not in
 * ExcludeQueryObjectDefinitions to QueryObjectList.Initialize. Reflection-based setters (SetValue,
 * SetThematicModelProperties) let callers change properties by name, and MakeCopy rebuilds a model
 * of the same ThematicModelType around a copied query object list.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Class to define a thematic model with values
    /// </summary>
    public class SingleValueStatisticsModel : ThematicModel, ISingleValueStatistics
    {
        /// <summary>
        /// Name of the ThematicModel 
        /// </summary>
        public override string Name => ThematicModelType.SingleValueStatistics.ToString();

        /// <summary>
        /// Label that will be displayed in the user input dialog
        /// of ThematicModelDefinitions
        /// </summary>
        /// <example>
        /// <![CDATA[
        /// string resultString = "Classic Values Table: 35 (All)";
        /// ]]>
        /// </example>
        public override string Label
        {
            // Builds "<localized type>: <name> (<line>)", dropping each part that is empty. For
            // example, with a localized text T, an empty DisplayName and SelectedLine "L1", the
            // result is "T: " + Name + " (L1)". Name is virtual, so a derived model puts its own
            // name in the label.
            get
            {
                // The localization key is fixed to the SingleValueStatistics enum entry, so
                // derived models share this type prefix.
                string typeString = Util.GetLocalizedString(@"Enum_ThematicModelType.SingleValueStatistics");
                // The ": " separator is added only when a localized string was found, so a missing
                // translation leaves no stray separator.
                typeString = string.IsNullOrEmpty(typeString) ? string.Empty : typeString + ": ";
                // DisplayName takes precedence; Name is the fallback when it is null or empty.
                string nameString = string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;

                // The line suffix is appended in parentheses only when SelectedLine has a value.
                return typeString + nameString + (string.IsNullOrEmpty(SelectedLine) ? string.Empty : " (" + SelectedLine + ")");
            }
        }

        /// <summary>
        /// The type of the statistics
        /// </summary>
        public SingleValueStatistics StatisticsType { get; set; }

        /// <summary>
        /// Query object targets which allow multiple selection
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<QueryObjectTarget> MultipleSelectionTargets { get; } = new List<QueryObjectTarget>
        {
            QueryObjectTarget.BaseType,
            QueryObjectTarget.TestBench,
            QueryObjectTarget.Type,
            QueryObjectTarget.TestKind,
            QueryObjectTarget.Instrument,
            QueryObjectTarget.Parameter,
            QueryObjectTarget.Mode,
            QueryObjectTarget.Location,
            QueryObjectTarget.Instance,
        };

        /// <summary>
        /// Standard constructor needed for deserialization
        /// </summary>
        public SingleValueStatisticsModel() : base()
        {
        }

        /// <summary>
        /// Sets only the model type and does not call Initialize, so definitions and the query
        /// object list stay untouched until Initialize runs. Derived parameterless constructors
        /// pass their own type through here.
        /// </summary>
        public SingleValueStatisticsModel(ThematicModelType thematicModelType = ThematicModelType.SingleValueStatistics)
            : base(thematicModelType)
        {
        }

        /// <summary>
        /// Forwards the type, display name and line to ThematicModel with ResultDb as the query
        /// target.
        /// </summary>
        public SingleValueStatisticsModel(ThematicModelType thematicModelType, string displayName, FMLine line)
            : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb, null)
        {
            // Initialize is virtual, so in a derived model the derived override runs here, before
            // the derived constructor body sets StatisticsType or anything else.
            Initialize();
        }

        /// <summary>
        /// Same as the constructor above, but stores a result-database connection string on the
        /// query object list.
        /// </summary>
        public SingleValueStatisticsModel(ThematicModelType thematicModelType, string displayName, FMLine line, string connectionString)
            : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb, null)
        {
            // Connection string and target are set before Initialize, so the list already carries
            // them when QueryObjectList.Initialize is called.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;

            // As above, any derived override of Initialize runs here, ahead of the derived
            // constructor body.
            Initialize();
        }

        /// <summary>
        /// Set the parameter property which holds the name parameter.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // Looks up a public property by name on the runtime type, so properties declared in
            // derived models are reachable too.
            var prop = GetType().GetProperty(propertyName);

            // An unknown property name is ignored silently rather than reported.
            if (prop != null)
            {
                // Convert.ChangeType requires a value convertible to the property's type;
                // otherwise it throws, and a null value for a value-type property also throws.
                prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType));
            }
        }

        /// <summary>
        /// Initializes the SingleValueStatistics Thematic model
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

            // Every Initialize call, including a restore, resets the command to SelectData.
            SelectedCommand = WebApiCommand.SelectData;

            // Create the filter object definitions
            InitializeQueryObjectDefinitions();

            // Initialize the query object list with the definitions
            QueryObjectList.Initialize(Name,
                QueryObjectsDefinitions.Where(i => !ExcludeQueryObjectDefinitions.Contains(i.Target)).ToList(), restore);
        }

        /// <summary>
        /// Creates a copy of this SingleValueStatisticsModel with a new name
        /// </summary>
        /// <param name="newName">New name of the model</param>
        /// <param name="isBackup"></param>
        /// <returns>The new copy of the model</returns>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // The constructor runs Initialize and builds a fresh query object list. The object
            // initializer runs afterwards and replaces that list with a copy of this model's list
            // under the new name.
            SingleValueStatisticsModel singleValuesModel = new SingleValueStatisticsModel(this.ThematicModelType, newName, this.Line)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, this.Name),
            };

            // Base properties are copied only after construction, so they overwrite whatever
            // Initialize set on the copy.
            singleValuesModel.CopyBaseProperties(this, isBackup);

            // The copy keeps this model's ThematicModelType. Derived models override MakeCopy to
            // create their own type.
            return singleValuesModel;
        }

        /// <summary>
        /// Sets the ThematicModels properties from a list of KeyValueObjects
        /// </summary>
        /// <param name="thematicModelProperties"></param>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            // Each key is handled on its own; a later item with the same key overwrites the value
            // set by an earlier one.
            foreach (var item in thematicModelProperties)
            {
                // child class parameters of query filter objects do have a "." - dont process those
                if (!item.Key.Contains("."))
                {
                    // Only top-level property names are handled here; dotted keys such as
                    // "Parameters.X" are skipped and left to derived models.
                    var prop = GetType().GetProperty(item.Key);

                    // As in SetValue, an unknown name is skipped without error.
                    if (prop != null)
                    {
                        // The value is converted to the property's type before assignment; an
                        // unconvertible value makes Convert.ChangeType throw.
                        prop.SetValue(this, Convert.ChangeType(item.ObjectValue, prop.PropertyType));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the base query object definitions and adds the statistics-specific ones
        /// </summary>
        public override void CreateQueryObjectDefinitions()
        {
            // The base definitions must exist first, because the adjustments below change Type,
            // BaseType, TestBench and LastNMeasurements only when those definitions are already
            // present.
            base.CreateQueryObjectDefinitions();
            // Adds the statistics-specific definitions on top of the base set.
            InitializeQueryObjectDefinitions();
        }

        /// <summary>
        /// Initialize query object definitions common for all table and boxplot statistics
        /// </summary>
        private void InitializeQueryObjectDefinitions()
        {
            #region Instrument

            // Instrument allows multiple selection, as listed in MultipleSelectionTargets.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Instrument))
            {
                // Maps ProtocolData.FkInstrument to the Id column of InstrumentId and shows the
                // Text alias as the name; id 0 is excluded from the choices. The five filters
                // added here use DisplayIndex 12 to 16, and the derived models place OrderBy at 17
                // after them.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.Instrument,
                    queryKey: @"ProtocolData.FkInstrument",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.IdNameTable,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject(@"MultiSelection", true),
                        new KeyValueObject(@"DisplayIndex", 12),
                        new KeyValueObject(@"IsActive", true),
                        new KeyValueObject(@"IsMenuExpanded", true),
                        new KeyValueObject(@"IdNameTable.NameAlias", @"Text"),
                        new KeyValueObject(@"IdNameTable.ReferencedTable", @"InstrumentId"),
                        new KeyValueObject(@"IdNameTable.ReferencedColumn", @"Id"),
                        new KeyValueObject(@"IdNameTable.ExcludedIdValues", new List<int> { 0 }),
                    }
                ));
            }

            #endregion Instrument

            #region Parameter

            // Each of these Any guards skips a target that already has a definition, so running
            // this method again does not duplicate it.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Parameter))
            {
                // Same shape as Instrument, plus a nested Parameters list that sets Concatenate to
                // false; the same nested list is added to Mode, Location, Instance, Type, BaseType
                // and TestBench.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.Parameter,
                    queryKey: @"ProtocolData.FkParameter",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.IdNameTable,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject(@"MultiSelection", true),
                        new KeyValueObject(@"DisplayIndex", 13),
                        new KeyValueObject(@"IsActive", true),
                        new KeyValueObject(@"IsMenuExpanded", true),
                        new KeyValueObject(@"IdNameTable.NameAlias", @"Text"),
                        new KeyValueObject(@"IdNameTable.ReferencedTable", @"InstrParamId"),
                        new KeyValueObject(@"IdNameTable.ReferencedColumn", @"Id"),
                        new KeyValueObject(@"IdNameTable.ExcludedIdValues", new List<int> { 0 }),
                        new KeyValueObject(@"Parameters", new List<KeyValueObject>
                        {
                            new KeyValueObject(@"Concatenate", false),
                        })
                    }
                ));
            }

            #endregion Parameter

            #region Mode

            // Added only when no Mode definition exists yet.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Mode))
            {
                // Keyed on ProtocolData.FkMode and resolved through ModeId.Id; DisplayIndex 14
                // places it after Parameter.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.Mode,
                    queryKey: @"ProtocolData.FkMode",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.IdNameTable,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject(@"MultiSelection", true),
                        new KeyValueObject(@"DisplayIndex", 14),
                        new KeyValueObject(@"IsActive", true),
                        new KeyValueObject(@"IsMenuExpanded", true),
                        new KeyValueObject(@"IdNameTable.NameAlias", @"Text"),
                        new KeyValueObject(@"IdNameTable.ReferencedTable", @"ModeId"),
                        new KeyValueObject(@"IdNameTable.ReferencedColumn", @"Id"),
                        new KeyValueObject(@"IdNameTable.ExcludedIdValues", new List<int> { 0 }),
                        new KeyValueObject(@"Parameters", new List<KeyValueObject>
                        {
                            new KeyValueObject(@"Concatenate", false),
                        })
                    }
                ));
            }

            #endregion Mode

            #region Location

            // Added only when no Location definition exists yet.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Location))
            {
                // Keyed on ProtocolData.FkLocation and resolved through LocationId.Id, with
                // DisplayIndex 15.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.Location,
                    queryKey: @"ProtocolData.FkLocation",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.IdNameTable,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject(@"MultiSelection", true),
                        new KeyValueObject(@"DisplayIndex", 15),
                        new KeyValueObject(@"IsActive", true),
                        new KeyValueObject(@"IsMenuExpanded", true),
                        new KeyValueObject(@"IdNameTable.NameAlias", @"Text"),
                        new KeyValueObject(@"IdNameTable.ReferencedTable", @"LocationId"),
                        new KeyValueObject(@"IdNameTable.ReferencedColumn", @"Id"),
                        new KeyValueObject(@"IdNameTable.ExcludedIdValues", new List<int> { 0 }),
                        new KeyValueObject(@"Parameters", new List<KeyValueObject>
                        {
                            new KeyValueObject(@"Concatenate", false),
                        })
                    }
                ));
            }

            #endregion Location

            #region Instance

            // Added only when no Instance definition exists yet.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Instance))
            {
                // The Instance filter is keyed on ProtocolData.FkChannel but resolved through
                // InstanceId.Id, with DisplayIndex 16, the last of the five.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    target: QueryObjectTarget.Instance,
                    queryKey: @"ProtocolData.FkChannel",
                    source: QueryObjectSource.Database,
                    queryType: QueryObjectType.IdNameTable,
                    queryTarget: QuavoriaDbType.ResultDb,
                    childClassProperties: new List<KeyValueObject>
                    {
                        new KeyValueObject(@"SqlWhereConstruction", SqlWhere.AndConcatenation),
                        new KeyValueObject(@"MultiSelection", true),
                        new KeyValueObject(@"DisplayIndex", 16),
                        new KeyValueObject(@"IsActive", true),
                        new KeyValueObject(@"IsMenuExpanded", true),
                        new KeyValueObject(@"IdNameTable.NameAlias", @"Text"),
                        new KeyValueObject(@"IdNameTable.ReferencedTable", @"InstanceId"),
                        new KeyValueObject(@"IdNameTable.ReferencedColumn", @"Id"),
                        new KeyValueObject(@"IdNameTable.ExcludedIdValues", new List<int> { 0 }),
                        new KeyValueObject(@"Parameters", new List<KeyValueObject>
                        {
                            new KeyValueObject(@"Concatenate", false),
                        })
                    }
                ));
            }

            #endregion Instance

            #region LastN

            // The LastN definition comes from the base set, so it is changed only when present,
            // never created here.
            if (QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.LastNMeasurements))
            {
                // Replaces the FromPart value so the LastN query reads MainData joined to
                // ProtocolData on PkIdent = FkIdent. The LEFT JOIN keeps rows that have no
                // ErrorData. The definition must already hold a FromPart child property, or
                // First() throws.
                QueryObjectsDefinitions.Where(i => i.Target == QueryObjectTarget.LastNMeasurements)
                    .First()
                    .ChildClassProperties.Where(i => i.Key == @"FromPart")
                    .First()
                    .ObjectValue = @"FROM MainData INNER JOIN ProtocolData ON MainData.PkIdent = ProtocolData.FkIdent LEFT JOIN ErrorData ON MainData.PkIdent = ErrorData.FkIdent";
            }

            #endregion LastN

            #region Type

            // Type, BaseType and TestBench are only extended here, never created.
            if (QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.Type))
            {
                // First() picks the first Type definition if more than one exists.
                var typeQueryObject = QueryObjectsDefinitions.Where(i => i.Target == QueryObjectTarget.Type).First();

                // Child properties are appended to the existing list, not replaced.
                typeQueryObject.ChildClassProperties.Add(new KeyValueObject(@"IsActive", true));
                // The same IsActive and IsMenuExpanded flags set on the five definitions above are
                // appended here.
                typeQueryObject.ChildClassProperties.Add(new KeyValueObject(@"IsMenuExpanded", true));
                // Gives Type the same nested Concatenate = false parameter as the other
                // multi-select filters.
                typeQueryObject.ChildClassProperties.Add(new KeyValueObject(@"Parameters", new List<KeyValueObject>
                {
                    new KeyValueObject(@"Concatenate", false),
                }));
            }

            #endregion Type

            #region BaseType

            // BaseType gets the same additions as Type, and only when its definition exists.
            if (QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.BaseType))
            {
                // First() picks the first BaseType definition if more than one exists.
                var baseTypeQueryObject = QueryObjectsDefinitions.Where(i => i.Target == QueryObjectTarget.BaseType).First();

                // Appended to the BaseType definition's existing child properties.
                baseTypeQueryObject.ChildClassProperties.Add(new KeyValueObject(@"IsActive", true));
                // Appended alongside IsActive, as for Type.
                baseTypeQueryObject.ChildClassProperties.Add(new KeyValueObject(@"IsMenuExpanded", true));
                // Same nested Parameters list with Concatenate = false.
                baseTypeQueryObject.ChildClassProperties.Add(new KeyValueObject(@"Parameters", new List<KeyValueObject>
                {
                    new KeyValueObject(@"Concatenate", false),
                }));
            }

            #endregion BaseType

            #region TestBench

            // TestBench is the third existing definition treated the same way as Type.
            if (QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.TestBench))
            {
                // First() picks the first TestBench definition if more than one exists.
                var testBenchQueryObject = QueryObjectsDefinitions.Where(i => i.Target == QueryObjectTarget.TestBench).First();

                // Appended to the TestBench definition's existing child properties.
                testBenchQueryObject.ChildClassProperties.Add(new KeyValueObject(@"IsActive", true));
                // Appended alongside IsActive, as for Type and BaseType.
                testBenchQueryObject.ChildClassProperties.Add(new KeyValueObject(@"IsMenuExpanded", true));
                // Same nested Parameters list with Concatenate = false.
                testBenchQueryObject.ChildClassProperties.Add(new KeyValueObject(@"Parameters", new List<KeyValueObject>
                {
                    new KeyValueObject(@"Concatenate", false),
                }));
            }

            #endregion TestBench
        }
    }
}
