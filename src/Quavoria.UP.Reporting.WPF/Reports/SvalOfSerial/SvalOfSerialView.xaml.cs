using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Reporting.WinForms;

using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.WPF.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.SvalOfSerial
{
    /// <summary>
    /// Interaction logic for SvalOfSerialView.xaml
    /// </summary>
    public partial class SvalOfSerialView : UserControl
    {
        private bool _isReportViewerInitialized;
        private bool _isExampleReport;
        private Microsoft.Reporting.WinForms.ReportViewer _reportViewer;


        /// <summary>
        /// Konstruktor
        /// </summary>
        public SvalOfSerialView()
        {
            InitializeComponent();

            // Design mode does not need anything else
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            // init classical won form report viewer
            _isReportViewerInitialized = false;
            _reportViewer = new Microsoft.Reporting.WinForms.ReportViewer();
            _reportContainer.Visibility = Visibility.Hidden;
            _reportContainer.Child = _reportViewer;
            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _reportViewer.ZoomMode = ZoomMode.PageWidth;  // fit page width as default

            _reportViewer.ZoomChange += _reportViewer_ZoomChange;

            // UserControl events
            this.Loaded += ConnectUpdateCommandToViewmodel;
        }

        /// <summary>
        /// Is called when the user changes the zoom settings in the ReportViewer
        /// and raises the TriggerZoomChanged method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
        {
            ((IZoomChanged)this.DataContext).TriggerZoomChanged(new Base.Models.ZoomSettings((Base.Models.ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        /// <summary>
        /// Gets the REAL update command from the viewmodel and sets the local update command
        /// (this methodes does not depend  on the view model type and could be moved to the baseclass for all future report views
        /// but beware of thread safety warnings in the source code info at https://code.msdn.microsoft.com/windowsdesktop/ReportViewerViewModel-44a78ecf )
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            var updateReportCommand = ((IUpdateReportCommand)DataContext).GetUpdateReportCommand;
            // The command now calls this view's ShowReport, which lets the view model trigger
            // redraws without a reference to the view.
            updateReportCommand.SetReportViewEntry = ShowReport;

            // This draws the first report once, when data is ready and the viewer has not yet been
            // set up. Later redraws go through SetReportViewEntry.
            if (updateReportCommand.ReportDataReady & !_isReportViewerInitialized)
            {
                // show report
                ShowReport();
            }

            if (!_isReportViewerInitialized)
            {
                // On the first load the container is shown unless ShowReport flagged the report as
                // an example, which keeps sample data hidden.
                if (!_isExampleReport)
                    _reportContainer.Visibility = Visibility.Visible;
            }
            _isReportViewerInitialized = true;
        }

        /// <summary>
        /// Counts retries of ShowReport after an exception; it is reset only once the retries are
        /// used up.
        /// </summary>
        int loop = 0;
        /// <summary>
        /// Creates and displays the report.
        /// </summary>
        private void ShowReport()
        {
            
            try
            {
                // The path is relative, so it resolves against the process working directory.
                _reportViewer.LocalReport.ReportPath = @"Reports/SvalOfSerial/SvalOfSerialReport.rdlc";

                // Process Parameterset
                var processRepo = new ProcessReport(_reportViewer.LocalReport);
                // Localize and UpdateReport run before the data sources and parameters are set, so
                // they act on the report definition only.
                processRepo.Localize();
                processRepo.UpdateReport();

                // empty report view of all sources
                _reportViewer.LocalReport.DataSources.Clear();

                // Forward data sources
                // Field names must match the ones defined in the report!
                AddDataSource("SvalOfSerial_Record", ((IGetSvalOfSerial)DataContext).GetSvalOfSerial());
                // The data source names must match the dataset names defined in the rdlc file, or
                // the report fails to bind.
                AddDataSource("SerialDescriptorOds_Record", ((IGetSerialDescriptorOds)DataContext).GetSerialDescriptorOds());
                AddDataSource("FilterDocOds_Record", Reporting.Tools.LocalizeDataEntry.TranslatedList(((IGetFilterDocOds)DataContext).GetFilterDocOds()));
                AddDataSource("StatusMessageSv", ((IGetStatusMessageSv)DataContext).GetStatusMessageSv());

                // Hyperlink interface mousebuttons
                _reportViewer.LocalReport.EnableHyperlinks = true;
                _reportViewer.LocalReport.EnableExternalImages = true;
                // This runs on every ShowReport, so each refresh adds the handler again and one
                // click can reach it more than once.
                _reportViewer.Hyperlink += _reportViewer_Hyperlink;

                // Report parameter

                // Get report structure and account membership
                var reportEnvironment = ((IGetReportEnvironment)DataContext).GetReportEnvironment();

                List<ReportParameter> reportParameter = new List<ReportParameter>();

                // define header and title of the report
                reportParameter.Add(new ReportParameter("Title", string.Format("{0} {1}", reportEnvironment.LineName, RepLangResource.ProductionStatistics)));
                // Sample data gets an "Example report for " prefix, for example "Example report
                // for Serial number: SN4711".
                reportParameter.Add(new ReportParameter("SubTitle", string.Format("{0}{1}: {2}", reportEnvironment.ExampleReport ? "Example report for " : "", RepLangResource.General_SerialNumber, reportEnvironment.SubtitleInfo)));   
                reportParameter.Add(new ReportParameter("HostUrl", "localhost"));
                reportParameter.Add(new ReportParameter("Locale", System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()));

                // external url's to company logos
                reportParameter.Add(new ReportParameter("CustomerReportLogo", reportEnvironment.CustomerReportLogo));
                reportParameter.Add(new ReportParameter("QuavoriaReportLogo", reportEnvironment.QuavoriaReportLogo));

                // Classification of report
                reportParameter.Add(new ReportParameter("ExampleReport", reportEnvironment.ExampleReport.ToString()));

                // Classification text
                if (reportEnvironment.ShowClassification)
                {
                    // The Classification parameter is only sent when it is shown, so the report
                    // must accept it being absent.
                    reportParameter.Add(new ReportParameter("Classification", reportEnvironment.Classification));
                }

                // Restore the last ZoomMode
                var zoomSettings = ((IGetZoomSettings)DataContext).GetZoomSettings();
                _reportViewer.ZoomMode = (ZoomMode)zoomSettings.ZoomMode;
                // A percent of zero or less keeps the zoom mode alone and does not override it
                // with a percent.
                if (zoomSettings.ZoomPercent > 0)
                {
                    _reportViewer.ZoomPercent = zoomSettings.ZoomPercent;
                }

                // The parameters have to be set before RefreshReport, or the render uses stale
                // values.
                _reportViewer.LocalReport.SetParameters(reportParameter);
                _reportViewer.RefreshReport();

                if (reportEnvironment.ExampleReport)
                {
                    _isExampleReport = true;
                    // A sample report stays hidden; the container is only shown once real data has
                    // cleared ExampleReport.
                    _reportContainer.Visibility = Visibility.Hidden;  // only display example report when no data is aviable

                }
                else
                {
                    _isExampleReport = false;
                    _reportContainer.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                // A failure retries recursively while loop is 0, 1 or 2, so there are up to four
                // attempts in total before the error is shown.
                if (loop <= 2)
                {
                    loop++;
                    ShowReport();
                }
                else
                {
                    loop = 0;
                    Project.UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError,
                                              ex.Message,
                                              Project.UiMessage.eType.Error);
                }
            }
        }

        private void AddDataSource(string name, object dataSource)
        {
            var reportDataSource = new ReportDataSource();
            reportDataSource.Name = name;
            reportDataSource.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(reportDataSource);
        }

        #region Drilldown process management
        /// <summary>
        /// Method to  process hyperlink clicks
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">See http://msdn.microsoft.com/en-us/library/microsoft.reporting.winforms.hyperlinkeventargs.aspx
        /// and http://msdn.microsoft.com/en-us/library/yda783ah.aspx for more details </param>
        private void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
        {
            // convert hyperlink to ViewCommand object
            var viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);
            
            // Workaround to forward this event to the 
            // ProcessViewCommand of the viewmodel.
            // Cancel prevents the report view from navigating after the click
            // because the viewmodel will update the viewer anways by a data refresh
            // This is because this event is also triggered when the user clicks
            // a internal bookmark.

            if (!e.Cancel)
            {
                // process hyperlink
                ((IProcessViewCommand)DataContext).ProcessViewCommand(viewCommand);
            }
            // Cancel is always set, so the viewer never navigates by itself, and a link that is
            // already cancelled does not reach the view model.
            e.Cancel = true;
        }
        #endregion
            
    }
}
