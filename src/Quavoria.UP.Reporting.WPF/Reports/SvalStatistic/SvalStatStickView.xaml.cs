/*
 * Hosts a WinForms ReportViewer inside a WPF user control and renders the stick-chart statistics
 * report from a local report definition. Every data set and parameter is pulled from the
 * DataContext through small getter interfaces. On Loaded the control hands its ShowReport and
 * ClearReport methods to the view model's update and clear commands, so later refreshes are driven
 * from the view model. Each ShowReport call rebuilds the data sources and parameters, restores the
 * zoom stored in the view model, and hides the viewer while the environment marks the report as an
 * example. Zoom changes made by the user flow back to the view model so the next rebuild can
 * reapply them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.ComponentModel;
using Quavoria.Project;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.LangResource;
using Quavoria.UP.Reporting.WPF.Tools;
using Microsoft.Reporting.WinForms;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Reporting.Tools;
using System.Windows.Controls;
using Quavoria.UP.Base.Interfaces;

namespace Quavoria.UP.Reporting.WPF.Reports.SvalStatistic
{
  /// <summary>
  /// Report view
  /// </summary>
  public partial class SvalStatStickView : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Set after the first Loaded handling, so later Loaded events only re-register the callbacks
    /// and do not render the report again on their own.
    /// </summary>
    bool _isReportViewerInitialized;
    /// <summary>
    /// Written by ShowReport from ReportEnvironment.ExampleReport and read by the first Loaded pass
    /// to decide whether the container may become visible.
    /// </summary>
    bool _isExampleReport;
    /// <summary>
    /// Created in code and placed as the container's child; stays null in design mode because the
    /// constructor returns early.
    /// </summary>
    ReportViewer _reportViewer;
    /// <summary>
    /// Counts consecutive failed ShowReport attempts; it is set back to 0 only after the error
    /// message has been displayed.
    /// </summary>
    int loop;

    /// <summary>
    /// Create a display view
    /// </summary>
    public SvalStatStickView()
    {
      InitializeComponent();

      // In the designer the constructor stops after InitializeComponent, so no viewer is created
      // and the Loaded handlers, which cast DataContext, are never attached.
      if(DesignerProperties.GetIsInDesignMode(this))
        return;

      // Creation of UI elements in Code Behind
      _isReportViewerInitialized = false;
      _reportViewer = new ReportViewer();
      // Kept hidden until a non-example report has been shown, or until the first Loaded pass
      // finds no example report.
      _reportContainer.Visibility = Visibility.Hidden;
      _reportContainer.Child = _reportViewer;
      _reportViewer.BorderStyle = BorderStyle.None;
      _reportViewer.ZoomMode = Microsoft.Reporting.WinForms.ZoomMode.PageWidth;

      _reportViewer.ZoomChange += _reportViewer_ZoomChange;

      // Both handlers run on every Loaded event and cast DataContext outside any try block, so it
      // must be set and implement the command interfaces by then.
      Loaded += ConnectUpdateCommandToViewmodel;
      Loaded += ConnectClearCommandToViewmodel;
    }

    /// <summary>
    /// Remember zoom level if changed by the user so this can be restored later on "settings change" report update
    /// </summary>
    /// <param name="sender">report viewr</param> 
    /// <param name="e">Zoom details</param> 
    void _reportViewer_ZoomChange(object sender, ZoomChangeEventArgs e)
    {
      ((IZoomChanged)DataContext).TriggerZoomChanged(new ZoomSettings((ZoomSetting)e.ZoomMode, e.ZoomPercent));
    }

    /// <summary>
    /// Registers ShowReport as the callback of the view model's update command, then renders once
    /// if the command reports data ready and this is the first load. The visibility check runs
    /// after ShowReport so it sees the example flag that call just set; if nothing was rendered,
    /// the flag is still false and the empty container is made visible.
    /// </summary>
    void ConnectUpdateCommandToViewmodel(object sender, RoutedEventArgs e)
    {
      var uprepcmd = ((IUpdateReportCommand)DataContext).GetUpdateReportCommand;
      uprepcmd.SetReportViewEntry = ShowReport; // Delegate 

      // Update report, if data available and if visible
      if(uprepcmd.ReportDataReady && !_isReportViewerInitialized)
        ShowReport();
      // Only if we have a result and no example. We dont show an example report if the line has a result
      if(!_isReportViewerInitialized && !_isExampleReport)
        _reportContainer.Visibility = Visibility.Visible;

      _isReportViewerInitialized = true;
    }

    /// <summary>
    /// Registers ClearReport as the callback that the view model's clear command invokes.
    /// </summary>
    void ConnectClearCommandToViewmodel(object sender, RoutedEventArgs e)
    {
      ((IClearReportCommand)DataContext).GetClearReportCommand.SetReportViewEntry = ClearReport;
    }

    void ClearReport()
    {
      _reportViewer.Clear();
    }
    /// <summary>
    /// Displays the report.
    /// </summary>
    void ShowReport()
    {
      // Any exception in here, including a failed cast of DataContext, goes to the retry path in
      // the catch block.
      try
      {
        // The data source names and parameter names set below must match the ones declared in this
        // definition.
        _reportViewer.LocalReport.ReportPath = @"Reports/SvalStatistic/SvalStatisticStick.rdlc";
        var processReport = new ProcessReport(_reportViewer.LocalReport);
        processReport.Localize();
        processReport.UpdateReport();

        // Cleared first because ShowReport runs again on every update; without this the same named
        // data sources would be added a second time.
        _reportViewer.LocalReport.DataSources.Clear();
        AddDataSource("SvalStatisticAverage_Record", ((IGetSvalStatisticAverage)DataContext).GetSvalStatisticAverage());
        AddDataSource("SeriesDescriptorOds_Record", ((IGetSeriesDescriptorOds)DataContext).GetSeriesDescriptorOds());
        AddDataSource("FilterDocOds_Record", LocalizeDataEntry.TranslatedList(((IGetFilterDocOds)DataContext).GetFilterDocOds()));
        AddDataSource("StatusMessageSv", ((IGetStatusMessageSv)DataContext).GetStatusMessageSv());
        // Enable use of hyper link commands
        _reportViewer.LocalReport.EnableHyperlinks = true;
        // Needed for the logo parameters, which hold image locations outside the report
        // definition.
        _reportViewer.LocalReport.EnableExternalImages = true;
        _reportViewer.Hyperlink += _reportViewer_Hyperlink;

        // Set report parameter 
        ReportEnvironment reportEnvironment = ((IGetReportEnvironment)DataContext).GetReportEnvironment();
        // All values are strings, and booleans go in as "True" or "False" via ToString. For
        // example, LineName "L1" gives the title "L1 " followed by the localized
        // production-statistics text, and an example environment puts the fixed "Example report
        // for " prefix in front of the subtitle.
        List<ReportParameter> reportParameters = new List<ReportParameter>()
                            {
                                new ReportParameter("Title", reportEnvironment.LineName + " " + RepLangResource.ProductionStatistics),
                                new ReportParameter("SubTitle", (reportEnvironment.ExampleReport
                                    ?  "Example report for "
                                    :  "")+ RepLangResource.RepSvalTimeHistory + ": " + reportEnvironment.SubtitleInfo ),
                                new ReportParameter("HostUrl", "localhost"),
                                new ReportParameter("Locale", Thread.CurrentThread.CurrentUICulture.ToString()),
                                new ReportParameter("CustomerReportLogo", reportEnvironment.CustomerReportLogo),  //logo of the customer
                                new ReportParameter("QuavoriaReportLogo", reportEnvironment.QuavoriaReportLogo),      //logo of the QUAVORIA
                                new ReportParameter("ExampleReport", reportEnvironment.ExampleReport.ToString()), //detects a example report

                            };

        // add optional parameter
        SvalStatStickParameters svalStatStickParameters = ((IGetSvalStickParameters)DataContext).GetSvalStickParameters();
        reportParameters.Add(new ReportParameter("Category", svalStatStickParameters.Category));
        reportParameters.Add(new ReportParameter("ShowLimit", svalStatStickParameters.ShowLimit.ToString()));
        reportParameters.Add(new ReportParameter("BoxTopN", svalStatStickParameters.BoxTopN.ToString()));
        reportParameters.Add(new ReportParameter("YMin", svalStatStickParameters.YMin.ToString()));  // y scale min
        reportParameters.Add(new ReportParameter("YMax", svalStatStickParameters.YMax.ToString()));  // y scale max
        reportParameters.Add(new ReportParameter("YAutoScale", svalStatStickParameters.YAutoScale.ToString()));  // y scale autoscale

        // Added only when ShowClassification is set; otherwise no Classification value is passed
        // at all.
        if(reportEnvironment.ShowClassification)
          reportParameters.Add(new ReportParameter("Classification", reportEnvironment.Classification)); // add custom classification level

        // Restore zoom settings 
        var zoomSettings = ((IGetZoomSettings)DataContext).GetZoomSettings();
        // The cast assumes ZoomSetting and ZoomMode share numeric values. With the view model's
        // default (PageWidth, 0) only the mode is applied, since a percent of 0 fails the check
        // below and the viewer keeps its current percent.
        _reportViewer.ZoomMode = (ZoomMode)zoomSettings.ZoomMode;
        if(zoomSettings.ZoomPercent > 0)
          _reportViewer.ZoomPercent = zoomSettings.ZoomPercent;

        // Parameters are set before RefreshReport so the rendering uses them.
        _reportViewer.LocalReport.SetParameters(reportParameters);

        _reportViewer.RefreshReport();

        // An example report is rendered but kept hidden, while a real one makes the container
        // visible, which also undoes the hidden state set in the constructor.
        if(reportEnvironment.ExampleReport)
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
      catch(Exception exception)
      {
        // Retries by calling itself. Starting from 0, successive failures raise the counter to 1,
        // 2 and 3, giving four attempts in all; a failure at 3 shows the error and resets the
        // counter to 0.
        if(loop <= 2)
        {
          loop += 1;
          ShowReport();
        }
        else
        {
          loop = 0;
          UiMessage.Display(Base.LangResources.LangResource.ReportViewer_ReportGenerationError, exception.Message, UiMessage.eType.Error);
        }
      }
    }

    /// <summary>
    /// Wraps an object as a named report data set; the name must match a data set in the report
    /// definition, and the object is handed to the engine as given.
    /// </summary>
    private void AddDataSource(string name, object dataSource)
    {
      ReportDataSource reportDataSource = new ReportDataSource();
      reportDataSource.Name = name;
      reportDataSource.Value = dataSource;
      _reportViewer.LocalReport.DataSources.Add(reportDataSource);
    }

    /// <summary>
    /// Intercepts click in report to open and process the view command.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    void _reportViewer_Hyperlink(object sender, HyperlinkEventArgs e)
    {
      // The link text is turned into a view command and forwarded to the view model unless the
      // event is already cancelled. Cancel is then set so the viewer does not navigate to the link
      // itself.
      var viewCommand = UtilityTools.GetViewCommand(e.Hyperlink);
      if(!e.Cancel)
      {
        ((IProcessViewCommand)DataContext).ProcessViewCommand(viewCommand);
      }
      // Do not follow original hyperlink
      e.Cancel = true;
    }
  }
}
