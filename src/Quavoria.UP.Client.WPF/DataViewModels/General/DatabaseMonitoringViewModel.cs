/*
 * Drives a database-monitoring panel whose values are coloured by user-editable bands and
 * refreshed on demand. Bands live twice: as ColorThreshold objects in the model's list and as
 * ColorThresholdViewModel wrappers in an observable collection for binding. Initialize fills an
 * empty model with three bands and wraps them all. The add and remove commands then edit the model
 * list and the wrapper collection side by side. The update command sets Update to true so
 * listeners to that property can reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quavoria.UP.Base.Models;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class DatabaseMonitoringViewModel : ThematicViewModel
    {
        /// <summary>
        /// Reinterprets the base ThematicModel on every access; construction always passes a
        /// DatabaseMonitoringModel, so the cast succeeds for objects created here.
        /// </summary>
        protected DatabaseMonitoringModel databaseMonitoringModel => (DatabaseMonitoringModel)ThematicModel;
        RelayCommand _updateCommand;
        RelayCommand _addThresholdCommand;
        RelayCommand _removeThresholdCommand;
        
        public DatabaseMonitoringViewModel(DatabaseMonitoringModel databaseMonitoringModel) : base(databaseMonitoringModel)
        {
            Initialize();
        }
        
        public List<KeyValueObject> Lines => databaseMonitoringModel.Lines;

        ObservableCollection<ColorThresholdViewModel> colorThresholds = new ObservableCollection<ColorThresholdViewModel>();

        public ObservableCollection<ColorThresholdViewModel> ColorThresholds
        {
            get { return colorThresholds; }
            // Setting the same collection again does nothing; a new collection raises
            // ColorThresholds but does not change the model's band list.
            set { 
                if(colorThresholds == value) return;
                colorThresholds = value;
                OnPropertyChanged("ColorThresholds");
            }
        }
        
        public virtual bool CanUpdate { get { return true; } }
        
        bool update;
        public bool Update
        {
            get { return update; }
            set
            {
                // There is no equality check here, so setting true twice still raises Update
                // twice.
                update = value;
                OnPropertyChanged("Update");
            }
        }

        /// <summary>
        /// Drives whether RemoveThresholdCommand can run, and it needs at least one selected
        /// wrapper. An empty collection yields false.
        /// </summary>
        public bool CanRemoveThreshold => ColorThresholds.Any(i => i.IsSelected == true);

        public ICommand UpdateCommand
        {
            get
            {
                // The command is created lazily and then reused, so the bound ICommand never
                // changes identity.
                if (_updateCommand == null)
                {
                    _updateCommand = new RelayCommand(param => this.TriggerUpdate(), param => this.CanUpdate);
                }
                return _updateCommand;
            }
        }

        public ICommand AddThresholdCommand
        {
            get
            {
                if (_addThresholdCommand == null)
                {
                    // Created without a can-execute delegate, so this command is always enabled.
                    _addThresholdCommand = new RelayCommand(param => this.AddThreshold());
                }
                return _addThresholdCommand;
            }
        }

        public ICommand RemoveThresholdCommand
        {
            get
            {
                if (_removeThresholdCommand == null)
                {
                    _removeThresholdCommand = new RelayCommand(param => this.RemoveThreshold(), param => this.CanRemoveThreshold);
                }
                return _removeThresholdCommand;
            }
        }

        public List<ColorThreshold> GetColorThresholds()
        {
            return databaseMonitoringModel.ColorThresholds;
        }

        public override void SetValue(string propertyName, object value)
        {
            // Resolves the property by name through reflection on the actual type, then coerces
            // the value with Convert.ChangeType, so "false" sets Update to false. A name with no
            // matching property is skipped, and an unconvertible value raises an exception.
            var propertyInfo = GetType().GetProperty(propertyName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(this, Convert.ChangeType(value, propertyInfo.PropertyType), null);
            }
        }

        public override void UpdateLanguage()
        {
            foreach (var queryObjectViewModel in QueryObjectViewModels)
            {
                queryObjectViewModel.UpdateLanguage();
            }
        }

        public override ThematicViewModel MakeCopy(string newName)
        {
            // Initialize runs inside the constructor on the copied model, before CreateViewModels
            // and Restore.
            DatabaseMonitoringViewModel ret = new DatabaseMonitoringViewModel(databaseMonitoringModel.MakeCopy(newName, false) as DatabaseMonitoringModel);
            ret.CreateViewModels();
            ret.Restore();
            return ret;
        }

        void Initialize()
        {
            // Defaults apply only when the model has no bands: 0–500, 500–1000 and 1000–5000. A
            // saved non-empty list is kept as is, and the defaults are stored on the model.
            if(databaseMonitoringModel.ColorThresholds.Count == 0)
            {
                databaseMonitoringModel.ColorThresholds.Add(new ColorThreshold(0,500,new CustomColor("GreenYellow","#FFADFF2F")));
                databaseMonitoringModel.ColorThresholds.Add(new ColorThreshold(500,1000,new CustomColor("Orange", "#FFFFA500")));
                databaseMonitoringModel.ColorThresholds.Add(new ColorThreshold(1000, 5000, new CustomColor("Red", "#FFFF0000")));
            }

            // Mirrors each model band into a wrapper in list order, so both collections start with
            // the same count.
            foreach (var item in databaseMonitoringModel.ColorThresholds)
            {
                ColorThresholds.Add(new ColorThresholdViewModel(item));
            }
        }

        void TriggerUpdate()
        {
            Update = true;
        }

        void AddThreshold()
        {
            // This always adds a 0 to 5 band. Adding it to both lists keeps the model and the
            // bound collection the same length.
            ColorThreshold threshold = new ColorThreshold(0, 5, new CustomColor("GreenYellow", "#FFADFF2F"));
            databaseMonitoringModel.ColorThresholds.Add(threshold);
            ColorThresholds.Add(new ColorThresholdViewModel(threshold));
        }

        void RemoveThreshold()
        {
            if(ColorThresholds.Any(i => i.IsSelected == true))
            {
                // Materialising the selection with ToList lets the loop remove from
                // ColorThresholds without invalidating its own enumeration. The model band is
                // removed through the wrapper's _colorThreshold, then the wrapper itself.
                foreach (var item in ColorThresholds.Where(i => i.IsSelected == true).ToList())
                {
                    databaseMonitoringModel.ColorThresholds.Remove(item._colorThreshold);
                    ColorThresholds.Remove(item);
                }
            }
        }
    }
}
