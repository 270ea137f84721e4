/*
 * Holds the settings for a thematic model of type DatabaseMonitoring that reads from the result
 * database. Unlike the query-based models, it defines no query objects of its own. Initialize only
 * sets the command, and ExecuteCommand passes the model to GetDatabaseMonitoring. MakeCopy and the
 * reflection-based setters follow the same pattern as the other thematic models.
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
    [DataContract]
    public class DatabaseMonitoringModel : ThematicModel, IDatabaseMonitoring
    {
        #region InternalData->Length:2

        /// <summary>
        /// Copied in MakeCopy, with duplicate keys dropped.
        /// </summary>
        [DataMember]
        [JsonInclude()]
        public List<KeyValueObject> Lines { get; set; } = new List<KeyValueObject>();

        /// <summary>
        /// Copied in MakeCopy, with entries sharing the same lower and upper threshold dropped.
        /// </summary>
        [DataMember]
        [JsonInclude()]
        public List<ColorThreshold> ColorThresholds { get; set; } = new List<ColorThreshold>();
        #endregion InternalData
        #region Properties->Length:1

        public override string Name => ThematicModelType.DatabaseMonitoring.ToString();

        #endregion Properties

        #region Constructors->Length:2

        /// <summary>
        /// Does not call Initialize, so SelectedCommand is left at whatever the base constructor
        /// sets.
        /// </summary>
        public DatabaseMonitoringModel() : base(ThematicModelType.DatabaseMonitoring)
        {
        }

        public DatabaseMonitoringModel(string displayName, FMLine line) : base(ThematicModelType.DatabaseMonitoring, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }
        #endregion Constructors

        #region Methods->Length:8
      
        /// <summary>
        /// Only SelectData produces a result, and no connection test is made beforehand. Any other
        /// command returns null. A command set that is not an IResultDbCommands makes the cast null
        /// and the call throw.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() =>
            {
            });

            object result = null;

            if (SelectedCommand == WebApiCommand.SelectData)
            {
                result = (dbManager.DbCommands as IResultDbCommands).GetDatabaseMonitoring(dbManager, this);
            }

            return result;
        }

        /// <summary>
        /// The setter for writing to properties using the property name and the new value
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public override void SetValue(string propertyName, object value)
        {
            // Public, case-sensitive lookup. Unknown names are ignored, and get-only properties
            // such as Name throw on SetValue.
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
            // No query object list is built here, unlike the other models. SelectedCommand is the
            // only state this method sets.
            SelectedCommand = WebApiCommand.SelectData;
        }

        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            // No QueryObjectList copy is assigned here. Thresholds and lines are rebuilt with the
            // same first-wins de-duplication, keyed on the lower/upper pair and on Key.
            var copy = new DatabaseMonitoringModel(newName, Line);

            copy.CopyBaseProperties(this, isBackup);

            copy.ColorThresholds = new List<ColorThreshold>();
            foreach (var ct in ColorThresholds)
            {
                if (!copy.ColorThresholds.Any(i => i.LowerThreshold == ct.LowerThreshold & i.UpperThreshold == ct.UpperThreshold))
                {
                    copy.ColorThresholds.Add(new ColorThreshold(ct.LowerThreshold, ct.UpperThreshold, ct.Color));
                }
            }

            foreach (var line in Lines)
            {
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
                // Dotted keys are skipped. Values go through Convert.ChangeType, which throws when
                // a value cannot be converted.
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

        /// <summary>
        /// Left empty on purpose in effect: the base implementation is not called, so this model
        /// gets no query-object definitions.
        /// </summary>
        public override void CreateQueryObjectDefinitions() { }

        #endregion Methods
    }
}
