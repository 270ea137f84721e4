using Quavoria.UP.Client.App.ViewModels;
using Quavoria.UP.Client.WPF.Models;
using System.ComponentModel;
using System.Windows;

namespace Quavoria.UP.Client.App
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

        /// <summary>
        /// The view model checks for the features window once the window is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.IsLoaded = true;
        }

        /// <summary>
        /// The view model stores its state on closing and may keep the window open through
        /// CloseWindow; the window size is kept for the next start.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ViewModel.CloseCommand.Execute(null);
            e.Cancel = !ViewModel.CloseWindow;

            Properties.Settings.Default.Width = ActualWidth;
            Properties.Settings.Default.Height = ActualHeight;
            Properties.Settings.Default.Save();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Files dropped from the explorer go to the view model of the element they were dropped
        /// on.
        /// </summary>
        private void File_Drop(object sender, DragEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is IFileDragDropTarget target && e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                target.OnFileDrop(files);
            }
        }
    }
}
