/*
 * Binds the settings of a PalAdminModel to the WPF view. Each property passes through to the
 * model. All of them except Rows drop one write while the inherited IgnorePropertyChanged flag is
 * set, and otherwise raise a change notification. SelectData is the only flag that also sets the
 * base SelectedCommand, and only when it is switched on.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class PalAdminViewModel : ThematicViewModel
    {
        /// <summary>
        /// Typed view of the base's ThematicModel; the cast throws InvalidCastException if another
        /// model type is held there.
        /// </summary>
        protected new PalAdminModel palAdminModel
        {
            get { return (PalAdminModel)ThematicModel; }
        }

        public PalAdminViewModel(PalAdminModel palAdminModel) : base(palAdminModel)
        {
        }

        public bool SelectData
        {
            get { return palAdminModel.SelectData; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                palAdminModel.SelectData = value;
                // Setting false leaves SelectedCommand as it was.
                if (value) SelectedCommand = WebApiCommand.SelectData;
                OnPropertyChanged();
            }
        }

        public bool LoadSchemaOnly
        {
            get { return palAdminModel.LoadSchemaOnly; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                palAdminModel.LoadSchemaOnly = value;
                OnPropertyChanged();
            }
        }

        public int LoadNRows
        {
            get { return palAdminModel.LoadNRows; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                palAdminModel.LoadNRows = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rows skips the IgnorePropertyChanged check and raises no change notification, so
        /// assigning a new list does not by itself refresh bindings.
        /// </summary>
        public List<DatabaseRowDML> Rows
        {
            get => palAdminModel.Rows;
            set => palAdminModel.Rows = value;
        }
        
        public bool IncludeWherePart
        {
            get { return palAdminModel.IncludeWherePart; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                palAdminModel.IncludeWherePart = value;
                OnPropertyChanged();
            }
        }

        public TableSelectionObject BaseTables
        {
            get { return palAdminModel.BaseTables; }
            set
            {
                if (IgnorePropertyChanged)
                {
                    IgnorePropertyChanged = false;
                    return;
                }
                palAdminModel.BaseTables = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The notifying branch resets only SelectedCommand and IncludeWherePart, through their
        /// setters. The other branch leaves every default to the model and raises nothing.
        /// </summary>
        public override void SetDefaultValues4Properties(bool triggerChangeNotification = false)
        {
            if (triggerChangeNotification)
            {
                SelectedCommand = WebApiCommand.SelectData;
                IncludeWherePart = true;
            }
            else palAdminModel.SetDefaultValues4Properties();
        }

        /// <summary>
        /// Reflection lookup by name on the runtime type. Unknown names are ignored, and
        /// Convert.ChangeType turns for example the string "100" into the int 100 for LoadNRows. A
        /// value it cannot convert throws.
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
        /// CreateViewModels runs on the new instance before Restore. The as-cast gives null if the
        /// copied model is not a PalAdminModel.
        /// </summary>
        public override ThematicViewModel MakeCopy(string newName)
        {
            var newReportFilter = new PalAdminViewModel(palAdminModel.MakeCopy(newName) as PalAdminModel);
            newReportFilter.CreateViewModels();
            newReportFilter.Restore();

            return newReportFilter;
        }

        /// <summary>
        /// Only SelectData is re-announced, and only while it is true.
        /// </summary>
        public override void TriggerPropertyChangeNotification()
        {
            if (SelectData) OnPropertyChanged(nameof(SelectData));
        }
    }
}
