/*
 * Wraps one ErrorData record for WPF binding. Each data property reads the wrapped record, writes
 * back into it, and calls OnPropertyChanged only when the value actually changes, while IsSelected
 * and IsEnabled live only in this view model. The first constructor wraps an existing record and
 * builds child QuinterViewModel and MeasurementInfoViewModel objects over its Quinter and MInfo.
 * The second creates a fresh ErrorData and fills it through the property setters. Contains lets
 * callers test one field, chosen by a key string, against a name, reading through the child view
 * models.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class ErrorDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Held by reference, so every setter below changes the caller's ErrorData object itself,
        /// not a copy.
        /// </summary>
        readonly ErrorData _errorData;
        MeasurementInfoViewModel mInfo;
        QuinterViewModel quinter;
        /// <summary>
        /// Selection and enabled state are kept here only; they are never written to ErrorData and
        /// start false for each new instance.
        /// </summary>
        bool isSelected;
        bool isEnabled;

        public ErrorDataViewModel(ErrorData errorData)
        {
            _errorData = errorData;
            // Both children keep the record's Quinter and MInfo objects by reference, so their
            // setters also write into this record's graph.
            quinter = new QuinterViewModel(_errorData.Quinter);
            mInfo = new MeasurementInfoViewModel(_errorData.MInfo);
        }

        public ErrorDataViewModel(int fkIdent, int nr, int errorCode, QuinterViewModel quinterViewModel, float value, float limit, float position, string unit)
        {
            // Must run before the property assignments below, because each setter reads and writes
            // _errorData.
            _errorData = new ErrorData();
            FkIdent = fkIdent;
            Nr = nr;
            ErrorCode = errorCode;
            // The passed view model is stored as is and is not linked to _errorData.Quinter. This
            // constructor never sets mInfo, so MInfo returns null for an instance built this way.
            quinter = quinterViewModel;
            Value = value;
            Limit = limit;
            Position = position;
            Unit = unit;
        }

        public int FkIdent
        {
            get => _errorData.FkIdent;
            set
            {
                if (value == _errorData.FkIdent)
                    return;
                _errorData.FkIdent = value;
                OnPropertyChanged();
            }
        }

        public MeasurementInfoViewModel MInfo
        {
            get { return mInfo; }
        }
        public int Nr
        {
            get => _errorData.Nr;
            set
            {
                if (value == _errorData.Nr)
                    return;
                _errorData.Nr = value;
                OnPropertyChanged();
            }
        }

        public int ErrorCode
        {
            get => _errorData.ErrorCode;
            set
            {
                if (value == _errorData.ErrorCode)
                    return;
                _errorData.ErrorCode = value;
                OnPropertyChanged();
            }
        }

        public string RejectMessage
        {
            get => _errorData.RejectMessage;
            set
            {
                if (value == _errorData.RejectMessage)
                    return;
                _errorData.RejectMessage = value;
                OnPropertyChanged();
            }
        }

        public QuinterViewModel Quinter
        {
            get { return quinter; }
        }

        public float Value
        {
            get => _errorData.Value;
            set
            {
                // Under float equality NaN never equals itself, so assigning NaN always writes and
                // notifies, even when NaN is already stored.
                if (value == _errorData.Value)
                    return;
                _errorData.Value = value;
                OnPropertyChanged();
            }
        }

        public float Limit
        {
            get => _errorData.Limit;
            set
            {
                if (value == _errorData.Limit)
                    return;
                _errorData.Limit = value;
                OnPropertyChanged();
            }
        }

        public float Position
        {
            get => _errorData.Position;
            set
            {
                if (value == _errorData.Position)
                    return;
                _errorData.Position = value;
                OnPropertyChanged();
            }
        }

        public string Unit
        {
            get => _errorData.Unit;
            set
            {
                if (value == _errorData.Unit)
                    return;
                _errorData.Unit = value;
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

        /// <summary>
        /// Returns true only when the field chosen by clavis equals name. clavis must match one of
        /// the seven case labels exactly ("Mode" works, "mode" does not), and any other key returns
        /// false. String equality is ordinal, so Contains("Mode", "A") is true only if Quinter.Mode
        /// is exactly "A", and a null name matches a null field.
        /// </summary>
        public bool Contains(string clavis, string name)
        {
            bool result = false;

            switch (clavis)
            {
                // The first two keys read MInfo and the other five read Quinter, so the matching
                // child view model must be set for the key used.
                case "Type":
                    if (MInfo.Type == name)
                        result = true;
                    break;
                case "TestBench":
                    if (MInfo.TestBench == name)
                        result = true;
                    break;
                case "Instrument":
                    if (Quinter.Instrument == name)
                        result = true;
                    break;
                case "Parameter":
                    if (Quinter.Parameter == name)
                        result = true;
                    break;
                case "Mode":
                    if (Quinter.Mode == name)
                        result = true;
                    break;
                case "Location":
                    if (Quinter.Location == name)
                        result = true;
                    break;
                case "Instance":
                    if (Quinter.Instance == name)
                        result = true;
                    break;
                default:
                    break;
            }

            return result;
        }


    }
}
