/*
 * Wraps a TestResultCountModel for the WPF view. IsBaseType passes through to the model, skipping
 * one write while the inherited IgnorePropertyChanged flag is set, and the loaded rows live in
 * Data. Filter records and report parameters are rebuilt from the model's query objects on each
 * read. The report counts as valid only when Data has rows.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class TestResultCountViewModel : ThematicViewModel
    {
        protected new TestResultCountModel testResultCountModel
        {
            get { return (TestResultCountModel)ThematicModel; }
        }

        public TestResultCountViewModel(TestResultCountModel testResultCountModel) : base(testResultCountModel)
        {
        }
        /// <summary>
        /// A suppressed write leaves the model as it was and clears the flag for the next
        /// assignment.
        /// </summary>
        public bool IsBaseType { get => testResultCountModel.IsBaseType;
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                testResultCountModel.IsBaseType = value;
                OnPropertyChanged();
            }
        }

        public List<Base.Models.ResultDatabase.TestResultCountOds_Record> Data { get; set; }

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

        public override bool IsValid4WebPal()
        {
            if (Data != null && Data.Count > 0) return true;
            return false;
        }

        /// <summary>
        /// Name-based write through the matching setter; Convert.ChangeType turns for example the
        /// string "true" into true for IsBaseType. Unknown names are ignored.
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
        /// CreateViewModels runs on the copy before Restore; the as-cast gives null for another
        /// model type.
        /// </summary>
        public override ThematicViewModel MakeCopy(string newName)
        {
            var newReportFilter = new TestResultCountViewModel(testResultCountModel.MakeCopy(newName) as TestResultCountModel);
            newReportFilter.CreateViewModels();
            newReportFilter.Restore();

            return newReportFilter;
        }

        /// <summary>
        /// Nothing is re-announced for this report.
        /// </summary>
        public override void TriggerPropertyChangeNotification()
        {
        }
    }
}
