/*
 * Models a result-database query that, for a report, returns the single values and the reject
 * messages together in one DataSet. Both constructors that take a line run Initialize, which
 * resets the selected command and swaps in an empty query object list. The connection-string
 * constructor writes its settings onto that new list afterwards. Properties can be set by name
 * through reflection, one at a time or from a key/value list, and MakeCopy rebuilds the model
 * through the two-argument constructor before copying its own fields.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class AllSingleValuesModel : ThematicModel, IRejectMessages, IAllSingleValues
    {
        #region Properties

        public override string Name => ThematicModelType.AllSingleValues.ToString();

        public bool RejectsOnly { get; set; }

        public string Serial { get; set; }

        public int PkIdent { get; set; }

        #endregion

        #region Constructors

        public AllSingleValuesModel() : base(ThematicModelType.AllSingleValues) { }

        public AllSingleValuesModel(string displayName, FMLine line)
            : base(ThematicModelType.AllSingleValues, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        /// <summary>
        /// The order here matters: if the two assignments ran before Initialize, they would land on
        /// a list object that Initialize then discards.
        /// </summary>
        public AllSingleValuesModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.AllSingleValues, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The connection is tested first and a failure throws with the manager's error message. A
        /// Report returns a DataSet holding the single values table first and the reject messages
        /// table second; any other return type gives null.
        /// </summary>
        public override async Task<dynamic> ExecuteCommand(IDbManager dbManager)
        {
            await Task.Run(() =>  // Prevent warning CS1998.
            {
            });

            // Get connection database login.
            var testLogin = dbManager.TestDatabaseConnection();
            if (!testLogin.Success)
            {
                throw new Exception("The database connection failed: " + testLogin.ErrorMessage);
            }

            dynamic result = null;

            if (ReturnType == WebApiReturnType.Report)
            {
                var resultDbCommands = dbManager.DbCommands as IResultDbCommands;
                var singleValuesTable = resultDbCommands.GetAllSingleValues(dbManager, this);
                var rejectMessagesTable = resultDbCommands.GetRejectMessages(dbManager, this);
                var dataSet = new DataSet
                {
                    Tables = { singleValuesTable, rejectMessagesTable }
                };
                return dataSet;
            }

            return result;
        }

        /// <summary>
        /// Finds a public property by its exact, case-sensitive name and converts the value to that
        /// property's type, so "7" becomes 7 for PkIdent. Unknown names are ignored, and text that
        /// cannot be converted, such as "abc" for an int, throws.
        /// </summary>
        public override void SetValue(string propertyName, dynamic value)
        {
            var p = GetType().GetProperty(propertyName);
            if (p != null)
            {
                p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
            }
        }

        public override void Initialize(bool restore = false)
        {
            SelectedCommand = WebApiCommand.SelectData;
            RejectsOnly = false;
            // The query object list is replaced with an empty collection, and restore has no effect
            // here; the constructor sets the connection string and target afterwards.
            QueryObjectList = new QueryObjectCollection();
        }

        /// <summary>
        /// The copy starts as a fresh model from the two-argument constructor. Base state comes
        /// from CopyBaseProperties, and only RejectsOnly, Serial and PkIdent are copied here.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var model = new AllSingleValuesModel(newName, Line);
            model.CopyBaseProperties(this, isBackup);
            model.RejectsOnly = RejectsOnly;
            model.Serial = Serial;
            model.PkIdent = PkIdent;
            return model;
        }

        /// <summary>
        /// Uses the same by-name conversion as SetValue for each entry. For example, ("PkIdent",
        /// "42") sets 42, ("Grid.Width", 3) is skipped because of its dot, and a key that names no
        /// property is ignored.
        /// </summary>
        public override void SetThematicModelProperties(List<KeyValueObject> thematicModelProperties)
        {
            foreach (var keyValue in thematicModelProperties)
            {
                // Ignored keys contain a ".".
                if (keyValue.Key.Contains("."))
                    continue;
                var p = GetType().GetProperty(keyValue.Key);
                if (p != null)
                {
                    p.SetValue(this, Convert.ChangeType(keyValue.ObjectValue, p.PropertyType), null);
                }
            }
        }

        #endregion
    }
}
