/*
 * Holds the data behind a result-history rejects report and serves it through a set of getter
 * interfaces, so a view can read records, parameters, filter rows, status messages, environment
 * and zoom from one object. The constructor first loads built-in sample rows and an example
 * environment, then creates the update command and marks its data as ready, so a view bound right
 * after construction already has something to show. Callers then replace the samples through
 * InsertData and adjust titles, logos, classification and zoom through SetReportEnviroment. Only
 * non-null data arguments overwrite stored values. View commands and zoom changes coming back from
 * the view are stored in properties that raise change notifications through OnPropertyChanged.
 */
using System.Collections.Generic;
using System.Windows;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.WPF.Tools;

namespace Quavoria.UP.Reporting.WPF.Reports.ResultHistoryRejects
{
    /// <summary>
    /// One instance serves all the listed interfaces. Each getter returns the field it wraps by
    /// reference, so every reader shares the same list and object instances this view model holds.
    /// </summary>
    public class ResultHistoryRejectsViewModel : ViewModelBase, IGetResultHistoryRejects, IGetResultHistoryParameters, IGetResultHistoryRejectsParameters,
        IGetFilterDocOds, IGetStatusMessageSv, IGetReportEnvironment, IZoomChanged, IGetZoomSettings, IProcessViewCommand, IUpdateReportCommand
    {
        #region for Interface
        /// <summary>
        /// Returns the sample rows loaded at construction until InsertData receives a non-null
        /// record list.
        /// </summary>
        public List<ResultHistoryRejects_Record> GetResultHistoryRejects()
        {
            return m_rejects;
        }

        /// <summary>
        /// Never null after construction, because InsertTestData creates a default object and
        /// InsertData ignores a null replacement.
        /// </summary>
        public  ResultHistoryParameters GetParameters()
        {
            return m_parameters;
        }

        /// <summary>
        /// Same rule as GetParameters: a default object from construction onward, replaced only by
        /// a non-null argument to InsertData.
        /// </summary>
        public ResultHistoryRejectsParameters GetRejectsParameters()
        {
            return m_rejectsParameters;
        }

        /// <summary>
        /// Returns null until InsertData receives a non-null filter list, because neither the field
        /// initializer nor InsertTestData sets one. Readers must handle that case.
        /// </summary>
        public List<FilterDocOds_Record> GetFilterDocOds()
        {
            return m_filter;
        }

        /// <summary>
        /// Returns the empty list created in InsertTestData unless InsertData has replaced it.
        /// </summary>
        public List<StatusMessageSv> GetStatusMessageSv()
        {
            return m_statusMessage;
        }

        /// <summary>
        /// Not null after construction, because InsertTestData creates the environment.
        /// SetReportEnviroment edits this same object in place, so a reference obtained earlier
        /// also sees later changes.
        /// </summary>
        public ReportEnvironment GetReportEnvironment()
        {
            return m_reportEnvironment;
        }

        /// <summary>
        /// Returns the field that both the ZoomSettings setter and SetReportEnviroment write.
        /// </summary>
        public ZoomSettings GetZoomSettings()
        {
            return m_zoomSettings;
        }

        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            // Goes through the ZoomSettings property rather than the field, so the change
            // notification is raised. SetReportEnviroment writes the field directly and raises
            // none.
            ZoomSettings = zoomSettings;
        }

        public void ProcessViewCommand(ViewCommand cmd)
        {
            // Storing the command through the property raises the TriggeredViewCommand change
            // notification for listeners.
            TriggeredViewCommand = cmd;
            // The value of cmd.Command is read and immediately discarded, so nothing in this class
            // uses it.
            _ = cmd.Command;
        }

        /// <summary>
        /// Created in the constructor with ReportDataReady already true. The setter is public, so
        /// replacing this command changes what UpdateReport calls.
        /// </summary>
        public UpdateReportCommand GetUpdateReportCommand { get; set; }

        public ViewCommand TriggeredViewCommand
        {
            get { return m_triggeredViewCommand; }
            // Assigns without comparing against the old value, so setting the same command again
            // still raises a notification.
            set
            {
                m_triggeredViewCommand = value;
                OnPropertyChanged("TriggeredViewCommand", false);
            }
        }

        public ZoomSettings ZoomSettings
        {
            get { return m_zoomSettings; }
            // Like TriggeredViewCommand, there is no equality check, so reassigning the same
            // settings still notifies listeners.
            set
            {
                m_zoomSettings = value;
                OnPropertyChanged("ZoomSettings", false);
            }
        }
        #endregion
        #region inner Variable
        /// <summary>
        /// Record list read by the report. InsertTestData sets it, and only a non-null list passed
        /// to InsertData replaces it.
        /// </summary>
        private List<ResultHistoryRejects_Record> m_rejects;
        private ResultHistoryParameters m_parameters;
        private ResultHistoryRejectsParameters m_rejectsParameters;
        private List<FilterDocOds_Record> m_filter = null;
        private List<StatusMessageSv> m_statusMessage = null;
        private ReportEnvironment m_reportEnvironment = null;
        private ViewCommand m_triggeredViewCommand;
        /// <summary>
        /// Starts at FullPage with a second argument of 0. GetZoomSettings returns this default
        /// until a zoom is triggered or SetReportEnviroment runs.
        /// </summary>
        private ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.FullPage, 0);
        #endregion

        /// <summary>
        /// Order matters here: sample data is loaded first, so every getter except GetFilterDocOds
        /// has a value by the time the command is marked ready.
        /// </summary>
        public ResultHistoryRejectsViewModel()
        {
            InsertTestData();
            GetUpdateReportCommand = new UpdateReportCommand();
            // Marked ready immediately because the sample rows already exist. No later call in
            // this class changes the flag.
            GetUpdateReportCommand.ReportDataReady = true;
        }


        /// <summary>
        /// Delegates to the command held in GetUpdateReportCommand. It throws
        /// NullReferenceException if a caller has set that property to null.
        /// </summary>
        public void UpdateReport()
        {
            GetUpdateReportCommand.UpdateReport();
        }
        #region SetReportEnviroment
        /// <summary>
        /// Applies report parameters by key onto the existing environment object. Absent keys leave
        /// the matching setting as it was, except the customer logo, the example flag and the zoom,
        /// which are written on every call. reportParameters must not be null, because the first
        /// ContainsKey call would throw.
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
        {
            // Each key is checked before it is read because the SortedList indexer throws
            // KeyNotFoundException for a missing key.
            if (reportParameters.ContainsKey("LineName"))
            {
                m_reportEnvironment.LineName = reportParameters["LineName"];
            }
            if (reportParameters.ContainsKey("Subtitle"))
            {
                m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];
            }
            if (reportParameters.ContainsKey("QuavoriaReportLogo"))
            {
                // If the key is present but its value is null, the call is skipped. The logo
                // already in the environment stays, which right after construction is the sample
                // logo path.
                if (reportParameters["QuavoriaReportLogo"] != null)
                {
                    m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);
                }
            }
            // This must run after the Quavoria logo step. The fallback copies whatever Quavoria
            // logo is current at this point, including one set just above.
            if (reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null)
            {
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
            }
            else
            {
                // Example: if only QuavoriaReportLogo is supplied, both properties end up holding
                // the same GetLogo result. If neither is supplied, both keep the sample path set
                // at construction, unless an earlier call changed the Quavoria logo.
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;
            }
            // Cleared on every call, even with an empty dictionary, so once parameters have been
            // applied the environment is no longer flagged as the example set by InsertTestData.
            m_reportEnvironment.ExampleReport = false;
            if (reportParameters.ContainsKey("ShowClassification"))
            {
                // Convert.ToBoolean accepts "True" or "False" in any letter case, with surrounding
                // whitespace allowed. Other text such as "1" or "yes" throws FormatException, and
                // a null value gives false.
                m_reportEnvironment.ShowClassification =
                    System.Convert.ToBoolean(reportParameters["ShowClassification"]);
            }
            if (reportParameters.ContainsKey("Classification"))
            {
                // The raw value becomes a resource key by prefixing it, so a value of X looks up
                // Classification_X. What an unknown key yields is left to
                // UtilityTools.GetLocalizedString.
                m_reportEnvironment.Classification =
                    UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            }
            // Tests the flag as it stands after the steps above, so a ShowClassification set true
            // by an earlier call still enables the suffix when this call omits the key.
            if (m_reportEnvironment.ShowClassification)
            {
                if (reportParameters.ContainsKey("ClassificationAddText"))
                {
                    // Appends to the current text rather than to freshly set text. If the
                    // localized classification is A and the add text is B, the result is "A B". A
                    // later call that carries B again but no Classification key turns it into "A B
                    // B".
                    m_reportEnvironment.Classification = m_reportEnvironment.Classification + " " +
                                                           reportParameters["ClassificationAddText"];
                }
            }
            // Written to the field, not the ZoomSettings property, so no ZoomSettings change
            // notification is raised. Readers pick this zoom up only by calling GetZoomSettings.
            m_zoomSettings = zoomSettings;
        }
        #endregion
        /// <summary>
        /// In effect every argument is optional: a null one leaves the stored value untouched. For
        /// example, passing only new records keeps the sample parameters and status messages, and
        /// keeps the filter at null. Non-null lists are stored by reference, not copied, so later
        /// edits by the caller show through the getters.
        /// </summary>
        public void InsertData(List<ResultHistoryRejects_Record> reject_Records,
            List<FilterDocOds_Record> filterDocOds_Records, ResultHistoryParameters parameters, ResultHistoryRejectsParameters rejectsParameters,
            List<StatusMessageSv> statusMessageSvs = null)
        {
            if (reject_Records != null)
            {
                m_rejects = reject_Records;
            }

            if (parameters != null)
            {
               m_parameters = parameters;
            }

            if (rejectsParameters != null)
            {
                m_rejectsParameters = rejectsParameters;
            }

            if (filterDocOds_Records != null)
            {
                m_filter = filterDocOds_Records;
            }

            // statusMessageSvs defaults to null, so callers that omit it keep the current status
            // list, which is initially the empty one from construction.
            if (statusMessageSvs != null)
            {
                m_statusMessage = statusMessageSvs;
            }
        }
        #region  TestData
        /// <summary>
        /// Fills every data field except the filter list with fixed sample content and builds an
        /// environment flagged as an example report. Each row's descriptor comes from Enum.Parse on
        /// a literal name. That overload is case-sensitive and throws ArgumentException for a name
        /// missing from eValueDescriptor, which would make the constructor fail.
        /// </summary>
        private void InsertTestData() // For TestData
        {
            // ResultHistoryRejects
            var testDataResultHistoryRejects = new List<ResultHistoryRejects_Record>()
            {
                new ResultHistoryRejects_Record(1017, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0,  0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(1017, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 0, 0,  0,0, false, 5.0f),
                new ResultHistoryRejects_Record(1017, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0,  0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(1017, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(300, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(300, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(43820, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(43820, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(106, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<1> Error 1", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(106, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<1> Error 1", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(83, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(83, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(161, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(161, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(168, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(168, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(199, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(199, 44837, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 0, 0, 0,0, false, 5.0f),
                new ResultHistoryRejects_Record(0, 13, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "XXBad", 0, 1,2014, 0, 0,false, 5.0f),
                new ResultHistoryRejects_Record(0, 13, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 1,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(0, 13, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "ZZOther", 0, 1,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(13, 13, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 1,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(61, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(61, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(26, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(0, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "ZZOther", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(3321, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(8, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<1> Error 1", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(3, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(1, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(4, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(19, 3382, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 2,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(157, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(157, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(22, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(3819, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(1, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<1> Error 1", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(6, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(63, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(59, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(6, 3976, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 3,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(90, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(90, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(39, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(3716, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(16, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(27, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(8, 3806, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 4,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(113, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(113, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(52, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(4326, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(28, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(17, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(8, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(8, 4439, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 5,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(58, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(58, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(16, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(4161, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(16, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(3, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(13, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(10, 4219, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 6,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(83, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(83, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(20, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(4601, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(1, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<1> Error 1", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(7, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<2> Error 2", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(12, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(18, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(25, 4684, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 7,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(164, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Bad"), "Bad", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(164, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "All"), "All", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(40, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Other"), "Other", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(4282, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Good"), "Good", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(17, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<1> Error 1", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(27, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<3> Error 3", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(21, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<4> Error 4", 0, 8,2014, 0, 0, false, 5.0f),
                new ResultHistoryRejects_Record(59, 4446, (ResultHistoryRejects_Record.eValueDescriptor)System.Enum.Parse(typeof(ResultHistoryRejects_Record.eValueDescriptor), "Specific"), "<900> No measurement done (No speed signal?)", 0, 8,2014, 0, 0, false, 5.0f),
            };
            // The sample list becomes the record list directly. InsertData later swaps this
            // reference rather than emptying the list.
            m_rejects = testDataResultHistoryRejects;
            // Default-constructed parameter objects keep GetParameters and GetRejectsParameters
            // non-null before InsertData runs.
            m_parameters = new ResultHistoryParameters();
            m_rejectsParameters = new ResultHistoryRejectsParameters();

            // An empty list rather than null, so readers can iterate status messages straight
            // after construction.
            m_statusMessage = new List<StatusMessageSv>() { };

            // One local file URI serves as both the customer and the Quavoria logo in the example
            // environment. SetReportEnviroment keeps it as the Quavoria logo until a non-null logo
            // parameter arrives.
            string logoTest = @"file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
            // ExampleReport starts true here and is cleared by the first SetReportEnviroment call.
            // The line name appends " A " to the localized line label, and the subtitle comes from
            // a resource string.
            m_reportEnvironment = new ReportEnvironment
            {
                ExampleReport = true,
                LineName = RepLangResource.RepLine + " A ",
                SubtitleInfo = RepLangResource.RepLastN,
                CustomerReportLogo = logoTest,
                QuavoriaReportLogo = logoTest
            };
        }
        #endregion
    }
}
