/*
 * Hosts a WinForms ReportViewer inside this WPF control and fills it from whatever view model is
 * the DataContext. The view model is reached only through small interfaces that are cast on
 * demand. On Loaded the view hands ShowReport to the view model's UpdateReportCommand, and shows
 * the report at once if the command already says its data is ready. ShowReport loads the local
 * report definition, binds the reject message and single value lists, sets parameters from the
 * ReportEnvironment and the stored zoom, then refreshes. Zoom changes made in the viewer flow back
 * to the view model, so the next ShowReport restores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using WinFormsReport = Microsoft.Reporting.WinForms.ReportViewer;

using Quavoria.UP.Reporting.WPF.Tools;
using Quavoria.Project;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;

using System.Globalization;
using System.Threading;

using Quavoria.UP.Reporting.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.AllSvValues
{
    /// <summary>
    /// Interaction logic for AllSvValuesView.xaml
    /// </summary>
    public partial class AllSvValuesView : UserControl
    {
        #region fields
        /// <summary>
        /// Set at the end of the first Loaded pass, so a later Loaded neither shows the report
        /// again on its own nor changes the container's visibility.
        /// </summary>
        private bool _isReportViewerInitialized;
        /// <summary>
        /// Mirrors ReportEnvironment.ExampleReport from the last ShowReport; while it is true the
        /// container stays hidden.
        /// </summary>
        private bool _isExampleReport;
        private WinFormsReport _reportViewer;
        #endregion // fields
        public AllSvValuesView()
        {
            InitializeComponent();

            // In the designer there is no view model and no report runtime, so the viewer is not
            // created.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _isReportViewerInitialized = false;
            this._reportViewer = new WinFormsReport();
            // Hidden until a report with real data has been rendered, so an empty viewer or an
            // example report is not seen.
            this._reportContainer.Visibility = Visibility.Hidden;
            this._reportContainer.Child = this._reportViewer;
            this._reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._reportViewer.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;
            // Each zoom change in the viewer is pushed to the view model, so later ShowReport
            // calls keep the user's zoom.
            this._reportViewer.ZoomChange += _reportViewer_ZoomChange;

            // The view model is only known once the control is loaded and DataContext is set, so
            // the command is connected then.
            this.Loaded += this.ConnectUpdateCommandToViewmodel;
        }

        private void _reportViewer_ZoomChange(object sender, Microsoft.Reporting.WinForms.ZoomChangeEventArgs e)
        {
            // DataContext must implement IZoomChanged, or the cast throws. The WinForms zoom mode
            // is converted to ZoomSetting by its underlying value, so both enums must keep
            // matching numbers.
            IZoomChanged zoomChanged = (IZoomChanged)this.DataContext;
            zoomChanged.TriggerZoomChanged(new ZoomSettings((ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            IUpdateReportCommand viewmodel = (IUpdateReportCommand)this.DataContext;
            UpdateReportCommand updateReportCommand = viewmodel.GetUpdateReportCommand;

            // From now on the command can call ShowReport whenever the view model has new data.
            updateReportCommand.SetReportViewEntry = new UpdateReportCommand.OnUpdateReport(this.ShowReport);

            // The view model may mark its data ready before the view loads; in that case the
            // report is shown here, on the first load only.
            if (updateReportCommand.ReportDataReady &
                !this._isReportViewerInitialized)
            {
                ShowReport();
            }

            // After the first load the container becomes visible unless the last ShowReport found
            // an example report; later loads leave visibility to ShowReport.
            if (!this._isReportViewerInitialized && ! this._isExampleReport)
            {
                this._reportContainer.Visibility = Visibility.Visible;
            }

            this._isReportViewerInitialized = true;
        }


        /// <summary>
        /// Counts consecutive retries of ShowReport after an exception.
        /// </summary>
        private int loop = 0;
        private void ShowReport()
        {
            try
            {
                this._reportViewer.LocalReport.ReportPath = "Reports/AllSvValues/AllSvValues.rdlc";

                ProcessReport ReportProcessor = new ProcessReport(this._reportViewer.LocalReport);
                ReportProcessor.Localize();
                ReportProcessor.UpdateReport();

                m_uiCultureInfo = Thread.CurrentThread.CurrentUICulture;
                // Cleared first because ShowReport runs again on every update, and a second call
                // would otherwise add sources with the same names again.
                this._reportViewer.LocalReport.DataSources.Clear();
                AddDataSource("RejectMessageOds_Record", ((IGetRejectMessagesOds)this.DataContext).GetRejectMessageOds());
                AddDataSource("SValue_Record", ((IGetSValue_Record)this.DataContext).GetSValue_Record());

                // Hyperlinks must be enabled for the Hyperlink event to fire, and external images
                // must be enabled for the logo parameters to load, which can be file URLs as in
                // the example data.
                this._reportViewer.LocalReport.EnableHyperlinks = true;
                this._reportViewer.LocalReport.EnableExternalImages = true;
                this._reportViewer.Hyperlink += _reportViewer_Hyperlink;

                ReportEnvironment reportEnviroment = ((IGetReportEnvironment)this.DataContext).GetReportEnvironment();

                // SubTitle example: an example report with SubtitleInfo "SN4711" gives "Example
                // report for " plus the localized serial number label plus ": SN4711"; a real
                // report has no prefix. ExampleReport is passed as "True" or "False".
                List<Microsoft.Reporting.WinForms.ReportParameter> reportParameters = new List<Microsoft.Reporting.WinForms.ReportParameter>()
                {
                    new Microsoft.Reporting.WinForms.ReportParameter("Title", reportEnviroment.LineName + " " + LangResource.RepLangResource.ProductionStatistics),
                    new Microsoft.Reporting.WinForms.ReportParameter("SubTitle", (reportEnviroment.ExampleReport ? "Example report for " : "") + LangResource.RepLangResource.General_SerialNumber + ": "+ reportEnviroment.SubtitleInfo),
                    new Microsoft.Reporting.WinForms.ReportParameter("HostUrl", "localhost"),
                    new Microsoft.Reporting.WinForms.ReportParameter("Locale", Thread.CurrentThread.CurrentUICulture.ToString()),
                    new Microsoft.Reporting.WinForms.ReportParameter("CustomerReportLogo", reportEnviroment.CustomerReportLogo),
                    new Microsoft.Reporting.WinForms.ReportParameter("QuavoriaReportLogo", reportEnviroment.QuavoriaReportLogo),
                    new Microsoft.Reporting.WinForms.ReportParameter("ExampleReport", reportEnviroment.ExampleReport.ToString()),
                };

                // The Classification parameter is passed only when the classification is to be
                // shown.
                if (reportEnviroment.ShowClassification)
                {
                    reportParameters.Add(new Microsoft.Reporting.WinForms.ReportParameter("Classification", reportEnviroment.Classification));
                }

                ZoomSettings zoomSettings = ((IGetZoomSettings)this.DataContext).GetZoomSettings();
                this._reportViewer.ZoomMode = (Microsoft.Reporting.WinForms.ZoomMode)zoomSettings.ZoomMode;
                // A percent of 0, as in the view model's initial zoom settings, applies only the
                // mode and keeps the viewer's current percent.
                if (zoomSettings.ZoomPercent > 0)
                {
                    this._reportViewer.ZoomPercent = zoomSettings.ZoomPercent;
                }

                // Parameters are set before RefreshReport so that the render uses them.
                this._reportViewer.LocalReport.SetParameters(reportParameters);

                this._reportViewer.RefreshReport();

                // Example data is rendered but kept hidden; real data makes the container visible.
                if (reportEnviroment.ExampleReport)
                {
                    _isExampleReport = true;
                    this._reportContainer.Visibility = Visibility.Hidden;
                }
                else
                {
                    _isExampleReport = false;
                    this._reportContainer.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // Each failure while loop is 0, 1 or 2 raises it and calls ShowReport again. The
                // failure that finds it at 3 resets it and shows ex.Message to the user instead of
                // retrying.
                if (loop <= 2)
                {
                    loop++;
                    ShowReport();
                }
                else
                {
                    loop = 0;
                    Quavoria.Project.UiMessage.Display(Quavoria.UP.Base.LangResources.LangResource.ReportViewer_ReportGenerationError,
                        ex.Message, Quavoria.Project.UiMessage.eType.Error);
                }
            }
        }

        /// <summary>
        /// Wraps one list as a named data source of the local report; the name must match a dataset
        /// name in the report definition.
        /// </summary>
        private void AddDataSource(string name, object dataSource)
        {
            Microsoft.Reporting.WinForms.ReportDataSource reportDataSource = new Microsoft.Reporting.WinForms.ReportDataSource();
            reportDataSource.Name = name;
            reportDataSource.Value = dataSource;
            this._reportViewer.LocalReport.DataSources.Add(reportDataSource);
        }

        private void _reportViewer_Hyperlink(object sender, Microsoft.Reporting.WinForms.HyperlinkEventArgs e)
        {
            // The link text becomes a ViewCommand, which goes to the view model unless another
            // handler has already cancelled the event. Cancel is then always set, so the viewer
            // never navigates to the link itself.
            ViewCommand cmd = UtilityTools.GetViewCommand(e.Hyperlink);
            if (!e.Cancel)
            {
                ((IProcessViewCommand)this.DataContext).ProcessViewCommand(cmd);
            }
            e.Cancel = true;
        }

        #region Per-Language
        private CultureInfo m_uiCultureInfo = Thread.CurrentThread.CurrentUICulture;

        #endregion // Per-Language
    }
}
