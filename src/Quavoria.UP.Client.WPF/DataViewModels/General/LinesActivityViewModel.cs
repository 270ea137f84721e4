/*
 * Holds the state of a lines-activity panel: the model's lines, a set of colour bands and a
 * refresh trigger. Every band appears in two places that must stay in step: the model's
 * ColorThresholds list and the bindable ColorThresholds collection of wrappers. On construction,
 * Initialize adds three default bands to a model that has none, then wraps every band. The add and
 * remove commands edit both places in the same call. Invoking the update command sets Update to
 * true, and the resulting notification is what prompts a refresh.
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
    public class LinesActivityViewModel : ThematicViewModel
    {
        /// <summary>
        /// The ThematicModel is cast afresh on each read; the constructor is handed a
        /// LinesActivityModel, so the cast is valid for instances it builds.
        /// </summary>
        protected LinesActivityModel linesActivityModel => (LinesActivityModel)ThematicModel;
        RelayCommand _updateCommand;
        RelayCommand _addThresholdCommand;
        RelayCommand _removeThresholdCommand;
        
        public LinesActivityViewModel(LinesActivityModel linesActivityModel) : base(linesActivityModel)
        {
            Initialize();
        }
        
        public List<KeyValueObject> Lines => linesActivityModel.Lines;

        ObservableCollection<ColorThresholdViewModel> colorThresholds = new ObservableCollection<ColorThresholdViewModel>();

        public ObservableCollection<ColorThresholdViewModel> ColorThresholds
        {
            get { return colorThresholds; }
            set { 
                // A different collection instance raises the notification; the same instance is
                // ignored. Neither case alters the model's bands.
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
                // The value is stored and announced unconditionally, so each trigger notifies even
                // if Update is already true.
                update = value;
                OnPropertyChanged("Update");
            }
        }

        /// <summary>
        /// Gates RemoveThresholdCommand: true only when some wrapper is selected, so false for an
        /// empty collection.
        /// </summary>
        public bool CanRemoveThreshold => ColorThresholds.Any(i => i.IsSelected == true);

        public ICommand UpdateCommand
        {
            get
            {
                // Built on first request and held in the field, so later reads return the same
                // command object.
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
                    // No predicate is passed, so this command can always execute.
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
            return linesActivityModel.ColorThresholds;
        }

        public override void SetValue(string propertyName, object value)
        {
            // Finds the named public property on the concrete type and converts the incoming value
            // with Convert.ChangeType, so "1" becomes an int for an int property. A missing
            // property means nothing happens, and a failed conversion throws.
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
            // The new instance's constructor has already run Initialize on the copied model when
            // CreateViewModels and Restore are called.
            LinesActivityViewModel ret = new LinesActivityViewModel(linesActivityModel.MakeCopy(newName, false) as LinesActivityModel);
            ret.CreateViewModels();
            ret.Restore();
            return ret;
        }

        void Initialize()
        {
            // When the model has no bands it receives 0–5, 5–10 and 10–100, stored on the model
            // itself. Existing bands are never replaced.
            if(linesActivityModel.ColorThresholds.Count == 0)
            {
                linesActivityModel.ColorThresholds.Add(new ColorThreshold(0,5,new CustomColor("GreenYellow","#FFADFF2F")));
                linesActivityModel.ColorThresholds.Add(new ColorThreshold(5,10,new CustomColor("Orange", "#FFFFA500")));
                linesActivityModel.ColorThresholds.Add(new ColorThreshold(10,100,new CustomColor("Red","#FFFF0000")));
            }

            // Builds one wrapper per model band, preserving order so index positions match across
            // both lists.
            foreach (var item in linesActivityModel.ColorThresholds)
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
            // A fixed 0 to 5 band is appended to the model and to the bindable collection, keeping
            // their counts equal.
            ColorThreshold threshold = new ColorThreshold(0, 5, new CustomColor("GreenYellow", "#FFADFF2F"));
            linesActivityModel.ColorThresholds.Add(threshold);
            ColorThresholds.Add(new ColorThresholdViewModel(threshold));
        }

        void RemoveThreshold()
        {
            if(ColorThresholds.Any(i => i.IsSelected == true))
            {
                // The selected wrappers are copied to a list first, since removing from the
                // collection mid-enumeration of a live query would throw. Each removal takes out
                // the model band via _colorThreshold and then the wrapper.
                foreach (var item in ColorThresholds.Where(i => i.IsSelected == true).ToList())
                {
                    linesActivityModel.ColorThresholds.Remove(item._colorThreshold);
                    ColorThresholds.Remove(item);
                }
            }
        }
    }
}
