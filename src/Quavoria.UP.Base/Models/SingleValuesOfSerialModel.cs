/*
 * Models a result-database lookup for one serial, whose report result is whatever
 * GetSingleValuesOfSerial returns, passed through without wrapping. A set of string properties
 * describes the lookup; they are filled by name through reflection and all copied by MakeCopy.
 * Initialize resets the selected command and replaces the query object list with an empty one, so
 * the connection-string constructor sets its settings only after that call.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Quavoria.UP.Base.Models
{
    public class SingleValuesOfSerialModel : ThematicModel, ISingleValuesOfSerial
    {
        #region Properties

        public override string Name => ThematicModelType.SingleValuesOfSerial.ToString();

        public string Serial { get; set; }

        public string Instrument { get; set; }

        public string IpParam { get; set; }

        public string Mode { get; set; }

        public string Location { get; set; }

        public string Channel { get; set; }

        #endregion

        #region Constructors

        public SingleValuesOfSerialModel() : base(ThematicModelType.SingleValuesOfSerial) { }

        public SingleValuesOfSerialModel(string displayName, FMLine line)
            : base(ThematicModelType.SingleValuesOfSerial, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
        }

        /// <summary>
        /// Initialize runs first because it replaces QueryObjectList; settings written earlier
        /// would be lost with the discarded list.
        /// </summary>
        public SingleValuesOfSerialModel(string displayName, FMLine line, string connectionString)
            : base(ThematicModelType.SingleValuesOfSerial, displayName, line, QuavoriaDbType.ResultDb)
        {
            Initialize();
            QueryObjectList.ResultDbConnectionString = connectionString;
            QueryObjectList.QueryTarget = QuavoriaDbType.ResultDb;
        }

        #endregion

        #region Methods

        /// <summary>
        /// After the connection test, which throws on failure, only a Report queries the database.
        /// Every other return type gives null.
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
                result = resultDbCommands.GetSingleValuesOfSerial(dbManager, this);
            }

            return result;
        }

        /// <summary>
        /// All model-specific properties are strings, so Convert.ChangeType turns an int 5 into
        /// "5", and a null value stays null. Unknown names are ignored.
        /// </summary>
        public override void SetValue(string propertyName, dynamic value)
        {
            var p = GetType().GetProperty(propertyName);
            if (p != null)
            {
                p.SetValue(this, Convert.ChangeType(value, p.PropertyType), null);
            }
        }

        /// <summary>
        /// The restore flag has no effect, and no query object definitions are added, so the list
        /// starts empty.
        /// </summary>
        public override void Initialize(bool restore = false)
        {
            SelectedCommand = WebApiCommand.SelectData;
            QueryObjectList = new QueryObjectCollection();
        }

        /// <summary>
        /// Builds a fresh model through the two-argument constructor, applies CopyBaseProperties,
        /// then copies the six descriptive strings one by one.
        /// </summary>
        public override ThematicModel MakeCopy(string newName, bool isBackup = false)
        {
            var model = new SingleValuesOfSerialModel(newName, Line);
            model.CopyBaseProperties(this, isBackup);
            model.Serial = Serial;
            model.Instrument = Instrument;
            model.IpParam = IpParam;
            model.Mode = Mode;
            model.Location = Location;
            model.Channel = Channel;
            return model;
        }

        /// <summary>
        /// Keys containing a dot and keys that name no property are skipped; the rest are converted
        /// as in SetValue.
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
