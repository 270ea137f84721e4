/*
 * Hosts a WinForms ReportViewer inside this WPF control and renders the result count history
 * report from data the DataContext supplies through several small interfaces. On Loaded, the view
 * gives its ShowReport method to the view model's UpdateReportCommand so the view model can
 * trigger a redraw later. It also renders at once if the data is already marked ready. ShowReport
 * loads the report definition, attaches data sources, builds parameters and applies the stored
 * zoom. Zoom changes made in the viewer flow back to the view model, and report hyperlinks become
 * view commands for the view model instead of being opened.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Quavoria.Project;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using Microsoft.Reporting.WinForms;
using System.ComponentModel;

namespace Quavoria.UP.Reporting.WPF.Reports.ResultCountHistory
{
    /// <summary>
    /// Interaction logic for ResultCountHistory.xaml
    /// </summary>
    public partial class ResultCountHistoryView : UserControl
    {
        /// <summary>
        /// Set on the first Loaded event, so a later Loaded neither renders again nor forces the
        /// container visible.
        /// </summary>
        private bool _isReportViewerInitialized;
        /// <summary>
        /// Mirrors ExampleReport from the last successful render, so the Loaded handler does not
        /// reveal a container that ShowReport hid for sample data.
        /// </summary>
        private bool _isExampleReport;
        private ReportViewer _reportViewer;
        /// <summary>
        /// Retry counter for ShowReport failures, kept across calls; it is set back to zero only
        /// when the error message is shown.
        /// </summary>
        private int loop;
        public ResultCountHistoryView()
        {
            InitializeComponent();
            // In the designer there is no view model to read, so the WinForms viewer setup is
            // skipped.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _isReportViewerInitialized = false;
            _reportViewer = new ReportViewer();
            // Starts hidden and becomes visible only through the Loaded handler or a render of
            // non-example data.
            _reportContainer.Visibility = Visibility.Hidden;
            _reportContainer.Child = _reportViewer;

            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _reportViewer.ZoomMode = ZoomMode.PageWidth;

            //event zoom changed
            _reportViewer.ZoomChange += _reportViewer_ZoomChange;

            // The view model is read from DataContext inside the handler, so the connection is
            // made on Loaded rather than in the constructor.
            this.Loaded += ConnectUpdateCommandToViewmodel;
        }

        private void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
        {
            // DataContext must implement IZoomChanged or the cast throws. The mode is cast by its
            // number, so ZoomSetting must keep the same values as ZoomMode.
            IZoomChanged vm = (IZoomChanged)DataContext;
            vm.TriggerZoomChanged(new Base.Models.ZoomSettings((Base.Models.ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            IUpdateReportCommand vm = (IUpdateReportCommand)DataContext;
            UpdateReportCommand cmd = vm.GetUpdateReportCommand;
            // Makes ShowReport the command's entry point, so an update started by the view model
            // re-renders this view.
            cmd.SetReportViewEntry = ShowReport;
            // Renders only on the first load, and only when the view model has marked its data
            // ready.
            if (cmd.ReportDataReady & !_isReportViewerInitialized)
            {
                ShowReport();
            }
            // An example report stays hidden; otherwise the first load shows the container even
            // when nothing was rendered.
            if (!_isReportViewerInitialized && !_isExampleReport)
            {
                _reportContainer.Visibility = Visibility.Visible;
            }
            _isReportViewerInitialized = true;
        }


        private void ShowReport()
        {
            try
            {
                _reportViewer.LocalReport.ReportPath = "Reports/ResultCountHistory/ResultCountHistory.rdlc";
                ProcessReport pr = new ProcessReport(_reportViewer.LocalReport);
                pr.Localize();
                pr.UpdateReport();

                //data from report parameters
                _reportViewer.LocalReport.DataSources.Clear();
                // Each name must match a dataset name in the .rdlc for the report to bind it.
                // Filter records are translated before they are handed over.
                AddDataSource("StatusMessageSv", ((IGetStatusMessageSv)this.DataContext).GetStatusMessageSv());
                AddDataSource("FilterDocOds_Record", LocalizeDataEntry.TranslatedList(((Base.Interfaces.IGetFilterDocOds)this.DataContext).GetFilterDocOds()));

                AddDataSource("ResultCountHistory_Record", ((IGetResultCountHistory)this.DataContext).GetResultCountHistory());


                // Local reports follow hyperlink actions and load external images, such as the
                // logo parameters, only with these flags set.
                _reportViewer.LocalReport.EnableHyperlinks = true;
                _reportViewer.LocalReport.EnableExternalImages = true;

                _reportViewer.Hyperlink += _reportViewer_Hyperlink;

                //create List<ReportParameter> because the vm can not use any microsoft DLLs
                ReportEnvironment re = ((IGetReportEnvironment)this.DataContext).GetReportEnvironment();
                // SubTitle gets an example prefix for sample data. Locale passes the current UI
                // culture name, for example de-DE, to the report.
                List<ReportParameter> parms = new List<ReportParameter>
                {
                    new ReportParameter("Title", re.LineName + " " + LangResource.RepLangResource.ProductionStatistics),
                    new ReportParameter("SubTitle", (re.ExampleReport ? "Example report for " : "") + LangResource.RepLangResource.General_TestHistoryCount + ": " + re.SubtitleInfo),
                    new ReportParameter("HostUrl", "localhost"),
                    new ReportParameter("Locale", Thread.CurrentThread.CurrentUICulture.ToString()),
                    new ReportParameter("CustomerReportLogo", re.CustomerReportLogo),
                    new ReportParameter("QuavoriaReportLogo", re.QuavoriaReportLogo),
                    new ReportParameter("ExampleReport", re.ExampleReport.ToString()),
                };

                Base.Models.ResultDatabase.ResultHistoryParameters param = ((Base.Interfaces.IGetResultHistoryParameters)this.DataContext).GetParameters();
                // Both flags are passed negated: ShowTable true is sent as "False".
                parms.Add(new ReportParameter("ShowTable", (!param.ShowTable).ToString()));
                parms.Add(new ReportParameter("ShowLimit", (!param.ShowLimit).ToString()));


                // The Classification parameter is added only when ShowClassification is true.
                if (re.ShowClassification)
                {
                    parms.Add(new ReportParameter("Classification", re.Classification));
                }

                //set zoom
                Base.Models.ZoomSettings zoom = ((IGetZoomSettings)this.DataContext).GetZoomSettings();
                _reportViewer.ZoomMode = (ZoomMode)zoom.ZoomMode;
                // A percent of zero, the view model's default, keeps the viewer's current percent
                // while the mode is still applied.
                if (zoom.ZoomPercent > 0)
                {
                    _reportViewer.ZoomPercent = zoom.ZoomPercent;
                }

                //after the DataSource was assigned... Parameter from MPP-Design for MPP-Report
                _reportViewer.LocalReport.SetParameters(parms);
                _reportViewer.RefreshReport();

                // Sample data leaves the container hidden, so only reports with real data become
                // visible.
                if (re.ExampleReport)
                {
                    _isExampleReport = true;
                    _reportContainer.Visibility = Visibility.Hidden;
                }
                else
                {
                    _isExampleReport = false;
                    _reportContainer.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                // Values 0, 1 and 2 each allow a retry, so a persistent error runs ShowReport four
                // times before the message appears.
                if (loop <= 2)
                {
                    loop++;
                    ShowReport();
                }
                else
                {
                    loop = 0;
                    Quavoria.Project.UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError, e.Message, UiMessage.eType.Error);
                }
            }
        }

        private void AddDataSource(string name, object dataSource)
        {
            ReportDataSource rds = new ReportDataSource();
            rds.Name = name;
            rds.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(rds);
        }

        //event handle the hyperlink
        private void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
        {
            ViewCommand viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);

            if (!e.Cancel) //execute only known commands, otherwise the linked hyperlink in datafile will be open
            {
                ((IProcessViewCommand)this.DataContext).ProcessViewCommand(viewCommand);

            }
            // Cancelling in every case stops the viewer from following the link on its own.
            e.Cancel = true;
        }
    }
}
