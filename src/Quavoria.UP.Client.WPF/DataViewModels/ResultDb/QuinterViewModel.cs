/*
 * Wraps one Quinter record of five string fields for binding, writing each change straight into
 * the record and notifying only when the value differs. IsSelected and IsEnabled are view-only
 * state. ErrorDataViewModel and ErrorGroupDataViewModel expose it as Quinter, and
 * ErrorDataViewModel.Contains compares its fields against a name.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class QuinterViewModel : ViewModelBase
    {
        readonly Quinter _quinter;
        bool isSelected;
        bool isEnabled;

        /// <summary>
        /// Keeps the given record by reference, so edits made through this view model appear in the
        /// ErrorData or ErrorGroupData that owns that record.
        /// </summary>
        public QuinterViewModel(Quinter quinter)
        {
            _quinter = quinter;
        }

        /// <summary>
        /// Creates its own record first, then fills it through the setters. An ErrorDataViewModel
        /// or ErrorGroupDataViewModel that later receives this instance stores the view model only
        /// and does not put this record into its own model.
        /// </summary>
        public QuinterViewModel(string instrument, string parameter, string mode, string location, string instance)
        {
            _quinter = new Quinter();
            Instrument = instrument;
            Parameter = parameter;
            Mode = mode;
            Location = location;
            Instance = instance;
        }

        public string Instrument
        {
            get => _quinter.Instrument;
            set
            {
                // Equality is ordinal: "Abc" replacing "abc" notifies, while repeating the same
                // text, or null over null, does nothing.
                if (value == _quinter.Instrument)
                    return;
                _quinter.Instrument = value;
                OnPropertyChanged();
            }
        }

        public string Parameter
        {
            get => _quinter.Parameter;
            set
            {
                if (value == _quinter.Parameter)
                    return;
                _quinter.Parameter = value;
                OnPropertyChanged();
            }
        }

        public string Mode
        {
            get => _quinter.Mode;
            set
            {
                if (value == _quinter.Mode)
                    return;
                _quinter.Mode = value;
                OnPropertyChanged();
            }
        }

        public string Location
        {
            get => _quinter.Location;
            set
            {
                if (value == _quinter.Location)
                    return;
                _quinter.Location = value;
                OnPropertyChanged();
            }
        }

        public string Instance
        {
            get => _quinter.Instance;
            set
            {
                if (value == _quinter.Instance)
                    return;
                _quinter.Instance = value;
                OnPropertyChanged();
            }
        }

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
