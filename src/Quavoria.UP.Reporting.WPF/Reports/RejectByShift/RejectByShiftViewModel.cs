/*
 * Supplies the data of the reject-by-shift report through small getter interfaces. Besides the
 * reject, result count overview, filter and status lists, it derives a RejectByShiftParameters
 * object from the counts and the rejects, and rebuilds it each time InsertData runs. The
 * constructor fills example data and marks the update command as ready. A host replaces that
 * content through SetReportEnviroment and InsertData, then calls UpdateReport. TriggerZoomChanged
 * and ProcessViewCommand store zoom changes and hyperlink commands as notifying properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.WPF.Tools;

using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Interfaces;

using Quavoria.UP.Reporting.LangResource;

using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.RejectByShift
{
    public class RejectByShiftViewModel
        : ViewModelBase
        , IGetResultCountOverviewOds
        , IGetTbRejectSv
        , IGetRejectByShiftParameters
        , IGetFilterDocOds
        , IGetStatusMessageSv
        , IGetReportEnvironment
        , IZoomChanged
        , IGetZoomSettings
        , IProcessViewCommand
        , IUpdateReportCommand
    {
        #region data
        /// <summary>
        /// Result count records; NewRejectByShiftParameters takes its counts from these.
        /// </summary>
        private List<ResultCountOverviewOds_Record>  m_resultCountOverview;
        private List<TbRejectSv_Record>             m_tbReject;
        /// <summary>
        /// Derived rather than supplied by callers: rebuilt from m_resultCountOverview and
        /// m_tbReject whenever InsertData or InsertTestData runs.
        /// </summary>
        private RejectByShiftParameters             m_rejectByShiftParameters;
        private List<FilterDocOds_Record>             m_filter;
        private List<StatusMessageSv>               m_statusMessage;
        private ReportEnvironment                   m_reportEnvironment;
        #endregion // data

        #region IToolInterfaces
        public List<TbRejectSv_Record> GetTbRejectSv()
        {
            return m_tbReject;
        }

        public List<ResultCountOverviewOds_Record> GetResultCountOverviewOds()
        {
            return m_resultCountOverview;
        }

        public RejectByShiftParameters GetRejectByShiftParameters()
        {
            return m_rejectByShiftParameters;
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
        /// Starts with mode Percent and percent 0, until TriggerZoomChanged or SetReportEnviroment
        /// replaces it.
        /// </summary>
        private ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.Percent, 0);

        public ZoomSettings GetZoomSettings()
        {
            return m_zoomSettings;
        }

        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            // Assigns through the property so that PropertyChanged fires.
            ZoomSettings = zoomSettings;
        }

        public void ProcessViewCommand(ViewCommand cmd)
        {
            // Stored first and published through PropertyChanged, so observers see every command,
            // including names the switch does not match.
            TriggeredViewCommand = cmd;

            switch (cmd.Command)
            {
                // Both command names carry TypeName, ShiftId and ErrorCode; TryGetValue leaves the
                // variable null when a key is missing instead of throwing.
                case "TsRejectByShift":
                    {
                        string RejectTypeName;
                        cmd.Parameters.TryGetValue("TypeName", out RejectTypeName);

                        string RejectShiftId;
                        cmd.Parameters.TryGetValue("ShiftId", out RejectShiftId);

                        string RejectErrorCode;
                        cmd.Parameters.TryGetValue("ErrorCode", out RejectErrorCode);
                    }
                    break;
                case "TsRejectByShift2":
                    {
                        string RejectTypeName;
                        cmd.Parameters.TryGetValue("TypeName", out RejectTypeName);

                        string RejectShiftId;
                        cmd.Parameters.TryGetValue("ShiftId", out RejectShiftId);

                        string RejectErrorCode;
                        cmd.Parameters.TryGetValue("ErrorCode", out RejectErrorCode);
                    }
                    break;
            }

        }

        #endregion // IToolInterfaces

        #region UpdateReportCommand
        /// <summary>
        /// The constructor creates it with ReportDataReady set; UpdateReport calls into it.
        /// </summary>
        public UpdateReportCommand GetUpdateReportCommand { get; set; }
        #endregion // UpdateReportCommand

        #region Properties
        private ViewCommand m_triggeredViewCommand;
        public ViewCommand TriggeredViewCommand
        {
            get => m_triggeredViewCommand;
            set
            {
                m_triggeredViewCommand = value;
                OnPropertyChanged("TriggeredViewCommand");
            }
        }

        public ZoomSettings ZoomSettings
        {
            get => m_zoomSettings;
            set
            {
                m_zoomSettings = value;
                OnPropertyChanged("ZoomSettings");
            }
        }


        #endregion // Properties

        #region constructors
        public RejectByShiftViewModel()
        {
            // InsertTestData also builds m_rejectByShiftParameters, which reads the example lists
            // it has just set.
            InsertTestData();
            GetUpdateReportCommand = new UpdateReportCommand();
            GetUpdateReportCommand.ReportDataReady = true;
        }
        #endregion // constructors
        #region methods
        /// <summary>
        /// Triggers a fresh render through the shared command; call it after InsertData so that the
        /// rebuilt parameters are used.
        /// </summary>
        public void UpdateReport()
        {
            GetUpdateReportCommand.UpdateReport();
        }

        /// <summary>
        /// Absent keys keep the current values, and ExampleReport is always cleared. Logo paths
        /// pass through UtilityTools.GetLogo, and the zoom is stored without a notification.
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

            if (reportParameters.ContainsKey("QuavoriaReportLogo") && reportParameters["QuavoriaReportLogo"] != null)
            {
                m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);
            }

            // Without a customer logo the Quavoria logo is used for both, so the report never has
            // an empty customer logo slot.
            if (reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null)
            {
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
            }
            else
            {
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;
            }

            m_reportEnvironment.ExampleReport = false;

            // Convert.ToBoolean accepts "true" or "False" in any casing, gives false for null and
            // throws FormatException for other text.
            if (reportParameters.ContainsKey("ShowClassification"))
            {
                m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);
            }

            // For example, a Classification of "X" stores the localized text for
            // "Classification_X".
            if (reportParameters.ContainsKey("Classification"))
            {
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            }

            // Appended after a space, and only while the classification is shown.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
            {
                m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];
            }

            m_zoomSettings = zoomSettings;
        }

        /// <summary>
        /// A null list keeps the one already held, which at first is the example data. headerTitle
        /// is used as given, null included, because the parameters are rebuilt on every call.
        /// </summary>
        public void InsertData(List<TbRejectSv_Record> tbReject, List<ResultCountOverviewOds_Record> resultCountOverviewOds_Records, string headerTitle, List<FilterDocOds_Record> filterDocOds_Records, List<StatusMessageSv> statusMessageSvs = null)
        {
            if (tbReject != null)
            {
                m_tbReject = tbReject;
            }

            if (resultCountOverviewOds_Records != null)
            {
                m_resultCountOverview = resultCountOverviewOds_Records;
            }

            // Must run after both lists above are assigned, since it reads them; called earlier,
            // it would derive the counts and Selected from the old data.
            m_rejectByShiftParameters = NewRejectByShiftParameters(headerTitle);

            if (filterDocOds_Records != null)
            {
                m_filter = filterDocOds_Records;
            }

            if (statusMessageSvs != null)
            {
                m_statusMessage = statusMessageSvs;
            }
        }

        private void InsertTestData()
        {
            m_tbReject = new List<TbRejectSv_Record>()
            {
                new TbRejectSv_Record("Frühschicht", 1, "Beveloid laut", 10, "4005", 4005, false)
                , new TbRejectSv_Record("Frühschicht", 1, "Beveloid laut", 10, "4005", 4005, false)
                , new TbRejectSv_Record("Frühschicht", 1, "Crest hoch", 11, "4005", 4005, false)
                , new TbRejectSv_Record("Tagschicht", 2, "Beveloid laut", 10, "4005", 4005, false)
                , new TbRejectSv_Record("Tagschicht", 2, "Beveloid laut", 10, "4005", 4005, false)
                , new TbRejectSv_Record("Tagschicht", 2, "Crest hoch", 11, "4005", 4005, false)
            };

            m_resultCountOverview = new List<ResultCountOverviewOds_Record>()
            {
                new ResultCountOverviewOds_Record(100, 2, 102, 0) {Identifier = "RepOverall"},
                new ResultCountOverviewOds_Record(100, 2, 102, 0) {Identifier = "RepListFilter"},
            };
            ;

            // Built after m_tbReject and m_resultCountOverview so that it sees the example lists.
            m_rejectByShiftParameters = NewRejectByShiftParameters("Base Type");

            m_filter = new List<FilterDocOds_Record>()
            {
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1),
                new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_FirstErrorCode", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_ErrorNrId", "All", 1),
            };

            m_statusMessage = new List<StatusMessageSv>();

            var logo = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
            m_reportEnvironment = new ReportEnvironment()
            {
                ExampleReport = true
                ,LineName = RepLangResource.RepLine + " A "
                ,SubtitleInfo = RepLangResource.RepLastN
                ,CustomerReportLogo = logo
                ,QuavoriaReportLogo = logo
            };
        }

        /// <summary>
        /// The counts come from the overall record (Id 1), or the first one when there is none;
        /// Selected lists the types of the rejects.
        /// </summary>
        private RejectByShiftParameters NewRejectByShiftParameters(string headerTitle)
        {
            var parameters = new RejectByShiftParameters() { HeaderTitle = headerTitle };
            // A null list gives null at both steps and the counts stay 0. A list without Id 1
            // falls back to its first record, and an empty list leaves every count at 0.
            ResultCountOverviewOds_Record count = m_resultCountOverview?.FirstOrDefault(i => i.Id == 1) ?? m_resultCountOverview?.FirstOrDefault();
            if (count != null)
            {
                parameters.Good = count.GoodUnits;
                parameters.Reject = count.BadUnits;
                parameters.Suspicious = count.Warnings;
                parameters.Critical = count.NotEvaluatedUnits;
                parameters.Total = count.AllUnits;
            }
            // Each distinct Type appears once, joined by a comma and a space: types A, A and B
            // give "A, B". With no reject list the result is an empty string.
            parameters.Selected = m_tbReject == null ? "" : string.Join(", ", m_tbReject.Select(i => i.Type).Distinct());
            return parameters;
        }

        #endregion // methods





    }
}
