/*
 * Wraps one MeasurementInfo record for binding. Each data property reads the record and writes
 * back into it, notifying only when the value changes, while IsSelected and IsEnabled exist only
 * here. An instance is built either around an existing record or, through the twelve-argument
 * constructor, around a fresh record filled field by field. ErrorDataViewModel and
 * ErrorGroupDataViewModel hold these as MInfo, and ErrorDataViewModel.Contains reads Type and
 * TestBench from them.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class MeasurementInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept by reference, including when it comes from an ErrorData or ErrorGroupData record,
        /// so setters here edit that same object.
        /// </summary>
        readonly MeasurementInfo _measurementInfo;
        bool isSelected;
        bool isEnabled;

        public MeasurementInfoViewModel(MeasurementInfo measurementInfo)
        {
            _measurementInfo = measurementInfo;
        }

        /// <summary>
        /// Fills the new record through the setters rather than the fields, so each assignment runs
        /// the equality check and may raise a notification. An argument equal to what a new
        /// MeasurementInfo already holds is skipped without notifying.
        /// </summary>
        public MeasurementInfoViewModel(int pkIdent, int ordinal, string serial, string type, string baseType, string testBench, DateTime timeStamp, int property, int testKind, int result, bool thisLast, DateTime timeOfNextMeasurement)
        {
            // Must come first, because every setter below dereferences _measurementInfo.
            _measurementInfo = new MeasurementInfo();
            PkIdent = pkIdent;
            Ordinal = ordinal;
            Serial = serial;
            Type = type;
            BaseType = baseType;
            TestBench = testBench;
            TimeStamp = timeStamp;
            Property = property;
            TestKind = testKind;
            Result = result;
            ThisLast = thisLast;
            TimeOfNextMeasurement = timeOfNextMeasurement;
        }

        public int PkIdent
        {
            get => _measurementInfo.PkIdent;
            set
            {
                if (value == _measurementInfo.PkIdent)
                    return;
                _measurementInfo.PkIdent = value;
                OnPropertyChanged();
            }
        }
        public int Ordinal
        {
            get => _measurementInfo.Ordinal;
            set
            {
                if (value == _measurementInfo.Ordinal)
                    return;
                _measurementInfo.Ordinal = value;
                OnPropertyChanged();
            }
        }

        public string Serial
        {
            get => _measurementInfo.Serial;
            set
            {
                if (value == _measurementInfo.Serial)
                    return;
                _measurementInfo.Serial = value;
                OnPropertyChanged();
            }
        }

        public string Type
        {
            get => _measurementInfo.Type;
            set
            {
                if (value == _measurementInfo.Type)
                    return;
                _measurementInfo.Type = value;
                OnPropertyChanged();
            }
        }

        public string BaseType
        {
            get => _measurementInfo.BaseType;
            set
            {
                if (value == _measurementInfo.BaseType)
                    return;
                _measurementInfo.BaseType = value;
                OnPropertyChanged();
            }
        }

        public string TestBench
        {
            get => _measurementInfo.TestBench;
            set
            {
                if (value == _measurementInfo.TestBench)
                    return;
                _measurementInfo.TestBench = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// DateTime comparison ignores Kind and uses ticks only, so a UTC and a local value with
        /// the same tick count are treated as equal and nothing is written.
        /// </summary>
        public DateTime TimeStamp
        {
            get => _measurementInfo.TimeStamp;
            set
            {
                if (value == _measurementInfo.TimeStamp)
                    return;
                _measurementInfo.TimeStamp = value;
                OnPropertyChanged();
            }
        }

        public int Property
        {
            get => _measurementInfo.Property;
            set
            {
                if (value == _measurementInfo.Property)
                    return;
                _measurementInfo.Property = value;
                OnPropertyChanged();
            }
        }

        public int TestKind
        {
            get => _measurementInfo.TestKind;
            set
            {
                if (value == _measurementInfo.TestKind)
                    return;
                _measurementInfo.TestKind = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Result is an int here, while MeasurementViewModel.Result is a string; the two are not
        /// linked by any code in these classes.
        /// </summary>
        public int Result
        {
            get => _measurementInfo.Result;
            set
            {
                if (value == _measurementInfo.Result)
                    return;
                _measurementInfo.Result = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning true twice notifies only on the first assignment, because the second finds the
        /// value unchanged.
        /// </summary>
        public bool ThisLast
        {
            get => _measurementInfo.ThisLast;
            set
            {
                if (value == _measurementInfo.ThisLast)
                    return;
                _measurementInfo.ThisLast = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The same tick-based equality as TimeStamp applies here.
        /// </summary>
        public DateTime TimeOfNextMeasurement
        {
            get => _measurementInfo.TimeOfNextMeasurement;
            set
            {
                if (value == _measurementInfo.TimeOfNextMeasurement)
                    return;
                _measurementInfo.TimeOfNextMeasurement = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not part of MeasurementInfo, so this state is lost when a new view model is built over
        /// the same record.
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
