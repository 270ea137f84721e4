/*
 * Code-behind for a user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quavoria.UP.Mvvm.WPF.View
{
    /// <summary>
    /// Interaction logic for DocAndExpandableView.xaml
    /// </summary>
    public partial class DockAndExpandableView : UserControl
    {
        public DockAndExpandableView()
        {
            InitializeComponent();
        }
    }
}
