/*
 * Presents a ResamplingParametersModel to WPF bindings through pass-through properties that write
 * to the model and then notify. Each setter drops a single write while the inherited
 * IgnorePropertyChanged flag is set and clears the flag as it does so. Turning on one of the
 * SelectData, InsertData, UpdateData or DeleteData flags also stores the matching WebApiCommand in
 * the base SelectedCommand, so the most recent one switched on wins. Name-based writes from
 * SetValue pass through the same setters, and MakeCopy wraps the model's copy in a new view model.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ResamplingParametersViewModel : ThematicViewModel
    {
        /// <summary>
        /// Casts the base's ThematicModel back to the type given to the constructor. It throws
        /// InvalidCastException if a different model type is stored there.
        /// </summary>
        protected new ResamplingParametersModel resamplingParametersModel
        {
            get { return (ResamplingParametersModel)ThematicModel; }
        }

        public ResamplingParametersViewModel(ResamplingParametersModel resamplingParametersModel) : base(resamplingParametersModel)
        {
        }

        public bool SelectData
        {
            get { return resamplingParametersModel.SelectData; }
            set
            {
                // A suppressed write leaves the model and bindings untouched and resets the flag,
                // so exactly one assignment is skipped.
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.SelectData = value;
                // SelectedCommand changes only when the flag is switched on. Clearing SelectData
                // after InsertData = true keeps the command at InsertData.
                if (value) SelectedCommand = WebApiCommand.SelectData;
                OnPropertyChanged();
            }
        }

        public bool InsertData
        {
            get { return resamplingParametersModel.InsertData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.InsertData = value;
                // As with SelectData, switching off does not change SelectedCommand.
                if (value) SelectedCommand = WebApiCommand.InsertData;
                OnPropertyChanged();
            }
        }

        public bool UpdateData
        {
            get { return resamplingParametersModel.UpdateData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.UpdateData = value;
                if (value) SelectedCommand = WebApiCommand.UpdateData;
                OnPropertyChanged();
            }
        }

        public bool DeleteData
        {
            get { return resamplingParametersModel.DeleteData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.DeleteData = value;
                if (value) SelectedCommand = WebApiCommand.DeleteData;
                OnPropertyChanged();
            }
        }

        public bool LoadSchemaOnly
        {
            get { return resamplingParametersModel.LoadSchemaOnly; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.LoadSchemaOnly = value;
                OnPropertyChanged();
            }
        }

        public int LoadNRows
        {
            get { return resamplingParametersModel.LoadNRows; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                // Stored in the model as given; no range check happens in this class.
                resamplingParametersModel.LoadNRows = value;
                OnPropertyChanged();
            }
        }

        public SqlCommandType CommandType
        {
            get { return resamplingParametersModel.CommandType; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                // The SqlCommandType lives in the model apart from SelectedCommand, and this
                // setter does not change SelectedCommand.
                resamplingParametersModel.CommandType = value;
                OnPropertyChanged();
            }
        }

        public DatabaseRow Row2Copy
        {
            get { return resamplingParametersModel.Row2Copy; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.Row2Copy = value;
                OnPropertyChanged();
            }
        }

        public DatabaseRow Row2Update
        {
            get { return resamplingParametersModel.Row2Update; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.Row2Update = value;
                OnPropertyChanged();
            }
        }

        public DatabaseRow SingleRow
        {
            get { return resamplingParametersModel.SingleRow; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.SingleRow = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeWherePart
        {
            get { return resamplingParametersModel.IncludeWherePart; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                resamplingParametersModel.IncludeWherePart = value;
                OnPropertyChanged();
            }
        }

        public string DeleteTarget
        {
            get { return resamplingParametersModel.DeleteTarget; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                // Passed to the model unchanged, including null or empty strings.
                resamplingParametersModel.DeleteTarget = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The notifying branch assigns defaults through the setters, so each one raises a
        /// notification and each still honours IgnorePropertyChanged. The other branch lets the
        /// model reset itself and raises nothing here.
        /// </summary>
        public override void SetDefaultValues4Properties(bool triggerChangeNotification = false)
        {
            if (triggerChangeNotification)
            {
                CommandType = SqlCommandType.Select;
                // Assigned straight to the base property, without going through the SelectData
                // setter. LoadSchemaOnly, LoadNRows and DeleteTarget keep their values in this
                // branch.
                SelectedCommand = WebApiCommand.SelectData;
                Row2Copy = null;
                Row2Update = null;
                SingleRow = null;
                IncludeWherePart = true;
            }
            else resamplingParametersModel.SetDefaultValues4Properties();
        }

        /// <summary>
        /// Looks up a public property by name on the runtime type and converts with
        /// Convert.ChangeType. For example, the string "20" becomes 20 for LoadNRows, and null
        /// stays null for the DatabaseRow properties. Unknown names are ignored, and values that
        /// cannot be converted throw.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null) property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
        }

        /// <summary>
        /// Only the child query-object view models receive the language refresh.
        /// </summary>
        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel queryObjectViewModel in QueryObjectViewModels) queryObjectViewModel.UpdateLanguage();
        }

        /// <summary>
        /// CreateViewModels is called on the new instance before Restore. The as-cast gives null if
        /// the copied model is not a ResamplingParametersModel.
        /// </summary>
        public override ThematicViewModel MakeCopy(string newName)
        {
            var newReportFilter = new ResamplingParametersViewModel(resamplingParametersModel.MakeCopy(newName) as ResamplingParametersModel);
            newReportFilter.CreateViewModels();
            newReportFilter.Restore();

            return newReportFilter;
        }

        /// <summary>
        /// Raises notifications only for the flags currently on, so bound controls re-read the
        /// active choice and false flags stay silent.
        /// </summary>
        public override void TriggerPropertyChangeNotification()
        {
            if (SelectData) OnPropertyChanged(nameof(SelectData));
            if (InsertData) OnPropertyChanged(nameof(InsertData));
            if (UpdateData) OnPropertyChanged(nameof(UpdateData));
            if (DeleteData) OnPropertyChanged(nameof(DeleteData));
        }
    }
}
