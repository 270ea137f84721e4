/*
 * Loads reject and warning messages from the result database and, for reports, pairs them with
 * additional element information in a DataSet. The constructors call Initialize, which first
 * derives RejectsOnly from the model type, then adds this model's query object definitions, and
 * only then hands them to QueryObjectList.Initialize. That order matters because the TestResult
 * filter reads RejectsOnly when it is created. ExecuteCommand checks the connection and then
 * chooses its queries by ReturnType. SetValue and SetThematicModelProperties assign public
 * properties by name through reflection, and MakeCopy clones the query object list together with
 * the model-specific fields.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class RejectMessagesModel : ThematicModel, IRejectMessages
    {
        public override string Name => ThematicModelType.RejectMessages.ToString();

        public override string Label
        {
            get
            {
                var thematicModelLabel = Util.GetLocalizedString($"Enum_ThematicModelType.{ThematicModelType.RejectMessages}");
                // The label prefix starts as the RejectMessages text and is replaced for AllTests
                // or SerialNumber. For example, type SerialNumber with DisplayName "Weekly" and
                // SelectedLine "L1" gives "<localized SerialNumber text>: Weekly (L1)". If the
                // localized text is empty, the prefix and colon are dropped.
                if (ThematicModelType == ThematicModelType.AllTests)
                    thematicModelLabel = Util.GetLocalizedString($"Enum_ThematicModelType.{ThematicModelType.AllTests}");
                else if (ThematicModelType == ThematicModelType.SerialNumber)
                    thematicModelLabel = Util.GetLocalizedString($"Enum_ThematicModelType.{ThematicModelType.SerialNumber}");
                return (string.IsNullOrEmpty(thematicModelLabel) ? "" : thematicModelLabel + ": ")
                    + (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName)
                    + (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");
            }
        }

        /// <summary>
        /// Only needed for "AllTests" and reject messages for a particular test serial.<br/>
        /// Both return the same thing, is all reject-messages independently of whether they are rejects
        /// or just warnings. "AllTests" returns all messages of one model, in the same groupd ID (if Groups are available),
        /// no matter what serial.<br/>
        /// On the other hand "SerialNumber" returns all messages of a particular test serial no matter what
        /// model.<br/>
        /// Control the time range via query objects.       
        /// </summary>
        public string Serial { get; set; } = null;

        /// <summary>
        /// Initialize overwrites this default from the model type. The TestResult query object is
        /// visible only when this is false.
        /// </summary>
        public bool RejectsOnly { get; set; } = true;

        /// <summary>
        /// This constructor does not call Initialize, so RejectsOnly keeps its default of true and
        /// no query object definitions are added.
        /// </summary>
        public RejectMessagesModel() : base(ThematicModelType.RejectMessages)
        { }

        /// <summary>
        /// The type parameter lets this class serve AllTests and SerialNumber as well. Initialize
        /// reads the type to set RejectsOnly.
        /// </summary>
        public RejectMessagesModel(string displayName, FMLine line, ThematicModelType thematicModelType = ThematicModelType.RejectMessages) : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        public RejectMessagesModel(string displayName, FMLine line, string connectionString, ThematicModelType thematicModelType = ThematicModelType.RejectMessages) : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb)
        {
            // The connection string and target are set before Initialize, so the query object list
            // already has them when it is initialized.
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize();
        }

        /// <summary>
        /// This method connects to the database and loads the reject messages.<br/>
        /// For a report, it returns a DataSet with the messages and the additional element info.
        /// </summary>
        /// <param name="dbManager"></param>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() =>
            {
                return;
            });

            //database connection
            DbLogin dbLogin = dbManager.TestDatabaseConnection(3);
            // A failed connection test throws with the reported error message, and no query runs.
            if (!dbLogin.Success)
                throw new Exception("The database connection failed: " + dbLogin.ErrorMessage);

            object result = null;
            if (ReturnType == WebApiReturnType.Report)
            {
                // DbCommands must implement IResultDbCommands; otherwise the as cast yields null
                // and the call throws a NullReferenceException.
                DataTable resultMessages = (dbManager.DbCommands as IResultDbCommands).GetRejectMessages(dbManager, this);
                // If the messages cannot be loaded, null is returned and element info is not
                // queried.
                if (resultMessages == null)
                    return result;

                DataTable resultElementsInfo = (dbManager.DbCommands as IResultDbCommands).GetAdditionalInfo(dbManager, this);
                // Here null is returned even though messages were loaded, and the additional where
                // conditions are not cleared on this path.
                if (resultElementsInfo == null)
                    return result;
                

                // The additional where conditions are cleared only after both queries have run, so
                // they do not stay on the list for the next execution of this model.
                if (QueryObjectList.SqlAdditionalWhereConditions.Count > 0)
                    QueryObjectList.SqlAdditionalWhereConditions.Clear();

                // The DataSet holds the messages at index 0 and the element info at index 1.
                result = new DataSet()
                {
                    Tables = { resultMessages, resultElementsInfo}
                };
            }
            else if (ReturnType == WebApiReturnType.DataTable)
            {
                // In DataTable mode only the messages table is returned, without element info, and the
                // additional where conditions are left in place.
                result = (dbManager.DbCommands as IResultDbCommands).GetRejectMessages(dbManager, this);
            }

            // A ReturnType other than Report or DataTable leaves the result null.
            return result;
        }

        /// <summary>
        /// The property is looked up by its exact public name, and unknown names are silently
        /// ignored. Convert.ChangeType converts the value, for example the string "false" to a bool
        /// for RejectsOnly. It throws if the value cannot be converted, or if null is given for a
        /// value-type property.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            PropertyInfo property = GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType));
            }
        }

        public override void Initialize(bool restore = false)
        {
            // Only the RejectMessages type keeps RejectsOnly true; AllTests and SerialNumber get
            // false.
            if (ThematicModelType == ThematicModelType.RejectMessages)
                RejectsOnly = true;
            else
                RejectsOnly = false;

            SelectedCommand = WebApiCommand.SelectData;

            // The definitions must exist before QueryObjectList.Initialize receives them. Because
            // a definition is only added when its target is missing, a TestResult definition added
            // here keeps the IsVisible value from this moment.
            InitializeQueryObjectDefinitions();
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // The constructor runs Initialize for the same model type, and the initializer then
            // replaces the fresh query object list with a copy of this one.
            var copy = new RejectMessagesModel(newName, Line, ThematicModelType)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, Name)
            };
            copy.CopyBaseProperties(this, isBackup);

            // RejectsOnly is copied after construction, so it overrides the value Initialize
            // derived from the type.
            copy.RejectsOnly = RejectsOnly;
            copy.Serial = this.Serial;

            return copy;
        }

        /// <summary>
        /// Keys are matched to public properties by exact name. For example, a key of "RejectsOnly"
        /// with the value false is applied, while "ErrorCode.SequentialErrors" is skipped.
        /// </summary>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            //Als API wird eine JSON-Nachricht mit einer Liste von Key-Value-Paaren
            //geschickt. Diese Objekte werden auf die Key-Value-Objekte der Properties und Queryobjects abgebildet.
            foreach (KeyValueObject keyValueObject in thematicModelProperties)
            {
                //Nested parameters are skipped here
                if (keyValueObject.Key.Contains("."))
                    continue;

                PropertyInfo property = GetType().GetProperty(keyValueObject.Key);
                if (property != null)
                {
                    property.SetValue(this, Convert.ChangeType(keyValueObject.ObjectValue, property.PropertyType));
                }
            }
        }

        public override void CreateQueryObjectDefinitions()
        {
            // The base definitions go in first. Each block below then adds its own definition only
            // if the base did not already add one with the same target.
            base.CreateQueryObjectDefinitions();

            this.InitializeQueryObjectDefinitions();
        }

        private void InitializeQueryObjectDefinitions()
        {
            // Every block is guarded by its target, so repeated calls from Initialize and
            // CreateQueryObjectDefinitions never create duplicates, and any existing definition
            // stays unchanged.
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.TestResult))
            {
                // IsVisible takes the current RejectsOnly value, so Initialize must set
                // RejectsOnly before this runs. The id value 0 is listed under ExcludedIdValues.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.TestResult, "MainData.Result", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("MultiSelection", true),
                            new KeyValueObject("IsVisible", !RejectsOnly),
                            new KeyValueObject("DisplayIndex", 12),
                            new KeyValueObject("IdNameTable.NameAlias", "Text"),
                            new KeyValueObject("IdNameTable.ExcludedIdValues", new List<int> { 0 }),
                            new KeyValueObject("IdNameTable.ReferencedTable", "ResultId"),
                            new KeyValueObject("IdNameTable.ReferencedColumn", "Id"),
                        }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorCode))
            {
                // This value-list filter carries one nested parameter, SequentialErrors, set to
                // false.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ErrorCode, "ErrorData.FkInternCode", QueryObjectSource.Database, QueryObjectType.ValueList, QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 12),
                            new KeyValueObject("Parameters", new List<KeyValueObject>
                            {
                                new KeyValueObject("SequentialErrors", false)
                            }),
                        }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
                // Besides the referenced AceErrorGroup rows, the definition carries two fixed
                // items with ids -3 and -2, using localization keys for "only errors" and "only
                // warnings".
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ErrorGroups, "AceErrorSelection.GroupId", QueryObjectSource.Database, QueryObjectType.IdNameTable, QuavoriaDbType.ResultDb,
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
                            new KeyValueObject("IdNameTable.Items", new List<IdNameTableItem> { new IdNameTableItem(-3, "Only Errors", "Enum_ErrorGroups.OnlyErrors", "null"), new IdNameTableItem(-2, "Only Warnings", "Enum_ErrorGroups.OnlyWarnings", "null") }),
                        }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorSequence))
            {
                // The filter comes from a string resource as static SQL rather than from a
                // database column, is visible but inactive by default, and has the parameter N set
                // to 5.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ErrorSequence, "DummyTable.DummyColumn", QueryObjectSource.StringResource, QueryObjectType.StaticSql, QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>() //changing this to sqlCheCkbox field will lead to an error in the export!!! the parameter value then is not "5"!!!
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 14),
                            new KeyValueObject("IsVisible", true),
                            new KeyValueObject("IsActive", false),
                            new KeyValueObject("ViewModelContainerKey", "ErrorSequence"),
                            new KeyValueObject("Parameters", new List<KeyValueObject>
                            {
                                new KeyValueObject("N", 5)
                            })
                        }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorPosition))
            {
                // ErrorPosition shares DisplayIndex 14 with ErrorSequence, just as TestResult and
                // ErrorCode share 12.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                        QueryObjectTarget.ErrorPosition, "ErrorData.FehlerPosition", QueryObjectSource.Database, QueryObjectType.ValueList, QuavoriaDbType.ResultDb,
                        new List<KeyValueObject>
                        {
                            new KeyValueObject("SqlWhereConstruction", SqlWhere.AndConcatenation),
                            new KeyValueObject("DisplayIndex", 14),
                        }));
            }

            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.OrderBy))
            {
                // The sort selector is marked SqlWhere.Omit for where construction, and its
                // choices come from the enum named RejectMessagesSort.
                QueryObjectsDefinitions.Add(new QueryObjectInfo(
                    QueryObjectTarget.OrderBy, "Dummy.Dummy", QueryObjectSource.Database, QueryObjectType.OrderBy, QuavoriaDbType.ResultDb,
                    new List<KeyValueObject>
                    {
                        new KeyValueObject("SqlWhereConstruction", SqlWhere.Omit),
                        new KeyValueObject("DisplayIndex", 15),
                        new KeyValueObject("OrderByEnumName", "RejectMessagesSort"),
                    }));
            }
        }
    }
}
