/*
 * Code-behind for the test result count container view; it only loads the XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
namespace Quavoria.UP.Client.WPF.View
{
    /// <summary>
    /// Interaction logic for TestResultCountContainerView.xaml
    /// </summary>
    public partial class TestResultCountContainerView : UserControl
    {
        public TestResultCountContainerView()
        {
            InitializeComponent();
        }
    }
}
