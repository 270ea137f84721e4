/*
 * Exposes result-count history records for display and allows an update only while records exist.
 * Data has a public setter and is not filled here. When the Update flag is set, GetData applies
 * the limit from Parameters to every record and clears the flag, so the recalculation runs once
 * per trigger.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Client.WPF.DataViewModels;


namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ResultHistoryCountViewModel : ResultHistoryViewModel
    {
        protected ResultHistoryCountModel resultHistoryCountModel => (ResultHistoryCountModel)ThematicModel;

        public ResultHistoryCountViewModel(ResultHistoryCountModel resultHistoryCountModel) : base(resultHistoryCountModel)
        {

        }

        public List<ResultCountHistory_Record> Data { get; set; }

        /// <summary>
        /// Both a null list and an empty list yield false, so an update is possible only with at
        /// least one record.
        /// </summary>
        public override bool CanUpdate
        {
            get
            {
                if(Data != null && Data.Count > 0)
                {
                    return true;
                }
                
                return false;
            }
        }

        public List<ResultCountHistory_Record> GetData()
        {
            // The flag is cleared before the loop, so a later call without a new trigger returns
            // the records unchanged. Data must be non-null whenever Update is true, because the
            // loop reads it directly.
            if(Update == true)
            {
                Update = false;
                float limit = Parameters.Limit;
                foreach (var item in Data)
                {
                    // Every record is recalculated against the same limit value, read once before
                    // the loop.
                    item.RecalculateLimit(limit);
                }
            }
            
            return Data;
        }

        public override bool IsValid4WebPal()
        {
            // Uses the same at-least-one-record rule as CanUpdate.
            if (Data != null && Data.Count > 0)
            {
                return true;
            }
            
            return false;
        }

        public override void SetValue(string propertyName, object value)
        {
            // Sets a property found by name on the runtime type after Convert.ChangeType; unknown
            // names are ignored and unconvertible values throw.
            var propertyInfo = GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(this, Convert.ChangeType(value, propertyInfo.PropertyType), null);
            }
        }

        public override void UpdateLanguage()
        {
            foreach (var queryObjectViewModel in QueryObjectViewModels)
            {
                queryObjectViewModel.UpdateLanguage();
            }
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            ResultHistoryCountViewModel ret = new ResultHistoryCountViewModel(resultHistoryCountModel.MakeCopy(newName, false) as ResultHistoryCountModel);
            ret.CreateViewModels();
            ret.Restore();
            return ret;
        }

        /// <summary>
        /// Overridden as empty, so no notification is raised from here.
        /// </summary>
        public override void TriggerPropertyChangeNotification()
        {

        }

        public override void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
            base.CopyReportSettings(thematicViewModel);
        }
    }
}
