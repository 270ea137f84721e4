/*
 * Holds the settings for a thematic model of type CurrentRejects and runs its query against the
 * result database. The constructor that takes a display name and line passes nine excluded
 * query-object targets to the base class, then calls Initialize. Initialize resets the command to
 * SelectData and fills the query object list from the definitions. ExecuteCommand hands the whole
 * model to GetCurrentRejects or CurrentRejectsAggregates on the result-database command set, so
 * the selected command and the list contents decide the query. MakeCopy clones the model, and
 * SetValue and SetThematicModelProperties write public properties by name through reflection.
 */
#region Using

using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

#endregion Using

namespace Quavoria.UP.Base.Models
{
    /// <summary>
    /// Lines and ColorThresholds are the only data-contract members added here. Both start as empty
    /// lists, so MakeCopy can loop over them without a null check unless a caller assigns null.
    /// </summary>
    [DataContract]
    public class CurrentRejectsModel : ThematicModel, ICurrentRejects
    {
        #region InternalData->Length:2

        [DataMember]
        [JsonInclude()]
        public List<KeyValueObject> Lines { get; set; } = new List<KeyValueObject>();

        /// <summary>
        /// MakeCopy treats two thresholds with the same lower and upper bound as duplicates,
        /// whatever their colors.
        /// </summary>
        [DataMember]
        [JsonInclude()]
        public List<ColorThreshold> ColorThresholds { get; set; } = new List<ColorThreshold>();
        #endregion InternalData
        #region Properties->Length:1

        public override string Name => ThematicModelType.CurrentRejects.ToString();
        #endregion Properties

        #region Constructors->Length:3
        public CurrentRejectsModel() : base(ThematicModelType.CurrentRejects)
        {
            // The parameterless constructor sets the exclusions directly but never calls
            // Initialize. SelectedCommand and the query object list stay as the base constructor
            // leaves them.
            ExcludeQueryObjectDefinitions = new List<QueryObjectTarget>() { QueryObjectTarget.ReferenceUnits,
                                                                      QueryObjectTarget.TestKind,
                                                                      QueryObjectTarget.AdditionalInfo,
                                                                      QueryObjectTarget.AdditionalKeys,
                                                                      QueryObjectTarget.Serial,
                                                                      QueryObjectTarget.ShiftNames,
                                                                      QueryObjectTarget.TestBench,
                                                                      QueryObjectTarget.BaseType,
                                                                      QueryObjectTarget.Type,};
        }

        /// <summary>
        /// The same nine targets are passed here as a named argument. If one constructor's list
        /// changes, the other must change too, or the two ways of building the model will disagree.
        /// Initialize runs after the base constructor, so it sees the exclusions.
        /// </summary>
        public CurrentRejectsModel(string displayName, FMLine line) : base(ThematicModelType.CurrentRejects, displayName, line, QuavoriaDbType.ResultDb, excludeQueryObjectDefinitions:new List<QueryObjectTarget>() { QueryObjectTarget.ReferenceUnits,
                                                                                                                                                                                                               QueryObjectTarget.TestKind,
                                                                                                                                                                                                               QueryObjectTarget.AdditionalInfo,
                                                                                                                                                                                                               QueryObjectTarget.AdditionalKeys,
                                                                                                                                                                                                               QueryObjectTarget.Serial,
                                                                                                                                                                                                               QueryObjectTarget.ShiftNames,
                                                                                                                                                                                                               QueryObjectTarget.TestBench,
                                                                                                                                                                                                               QueryObjectTarget.BaseType,
                                                                                                                                                                                                               QueryObjectTarget.Type,})
        {
            Initialize();
        }
        #endregion Constructors

        #region Methods->Length:7
      
        /// <summary>
        /// Picks the database call from SelectedCommand. Both branches cast DbCommands to
        /// IResultDbCommands with "as", so a command set that does not implement it gives null and
        /// the call throws a NullReferenceException.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() =>
            {
            });

            object result = null;

            if (SelectedCommand == WebApiCommand.SelectData)
            {
                result = (dbManager.DbCommands as IResultDbCommands).GetCurrentRejects(dbManager, this);
            }
            else if (SelectedCommand == WebApiCommand.CurrentRejectsAggregates)
            {
                // Only the aggregates path checks the connection first. A failed login becomes a
                // plain Exception carrying the login's error message. SelectData goes straight to
                // the query.
                var dbLogin = dbManager.TestDatabaseConnection();
                if (!dbLogin.Success)
                {
                    throw new Exception("The database connection failed: " + dbLogin.ErrorMessage);
                }
                result = (dbManager.DbCommands as IResultDbCommands).CurrentRejectsAggregates(dbManager, this);
            }

            // Any SelectedCommand other than SelectData or CurrentRejectsAggregates leaves result
            // null, and that null is what the caller gets.
            return result;
        }

        /// <summary>
        /// The setter for writing to properties using the property name and the new value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // GetProperty(string) matches only public properties, and the match is case-sensitive.
            // An unknown name is silently ignored.
            var prop = this.GetType().GetProperty(propertyName);
            if (prop != null)
            {
                // Convert.ChangeType turns, for example, the string "5" into 5 for an int
                // property. A value that cannot be converted throws. A property with no setter,
                // such as the overridden Name, makes PropertyInfo.SetValue throw an
                // ArgumentException.
                prop.SetValue(this, Convert.ChangeType(value, prop.PropertyType));
            }
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            SelectedCommand = WebApiCommand.SelectData;
            // The full definitions list is passed without filtering. SelectedCommand is forced
            // back to SelectData on every call, including a restore.
            QueryObjectList.Initialize(Name, QueryObjectsDefinitions , restore);
        }

        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // The object initializer runs after the constructor, so the query object list that
            // Initialize built for the copy is replaced by a copy of this instance's list.
            var copy = new CurrentRejectsModel(newName, Line)
            {
                 QueryObjectList = this.QueryObjectList.MakeCopy(newName, this.Name),
            };

            copy.CopyBaseProperties(this, isBackup);

            copy.ColorThresholds = new List<ColorThreshold>();
            foreach (var ct in ColorThresholds)
            {
                // The first threshold for each lower/upper pair wins. For example, (0,10,red),
                // (0,10,green), (10,20,yellow) copies as (0,10,red), (10,20,yellow). Each kept
                // entry is a new ColorThreshold object.
                if (!copy.ColorThresholds.Any(i => i.LowerThreshold == ct.LowerThreshold & i.UpperThreshold == ct.UpperThreshold))
                {
                    copy.ColorThresholds.Add(new ColorThreshold(ct.LowerThreshold, ct.UpperThreshold, ct.Color));
                }
            }

            foreach (var line in Lines)
            {
                // Entries whose key is already in copy.Lines are skipped, so only the first entry
                // per key is kept.
                if (!copy.Lines.Any(i => i.Key == line.Key))
                {
                    copy.Lines.Add(new KeyValueObject(line.Key, line.ObjectValue));
                }
            }

            return copy;
        }

        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (var pair in thematicModelProperties)
            {
                // Keys containing a dot, such as "A.B", are skipped, so only top-level properties
                // of this model are set. A null key would throw on Contains.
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

        #endregion Methods
    }
}
