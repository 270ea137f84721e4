using Quavoria.UP.Client.WPF.Models;
using System.Windows.Controls;

namespace Quavoria.UP.Client.WPF.View
{
	////////////////////////////////////////////////////////////////////////////////
	public partial class ResamplingParametersContainerView : UserControl
	{
		/// <summary>
		/// Static, so each new instance overwrites it and all instances share the last one created;
		/// it is null when no BindingProxy resource named "proxy" is found.
		/// </summary>
		public static BindingProxy BProxy { get; set; }
		public static System.Windows.ResourceDictionary ResourceDic { get; set; }
		public ResamplingParametersContainerView()
		{
			InitializeComponent();

			BProxy =
				this.TryFindResource("proxy") as BindingProxy;
			ResourceDic = Resources;
		}

		private void DataGrid_AutoGeneratingColumn
			(object sender, DataGridAutoGeneratingColumnEventArgs e)
		{
			string propertyName = e.PropertyName;
			if (sender is DataGrid dataGrid)
			{
				// A grid bound to anything other than a DataView keeps the column WPF generated by
				// default.
				if (dataGrid.ItemsSource is System.Data.DataView view)
				{
					e.Column =
						Visuals.GetDataGridColumn(
							view.Table.Columns[propertyName],
							BProxy);
				}
			}
		}
	}
}
