/*
 * Exposes a ResultHistoryRejectsParameters object to WPF data binding. Each parameter property
 * reads from and writes straight into that wrapped object. A setter skips the write when the value
 * is unchanged, and otherwise raises OnPropertyChanged so bound controls refresh. IsSelected and
 * IsEnabled are held only in the view model and are not part of the parameters. GetParameters and
 * MakeCopy pass on the wrapped object itself.
 */
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.ResultDb {
    public class ResultHistoryRejectsParametersViewModel : ViewModelBase {
        /**************************** Variables *****************************/

        private readonly ResultHistoryRejectsParameters _parameters;

        /// <summary>
        /// Selection and enabled state live only here. They are not carried in the object returned
        /// by GetParameters, and they start as false in any new view model.
        /// </summary>
        private bool isSelected;
        private bool isEnabled;


        /**************************** Properties ****************************/

        #region Parameters

        public bool WeeklyOrDaily {
            get { return _parameters.WeeklyOrDaily; }
            set {
                // Returning early on an equal value means a two-way binding that writes back the
                // value it just read raises no change notice.
                if (value == _parameters.WeeklyOrDaily) return;
                _parameters.WeeklyOrDaily = value;
                OnPropertyChanged();
            }
        }

        public bool ShowNumbers {
            get { return _parameters.ShowNumbers; }
            set {
                if (value == _parameters.ShowNumbers) return;
                _parameters.ShowNumbers = value;
                OnPropertyChanged();
            }
        }

        public bool ShowCount {
            get { return _parameters.ShowCount; }
            set {
                if (value == _parameters.ShowCount) return;
                _parameters.ShowCount = value;
                OnPropertyChanged();
            }
        }

        public bool ShowPercentages {
            get { return _parameters.ShowPercentages; }
            set {
                if (value == _parameters.ShowPercentages) return;
                _parameters.ShowPercentages = value;
                OnPropertyChanged();
            }
        }

        public bool TopNOrErrorGroups {
            get { return _parameters.TopNOrErrorGroups; }
            set {
                if (value == _parameters.TopNOrErrorGroups) return;
                _parameters.TopNOrErrorGroups = value;
                OnPropertyChanged();
            }
        }

        public int TopN {
            get { return _parameters.TopN; }
            set {
                // No range check is made, so any int, including zero or a negative value, is
                // stored as given.
                if (value == _parameters.TopN) return;
                _parameters.TopN = value;
                OnPropertyChanged();
            }
        }

        public bool ShowOthers {
            get { return _parameters.ShowOthers; }
            set {
                if (value == _parameters.ShowOthers) return;
                _parameters.ShowOthers = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region General

        public bool IsSelected {
            get => isSelected;
            set {
                if (value == isSelected) {
                    return;
                }

                isSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled {
            get => isEnabled;
            set {
                if (value == isEnabled) {
                    return;
                }

                isEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion


        /**************************** Constructor ****************************/
        public ResultHistoryRejectsParametersViewModel(ResultHistoryRejectsParameters parameters) {
            _parameters = parameters;
        }


        /**************************** Methods ****************************/
        public ResultHistoryRejectsParameters GetParameters() {
            // Returns the wrapped instance itself, not a copy. A caller that changes it changes
            // what this view model shows, and no change notice is raised.
            return _parameters;
        }

        public ResultHistoryRejectsParametersViewModel MakeCopy() {
            // The new view model wraps the same parameters object, so edits made through either
            // one are seen by both. The copy's IsSelected and IsEnabled start as false.
            return new ResultHistoryRejectsParametersViewModel(GetParameters());
        }
    }
}
