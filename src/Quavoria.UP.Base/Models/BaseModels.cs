/*
 * Shared model types: table and column references, key-value pairs with looked-up labels, extra
 * where conditions, sort settings, dialog payloads, enum-to-text conversion, a key-based equality
 * comparer, and a navigation tree persisted through ObjectSerializer. The four dialog models all
 * derive from DialogModel and carry the same message, label, message type and box type.
 * EnumDescriptionTypeConverter reads DescriptionAttribute, so enum fields marked with
 * LocalizedDescriptionAttribute get their text from resources. NavigationTree is meant to be built
 * through Create, which deserializes it, fills in a default module hierarchy when none was loaded,
 * and only then allows Serialize to write it back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Xml.Serialization;
using Quavoria.Project;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Names one table and column plus a filter flag. UseFilterId is false unless a constructor
    /// sets it.
    /// </summary>
    public class BaseTableObject
    {
        public string Table { get; set; }
        public string Column { get; set; }
        public bool UseFilterId { get; set; }

        public BaseTableObject()
        {

        }

        /// <summary>
        /// Sets only the flag; Table and Column stay null.
        /// </summary>
        public BaseTableObject(bool useFilterId)
        {
            this.UseFilterId = useFilterId;
        }

        public BaseTableObject(string table, string column, bool useFilterId = false)
        {
            Table = table;
            Column = column;
            UseFilterId = useFilterId;
        }
    }

    /// <summary>
    /// ObjectValue is typed object, so XmlSerializer needs these XmlInclude entries to write or
    /// read it when it holds one of these derived types.
    /// </summary>
    [XmlInclude(typeof(Quavoria.UP.Base.FileDownload.AverageArchiveCollection))]
    [XmlInclude(typeof(Database.Models.DatabaseRow))]
    public class KeyValueObject
    {
        public string Key { get; set; }
        public object ObjectValue { get; set; }
        /// <summary>
        /// Read-only and computed on each get, so XmlSerializer does not write it. For Key "Speed"
        /// it looks up "KeyValueObject_Speed"; a null or empty result falls back to the raw Key
        /// "Speed".
        /// </summary>
        public string Label
        {
            get
            {
                string label = Quavoria.UP.Base.Utility.Util.GetLocalizedString("KeyValueObject_" + Key);
                return string.IsNullOrEmpty(label) ? Key : label;
            }
        }

        /// <summary>
        /// Left out of XML, so a deserialized object keeps the initializer's true no matter what
        /// the visibility was before saving.
        /// </summary>
        [XmlIgnore]
        public bool IsVisible { get; set; } = true;

        public KeyValueObject()
        {

        }

        public KeyValueObject(string key, object value)
        {
            Key = key;
            ObjectValue = value;
        }
        public KeyValueObject(string key, object value, bool isVisible)
        {
            Key = key;
            ObjectValue = value;
            IsVisible = isVisible;
        }
    }

    /// <summary>
    /// Describes one extra filter term. Identifier is not set by either constructor and stays null
    /// unless assigned.
    /// </summary>
    public class AdditionalWhereCondition
    {
        public string Identifier { get; set; }
        public string Key { get; set; }  // Tabelle und Spalte im Format: Tabelle1.Spalte1
        public bool UseParameter { get; set; }  // Wenn true dynamische Query Parameter benutzen
        public object ObjectValue { get; set; }  // Der Wert, der mit UseParamter gesetzt werden soll

        public AdditionalWhereCondition()
        {

        }
        /// <summary>
        /// useParameter defaults to true here, while the parameterless constructor leaves
        /// UseParameter false.
        /// </summary>
        public AdditionalWhereCondition(string key, object value, bool useParameter = true)
        {
            Key = key;
            UseParameter = useParameter;
            ObjectValue = value;
        }
    }
    [XmlInclude(typeof(Database.Models.DatabaseRow))]
    public class SortObject
    {
        public string Key { get; set; }
        public ListSortDirection Direction { get; set; }

        public string Name { get; set; }
        public SortObject()
        {

        }
        /// <summary>
        /// Argument order is name, key, direction, which differs from the property order.
        /// </summary>
        public SortObject(string name, string key, ListSortDirection direction)
        {
            Name = name;
            Key = key;
            Direction = direction;
        }
    }

    /// <summary>
    /// Pairs a list of string selectors with a list of integers. Both lists start empty, so callers
    /// can add to them without a null check.
    /// </summary>
    public class MarvisSelect
    {
        public List<SelectorItem> Selectors { get; set; }
        public List<int> PidList { get; set; }

        public MarvisSelect()
        {
            Selectors = new List<SelectorItem>();
            PidList = new List<int>();
        }
        /// <summary>
        /// Unlike KeyValueObject, both key and value are strings and no label lookup happens.
        /// </summary>
        public class SelectorItem
        {
            public string Key { get; set; }
            public string Value { get; set; }

            public SelectorItem()
            {
            }

            public SelectorItem(string key, string value)
            {
                Key = key;
                Value = value;
            }
        }
    }

    /// <summary>
    /// Adds an optional hyperlink to the common dialog fields.
    /// </summary>
    public class MessageBoxModel : DialogModel
    {
        public string Hyperlink { get; set; }

        public MessageBoxModel() : base()
        {
        }

        /// <summary>
        /// The hyperlink stays null when the caller leaves it out.
        /// </summary>
        public MessageBoxModel(string message, string label, UiMessage.eType eType,
            MessageBoxType messageBoxType, string hyperlink = null) : base(message, label, eType, messageBoxType)
        {
            Message = message;
            Label = label;
            MessageType = eType;
            MessageBoxType = messageBoxType;
            Hyperlink = hyperlink;
        }
    }

    /// <summary>
    /// Adds no members of its own; only its type sets it apart from the other DialogModel
    /// subclasses.
    /// </summary>
    public class CommandBoxModel : DialogModel
    {
        public CommandBoxModel() : base()
        {

        }

        public CommandBoxModel(string message, string label,
            UiMessage.eType eType, MessageBoxType messageBoxType) : base(message, label, eType, messageBoxType)
        {
            Message = message;
            Label = label;
            MessageType = eType;
            MessageBoxType = messageBoxType;
        }
    }

    /// <summary>
    /// Same shape as CommandBoxModel; only the type differs.
    /// </summary>
    public class FeaturesBoxModel : DialogModel
    {
        public FeaturesBoxModel() : base()
        {

        }

        public FeaturesBoxModel(string message, string label,
            UiMessage.eType eType, MessageBoxType messageBoxType) : base(message, label, eType, messageBoxType)
        {
            Message = message;
            Label = label;
            MessageType = eType;
            MessageBoxType = messageBoxType;
        }
    }

    /// <summary>
    /// Same shape as CommandBoxModel; only the type differs.
    /// </summary>
    public class FavoritesBoxModel : DialogModel
    {
        public FavoritesBoxModel() : base()
        {

        }

        public FavoritesBoxModel(string message, string label,
            UiMessage.eType eType, MessageBoxType messageBoxType) : base(message, label, eType, messageBoxType)
        {
            Message = message;
            Label = label;
            MessageType = eType;
            MessageBoxType = messageBoxType;
        }
    }

    /// <summary>
    /// Abstract base for the four dialog models above, holding the fields they share.
    /// </summary>
    public abstract class DialogModel
    {
        public string Message { get; set; }
        public string Label { get; set; }
        public UiMessage.eType MessageType { get; set; }
        public MessageBoxType MessageBoxType { get; set; }

        public DialogModel()
        {
        }

        public DialogModel(string message, string label, UiMessage.eType eType,
            MessageBoxType messageBoxType)
        {
            Message = message;
            Label = label;
            MessageType = eType;
            MessageBoxType = messageBoxType;
        }
    }

    /// <summary>
    /// Turns enum values into display text taken from their DescriptionAttribute. Conversions to
    /// any other type go to EnumConverter unchanged.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Example: a field A marked [Description("Alpha")] gives "Alpha"; A with no attribute or
        /// an empty description gives "A". A null value gives string.Empty. So does a value whose
        /// ToString names no single field, such as a combined flags value "A, B" or an undefined
        /// number "5", because GetField returns null then.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    var fi = value.GetType().GetField(value.ToString());
                    if (fi != null)
                    {
                        // GetCustomAttributes also returns derived types, so a
                        // LocalizedDescriptionAttribute is found here and its overridden
                        // Description supplies the text. Only the first attribute found is used.
                        var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        return ((attributes.Length > 0) && (!String.IsNullOrEmpty(attributes[0].Description))) ? attributes[0].Description : value.ToString();
                    }
                }
                return string.Empty;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    /// <summary>
    /// A DescriptionAttribute whose text comes from a resource file at read time, not from a fixed
    /// string.
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly string _resourceKey;
        private readonly ResourceManager _resource;

        /// <summary>
        /// ResourceManager(Type) uses the type's full name as the resource base name and loads from
        /// its assembly. Each attribute instance creates its own manager.
        /// </summary>
        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            _resource = new ResourceManager(resourceType);
            _resourceKey = resourceKey;
        }

        public override string Description
        {
            get
            {
                // Key "Stopped" is looked up as "Enum_Stopped" in the current UI culture. A
                // missing or empty entry yields the visible placeholder "[[Stopped]]".
                string displayName = _resource.GetString("Enum_" + _resourceKey);

                return string.IsNullOrEmpty(displayName)
                    ? string.Format("[[{0}]]", _resourceKey)
                    : displayName;
            }
        }
    }
    /// <summary>
    /// Treats two items as equal when the keys they produce are equal, e.g. for Distinct or a
    /// HashSet keyed on one property.
    /// </summary>
    public class KeyEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> keyExtractor;
        /// <summary>
        /// The extractor must return a non-null key for every item that is compared or hashed; a
        /// null key makes the Equals or GetHashCode call throw.
        /// </summary>
        public KeyEqualityComparer(Func<T, object> keyExtractor)
        {
            this.keyExtractor = keyExtractor;
        }
        public bool Equals(T x, T y)
        {
            // Uses object.Equals on the extracted keys, so boxed value types still compare by
            // value: two items that both yield the int 5 are equal.
            return keyExtractor(x).Equals(keyExtractor(y));
        }
        public int GetHashCode(T obj)
        {
            // Hashes the same extracted key that Equals compares, which keeps equal items in the
            // same hash bucket.
            return keyExtractor(obj).GetHashCode();
        }
    }
    /// <summary>
    /// Bundles a factory model and a permission model.
    /// </summary>
    public class InitialRequestObject
    {
        public FactoryModel FactoryModel { get; set; }
        public PermissionModel PermissionModel { get; set; }

        public InitialRequestObject()
        {

        }
        /// <summary>
        /// Takes the permission model first and the factory model second, the reverse of the
        /// property order.
        /// </summary>
        public InitialRequestObject(PermissionModel permissionModel, FactoryModel factoryModel)
        {
            this.FactoryModel = factoryModel;
            this.PermissionModel = permissionModel;
        }
    }
    /// <summary>
    /// Module Serializer stores all items in a xml file
    /// </summary>
    public class NavigationModule
    {
        /// <summary>
        /// Instance, ViewModel and Favorite are written as XML attributes. Child modules are
        /// written as nested elements.
        /// </summary>
        [XmlAttribute(nameof(Instance), DataType = "string")]
        public string Instance { get; set; }

        [XmlAttribute(nameof(ViewModel), DataType = "string")]
        public string ViewModel { get; set; }

        [XmlAttribute(nameof(Favorite), DataType = "boolean")]
        public bool Favorite { get; set; }

        /// <summary>
        /// Uses the same element names as NavigationTree.Modules, so every level of the hierarchy
        /// has the same XML shape.
        /// </summary>
        [XmlArray("NavigationModules")]
        [XmlArrayItem(nameof(NavigationModule))]
        public List<NavigationModule> SubModules { get; set; }

        public NavigationModule()
        {
            // Keeps SubModules non-null for objects created empty, including during
            // deserialization.
            SubModules = new List<NavigationModule>();
        }

        /// <summary>
        /// A list passed in is stored as given rather than copied, so later changes to that list
        /// show up in the module. A null list is replaced by a new empty one.
        /// </summary>
        public NavigationModule(string instance, string viewModel, bool favorite, List<NavigationModule> navigationModules = null)
        {
            Instance = instance;
            ViewModel = viewModel;
            Favorite = favorite;
            if (navigationModules != null)
            {
                SubModules = navigationModules;
            }
            else
            {
                SubModules = new List<NavigationModule>();
            }
        }
    }

    /// <summary>
    /// ModuleSerializer holds a list of NavigationModules in the member Modules
    /// </summary>
    public class NavigationTree : ISerializableObject
    {
        /// <summary>
        /// Serializer context
        /// </summary>
        protected ObjectSerializerContext m_objectSerializerContext;

        /// <summary>
        /// Not persisted. It is set to "Root" only when Initialize builds the defaults, so a tree
        /// loaded with modules keeps whatever Name it had before loading.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

        [XmlArray("NavigationModules")]
        [XmlArrayItem(nameof(NavigationModule))]
        public List<NavigationModule> Modules { get; set; }

        /// <summary>
        /// Starts true for every instance and is cleared only at the end of Create. A tree made
        /// with new or by deserialization alone never writes in Serialize.
        /// </summary>
        protected bool m_isUnderConstruction = true;

        /// <summary>
        /// Create a new instance of the NavigationTree
        /// </summary>
        public NavigationTree()
        {
            Modules = new List<NavigationModule>();
        }

        /// <summary>
        /// Create the predefined navigation modules when none are present
        /// </summary>
        public void Initialize()
        {
            // Defaults are built only when nothing was loaded. A tree with even one top-level
            // module is kept exactly as loaded, so defaults added here later never reach it.
            if (Modules.Count == 0)
            {
                Name = "Root";

                var instanceListParametrization = new List<NavigationModule>();
                // Leaf modules have a ViewModel name. The third argument sets Favorite, which is
                // true for some leaves below and false here.
                NavigationModule modulePEditArchitecture = new NavigationModule("EditBaseType", "EditBaseType", false);
                NavigationModule modulePEditKind = new NavigationModule("EditType", "EditType", false);
                var instanceListBaseData = new List<NavigationModule>() { modulePEditArchitecture, modulePEditKind };
                // Group nodes have an empty ViewModel and only hold their children.
                NavigationModule modulePArchitecturesAndKinds = new NavigationModule("Types", "", false, instanceListBaseData);


                // The order of adding sets the child order under ParamDb: Types,
                // MeasurementValues, SignalSettings, TestSetupMain, ExpertsSetup, DatabaseTools.
                instanceListParametrization.Add(modulePArchitecturesAndKinds);

                NavigationModule modulePEditMeasurmentValue = new NavigationModule("EditMeasurementValues", "ClavisIndex", true);
                NavigationModule modulePCalcMeasurmentValue = new NavigationModule("EditCalcParameter", "CalcParameter", true);
                NavigationModule modulePVisAnalysis = new NavigationModule("VisualLimitAnalysis", "VisualLimitAnalysis", true);

                NavigationModule modulePEditLimitValue = new NavigationModule("EditLimitValues", "EditLimitValues", false);
                NavigationModule modulePEditGrexValue = new NavigationModule("EditGrexValues", "EditGrexValues", false);
                NavigationModule modulePEditCurveLimitPolygon = new NavigationModule("EditCurveLimitPolygons", "Polygons", false);
                NavigationModule modulePErrorCodes = new NavigationModule("ErrorCodes", "ErrorCodes", true);

                var instanceListMeasurementValues = new List<NavigationModule>() {
                    modulePEditMeasurmentValue,
                    modulePCalcMeasurmentValue,
                    modulePVisAnalysis,
                    modulePEditLimitValue,
                    modulePEditGrexValue,
                    modulePEditCurveLimitPolygon,
                    modulePErrorCodes
                };

                NavigationModule modulePMeasurementValues = new NavigationModule("MeasurementValues", "", false, instanceListMeasurementValues);
                instanceListParametrization.Add(modulePMeasurementValues);

                // These three leaves are built here but are grouped under TestSetupMain only after
                // SignalSettings has been added.
                NavigationModule modulePTestSetup = new NavigationModule("TestSetup", "TestSetup", false);
                NavigationModule modulePTrigger = new NavigationModule("TriggerParameters", "TriggerParameters", true);
                NavigationModule modulePResampling = new NavigationModule("ResamplingParameters", "ResamplingParameters", true);

                NavigationModule modulePInputSignals = new NavigationModule("InputSignals", "InputSignals", false);
                NavigationModule modulePSignalGroups = new NavigationModule("SignalGroups", "SignalGroups", false);
                NavigationModule modulePSignalConfiguration = new NavigationModule("SignalConfiguration", "SignalConfiguration", false);

                var instanceListSignalSettings = new List<NavigationModule>() { modulePInputSignals,modulePSignalGroups,modulePSignalConfiguration };
                NavigationModule modulePSignalSettings = new NavigationModule("SignalSettings", "", false, instanceListSignalSettings);
                instanceListParametrization.Add(modulePSignalSettings);

                var instanceListTestMapping = new List<NavigationModule>() { modulePTestSetup, modulePTrigger, modulePResampling};
                NavigationModule modulePTestSetupMain = new NavigationModule("TestSetupMain", "", false, instanceListTestMapping);
                // Because of this order, SignalSettings comes before TestSetupMain under ParamDb.
                instanceListParametrization.Add(modulePTestSetupMain);

                var instanceListBasicTables = new List<NavigationModule>();

                NavigationModule modulePSetupBaseTables = new NavigationModule("SetupBaseTables", "SetupBaseTables", false);
                instanceListBasicTables.Add(modulePSetupBaseTables);

                NavigationModule modulePExpertsSetup = new NavigationModule("ExpertsSetup", "", false, instanceListBasicTables);
                instanceListParametrization.Add(modulePExpertsSetup);

                NavigationModule moduleParamDistribution = new NavigationModule("DistributeParamDb", "DistributeParamDb", false);
                NavigationModule moduleParamChangeLog = new NavigationModule("DbChangeLogView", "DbChangeLogView", false);
                NavigationModule moduleParamCompare = new NavigationModule("AnalyseDbDifferences", "AnalyseDbDifferences", false);
                NavigationModule moduleParamTableView = new NavigationModule("DatabaseTables", "AllTablesSingleDb", false);

                var instanceListParamDb = new List<NavigationModule>() { moduleParamDistribution, moduleParamChangeLog, moduleParamCompare, moduleParamTableView };
                NavigationModule moduleParamTools = new NavigationModule("DatabaseTools", "", false, instanceListParamDb);
                instanceListParametrization.Add(moduleParamTools);

                /// Multiple Instance of Module "Parametrization"
                NavigationModule modulesParametrization = new NavigationModule("ParamDb", "Base", false, instanceListParametrization);
                // Top-level order ends up as ParamDb, ResultDb, Kinematics, Tools. Each of these
                // uses ViewModel "Base".
                Modules.Add(modulesParametrization);

                var instanceListResultAnalyser = new List<NavigationModule>();
                NavigationModule modulePTestResultCount = new NavigationModule("TestResultCount", "TestResultCount", true);
                NavigationModule modulePRejectsByShift = new NavigationModule("RejectsByShift", "RejectsByShift", true);
                NavigationModule modulePTopNRejects = new NavigationModule("TopNRejects", "TopNRejects", true);
                NavigationModule modulePRejectMessages = new NavigationModule("RejectMessages", "RejectMessages", true);
                NavigationModule modulePSerialNumber = new NavigationModule("SerialNumber", "SerialNumber", true);
                NavigationModule modulePTests = new NavigationModule("AllTests", "AllTests", true);
                NavigationModule modulePSingleValueStatistics = new NavigationModule("SingleValueStatistics", "SingleValueStatistics", true);
                NavigationModule modulePResultHistory = new NavigationModule("ResultHistory", "ResultHistory", true);
                NavigationModule modulePalAdmin = new NavigationModule("PalAdmin", "PalAdmin", true);

                var instanceListLinesOverview = new List<NavigationModule>();
                NavigationModule moduleLinesActivity = new NavigationModule("LinesActivity", "LinesActivity", true);
                NavigationModule moduleCurrentRejects = new NavigationModule("CurrentRejects", "CurrentRejects", true);
                NavigationModule moduleDatabaseMonitoring = new NavigationModule("DatabaseMonitoring", "DatabaseMonitoring", true);
                instanceListLinesOverview.Add(moduleLinesActivity);
                instanceListLinesOverview.Add(moduleCurrentRejects);
                instanceListLinesOverview.Add(moduleDatabaseMonitoring);

                // This group is added to the ResultDb list last, after the nine leaf modules.
                NavigationModule modulePLinesOverview = new NavigationModule("LinesOverview", "", false, instanceListLinesOverview);

                instanceListResultAnalyser.Add(modulePTestResultCount);
                instanceListResultAnalyser.Add(modulePRejectsByShift);
                instanceListResultAnalyser.Add(modulePTopNRejects);
                instanceListResultAnalyser.Add(modulePRejectMessages);
                instanceListResultAnalyser.Add(modulePSerialNumber);
                instanceListResultAnalyser.Add(modulePTests);
                instanceListResultAnalyser.Add(modulePSingleValueStatistics);
                instanceListResultAnalyser.Add(modulePResultHistory);
                instanceListResultAnalyser.Add(modulePalAdmin);
                instanceListResultAnalyser.Add(modulePLinesOverview);

                /// Multiple Instance of Module "ResultDb"
                NavigationModule modulesResultDb = new NavigationModule("ResultDb", "Base", false, instanceListResultAnalyser);
                // Adds ResultDb as the second top-level module.
                Modules.Add(modulesResultDb);

                /// Multiple Instance of Module "KinematicsEditor"
                var instanceListKinematicsEditor = new List<NavigationModule>();
                NavigationModule modulePNewKinematics = new NavigationModule("NewKinematics", "NewKinematics", true);
                NavigationModule modulePEditKinematics = new NavigationModule("EditKinematics", "EditKinematics", true);
                NavigationModule modulePImportKinematics = new NavigationModule("ImportExportKinematics", "ImportExportKinematics", true);
                instanceListKinematicsEditor.Add(modulePNewKinematics);
                instanceListKinematicsEditor.Add(modulePEditKinematics);
                instanceListKinematicsEditor.Add(modulePImportKinematics);

                NavigationModule modulesKinematicsEditor = new NavigationModule("Kinematics", "Base", false, instanceListKinematicsEditor);
                // Adds Kinematics as the third top-level module.
                Modules.Add(modulesKinematicsEditor);

                /// Multiple Instance of Module "Tools"
                var instanceListTools = new List<NavigationModule>();
                NavigationModule modulePFileMgr = new NavigationModule("FileManager", "FileManager", true);
                NavigationModule modulePParamDbMgr = new NavigationModule("DatabaseManager", "DatabaseManager", true);
                instanceListTools.Add(modulePFileMgr);
                instanceListTools.Add(modulePParamDbMgr);

                NavigationModule modulesTools = new NavigationModule("Tools", "Base", false, instanceListTools);
                // Adds Tools as the fourth and last top-level module.
                Modules.Add(modulesTools);
            }
        }

        public string InstanceName { get; set; }
        /// <summary>
        /// This is the intended way to get a tree that can save itself. The order matters: load
        /// first, then add defaults if the result is empty, then store the context, then clear the
        /// construction flag last. Serialize calls made before this method returns do nothing.
        /// </summary>
        public static NavigationTree Create(string instanceName,
            ObjectSerializerContext sc)
        {
            // Both the instance name and the serializer context go to the loader.
            NavigationTree navigationTree = ObjectSerializer<NavigationTree>.Deserialize(instanceName, sc);
            navigationTree.Initialize();
            navigationTree.m_objectSerializerContext = sc;
            navigationTree.m_isUnderConstruction = false;
            return navigationTree;
        }

        /// <summary>
        /// Writes through the context stored by Create. On trees not obtained from Create it
        /// returns without doing anything.
        /// </summary>
        public void Serialize()
        {
            // Avoid saving back at initialization
            if (m_isUnderConstruction)
            {
                return;
            }
            ObjectSerializer<NavigationTree>.Serialize(this, m_objectSerializerContext);
        }

        /// <summary>
        /// Writes the current tree into the given string. It does not check the construction flag
        /// or use the stored context, so it works on any instance.
        /// </summary>
        public void SerializeToXml(ref string str)
        {
            ObjectSerializer<NavigationTree>.SerializeToXml(this, ref str);
        }
    }
}
