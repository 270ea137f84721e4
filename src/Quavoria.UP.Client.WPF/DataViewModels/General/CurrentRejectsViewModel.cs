/*
 * Backs a current-rejects panel with a list of colour bands the user can edit and a trigger for
 * refreshing it. The model's ColorThresholds list and the observable ColorThresholds collection
 * are kept in parallel. Initialize seeds the model with three bands when it has none, then wraps
 * each band in a ColorThresholdViewModel. AddThreshold and RemoveThreshold then change both lists
 * together. UpdateCommand only sets Update to true, and listeners to its change notification do
 * the actual refresh.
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
    public class CurrentRejectsViewModel : ThematicViewModel
    {
        /// <summary>
        /// Casts the base ThematicModel on every read; the constructor receives a
        /// CurrentRejectsModel, so the cast holds for instances built through it.
        /// </summary>
        protected CurrentRejectsModel currentRejectsModel => (CurrentRejectsModel)ThematicModel;
        RelayCommand _updateCommand;
        RelayCommand _addThresholdCommand;
        RelayCommand _removeThresholdCommand;

        public CurrentRejectsViewModel(CurrentRejectsModel currentRejectsModel) : base(currentRejectsModel)
        {
            Initialize();
        }

        public List<KeyValueObject> Lines => currentRejectsModel.Lines;

        ObservableCollection<ColorThresholdViewModel> colorThresholds = new ObservableCollection<ColorThresholdViewModel>();

        public ObservableCollection<ColorThresholdViewModel> ColorThresholds
        {
            get { return colorThresholds; }
            // Assigning a new collection notifies only when the reference differs, and it leaves
            // the model's list as it was.
            set { 
                if(colorThresholds == value) return;
                colorThresholds = value;
                OnPropertyChanged("ColorThresholds");
            }
        }

        /// <summary>
        /// This is the can-execute rule for RemoveThresholdCommand. It is false when the collection
        /// is empty or nothing in it is selected.
        /// </summary>
        public bool CanRemoveThreshold => ColorThresholds.Any(i => i.IsSelected == true);

        bool update;
        public virtual bool CanUpdate { get { return true; } }

        public bool Update
        {
            get { return update; }
            set
            {
                // Raises the notification on every set, so each trigger reaches listeners.
                update = value;
                OnPropertyChanged("Update");
            }
        }

        public ICommand UpdateCommand
        {
            get
            {
                // Each command is built on first access and cached, so every binding gets the same
                // instance.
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
                    // There is no can-execute predicate, so adding a band is always allowed.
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
            return currentRejectsModel.ColorThresholds;
        }
        
        public override void SetValue(string propertyName, object value)
        {
            // Looks up a public property by name on the runtime type and converts the value with
            // Convert.ChangeType, so the string "true" becomes a bool for Update. An unknown name
            // is ignored without error, and a value that cannot be converted throws.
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
            // The constructor runs Initialize on the copied model before CreateViewModels and
            // Restore are called on the new instance.
            CurrentRejectsViewModel ret = new CurrentRejectsViewModel(currentRejectsModel.MakeCopy(newName, false) as CurrentRejectsModel);
            ret.CreateViewModels();
            ret.Restore();
            return ret;
        }

        void Initialize()
        {
            // Seeds only an empty list: a fresh model gets the bands 0–5, 5–10 and 10–100, while a
            // model that already holds bands keeps them. The seed bands are written into the model
            // itself.
            if(currentRejectsModel.ColorThresholds.Count == 0)
            {
                currentRejectsModel.ColorThresholds.Add(new ColorThreshold(0,5,new CustomColor("GreenYellow","#FFADFF2F")));
                currentRejectsModel.ColorThresholds.Add(new ColorThreshold(5,10,new CustomColor("Orange", "#FFFFA500")));
                currentRejectsModel.ColorThresholds.Add(new ColorThreshold(10,100,new CustomColor("Red","#FFFF0000")));
            }

            // Every model band gets a wrapper, so ColorThresholds starts in the same order as the
            // model's list.
            foreach (var item in currentRejectsModel.ColorThresholds)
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
            // A new band is always 0 to 5, whatever bands already exist. It goes into both the
            // model and the observable collection so the two stay in step.
            ColorThreshold threshold = new ColorThreshold(0, 5, new CustomColor("GreenYellow", "#FFADFF2F"));
            currentRejectsModel.ColorThresholds.Add(threshold);
            ColorThresholds.Add(new ColorThresholdViewModel(threshold));
        }

        void RemoveThreshold()
        {
            if(ColorThresholds.Any(i => i.IsSelected == true))
            {
                // ToList takes a snapshot first, because removing from ColorThresholds while the
                // live Where query enumerates it would throw. Each band leaves the model through
                // its wrapped _colorThreshold before the wrapper leaves the collection.
                foreach (var item in ColorThresholds.Where(i => i.IsSelected == true).ToList())
                {
                    currentRejectsModel.ColorThresholds.Remove(item._colorThreshold);
                    ColorThresholds.Remove(item);
                }
            }
        }
    }
}
