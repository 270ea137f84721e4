/*
 * Hosts a WinForms ReportViewer inside a WPF view and fills it from interfaces that the
 * DataContext implements. On load, the view registers ShowReport with the view model's
 * update-report command, so the view model can trigger rendering, and renders at once if data is
 * already ready. ShowReport picks a weekly or daily RDLC template, binds three data sources,
 * builds the report parameters and applies stored zoom, retrying on exceptions before reporting an
 * error. Zoom changes and hyperlink clicks in the viewer are passed back to the view model.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Quavoria.UP.Reporting.WPF.Reports.ResultHistoryRejects
{
    /// <summary>
    /// Interaction logic for ResultHistoryRejectsView.xaml
    /// </summary>
    public partial class ResultHistoryRejectsView
    {
        /// <summary>
        /// Set true by the first Loaded handling, so that later Loaded events neither render again
        /// nor change visibility.
        /// </summary>
        private bool _isReportViewerInitialized;
        /// <summary>
        /// Records whether the last render was an example report; an example keeps the container
        /// hidden on first load.
        /// </summary>
        private bool _isExampleReport;
        private ReportViewer _reportViewer;

        public ResultHistoryRejectsView()
        {
            InitializeComponent();

            // In the designer, no ReportViewer is created and no handlers are attached.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            _isReportViewerInitialized = false;
            _reportViewer = new ReportViewer();
            // Kept hidden until the Loaded handler or ShowReport decides to show it.
            _reportContainer.Visibility = Visibility.Hidden;
            _reportContainer.Child = _reportViewer;
            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _reportViewer.ZoomChange += _reportViewer_ZoomChange;

            Loaded += ConnectUpdateCommandToViewmodel;
        }

        /// <summary>
        /// Casts the viewer's zoom mode directly to ZoomSetting, so the two enums are expected to
        /// share numeric values.
        /// </summary>
        private void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
        {
            ((IZoomChanged)DataContext).TriggerZoomChanged(new ZoomSettings((ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            var uc = ((IUpdateReportCommand)DataContext).GetUpdateReportCommand;
            // From here on, the command can call ShowReport to re-render the report.
            uc.SetReportViewEntry = ShowReport;

            // Covers data that became ready before the view finished loading.
            if (uc.ReportDataReady && !_isReportViewerInitialized)
            {
                ShowReport();
            }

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
                var rp = ((IGetResultHistoryRejectsParameters)DataContext).GetRejectsParameters();

                // True selects the weekly template, false the daily one.
                if (rp.WeeklyOrDaily)
                {
                    _reportViewer.LocalReport.ReportPath = "Reports/ResultHistoryRejects/ResultHistoryRejectsReportWeekly.rdlc";
                }
                else
                {
                    _reportViewer.LocalReport.ReportPath = "Reports/ResultHistoryRejects/ResultHistoryRejectsReportDaily.rdlc";
                }

                var pr = new ProcessReport(_reportViewer.LocalReport);
                pr.Localize();
                pr.UpdateReport();

                // Cleared first so that re-rendering does not add duplicate data sources.
                _reportViewer.LocalReport.DataSources.Clear();
                AddDataSource("StatusMessageSv", ((IGetStatusMessageSv)DataContext).GetStatusMessageSv());
                AddDataSource("FilterDocOds_Record", ((IGetFilterDocOds)DataContext).GetFilterDocOds().TranslatedList());
                AddDataSource("ResultHistoryRejects_Record", ((IGetResultHistoryRejects)DataContext).GetResultHistoryRejects());

                _reportViewer.LocalReport.EnableHyperlinks = true;
                _reportViewer.LocalReport.EnableExternalImages = true;
                // Cancels the viewer's own hyperlink handling and forwards the link to the view
                // model instead.
                _reportViewer.Hyperlink += _reportViewer_Hyperlink;

                var env = ((IGetReportEnvironment)DataContext).GetReportEnvironment();

                var rpList = new List<ReportParameter>
                {
                    new ReportParameter("Title", env.LineName + " " + RepLangResource.ProductionStatistics),
                    new ReportParameter("SubTitle", (env.ExampleReport ? "Example report for " : "") + RepLangResource.General_TestHistoryRejects + ": " + env.SubtitleInfo),
                    new ReportParameter("HostUrl", "localhost"),
                    new ReportParameter("Locale", System.Threading.Thread.CurrentThread.CurrentUICulture.ToString()),
                    new ReportParameter("CustomerReportLogo", env.CustomerReportLogo),
                    new ReportParameter("QuavoriaReportLogo", env.QuavoriaReportLogo),
                    new ReportParameter("ExampleReport", env.ExampleReport.ToString())
                };

                var p = ((IGetResultHistoryParameters)DataContext).GetParameters();
                // The report receives the inverse of ShowTable and ShowLimit, while ShowCount is
                // passed unchanged.
                rpList.Add(new ReportParameter("ShowTable", (!p.ShowTable).ToString()));
                rpList.Add(new ReportParameter("ShowLimit", (!p.ShowLimit).ToString()));
                rpList.Add(new ReportParameter("ShowCount", rp.ShowCount.ToString()));

                // Classification is only sent when the environment asks for it.
                if (env.ShowClassification)
                {
                    rpList.Add(new ReportParameter("Classification", env.Classification));
                }

                var z = ((IGetZoomSettings)DataContext).GetZoomSettings();
                _reportViewer.ZoomMode = (ZoomMode)z.ZoomMode;

                // Only a positive percent replaces the viewer's current zoom percent; zero or less
                // keeps it.
                if (z.ZoomPercent > 0)
                {
                    _reportViewer.ZoomPercent = z.ZoomPercent;
                }

                _reportViewer.LocalReport.SetParameters(rpList);
                _reportViewer.RefreshReport();

                // An example report hides the container, and a real report shows it.
                if (env.ExampleReport)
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
            catch (Exception ex)
            {
                // Retries while loop is 0, 1 or 2, giving four attempts in all. After the fourth
                // failure, loop is reset to 0 and the error is shown.
                if (loop <= 2)
                {
                    loop++;
                    ShowReport();
                }
                else
                {
                    loop = 0;
                    UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError, ex.Message, UiMessage.eType.Error);
                }

            }
        }

        private void AddDataSource(string name, object dataSource)
        {
            var ds = new ReportDataSource();
            ds.Name = name;
            ds.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(ds);
        }

        private void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
        {
            // Converts the clicked link into a view command for the view model.
            var vc = UtilityTools.GetViewCommand(e.Hyperlink);

            if (!e.Cancel)
            {
                ((IProcessViewCommand)DataContext).ProcessViewCommand(vc);
            }

            // Always cancelled, so the viewer never follows the link itself, even when the command
            // is not forwarded.
            e.Cancel = true;
        }

        /// <summary>
        /// Counts consecutive failed render attempts in ShowReport.
        /// </summary>
        private int loop = 0;
    }
}
