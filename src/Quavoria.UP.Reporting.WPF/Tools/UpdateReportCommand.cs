namespace Quavoria.UP.Reporting.WPF.Tools {
    /// <summary>
    /// Lets the view model trigger a render in the view, which registers its callback when loaded.
    /// </summary>
    public class UpdateReportCommand {
        /// <summary>
        /// Delegate we will register so that the view can stop output of the report
        /// until the data arrives
        /// </summary>
        protected OnUpdateReport _updateReportViewEntry;

        public delegate void OnUpdateReport();

        public UpdateReportCommand() {
            _updateReportViewEntry = null;
            ReportDataReady = false;
        }

        public OnUpdateReport SetReportViewEntry {
            set {
                _updateReportViewEntry = value;
            }
        }

        /// <summary>
        /// When true as the view loads, the report is rendered at once instead of waiting for
        /// UpdateReport.
        /// </summary>
        public bool ReportDataReady { get; set; }

        /// <summary>
        /// Trigger the callback to activate the view
        /// </summary>
        public void UpdateReport() {
            // Does nothing until a callback has been registered.
            _updateReportViewEntry?.Invoke();
        }
    }
}
