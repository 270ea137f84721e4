/*
 * Exposes a SvalStatStickParameters object to a WPF view. Each Data property reads and writes the
 * wrapped object and raises PropertyChanged only when the value changes. Unlike the time-series
 * view model, it builds no choice lists or colors, so the constructor only stores the object.
 * IsSelected and IsEnabled live only in this view model. GetParameters returns the same instance
 * that was passed in, so every edit made through the properties is already in it.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class SvalStatStickParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared with the caller; the property setters write straight into it.
        /// </summary>
        private readonly SvalStatStickParameters _parameters;
        public SvalStatStickParametersViewModel(SvalStatStickParameters parameters)
        {
            _parameters = parameters;
        }

        #region Data

        public string Category
        {
            get { return _parameters.Category; }
            set
            {
                if (value == _parameters.Category)
                    return;
                _parameters.Category = value;
                OnPropertyChanged(nameof(Category));
            }
        }

        public bool ShowLimit
        {
            get { return _parameters.ShowLimit; }
            set
            {
                if (value == _parameters.ShowLimit)
                    return;
                _parameters.ShowLimit = value;
                OnPropertyChanged(nameof(ShowLimit));
            }
        }

        /// <summary>
        /// BoxTopN is passed through as is; the view model applies no range check, so zero or
        /// negative values are stored unchanged.
        /// </summary>
        public int BoxTopN
        {
            get { return _parameters.BoxTopN; }
            set
            {
                if (value == _parameters.BoxTopN)
                    return;
                _parameters.BoxTopN = value;
                OnPropertyChanged(nameof(BoxTopN));
            }
        }

        /// <summary>
        /// Enum values compare by value, so reselecting the same target raises no notification.
        /// </summary>
        public QueryObjectTarget GroupBy
        {
            get { return _parameters.GroupBy; }
            set
            {
                if (value == _parameters.GroupBy)
                    return;
                _parameters.GroupBy = value;
                OnPropertyChanged(nameof(GroupBy));
            }
        }

        public bool YAutoScale
        {
            get { return _parameters.YAutoScale; }
            set
            {
                if (value == _parameters.YAutoScale)
                    return;
                _parameters.YAutoScale = value;
                OnPropertyChanged(nameof(YAutoScale));
            }
        }

        public float YMax
        {
            get { return _parameters.YMax; }
            set
            {
                if (value == _parameters.YMax)
                    return;
                _parameters.YMax = value;
                OnPropertyChanged(nameof(YMax));
            }
        }

        public float YMin
        {
            get { return _parameters.YMin; }
            set
            {
                if (value == _parameters.YMin)
                    return;
                _parameters.YMin = value;
                OnPropertyChanged(nameof(YMin));
            }
        }

        #endregion

        #region DataViewModel

        /// <summary>
        /// Selection and enabled flags are view state and are not stored in the wrapped parameters.
        /// </summary>
        private bool isSelected;
        /// <summary>
        /// 선택 여부
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected)
                    return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool isEnabled;
        /// <summary>
        /// 사용 여부
        /// </summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Returns the live wrapped object, not a copy. Changes the caller makes to it show through
        /// this view model's getters, but raise no PropertyChanged.
        /// </summary>
        public SvalStatStickParameters GetParameters()
        {
            return _parameters;
        }
        #endregion
    }
}
