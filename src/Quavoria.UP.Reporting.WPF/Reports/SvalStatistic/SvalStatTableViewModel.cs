using System;
using System.Collections.Generic;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Reporting.WPF.Tools;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Reporting.LangResource;

//Info to thread safety: https://code.msdn.microsoft.com/windowsdesktop/ReportViewerViewModel-44a78ecf
namespace Quavoria.UP.Reporting.WPF.Reports.SvalStatistic
{
    /// <summary>
    /// View model for the statistics table report, holding the data sets, report environment and
    /// zoom state that the view reads through the interfaces listed here.
    /// </summary>
    public class SvalStatTableViewModel : ViewModelBase, 
        IGetSvalStatisticTable, IGetSvalStatTableParameters, IGetSeriesDescriptorOds, IGetFilterDocOds, 
        IGetStatusMessageSv, IGetReportEnvironment, IZoomChanged, IGetZoomSettings, IProcessViewCommand, IUpdateReportCommand, IClearReportCommand
    {
        private List<SvalStatisticTable_Record>             m_svalStatisticTable;
        private SvalStatTableParameters                     m_svalStatTableParameters;
        private List<SeriesDescriptorOds_Record>            m_seriesDescriptorOds;
        private List<FilterDocOds_Record>                   m_filter;
        private List<StatusMessageSv>                       m_statusMessage;
        private ReportEnvironment                           m_reportEnvironment;

        private ViewCommand m_triggeredViewCommand; //!< \brief Holds the last occured ViewCommand

        //*****************************************************
        //  Interface IGetReportData
        //*****************************************************

        public List<SvalStatisticTable_Record> GetSvalStatisticTable()
        {
            return m_svalStatisticTable;
        }

        public SvalStatTableParameters GetSvalStatTableParameters()
        {
            return m_svalStatTableParameters;
        }

        public List<SeriesDescriptorOds_Record> GetSeriesDescriptorOds()
        {
            return m_seriesDescriptorOds;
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

        public ZoomSettings GetZoomSettings()
        {
            return m_zoomSettings;
        }

        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            ZoomSettings = zoomSettings;
        }

        public void ProcessViewCommand(ViewCommand cmd)
        {
            TriggeredViewCommand = cmd;
            _ = cmd.Command;
        }

        public UpdateReportCommand GetUpdateReportCommand { get; set; }

        public ClearReportCommand GetClearReportCommand { get; set; }

        /// <summary>
        /// Property for ProcessViewCommand 
        /// </summary>
        public ViewCommand TriggeredViewCommand
        {
            get
            {
                return m_triggeredViewCommand;
            }
            set
            {
                m_triggeredViewCommand = value;
                OnPropertyChanged("TriggeredViewCommand");
            }
        }

        /// <summary>
        /// Starts at fit-page with zero percent; the view only applies a percent above zero, so
        /// zero here leaves the mode alone.
        /// </summary>
        private ZoomSettings m_zoomSettings = new ZoomSettings(ZoomSetting.FullPage, 0);

        public ZoomSettings ZoomSettings
        {
            get { return m_zoomSettings; }
            set
            {
                m_zoomSettings = value;
                OnPropertyChanged("ZoomSettings");
            }
 
        }

        public SvalStatTableViewModel()
        {
            // Sample data is loaded first so the report can render before any real data arrives;
            // its environment has ExampleReport set to true until SetReportEnviroment replaces it.
            InsertTestData();  // start with some test data
            GetUpdateReportCommand = new UpdateReportCommand();
            GetClearReportCommand = new ClearReportCommand();
            // ReportDataReady is set right away so the view shows the sample report as soon as it
            // is loaded.
            GetUpdateReportCommand.ReportDataReady = true;
        }

        public void UpdateReport()
        {
            GetUpdateReportCommand.UpdateReport();
        }
        
        public void ClearReport()
        {
            GetClearReportCommand.ClearReport();
        }

        /// <summary>
        /// Must run after the constructor, because it writes into the ReportEnvironment object
        /// created by InsertTestData. Keys that are missing leave the earlier values in place.
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
        {
            if (reportParameters.ContainsKey("LineName")) m_reportEnvironment.LineName = reportParameters["LineName"];
            if (reportParameters.ContainsKey("Subtitle")) m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];

            // use Quavoria logo if no special logo file is defined
            if (reportParameters.ContainsKey("QuavoriaReportLogo") && (reportParameters["QuavoriaReportLogo"] != null))
                m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);  
            // The Quavoria logo must be set before this line, since the customer logo falls back
            // to it when no customer logo is given.
            if (reportParameters.ContainsKey("CustomerReportLogo") && (reportParameters["CustomerReportLogo"] != null))
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);  
            else
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;

            // Any call here marks the report as real data, so the view stops hiding the report
            // container.
            m_reportEnvironment.ExampleReport = false;

            //Set classification and classification additional text
            if (reportParameters.ContainsKey("ShowClassification"))
                m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);
            // The classification key is looked up as a localized resource named "Classification_"
            // plus the value, for example "Classification_2".
            if (reportParameters.ContainsKey("Classification"))
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            // The extra text is appended only while ShowClassification is true. Each call without
            // a new Classification key appends it again to the existing text.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
                m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];
            // This assigns the field directly and skips the ZoomSettings setter, so no property
            // change is raised.
            m_zoomSettings = zoomSettings;
        }

        /// <summary>
        /// When all aggregate data is present together, it can be inserted with this method for presentation.
        /// </summary>
        /// <param name="statisticTable_Records">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param>
        /// <param name="seriesDescriptor_Records">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param> 
        /// <param name="filterDocOds_Records">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param>
        /// <param name="parameters">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param>
        /// <param name="statusMessageSvs">If you want to keep the previous report data
        /// as it was, then do not override this with empty list</param>
        public void InsertData(List<SvalStatisticTable_Record> statisticTable_Records,
            List<SeriesDescriptorOds_Record> seriesDescriptor_Records,
            List<FilterDocOds_Record> filterDocOds_Records,
            SvalStatTableParameters parameters,
            List<StatusMessageSv> statusMessageSvs = null)
        {
            // Each argument replaces its data set only when it is not null. Null keeps the earlier
            // data, while an empty list clears that part of the report.
            if (statisticTable_Records != null)
                m_svalStatisticTable = statisticTable_Records;

            if (seriesDescriptor_Records != null)
                m_seriesDescriptorOds = seriesDescriptor_Records;

            if (filterDocOds_Records != null)
                m_filter = filterDocOds_Records;

            if (parameters != null)
                m_svalStatTableParameters = parameters;

            if (statusMessageSvs != null)
                m_statusMessage = statusMessageSvs;
        }

        private void InsertTestData()
        {
            m_svalStatisticTable = new List<SvalStatisticTable_Record>()
            {
                new SvalStatisticTable_Record(0, 1, DateTime.Parse("2021-03-03 14:20"), "0", "SN 1234", "2021-1234-56", 66.6, 70, "T3255", "BT3256", "TB1", "OK", 1, true),
                new SvalStatisticTable_Record(1, 1, DateTime.Parse("2021-03-03 14:25"), "0", "SN 1235", "2021-1234-57", 66.6, 70, "T3257", "BT3256", "TB2", "OK", 1, true),
                new SvalStatisticTable_Record(1, 1, DateTime.Parse("2021-03-03 14:30"), "0", "SN 1236", "2021-1234-58", 66.6, 70, "T3258", "BT3256", "TB3", "OK", 1, true)        };

            m_svalStatTableParameters = new SvalStatTableParameters()
            {
                Category = "X",
                UseProductionTime = false,
            };

            m_seriesDescriptorOds = new List<SeriesDescriptorOds_Record>()
            {
                new SeriesDescriptorOds_Record("0", "RMS", "TB1", "Type1", "5-D", "RMS", "Max", "Intermediate", "Mix", "VST")
            };

            m_filter = new List<FilterDocOds_Record>() 
            { 
                new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "TypeA, TypeB", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1),
                new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
                new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1),
            };

            m_statusMessage = new List<StatusMessageSv>();

            string logoUrl = @"file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";

            m_reportEnvironment = new ReportEnvironment()
            {
                ExampleReport = true,
                LineName = RepLangResource.RepLine + " A ",
                SubtitleInfo = RepLangResource.RepLastN,
                CustomerReportLogo = logoUrl,
                QuavoriaReportLogo = logoUrl
            };
        }
    }
}
