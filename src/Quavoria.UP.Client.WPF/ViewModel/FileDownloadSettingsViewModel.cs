using Quavoria.UP.Client.WPF.DataViewModels.General;
using Quavoria.UP.Client.WebApi;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    /// <summary>
    /// Represents a ViewModel for file download settings, providing properties and commands for managing
    /// average archives and download options.
    /// </summary>
    public class FileDownloadSettingsViewModel : ViewModelBase
    {
        #region Public Fields

        /// <summary>
        /// Gets a reference to the underlying FileDownloadSettings instance.
        /// </summary>
        public readonly FileDownloadSettings DownloadSettings;

        #endregion Public Fields

        #region Private Fields

        private RelayCommand _toggleMenuCommand;
        private RelayCommand _addCommand;
        private RelayCommand _removeCommand;
        private RelayCommand _editCommand;

        private AverageArchiveViewModel selectedArchive;

        private bool isMenuExpanded;
        private bool isEnabled;
        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the currently selected average archive view model.
        /// </summary>
        public AverageArchiveViewModel SelectedArchive
        {
            get { return selectedArchive; }
            set
            {
                if (value == selectedArchive) { return; }
                selectedArchive = value;
                OnPropertyChanged(nameof(SelectedArchive), false);
            }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// A constructor for the FileDownloadSettingsViewModel class that takes a FileDownloadSettings object as a 
        /// parameter, initializes the DownloadSettings(FileDwonloadSettings object) 
        /// and AverageArchives(AverageArchiveViewModelCollection object) 
        /// </summary>
        /// <param name="downloadSettings"></param>
        public FileDownloadSettingsViewModel(FileDownloadSettings downloadSettings)
        {
            // The settings object is wrapped, not copied; every property writes straight through
            // to it.
            DownloadSettings = downloadSettings;
            // Throws NullReferenceException when downloadSettings is null.
            AverageArchives = new AverageArchiveViewModelCollection(DownloadSettings.AverageArchives);
        }

        #endregion Public Constructors

        #region Pubilc Properties

        /// <summary>
        /// Gets or sets the download location of files from the remote server.
        /// </summary>
        public string DownloadLocation
        {
            get => DownloadSettings.DownloadLocation;
            set
            {
                if (value == DownloadSettings.DownloadLocation) { return; }
                DownloadSettings.DownloadLocation = value;
                OnPropertyChanged(nameof(DownloadLocation), false);
            }
        }

        /// <summary>
        /// Gets or sets the location where downloaded WAV files are saved locally.
        /// </summary>
        public string DownloadedWavLocation
        {
            get => DownloadSettings.DownloadedWavLocation;
            set
            {
                if (value == DownloadSettings.DownloadedWavLocation) { return; }
                DownloadSettings.DownloadedWavLocation = value;
                OnPropertyChanged(nameof(DownloadedWavLocation), false);
            }
        }

        /// <summary>
        /// Gets or sets the location where downloaded archive files are saved locally.
        /// </summary>
        public string DownloadedArchiveLocation
        {
            get => DownloadSettings.DownloadedArchiveLocation;
            set
            {
                if (value == DownloadSettings.DownloadedArchiveLocation) { return; }
                DownloadSettings.DownloadedArchiveLocation = value;
                OnPropertyChanged(nameof(DownloadedArchiveLocation), false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the downloaded file should be opened automatically.
        /// </summary>
        public bool OpenDownloadedFile
        {
            get => DownloadSettings.OpenDownloadedFile;
            set
            {
                if (value == DownloadSettings.OpenDownloadedFile) { return; }
                DownloadSettings.OpenDownloadedFile = value;
                OnPropertyChanged(nameof(OpenDownloadedFile), false);
            }
        }

        /// <summary>
        /// Gets a collection of average archives.
        /// </summary>
        public AverageArchiveViewModelCollection AverageArchives { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating whether the menu is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the menu is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsMenuExpanded
        {
            get { return isMenuExpanded; }
            set
            {
                if (value == isMenuExpanded) { return; }
                isMenuExpanded = value;
                OnPropertyChanged(nameof(IsMenuExpanded), false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (value == isEnabled) { return; }
                isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled), false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can remove archive.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can remove archive; otherwise, <c>false</c>.
        /// </value>
        public bool CanRemoveArchive
        {
            get
            {
                // Removal is only allowed while an archive is selected.
                if (this.SelectedArchive != null)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the command that toggles the visibility of the menu.
        /// </summary>
        public ICommand ToggleMenuCommand
        {
            get
            {
                return _toggleMenuCommand ?? (_toggleMenuCommand =
                    new RelayCommand(param => this.ToggleMenu()));
            }
        }

        /// <summary>
        /// Gets the command that adds a new average archive to the list of archives.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                return _addCommand ?? (_addCommand =
                    new RelayCommand(param => this.AddAverageArchive()));
            }
        }

        /// <summary>
        /// Gets the command associated with removing an average archive object.
        /// </summary>
        public ICommand RemoveCommand
        {
            get
            {
                // RelayCommand re-evaluates CanRemoveArchive only when WPF re-queries commands,
                // since SelectedArchive raises no CanExecute change itself.
                return _removeCommand ?? (_removeCommand =
                    new RelayCommand(param => this.RemoveAverageArchive(), param => CanRemoveArchive));
            }
        }

        /// <summary>
        /// Gets the command that enables editing.
        /// </summary>
        public ICommand EditCommand
        {
            get
            {
                // Editing is one-way here; nothing in this class sets IsEnabled back to false.
                return _editCommand ?? (_editCommand = new RelayCommand(param => EnableEdit()));
            }
        }

        #endregion Pubilc Properties

        #region Private Method

        /// <summary>
        /// Enables editing if it is not already enabled.
        /// </summary>
        private void EnableEdit()
        {
            if (!IsEnabled) { IsEnabled = true; }
        }

        /// <summary>
        /// Toggles the visibility of the menu.
        /// </summary>
        private void ToggleMenu()
        {
            this.IsMenuExpanded = !IsMenuExpanded;
        }

        /// <summary>
        /// Adds a new AverageArchive to the AverageArchives collection.
        /// </summary>
        private void AddAverageArchive()
        {
            // New archives start with default AverageArchive values.
            this.AverageArchives.Add(new AverageArchiveViewModel(new Base.FileDownload.AverageArchive()));
        }

        /// <summary>
        /// Removes the selected average archive from the collection.
        /// </summary>
        private void RemoveAverageArchive()
        {
            // Remove leaves SelectedArchive pointing at the removed item; the view binding is
            // expected to clear it.
            this.AverageArchives.Remove(this.SelectedArchive);
        }

        #endregion Private Method

    }
}
