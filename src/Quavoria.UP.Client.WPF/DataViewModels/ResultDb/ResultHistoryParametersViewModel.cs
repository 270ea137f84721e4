/*
 * Binds the display options of a result-history view to a ResultHistoryParameters object. The
 * limit value, the show flags, the percentage-or-PPM choice and the update flag each forward to
 * that shared object and raise PropertyChanged when they change. Selection and enabled state are
 * kept only here.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb
{
    public class ResultHistoryParametersViewModel : ViewModelBase
    {
        private readonly ResultHistoryParameters _parameters;

        private bool isSelected;
        private bool isEnabled;

        /// <summary>
        /// Not checked for null; every forwarding property reads it.
        /// </summary>
        public ResultHistoryParametersViewModel(ResultHistoryParameters parameters)
        {
            _parameters = parameters;
        }

        public float Limit
        {
            get { return _parameters.Limit; }
            set
            {
                if (value == _parameters.Limit) return;
                _parameters.Limit = value;
                OnPropertyChanged("Limit");
            }
        }

        public bool ShowLimit
        {
            get { return _parameters.ShowLimit; }
            set
            {
                if (value == _parameters.ShowLimit) return;
                _parameters.ShowLimit = value;
                OnPropertyChanged("ShowLimit");
            }
        }

        public bool ShowTable
        {
            get { return _parameters.ShowTable; }
            set
            {
                if (value == _parameters.ShowTable) return;
                _parameters.ShowTable = value;
                OnPropertyChanged("ShowTable");
            }
        }

        public bool PercentageOrPPM
        {
            get { return _parameters.PercentageOrPPM; }
            set
            {
                if (value == _parameters.PercentageOrPPM) return;
                _parameters.PercentageOrPPM = value;
                OnPropertyChanged("PercentageOrPPM");
            }
        }

        public bool UpdateHistoryData
        {
            get { return _parameters.UpdateHistoryData; }
            set
            {
                if (value == _parameters.UpdateHistoryData) return;
                _parameters.UpdateHistoryData = value;
                OnPropertyChanged("UpdateHistoryData");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (value == isSelected) return;
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Returns the live object held by this view model, not a snapshot.
        /// </summary>
        public ResultHistoryParameters GetParameters()
        {
            return _parameters;
        }

        /// <summary>
        /// Wraps the same parameters object rather than a duplicate, so edits made through the copy
        /// also change the original's parameters. Only IsSelected and IsEnabled start fresh, as
        /// false, in the copy.
        /// </summary>
        public ResultHistoryParametersViewModel MakeCopy()
        {
            return new ResultHistoryParametersViewModel(GetParameters());
        }

    }
}
