/*
 * Holds the data of a reject messages report, its report environment and its zoom state, and hands
 * each piece out through small getter interfaces that a report view casts its DataContext to. The
 * parameterless constructor fills example data and marks the update command's data as ready, so a
 * view can render at once. Callers replace data with InsertData and SetReportEnviroment, then call
 * UpdateReport to have the command redraw the view. Zoom changes and hyperlink commands from the
 * view come back through TriggerZoomChanged and ProcessViewCommand, and both raise
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.RejectMessages
{
    /// <summary>
    /// Each implemented interface exposes one value or action to the view, and the constructor
    /// fills every field behind them before any getter can be called.
    /// </summary>
    public class RejectMessagesViewModel : ViewModelBase, IGetRejectMessagesOds, IGetAdditionalInfoOds, IGetFilterDocOds, IGetStatusMessageSv, IGetReportEnvironment, IZoomChanged, IGetZoomSettings, IProcessViewCommand, IUpdateReportCommand
    {
        /// <summary>
        /// The lists are replaced as whole objects by InsertData, never merged, and the getters
        /// return the stored list references.
        /// </summary>
        List<RejectMessageOds_Record> m_rejectMessagesOds;
        List<AdditionalInfoOds_Record> m_additionalInfoOds;
        List<FilterDocOds_Record> m_filter;
        List<StatusMessageSv> m_statusMessage;
        ReportEnvironment m_reportEnvironment;
        /// <summary>
        /// Starts at full page until SetReportEnviroment or a zoom change from the view replaces
        /// it.
        /// </summary>
        ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.FullPage);

        /// <summary>
        /// From IGetRejectMessagesOds
        /// </summary>
        public List<RejectMessageOds_Record> GetRejectMessageOds() { return m_rejectMessagesOds; }

        /// <summary>
        /// From IGetAdditionalInfoOds
        /// </summary>
        public List<AdditionalInfoOds_Record> GetAdditionalInfoOds(string pkIdent)
        {
            // FindAll returns a new list of the matching records, which is empty when none match;
            // the stored list is non-null because the constructor fills it and InsertData ignores
            // null.
            return m_additionalInfoOds.FindAll(item => item.PkIdent == pkIdent);
        }

        /// <summary>
        /// From IGetFilterDocOds
        /// </summary>
        public List<FilterDocOds_Record> GetFilterDocOds() { return m_filter; }

        /// <summary>
        /// From IGetStatusMessageSv
        /// </summary>
        public List<StatusMessageSv> GetStatusMessageSv() { return m_statusMessage; }

        /// <summary>
        /// From IGetReportEnvironment
        /// </summary>
        public ReportEnvironment GetReportEnvironment() { return m_reportEnvironment; }

        /// <summary>
        /// From IGetZoomSettings
        /// </summary>
        public ZoomSettings GetZoomSettings() { return m_zoomSettings; }

        /// <summary>
        /// From IZoomChanged
        /// </summary>
        /// <param name="zoomSettings"></param>
        public void TriggerZoomChanged(ZoomSettings zoomSettings) { ZoomSettings = zoomSettings; }

        /// <summary>
        /// Process the command triggered from the ViewPage
        /// </summary>
        /// <param name="cmd">Process the command</param>
        public void ProcessViewCommand(ViewCommand cmd)
        {
            // The command is stored through the property so PropertyChanged fires before any
            // branch runs, and every command is recorded whether its name is known or not.
            TriggeredViewCommand = cmd;  // Stores for visualization and later storing
            string command = cmd.Command;
            // TryGetValue leaves the local null when a key is missing, so an absent Sender or
            // FunctionName is not an error.
            cmd.Parameters.TryGetValue("Sender", out string sender);
            cmd.Parameters.TryGetValue("FunctionName", out string functionName);
            // Each recognized command reads its own set of keys and returns; a name that matches
            // no branch ends the method after the two reads above.
            if (command == "DownloadArchive")
            {
                cmd.Parameters.TryGetValue("PkIdent", out string pkIdent);
                return;
            }

            // SvValues and TestReport share one branch and read the same keys.
            if (command == "SvValues" || command == "TestReport")
            {
                cmd.Parameters.TryGetValue("PkIdent", out string pkIdent);
                cmd.Parameters.TryGetValue("Serial", out string serial);
                return;
            }

            if (command == "ShowStatistics")
            {
                cmd.Parameters.TryGetValue("SerialTime", out string serialTime);
                cmd.Parameters.TryGetValue("Serial", out string serial);
                cmd.Parameters.TryGetValue("TestKind", out string testKind);
                cmd.Parameters.TryGetValue("Instrument", out string instrument);
                cmd.Parameters.TryGetValue("IpParam", out string ipParam);
                cmd.Parameters.TryGetValue("Location", out string location);
                cmd.Parameters.TryGetValue("Mode", out string mode);
                cmd.Parameters.TryGetValue("Channel", out string channel);
                cmd.Parameters.TryGetValue("Bench", out string bench);
                cmd.Parameters.TryGetValue("Type", out string type);
                return;
            }

            if (command == "DownloadWav")
            {
                cmd.Parameters.TryGetValue("Url", out string wavFileNameUrl);
                return;
            }

            if (command == "SvalOfSerial")
            {
                cmd.Parameters.TryGetValue("Serial", out string serial);
                cmd.Parameters.TryGetValue("Instrument", out string instrument);
                cmd.Parameters.TryGetValue("IpParam", out string ipParam);
                cmd.Parameters.TryGetValue("Location", out string location);
                cmd.Parameters.TryGetValue("Mode", out string mode);
                cmd.Parameters.TryGetValue("Channel", out string channel);
                return;
            }
        }

        /// <summary>
        /// Command that will be invoked when to update the report
        /// </summary>
        public UpdateReportCommand GetUpdateReportCommand { get; set; }

        /// <summary>
        /// The most recent view command, that triggered the report
        /// Will be used to identify the desired scrolling
        /// </summary>
        public ViewCommand TriggeredViewCommand
        {
            get { return m_triggeredViewCommand; }
            // PropertyChanged is raised on every assignment, even when the same command object is
            // assigned again.
            set { m_triggeredViewCommand = value; OnPropertyChanged(nameof(TriggeredViewCommand)); }
        }
        ViewCommand m_triggeredViewCommand;

        /// <summary>
        /// The current zoom settings for the report display
        /// </summary>
        public ZoomSettings ZoomSettings
        {
            get { return m_zoomSettings; }
            // TriggerZoomChanged goes through this setter and notifies, while SetReportEnviroment
            // writes m_zoomSettings directly and raises no notification.
            set { m_zoomSettings = value; OnPropertyChanged(nameof(ZoomSettings)); }
        }

        /// <summary>
        /// Constructor for View in DesignMode
        /// </summary>
        public RejectMessagesViewModel()
        {
            // Example data is loaded before the command exists, so a view that reads
            // ReportDataReady on load finds data already present.
            InsertTestData();
            GetUpdateReportCommand = new UpdateReportCommand();
            // Marked ready here so a view shows the example content on its first load without
            // waiting for UpdateReport.
            GetUpdateReportCommand.ReportDataReady = true;
        }

        /// <summary>
        /// Does the update of the report by calling the delegate of the view, if any
        /// </summary>
        public void UpdateReport() { GetUpdateReportCommand.UpdateReport(); }

        /// <summary>
        /// Sets the needed data for the shift report
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
        {
            // Each key is optional, and a missing key keeps the previous value, which after
            // construction is the example value from InsertTestData; m_reportEnvironment is
            // changed in place, so it must already exist.
            if (reportParameters.ContainsKey("LineName")) { m_reportEnvironment.LineName = reportParameters["LineName"]; }
            if (reportParameters.ContainsKey("Subtitle")) { m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"]; }
            // A present key whose value is null is treated like a missing one and keeps the
            // earlier logo.
            if (reportParameters.ContainsKey("QuavoriaReportLogo") && reportParameters["QuavoriaReportLogo"] != null)
            { m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]); }
            // Without a usable customer logo, the customer logo takes whatever Quavoria logo is
            // set at this point, either the new one or the earlier one.
            if (reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null)
            { m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]); }
            else
            { m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo; } // Default take quavoria logo
            // Data set through this method is always marked as a real report, even though the
            // constructor started with an example.
            m_reportEnvironment.ExampleReport = false;
            // Convert.ToBoolean accepts "True" or "false" in any letter case, returns false for
            // null and throws FormatException for any other text.
            if (reportParameters.ContainsKey("ShowClassification")) { m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]); }
            // The value is looked up as a localized key with a prefix, so "Secret" looks up
            // "Classification_Secret".
            if (reportParameters.ContainsKey("Classification")) { m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]); }
            // The extra text is appended after one space only when classification is shown, judged
            // by the ShowClassification value after the update above, which may carry over from an
            // earlier call.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
            { m_reportEnvironment.Classification = m_reportEnvironment.Classification + " " + reportParameters["ClassificationAddText"]; }
            m_zoomSettings = zoomSettings;
        }

        /// <summary>
        /// Inserts the data into the shift table
        /// </summary>
        public void InsertData(List<RejectMessageOds_Record> reject_Messages,
                               List<AdditionalInfoOds_Record> additionalInfoOds_Records,
                               List<FilterDocOds_Record> filterDocOds_Records,
                               List<StatusMessageSv> statusMessageSvs = null)
        {
            // Null arguments leave the matching list unchanged, so a caller can update one list at
            // a time; passing an empty list empties that data source.
            if (reject_Messages != null) { m_rejectMessagesOds = reject_Messages; }
            if (additionalInfoOds_Records != null) { m_additionalInfoOds = additionalInfoOds_Records; }
            if (filterDocOds_Records != null) { m_filter = filterDocOds_Records; }
            if (statusMessageSvs != null) { m_statusMessage = statusMessageSvs; }
        }

        /// <summary>
        /// Creates some data for the view in design mode
        /// </summary>
        void InsertTestData()
        {
            // Two example reject records with different PkIdent values, returned by
            // GetRejectMessageOds until InsertData replaces them.
            m_rejectMessagesOds = new List<RejectMessageOds_Record>()
            {
                new RejectMessageOds_Record()
                {
                    AgeOfUnit = "Old", BaseType = "3264", Bench = "TB1", Channel = "VS1-Synch", DateTime = DateTime.Parse("2021-03-03 14:20"), ErrorCode = "123",
                    ErrorSequenceNumber = 1, ErrorText = "Certainly Kaputt", FirstError = 1, Instrument = "Spectrum",
                    IpParam = "Max", Limit = "120", Location = "InputShaft", Mode = "4-D", PkIdent = 4711, Position = "99",
                    ProductionDate = "2021-03-03 11:05", Result = "NOK", ResultIdx = 2, Serial = "SABC12345", TestKindId = 1, TestKindName = "Series",
                    ThisLast = true, ThisLastRepeated = 1, ThisLastResult = 2, Time = "2021-03-03 14:21", TimeOfFirstTest = DateTime.Parse("2021-01-02 10:20"),
                    TimeOfLastTest = DateTime.Parse("2021-03-03 14:20"), Type = "AVR", Unit = "g", Value = "118"
                },
                new RejectMessageOds_Record()
                {
                    AgeOfUnit = "new", BaseType = "3265", Bench = "TB2", Channel = "VS2-Synch", DateTime = DateTime.Parse("2021-03-03 14:20"), ErrorCode = "124",
                    ErrorSequenceNumber = 1, ErrorText = "Certainly Kaputt", FirstError = 1, Instrument = "Crest",
                    IpParam = "Max", Limit = "120", Location = "InputShaft", Mode = "5-D", PkIdent = 4712, Position = "99",
                    ProductionDate = "2021-03-03 11:06", Result = "NOK", ResultIdx = 2, Serial = "S 887766", TestKindId = 1, TestKindName = "Series",
                    ThisLast = true, ThisLastRepeated = 1, ThisLastResult = 2, Time = "2021-03-03 14:2", TimeOfFirstTest = DateTime.Parse("2021-01-02 10:20"),
                    TimeOfLastTest = DateTime.Parse("2021-03-03 14:20"), Type = "AVR", Unit = "g", Value = "11)"
                }
            };
            // Example additional info rows, two for each of the two keys used here.
            m_additionalInfoOds = new List<AdditionalInfoOds_Record>()
            {
                new AdditionalInfoOds_Record("4711", "WAV File Name", @"D:\Sound\S ABC12345.wav", @"http://localhost/DownloadWav?Sender=RejectMessagest&Name=SABC12345.wav"),
                new AdditionalInfoOds_Record("4711", "More Info", "Interesting on pkIdent 4711", ""),
                new AdditionalInfoOds_Record("4712", "WAV File Name", @"D:\Sound\S XYZ67895.wav", @"http://localhost/DownloadWav?Sender=RejectMessagest&Name=XYZ67895.wav"),
                new AdditionalInfoOds_Record("4712", "More Info", "Interesting", ""),
            };
            // Example filter entries returned by GetFilterDocOds.
            m_filter = new List<FilterDocOds_Record>()
            {
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1),
                new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_FirstErrorCode", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_ErrorNrId", "All", 1)
            };
            // An empty status list gives the status data source no rows instead of null.
            m_statusMessage = new List<StatusMessageSv>();
            // The same logo URL is used for both the customer and the Quavoria logo in the
            // example.
            string logoUrl = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
            // ExampleReport true marks this environment as example content; SetReportEnviroment
            // later sets it to false and overwrites only the fields whose keys it receives.
            m_reportEnvironment = new ReportEnvironment()
            { ExampleReport = true, LineName = RepLangResource.RepLine + " A ", SubtitleInfo = RepLangResource.RepLastN, CustomerReportLogo = logoUrl, QuavoriaReportLogo = logoUrl };
        }
    }
}
