using System.Windows;

namespace Quavoria.UP.Client.WPF.Windows
{
    /// <summary>
    /// Floating window for a tab popped out of the tab strip; it shows its DataContext, the tab's
    /// view model, through the view the application's data templates assign to it.
    /// </summary>
    public partial class ViewModelHost : Window
    {
        public ViewModelHost()
        {
            InitializeComponent();
        }
    }
}
