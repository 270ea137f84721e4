/*
 * Backs a top-N rejects report. TopNCount and RejectsLabel pass through to the TopNRejectsModel,
 * Data and ResultCount are set from outside, and an UpdateCommand raises a one-shot Update flag
 * while Data has rows. When GetData finds that flag set, it clears it and relabels every record in
 * Data, either as a percent of the total count or through the record's own SetLabel choice, and
 * returns the same list. CopyReportSettings takes over the two bound settings from another view
 * model of this type.
 */
using System.Collections.Generic;
using System.Linq;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class TopNRejectsViewModel : ThematicViewModel
    {
        #region Members

        #region Fields

        private bool update;

        /// <summary>
        /// Created on the first use of UpdateCommand. Its CanExecute reads CanUpdate, so the
        /// command is available only while Data has rows.
        /// </summary>
        private RelayCommand _updateCommand;

        #endregion Fields

        protected TopNRejectsModel topNRejectsModel => ThematicModel as TopNRejectsModel;

        #endregion Members

        #region Ctors

        public TopNRejectsViewModel(TopNRejectsModel topNRejectsModel)
            : base(topNRejectsModel)
        {
        }

        #endregion Ctors

        #region Properties

        #region Binding

        public int TopNCount
        {
            get { return topNRejectsModel.TopNCount; }
            set
            {
                // While IgnorePropertyChanged is set, the value is dropped and the flag is
                // cleared. Only the next write to either bound setter reaches the model.
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                topNRejectsModel.TopNCount = value;
                OnPropertyChanged("TopNCount");
            }
        }

        public TopNRejectsLabel RejectsLabel
        {
            get { return topNRejectsModel.RejectsLabel; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                topNRejectsModel.RejectsLabel = value;
                OnPropertyChanged("RejectsLabel");
            }
        }

        #endregion Binding

        #region Other

        public List<TopNReject_Record> Data { get; set; }

        public List<ResultCountOverviewOds_Record> ResultCount { get; set; }

        public List<FilterDocOds_Record> FilterDocRecords
        {
            get { return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList); }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                SortedList<string, string> reportParameters = WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);

                return reportParameters;
            }
        }

        public virtual bool CanUpdate
        {
            get
            {
                if ((Data != null) && (Data.Count > 0))
                    return true;

                return false;
            }
        }

        public bool Update
        {
            get { return update; }
            set
            {
                // Notifies only on a change, so a second trigger while Update is still true raises
                // nothing.
                if (value == update)
                    return;

                update = value;
                OnPropertyChanged();
            }
        }

        #endregion Other

        #endregion Properties

        #region Commands

        public System.Windows.Input.ICommand UpdateCommand
        {
            get { return _updateCommand ?? (_updateCommand = new RelayCommand(param => TriggerUpdate(), param => CanUpdate)); }
        }

        #endregion Commands

        #region Methodes

        public List<TopNReject_Record> GetData()
        {
            // Without a pending update, the list comes back untouched. It keeps the labels from
            // the last relabel, because records are changed in place.
            if (Update == true)
            { 
                Update = false;

                if (RejectsLabel == TopNRejectsLabel.Percent)
                {
                    // Sum over int is checked and throws on overflow. For example, counts 3 and 1
                    // give a total of 4.
                    int totalCount = Data.Sum(i => i.Count);

                    // A zero total would make each share a division by zero, giving NaN or
                    // infinity. In that case the records keep their old labels.
                    if (totalCount == 0)
                        return Data;

                    foreach (TopNReject_Record rec in Data)
                    {
                        // Continuing the example, 3/4 gives 0.75, which p0 formats with no
                        // decimals in the current culture, such as "75%". A share of 1/3 would
                        // round to 33.
                        float percentageValue = (float) rec.Count/(float) totalCount;
                        string labelString = percentageValue.ToString("p0");
                        rec.SetLabel(labelString);
                    }
                }

                else
                {
                    foreach (TopNReject_Record rec in Data)
                    {
                        // Count shows the count, any other label type the group name.
                        rec.SetLabel(RejectsLabel == TopNRejectsLabel.Count);
                    }
                }
                

                // Both branches return Data as the same list; only the records' labels changed.
                return Data;
            }

            return Data;
        }

        #endregion Methodes

        #region Implementation of ThematicViewModel

        public override bool IsValid4WebPal()
        {
            // True if Data or ResultCount has a row. This is separate from CanUpdate, which looks
            // at Data alone.
            return (((Data != null) && (Data.Count > 0)) 
                | ((ResultCount != null) && (ResultCount.Count > 0)));
        }

        public override void SetValue(string propertyName, object value)
        {
            // Unknown names are skipped. Convert.ChangeType turns, for example, the string "10"
            // into 10 for TopNCount.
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
            // Only the model is copied. Data and ResultCount are not carried over, so the copy
            // starts without rows and with Update false, after CreateViewModels and Restore have
            // run.
            var result = new TopNRejectsViewModel(ThematicModel.MakeCopy(newName, false) as TopNRejectsModel);
            result.CreateViewModels();
            result.Restore();

            return result;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        public override void CopyReportSettings(ThematicViewModel thematicViewModel)
        {
            // Other view model types are ignored. The values go through the setters, so a set
            // IgnorePropertyChanged drops TopNCount and clears the flag, which lets RejectsLabel
            // through.
            if (thematicViewModel is TopNRejectsViewModel vm)
            {
                TopNCount = vm.TopNCount;
                RejectsLabel = vm.RejectsLabel;
            }
        }

        #endregion Implementation of ThematicViewModel

        #region Actions

        private void TriggerUpdate()
        {
            Update = true;
        }

        #endregion Actions
    }
}
