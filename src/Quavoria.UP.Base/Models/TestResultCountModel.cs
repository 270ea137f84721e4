using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Counts the test results that match the query objects; the result type depends on
    /// GetTestCount.
    /// </summary>
    public class TestResultCountModel : ThematicModel
    {
        public override string Name => ThematicModelType.TestResultCount.ToString();

        public override string Label 
        {
            get
            {
                var thematicModelLabel = Util.GetLocalizedString($"Enum_ThematicModelType.TestResultCount");
                // Example: with label "Count", DisplayName empty and line "L1", the result is
                // "Count: TestResultCount (L1)".
                return (string.IsNullOrEmpty(thematicModelLabel) ? "" : thematicModelLabel + ": ")
                    + (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName)
                    + (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");
            }
        }

        /// <summary>
        /// Indicates that this TestResultCountModel is a base type of a count of other TestResultCountModels.<br/>
        /// If IsBaseType is true this model has no Qualifier, that is, its SQL where clause must never
        /// include an error group, an additional error selection or an tolerance error selection!
        /// </summary>
        public bool IsBaseType { get; set; }

        /// <summary>
        /// Does not call Initialize, so SelectedCommand and the query object list stay unset until
        /// Initialize is called.
        /// </summary>
        public TestResultCountModel() : base(ThematicModelType.TestResultCount)
        {}

        public TestResultCountModel(string displayName, FMLine line) : base(ThematicModelType.TestResultCount, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        public TestResultCountModel(string displayName, FMLine line, string connectionString) : base(ThematicModelType.TestResultCount, displayName, line, QuavoriaDbType.ResultDb)
        {
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize();
        }

        /// <summary>
        /// This method connects to the database and returns the count of test results
        /// matching the query objects of this model.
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
            if (!dbLogin.Success)
                throw new Exception("The database connection failed: " + dbLogin.ErrorMessage);

            // IsBaseType is recomputed on every run from the current query objects, so any value
            // set by a client or copied by MakeCopy is replaced before counting.
            IsBaseType = QueryObjectList.IsBaseType();

            // The cast yields null if DbCommands does not implement IResultDbCommands, and the
            // call then throws a NullReferenceException.
            return (dbManager.DbCommands as IResultDbCommands).GetTestCount(dbManager, this);
        }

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
            SelectedCommand = WebApiCommand.SelectData;
            // The private ErrorGroups definition is added here as well, so a new model also offers it.
            InitializeQueryObjectDefinitions();
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var copy = new TestResultCountModel(newName, Line)
            {
                QueryObjectList = this.QueryObjectList.MakeCopy(newName, Name)
            };
            copy.CopyBaseProperties(this, isBackup);

            // Set after CopyBaseProperties so the flag is taken from this model in any case.
            copy.IsBaseType = IsBaseType;

            return copy;
        }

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
            base.CreateQueryObjectDefinitions();
            InitializeQueryObjectDefinitions();
        }

        private void InitializeQueryObjectDefinitions()
        {
            if (!QueryObjectsDefinitions.Any(i => i.Target == QueryObjectTarget.ErrorGroups))
            {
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
        }
    }
}
