/*
 * Holds the data lists, report environment and zoom state that the TopN reject view pulls through
 * its interfaces each time it renders. The constructor fills every field with example data and
 * marks the data ready, so the view renders an example report on load. Callers then replace the
 * data with InsertData and SetReportEnviroment, and call UpdateReport, which invokes the render
 * callback the view registered. Zoom changes from the viewer come back through TriggerZoomChanged
 * into ZoomSettings. Hyperlink clicks arrive as ViewCommands in ProcessViewCommand.
 */
using System.Collections.Generic;

using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.TopNReject {
    public class TopNRejectViewModel : ViewModelBase,
                                       IGetTopNReject, IGetResultCountOverviewOds,
                                       IGetFilterDocOds, IGetStatusMessageSv,
                                       IGetReportEnvironment, IZoomChanged, IGetZoomSettings,
                                       IProcessViewCommand, IUpdateReportCommand {
        /// <summary>
        /// Each list is handed to the view by reference and bound as the report data set of the
        /// same record name. InsertData replaces a list only when it is given a non-null one.
        /// </summary>
        private List<TopNReject_Record> m_rejects;
        private List<ResultCountOverviewOds_Record> m_resultCountOverview;
        private List<FilterDocOds_Record> m_filter;
        private List<StatusMessageSv> m_statusMessage;
        /// <summary>
        /// Starts as example data from InsertTestData. SetReportEnviroment updates it field by
        /// field, so any key it does not find keeps the earlier value.
        /// </summary>
        private ReportEnvironment m_reportEnvironment;

        // Command that was triggered from the UI
        private ViewCommand m_triggeredViewCommand;

        public List<TopNReject_Record> GetTopNReject() {
            return m_rejects;
        }

        public List<ResultCountOverviewOds_Record> GetResultCountOverviewOds() {
            return m_resultCountOverview;
        }

        public List<FilterDocOds_Record> GetFilterDocOds() {
            return m_filter;
        }

        public List<StatusMessageSv> GetStatusMessageSv() {
            return m_statusMessage;
        }

        public ReportEnvironment GetReportEnvironment() {
            return m_reportEnvironment;
        }

        /// <summary>
        /// The view reads this on every render. A percent of 0, the default, leaves the viewer's
        /// current percent as it is, because the view applies only values above zero.
        /// </summary>
        public ZoomSettings GetZoomSettings() {
            return m_zoomSettings;
        }

        public void TriggerZoomChanged(ZoomSettings zoomSettings) {
            ZoomSettings = zoomSettings;
        }

        /// <summary>
        /// The command is stored first, so the change notification fires for every click, including
        /// commands that match no case below.
        /// </summary>
        public void ProcessViewCommand(ViewCommand cmd) {
            TriggeredViewCommand = cmd;
            switch (cmd.Command) {
                case "RejectDrilldown":
                    cmd.Parameters.TryGetValue("Sender", out string sender);
                    cmd.Parameters.TryGetValue("ItemName", out string itemName);
                    cmd.Parameters.TryGetValue("ItemId", out string itemId);
                    cmd.Parameters.TryGetValue("FunctionName", out string functionName);
                    break;
                case "RejectDrilldown2":
                    break;
            }
        }

        /// <summary>
        /// On Loaded the view sets this command's callback to its render method. Until then,
        /// UpdateReport does nothing.
        /// </summary>
        public UpdateReportCommand GetUpdateReportCommand { get; set; }

        public ViewCommand TriggeredViewCommand {
            get {
                return m_triggeredViewCommand;
            }

            set {
                m_triggeredViewCommand = value;
                OnPropertyChanged("TriggeredViewCommand", false);
            }
        }

        private ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.Percent, 0);

        public ZoomSettings ZoomSettings {
            get {
                return m_zoomSettings;
            }

            set {
                m_zoomSettings = value;
                OnPropertyChanged("ZoomSettings", false);
            }
        }

        /// <summary>
        /// ReportDataReady is true because example data is already present. The view therefore
        /// renders on its first Loaded event without waiting for UpdateReport.
        /// </summary>
        public TopNRejectViewModel() {
            InsertTestData();

            GetUpdateReportCommand = new UpdateReportCommand() { ReportDataReady = true };
        }

        public void UpdateReport() {
            GetUpdateReportCommand.UpdateReport();
        }

        /// <summary>
        /// Keys that are missing leave the existing values in place. ExampleReport is always
        /// cleared, so the view shows the report container after rendering. The zoom is written to
        /// the field directly, so no ZoomSettings notification is raised.
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings) {
            // Extract the report environment
            if (reportParameters.ContainsKey("LineName")) {
                m_reportEnvironment.LineName = reportParameters["LineName"];
            }

            if (reportParameters.ContainsKey("Subtitle")) {
                m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];
            }

            if (reportParameters.ContainsKey("QuavoriaReportLogo") && (reportParameters["QuavoriaReportLogo"] != null)) {
                m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);
            }

            // If the QuavoriaReportLogo key was also absent, the fallback copies whatever logo the
            // environment already held, such as the example logo.
            if (reportParameters.ContainsKey("CustomerReportLogo") && (reportParameters["CustomerReportLogo"] != null)) {
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
            } else {
                // Without its own logo the customer slot shows the Quavoria logo.
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;
            }

            m_reportEnvironment.ExampleReport = false;

            if (reportParameters.ContainsKey("ShowClassification")) {
                // Convert.ToBoolean accepts only "True" or "False" in any letter case and throws
                // FormatException for any other text.
                m_reportEnvironment.ShowClassification = System.Convert.ToBoolean(reportParameters["ShowClassification"]);
            }

            if (reportParameters.ContainsKey("Classification")) {
                // ResourceManager.GetString returns null for an unknown key. For example,
                // Classification "X" with no "Classification_X" resource leaves Classification
                // null.
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            }

            // The extra text is appended only when classification is shown. Without a
            // Classification key, it is appended to the previous value.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText")) {
                m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];
            }

            // Cache the zoom state for once the report has appeared
            m_zoomSettings = zoomSettings;
        }

        /// <summary>
        /// A null argument keeps the current list. A call that passes only rejects therefore leaves
        /// the example overview, filter and status data in place.
        /// </summary>
        public void InsertData(List<TopNReject_Record> reject_Records, List<ResultCountOverviewOds_Record> resultCountOverviewOds_Records, List<FilterDocOds_Record> filterDocOds_Records, List<StatusMessageSv> statusMessageSvs = null) {
            if (reject_Records != null) {
                m_rejects = reject_Records;
            }

            if (resultCountOverviewOds_Records != null) {
                m_resultCountOverview = resultCountOverviewOds_Records;
            }

            if (filterDocOds_Records != null) {
                m_filter = filterDocOds_Records;
            }

            if (statusMessageSvs != null) {
                m_statusMessage = statusMessageSvs;
            }
        }

        /// <summary>
        /// Gives every data source a value, so the example report renders four reject rows, two
        /// count rows and six filter rows.
        /// </summary>
        private void InsertTestData() {
            m_rejects = new List<TopNReject_Record> {
                new TopNReject_Record(10, "Error 1", 100, "1", ""),
                new TopNReject_Record(20, "Error 2", 200, "2", ""),
                new TopNReject_Record(30, "Error 3", 300, "3", ""),
                new TopNReject_Record(40, "Error 4", 400, "4", ""),
            };

            m_resultCountOverview = new List<ResultCountOverviewOds_Record> {
                new ResultCountOverviewOds_Record(100, 2, 102, 0) {Identifier = "RepOverall"},
                new ResultCountOverviewOds_Record(100, 2, 102, 0) {Identifier = "RepListFilter"}
            };

            m_filter = new List<FilterDocOds_Record> {
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1),
                new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_FirstErrorCode", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_ErrorNrId", "All", 1),
            };

            m_statusMessage = new List<StatusMessageSv>();

            string reportLogo = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";

            m_reportEnvironment = new ReportEnvironment() {
                ExampleReport = true,
                LineName = RepLangResource.RepLine + " A ",
                SubtitleInfo = RepLangResource.RepLastN,
                CustomerReportLogo = reportLogo,
                QuavoriaReportLogo = reportLogo
            };
        }
    }
}
