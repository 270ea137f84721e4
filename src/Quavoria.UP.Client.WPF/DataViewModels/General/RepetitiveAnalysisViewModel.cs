/*
 * Holds the repetitive-analysis report. MaxRepetitions passes through to a
 * RepetitiveAnalysisModel, and the inherited IgnorePropertyChanged flag drops one write. The
 * result rows sit in Data on the view model. UpdateCommand raises the Update flag once Data has
 * rows, and GetData clears that flag and returns Data unchanged. Filter records and report
 * parameters are recomputed from the model's query objects on every read.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class RepetitiveAnalysisViewModel : ThematicViewModel
    {
        /// <summary>
        /// Built lazily on first access to UpdateCommand and reused afterwards.
        /// </summary>
        private RelayCommand _updateCommand;
        private bool update = false;

        protected new RepetitiveAnalysisModel repetitiveAnalysisModel
        {
            get { return (RepetitiveAnalysisModel)ThematicModel; }
        }
        
        public RepetitiveAnalysisViewModel(RepetitiveAnalysisModel repetitiveAnalysisModel) : base(repetitiveAnalysisModel)
        {
        }

        public int MaxRepetitions
        {
            get { return repetitiveAnalysisModel.MaxRepetitions; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                repetitiveAnalysisModel.MaxRepetitions = value;
                OnPropertyChanged();
            }
        }

        public List<RepetitiveAnalysisOds_Record> Data { get; set; }

        public List<FilterDocOds_Record> FilterDocRecords
        {
            get
            {
                return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList);
            }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                return WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);
            }
        }

        /// <summary>
        /// Acts as the command's can-execute predicate: false until Data holds at least one row.
        /// </summary>
        public virtual bool CanUpdate
        {
            get
            {
                if (Data != null && Data.Count > 0) return true;
                return false;
            }
        }

        public bool Update
        {
            get => update;
            set
            {
                // Assigning the current value again raises no notification.
                if (value == update) return;
                update = value;
                OnPropertyChanged();
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    _updateCommand = new RelayCommand(param => this.TriggerUpdate(), param => this.CanUpdate);
                }

                return _updateCommand;
            }
        }

        /// <summary>
        /// Both branches return the same list. A pending Update is only reset to false, which
        /// notifies bindings of that change; no sorting happens here.
        /// </summary>
        public List<RepetitiveAnalysisOds_Record> GetData()
        {
            if (Update)
            {
                Update = false;
                return Data;
            }
            else return Data;
        }

        /// <summary>
        /// The report counts as valid only when Data holds at least one row.
        /// </summary>
        public override bool IsValid4WebPal()
        {
            if (Data != null && Data.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Name-based write through the matching setter; Convert.ChangeType turns for example the
        /// string "3" into 3 for MaxRepetitions. Unknown names are ignored, and values that cannot
        /// be converted throw.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null) property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
        }

        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel queryObjectViewModel in QueryObjectViewModels) queryObjectViewModel.UpdateLanguage();
        }

        /// <summary>
        /// The copy gets its child view models before Restore is called on it; the as-cast gives
        /// null for any other model type.
        /// </summary>
        public override ThematicViewModel MakeCopy(string newName)
        {
            var newReportFilter = new RepetitiveAnalysisViewModel(repetitiveAnalysisModel.MakeCopy(newName) as RepetitiveAnalysisModel);
            newReportFilter.CreateViewModels();
            newReportFilter.Restore();

            return newReportFilter;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        private void TriggerUpdate()
        {
            Update = true;
        }
    }
}
