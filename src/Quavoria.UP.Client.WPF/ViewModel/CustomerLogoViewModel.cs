/*
 * Holds a logo file's display name and full path for binding, plus three status flags. The
 * single-path constructor and SetPath take Name from the file-name part of the path, so a path
 * ending in "logo.png" gives the name "logo.png".
 */
using Quavoria.UP.Mvvm.WPF.ViewModel;

namespace Quavoria.UP.Client.WPF.ViewModel
{
    public class CustomerLogoViewModel : ViewModelBase
    {
        public string Name { get; set; }
        public string Path { get; set; }

        public CustomerLogoViewModel(){}
        public CustomerLogoViewModel(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
        }

        public CustomerLogoViewModel(string name, string path)
        {
            Name = name;
            Path = path;
        }

        private bool success;
        public bool Success
        {
            get { return success; }
            // Setting Success also sets Failure to the opposite value, so the two flags always
            // change together; Processing is set on its own.
            set { success = value; Failure = !value; OnPropertyChanged("Success");}
        }
        private bool processing;
        public bool Processing
        {
            get { return processing; }
            set { processing = value; OnPropertyChanged("Processing");}
        }
        private bool failure;
        public bool Failure
        {
            get { return failure; }
            set { failure = value; OnPropertyChanged("Failure");}
        }

        public void SetPath(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            OnPropertyChanged(nameof(Name));
        }
    }
}
