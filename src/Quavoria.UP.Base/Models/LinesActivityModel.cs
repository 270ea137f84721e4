/*
 * Holds the settings for a lines-activity query on the result database: a list of lines and a list
 * of color thresholds. ExecuteCommand hands the whole model to the result database commands when
 * the command is SelectData and otherwise returns null. MakeCopy and the reflection setters move
 * state between instances or apply it from name/value pairs.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class LinesActivityModel : ThematicModel, ILinesActivity, IThematicModel
    {
        public override string Name
        {
            get { return ThematicModelType.LinesActivity.ToString(); }
        }

        /// <summary>
        /// Example: a localized type text of Activity, an empty DisplayName and SelectedLine L2
        /// give "Activity: LinesActivity (L2)"; an empty localized text drops the prefix together
        /// with its colon.
        /// </summary>
        public override string Label
        {
            get
            {
                string localizedType = Util.GetLocalizedString("Enum_ThematicModelType.LinesActivity");
                return (string.IsNullOrEmpty(localizedType) ? "" : localizedType + ": ")
                    + (string.IsNullOrEmpty(DisplayName) ? Name : DisplayName)
                    + (string.IsNullOrEmpty(SelectedLine) ? "" : " (" + SelectedLine + ")");
            }
        }

        public List<KeyValueObject> Lines { get; set; } = new List<KeyValueObject>();

        public List<ColorThreshold> ColorThresholds { get; set; } = new List<ColorThreshold>();

        public LinesActivityModel()
            : base(ThematicModelType.LinesActivity)
        {
        }

        public LinesActivityModel(string displayName, FMLine line)
            : base(ThematicModelType.LinesActivity, displayName, line, QuavoriaDbType.ResultDb, null)
        {
            Initialize(false);
        }

        #region >> Methods

        /// <summary>
        /// Runs no connection test. The cast to IResultDbCommands yields null when the manager's
        /// commands do not implement it, and the call then throws a NullReferenceException.
        /// </summary>
        public override async Task<object> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() => { });

            object result = null;
            if (SelectedCommand == WebApiCommand.SelectData)
            {
                result = (dbManager.DbCommands as IResultDbCommands).GetLinesActivity(dbManager, this);
            }
            return result;
        }

        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null)
            {
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
            }
        }

        /// <summary>
        /// Only sets the command; no query object list is built here.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            SelectedCommand = WebApiCommand.SelectData;
        }

        /// <summary>
        /// Each line and each threshold is rebuilt as a new object, so adding, removing or
        /// replacing entries in the copy's lists does not change this model's lists.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var copy = new LinesActivityModel(newName, Line);
            foreach (KeyValueObject lineItem in Lines)
            {
                copy.Lines.Add(new KeyValueObject(lineItem.Key, lineItem.ObjectValue));
            }
            foreach (ColorThreshold threshold in ColorThresholds)
            {
                copy.ColorThresholds.Add(new ColorThreshold(threshold.LowerThreshold, threshold.UpperThreshold, threshold.Color));
            }
            copy.CopyBaseProperties(this, isBackup);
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

        /// <summary>
        /// Left empty, and base is not called, so this model adds no query object definitions.
        /// </summary>
        public override void CreateQueryObjectDefinitions()
        {
        }

        #endregion >> Methods
    }
}
