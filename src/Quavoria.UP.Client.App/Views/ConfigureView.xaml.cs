using Quavoria.UP.Client.App.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Quavoria.UP.Client.App.Views
{
    public partial class ConfigureView : UserControl
    {
        public ConfigureView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A PasswordBox has no bindable text; each change is handed to the view model, which
        /// mirrors it into the user's secure password.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is ConfigureViewModel configureViewModel)
            {
                configureViewModel.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
