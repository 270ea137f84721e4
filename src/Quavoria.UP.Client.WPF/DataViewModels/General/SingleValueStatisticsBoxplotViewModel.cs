/*
 * Supplies a boxplot report with per-group average records. Data is assigned from outside, and
 * GetData trims it to the BoxTopN records with the highest Count, then orders them by the report's
 * order-by query object or by Descriptor. SetGroupBy stores in the stick parameters the first
 * multiple-selection target that has several items, or the "*" item, selected. ExportData writes
 * Data as semicolon-separated text with a header row taken from the record's property names.
 * CanUpdate and IsValid4WebPal both require Data to hold at least one record.
 */
using Quavoria.UP.Base;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Client.WPF.DataViewModels.ResultDb;
using Quavoria.UP.Client.WPF.LangResources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text;
using System.IO;
using System.Reflection;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    /// <summary>
    /// Einzelwertstatistik B
    /// Boxplotdarstellung (für die spez. Stationen)
    /// </summary>
    public class SingleValueStatisticsBoxplotViewModel : SingleValueStatisticsViewModel
    {
        #region member variables
        protected SingleValueStatisticsBoxplotModel singleValueStatisticsBoxplotModel => (SingleValueStatisticsBoxplotModel)ThematicModel;
        
        private List<SvalStatisticAverage_Record> data;
        /// <summary>
        /// Built once from the model's Parameters and never replaced.
        /// </summary>
        private readonly SvalStatStickParametersViewModel parameters;
        #endregion

        #region constructor
        public SingleValueStatisticsBoxplotViewModel(SingleValueStatisticsBoxplotModel singleValueStatisticsBoxplotModel) : base(singleValueStatisticsBoxplotModel)
        {
            parameters = new SvalStatStickParametersViewModel(singleValueStatisticsBoxplotModel.Parameters);
        }
        #endregion

        #region public properties
        public List<SvalStatisticAverage_Record> Data
        {
            get => data;
            // Assigning Data raises no change notification.
            set { data = value; }
        }

        public SvalStatStickParametersViewModel Parameters => parameters;

        public override bool CanUpdate
        {
            get
            {
                if (Data != null && Data.Count > 0)
                    return true;
                return false;
            }
        }
        #endregion

        #region public methods
        public override void ExportData(string filePath)
        {
            //--- Die Eigenschaften, die im Textfile enthalten sind, erhebt man über die Reflection
            PropertyInfo[] propertyInfos = typeof(SvalStatisticAverage_Record).GetProperties();

            StringBuilder sb = new StringBuilder();

            //--- die Überschriften aus den Klassenmember einlesen
            foreach (PropertyInfo prop in propertyInfos)
                sb.Append(prop.Name + ";");
            // Replaces only the last character, the trailing semicolon, with a line break, so
            // "A;B;" becomes "A;B" plus a newline; each data row is ended the same way.
            sb.Replace(";", Environment.NewLine, sb.Length - 1, 1);

            //--- Jetzt die Daten sammeln
            int i = 0;
            foreach (var item in Data)
            {
                foreach (PropertyInfo prop in propertyInfos)
                {
                    var val = prop.GetValue(item, null);
                    // A null value still writes its separator so columns stay aligned; other
                    // values use ToString, so numbers follow the current culture.
                    if (val != null)
                        sb.Append(val.ToString() + ";");
                    else
                        sb.Append(";");
                }
                sb.Replace(";", Environment.NewLine, sb.Length - 1, 1);
                i++;
            }

            File.WriteAllText(filePath, sb.ToString());
        }

        public override bool CheckMultipleSelection(ref string message)
        {
            //--- Prüfen auf Multiselection, bei Fehler abbrechen
            int resultCode = ThematicModel.QueryObjectList.CheckMultipleSelection(MultipleSelectionTargets, ref message);
            // The report name is appended first, but a result code above 1 replaces the whole
            // message with the boxplot selection text; only code 0 fails the check.
            AddReportName(ref message);
            if (resultCode > 1)
                message = LangResources.LangResources.ThematicViewModel_BoxplotSelection;
            if (resultCode == 0)
                return false;
            return true;
        }

        public List<SvalStatisticAverage_Record> GetData()
        {
            List<SvalStatisticAverage_Record> result = this.Data;
            // Reading the data clears Update, so the next UpdateCommand raises the change again.
            if (Update) 
                this.Update = false;
            // The top-N cut applies only when Data is longer than BoxTopN: 12 records with BoxTopN
            // 10 keep the 10 with the highest Count, ties in their original order.
            if (this.Data.Count > this.Parameters.BoxTopN)
                result = this.Data.OrderByDescending(i => i.Count).Select((g, index) => new { index, Value = g }).Where(i => i.index < this.Parameters.BoxTopN).Select(i => i.Value).ToList();
            OrderByQueryObject orderBy = GetQueryObjectByKey(QueryObjectTarget.OrderBy) as OrderByQueryObject;
            // An order-by object with a non-empty string sorts through Dynamic LINQ, and one with
            // an empty string leaves the list as it is. Without the object, the list is sorted by
            // Descriptor.
            if (orderBy != null)
            {
                if (!string.IsNullOrEmpty(orderBy.GetOrderByString()))
                    return result.AsQueryable().OrderBy(orderBy.GetOrderByString()).ToList();
            }
            else
            {
                return result.OrderBy(i => i.Descriptor).ToList();
            }
            return result;
        }

        public void SetGroupBy()
        {
            SortedList<string, List<IdNameTableItem>> models = new SortedList<string, List<IdNameTableItem>>();

            // Active containers are searched before the top-level query objects. The first
            // qualifying object wins and ends the method; if none qualifies, GroupBy keeps its
            // previous value.
            foreach (QueryObjectContainerViewModel queryObjectContainer in QueryObjectViewModels.Where(i => i is QueryObjectContainerViewModel && i.IsActive))
            {
                foreach (IdNameTableQueryObjectViewModel queryObject in queryObjectContainer.QueryObjectViewModels.Where(i => i is IdNameTableQueryObjectViewModel && MultipleSelectionTargets.Contains(i.Target) && i.IsActive && i.SqlWhereConstruction != SqlWhere.Omit))
                {
                    // Qualifies when more than one item is selected, or when exactly one item
                    // named "*" is selected.
                    if (queryObject.IdNameTable.SelectedItems.Count > 1 | (queryObject.IdNameTable.SelectedItems.Count == 1 && queryObject.IdNameTable.SelectedItems.Any(i => i.Name == "*")))
                    {
                        Parameters.GroupBy = queryObject.Target;
                        return;
                    }
                }
            }

            foreach (IdNameTableQueryObjectViewModel queryObject in QueryObjectViewModels.Where(i => i is IdNameTableQueryObjectViewModel && MultipleSelectionTargets.Contains(i.Target) && i.IsActive && i.SqlWhereConstruction != SqlWhere.Omit))
            {
                if (queryObject.IdNameTable.SelectedItems.Count > 1 | (queryObject.IdNameTable.SelectedItems.Count == 1 && queryObject.IdNameTable.SelectedItems.Any(i => i.Name == "*")))
                {
                    Parameters.GroupBy = queryObject.Target;
                    return;
                }
            }
        }

        public override bool IsValid4WebPal()
        {
            if (Data != null && Data.Count > 0)
                return true;
            return false;
        }

        public override void SetValue(string propertyName, object value)
        {
            // Unknown property names are ignored; the value is converted to the property's type
            // before assignment.
            PropertyInfo propertyInfo = this.GetType().GetProperty(propertyName);
            if (propertyInfo != null)
                propertyInfo.SetValue(this, Convert.ChangeType(value, propertyInfo.PropertyType), null);
        }


        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel child in this.QueryObjectViewModels)
                child.UpdateLanguage();
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            SingleValueStatisticsBoxplotViewModel result = new SingleValueStatisticsBoxplotViewModel(this.singleValueStatisticsBoxplotModel.MakeCopy(newName, false) as SingleValueStatisticsBoxplotModel);
            result.CreateViewModels();
            result.Restore();
            return result;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }
        #endregion
    }

}
