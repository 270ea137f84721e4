// Stand-in for the WinForms ReportViewer control of the ReportViewer package (not served here),
// written from the Quavoria.UP.Reporting.WPF views that host it. It holds its LocalReport and zoom; it renders nothing and
// has no zoom control, so no user changes the zoom or clicks a link and neither ZoomChange nor
// Hyperlink is ever raised.
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// The control a view hosts to show a local report.
    /// </summary>
    public class ReportViewer : UserControl
    {
        #region Fields

        private readonly LocalReport localReport = new LocalReport();
        private ZoomMode zoomMode = ZoomMode.Percent;
        private int zoomPercent = 100;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// The report definition, data sources and parameters to show.
        /// </summary>
        public LocalReport LocalReport
        {
            get { return this.localReport; }
        }

        /// <summary>
        /// Set by code without raising ZoomChange, as on the control it stands in for.
        /// </summary>
        public ZoomMode ZoomMode
        {
            get { return this.zoomMode; }
            set { this.zoomMode = value; }
        }

        /// <summary>
        /// Set by code without raising ZoomChange, as on the control it stands in for.
        /// </summary>
        public int ZoomPercent
        {
            get { return this.zoomPercent; }
            set { this.zoomPercent = value; }
        }

        #endregion // Properties

        #region Events

        /// <summary>
        /// Raised when the user changes the zoom of the rendered report.
        /// </summary>
        public event ZoomChangedEventHandler ZoomChange;

        /// <summary>
        /// Raised by a click on a link of the rendered report.
        /// </summary>
        public event HyperlinkEventHandler Hyperlink;

        #endregion // Events

        #region Methods

        /// <summary>
        /// Would render the LocalReport as it stands; the stand-in keeps it as it is.
        /// </summary>
        public void RefreshReport()
        {
        }

        /// <summary>
        /// Would blank the rendered page; the stand-in has none. The LocalReport is kept.
        /// </summary>
        public void Clear()
        {
        }

        #endregion // Methods
    }
}
