/*
 * Holds a fixed list of new-feature entries, each with a report heading, a description and the
 * version that introduced it, and exposes them filtered to one selected version. SelectedVersion
 * starts at the running application's version. Changing it raises notifications for both
 * SelectedVersion and Features, so a bound list re-reads the filtered set. VersionList names the
 * known versions, and ContainsNewFeatures checks a version against that list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    using Version = System.Version;
    using LangResources = Quavoria.UP.Client.WPF.LangResources.LangResources;

    public class FeaturesCollection : ViewModelBase
    {
        public readonly string Name;

        /// <summary>
        /// Ids run 0 to 8 in order. Entries 0 to 7 belong to version 2.2.3 and entry 8 to 2.2.4.
        /// </summary>
        private ObservableCollection<FeaturesViewModel> features = new ObservableCollection<FeaturesViewModel>
        {
            new FeaturesViewModel(0, LangResources.NewFeatures_General, LangResources.NewFeatures_NewFeaturesBox, new Version(2, 2, 3)),
            new FeaturesViewModel(1, LangResources.NavigationMain_RejectMessages, LangResources.NewFeatures_SerialLink, new Version(2, 2, 3)),
            new FeaturesViewModel(2, LangResources.NavigationMain_RejectMessages, LangResources.NewFeatures_PositionFilter, new Version(2, 2, 3)),
            new FeaturesViewModel(3, LangResources.NavigationMain_RejectMessages, LangResources.NewFeatures_ErrorColorCode, new Version(2, 2, 3)),
            new FeaturesViewModel(4, LangResources.NavigationMain_SingleValueStatistics, LangResources.NewFeatures_SerialLink, new Version(2, 2, 3)),
            new FeaturesViewModel(5, LangResources.NavigationMain_SingleValueStatistics, LangResources.NewFeatures_SVBoxplot, new Version(2, 2, 3)),
            new FeaturesViewModel(6, LangResources.NavigationMain_SingleValueStatistics, LangResources.NewFeatures_SVSerial, new Version(2, 2, 3)),
            new FeaturesViewModel(7, LangResources.NewFeatures_Filters, LangResources.NewFeatures_ValueListExclude, new Version(2, 2, 3)),
            new FeaturesViewModel(8, LangResources.NewFeatures_General, LangResources.NewFeatures_SensitivityClassification, new Version(2, 2, 4)),
        };

        /// <summary>
        /// Newest first. No entry in features carries 2.2.2, so selecting it gives an empty
        /// Features list, while ContainsNewFeatures still returns true for it.
        /// </summary>
        private ObservableCollection<Version> versionList = new ObservableCollection<Version>
        {
            new Version(2, 2, 4),
            new Version(2, 2, 3),
            new Version(2, 2, 2)
        };

        private FeaturesViewModel selectedFeature;
        /// <summary>
        /// A null value makes Features return an empty collection.
        /// </summary>
        private Version? selectedVersion = WPF.Version.WebPalVersion.This;

        public FeaturesCollection(string name)
        {
            Name = name;
        }

        public ObservableCollection<FeaturesViewModel> Features
        {
            get
            {
                // Each read builds a new collection from the matching entries, so changes to the
                // returned list do not reach features. Version compares by value: selecting 2.2.4
                // returns only the entry with id 8.
                if (SelectedVersion != null && features.Any(i => i.Version.Equals(SelectedVersion)))
                {
                    return new ObservableCollection<FeaturesViewModel>(features.Where(i => i.Version.Equals(SelectedVersion)));
                }
                else
                {
                    // Returned both when no version is selected and when the selected version has
                    // no entries.
                    return new ObservableCollection<FeaturesViewModel>();
                }
            }
        }

        public ObservableCollection<Version> VersionList => versionList;

        public FeaturesViewModel SelectedFeature
        {
            get
            {
                return selectedFeature;
            }
            set
            {
                selectedFeature = value;
                OnPropertyChanged("SelectedFeature");
            }
        }

        public Version? SelectedVersion
        {
            get
            {
                return selectedVersion;
            }
            set
            {
                selectedVersion = value;
                OnPropertyChanged("SelectedVersion");
                // Features is computed on each read, so its change must be announced by hand for
                // bindings to refresh.
                OnPropertyChanged("Features");
            }
        }

        public bool ContainsNewFeatures(Version? currentVersion)
        {
            // Contains uses Version value equality. A null currentVersion matches nothing in the
            // list and yields false.
            if (VersionList.Contains(currentVersion))
            {
                return true;
            }

            return false;
        }
    }
}
