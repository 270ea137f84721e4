/*
 * Exposes a SvalStatTableParameters object to a WPF view. Category and UseProductionTime are
 * written straight through to it, with a change notification raised only when the value differs.
 * The serial sort expressions, IsSelected and IsEnabled are held only in this view model.
 * GetParameters hands back the wrapped instance itself, so it carries none of them.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class SvalStatTableParametersViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared with the caller; the constructor stores it as given.
        /// </summary>
        private readonly SvalStatTableParameters _parameters;
        public SvalStatTableParametersViewModel(SvalStatTableParameters parameters)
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

        public bool UseProductionTime
        {
            get { return _parameters.UseProductionTime; }
            set
            {
                if (value == _parameters.UseProductionTime)
                    return;
                _parameters.UseProductionTime = value;
                OnPropertyChanged(nameof(UseProductionTime));
            }
        }
        /// <summary>
        /// Kept in this view model only; nothing shown here reads it or copies it into the
        /// parameters.
        /// </summary>
        private string serialDateSortRegExp;
        public string SerialDateSortRegExp
        {
            get { return serialDateSortRegExp; }
            set
            {
                if (value == serialDateSortRegExp)
                    return;
                serialDateSortRegExp = value;
                OnPropertyChanged(nameof(SerialDateSortRegExp));
            }
        }

        private string serialDateSortRegExpGrouping;
        public string SerialDateSortRegExpGrouping
        {
            get { return serialDateSortRegExpGrouping; }
            set
            {
                if (value == serialDateSortRegExpGrouping)
                    return;
                serialDateSortRegExpGrouping = value;
                OnPropertyChanged(nameof(SerialDateSortRegExpGrouping));
            }
        }

        #endregion

        #region DataViewModel

        /// <summary>
        /// Selection and enabled flags are view state, separate from the wrapped parameters.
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
        /// Returns the same instance passed to the constructor, so edits made through Category and
        /// UseProductionTime are already in it; changes made directly to it raise no
        /// PropertyChanged here.
        /// </summary>
        public SvalStatTableParameters GetParameters()
        {
            return _parameters;
        }
        #endregion
    }
}
