// Stand-in for the zoom, hyperlink and subreport event types of the ReportViewer package (not
// served here), as the handlers in the Quavoria.UP.Reporting.WPF views read them.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// How the page is scaled; the values line up with Quavoria.UP.Base.Models.ZoomSetting.
    /// </summary>
    public enum ZoomMode
    {
        FullPage = 0,
        PageWidth = 1,
        Percent = 2
    }

    public delegate void ZoomChangedEventHandler(object sender, ZoomChangeEventArgs e);

    public class ZoomChangeEventArgs : EventArgs
    {
        public ZoomChangeEventArgs(ZoomMode zoomMode, int zoomPercent)
        {
            this.ZoomMode = zoomMode;
            this.ZoomPercent = zoomPercent;
        }

        public ZoomMode ZoomMode { get; private set; }

        public int ZoomPercent { get; private set; }
    }

    public delegate void HyperlinkEventHandler(object sender, HyperlinkEventArgs e);

    /// <summary>
    /// A handler sets Cancel so the viewer does not follow the link itself.
    /// </summary>
    public class HyperlinkEventArgs : CancelEventArgs
    {
        public HyperlinkEventArgs(string hyperlink)
        {
            this.Hyperlink = hyperlink;
        }

        public string Hyperlink { get; private set; }
    }

    /// <summary>
    /// Carries the parameters of one subreport instance; the handler adds its data sources.
    /// </summary>
    public class SubreportProcessingEventArgs : EventArgs
    {
        public SubreportProcessingEventArgs(IDictionary<string, ReportParameter> parameters)
        {
            this.Parameters = parameters;
            this.DataSources = new List<ReportDataSource>();
        }

        public IDictionary<string, ReportParameter> Parameters { get; private set; }

        public IList<ReportDataSource> DataSources { get; private set; }
    }
}
