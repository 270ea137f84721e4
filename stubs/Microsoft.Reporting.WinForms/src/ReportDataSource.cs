// Stand-in for ReportDataSource of the ReportViewer package (not served here): a named data set
// value, as the Quavoria.UP.Reporting.WPF views give it to LocalReport.DataSources.
namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSource
    {
        public ReportDataSource()
        {
        }

        public ReportDataSource(string name, object dataSourceValue)
        {
            this.Name = name;
            this.Value = dataSourceValue;
        }

        /// <summary>
        /// The name of the data set in the report definition.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The rows, e.g. a list of records.
        /// </summary>
        public object Value { get; set; }
    }
}
