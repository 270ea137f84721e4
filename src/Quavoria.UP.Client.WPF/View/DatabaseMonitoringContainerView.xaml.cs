using System.Windows.Controls;

namespace Quavoria.UP.Client.WPF.View
{
	////////////////////////////////////////////////////////////////////////////////
	public partial class DatabaseMonitoringContainerView : UserControl
	{
		public DatabaseMonitoringContainerView()
		{
			InitializeComponent();
		}

		private void DataGrid_AutoGeneratingColumn
			(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			// Hides the Server column; the generated header is the property name, matched
			// case-sensitively.
			if (e.Column.Header.ToString() == "Server")
			{
				e.Cancel = true;
			}
		}
	}
}
