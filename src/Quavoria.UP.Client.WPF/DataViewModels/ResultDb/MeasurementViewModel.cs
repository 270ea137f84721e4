/*
 * Wraps one Measurement record and its list of errors for binding. Each scalar property reads the
 * record and writes back into it, notifying only on a real change, and Errors holds a
 * MeasurementErrorViewModel for each error. MeasurementGroupViewModel creates one of these per
 * measurement in its group. The error collection is built once from measurement.Errors and later
 * grows through AddError, which changes only the view-model collection.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class MeasurementViewModel : ViewModelBase
    {
        /// <summary>
        /// Held by reference, so all setters modify the caller's Measurement.
        /// </summary>
        readonly Measurement _measurement;

        ObservableCollection<MeasurementErrorViewModel> errors;
        bool isSelected;
        bool isEnabled;

        public MeasurementViewModel(Measurement measurement)
        {
            _measurement = measurement;
            // One MeasurementErrorViewModel per error present at construction. The collection does
            // not follow later changes to measurement.Errors, and a null Errors list makes Select
            // throw.
            errors =
                new ObservableCollection<MeasurementErrorViewModel>
                (
                    measurement.Errors.Select(item => { return new MeasurementErrorViewModel(item); }).ToList()
                );
        }

        public string Serial
        {
            get => _measurement.Serial;
            set
            {
                if (value == _measurement.Serial)
                    return;
                _measurement.Serial = value;
                OnPropertyChanged();
            }
        }
        public int PkIdent
        {
            get => _measurement.PkIdent;
            set
            {
                if (value == _measurement.PkIdent)
                    return;
                _measurement.PkIdent = value;
                OnPropertyChanged();
            }
        }
        public string Bench
        {
            get => _measurement.Bench;
            set
            {
                if (value == _measurement.Bench)
                    return;
                _measurement.Bench = value;
                OnPropertyChanged();
            }
        }
        public string Type
        {
            get => _measurement.Type;
            set
            {
                if (value == _measurement.Type)
                    return;
                _measurement.Type = value;
                OnPropertyChanged();
            }
        }
        public string BaseType
        {
            get => _measurement.BaseType;
            set
            {
                if (value == _measurement.BaseType)
                    return;
                _measurement.BaseType = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Time, AgeOfUnit and ProductionDate are plain strings compared as text, separate from the
        /// DateTime property; setting one does not change the others.
        /// </summary>
        public string Time
        {
            get => _measurement.Time;
            set
            {
                if (value == _measurement.Time)
                    return;
                _measurement.Time = value;
                OnPropertyChanged();
            }
        }
        public string AgeOfUnit
        {
            get => _measurement.AgeOfUnit;
            set
            {
                if (value == _measurement.AgeOfUnit)
                    return;
                _measurement.AgeOfUnit = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Uses DateTime equality, which compares ticks and ignores Kind, so a value differing only
        /// in Kind is not written.
        /// </summary>
        public DateTime DateTime
        {
            get => _measurement.DateTime;
            set
            {
                if (value == _measurement.DateTime)
                    return;
                _measurement.DateTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Result and ResultIdx are independent fields, and nothing here keeps them in step when
        /// one of them is set.
        /// </summary>
        public string Result
        {
            get => _measurement.Result;
            set
            {
                if (value == _measurement.Result)
                    return;
                _measurement.Result = value;
                OnPropertyChanged();
            }
        }
        public int ResultIdx
        {
            get => _measurement.ResultIdx;
            set
            {
                if (value == _measurement.ResultIdx)
                    return;
                _measurement.ResultIdx = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Stored as a plain int; nothing here derives it from or checks it against the Errors
        /// collection.
        /// </summary>
        public int FirstError
        {
            get => _measurement.FirstError;
            set
            {
                if (value == _measurement.FirstError)
                    return;
                _measurement.FirstError = value;
                OnPropertyChanged();
            }
        }
        public int TestKindId
        {
            get => _measurement.TestKindId;
            set
            {
                if (value == _measurement.TestKindId)
                    return;
                _measurement.TestKindId = value;
                OnPropertyChanged();
            }
        }
        public string TestKindName
        {
            get => _measurement.TestKindName;
            set
            {
                if (value == _measurement.TestKindName)
                    return;
                _measurement.TestKindName = value;
                OnPropertyChanged();
            }
        }
        public string ProductionDate
        {
            get => _measurement.ProductionDate;
            set
            {
                if (value == _measurement.ProductionDate)
                    return;
                _measurement.ProductionDate = value;
                OnPropertyChanged();
            }
        }

        public bool ThisLast
        {
            get => _measurement.ThisLast;
            set
            {
                if (value == _measurement.ThisLast)
                    return;
                _measurement.ThisLast = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Get-only, so the same collection object stays bound for the life of this view model, and
        /// additions show up through its change notifications.
        /// </summary>
        public ObservableCollection<MeasurementErrorViewModel> Errors
        {
            get => errors;
        }

        /// <summary>
        /// Starts false and is not stored in Measurement, like IsEnabled below.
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

        /// <summary>
        /// Wraps the error and appends it to the view-model collection, which notifies bound views.
        /// _measurement.Errors is left unchanged, so after the call Errors can hold one more item
        /// than the record's list.
        /// </summary>
        public void AddError(MeasurementError measurementError)
        {
            errors.Add(new MeasurementErrorViewModel(measurementError));
        }
    }
}
