using System;
using System.Windows;
using Quavoria.UP.Mvvm.WPF.ViewModel;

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

            // Pop-in closes the window, and closing the window pops the tab in. The handler is
            // removed first, so the pop-in run from Closed does not close the window again.
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is WorkspaceViewModel workspace)
                    workspace.RequestPopIn += Workspace_RequestPopIn;
            };
            Closed += (sender, e) =>
            {
                if (DataContext is WorkspaceViewModel workspace)
                {
                    workspace.RequestPopIn -= Workspace_RequestPopIn;
                    workspace.PopInCommand.Execute(null);
                }
            };
        }

        private void Workspace_RequestPopIn(object sender, EventArgs e)
        {
            Close();
        }
    }
}
