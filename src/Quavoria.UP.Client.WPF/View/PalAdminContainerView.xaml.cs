using Quavoria.UP.Client.WPF.Models;
using System.Windows.Controls;

namespace Quavoria.UP.Client.WPF.View
{
	////////////////////////////////////////////////////////////////////////////////
	public partial class PalAdminContainerView : UserControl
	{
		public PalAdminContainerView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Replaces each generated column with one built from the DataTable column of the same
		/// name. The proxy of the grid's own table template carries its SimpleDataTableViewModel.
		/// </summary>
		private void DataGrid_AutoGeneratingColumn
			(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			if (sender is DataGrid dataGrid && dataGrid.ItemsSource is System.Data.DataView view)
			{
				e.Column =
					Visuals.GetDataGridColumn2(
						view.Table.Columns[e.PropertyName],
						dataGrid.TryFindResource("proxy") as BindingProxy);
			}
		}
	}
}
