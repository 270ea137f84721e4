/*
 * Code-behind for the top N rejects container view; it only loads the XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Quavoria.UP.Client.WPF.View
{
    /// <summary>
    /// Interaction logic for TopNRejectsContainerView.xaml
    /// </summary>
    public partial class TopNRejectsContainerView : UserControl
    {
        public TopNRejectsContainerView()
        {
            InitializeComponent();
        }
    }
}
