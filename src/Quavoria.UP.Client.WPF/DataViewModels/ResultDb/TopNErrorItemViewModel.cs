/*
 * Wraps a TopNErrorItem for display: a count with either an error code and text, or a group-by
 * label. It also holds a list of error entries and UI flags. One constructor wraps an existing
 * model and converts its entries to ErrorDataViewModel. The other two create a fresh model and
 * fill it through the property setters. TargetErrorCode records which of those two forms an item
 * has. Setters write to the model and raise notifications only when the value changes.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class TopNErrorItemViewModel : ViewModelBase
    {
        private readonly TopNErrorItem _topNItem;
        private ObservableCollection<ErrorDataViewModel> errorEntries;
        private bool isSelected;
        private bool isEnabled;
        private bool triggerPlot;

        public TopNErrorItemViewModel(TopNErrorItem topNItem)
        {
            _topNItem = topNItem;

            // The entry wrappers are built once from the model's list. Later changes to either
            // list are not mirrored in the other.
            errorEntries = new ObservableCollection<ErrorDataViewModel>(
                topNItem.ErrorEntries.Select(item => new ErrorDataViewModel(item)).ToList());
        }

        public TopNErrorItemViewModel(int cnt, int errorCode, string errorText)
        {
            _topNItem = new TopNErrorItem();
            // The values go through the setters into the new model. For example, (12, 404,
            // "Timeout") gives Cnt 12, ErrorCode 404 and TargetErrorCode true, and leaves GroupBy
            // as the new model has it.
            Cnt = cnt;
            ErrorCode = errorCode;
            TargetErrorCode = true;
            ErrorText = errorText;
            errorEntries = new ObservableCollection<ErrorDataViewModel>();
        }

        public TopNErrorItemViewModel(int cnt, string groupBy)
        {
            _topNItem = new TopNErrorItem();
            Cnt = cnt;
            GroupBy = groupBy;           
            // False marks a grouped item, which carries a group-by label in place of an error code
            // and text.
            TargetErrorCode = false;
            errorEntries = new ObservableCollection<ErrorDataViewModel>();
        }

        public int Cnt 
        { 
            get => _topNItem.Cnt;
            set
            {
                if(value == _topNItem.Cnt) return;
                _topNItem.Cnt = value;
                OnPropertyChanged();
            }
        }
        public int ErrorCode 
        {
            get => _topNItem.ErrorCode;
            set
            {
                if (value == _topNItem.ErrorCode) return;
                _topNItem.ErrorCode = value;
                OnPropertyChanged();
            }
        }
        public string ErrorText 
        {
            get => _topNItem.ErrorText;
            set
            {
                if (value == _topNItem.ErrorText) return;
                _topNItem.ErrorText = value;
                OnPropertyChanged();
            }
        }
        public string GroupBy 
        {
            get => _topNItem.GroupBy;
            set
            {
                if (value == _topNItem.GroupBy) return;
                _topNItem.GroupBy = value;
                OnPropertyChanged();
            }
        }
        public bool TargetErrorCode 
        {
            get => _topNItem.TargetErrorCode;
            set
            {
                if (value == _topNItem.TargetErrorCode) return;
                _topNItem.TargetErrorCode = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Read-only reference. Callers change the contents of the collection but cannot replace
        /// it.
        /// </summary>
        public ObservableCollection<ErrorDataViewModel> ErrorEntries
        {
            get => errorEntries;
        }
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if(value == isSelected) return;
                isSelected = value;
                OnPropertyChanged();
            }
        }
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if(value == isEnabled) return;
                isEnabled = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A plain bindable flag, stored only here and not in the model.
        /// </summary>
        public bool TriggerPlot
        {
            get => triggerPlot;
            set
            {
                if(value == triggerPlot) return;
                triggerPlot = value;
                OnPropertyChanged();
            }
        }
    }
}
