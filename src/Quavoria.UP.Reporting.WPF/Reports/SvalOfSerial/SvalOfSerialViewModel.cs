/*
 * Serves the serial report view its data and settings through the IGet... interfaces, and starts
 * out holding built-in example data so the report can render before real data arrives. Callers
 * push real lists with InsertData and header, logo, classification and zoom settings with
 * SetReportEnviroment, then call UpdateReport, which passes the request to the UpdateReportCommand
 * made in the constructor. Zoom changes come back from the view through TriggerZoomChanged and are
 * handed out again by GetZoomSettings. Hyperlink clicks arrive in ProcessViewCommand and are
 * published through TriggeredViewCommand with a change notification.
 */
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
namespace Quavoria.UP.Reporting.WPF.Reports.SvalOfSerial
{
    public class SvalOfSerialViewModel : ViewModelBase, 
        IGetSvalOfSerial, IGetSerialDescriptorOds, IGetFilterDocOds, 
        IGetStatusMessageSv, IGetReportEnvironment, IZoomChanged, IGetZoomSettings, IProcessViewCommand, IUpdateReportCommand
    {
        private enum eXCategory
        {
            Index       = 0,
            IndexTime   = 1,
            Time        = 2,
            ProdTime    = 3 
        }
        
        /// <summary>
        /// Each list starts with the example data from InsertTestData and is replaced only when
        /// InsertData gets a non-null argument, so the getters below return the last non-null list
        /// supplied.
        /// </summary>
        private List<SvalOfSerial_Record>                   m_svalOfSerial;
        private List<SerialDescriptorOds_Record>            m_serialDescriptorOds;
        private List<FilterDocOds_Record>                   m_filter;
        private List<StatusMessageSv>                       m_statusMessage;
        private ReportEnvironment                           m_reportEnvironment;

        private ViewCommand m_triggeredViewCommand; //!< \brief Holds the last occured ViewCommand

        //*****************************************************
        //  Interface IGetReportData
        //*****************************************************

        public List<SvalOfSerial_Record> GetSvalOfSerial()
        {
            return m_svalOfSerial;
        }
       
        public List<SerialDescriptorOds_Record> GetSerialDescriptorOds()
        {
            return m_serialDescriptorOds;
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
            // Reads the backing field, so this matches ZoomSettings whether the value was set
            // through the property or directly by SetReportEnviroment.
            return m_zoomSettings;
        }

        public void TriggerZoomChanged(ZoomSettings zoomSettings)
        {
            // Assigning through the property, not the field, raises the ZoomSettings change
            // notification.
            ZoomSettings = zoomSettings;
        }

        public void ProcessViewCommand(ViewCommand cmd)
        {
            // Every command is stored and announced first, so listeners see all clicks, not only
            // the drilldown case handled below.
            TriggeredViewCommand = cmd;

            // For a reject drilldown the three parameters are read with TryGetValue, so a missing
            // key leaves its local at its default instead of throwing.
            if (cmd.Command == "RejectDrilldown")
            {
                // Sender
                string sender;
                cmd.Parameters.TryGetValue("Sender", out sender);
                
                // Argument
                string argument;
                cmd.Parameters.TryGetValue("Argument", out argument);

                // FunctionName
                string functionName;
                cmd.Parameters.TryGetValue("FunctionName", out functionName);
            }
        }

        /// <summary>
        /// The view reads this on Loaded and registers its ShowReport method on it, so it must be
        /// created before the view loads, as the constructor does.
        /// </summary>
        public UpdateReportCommand GetUpdateReportCommand { get; set;}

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
        /// A percentage of 0 means no explicit zoom, because the view only applies ZoomPercent when
        /// it is greater than 0.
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
        /// <summary>
        /// Test data is loaded before the command is created and ReportDataReady is set, so a view
        /// that loads right away finds complete example data to render.
        /// </summary>
        public SvalOfSerialViewModel()
        {
            InsertTestData();  // start with some test data
            GetUpdateReportCommand = new UpdateReportCommand();
            GetUpdateReportCommand.ReportDataReady = true;
        }
         
        public void UpdateReport()
        {
            GetUpdateReportCommand.UpdateReport();
        }

        /// <summary>
        /// Keys that are absent leave the earlier value in place, which at first is the example
        /// environment from InsertTestData.
        /// </summary>
        public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
        {
            if (reportParameters.ContainsKey("LineName")) m_reportEnvironment.LineName = reportParameters["LineName"];
            if (reportParameters.ContainsKey("Subtitle")) m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];

            // use Quavoria logo if no special logo file is defined
            if (reportParameters.ContainsKey("QuavoriaReportLogo") && (reportParameters["QuavoriaReportLogo"] != null))
                m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);  
            // Without a customer logo, the Quavoria logo set above is used in its place.
            if (reportParameters.ContainsKey("CustomerReportLogo") && (reportParameters["CustomerReportLogo"] != null))
                m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);  
            else
                m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;

            // Clearing this flag makes the view show the report container and drop the example
            // prefix from the subtitle.
            m_reportEnvironment.ExampleReport = false;

            //Set classification and classification additional text
            if (reportParameters.ContainsKey("ShowClassification"))
                m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);
            // With ShowClassification "true", Classification "Internal" and ClassificationAddText
            // "A" the text becomes the localized string for "Classification_Internal" followed by
            // " A"; a missing or null ShowClassification key yields false, and text that is not a
            // boolean throws in Convert.ToBoolean.
            if (reportParameters.ContainsKey("Classification"))
                m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
            // The add text depends on ShowClassification, so the flag is set above before this
            // check.
            if (m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
                m_reportEnvironment.Classification += " " + reportParameters["ClassificationAddText"];

            // Written to the field, so unlike TriggerZoomChanged this raises no ZoomSettings
            // notification.
            m_zoomSettings = zoomSettings;
        }

        /// <summary>
        /// When all aggregate data is present together, it can be inserted with this method for presentation.
        /// </summary>
        /// <param name="serialDescriptorOds">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param>
        /// <param name="svalOfSerial">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param> 
        /// <param name="filterDocOds_Records">If you want to keep the previous report data 
        /// as it was, then do not override this with empty list</param>
        /// <param name="statusMessageSvs">If you want to keep the previous report data
        /// as it was, then do not override this with empty list</param>
        public void InsertData(
            List<SerialDescriptorOds_Record> serialDescriptorOds,
            List<SvalOfSerial_Record> svalOfSerial,
            List<FilterDocOds_Record> filterDocOds_Records,
            List<StatusMessageSv> statusMessageSvs = null)
        {
            // A null argument keeps the earlier list while an empty list replaces it; for example
            // InsertData(null, rows, null) replaces only the serial values.
            if (serialDescriptorOds != null)
                m_serialDescriptorOds = serialDescriptorOds;

            if (svalOfSerial != null)
                m_svalOfSerial = svalOfSerial;

            if (filterDocOds_Records != null)
                m_filter = filterDocOds_Records;

            if (statusMessageSvs != null)
                m_statusMessage = statusMessageSvs;
        }

        /// <summary>
        /// Fills every report source and an environment flagged as an example report, which the
        /// view uses to hide the report container until real data is set.
        /// </summary>
        private void InsertTestData()
        {
            m_serialDescriptorOds = new List<SerialDescriptorOds_Record>()
            {
                new SerialDescriptorOds_Record("SN4711", "3-D", "Crest", "Input", "Max", "VS1-Mix"), 
            };

            m_svalOfSerial = new List<SvalOfSerial_Record>()
            {
                new SvalOfSerial_Record(1, "2021-03-03 14:20", "TB1", 1809, "Crest High", "NOK", 2, "17m", "101.3", "105", "U"),
                new SvalOfSerial_Record(2, "2021-03-03 14:22", "TB2", 1809, "Crest High", "NOK", 2, "17m", "102.3", "105", "U"),
                new SvalOfSerial_Record(3, "2021-03-03 14:24", "TB3", 1809, "Crest High", "NOK", 2, "17m", "103.3", "105", "U")
              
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

            string logoUrl = @"file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";

            // Both logos point to the same file URL, so the example header shows one logo twice.
            m_reportEnvironment = new ReportEnvironment()
            {
                ExampleReport = true,
                LineName = RepLangResource.RepLine + " A ",
                SubtitleInfo = "SN4711",
                CustomerReportLogo = logoUrl,
                QuavoriaReportLogo = logoUrl
            };
        }
     
    }
}
