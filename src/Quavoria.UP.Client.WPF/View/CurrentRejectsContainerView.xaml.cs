using System.Windows.Controls;

namespace Quavoria.UP.Client.WPF.View
{
	////////////////////////////////////////////////////////////////////////////////
	public partial class CurrentRejectsContainerView : UserControl
	{
		public CurrentRejectsContainerView()
		{
			InitializeComponent();
		}

		private void DataGrid_AutoGeneratingColumn
			(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			// Hides the Line column; the generated header is the property name, matched
			// case-sensitively.
			if(e.Column.Header.ToString() == "Line")
			{
				e.Cancel = true;
			}
		}
	}
}
