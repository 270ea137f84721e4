using Quavoria.UP.Client.WPF.ViewModel;
using System.Windows;

namespace Quavoria.UP.Client.WPF.View
{
    /// <summary>
    /// Dialog window of a CommandBoxViewModel: each action of its collection is a button. It closes
    /// itself once its view model reports OK or Cancel.
    /// </summary>
    public partial class CommandBoxView : Window
    {
        public CommandBoxView()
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
