/*
 * Exposes the settings of a ClavisIndexModel to WPF bindings. Each property reads from the model,
 * writes back to it and then raises a change notification. Each setter first checks the inherited
 * IgnorePropertyChanged flag. If the flag is set, that one write is dropped and the flag is
 * cleared. Switching on SelectData, InsertData, UpdateData or DeleteData also sets the base
 * SelectedCommand, so the last flag switched on decides the WebApiCommand. SetValue sends
 * name-based writes through these same setters, and MakeCopy wraps the model's MakeCopy result in
 * a new view model.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using System;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class ClavisIndexViewModel : ThematicViewModel
    {
        /// <summary>
        /// Typed access to the model handed to the constructor. The cast throws
        /// InvalidCastException if the base's ThematicModel holds any other model type.
        /// </summary>
        protected new ClavisIndexModel clavisIndexModel
        {
            get { return (ClavisIndexModel)ThematicModel; }
        }

        public ClavisIndexViewModel(ClavisIndexModel clavisIndexModel) : base(clavisIndexModel)
        {
        }

        public bool SelectData
        {
            get { return clavisIndexModel.SelectData; }
            set
            {
                // With the flag set, this write changes nothing and raises no notification. The
                // flag is then reset, so only this one write is lost and the next one goes
                // through.
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.SelectData = value;
                // Only switching on changes the selected command; setting false leaves
                // SelectedCommand alone. Example: after InsertData = true and then SelectData =
                // false, the command is still InsertData.
                if (value) SelectedCommand = WebApiCommand.SelectData;
                OnPropertyChanged();
            }
        }

        public bool InsertData
        {
            get { return clavisIndexModel.InsertData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.InsertData = value;
                if (value) SelectedCommand = WebApiCommand.InsertData;
                OnPropertyChanged();
            }
        }

        public bool UpdateData
        {
            get { return clavisIndexModel.UpdateData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.UpdateData = value;
                if (value) SelectedCommand = WebApiCommand.UpdateData;
                OnPropertyChanged();
            }
        }

        public bool DeleteData
        {
            get { return clavisIndexModel.DeleteData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.DeleteData = value;
                if (value) SelectedCommand = WebApiCommand.DeleteData;
                OnPropertyChanged();
            }
        }

        public bool LoadSchemaOnly
        {
            get { return clavisIndexModel.LoadSchemaOnly; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.LoadSchemaOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The value reaches the model unchanged; no range check is made here.
        /// </summary>
        public int LoadNRows
        {
            get { return clavisIndexModel.LoadNRows; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.LoadNRows = value;
                OnPropertyChanged();
            }
        }

        public SqlCommandType CommandType
        {
            get { return clavisIndexModel.CommandType; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.CommandType = value;
                OnPropertyChanged();
            }
        }

        public DatabaseRow Row2Copy
        {
            get { return clavisIndexModel.Row2Copy; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.Row2Copy = value;
                OnPropertyChanged();
            }
        }

        public DatabaseRow Row2Update
        {
            get { return clavisIndexModel.Row2Update; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.Row2Update = value;
                OnPropertyChanged();
            }
        }

        public DatabaseRow SingleRow
        {
            get { return clavisIndexModel.SingleRow; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.SingleRow = value;
                OnPropertyChanged();
            }
        }

        public bool IncludeWherePart
        {
            get { return clavisIndexModel.IncludeWherePart; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.IncludeWherePart = value;
                OnPropertyChanged();
            }
        }

        public string DeleteTarget
        {
            get { return clavisIndexModel.DeleteTarget; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                clavisIndexModel.DeleteTarget = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With triggerChangeNotification, the defaults go through the view-model setters, so bound
        /// controls are notified and each write still honours IgnorePropertyChanged. Otherwise the
        /// model resets its own values and nothing is raised from here.
        /// </summary>
        public override void SetDefaultValues4Properties(bool triggerChangeNotification = false)
        {
            if (triggerChangeNotification)
            {
                CommandType = SqlCommandType.Select;
                // SelectedCommand is assigned directly, not through the SelectData setter.
                // LoadSchemaOnly, LoadNRows and DeleteTarget are left untouched in this branch.
                SelectedCommand = WebApiCommand.SelectData;
                Row2Copy = null;
                Row2Update = null;
                SingleRow = null;
                IncludeWherePart = true;
            }
            else clavisIndexModel.SetDefaultValues4Properties();
        }

        /// <summary>
        /// Finds a public property on the runtime type by name and converts the value with
        /// Convert.ChangeType. For example, the string "50" for LoadNRows becomes the int 50. An
        /// unknown name is ignored, and a value that cannot be converted throws. The write runs
        /// through the property's setter, so notification and IgnorePropertyChanged apply.
        /// </summary>
        public override void SetValue(string propertyName, object value)
        {
            var property = GetType().GetProperty(propertyName);
            if (property != null) property.SetValue(this, Convert.ChangeType(value, property.PropertyType), null);
        }

        /// <summary>
        /// The language refresh goes only to the child query-object view models; this class changes
        /// nothing else.
        /// </summary>
        public override void UpdateLanguage()
        {
            foreach (QueryObjectViewModel queryObjectViewModel in QueryObjectViewModels) queryObjectViewModel.UpdateLanguage();
        }

        /// <summary>
        /// The new instance gets its child view models from CreateViewModels first, and Restore is
        /// then called on it. The as-cast yields null if the model copy is not a ClavisIndexModel.
        /// </summary>
        public override ThematicViewModel MakeCopy(string newName)
        {
            var newReportFilter = new ClavisIndexViewModel(clavisIndexModel.MakeCopy(newName) as ClavisIndexModel);
            newReportFilter.CreateViewModels();
            newReportFilter.Restore();

            return newReportFilter;
        }

        /// <summary>
        /// Re-raises notifications only for flags that are currently true, so a view re-reads the
        /// active choice; false flags raise nothing.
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
