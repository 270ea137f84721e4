/*
 * Presents one MeasurementGroup and its measurements as a bindable, expandable group. Scalar
 * properties pass through to the wrapped record, Measurements holds a MeasurementViewModel per
 * measurement, and a toggle command flips IsHeaderExpanded. The collection is filled once from the
 * record in the constructor and afterwards grows only through AddMeasurement, which adds to the
 * view-model collection alone. IsSelected, IsEnabled and IsHeaderExpanded are view state not
 * stored in the record.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class MeasurementGroupViewModel : ViewModelBase
    {
        readonly MeasurementGroup _measurementGroup;
        /// <summary>
        /// Created on the first read of ToggleHeaderCommand and reused afterwards.
        /// </summary>
        private RelayCommand _toggleHeaderCommand;

        ObservableCollection<MeasurementViewModel> measurements;
        bool isSelected;
        bool isEnabled;
        bool isHeaderExpanded;

        public MeasurementGroupViewModel(MeasurementGroup measurementGroup)
        {
            _measurementGroup = measurementGroup;
            // A snapshot of the record's list at construction. Later edits to
            // measurementGroup.Measurements are not mirrored, and a null list makes Select throw.
            measurements =
                new ObservableCollection<MeasurementViewModel>
                (
                    measurementGroup.Measurements.Select(item => { return new MeasurementViewModel(item); }).ToList()
                );
        }
        public string Serial
        {
            get => _measurementGroup.Serial;
            set
            {
                if (value == _measurementGroup.Serial)
                    return;
                _measurementGroup.Serial = value;
                OnPropertyChanged();
            }
        }
        public int FinalResultId
        {
            get => _measurementGroup.FinalResultId;
            set
            {
                if (value == _measurementGroup.FinalResultId)
                    return;
                _measurementGroup.FinalResultId = value;
                OnPropertyChanged();
            }
        }
        public string FinalResult
        {
            get => _measurementGroup.FinalResult;
            set
            {
                if (value == _measurementGroup.FinalResult)
                    return;
                _measurementGroup.FinalResult = value;
                OnPropertyChanged();
            }
        }
        public string BaseType
        {
            get => _measurementGroup.BaseType;
            set
            {
                if (value == _measurementGroup.BaseType)
                    return;
                _measurementGroup.BaseType = value;
                OnPropertyChanged();
            }
        }
        public string Type
        {
            get => _measurementGroup.Type;
            set
            {
                if (value == _measurementGroup.Type)
                    return;
                _measurementGroup.Type = value;
                OnPropertyChanged();
            }
        }
        public int Repetitions
        {
            get => _measurementGroup.Repetitions;
            set
            {
                if (value == _measurementGroup.Repetitions)
                    return;
                _measurementGroup.Repetitions = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// DateTime equality compares ticks only, so assigning the same instant with a different
        /// Kind counts as equal and neither writes nor notifies.
        /// </summary>
        public DateTime TimeOfFirstTest
        {
            get => _measurementGroup.TimeOfFirstTest;
            set
            {
                if (value == _measurementGroup.TimeOfFirstTest)
                    return;
                _measurementGroup.TimeOfFirstTest = value;
                OnPropertyChanged();
            }
        }

        public DateTime TimeOfLastTest
        {
            get => _measurementGroup.TimeOfLastTest;
            set
            {
                if (value == _measurementGroup.TimeOfLastTest)
                    return;
                _measurementGroup.TimeOfLastTest = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only: the collection instance never changes, so bindings stay attached and see
        /// additions through the ObservableCollection change notifications.
        /// </summary>
        public ObservableCollection<MeasurementViewModel> Measurements
        {
            get => measurements;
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

        public bool IsHeaderExpanded
        {
            get => isHeaderExpanded;
            set
            {
                if (value == isHeaderExpanded)
                    return;
                isHeaderExpanded = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Lazily builds one RelayCommand whose action ignores its parameter and calls
        /// ToggleHeader, so every binding shares the same command object.
        /// </summary>
        public ICommand ToggleHeaderCommand
        {
            get
            {
                if (_toggleHeaderCommand == null)
                    _toggleHeaderCommand = new RelayCommand((param) => ToggleHeader());
                return _toggleHeaderCommand;
            }
        }

        private void ToggleHeader()
        {
            // Goes through the property setter so the flip raises a change notification. Starting
            // from false, one execute gives true and a second gives false again.
            IsHeaderExpanded = !IsHeaderExpanded;
        }

        /// <summary>
        /// Wraps the measurement and appends it, which ObservableCollection reports to bound views.
        /// The measurement is not added to _measurementGroup.Measurements, so after this call the
        /// record and the collection can differ in count.
        /// </summary>
        public void AddMeasurement(Measurement measurement)
        {
            measurements.Add(new MeasurementViewModel(measurement));
        }
    }
}
