using Quavoria.UP.Client.WPF.ViewModel;
using System.Windows;

namespace Quavoria.UP.Client.WPF.View
{
    /// <summary>
    /// Dialog window of a FavoritesBoxViewModel, where the favourites to import are ticked. It
    /// closes itself once its view model reports OK or Cancel.
    /// </summary>
    public partial class FavoritesBoxView : Window
    {
        public FavoritesBoxView()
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
