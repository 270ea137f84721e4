// Stand-in for Report and LocalReport of the ReportViewer package (not served here), written from
// the Quavoria.UP.Reporting.WPF views and ProcessReport: they hold the report definition, data sources and parameters
// they are given. Nothing processes them, so SubreportProcessing is never raised.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// A report with its parameters.
    /// </summary>
    public abstract class Report
    {
        private readonly Dictionary<string, ReportParameter> parameters = new Dictionary<string, ReportParameter>();

        /// <summary>
        /// A parameter set again under the same name replaces the earlier one.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            foreach (ReportParameter parameter in parameters)
            {
                this.parameters[parameter.Name] = parameter;
            }
        }
    }

    /// <summary>
    /// A report whose definition is an RDLC file, an embedded resource or a definition loaded from
    /// a reader.
    /// </summary>
    public class LocalReport : Report
    {
        private readonly List<ReportDataSource> dataSources = new List<ReportDataSource>();
        private readonly Dictionary<string, string> subreportDefinitions = new Dictionary<string, string>();
        private string reportDefinition;

        /// <summary>
        /// Path of the RDLC file, relative to the application folder; empty when none is set.
        /// </summary>
        public string ReportPath { get; set; } = string.Empty;

        public string ReportEmbeddedResource { get; set; }

        public bool EnableHyperlinks { get; set; }

        public bool EnableExternalImages { get; set; }

        /// <summary>
        /// The data sets of the report, matched to the definition by name.
        /// </summary>
        public IList<ReportDataSource> DataSources
        {
            get { return this.dataSources; }
        }

        /// <summary>
        /// Raised for each subreport instance while the report is processed.
        /// </summary>
        public event EventHandler<SubreportProcessingEventArgs> SubreportProcessing;

        /// <summary>
        /// Keeps the RDLC text read from the reader as the report definition.
        /// </summary>
        public void LoadReportDefinition(TextReader report)
        {
            this.reportDefinition = report.ReadToEnd();
        }

        /// <summary>
        /// Keeps the RDLC text of the subreport under its name; the stream is left open.
        /// </summary>
        public void LoadSubreportDefinition(string reportName, Stream report)
        {
            this.subreportDefinitions[reportName] = new StreamReader(report).ReadToEnd();
        }
    }
}
