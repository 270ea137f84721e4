/*
 * Binds a report of the single values of one serial. Serial, Instrument, IpParam, Mode, Location
 * and Channel write through to the SingleValuesOfSerialModel behind ThematicModel, while Data and
 * ResultCount are set from outside. Serial descriptors, filter documentation and report parameters
 * are rebuilt on each read, and the report parameters gain the serial as their subtitle.
 * IsValid4WebPal needs at least one row in either list, and MakeCopy wraps a copy of the model in
 * a new view model.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class SingleValuesOfSerialViewModel : ThematicViewModel
    {
        #region Members

        /// <summary>
        /// Null when ThematicModel holds a different model type, because the cast uses as.
        /// </summary>
        protected SingleValuesOfSerialModel singleValuesOfSerialModel => ThematicModel as SingleValuesOfSerialModel;

        #endregion Members

        #region Ctors

        public SingleValuesOfSerialViewModel(SingleValuesOfSerialModel singleValuesOfSerialModel)
            : base(singleValuesOfSerialModel)
        {
        }

        #endregion Ctors

        #region Properties

        #region Binding

        public string Serial
        {
            get { return singleValuesOfSerialModel.Serial; }
            set
            {
                // While IgnorePropertyChanged is set, this write is dropped and the flag is
                // cleared. The model then still holds the old serial, and only the following write
                // is stored.
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValuesOfSerialModel.Serial = value;
                OnPropertyChanged();
            }
        }

        public string Instrument
        {
            get { return singleValuesOfSerialModel.Instrument; }
            set
            {
                // The flag is shared by all six setters, so it swallows whichever bound setter
                // runs first. If Instrument is written first, a later Serial write goes through.
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValuesOfSerialModel.Instrument = value;
                OnPropertyChanged();
            }
        }

        public string IpParam
        {
            get { return singleValuesOfSerialModel.IpParam; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValuesOfSerialModel.IpParam = value;
                OnPropertyChanged();
            }
        }

        public string Mode
        {
            get { return singleValuesOfSerialModel.Mode; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValuesOfSerialModel.Mode = value;
                OnPropertyChanged();
            }
        }

        public string Location
        {
            get { return singleValuesOfSerialModel.Location; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValuesOfSerialModel.Location = value;
                OnPropertyChanged();
            }
        }

        public string Channel
        {
            get { return singleValuesOfSerialModel.Channel; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                singleValuesOfSerialModel.Channel = value;
                OnPropertyChanged();
            }
        }

        #endregion Binding

        #region Other

        public List<SvalOfSerial_Record> Data { get; set; }

        public List<ResultCountOverviewOds_Record> ResultCount { get; set; }

        public List<SerialDescriptorOds_Record> SerialDescriptorRecords
        {
            // Built from the whole model on each read, so it reflects the current bound values.
            get { return WebPalFunctions.GetSerialDescriptorRecords(singleValuesOfSerialModel); }
        }

        public List<FilterDocOds_Record> FilterDocRecords
        {
            get { return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList); }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                SortedList<string, string> reportParameters = WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);

                // Add throws if the returned list already holds a Subtitle key. A null Serial is
                // stored as a null subtitle value.
                reportParameters.Add("Subtitle", Serial);

                return reportParameters;
            }
        }

        #endregion Other

        #endregion Properties

        #region Implementation of ThematicViewModel

        public override bool IsValid4WebPal()
        {
            // True if either list has a row, so a serial with only result counts still passes.
            return (((Data != null) && (Data.Count > 0)) 
            | ((ResultCount != null) && (ResultCount.Count > 0)));
        }

        public override void SetValue(string propertyName, object value)
        {
            // Looks up the name on the runtime type and skips unknown names. All six bound
            // properties are strings, so Convert.ChangeType yields the value's string form; for
            // example, 7 becomes "7".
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
            // CreateViewModels and then Restore run on the copy before it is returned. The as cast
            // yields null if the copied model has another type.
            var result = new SingleValuesOfSerialViewModel(ThematicModel.MakeCopy(newName, false) as SingleValuesOfSerialModel);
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
