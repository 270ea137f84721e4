/*
 * Binds a report of all single values to the UI. RejectsOnly, Serial and PkIdent read and write
 * straight through to the AllSingleValuesModel held as ThematicModel. Data and RejectMessages are
 * lists filled from outside and only read here. Filter documentation and report parameters are
 * rebuilt from the model's query objects on every read, with Serial added as the report subtitle.
 * IsValid4WebPal reports whether either list has content, and MakeCopy builds a new view model
 * around a copy of the model.
 */
using System.Collections.Generic;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class AllSingleValuesViewModel : ThematicViewModel
    {
        #region Members

        /// <summary>
        /// The cast runs on every read and gives null when ThematicModel holds another model type,
        /// because it uses as.
        /// </summary>
        protected AllSingleValuesModel allSingleValuesModel => ThematicModel as AllSingleValuesModel;

        #endregion Members

        #region Ctors

        public AllSingleValuesViewModel(AllSingleValuesModel allSingleValuesModel)
            : base(allSingleValuesModel)
        {
        }

        #endregion Ctors

        #region Properties

        #region Binding

        public bool RejectsOnly
        {
            get { return allSingleValuesModel.RejectsOnly; }
            set
            {
                // While the base flag is set, one incoming value is dropped and the flag is
                // cleared, so only the next write reaches the model. The same guard sits in each
                // bound setter below.
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                allSingleValuesModel.RejectsOnly = value;
                OnPropertyChanged("RejectsOnly");
            }
        }

        public string Serial
        {
            get { return allSingleValuesModel.Serial; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                allSingleValuesModel.Serial = value;
                OnPropertyChanged("Serial");
            }
        }

        public int PkIdent
        {
            get { return allSingleValuesModel.PkIdent; }
            set
            {
                if (IgnorePropertyChanged == true)
                {
                    IgnorePropertyChanged = false;

                    return;
                }

                allSingleValuesModel.PkIdent = value;
                OnPropertyChanged("PkIdent");
            }
        }

        #endregion Binding

        #region Other

        public List<SValue_Record> Data { get; set; }

        public List<RejectMessageOds_Record> RejectMessages { get; set; }

        public List<FilterDocOds_Record> FilterDocRecords
        {
            get { return WebPalFunctions.GetFilterDocRecords(ThematicModel.QueryObjectList); }
        }

        public SortedList<string, string> ReportEnvironment
        {
            get
            {
                SortedList<string, string> reportParameters = WebPalFunctions.GetReportParameters(Line, ThematicModel.QueryObjectList);

                // SortedList.Add throws if the key already exists, so the list from
                // GetReportParameters must not already hold a Subtitle entry. A null Serial is
                // stored as a null value.
                reportParameters.Add("Subtitle", Serial);

                return reportParameters;
            }
        }

        #endregion Other

        #endregion Properties

        #region Implementation of ThematicViewModel

        public override bool IsValid4WebPal()
        {
            // True when at least one of the two lists has an entry. The single | evaluates both
            // sides, which gives the same result as || here because neither side changes anything.
            return (((Data != null) && (Data.Count > 0)) | ((RejectMessages != null) && (RejectMessages.Count > 0)));
        }

        public override void SetValue(string propertyName, object value)
        {
            // Looks up a public property of the runtime type by name and ignores an unknown name
            // without error. Convert.ChangeType turns the value into the property's type, so the
            // string "42" for PkIdent becomes 42, and it throws if no conversion exists. The
            // setter's IgnorePropertyChanged guard still applies.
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
            // CreateViewModels runs before Restore on the new instance. If the copied model is not
            // an AllSingleValuesModel, the as cast hands null to the constructor.
            var result = new AllSingleValuesViewModel(ThematicModel.MakeCopy(newName, false) as AllSingleValuesModel);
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
