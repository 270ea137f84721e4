/*
 * Code-behind for a WPF user control whose constructor only loads the control's markup.
 */
using System.Windows.Controls;

namespace Quavoria.UP.Client.WPF.View
{
	////////////////////////////////////////////////////////////////////////////////
	public partial class AllSingleValuesContainerView : UserControl
	{
		public AllSingleValuesContainerView()
		{
			InitializeComponent();
		}
	}
}
