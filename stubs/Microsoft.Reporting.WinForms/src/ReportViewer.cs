// Stand-in for the WinForms ReportViewer control of the ReportViewer package (not served here),
// written from the 010 views that host it. It holds its LocalReport and zoom and raises ZoomChange;
// it renders nothing, so no link is ever clicked and Hyperlink is never raised.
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
        /// Setting another mode raises ZoomChange with it and the current percent.
        /// </summary>
        public ZoomMode ZoomMode
        {
            get { return this.zoomMode; }
            set
            {
                if (value == this.zoomMode)
                    return;

                this.zoomMode = value;
                this.OnZoomChange();
            }
        }

        /// <summary>
        /// Setting another percent raises ZoomChange with it and the current mode.
        /// </summary>
        public int ZoomPercent
        {
            get { return this.zoomPercent; }
            set
            {
                if (value == this.zoomPercent)
                    return;

                this.zoomPercent = value;
                this.OnZoomChange();
            }
        }

        #endregion // Properties

        #region Events

        public event ZoomChangedEventHandler ZoomChange;

        /// <summary>
        /// Raised by a click on a link of the rendered report.
        /// </summary>
        public event HyperlinkEventHandler Hyperlink;

        private void OnZoomChange()
        {
            ZoomChangedEventHandler handler = this.ZoomChange;
            if (handler != null)
                handler(this, new ZoomChangeEventArgs(this.zoomMode, this.zoomPercent));
        }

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
