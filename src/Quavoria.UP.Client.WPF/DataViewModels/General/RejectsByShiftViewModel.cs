/*
 * Binds a rejects-by-shift report. ShiftId and IsBaseType pass through to the RejectsByShiftModel
 * behind ThematicModel, and Data and ResultCount are lists set from outside. Filter documentation
 * and report parameters are recomputed from the query objects each time they are read. MakeCopy
 * wraps a copy of the model in a new view model.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class RejectsByShiftViewModel : ThematicViewModel
    {
        #region Members

        protected RejectsByShiftModel rejectsByShiftModel => ThematicModel as RejectsByShiftModel;

        #endregion Members

        #region Ctors

        public RejectsByShiftViewModel(RejectsByShiftModel rejectsByShiftModel)
            : base(rejectsByShiftModel)
        {
        }

        #endregion Ctors

        #region Properties

        #region Binding

        public int ShiftId
        {
            get { return rejectsByShiftModel.ShiftId; }
            set
            {
                // As in the other setters, a set IgnorePropertyChanged swallows this one write and
                // is cleared, so the model keeps its old ShiftId.
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                rejectsByShiftModel.ShiftId = value;
                OnPropertyChanged("ShiftId");
            }
        }

        public bool IsBaseType
        {
            get { return rejectsByShiftModel.IsBaseType; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                rejectsByShiftModel.IsBaseType = value;
                OnPropertyChanged("IsBaseType");
            }
        }

        #endregion Binding

        #region Other

        public List<TbRejectSv_Record> Data { get; set; }

        public List<ResultCountOverviewOds_Record> ResultCount { get; set; }

        public List<FilterDocOds_Record> FilterDocRecords
        {
            get { return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList); }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                // No Subtitle is added here, so the list comes back exactly as GetReportParameters
                // built it.
                SortedList<string, string> reportParameters = WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);

                return reportParameters;
            }
        }

        #endregion Other

        #endregion Properties

        #region Implementation of ThematicViewModel

        public override bool IsValid4WebPal()
        {
            // True if either Data or ResultCount holds an entry, so a report with only result
            // counts still counts as valid.
            return (((Data != null) && (Data.Count > 0)) 
            | ((ResultCount != null) && (ResultCount.Count > 0)));
        }

        public override void SetValue(string propertyName, object value)
        {
            // A name with no matching public property is ignored. Convert.ChangeType converts, for
            // example, the string "3" to the int 3 for ShiftId, or "true" to a bool for
            // IsBaseType.
            var property = GetType().GetProperty(propertyName);

            if (property != null)
            {
                property.SetValue(this, System.Convert.ChangeType(value, property.PropertyType), null);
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
            // The new view model is built on the model copy, and then CreateViewModels and Restore
            // run on it in that order.
            var result = new RejectsByShiftViewModel(ThematicModel.MakeCopy(newName, false) as RejectsByShiftModel);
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
