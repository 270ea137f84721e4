/*
 * Wraps one MeasurementError record for binding, with no child view models. Every data property
 * reads the record, writes back into it, and calls OnPropertyChanged only when the new value
 * differs. Unlike ErrorDataViewModel, ErrorCode, Position, Value and Limit are strings here, so
 * all equality checks on them are text comparisons. IsSelected and IsEnabled are held only in this
 * object.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class MeasurementErrorViewModel : ViewModelBase
    {
        /// <summary>
        /// Held by reference, so setters change the caller's MeasurementError. Every property
        /// getter dereferences it, so a null record fails on first access.
        /// </summary>
        readonly MeasurementError _measurementError;
        bool isSelected;
        bool isEnabled;

        public MeasurementErrorViewModel(MeasurementError measurementError)
        {
            _measurementError = measurementError;
        }

        /// <summary>
        /// PkIdent is writable like the other fields; assigning it only changes the value on the
        /// record object, since this class stores nothing elsewhere.
        /// </summary>
        public int PkIdent
        {

            get => _measurementError.PkIdent;
            set
            {
                if (value == _measurementError.PkIdent)
                    return;
                _measurementError.PkIdent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// String equality is ordinal and case-sensitive, so changing only letter case ("e1" to
        /// "E1") counts as a change and notifies. Setting null when the field is already null does
        /// nothing.
        /// </summary>
        public string ErrorCode
        {
            get => _measurementError.ErrorCode;
            set
            {
                if (value == _measurementError.ErrorCode)
                    return;
                _measurementError.ErrorCode = value;
                OnPropertyChanged();
            }
        }

        public int ErrorSequenceNumber
        {
            get => _measurementError.ErrorSequenceNumber;
            set
            {
                if (value == _measurementError.ErrorSequenceNumber)
                    return;
                _measurementError.ErrorSequenceNumber = value;
                OnPropertyChanged();
            }
        }

        public string ErrorText
        {
            get => _measurementError.ErrorText;
            set
            {
                if (value == _measurementError.ErrorText)
                    return;
                _measurementError.ErrorText = value;
                OnPropertyChanged();
            }
        }

        public string Mode
        {
            get => _measurementError.Mode;
            set
            {
                if (value == _measurementError.Mode)
                    return;
                _measurementError.Mode = value;
                OnPropertyChanged();
            }
        }

        public string Location
        {
            get => _measurementError.Location;
            set
            {
                if (value == _measurementError.Location)
                    return;
                _measurementError.Location = value;
                OnPropertyChanged();
            }
        }

        public string Instrument
        {
            get => _measurementError.Instrument;
            set
            {
                if (value == _measurementError.Instrument)
                    return;
                _measurementError.Instrument = value;
                OnPropertyChanged();
            }
        }

        public string IpParam
        {
            get => _measurementError.IpParam;
            set
            {
                if (value == _measurementError.IpParam)
                    return;
                _measurementError.IpParam = value;
                OnPropertyChanged();
            }
        }

        public string Position
        {
            get => _measurementError.Position;
            set
            {
                if (value == _measurementError.Position)
                    return;
                _measurementError.Position = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Value and Limit are compared as text, not as numbers, so "1.0" replacing "1" counts as a
        /// change and raises a notification.
        /// </summary>
        public string Value
        {
            get => _measurementError.Value;
            set
            {
                if (value == _measurementError.Value)
                    return;
                _measurementError.Value = value;
                OnPropertyChanged();
            }
        }

        public string Limit
        {
            get => _measurementError.Limit;
            set
            {
                if (value == _measurementError.Limit)
                    return;
                _measurementError.Limit = value;
                OnPropertyChanged();
            }
        }

        public string Unit
        {
            get => _measurementError.Unit;
            set
            {
                if (value == _measurementError.Unit)
                    return;
                _measurementError.Unit = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Selection state is not copied into MeasurementError; a new view model built over the
        /// same record starts with IsSelected and IsEnabled false.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected)
                    return;
                isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                OnPropertyChanged();
            }
        }
    }
}
