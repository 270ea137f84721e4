/*
 * Wraps stored average-archive settings so the UI can bind to them and edit them.
 * AverageArchiveViewModel passes Name, Active, DaysToInclude and NrAveragesToLoad straight through
 * to the wrapped AverageArchive, so edits change that model object.
 * AverageArchiveViewModelCollection builds one wrapper per archive in an AverageArchiveCollection.
 * It keeps its bindable Archives list and the model's Archives list in step on Add and Remove.
 * Selection and enabled state exist only on the wrappers and are never written to the models.
 */
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class AverageArchiveViewModel : ViewModelBase
    {
        /// <summary>
        /// Public so the collection can reach the wrapped model when it adds it to the backing
        /// collection or removes it from there.
        /// </summary>
        public readonly AverageArchive _averageArchive;
        private bool isSelected;
        private bool isEnabled;

        public AverageArchiveViewModel(AverageArchive averageArchive)
        {
            _averageArchive = averageArchive;
        }

        public string Name
        {
            get => _averageArchive.Name;
            set
            {
                // Returning early on an equal value means no change notification fires when
                // nothing changed. The other setters in this file follow the same rule.
                if (value == _averageArchive.Name) return;
                _averageArchive.Name = value;
                OnPropertyChanged();
            }
        }

        public bool Active
        {
            get => _averageArchive.Active;
            set
            {
                if (value == _averageArchive.Active) return;
                _averageArchive.Active = value;
                OnPropertyChanged();
            }
        }

        public int DaysToInclude
        {
            get => _averageArchive.DaysToInclude;
            set
            {
                if (value == _averageArchive.DaysToInclude) return;
                _averageArchive.DaysToInclude = value;
                OnPropertyChanged();
            }
        }

        public int NrAveragesToLoad
        {
            get => _averageArchive.NrAveragesToLoad;
            set
            {
                if (value == _averageArchive.NrAveragesToLoad) return;
                _averageArchive.NrAveragesToLoad = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IsSelected and IsEnabled are held only in this wrapper, so they are lost when a new
        /// wrapper is built for the same archive.
        /// </summary>
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected) return;
                isSelected = value;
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
    }

    public class AverageArchiveViewModelCollection : ViewModelBase
    {
        public ObservableCollection<AverageArchiveViewModel> Archives { get; private set; } = new();

        public readonly AverageArchiveCollection _averageArchiveCollection;
        private bool isSelected;
        private bool isEnabled;

        public AverageArchiveViewModelCollection(AverageArchiveCollection averageArchiveCollection)
        {
            _averageArchiveCollection = averageArchiveCollection;

            // The wrappers are built once, here. Archives added to the model collection later by
            // other code do not show up in Archives.
            Archives = new ObservableCollection<AverageArchiveViewModel>(averageArchiveCollection.Archives.Select(i => new AverageArchiveViewModel(i)).ToList());
        }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected) return;
                isSelected = value;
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

        public void Add(AverageArchiveViewModel averageArchiveViewModel)
        {
            // Names act as the key. Adding a wrapper named "Daily" while an entry named "Daily"
            // already exists leaves both lists unchanged.
            if (!Archives.Any(i => i.Name == averageArchiveViewModel.Name))
            {
                Archives.Add(averageArchiveViewModel);
                _averageArchiveCollection.Archives.Add(averageArchiveViewModel._averageArchive);
            }
        }

        public void Remove(AverageArchiveViewModel averageArchiveViewModel)
        {
            // The check matches by name, but the removal calls use the given wrapper and its model
            // instance. They are removed from the model list first, then from the bindable list.
            if (Archives.Any(i => i.Name == averageArchiveViewModel.Name))
            {
                _averageArchiveCollection.Archives.Remove(averageArchiveViewModel._averageArchive);
                Archives.Remove(averageArchiveViewModel);
            }
        }
    }
}
