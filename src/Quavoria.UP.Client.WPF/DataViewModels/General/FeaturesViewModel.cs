/*
 * Carries one new-feature entry as plain settable properties: an id, the report it belongs to, a
 * description and the version that introduced it. None of the properties raise change
 * notifications, and the parameterless constructor leaves the strings and Version unset.
 */
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.DataViewModels.General
{
    public class FeaturesViewModel : ViewModelBase
    {
        public int Id { get; set; }
        public string Report { get; set; }
        public string Description { get; set; }
        public System.Version Version { get; set; }

        #pragma warning disable CS8618
        public FeaturesViewModel()
        #pragma warning restore CS8618
        {
        }

        public FeaturesViewModel(int id, string report, string description, System.Version version)
        {
            Id = id;
            Report = report;
            Description = description;
            Version = version;
        }
    }
}
