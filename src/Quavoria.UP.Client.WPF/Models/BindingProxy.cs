using System.Windows;

namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// Carries a DataContext as a resource to elements outside the visual tree, such as DataGrid
    /// columns and their headers, which bind through Source = proxy and a path starting at Data.
    /// </summary>
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
