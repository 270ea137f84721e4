/*
 * Supplies the overview view with its report data, parameters, environment and zoom through small
 * getter interfaces that the view reads on each render. The constructor fills sample counts,
 * filters and an example environment, then marks the data ready so the view shows an example on
 * first load. InsertData later replaces the counts with real data, computes roll-ups and warning
 * levels. SetReportEnviroment overwrites parts of the environment and the zoom, and UpdateReport
 * goes through the command whose entry point the view set to its own ShowReport. Zoom changes and
 * clicked report links arrive from the view and are published as notifying properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.ResultCountOverview
{
    public class ResultCountOverviewViewModel :
        ViewModelBase,
        IGetTestResultCountOds,
        IGetResultCountParameters,
        Base.Interfaces.IGetFilterDocOds,
        IGetStatusMessageSv,
        IGetReportEnvironment,
        IZoomChanged,
        IGetZoomSettings,
        IProcessViewCommand,
        IUpdateReportCommand
    {
        private enum eXCategory { Index, IndexTime, Time, ProdTime }

        /// <summary>
        /// Count records, including the roll-up rows computed by TotalRollup, each carrying a
        /// WarningLevel for the report.
        /// </summary>
        List<TestResultCountOds_Record> m_resultCount;
        ResultCountParameters m_resultCountParameters;
        private List<FilterDocOds_Record> m_filter;
        private List<StatusMessageSv> m_statusMessage;
        /// <summary>
        /// Created with sample values in InsertTestData, so SetReportEnviroment depends on the
        /// constructor having run first.
        /// </summary>
        private ReportEnvironment m_reportEnvironment;
        private RegexpMatch m_regBenchSort;
        private ViewCommand m_triggeredViewCommand;

        public List<TestResultCountOds_Record> GetTestResultCountOds()
        {
            return m_resultCount;
        }

        public ResultCountParameters GetResultCountParameters()
        {
            return m_resultCountParameters;
        }

        public List<FilterDocOds_Record> GetFilterDocOds()
        {
            return m_filter;
        }

        public List<StatusMessageSv> GetStatusMessageSv()
        {
            return m_statusMessage;
        }

        public ReportEnvironment GetReportEnvironment()
        {
            return m_reportEnvironment;
        }

        /// <summary>
        /// Percent mode with 0 percent leaves the viewer's current percent untouched when the view
        /// applies it.
        /// </summary>
        private ZoomSettings m_zoomSettings = new ZoomSettings(Base.Models.ZoomSetting.Percent, 0);

        public ZoomSettings GetZoomSettings()
        {
            return m_zoomSettings;
        }

        /// <summary>
        /// Goes through the property setter, so listeners are notified; SetReportEnviroment writes
        /// the field directly without notification.
        /// </summary>
        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            ZoomSettings = zoomSettings;
        }

        public void ProcessViewCommand(ViewCommand cmd)
        {
            // Publishing the command through the notifying property is how the click reaches other
            // listeners.
            TriggeredViewCommand = cmd;
            if (cmd.Command == "TopNReject") //tests via TopN
            {
                cmd.Parameters.TryGetValue("Sender", out string sender);
                cmd.Parameters.TryGetValue("FunctionName", out string functionName);
                cmd.Parameters.TryGetValue("TypeName", out string typeName);
                cmd.Parameters.TryGetValue("BenchName", out string benchName);
            }
        }

        public UpdateReportCommand GetUpdateReportCommand { get; set; }

        public ViewCommand TriggeredViewCommand
        {
            get => m_triggeredViewCommand;
            set
            {
                m_triggeredViewCommand = value;
                OnPropertyChanged(nameof(TriggeredViewCommand));
            }
        }

        public ZoomSettings ZoomSettings
        {
            get => m_zoomSettings;
            set
            {
                m_zoomSettings = value;
                OnPropertyChanged(nameof(ZoomSettings));
            }
        }


        /// <summary>
        /// Sample data is loaded and marked ready before the view's Loaded handler reads the
        /// command.
        /// </summary>
        public ResultCountOverviewViewModel()
        {
            InsertTestData();
            GetUpdateReportCommand = new UpdateReportCommand();
            GetUpdateReportCommand.ReportDataReady = true;
        }

        /// <summary>
        /// Redraws through the command, which the view has connected to its ShowReport.
        /// </summary>
        public void UpdateReport()
        {
            GetUpdateReportCommand.UpdateReport();
        }

        /// <summary>
        /// Only the keys present overwrite the environment, so missing keys keep their earlier or
        /// sample values. With no customer logo, the Quavoria logo is used for both. ExampleReport
        /// is always cleared here, which makes the view show the host.
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
        {
            if (reportParameters.ContainsKey("LineName"))
            {
                m_reportEnvironment.LineName = reportParameters["LineName"];
            }


            if (reportParameters.ContainsKey("Subtitle"))
            {
                m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];
            }

            // A present key with a null value is treated like a missing key.
            if (reportParameters.ContainsKey("QuavoriaReportLogo") && reportParameters["QuavoriaReportLogo"] != null)
            {
                m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);
            }

            if (reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null)
            {
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
            }
            else
            {
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;
            }

            m_reportEnvironment.ExampleReport = false;

            // Convert.ToBoolean accepts only "True" or "False" in any letter case and throws a
            // FormatException on other text.
            if (reportParameters.ContainsKey("ShowClassification"))
            {
                m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);
            }

            if (reportParameters.ContainsKey("Classification"))
            {
                // The value is prefixed with "Classification_" to form the key that is looked up
                // for a localized string.
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            }

            // ShowClassification may come from this call or an earlier one. The extra text is
            // appended, after a space, to whatever Classification holds at this point.
            if (m_reportEnvironment.ShowClassification)
            {
                if (reportParameters.ContainsKey("ClassificationAddText"))
                {
                    m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];
                }
            }
            // Only stored; the view picks it up on its next render.
            m_zoomSettings = zoomSettings;
        }

        public void InsertData(List<TestResultCountOds_Record> resultCount, string tableHeader, List<FilterDocOds_Record> filterDocOds_Records, List<StatusMessageSv> statusMessageSvs = null, bool update = false)
        {
            // With update true or null counts, the earlier counts and their warning levels are
            // kept.
            if (resultCount != null && !update)
            {
                //Bench Name All is an empty string
                m_regBenchSort = new RegexpMatch("", "");

                m_resultCount = resultCount;
                //calculate the total roll ups including ALL SortCol
                TotalRollup tr = new TotalRollup(m_regBenchSort);
                tr.Evaluate(m_resultCount);

                foreach (TestResultCountOds_Record r in m_resultCount)
                {
                    // Thresholds 10 and 15 here differ from the 50 and 5 used for the sample data.
                    SetWarningLevel(r, 10, 15);
                }
            }

            // Replaced on every call, even when the counts are kept.
            m_resultCountParameters = new ResultCountParameters { TableHeaderTitle = tableHeader };

            // Null filter or status lists keep the previous lists instead of clearing them.
            if (filterDocOds_Records != null)
            {
                m_filter = filterDocOds_Records;
            }

            if (statusMessageSvs != null)
            {
                m_statusMessage = statusMessageSvs;
            }

        }

        /// <summary>
        /// The sample environment has ExampleReport set, which keeps the view's container hidden
        /// until real data is inserted.
        /// </summary>
        private void InsertTestData()
        {
            m_regBenchSort = new RegexpMatch("", "");

            m_resultCount = new List<TestResultCountOds_Record>
            {
                new TestResultCountOds_Record("TB1","T123", 2115, 25, 2140, 123, 1, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB2","T123", 2115, 15, 2130, 123, 2, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB3","T123", 2115, 15, 2130, 123, 3, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB1","T124", 2115, 15, 2130, 124, 1, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB2","T124", 2115, 75, 2180, 124, 2, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB3","T124", 2115, 15, 2130, 124, 3, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB1","T125", 2115, 15, 2130, 125, 1, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB2","T125", 2115, 15, 2130, 125, 2, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38")),
                new TestResultCountOds_Record("TB3","T125", 2115, 200, 2315, 125, 3, DateTime.Parse("2021-03-03 14:20"), DateTime.Parse("2021-03-27 11:38"))
            };


            TotalRollup tr = new TotalRollup(m_regBenchSort);
            tr.Evaluate(m_resultCount);

            foreach(TestResultCountOds_Record r in m_resultCount)
            {
                SetWarningLevel(r, 50, 5);
            }


            m_resultCountParameters = new ResultCountParameters();
            m_resultCountParameters.TableHeaderTitle = "Types";

            m_filter = new List<FilterDocOds_Record>
            {
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1),
                new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_FirstErrorCode", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_ErrorNrId", "All", 1),
            };

            // An empty list, not null, so the view can still bind the StatusMessageSv data source.
            m_statusMessage = new List<StatusMessageSv>();

            //only for testing
            string uri = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
 

            m_reportEnvironment = new ReportEnvironment()
            {
                ExampleReport = true,
                LineName = LangResource.RepLangResource.RepLine + " A ",
                SubtitleInfo = LangResource.RepLangResource.RepLastN,
                CustomerReportLogo = uri,
                QuavoriaReportLogo = uri
            };
        }


        /// <summary>
        /// Level 1 marks too few tested units; otherwise the level grows with the reject percentage
        /// from 2 up to 5.
        /// </summary>
        protected void SetWarningLevel(TestResultCountOds_Record r, float minTestedForWarning, float nokForWarningPc)
        {   //evaluate the summary rows with the same rules as Top N
            // This early return also avoids dividing by zero when AllUnits is 0 and the threshold
            // is not negative.
            if (r.AllUnits <= minTestedForWarning)
            {
                r.WarningLevel = 1;
                return;
            }

            // Example with thresholds 10 and 15: 200 units with 10 bad give nokPc 5. rangePc is 5,
            // so lv is (int)(1 + 2) = 3.
            float nokPc = (float)r.BadUnits / (float)r.AllUnits * 100;
            float rangePc = nokForWarningPc / 3; //5 levels; normal ... severe
            // The int cast truncates, so a level rises only when a full rangePc step is reached.
            // With no bad units the level is 2.
            int lv = (int)((nokPc / rangePc) + 2); // 2 is becomes 0 as a minimum level starts with 2 

            // Any reject rate of at least three steps, 15 percent in the example, ends at 5.
            lv = (lv <= 5) ? lv : 5; //max 5;
            r.WarningLevel = lv;
        }
    }
}
