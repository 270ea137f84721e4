/*
 * Holds the data sets, parameters, report environment and zoom state that the stick report view
 * reads through the getter interfaces, and exposes the update and clear commands that the view
 * fills with its own callbacks on load. Construction loads sample data with the example flag set
 * and marks the data as ready, so a first load renders an example report that the view keeps
 * hidden. Callers then push real data through InsertData and the environment through
 * SetReportEnviroment, which clears the example flag. They call UpdateReport to have the view
 * rebuild the report, and user zoom changes come back through TriggerZoomChanged.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Mvvm.WPF.ViewModel;
using Quavoria.UP.Reporting.Tools;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.WPF.Tools;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Reporting.WPF.Reports.SvalStatistic
{
  /// <summary>
  /// Defines the view model of the Sval statistic stick view.
  /// </summary>
  public class SvalStatStickViewModel : ViewModelBase, IGetSvalStatisticAverage, IGetSvalStickParameters, IGetSeriesDescriptorOds, IGetFilterDocOds, IGetStatusMessageSv,
                                        IGetReportEnvironment, IZoomChanged, IGetZoomSettings, IProcessViewCommand, 
                                        IUpdateReportCommand, IClearReportCommand
  {
    /// <summary>
    /// These data fields start with the sample values from InsertTestData and are replaced only by
    /// a non-null argument to InsertData.
    /// </summary>
    List<SvalStatisticAverage_Record> m_svalStatisticAverage;
    SvalStatStickParameters m_svalStatStickParameters;
    List<SeriesDescriptorOds_Record> m_seriesDescriptorOds;
    List<FilterDocOds_Record> m_filter;
    List<StatusMessageSv> m_statusMessage;
    /// <summary>
    /// Created once with sample values; SetReportEnviroment changes its members in place rather
    /// than replacing it.
    /// </summary>
    ReportEnvironment m_reportEnvironment;



    /// <summary>
    /// Report Data
    /// </summary>
    /// <returns></returns>
    public List<SvalStatisticAverage_Record> GetSvalStatisticAverage()
    {
      // Returns the stored list itself, which the view hands straight to the report as a data
      // source.
      return m_svalStatisticAverage;
    }

    /// <summary>
    /// Report parameter
    /// </summary>
    public SvalStatStickParameters GetSvalStickParameters()
    {
      return m_svalStatStickParameters;
    }

    /// <summary>
    /// SeriesDescriptorOds_Records
    /// </summary>
    /// <returns></returns>
    public List<SeriesDescriptorOds_Record> GetSeriesDescriptorOds()
    {
      return m_seriesDescriptorOds;
    }

    /// <summary>
    /// Filter parameter
    /// </summary>
    /// <returns></returns>
    public List<FilterDocOds_Record> GetFilterDocOds()
    {
      return m_filter;
    }

    /// <summary>
    /// StatusMessages
    /// </summary>
    /// <returns></returns>
    public List<StatusMessageSv> GetStatusMessageSv()
    {
      return m_statusMessage;
    }

    /// <summary>
    /// Report environment
    /// </summary>
    /// <returns></returns>
    public ReportEnvironment GetReportEnvironment()
    {
      return m_reportEnvironment;
    }

    public ZoomSettings GetZoomSettings()
    {    
      return m_zoomSettings;
    }

    /// <summary>
    /// The default zoom is page width with percent 0, which the view treats as having no percent to
    /// restore.
    /// </summary>
    ZoomSettings m_zoomSettings = new ZoomSettings(Base.Models.ZoomSetting.PageWidth, 0);
    public void TriggerZoomChanged(ZoomSettings zoomSettings)
    {
      // Assigns through the property so a ZoomSettings change notification is raised.
      ZoomSettings = zoomSettings;
    }

    public void ProcessViewCommand(ViewCommand cmd)
    {
      // Assigning through the property raises a TriggeredViewCommand change notification, which is
      // how a clicked report link reaches observers of this view model.
      TriggeredViewCommand = cmd;

      if(cmd.Command == "RejectDrilldown")
      {
        string sender,argument,functionName;
        cmd.Parameters.TryGetValue("Sender", out sender);
        cmd.Parameters.TryGetValue("Argument", out argument);
        cmd.Parameters.TryGetValue("FunctionName", out functionName);
      }
    }


    /// <summary>
    /// Command to start update of report. 
    /// </summary>
    public UpdateReportCommand GetUpdateReportCommand
    {
      get;
      set;
    }

    public ClearReportCommand GetClearReportCommand
    {
      get;
      set;
    }

    ViewCommand m_triggeredViewCommand;
    /// <summary>
    /// Report cmd event (property changed)
    /// </summary>
    public ViewCommand TriggeredViewCommand
    {
      get
      {
        return m_triggeredViewCommand;
      }
      set
      {
        // The notification is raised on every assignment, even when the same command is set again.
        m_triggeredViewCommand = value;
        OnPropertyChanged("TriggeredViewCommand", false);
      }
    }

    public ZoomSettings ZoomSettings
    {
      get
      {
        return m_zoomSettings;
      }
      set
      {
        m_zoomSettings = value;
        OnPropertyChanged("ZoomSettings", false);
      }
    }

    /// <summary>
    /// View model constructor. (Normally called in the xaml file)
    /// </summary>
    public SvalStatStickViewModel()
    {
      // Sample data is loaded and ReportDataReady is set, so the view's first Loaded pass renders
      // this data as an example report that stays hidden because ExampleReport is true.
      InsertTestData();
      GetUpdateReportCommand = new UpdateReportCommand();
      GetClearReportCommand = new ClearReportCommand();
      GetUpdateReportCommand.ReportDataReady = true;
    }

    /// <summary>
    /// Triggers a update of the report viewer parameters and view.
    /// </summary>
    public void UpdateReport()
    {
      // Invokes the callback the view registered on load, which reruns ShowReport against the
      // current fields.
      GetUpdateReportCommand.UpdateReport();
    }

    public void ClearReport()
    {
      // Reaches the view's ClearReport through the callback it registered on load, emptying the
      // viewer.
      GetClearReportCommand.ClearReport();
    }

    /// <summary>
    /// Only keys present in the list change the environment; missing keys keep their earlier
    /// values, starting from the sample values. ExampleReport is cleared without condition, so the
    /// next ShowReport makes the container visible.
    /// </summary>
    public void SetReportEnviroment(SortedList<string, string> reportParameters, ZoomSettings zoomSettings)
    {
      // Set report parameter
      if(reportParameters.ContainsKey("LineName"))
        m_reportEnvironment.LineName = reportParameters["LineName"];

      if(reportParameters.ContainsKey("Subtitle"))
        m_reportEnvironment.SubtitleInfo = reportParameters["Subtitle"];

      // A key that is present but null is skipped, leaving the previous logo in place; otherwise
      // the text is converted by UtilityTools.GetLogo before it is stored.
      if(reportParameters.ContainsKey("QuavoriaReportLogo") && reportParameters["QuavoriaReportLogo"] != null)
      {
        m_reportEnvironment.QuavoriaReportLogo = UtilityTools.GetLogo(reportParameters["QuavoriaReportLogo"]);
      }
      // Without a customer logo the Quavoria logo is reused, so both logo parameters always get a
      // value once the Quavoria logo is set.
      if(reportParameters.ContainsKey("CustomerReportLogo") && reportParameters["CustomerReportLogo"] != null)
      {
        m_reportEnvironment.CustomerReportLogo = UtilityTools.GetLogo(reportParameters["CustomerReportLogo"]);
      }
      else
        m_reportEnvironment.CustomerReportLogo = m_reportEnvironment.QuavoriaReportLogo;  // use the Quavoria logo as fall back 

      m_reportEnvironment.ExampleReport = false;

      // Set optional parameter of report
      if(reportParameters.ContainsKey("ShowClassification"))
        m_reportEnvironment.ShowClassification = Convert.ToBoolean(reportParameters["ShowClassification"]);
      // The lookup key is built from the value; for example, "2" looks up "Classification_2"
      // through the localized-string helper.
      if(reportParameters.ContainsKey("Classification"))
        m_reportEnvironment.Classification = UtilityTools.GetLocalizedString("Classification_" + reportParameters["Classification"]);
      // Add additional text if classification is shown
      if(m_reportEnvironment.ShowClassification && reportParameters.ContainsKey("ClassificationAddText"))
        m_reportEnvironment.Classification = m_reportEnvironment.Classification + " " + reportParameters["ClassificationAddText"];

      // Written to the field, not the property, so no ZoomSettings notification is raised; the
      // view reads the value on its next ShowReport.
      m_zoomSettings = zoomSettings;
    }
    /// <summary>
    /// Each argument replaces its stored data only when non-null, so passing null keeps the
    /// previous list, which may still be the sample data. Nothing is rendered here; rendering
    /// happens on the next UpdateReport.
    /// </summary>
    public void InsertData(List<SvalStatisticAverage_Record> svalStatisticAverage, List<SeriesDescriptorOds_Record> seriesDescriptor_Records,
      List<FilterDocOds_Record> filterDocOds_Records, SvalStatStickParameters parameters,List<StatusMessageSv> statusMessageSvs = null)
    {
      if(svalStatisticAverage != null)
        m_svalStatisticAverage = svalStatisticAverage;

      if(seriesDescriptor_Records != null)
        m_seriesDescriptorOds = seriesDescriptor_Records;

      if(parameters != null)
        m_svalStatStickParameters = parameters;

      if(filterDocOds_Records != null)
        m_filter = filterDocOds_Records;

      if(statusMessageSvs != null)
        m_statusMessage = statusMessageSvs;
    }

    private void InsertTestData()
    {
      // Sample rows shown until real data arrives; the example flag set below keeps them out of
      // view.
      m_svalStatisticAverage = new List<SvalStatisticAverage_Record>{
            new SvalStatisticAverage_Record("Model A",300,111.0,61.0,81.0,3.5,101.0,71,66.0,"IsModelA"),
            new SvalStatisticAverage_Record("Model B",400,121.0,71.0,91.0,4.5,111.0,81,76.0,"IsModelB"),
            new SvalStatisticAverage_Record("Model C",350,131.0,81.0,101.0,5.5,121.0,91,86.0,"IsModelC"),
        };
      // YMin, YMax and YAutoScale are left unset here, yet the view still passes them to the
      // report.
      m_svalStatStickParameters = new SvalStatStickParameters
      {
        Category = "X",
        ShowLimit = true,
        BoxTopN = 10
      };
      m_seriesDescriptorOds = new List<SeriesDescriptorOds_Record>{
          new SeriesDescriptorOds_Record("RMS","RMS","TB1","Type1", "5-D","RMS","Max","Intermediate","Mix","VST"),
        };
      m_filter = new List<FilterDocOds_Record>
        {
          new FilterDocOds_Record("SelectionStore_Sect_TypeSelection", "Model A, Model B, Model C",1),
          new FilterDocOds_Record("SelectionStore_Sect_BenchSelection", "TB1, TB2", 1),
          new FilterDocOds_Record("SelectionStore_Sect_TestKindSelection", "All", 1),
          new FilterDocOds_Record("SelectionStore_Sect_BaseTypeSelection", "All", 1)
        };
      // An empty list rather than null, so the status message data source has a value before any
      // real data arrives.
      m_statusMessage = new List<StatusMessageSv>() { };

      // Both logos point at the same local image file, which the view can load because it enables
      // external images.
      var logo = "file:///C:/Quavoria/Analysis/WebPalViewer/Resources/QuavoriaLogoHiRes.png";
      m_reportEnvironment = new ReportEnvironment
      {
        ExampleReport = true,
        LineName = LangResource.RepLangResource.RepLine + " A ",
        SubtitleInfo = LangResource.RepLangResource.RepLastN,
        CustomerReportLogo = logo,
        QuavoriaReportLogo = logo,
      };
    }
  }
}
