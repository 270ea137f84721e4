namespace Quavoria.UP.Reporting.WPF.Tools {
    /// <summary>
    /// Same pattern as UpdateReportCommand, for clearing the report from the view model.
    /// </summary>
    public class ClearReportCommand {
        /// <summary>
        /// Delegate we will register so that the view can clear the report or leave it unchanged
        /// </summary>
        protected OnClearReport _clearReportViewEntry;

        public delegate void OnClearReport();

        public ClearReportCommand() {
            _clearReportViewEntry = null;
            ClearReportData = false;
        }

        public OnClearReport SetReportViewEntry {
            set {
                _clearReportViewEntry = value;
            }
        }

        public bool ClearReportData { get; set; }

        /// <summary>
        /// Trigger the callback to activate the view
        /// </summary>
        public void ClearReport() {
            // Does nothing until a callback has been registered.
            _clearReportViewEntry?.Invoke();
        }
    }
}
