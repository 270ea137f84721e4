/*
 * Wraps one ErrorGroupData record for binding. Id, Cnt, ErrorCode and RejectMessage pass straight
 * through to the record and notify only on a real change. Quinter and MInfo expose child view
 * models, while IsSelected, IsEnabled and TriggerPlot are state held only in this object. One
 * constructor wraps a loaded record; the other builds an empty record and fills it through the
 * setters.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Linq;
using System.Collections.ObjectModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class ErrorGroupDataViewModel : ViewModelBase
    {
        readonly ErrorGroupData _errorGroupData;
        QuinterViewModel quinter;
        ObservableCollection<MeasurementInfoViewModel> mInfo;
        bool isSelected;
        bool isEnabled;
        bool triggerPlot;


        public ErrorGroupDataViewModel(ErrorGroupData errorGroupData)
        {
            _errorGroupData = errorGroupData;
            quinter = new QuinterViewModel(errorGroupData.Quinter);
            // Builds one MeasurementInfoViewModel per item at construction time. The collection is
            // a snapshot, so later changes to the record's MInfo list do not appear here, and a
            // null MInfo list makes Select throw.
            mInfo =
                new ObservableCollection<MeasurementInfoViewModel>
                (
                    errorGroupData.MInfo.Select(item => { return new MeasurementInfoViewModel(item); }).ToList()
                );
        }

        public ErrorGroupDataViewModel(int id, int cnt, int errorCode, string rejectMessage, QuinterViewModel quinterViewModel)
        {
            // Created before the setters run, since each of them reads and writes _errorGroupData.
            _errorGroupData = new ErrorGroupData();
            Id = id;
            Cnt = cnt;
            ErrorCode = errorCode;
            RejectMessage = rejectMessage;
            // Stored as given and not linked to _errorGroupData.Quinter; MInfo starts as an empty
            // collection.
            quinter = quinterViewModel;
            mInfo = new ObservableCollection<MeasurementInfoViewModel>();
        }

        public int Id
        {
            get => _errorGroupData.Id;
            set
            {
                if (value == _errorGroupData.Id)
                    return;
                _errorGroupData.Id = value;
                OnPropertyChanged();
            }
        }
        public int Cnt
        {
            get => _errorGroupData.Cnt;
            set
            {
                if (value == _errorGroupData.Cnt)
                    return;
                _errorGroupData.Cnt = value;
                OnPropertyChanged();
            }
        }

        public int ErrorCode
        {
            get => _errorGroupData.ErrorCode;
            set
            {
                if (value == _errorGroupData.ErrorCode)
                    return;
                _errorGroupData.ErrorCode = value;
                OnPropertyChanged();
            }
        }

        public string RejectMessage
        {
            get => _errorGroupData.RejectMessage;
            set
            {
                if (value == _errorGroupData.RejectMessage)
                    return;
                _errorGroupData.RejectMessage = value;
                OnPropertyChanged();
            }
        }

        public QuinterViewModel Quinter
        {
            get { return quinter; }
        }

        public ObservableCollection<MeasurementInfoViewModel> MInfo
        {
            get { return mInfo; }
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
        /// Only stores the flag and notifies listeners when it flips. Nothing in this class reads
        /// it, so any effect comes from whoever listens for the change.
        /// </summary>
        public bool TriggerPlot
        {
            get => triggerPlot;
            set
            {
                if (value == triggerPlot)
                    return;
                triggerPlot = value;
                OnPropertyChanged();
            }
        }
    }
}
