/*
 * Wraps a ThematicModel for binding: Label reads through to the wrapped model, while IsSelected
 * and IsEnabled are held only in this view model and never written to the model. Both setters
 * raise a change notification only when the value differs, and IsEnabled starts as true.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class FavoritesThematicViewModel : ViewModelBase
    {
        public readonly ThematicModel ThematicModel;
        private bool isSelected;
        private bool isEnabled = true;

        public FavoritesThematicViewModel(ThematicModel thematicModel)
        {
            ThematicModel = thematicModel;
        }

        public string Label => ThematicModel.Label;

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Returning early on an equal value skips a redundant PropertyChanged event.
                if (value == isSelected)
                    return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
    }
}
