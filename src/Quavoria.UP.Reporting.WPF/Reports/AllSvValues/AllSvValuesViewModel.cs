/*
 * Supplies the data of the all-single-values report to its view through the small getter
 * interfaces that the view casts its DataContext to. The constructor fills example lists and an
 * example ReportEnvironment and marks the update command's data as ready, so the view renders at
 * once on load but keeps the example hidden. A host then calls SetReportEnviroment and InsertData,
 * followed by UpdateReport, to replace that content; the getters return the stored list references
 * themselves. Zoom changes come back from the view through TriggerZoomChanged and are kept for the
 * next render.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


using System.Windows.Automation.Provider;

using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.WPF.Tools;

using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Interfaces;

using Quavoria.UP.Reporting.LangResource;

using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.AllSvValues
{
    public class AllSvValuesViewModel
        : ViewModelBase
        , IGetSValue_Record
        , IGetRejectMessagesOds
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
        /// These four lists start with example content and are replaced only by non-null arguments
        /// to InsertData.
        /// </summary>
        private List<SValue_Record>  m_singleValues;
        private List<RejectMessageOds_Record>  m_rejectMessagesOds;
        private List<FilterDocOds_Record>             m_filter;
        private List<StatusMessageSv>               m_statusMessage;
        /// <summary>
        /// SetReportEnviroment changes this field by field, so it must already exist; the
        /// constructor creates it through InsertTestData.
        /// </summary>
        private ReportEnvironment                   m_reportEnvironment;
        #endregion // data

        #region IToolInterfaces
        public List<SValue_Record> GetSValue_Record()
        {
            return m_singleValues;
        }

        public List<RejectMessageOds_Record> GetRejectMessageOds()
        {
            return m_rejectMessagesOds;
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
        /// Mode Percent with percent 0: the view applies the mode but leaves the viewer's percent
        /// unchanged until a real zoom has been recorded.
        /// </summary>
        private ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.Percent, 0);

        public ZoomSettings GetZoomSettings()
        {
            return m_zoomSettings;
        }

        /// <summary>
        /// Assigns through the ZoomSettings property so that PropertyChanged is raised;
        /// SetReportEnviroment instead writes the field directly.
        /// </summary>
        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            ZoomSettings = zoomSettings;
        }

        public void ProcessViewCommand(ViewCommand cmd)
        {
            // Publishing the command as a notifying property lets bound observers react to report
            // hyperlinks; the switch matches no command of its own.
            TriggeredViewCommand = cmd;

            switch (cmd.Command)
            {
                default:
                    break;
            }

        }

        #endregion // IToolInterfaces

        #region UpdateReportCommand
        /// <summary>
        /// Read by the view when it loads; the view registers its ShowReport on the instance it
        /// finds at that time.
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
        public AllSvValuesViewModel()
        {
            // Example data is filled in before the command is created, so the data already exists
            // when the command reports it as ready.
            InsertTestData();
            GetUpdateReportCommand = new UpdateReportCommand();
            // With data marked ready, the view shows the report on its first load without waiting
            // for UpdateReport.
            GetUpdateReportCommand.ReportDataReady = true;
        }
        #endregion // constructors
        #region methods
        /// <summary>
        /// Re-renders through the command the view registered ShowReport on. Call it after
        /// SetReportEnviroment and InsertData, because ShowReport reads the getters at render time.
        /// </summary>
        public void UpdateReport()
        {
            GetUpdateReportCommand.UpdateReport();
        }

        /// <summary>
        /// Absent keys leave the current values, which start as the example environment.
        /// ExampleReport is always cleared, so the view makes the container visible after the next
        /// render.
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

            // A missing or null customer logo falls back to the Quavoria logo set just above.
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

            // The value selects a localized text: a Classification of "X" looks up
            // "Classification_X".
            if (reportParameters.ContainsKey("Classification"))
            {
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            }

            // Extra text is appended only while the classification is shown, after one space; for
            // example "Internal" and "A" give "Internal A". Without a Classification key, the text
            // is appended to the previous classification.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
            {
                m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];
            }

            // Stored without a change notification; the view reads it on the next ShowReport.
            m_zoomSettings = zoomSettings;
        }

        /// <summary>
        /// A null argument keeps the list already held, which is the example list if nothing has
        /// been inserted yet; pass an empty list to clear one. statusMessageSvs may be left out.
        /// </summary>
        public void InsertData(List<SValue_Record> singleValues, List<RejectMessageOds_Record> reject_Messages, List<FilterDocOds_Record> filterDocOds_Records, List<StatusMessageSv> statusMessageSvs = null)
        {
            if (singleValues != null)
            {
                m_singleValues = singleValues;
            }

            if (reject_Messages != null)
            {
                m_rejectMessagesOds = reject_Messages;
            }

            if (filterDocOds_Records != null)
            {
                m_filter = filterDocOds_Records;
            }

            if (statusMessageSvs != null)
            {
                m_statusMessage = statusMessageSvs;
            }
        }

        private enum eXCategory
        {
            Index = 0
            ,IndexTime
            ,Time
            ,ProdTime
        }

        /// <summary>
        /// Example content for the time before a host supplies data; ExampleReport = true makes the
        /// view render it but keep the container hidden.
        /// </summary>
        private void InsertTestData()
        {
            m_singleValues = new List<SValue_Record>()
            {
                new SValue_Record(1, "3-D", "Input", "Crest", "Max", "VS1-Mix", "3700", "10.1", "12,6", "6", "U"),
                new SValue_Record(1, "3-C", "Input", "Crest", "Max", "VS1-Mix", "3700", "10.1", "12,6", "6", "U"),
                new SValue_Record(1, "4-D", "Input", "Crest", "Max", "VS1-Mix", "3700", "10.1", "12,6", "6", "U"),
                new SValue_Record(1, "4-C", "Input", "Crest", "Max", "VS1-Mix", "3700", "10.1", "12,6", "6", "U"),
            };

            m_rejectMessagesOds = new List<RejectMessageOds_Record>()
            {
                new RejectMessageOds_Record()
                {
                    AgeOfUnit = "Old",
                    BaseType = "3264",
                    Bench = "TB1",
                    Channel = "VS1-Synch",
                    DateTime = DateTime.Parse("2021-03-03 14:20"),
                    ErrorCode = "123",
                    ErrorSequenceNumber = 1,
                    ErrorText = "Faulty transmission",
                    FirstError = 1,
                    Instrument = "Spectrum",
                    IpParam = "Max",
                    Limit = "120",
                    Location = "InputShaft",
                    Mode = "4-D",
                    PkIdent = 4711,
                    Position = "99",
                    ProductionDate = "2021-03-03 11:05",
                    Result = "NOK",
                    ResultIdx = 2,
                    Serial = "SABC12345",
                    TestKindId = 1,
                    TestKindName = "Series",
                    ThisLast = true,
                    ThisLastRepeated = 1,
                    ThisLastResult = 2,
                    Time = "2021-03-03 14:21",
                    TimeOfFirstTest = DateTime.Parse("2021-01-02 10:20"),
                    TimeOfLastTest = DateTime.Parse("2021-03-03 14:20"),
                    Type = "AVR",
                    Unit ="g",
                    Value = "118",
                },
                     new RejectMessageOds_Record()
                {
                    AgeOfUnit = "new",
                    BaseType = "3265",
                    Bench = "TB2",
                    Channel = "VS2-Synch",
                    DateTime = DateTime.Parse("2021-03-03 14:20"),
                    ErrorCode = "124",
                    ErrorSequenceNumber = 1,
                    ErrorText = "Faulty transmission",
                    FirstError = 1,
                    Instrument = "Crest",
                    IpParam = "Max",
                    Limit = "120",
                    Location = "InputShaft",
                    Mode = "5-D",
                    PkIdent = 4711,
                    Position = "99",
                    ProductionDate = "2021-03-03 11:05",
                    Result = "NOK",
                    ResultIdx = 2,
                    Serial = "SABC12345",
                    TestKindId = 1,
                    TestKindName = "Series",
                    ThisLast = true,
                    ThisLastRepeated = 1,
                    ThisLastResult = 2,
                    Time = "2021-03-03 14:2",
                    TimeOfFirstTest = DateTime.Parse("2021-01-02 10:20"),
                    TimeOfLastTest = DateTime.Parse("2021-03-03 14:20"),
                    Type = "AVR",
                    Unit ="g",
                    Value = "11)",
                },
            };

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

            // The same image is used for both logos.
            var logo = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
            m_reportEnvironment = new ReportEnvironment()
            {
                ExampleReport = true,
                LineName = RepLangResource.RepLine + " A ",
                SubtitleInfo = "SN4711",
                CustomerReportLogo = logo,
                QuavoriaReportLogo = logo,
            };
        }

        #endregion // methods





    }
}
