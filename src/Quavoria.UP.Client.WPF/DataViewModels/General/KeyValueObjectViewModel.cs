/*
 * Wraps a KeyValueObject for binding. Key, ObjectValue and IsVisible read from and write straight
 * through to the wrapped object, while Label is read-only. IsSelected and IsEnabled live only in
 * this view model, and IsEnabled starts false. Every setter returns early on an unchanged value
 * and otherwise raises PropertyChanged.
 */
using System.Diagnostics.CodeAnalysis;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class KeyValueObjectViewModel : ViewModelBase
    {
        /// <summary>
        /// Key, ObjectValue and IsVisible have no field of their own and are kept in this wrapped
        /// object.
        /// </summary>
        private readonly KeyValueObject _keyValueObject;
        private bool isSelected;
        private bool isEnabled;

        public KeyValueObjectViewModel(KeyValueObject keyValueObject)
        {
            _keyValueObject = keyValueObject;
        }

        public string Key
        {
            set
            {
                if (value == _keyValueObject.Key)
                    return;
                _keyValueObject.Key = value;
                OnPropertyChanged("Key");
            }
            [SuppressMessage("ReSharper", "ValueParameterNotUsed")]
            get
            {
                return _keyValueObject.Key;
            }
        }

        public string Label => _keyValueObject.Label;

        public object ObjectValue
        {
            set
            {
                // == on object compares references, so two separately boxed equal numbers count as
                // different and still cause a write and a notification.
                if (value == _keyValueObject.ObjectValue)
                    return;
                _keyValueObject.ObjectValue = value;
                OnPropertyChanged("ObjectValue");
            }
            get
            {
                return _keyValueObject.ObjectValue;
            }
        }

        public bool IsVisible
        {
            set
            {
                if (value == _keyValueObject.IsVisible)
                    return;
                // The flag is stored on the wrapped model, unlike IsSelected and IsEnabled, which
                // stay in this view model.
                _keyValueObject.IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
            get
            {
                return _keyValueObject.IsVisible;
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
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

        /// <summary>
        /// Raises PropertyChanged for any name the caller passes, for example after the wrapped
        /// KeyValueObject was changed without going through these setters.
        /// </summary>
        public void TriggerPropertyChanged(string property)
        {
            OnPropertyChanged(property);
        }
    }
}
