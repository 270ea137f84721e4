/*
 * Hosts a WinForms ReportViewer inside a WPF control and fills a local RDLC report with shift
 * reject data from the DataContext, which is cast to one small interface per value it must supply.
 * On each Loaded event the view hands ShowReport to the DataContext's update command, so the
 * DataContext can redraw the report later. On the first Loaded event it also draws the report at
 * once if the data is already marked ready. Zoom changes and hyperlink clicks in the viewer flow
 * back to the DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using Microsoft.Reporting.WinForms;

namespace Quavoria.UP.Reporting.WPF.Reports.RejectByShift
{
    /// <summary>
    /// Interaction logic for RejectByShiftView.xaml
    /// </summary>
    public partial class RejectByShiftView : UserControl
    {
        /// <summary>
        /// False until the first Loaded event has run, so the report is drawn and the container
        /// shown at most once from Loaded, while later Loaded events only re-register the update
        /// delegate.
        /// </summary>
        private bool _isReportViewerInitialized;
        /// <summary>
        /// Set by ShowReport from ReportEnvironment.ExampleReport; while true, the first Loaded
        /// event does not make the hidden container visible.
        /// </summary>
        private bool _isExampleReport = false;
        private ReportViewer _reportViewer;
        /// <summary>
        /// Counts consecutive retries of ShowReport after exceptions; it is reset to 0 only when
        /// the error message is finally shown.
        /// </summary>
        private int loop;

        /// <summary>
        /// Constructor
        /// </summary>
        public RejectByShiftView()
        {
            InitializeComponent();
            // In the designer no viewer is created and no Loaded handler is attached, so none of
            // the DataContext casts run there.
            if (DesignerProperties.GetIsInDesignMode(this)) { return; }
            _isReportViewerInitialized = false;

            _reportViewer = new ReportViewer();
            _reportContainer.Visibility = Visibility.Collapsed;
            _reportContainer.Child = _reportViewer;
            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _reportViewer.ZoomMode = ZoomMode.PageWidth;
            // Each zoom change made in the viewer is pushed to the DataContext, which hands it
            // back through IGetZoomSettings on the next ShowReport.
            _reportViewer.ZoomChange += new ZoomChangedEventHandler(_reportViewer_ZoomChange);
            // All DataContext access waits for Loaded, and the DataContext must then implement
            // every interface this view casts it to, or the casts throw InvalidCastException.
            Loaded += ConnectUpdateCommandToViewmodel;
        }

        /// <summary>
        /// Event handler to store the zoom settings
        /// </summary>
        private void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
        {
            ((IZoomChanged)DataContext).TriggerZoomChanged(new ZoomSettings((ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        /// <summary>
        /// Connects the update command to the view model and handles the initialization of the report
        /// </summary>
        private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            UpdateReportCommand updateReportCommand = ((IUpdateReportCommand)DataContext).GetUpdateReportCommand;
            // Registers ShowReport as the callback the update command invokes, so new data can be
            // pushed to the view after loading.
            updateReportCommand.SetReportViewEntry = ShowReport;
            // Draws immediately only when data was supplied before the view loaded; otherwise the
            // first draw waits for the command to call ShowReport.
            if (updateReportCommand.ReportDataReady && !_isReportViewerInitialized) { ShowReport();  }
            // When ShowReport did not run, _isExampleReport is still false and the empty viewer is
            // shown; after an example report the container stays hidden.
            if (!_isReportViewerInitialized && !_isExampleReport) { _reportContainer.Visibility = Visibility.Visible; }
            _isReportViewerInitialized = true;                
        }

        /// <summary>
        /// Shows the report on the _reportViewer
        /// </summary>
        void ShowReport()
        {
            try
            {
                // Every call reloads the report definition from this relative path and runs it
                // through ProcessReport before any data is bound.
                _reportViewer.LocalReport.ReportPath = @"Reports/RejectByShift/RejectByShift.rdlc";
                ProcessReport processReport = new ProcessReport(_reportViewer.LocalReport);
                processReport.Localize();
                processReport.UpdateReport();

                // Clearing first keeps repeated calls from adding a second source under the same
                // name; each name below must match a dataset name in the RDLC.
                _reportViewer.LocalReport.DataSources.Clear();

                AddDataSource("StatusMessageSv", ((IGetStatusMessageSv)DataContext).GetStatusMessageSv());
                AddDataSource("ResultCountOverviewOds_Record", ((IGetResultCountOverviewOds)DataContext).GetResultCountOverviewOds().TranslatedList());
                AddDataSource("FilterDocOds_Record", ((IGetFilterDocOds)DataContext).GetFilterDocOds().TranslatedList());
                AddDataSource("TbRejectSv_Record", ((IGetTbRejectSv)DataContext).GetTbRejectSv());

                _reportViewer.LocalReport.EnableHyperlinks = true;
                _reportViewer.LocalReport.EnableExternalImages = true;
                _reportViewer.Hyperlink += new HyperlinkEventHandler(_reportViewer_Hyperlink);

                // Set Parameters
                ReportEnvironment reportEnvironment = ((IGetReportEnvironment)DataContext).GetReportEnvironment();
                // With ExampleReport true and SubtitleInfo "Last 100", SubTitle becomes "Example
                // report for " followed by RepShiftRejects and ": Last 100".
                var reportParameters = new System.Collections.Generic.List<ReportParameter>
                {
                    new ReportParameter("Title", $"{reportEnvironment.LineName} {RepLangResource.ProductionStatistics}"),
                    new ReportParameter("SubTitle", $"{(reportEnvironment.ExampleReport? "Example report for " : "")}{RepLangResource.RepShiftRejects}: {reportEnvironment.SubtitleInfo}"),
                    new ReportParameter("HostUrl", "localhost"),
                    new ReportParameter("Locale", Thread.CurrentThread.CurrentUICulture.ToString()),
                    new ReportParameter("CustomerReportLogo", reportEnvironment.CustomerReportLogo),
                    new ReportParameter("QuavoriaReportLogo", reportEnvironment.QuavoriaReportLogo),
                    new ReportParameter("ExampleReport", reportEnvironment.ExampleReport.ToString())
                };

                RejectByShiftParameters rejectByShiftParameters = ((IGetRejectByShiftParameters)DataContext).GetRejectByShiftParameters();
                reportParameters.Add(new ReportParameter("ResultCountOverviewOds_GoodCount", rejectByShiftParameters.Good.ToString()));
                reportParameters.Add(new ReportParameter("ResultCountOverviewOds_RejectCount", rejectByShiftParameters.Reject.ToString()));
                reportParameters.Add(new ReportParameter("ResultCountOverviewOds_SuspiciousCount", rejectByShiftParameters.Suspicious.ToString()));
                reportParameters.Add(new ReportParameter("ResultCountOverviewOds_CriticalCount", rejectByShiftParameters.Critical.ToString()));
                reportParameters.Add(new ReportParameter("ResultCountOverviewOds_TotalCount", rejectByShiftParameters.Total.ToString()));
                reportParameters.Add(new ReportParameter("FieldValues", rejectByShiftParameters.Selected));
                reportParameters.Add(new ReportParameter("HeaderTitle", rejectByShiftParameters.HeaderTitle));
                // Classification, if required
                if (reportEnvironment.ShowClassification) { reportParameters.Add(new ReportParameter("Classification", reportEnvironment.Classification)); }

                // Set zoom settings
                ZoomSettings zoomSettings = ((IGetZoomSettings)DataContext).GetZoomSettings();
                // The stored mode is cast back to ZoomMode by number, mirroring the cast in
                // _reportViewer_ZoomChange; a percent of 0 or less leaves the viewer's current
                // percent.
                _reportViewer.ZoomMode = (ZoomMode)zoomSettings.ZoomMode;
                if (zoomSettings.ZoomPercent > 0) { _reportViewer.ZoomPercent = zoomSettings.ZoomPercent; }
                _reportViewer.LocalReport.SetParameters(reportParameters);

                _reportViewer.RefreshReport();
                if (reportEnvironment.ExampleReport)
                { _isExampleReport = true;  _reportContainer.Visibility = Visibility.Collapsed; }
                else
                { _isExampleReport = false; _reportContainer.Visibility = Visibility.Visible; }
            }
            catch (Exception ex)
            {
                // Any exception retries the whole method while loop is at most 2: from 0 this
                // gives three retries after the first failure, and the fourth consecutive failure
                // shows the error and resets loop.
                if (loop <= 2) { loop++; ShowReport(); }
                else
                {
                    loop = 0;
                    Project.UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError, ex.Message, Project.UiMessage.eType.Error);
                }
            }
        }


        /// <summary>
        /// Helper for adding RDLC data sources
        /// </summary>
        /// <param name="name">Name in RDLC</param>
        /// <param name="dataSource">The datasource</param>
        void AddDataSource(string name, object dataSource)
        {
            ReportDataSource reportDataSource = new ReportDataSource();
            reportDataSource.Name = name;
            reportDataSource.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(reportDataSource);
        }

        /// <summary>
        /// Gets over hyperlink data based on the index in the hyperlink and RDLC
        /// </summary>
        private void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
        {
            ViewCommand viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);
            // The hyperlink text becomes a ViewCommand, which the DataContext handles unless
            // another handler has already cancelled the event.
            if (e.Cancel == false) { ((IProcessViewCommand)DataContext).ProcessViewCommand(viewCommand);}
            // Cancelling stops the viewer from following the link itself, so clicks act only
            // through ProcessViewCommand.
            e.Cancel = true;
        }
    }
}
