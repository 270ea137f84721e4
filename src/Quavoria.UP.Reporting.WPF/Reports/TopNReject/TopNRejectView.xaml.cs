namespace Quavoria.UP.Reporting.WPF.Reports.TopNReject {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Quavoria.Project;
    using Quavoria.UP.Base.Interfaces;
    using Quavoria.UP.Base.Models;
    using Quavoria.UP.Reporting.Tools;
    using Quavoria.UP.Reporting.WPF.Tools;

    using Microsoft.Reporting.WinForms;

    public partial class TopNRejectView : UserControl {
        /// <summary>
        /// Need to know when the first time RenderReport came so it can
        /// be ignored
        /// </summary>
        private bool _isReportViewerInitialized;

        private bool _isExampleReport;

        /// <summary>
        /// Pointer to the ReportViewer instance created dynamically
        /// </summary>
        private ReportViewer _reportViewer;

        private int loop = 0;

        public TopNRejectView() {
            InitializeComponent();

            // The designer gets no ReportViewer.
            if (DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }

            // Initialize the WindowsFormsHost
            _isReportViewerInitialized = false;
            _reportViewer = new ReportViewer();
            // Hidden until a non-example report has been rendered.
            _reportContainer.Visibility = Visibility.Hidden;
            _reportContainer.Child = _reportViewer;
            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            // Default until ShowReport applies the view model's zoom.
            _reportViewer.ZoomMode = ZoomMode.PageWidth;
            _reportViewer.ZoomChange += new ZoomChangedEventHandler(_reportViewer_ZoomChange);
            // The DataContext is only available once the control is loaded.
            Loaded += ConnectUpdateCommandToViewmodel;
        }

        /// <summary>
        /// DataContext must implement IZoomChanged; every user zoom change is handed to the view
        /// model.
        /// </summary>
        private void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e) {
            (DataContext as IZoomChanged).TriggerZoomChanged(new ZoomSettings((ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        /// <summary>
        /// Connect the update command to a delegate
        /// </summary>
        private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e) {
            UpdateReportCommand updateReportViewCommand = (DataContext as IUpdateReportCommand).GetUpdateReportCommand;
            // Registered on every Loaded so later UpdateReport calls reach this view.
            updateReportViewCommand.SetReportViewEntry = ShowReport;

            // Renders only on the first load; later loads rely on UpdateReport.
            if (updateReportViewCommand.ReportDataReady & !_isReportViewerInitialized) {
                ShowReport();
            }

            // If nothing was rendered yet, _isExampleReport is still false and the container is
            // shown.
            if (!_isReportViewerInitialized && !_isExampleReport) {
                _reportContainer.Visibility = Visibility.Visible;
            }
            _isReportViewerInitialized = true;
        }

        /// <summary>
        /// Create a fun output and show something useful
        /// </summary>
        private void ShowReport() {
            // ReportPath is set on every render because ProcessReport.UpdateReport clears it and
            // ProcessReport reads the file in its constructor.
            try {
                // Report file associated with this report
                _reportViewer.LocalReport.ReportPath = "Reports/TopNReject/TopNRejectPie.rdlc";

                // Read and prepare the RDLC template
                ProcessReport pr = new ProcessReport(_reportViewer.LocalReport);
                // Localize must run before UpdateReport, which loads the XML as it stands at that
                // moment.
                pr.Localize();
                pr.UpdateReport();

                // Reports are rendered with the ReportViewer Control and the RDLC format. A report has N data sets,
                // each named after the class of the records it holds.

                // Make sure there is no old data source
                _reportViewer.LocalReport.DataSources.Clear();

                // Populate the clean data source
                AddDataSource("StatusMessageSv", (DataContext as IGetStatusMessageSv).GetStatusMessageSv());
                // Names must match the data sets declared in the RDLC, and the sources are cleared
                // first so repeated renders add no duplicates. These two lists are translated;
                // rejects and status messages are bound as they are.
                AddDataSource("ResultCountOverviewOds_Record", LocalizeDataEntry.TranslatedList((DataContext as IGetResultCountOverviewOds).GetResultCountOverviewOds()));
                AddDataSource("FilterDocOds_Record", LocalizeDataEntry.TranslatedList((DataContext as IGetFilterDocOds).GetFilterDocOds()));
                AddDataSource("TopNReject_Record", (DataContext as IGetTopNReject).GetTopNReject());

                // Allow report to have hyperlinks
                _reportViewer.LocalReport.EnableHyperlinks = true;

                // Allow report to show images from a network or server
                _reportViewer.LocalReport.EnableExternalImages = true;

                // Respond to clicks on the report
                _reportViewer.Hyperlink += new HyperlinkEventHandler(_reportViewer_Hyperlink);

                // Parameters are set only after the definition is loaded, since they must match
                // the parameters it declares.
                ReportEnvironment reportEnvironment = (DataContext as IGetReportEnvironment).GetReportEnvironment();

                // Set the parameters for the line, etc
                var param = new List<ReportParameter>
                {
                    new ReportParameter("Title", reportEnvironment.LineName + " " + LangResource.RepLangResource.ProductionStatistics),
                    new ReportParameter("SubTitle", (reportEnvironment.ExampleReport ? "Example report for " : "") + LangResource.RepLangResource.General_TopNReject + ": " + reportEnvironment.SubtitleInfo),
                    new ReportParameter("HostUrl", "localhost"),
                    new ReportParameter("Locale", System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()),
                    new ReportParameter("CustomerReportLogo", reportEnvironment.CustomerReportLogo),
                    new ReportParameter("QuavoriaReportLogo", reportEnvironment.QuavoriaReportLogo),
                    new ReportParameter("ExampleReport", reportEnvironment.ExampleReport.ToString()),
                };

                // Classification is passed only when it is shown.
                if (reportEnvironment.ShowClassification) {
                    param.Add(new ReportParameter("Classification", reportEnvironment.Classification));
                }

                // Set the zoom state
                ZoomSettings zoomSettings = (DataContext as IGetZoomSettings).GetZoomSettings();
                _reportViewer.ZoomMode = (ZoomMode)zoomSettings.ZoomMode;
                // A percent of 0 leaves the viewer's current percent, e.g. for PageWidth mode.
                if (zoomSettings.ZoomPercent > 0) {
                    _reportViewer.ZoomPercent = zoomSettings.ZoomPercent;
                }

                // All done!
                _reportViewer.LocalReport.SetParameters(param);
                _reportViewer.RefreshReport();
                // Example data stays hidden; a real report makes the container visible.
                if (reportEnvironment.ExampleReport) {
                    _isExampleReport = true;
                    _reportContainer.Visibility = Visibility.Hidden;
                } else {
                    _isExampleReport = false;
                    _reportContainer.Visibility = Visibility.Visible;
                }
            } catch (Exception e) {
                // Report seems to fail sometimes.
                // Workaround: Retry showing the report until no exception occurs
                if (loop <= 2) {
                    // Starting from 0, a failing render is tried up to four times before the
                    // warning is shown and the counter reset.
                    loop++;
                    ShowReport();
                } else {
                    loop = 0;
                    UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError, e.Message, UiMessage.eType.Warning);
                }
            }
        }

        /// <summary>
        /// Add data source to the associated report control
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dataSource"></param>
        private void AddDataSource(string name, object dataSource) {
            var reportDataSource = new ReportDataSource();
            reportDataSource.Name = name;
            reportDataSource.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(reportDataSource);
        }

        /// <summary>
        /// Report was clicked -- convert the hyperlink into a view command for the view model
        /// </summary>
        private void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e) {
            // Parsed before the Cancel check, so a hyperlink that is not a valid URI throws here.
            ViewCommand viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);

            // Skipped when another handler already canceled the navigation.
            if (!e.Cancel) {
                // Report system still interpret this command
                (DataContext as IProcessViewCommand).ProcessViewCommand(viewCommand);
            }

            // Report system, don't try to interpret this command
            e.Cancel = true;
        }
    }
}
