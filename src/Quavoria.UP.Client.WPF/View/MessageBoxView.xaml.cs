using Quavoria.UP.Client.WPF.ViewModel;
using System.Windows;

namespace Quavoria.UP.Client.WPF.View
{
    /// <summary>
    /// Dialog window of a MessageBoxViewModel, opened by MessageWindowFactory. It closes itself
    /// once its view model reports OK or Cancel.
    /// </summary>
    public partial class MessageBoxView : Window
    {
        public MessageBoxView()
        {
            InitializeComponent();

            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is DialogViewModel dialog)
                    dialog.PropertyChanged += (s, args) => { if (dialog.IsOk || dialog.IsCancel) Close(); };
            };
        }
    }
}
