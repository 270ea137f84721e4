/*
 * Hosts a WinForms ReportViewer inside a WPF view and renders a statistics and distribution report
 * from data that it pulls through interfaces on the DataContext. The constructor creates the
 * viewer hidden. On Loaded, the view gives ShowReport and ClearReport to the view model's update
 * and clear commands, and it renders at once if the data is already ready. ShowReport picks an
 * RDLC file by category, localizes the report and inserts palettes, binds five data sources,
 * builds the parameters with SetSvalStatParameters, applies the zoom and refreshes. Zoom changes
 * and hyperlink clicks are passed back to the view model.
 */
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using Quavoria.Project;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace Quavoria.UP.Reporting.WPF.Reports.SvalStatistic
{
    /// <summary>
    /// Copies the time-series and distribution settings into report parameters, whose names must
    /// match the parameters declared in the RDLC files. Values that are not strings are passed as
    /// their ToString text.
    /// </summary>
    public static class SetSvalStatParameters
    {
        public static void AddParameters(List<ReportParameter> pl,
            SvalStatParameters ssp, SvalStatDistParameters sdp)
        {
            pl.Add(new ReportParameter("Category", ssp.Category));
            pl.Add(new ReportParameter("XInterval", ssp.XInterval));
            // The full color array goes in as one multi-valued parameter, while the chart palette
            // set in ShowReport holds only the used subset.
            pl.Add(new ReportParameter("CurveColors", ssp.TsCurveColors));
            pl.Add(new ReportParameter("YAutoScale", ssp.YAutoScale.ToString()));
            pl.Add(new ReportParameter("YMin", ssp.YMin.ToString()));
            pl.Add(new ReportParameter("YMax", ssp.YMax.ToString()));

            pl.Add(new ReportParameter("DistributionHidden", sdp.DistributionHidden.ToString()));
            pl.Add(new ReportParameter("DisCDFYMin", sdp.DisCDFYMin.ToString()));
            pl.Add(new ReportParameter("DisCDFYMax", sdp.DisCDFYMax.ToString()));
            pl.Add(new ReportParameter("DisYMin", sdp.DisYMin.ToString()));
            pl.Add(new ReportParameter("DisYMax", sdp.DisYMax.ToString()));
            pl.Add(new ReportParameter("DisXMin", sdp.DisXMin.ToString()));
            pl.Add(new ReportParameter("DisXMax", sdp.DisXMax.ToString()));
            pl.Add(new ReportParameter("DisYAutoScale", sdp.DisYAutoScale.ToString()));
            pl.Add(new ReportParameter("DisXAutoScale", sdp.DisXAutoScale.ToString()));
            pl.Add(new ReportParameter("DisNrBins", sdp.DisNrBins.ToString()));
        }
    }

    /// <summary>
    /// Interaction logic for SvalStatDisView.xaml
    /// </summary>
    public partial class SvalStatDisView
    {
        /// <summary>
        /// Set true at the end of the first Loaded, so later Loaded events neither render again nor
        /// change visibility.
        /// </summary>
        private bool _isReportViewerInitialized;
        /// <summary>
        /// Records whether the last render was an example report, so the first Loaded does not show
        /// a container that ShowReport just hid.
        /// </summary>
        private bool _isExampleReport;
        private readonly Microsoft.Reporting.WinForms.ReportViewer _reportViewer;
        /// <summary>
        /// Counts consecutive failed render attempts in ShowReport.
        /// </summary>
        private int loop;

        public SvalStatDisView()
        {
            this.InitializeComponent();

            // In the designer, construction stops here and _reportViewer stays null.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            _isReportViewerInitialized = false;
            _reportViewer = new Microsoft.Reporting.WinForms.ReportViewer();

            _reportContainer.Visibility = System.Windows.Visibility.Hidden;  //Hide Control until Report is initialized
            _reportContainer.Child = _reportViewer;

            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _reportViewer.ZoomMode = ZoomMode.PageWidth;

            _reportViewer.ZoomChange += _reportViewer_ZoomChange;


            // These handlers run once the DataContext is expected to be set. Every "as" cast in
            // this class dereferences its result, so a DataContext that lacks an interface causes
            // a NullReferenceException.
            this.Loaded += ConnectUpdateCommandToViewmodel;
            this.Loaded += ConnectClearCommandToViewmodel;
        }

        /// <summary>
        /// Converts the viewer's ZoomMode to ZoomSetting by numeric value, and the reverse cast is
        /// used in ShowReport, so the two enums must keep matching values.
        /// </summary>
        void _reportViewer_ZoomChange(object sender, Microsoft.Reporting.WinForms.ZoomChangeEventArgs e)
        {
            (DataContext as IZoomChanged).TriggerZoomChanged(
                new Base.Models.ZoomSettings((Base.Models.ZoomSetting)e.ZoomMode, e.ZoomPercent));
        }

        void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            var updateReportCommand = (DataContext as IUpdateReportCommand).GetUpdateReportCommand;
            // Registers ShowReport as the callback, so the command can re-render this view
            // whenever new data arrives.
            updateReportCommand.SetReportViewEntry = ShowReport;

            // Covers data that became ready before the view loaded, rendering it on the first load
            // only.
            if (updateReportCommand.ReportDataReady & (!_isReportViewerInitialized))
                ShowReport();

            if ((!_isReportViewerInitialized) && (!_isExampleReport))
                _reportContainer.Visibility = System.Windows.Visibility.Visible;

            _isReportViewerInitialized = true;
        }

        void ConnectClearCommandToViewmodel(object sender, RoutedEventArgs e)
        {
            (DataContext as IClearReportCommand).GetClearReportCommand.SetReportViewEntry = ClearReport;
        }

        void ClearReport()
        {
            _reportViewer.Clear();
        }

        void ShowReport()
        {
            try
            {
                // Any category other than "Time", including null, falls back to the index-axis
                // layout.
                string reportPath =
                    (DataContext as IGetSvalStatParameters).GetSvalStatParameters().Category switch
                    {
                        "Index" => "Reports/SvalStatistic/SvalStatDisIndexAxis.rdlc",
                        "Time" => "Reports/SvalStatistic/SvalStatDisTimeAxis.rdlc",
                        _ => "Reports/SvalStatistic/SvalStatDisIndexAxis.rdlc"
                    };
                _reportViewer.LocalReport.ReportPath = reportPath;

                // Localization and both palettes are applied to the report chosen above, and
                // UpdateReport runs before data sources and parameters are bound.
                ProcessReport processReport = new ProcessReport(_reportViewer.LocalReport);
                processReport.Localize();

                string[] PossibleCurveColors = (DataContext as IGetSvalStatParameters).GetSvalStatParameters().TsCurveColors;
                // The chart palette is trimmed to the colors of the curves actually in use, so
                // series colors line up with their positions.
                string[] curvePalette = ExtractUsedColors(PossibleCurveColors, (DataContext as IGetUsedCurveColors).GetUsedCurveColors());
                processReport.InsertPalette("chart1", curvePalette);

                var distributionColors = (DataContext as IGetSvalStatDistParameters).GetSvalStatDistParameters().DistributionColors;
                processReport.InsertPalette("Distribution", distributionColors);

                processReport.UpdateReport();

                // Clearing first stops a repeated render from adding a second data source with the
                // same name.
                _reportViewer.LocalReport.DataSources.Clear();

                AddDataSource("SvalStatistic_Record", (DataContext as IGetSvalStatistic).GetSvalStatistic());
                AddDataSource("SeriesDescriptorOds_Record", (DataContext as IGetSeriesDescriptorOds).GetSeriesDescriptorOds());
                AddDataSource("SvalDistribution_Record", (DataContext as IGetSvalDistribution).GetSvalDistribution());
                AddDataSource("FilterDocOds_Record", LocalizeDataEntry.TranslatedList((DataContext as IGetFilterDocOds).GetFilterDocOds()));
                AddDataSource("StatusMessageSv", (DataContext as IGetStatusMessageSv).GetStatusMessageSv());

                _reportViewer.LocalReport.EnableHyperlinks = true;
                _reportViewer.LocalReport.EnableExternalImages = true;
                _reportViewer.Hyperlink += _reportViewer_Hyperlink;

                ReportEnvironment reportEnvironment = (DataContext as IGetReportEnvironment).GetReportEnvironment();
                var paramList = new List<ReportParameter> {
                    new ReportParameter("Title", reportEnvironment.LineName + " " + RepLangResource.ProductionStatistics),
                    new ReportParameter("SubTitle", 
                                            (reportEnvironment.ExampleReport ? "Example report for " : "") +
                                            RepLangResource.RepSvalTimeHistory    
                                + ": " + reportEnvironment.SubtitleInfo),
                    new ReportParameter("HostUrl", "localhost"),
                    new ReportParameter("Locale", Thread.CurrentThread.CurrentUICulture.ToString()),
                    new ReportParameter("CustomerReportLogo", reportEnvironment.CustomerReportLogo),
                    new ReportParameter("QuavoriaReportLogo", reportEnvironment.QuavoriaReportLogo),
                    new ReportParameter("ExampleReport", reportEnvironment.ExampleReport.ToString()),
                };

                // The Classification parameter is added only when ShowClassification is set.
                if (reportEnvironment.ShowClassification)
                {
                    paramList.Add(new ReportParameter("Classification", reportEnvironment.Classification));
                }

                SetSvalStatParameters.AddParameters(
                    paramList,
                    (DataContext as IGetSvalStatParameters).GetSvalStatParameters(),
                    (DataContext as IGetSvalStatDistParameters).GetSvalStatDistParameters());

                ZoomSettings zoomSettings = (DataContext as IGetZoomSettings).GetZoomSettings();
                _reportViewer.ZoomMode = (ZoomMode)zoomSettings.ZoomMode;
                // A ZoomPercent of zero or less leaves the viewer's current percentage unchanged,
                // so only the mode is applied.
                if (zoomSettings.ZoomPercent > 0)
                {
                    _reportViewer.ZoomPercent = zoomSettings.ZoomPercent;
                }
                _reportViewer.LocalReport.SetParameters(paramList);



                _reportViewer.RefreshReport();  //with this function the latest SetParameters Method is used
                                                  //respectively the latest input of database

                if (reportEnvironment.ExampleReport)
                {
                    _isExampleReport = true;
                    _reportContainer.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    _isExampleReport = false;
                    _reportContainer.Visibility = System.Windows.Visibility.Visible;
                }

            }
            catch (System.Exception exp)
            {
                // Starting from 0, a failure re-runs ShowReport while the counter is 0, 1 or 2.
                // That allows four attempts in all, and the fourth failure resets the counter and
                // shows the error message.
                if (loop <= 2) 
                {
                    loop++;
                    ShowReport();
                }
                else 
                {
                    loop = 0;
                    UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError,
                        exp.Message, UiMessage.eType.Error);
                }
            }
        }

        /// <summary>
        /// Sorts the used indices in ascending order and maps each one to its color. For example,
        /// the colors [red, green, blue, black] with used [3, 1] give [green, black]. A duplicated
        /// index yields a repeated color, and an index outside the array throws, which ShowReport's
        /// catch handles.
        /// </summary>
        string[] ExtractUsedColors(string[] possibleCurveColors, List<int> usedColors)
        {
            string[] selectedColors = new string[usedColors.Count];

            int indexer = 0;
            foreach (var val in usedColors.OrderBy(p => p))
            {
                selectedColors[indexer] = possibleCurveColors[val];
                indexer++;
            }
            return selectedColors;
        }

        /// <summary>
        /// The name must match a dataset name in the RDLC file, or the report will not find its
        /// data.
        /// </summary>
        void AddDataSource(string name, object dataSource)
        {
            ReportDataSource rds = new ReportDataSource();
            rds.Name = name;
            rds.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(rds);
        }

        /// <summary>
        /// Turns the clicked hyperlink into a view command and passes it to the view model unless
        /// the event was already cancelled. The event is then cancelled in every case, so the
        /// viewer never navigates by itself.
        /// </summary>
        void _reportViewer_Hyperlink(object sender, Microsoft.Reporting.WinForms.HyperlinkEventArgs e)
        {
            var viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);

            if (!e.Cancel)
            {
                (DataContext as IProcessViewCommand).ProcessViewCommand(viewCommand);
            }
            e.Cancel = true;
        }
    }
}
