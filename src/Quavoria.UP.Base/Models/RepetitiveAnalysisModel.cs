/*
 * Describes a repetition-count query on the result database whose only setting of its own is
 * MaxRepetitions. Initialize names the query object targets to leave out and then builds
 * QueryObjectList. ExecuteCommand checks the connection and passes the model to
 * GetRepetitionCount. The thematic model type is a constructor argument, but Name always returns
 * RepetitiveAnalysis.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class RepetitiveAnalysisModel : ThematicModel, IRepetitiveAnalysis, IThematicModel
    {
        public override string Name
        {
            get { return ThematicModelType.RepetitiveAnalysis.ToString(); }
        }

        public override string Label
        {
            get
            {
                string localizedType = Util.GetLocalizedString("Enum_ThematicModelType.RepetitiveAnalysis");
                return (string.IsNullOrEmpty(localizedType) ? "" : localizedType + ": ")
                    + (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName)
                    + (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");
            }
        }

        /// <summary>
        /// Defaults to 5; MakeCopy carries it over after CopyBaseProperties.
        /// </summary>
        public int MaxRepetitions { get; set; } = 5;

        /// <summary>
        /// new RepetitiveAnalysisModel() resolves to this overload rather than the one below,
        /// because C# prefers a candidate that needs no default argument. Neither of these two
        /// constructors runs Initialize.
        /// </summary>
        public RepetitiveAnalysisModel()
        {
        }

        public RepetitiveAnalysisModel(ThematicModelType thematicModelType = ThematicModelType.RepetitiveAnalysis)
            : base(thematicModelType)
        {
        }

        public RepetitiveAnalysisModel(string displayName, FMLine line)
            : base(ThematicModelType.RepetitiveAnalysis, displayName, line, QuavoriaDbType.ResultDb, null)
        {
            Initialize(false);
        }

        public RepetitiveAnalysisModel(ThematicModelType thematicModelType, string displayName, FMLine line)
            : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb, null)
        {
            Initialize(false);
        }

        /// <summary>
        /// The connection string and query target are set on the list before Initialize builds the
        /// query objects on it.
        /// </summary>
        public RepetitiveAnalysisModel(ThematicModelType thematicModelType, string displayName, FMLine line, string connectionString)
            : base(thematicModelType, displayName, line, QuavoriaDbType.ResultDb, null)
        {
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
            Initialize(false);
        }

        #region >> Methods

        /// <summary>
        /// The argument 3 is passed through unchanged, and a failed login throws with the manager's
        /// error message before any query runs. If the commands object does not implement
        /// IResultDbCommands, the call throws a NullReferenceException.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => { });

            DbLogin login = dbManager.TestDatabaseConnection(3);
            if (!login.Success)
            {
                throw new Exception("The database connection failed: " + login.ErrorMessage);
            }

            return (dbManager.DbCommands as IResultDbCommands).GetRepetitionCount(dbManager, this);
        }

        /// <summary>
        /// Unknown property names are ignored. Convert.ChangeType throws when the value cannot
        /// become the property's type, for example null or text for MaxRepetitions.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
            }
        }

        public override void Initialize(bool restore = false)
        {
            // The exclusion list is replaced rather than extended, and it is set before
            // QueryObjectList.Initialize so it is in place when the list is built.
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>
            {
                QueryObjectTarget.ReferenceUnits,
                QueryObjectTarget.TestKind,
                QueryObjectTarget.TestRepetition,
                QueryObjectTarget.AdditionalInfo,
                QueryObjectTarget.AdditionalKeys,
                QueryObjectTarget.Serial,
                QueryObjectTarget.ShiftNames
            };
            SelectedCommand = WebApiCommand.SelectData;
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions, restore);
        }

        /// <summary>
        /// The copy keeps this model's ThematicModelType. Its constructor runs Initialize, and the
        /// list built there is then replaced by a copy of this model's list.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var copy = new RepetitiveAnalysisModel(this.ThematicModelType, newName, Line)
            {
                QueryObjectList = QueryObjectList.MakeCopy(newName, Name)
            };
            copy.CopyBaseProperties(this, isBackup);
            copy.MaxRepetitions = MaxRepetitions;
            return copy;
        }

        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (KeyValueObject item in thematicModelProperties)
            {
                if (!item.Key.Contains("."))
                {
                    var property = GetType().GetProperty(item.Key);
                    if (property != null)
                    {
                        property.SetValue(this, Convert.ChangeType(item.ObjectValue, property.PropertyType), null);
                    }
                }
            }
        }

        public override void CreateQueryObjectDefinitions()
        {
            base.CreateQueryObjectDefinitions();
        }

        #endregion >> Methods
    }
}
