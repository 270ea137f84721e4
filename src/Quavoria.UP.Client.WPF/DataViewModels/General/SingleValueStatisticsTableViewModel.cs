/*
 * Adds a tabular view on top of the single-value statistics view model. Data holds the table rows,
 * Parameters wraps the model's table parameters, and CanUpdate lets the inherited update command
 * run only when rows exist. GetData clears the inherited Update flag, can stamp each row with a
 * production time derived from its serial, and applies the current order-by query object.
 * ExportData writes the rows as semicolon-separated text, with a header line of property names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Text;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class SingleValueStatisticsTableViewModel : SingleValueStatisticsViewModel
    {
        #region Members

        /// <summary>
        /// Built once in the constructor from the model's Parameters and never replaced.
        /// </summary>
        private readonly SvalStatTableParametersViewModel parameters;

        protected SingleValueStatisticsTableModel singleValueStatisticsTableModel => ThematicModel as SingleValueStatisticsTableModel;

        #endregion Members

        #region Ctors

        public SingleValueStatisticsTableViewModel(SingleValueStatisticsTableModel singleValueStatisticsTableModel)
            : base(singleValueStatisticsTableModel)
        {
            parameters = new SvalStatTableParametersViewModel(singleValueStatisticsTableModel.Parameters);
        }

        #endregion Ctors

        #region Properties

        #region Binding

        #endregion Binding

        #region Other

        public List<SvalStatisticTable_Record> Data { get; set; }
        public SvalStatTableParametersViewModel Parameters => parameters;

        /// <summary>
        /// Overrides the base, which always returns true, so the inherited UpdateCommand stays
        /// disabled until Data has at least one row.
        /// </summary>
        public override bool CanUpdate
        {
            get
            {
                if ((Data != null) && (Data.Count > 0))
                    return true;

                return false;
            }
        }

        #endregion Other

        #endregion Properties

        #region Methodes

        public override void ExportData(string filePath)
        {
            var props = typeof(SvalStatisticTable_Record).GetProperties();
            var sb = new StringBuilder();

            foreach (PropertyInfo prop in props)
                sb.Append(prop.Name + ";");

            // Replaces only the trailing semicolon with a line break. For example, properties
            // Serial and Value give the header "Serial;Value" followed by a newline.
            sb.Replace(";", Environment.NewLine, sb.Length - 1, 1);

            foreach (SvalStatisticTable_Record record in Data)
            {
                foreach (PropertyInfo prop in props)
                {
                    var value = prop.GetValue(record, null);
                    // A null property becomes an empty field. A row with Serial "A1" and a null
                    // Value is built as "A1;;", and the replacement below turns it into "A1;" plus
                    // a newline.
                    if (value != null)
                        sb.Append(value + ";");
                    else
                        sb.Append(";");
                }

                sb.Replace(";", Environment.NewLine, sb.Length - 1, 1);
            }

            // WriteAllText replaces any existing file at the path.
            File.WriteAllText(filePath, sb.ToString());
        }

        public List<SvalStatisticTable_Record> GetData()
        {
            // Consumes the trigger raised by UpdateCommand, so the flag is false again after each
            // read.
            if (Update == true)
            {
                Update = false;
            }

            // result is the same list as Data, so the production times set below change the
            // records in Data itself.
            var result = Data;

            //compute production time if "useProductionTime" is true. 

            if ((Parameters.UseProductionTime) && (!string.IsNullOrEmpty(Parameters.SerialDateSortRegExp)) & (!string.IsNullOrEmpty(Parameters.SerialDateSortRegExpGrouping)))
            {
                // One matcher is built and reused for every row's serial.
                var match = new RegexpMatch(Parameters.SerialDateSortRegExp, Parameters.SerialDateSortRegExpGrouping);

                foreach (SvalStatisticTable_Record rec in result)
                {
                    rec.ProductionTime = new ProductionTime(match.Convert(rec.Serial)).ToString();
                }
            }

            var orderByQueryObject = GetQueryObjectByKey(QueryObjectTarget.OrderBy) as OrderByQueryObject;
            if (orderByQueryObject != null)
            {
                // With no order-by object, or with an empty order string, the rows come back in
                // Data's own order as the same list instance.
                if (string.IsNullOrEmpty(orderByQueryObject.GetOrderByString()) == true)
                    return result;

                // System.Linq.Dynamic.Core parses the string as an ordering expression such as
                // "Serial desc" and returns a new sorted list. Data itself keeps its order.
                return result.AsQueryable().OrderBy(orderByQueryObject.GetOrderByString()).ToList();
            }

            return result;
        }

        #endregion Methodes

        #region Implementation of ThematicViewModel

        public override bool IsValid4WebPal()
        {
            if ((Data != null) && (Data.Count > 0))
            {
                return true;
            }

            return false;
        }

        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);

            if (property != null)
            {
                property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
            }
        }

        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel containerAdapterQueryObjectViewModel in QueryObjectViewModels)
            {
                containerAdapterQueryObjectViewModel.UpdateLanguage();
            }
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            var result = new SingleValueStatisticsTableViewModel(ThematicModel.MakeCopy(newName, false) as SingleValueStatisticsTableModel);
            result.CreateViewModels();
            result.Restore();

            return result;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        #endregion Implementation of ThematicViewModel
    }
}
