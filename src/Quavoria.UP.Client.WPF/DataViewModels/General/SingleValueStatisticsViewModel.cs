/*
 * Holds the state shared by the single-value statistics reports. This covers the statistics type
 * and selection targets from the SingleValueStatisticsModel, the Update and ShowLabels flags, and
 * an UpdateCommand that sets Update when CanUpdate allows. The table subclass reads and resets
 * Update when it hands out data, so the flag acts as a one-shot request raised by the command. The
 * selection checks pass MultipleSelectionTargets to the model's query object list, and
 * AddReportName prefixes any returned message with the localized name of the concrete report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class SingleValueStatisticsViewModel : ThematicViewModel
    {
        #region Members

        #region Fields

        /// <summary>
        /// Set through the Update property by TriggerUpdate and cleared again by a subclass when it
        /// produces data.
        /// </summary>
        private bool update;
        private bool showLabels;

        /// <summary>
        /// Created on the first access of UpdateCommand and reused after that.
        /// </summary>
        private RelayCommand _updateCommand;

        #endregion Fields

        protected SingleValueStatisticsModel singleValueStatisticsModel => ThematicModel as SingleValueStatisticsModel;

        #endregion Members

        #region Ctors

        public SingleValueStatisticsViewModel(SingleValueStatisticsModel singleValueStatisticsModel)
            : base(singleValueStatisticsModel)
        {
        }

        #endregion Ctors

        #region Properties

        #region Binding

        public SingleValueStatistics StatisticsType
        {
            get { return singleValueStatisticsModel.StatisticsType; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValueStatisticsModel.StatisticsType = value;
                OnPropertyChanged("StatisticsType");
            }
        }

        public List<QueryObjectTarget> MultipleSelectionTargets
        {
            get { return singleValueStatisticsModel.MultipleSelectionTargets; }
        }

        /// <summary>
        /// Rebuilt from the model on every read.
        /// </summary>
        public List<SeriesDescriptorOds_Record> SeriesDescriptorRecords
        {
            get { return WebPalFunctions.GetSeriesDescriptorRecords(singleValueStatisticsModel); }
        }

        #endregion Binding

        #region Other

        public List<FilterDocOds_Record> FilterDocRecords
        {
            get
            {
                // These five measurement-point targets are left out of the filter document.
                return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList,
                    new List<QueryObjectTarget>()
                    {
                        QueryObjectTarget.Instrument,
                        QueryObjectTarget.Parameter,
                        QueryObjectTarget.Mode,
                        QueryObjectTarget.Location,
                        QueryObjectTarget.Instance
                    });
            }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                SortedList<string, string> reportParameters = WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);

                return reportParameters;
            }
        }

        /// <summary>
        /// Always true here. The table subclass overrides it to require data, and UpdateCommand
        /// asks it before each execution.
        /// </summary>
        public virtual bool CanUpdate
        {
            get
            {
                return true;
            }
        }

        public bool Update
        {
            get { return update; }
            set
            {
                // Notifies only on a real change. Triggering again while Update is still true
                // raises no event until a reader has set it back to false.
                if (value == update)
                    return;

                update = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLabels
        {
            get { return showLabels; }
            set
            {
                if (value == showLabels)
                    return;

                showLabels = value;
                OnPropertyChanged();
            }
        }

        #endregion Other

        #endregion Properties

        #region Commands

        public System.Windows.Input.ICommand UpdateCommand
        {
            // Execute ignores its parameter and sets Update to true. CanExecute returns CanUpdate,
            // which is virtual, so the override of the runtime type decides.
            get { return _updateCommand ?? (_updateCommand = new RelayCommand(param => TriggerUpdate(), param => CanUpdate)); }
        }

        #endregion Commands

        #region Implementation of ThematicViewModel

        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);

            if (property != null)
            {
                // Unknown names are ignored. The lookup on GetType() also finds properties added
                // by subclasses, and Convert.ChangeType turns, for example, the string "true" into
                // a bool for ShowLabels.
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
            // Always builds this base type, whatever the runtime type; the table subclass
            // overrides MakeCopy to keep its own type.
            var result = new SingleValueStatisticsViewModel(ThematicModel.MakeCopy(newName, false) as SingleValueStatisticsModel);
            result.CreateViewModels();
            result.Restore();

            return result;
        }

        public override void TriggerPropertyChangeNotification()
        {
        }

        #endregion Implementation of ThematicViewModel

        #region Actions

        private void TriggerUpdate()
        {
            Update = true;
        }

        #endregion Actions

        #region MultipleSelectionChecks

        public virtual bool CheckSelectionPermutations(ref string message)
        {
            // Passes the fixed argument 10 to the query object list's permutation check. The
            // returned flag comes back unchanged, and only the message gets the report name as a
            // prefix.
            bool result = ThematicModel.QueryObjectList.CheckSelectionPermutations(MultipleSelectionTargets, 10, ref message);
            AddReportName(ref message);

            return result;
        }

        public string GetSelectionPermutationsCount()
        {
            return ThematicModel.QueryObjectList.GetSelectionPermutationsCount(MultipleSelectionTargets);
        }

        public virtual bool CheckMultipleSelection(ref string message)
        {
            // Same pattern as above: the bool comes from the query object list, and the message,
            // if any, gets the report name.
            bool result = ThematicModel.QueryObjectList.CheckUniqueMultipleSelection(MultipleSelectionTargets, ref message);
            AddReportName(ref message);

            return result;
        }

        public string CheckSelectionPrerequisite()
        {
            // ipConfigId is removed from the targets before the prerequisite check, and Except
            // also drops duplicate targets.
            string message = ThematicModel.QueryObjectList.CheckSelectionPrerequisite(MultipleSelectionTargets.Except(new List<QueryObjectTarget>() { QueryObjectTarget.ipConfigId }));
            AddReportName(ref message);

            return message;
        }

        #endregion MultipleSelectionChecks

        #region Helper

        /// <summary>
        /// Does nothing for a null or empty message, so a passing check stays empty. The model's
        /// exact runtime type picks the name key, so a subclass of one of the three models matches
        /// none of them. For example, a table model with message "M" becomes the localized table
        /// name, a newline, then "M". If the lookup returns an empty string, the message is left as
        /// it was.
        /// </summary>
        public void AddReportName(ref string message)
        {
            string reportName = "";

            if (!string.IsNullOrEmpty(message))
            {
                if (singleValueStatisticsModel.GetType().Equals(typeof(SingleValueStatisticsBoxplotModel)))
                {
                    reportName = Models.Utility.GetLocalizedString("Enum_SingleValueStatistics.Boxplot");

                    if (!string.IsNullOrEmpty(reportName))
                    {
                        message = reportName + System.Environment.NewLine + message;
                    }
                }
                else if (singleValueStatisticsModel.GetType().Equals(typeof(SingleValueStatisticsTableModel)))
                {
                    reportName = Models.Utility.GetLocalizedString("Enum_SingleValueStatistics.Table");

                    if (!string.IsNullOrEmpty(reportName))
                    {
                        message = reportName + System.Environment.NewLine + message;
                    }
                }
                else if (singleValueStatisticsModel.GetType().Equals(typeof(SingleValueStatisticsTimeSeriesModel)))
                {
                    reportName = Models.Utility.GetLocalizedString("Enum_SingleValueStatistics.TimeSeries");

                    if (!string.IsNullOrEmpty(reportName))
                    {
                        message = reportName + System.Environment.NewLine + message;
                    }
                }
            }
        }

        #endregion Helper
    }
}
