/*
 * Hosts a WinForms ReportViewer inside a WPF user control and fills it with the reject-messages
 * local report. Every data source, parameter and zoom setting comes from the DataContext through
 * separate interfaces. On Loaded the control hands ShowReport to the view model's update command,
 * so the view model can trigger a redraw, and draws at once if data is already ready. ShowReport
 * loads the embedded RDLC, registers data sources, a sub-report read from disk and a hyperlink
 * handler, then sets parameters and refreshes. Zoom changes and clicked hyperlinks flow back to
 * the DataContext.
 */
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;
using Microsoft.Reporting.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.IO;
using System.Reflection;

namespace Quavoria.UP.Reporting.WPF.Reports.RejectMessages
{
    /// <summary>
    /// Interaction logic for RejectMessagesView.xaml
    /// </summary>
    public partial class RejectMessagesView : System.Windows.Controls.UserControl
    {
        private bool _isReportViewerInitialized;
        private bool _isExampleReport;
        private ReportViewer _reportViewer;
        /// <summary>
        /// Counts retries of ShowReport after an exception, and is reset to 0 when the error
        /// message is shown.
        /// </summary>
        private int loop = 0;

        public RejectMessagesView()
        {
            InitializeComponent();
            // In the designer the constructor stops here, so no ReportViewer is created or hosted.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            _isReportViewerInitialized = false;
            _reportViewer = new ReportViewer();
            // The container stays hidden until ConnectUpdateCommandToViewmodel or ShowReport makes
            // it visible.
            _reportContainer.Visibility = Visibility.Hidden;
            _reportContainer.Child = _reportViewer;

            _reportViewer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _reportViewer.ZoomMode = ZoomMode.PageWidth;
            _reportViewer.ZoomChange += new ZoomChangedEventHandler(_reportViewer_ZoomChange);
         	// Wiring waits for Loaded because it reads the DataContext.
         	this.Loaded += ConnectUpdateCommandToViewmodel;
        }

        /// <summary>
        /// Holds the DataContext's GetAdditionalInfoOds, captured in ShowReport, so the sub-report
        /// handler can fetch rows for a given PkIdent.
        /// </summary>
        delegate List<AdditionalInfoOds_Record> CopyOfGetAdditionalInfoOds(string pkIdent);
		CopyOfGetAdditionalInfoOds m_copyOfGetAdditionalInfoOds;
		/// <summary>
		/// The UI culture captured in ShowReport, re-applied to whichever thread runs sub-report
		/// processing.
		/// </summary>
		CultureInfo m_uiCultureInfo;

		/// <summary>
		/// Forwards the viewer's zoom to the DataContext, converting the WinForms ZoomMode to the
		/// model's ZoomSetting by numeric value.
		/// </summary>
		void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
		{
			((IZoomChanged)DataContext).TriggerZoomChanged(new Base.Models.ZoomSettings((Base.Models.ZoomSetting)e.ZoomMode, e.ZoomPercent));
		}

		private void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
		{
			var updateCmd = ((IUpdateReportCommand)DataContext).GetUpdateReportCommand;

			updateCmd.SetReportViewEntry = ShowReport;

			// Loaded can fire more than once, so the report is drawn here only on the first load
			// and only if the view model already has data.
			if (updateCmd.ReportDataReady && !_isReportViewerInitialized)
			{
				ShowReport();
			}

			// Only matters on first load. The container is shown unless the last ShowReport
			// flagged an example report.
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
				// The resource name is the namespace plus the file name, giving
				// "Quavoria.UP.Reporting.WPF.Reports.RejectMessages.RejectMessages.rdlc".
				_reportViewer.LocalReport.ReportEmbeddedResource = MethodInfo.GetCurrentMethod().DeclaringType.Namespace + ".RejectMessages.rdlc";
                

                var rdlctools = new ProcessReport(_reportViewer.LocalReport);
				rdlctools.Localize();
				rdlctools.UpdateReport();

				m_copyOfGetAdditionalInfoOds = ((IGetAdditionalInfoOds)DataContext).GetAdditionalInfoOds;
				m_uiCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;

				// Clearing first keeps repeated calls from stacking a second set of data sources.
				_reportViewer.LocalReport.DataSources.Clear();					

				// Each name has to match a dataset name in the RDLC for the report to bind the
				// list.
				AddDataSource("RejectMessageOds_Record", ((IGetRejectMessagesOds)DataContext).GetRejectMessageOds());
				AddDataSource("FilterDocOds_Record", LocalizeDataEntry.TranslatedList(((IGetFilterDocOds)DataContext).GetFilterDocOds()));
				AddDataSource("StatusMessageSv", ((IGetStatusMessageSv)DataContext).GetStatusMessageSv());	

				_reportViewer.LocalReport.EnableHyperlinks = true;
				_reportViewer.LocalReport.EnableExternalImages = true;
				_reportViewer.Hyperlink += new HyperlinkEventHandler(_reportViewer_Hyperlink);
				ReadSubReport();

				var reportEnvironment = ((IGetReportEnvironment)DataContext).GetReportEnvironment();

				List<ReportParameter> repParameters = new List<ReportParameter>()
				{	
					new ReportParameter("Title", reportEnvironment.LineName + " " + Quavoria.UP.Reporting.LangResource.RepLangResource.ProductionStatistics),
					new ReportParameter("SubTitle", (reportEnvironment.ExampleReport ? "Example report for " : "") + Quavoria.UP.Reporting.LangResource.RepLangResource.RepRejectReport + ": " + reportEnvironment.SubtitleInfo),
					new ReportParameter("HostUrl","localhost"),
					new ReportParameter("Locale", Thread.CurrentThread.CurrentUICulture.ToString()),
					new ReportParameter("CustomerReportLogo" , reportEnvironment.CustomerReportLogo),
					new ReportParameter("QuavoriaReportLogo" , reportEnvironment.QuavoriaReportLogo),
					new ReportParameter("ExampleReport", reportEnvironment.ExampleReport.ToString())
				};	

				// The Classification parameter is passed only when it is to be shown.
				if (reportEnvironment.ShowClassification) 
				{
					repParameters.Add(new ReportParameter("Classification" , reportEnvironment.Classification));
				}

				Base.Models.ZoomSettings zoomSetting = ((IGetZoomSettings)DataContext).GetZoomSettings();
				_reportViewer.ZoomMode = (ZoomMode)zoomSetting.ZoomMode;
				
				// A percent of 0 leaves the zoom to the mode alone; only positive values set an
				// explicit percentage.
				if (zoomSetting.ZoomPercent > 0) 
				{
					_reportViewer.ZoomPercent = zoomSetting.ZoomPercent;
				}				

				_reportViewer.LocalReport.SetParameters(repParameters);

				_reportViewer.RefreshReport();

				// Example reports keep the viewer hidden, and _isExampleReport stops
				// ConnectUpdateCommandToViewmodel from revealing it.
				if (reportEnvironment.ExampleReport)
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
				// With loop at 0, 1 and 2 the call retries, raising loop to 3. So four failed
				// attempts in a row show the error and reset the counter.
				if(loop <= 2)
				{
					loop++;
					ShowReport();
				}
                else
				{
					loop = 0;
					Project.UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError, ex.Message, Project.UiMessage.eType.Error);
				}				
			}
		}

        protected void ReadSubReport()
        {
            // The sub-report is read from a path relative to the assembly's folder. If the file is
            // missing, the report runs without it.
            FileInfo f = new FileInfo(System.IO.Path.Combine(new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName, "Reports/RejectMessages/AdditionalInfoSubreport.rdlc"));

            if (!f.Exists)
                return;

            var fopen = f.OpenRead();
            _reportViewer.LocalReport.LoadSubreportDefinition("AdditionalInfoSubreport", fopen);
            fopen.Close();

            // Removing before adding keeps exactly one handler however often ShowReport runs.
            _reportViewer.LocalReport.SubreportProcessing -= AdditionalInfoOds_OnObjectCreating;
            _reportViewer.LocalReport.SubreportProcessing += AdditionalInfoOds_OnObjectCreating;
        }

        protected void AdditionalInfoOds_OnObjectCreating(object sender, SubreportProcessingEventArgs e)
        {
            // Uses the first value of the PkIdent parameter to select the additional-info rows.
            var pkIdent = e.Parameters["PkIdent"].Values[0];
			Thread.CurrentThread.CurrentUICulture = m_uiCultureInfo;
            e.DataSources.Add(new ReportDataSource("AdditionalInfoOds_Record", m_copyOfGetAdditionalInfoOds(pkIdent)));
        }

        private void AddDataSource(string name, System.Object dataSource)
        {
            var dataSourceEntry = new ReportDataSource();
            dataSourceEntry.Name = name;
            dataSourceEntry.Value = dataSource;
            _reportViewer.LocalReport.DataSources.Add(dataSourceEntry);
        }

        private void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
        {
            var viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);

            // The hyperlink is forwarded only if nothing cancelled it earlier. It is always
            // cancelled afterwards, so the viewer itself never navigates.
            if (!e.Cancel)
            {
                ((IProcessViewCommand)DataContext).ProcessViewCommand(viewCommand);
            }

            e.Cancel = true;
        }
    }
}
