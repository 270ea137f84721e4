/*
 * Binds the application's configuration settings to the UI and holds a few view-only flags. Most
 * properties pass straight through to ConfigurationModel, and they raise change notification only
 * when the value really changes. Some setters also broadcast the change by name through
 * ApplicationCallback.CallDelegates so that other parts of the client can react. Edits stay in the
 * in-memory model until SaveCommand calls Serialize. Reconfiguring is gated on IsEnabled, which
 * the edit command turns on.
 */
using Quavoria.Project;
using Quavoria.UP.Client.WPF.Models;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class ConfigurationParameterViewModel : ViewModelBase
    {
        // Members/Variables
        private RelayCommand _toggleMenuCommand;
        private RelayCommand _editCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _reconfigureCommand;

        /// <summary>
        /// Backing store for every pass-through property below; the constructor takes it as given
        /// and no property checks it for null, so it must be non-null before any binding reads from
        /// it.
        /// </summary>
        public readonly ConfigurationParameterModel ConfigurationModel;

        // A flag to remember the menu state
        private bool isMenuExpanded;

        /// <summary>
        /// Starts false, so ReconfigureCommand cannot execute until EditCommand (via EnableEdit)
        /// sets it; nothing shown sets it back to false.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// View-only flag: unlike the model-backed settings it is not stored in ConfigurationModel,
        /// so Serialize does not write it.
        /// </summary>
        private bool showDashboard;

        // Constructor
        public ConfigurationParameterViewModel(ConfigurationParameterModel configurationParameterModel)
        {
            ConfigurationModel = configurationParameterModel;
        }

        /// <summary>
        /// Each model-backed property follows the same pattern: the equality check returns early,
        /// so re-binding the same value neither rewrites the model nor raises PropertyChanged.
        /// </summary>
        public string CustomerReportLogo
        {
            get => ConfigurationModel.CustomerReportLogo;

            set
            {
                if (value == ConfigurationModel.CustomerReportLogo) return;

                ConfigurationModel.CustomerReportLogo = value;

                OnPropertyChanged();
            }
        }

        public string QuavoriaReportLogo
        {
            get => ConfigurationModel.QuavoriaReportLogo;

            set
            {
                if (value == ConfigurationModel.QuavoriaReportLogo) return;

                ConfigurationModel.QuavoriaReportLogo = value;

                OnPropertyChanged();
            }
        }

        public string PresentationPath
        {
            get => ConfigurationModel.PresentationPath;

            set
            {
                if (value == ConfigurationModel.PresentationPath) return;

                ConfigurationModel.PresentationPath = value;

                OnPropertyChanged();
            }
        }

        public string PresentationBasePath
        {
            get => ConfigurationModel.PresentationBasePath;

            set
            {
                if (value == ConfigurationModel.PresentationBasePath) return;

                ConfigurationModel.PresentationBasePath = value;

                OnPropertyChanged();
            }
        }

        public string PresentationReport
        {
            get => ConfigurationModel.PresentationReport;

            set
            {
                if (value == ConfigurationModel.PresentationReport) return;

                ConfigurationModel.PresentationReport = value;

                OnPropertyChanged();
            }
        }

        public bool UsePresentationParameters
        {
            get => ConfigurationModel.UsePresentationParameters;

            set
            {
                if (value == ConfigurationModel.UsePresentationParameters) return;

                ConfigurationModel.UsePresentationParameters = value;

                OnPropertyChanged();
            }
        }

        public string TasWavEditorPath
        {
            get => ConfigurationModel.TasWavEditorPath;

            set
            {
                if (value == ConfigurationModel.TasWavEditorPath) return;

                ConfigurationModel.TasWavEditorPath = value;

                OnPropertyChanged();
            }
        }

        public bool LoadLastQuery
        {
            get => ConfigurationModel.LoadLastQuery;

            set
            {
                if (value == ConfigurationModel.LoadLastQuery) return;

                // The model is updated before the broadcast, so a callback that reads
                // ConfigurationModel.LoadLastQuery already sees the new value, which is also
                // passed as the argument.
                ConfigurationModel.LoadLastQuery = value;

                ApplicationCallback.CallDelegates("LoadLastQuery", value);

                OnPropertyChanged();
            }
        }

        public bool IsLeftMenuExpanded
        {
            get => ConfigurationModel.IsLeftMenuExpanded;

            set
            {
                if (value == ConfigurationModel.IsLeftMenuExpanded) return;

                ConfigurationModel.IsLeftMenuExpanded = value;

                OnPropertyChanged();
            }
        }

        public bool IsRightMenuExpanded
        {
            get => ConfigurationModel.IsRightMenuExpanded;

            set
            {
                if (value == ConfigurationModel.IsRightMenuExpanded) return;

                ConfigurationModel.IsRightMenuExpanded = value;

                OnPropertyChanged();
            }
        }

        public bool ShowClassification
        {
            get => ConfigurationModel.ShowClassification;

            set
            {
                if (value == ConfigurationModel.ShowClassification) return;

                ConfigurationModel.ShowClassification = value;

                // The broadcast carries no payload (null), so listeners have to read the new state
                // from the configuration themselves; it fires only on an actual change because of
                // the early return above.
                ApplicationCallback.CallDelegates("SensitivityClassificationChanged", null);

                OnPropertyChanged();
            }
        }

        public string Classification
        {
            get => ConfigurationModel.Classification;

            set
            {
                if (value == ConfigurationModel.Classification) return;

                ConfigurationModel.Classification = value;

                OnPropertyChanged();
            }
        }

        public string ClassificationAddText
        {
            get => ConfigurationModel.ClassificationAddText;

            set
            {
                if (value == ConfigurationModel.ClassificationAddText) return;

                ConfigurationModel.ClassificationAddText = value;

                OnPropertyChanged();
            }
        }

        public bool AutomaticChangePersistence
        {
            get => ConfigurationModel.AutomaticChangePersistence;

            set
            {
                if (value == ConfigurationModel.AutomaticChangePersistence) return;

                ConfigurationModel.AutomaticChangePersistence = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backed by a local field rather than the model, so it is not persisted; ToggleMenuCommand
        /// flips it.
        /// </summary>
        public bool IsMenuExpanded
        {
            get => isMenuExpanded;

            set
            {
                if (value == isMenuExpanded) return;

                isMenuExpanded = value;

                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => isEnabled;

            set
            {
                if (value == isEnabled) return;

                isEnabled = value;

                OnPropertyChanged();
            }
        }

        public bool ShowDashboard
        {
            get => showDashboard;

            set
            {
                if (value == showDashboard) return;

                showDashboard = value;
                // The new value is broadcast before PropertyChanged, so application listeners
                // react first; setting the same value twice triggers neither.
                ApplicationCallback.CallDelegates("ShowDashboard", value);
                OnPropertyChanged();
            }
        }

        #region Commands ----------------------------------

        /// <summary>
        /// Created lazily on first access and cached in _saveCommand, so bindings share one
        /// instance; it has no can-execute condition and always serializes the whole model.
        /// </summary>
        public ICommand SaveCommand =>
            _saveCommand ?? (_saveCommand = new RelayCommand(param =>
                                                                 {
                                                                     ConfigurationModel.Serialize();
                                                                 }));

        public ICommand ToggleMenuCommand =>
            _toggleMenuCommand ?? (_toggleMenuCommand = new RelayCommand(param =>
                                                                             {
                                                                                 ToggleMenu();
                                                                             }));

        public ICommand EditCommand =>
            _editCommand ?? (_editCommand = new RelayCommand(param =>
                                                                 {
                                                                     EnableEdit();
                                                                 }));

        /// <summary>
        /// The second lambda is the can-execute predicate, so the command is disabled while
        /// IsEnabled is false, for example before EditCommand has run.
        /// </summary>
        public ICommand ReconfigureCommand =>
            _reconfigureCommand ?? (_reconfigureCommand = new RelayCommand(param => { Reconfigure(); },
                                                                           param => { return IsEnabled; }));

        #endregion

        /// <summary>
        /// Sends a parameterless "Reconfigure" broadcast; what happens next is up to whatever
        /// delegates are registered under that name.
        /// </summary>
        private void Reconfigure()
        {
            ApplicationCallback.CallDelegates("Reconfigure", null);
        }

        private void EnableEdit()
        {
            // The guard only avoids a redundant set; the IsEnabled setter already ignores equal
            // values, so this is one-way: it enables editing and never disables it.
            if (!IsEnabled) IsEnabled = true;
        }

        // Toggle the menu
        private void ToggleMenu()
        {
            // Going through the property rather than the field keeps the PropertyChanged
            // notification, so the bound menu updates on each toggle.
            IsMenuExpanded = !IsMenuExpanded;
        }
    }
}
