/*
 * Declares single-member contracts that let a class hand out report record lists, a reject-type
 * string, used curve colors or zoom settings, or take in view commands and zoom changes. Each
 * interface holds one member, so a class can take on just the capabilities it supports.
 */
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Reporting.Tools;
using System.Collections.Generic;

namespace Quavoria.UP.Reporting.WPF.Tools
{
  public interface IGetResultCountOverviewOds
  {
    List<ResultCountOverviewOds_Record> GetResultCountOverviewOds();
  }

  /// <summary>
  /// Unlike most of its neighbours, this returns a single string rather than a record list.
  /// </summary>
  public interface IGetResultHistoryRejectType
  {
    string GetResultHistoryRejectType();
  }
  public interface IGetResultHistoryRejects
  {
    List<ResultHistoryRejects_Record> GetResultHistoryRejects();
  }
  public interface IGetSValue_Record
  {
    List<SValue_Record> GetSValue_Record();
  }

  public interface IGetSerialDescriptorOds
  {
    List<SerialDescriptorOds_Record> GetSerialDescriptorOds();
  }

  public interface IGetSeriesDescriptorOds
  {
    List<SeriesDescriptorOds_Record> GetSeriesDescriptorOds();
  }

  public interface IGetStatusMessageSv
  {
    List<StatusMessageSv> GetStatusMessageSv();
  }

  public interface IGetSvalDistribution
  {
    List<SvalDistribution_Record> GetSvalDistribution();
  }
  public interface IGetSvalOfSerial
  {
    List<SvalOfSerial_Record> GetSvalOfSerial();
  }

  public interface IGetSvalStatistic
  {
    List<SvalStatistic_Record> GetSvalStatistic();
  }

  public interface IGetSvalStatisticAverage
  {
    List<SvalStatisticAverage_Record> GetSvalStatisticAverage();
  }

  public interface IGetSvalStatisticTable
  {
    List<SvalStatisticTable_Record> GetSvalStatisticTable();
  }

  public interface IGetTbRejectSv
  {
    List<TbRejectSv_Record> GetTbRejectSv();
  }

  /// <summary>
  /// Uses the same TbRejectSv_Record element type as IGetTbRejectSv, so one class can serve both
  /// through separate methods.
  /// </summary>
  public interface IGetTbRejectSvData
  {
    List<TbRejectSv_Record> GetTbRejectSvData();
  }

  public interface IGetTestResultCountOds
  {
    List<TestResultCountOds_Record> GetTestResultCountOds();
  }

  public interface IGetTopNReject
  {
    List<TopNReject_Record> GetTopNReject();
  }
  public interface IGetUsedCurveColors
  {
    List<int> GetUsedCurveColors();
  }

  public interface IGetZoomSettings
  {
    ZoomSettings GetZoomSettings();
  }

  public interface IProcessViewCommand
  {
    void ProcessViewCommand(ViewCommand cmd);
  }

  /// <summary>
  /// A settable property rather than a method, so callers can replace the command object as well as
  /// read it.
  /// </summary>
  public interface IUpdateReportCommand
  {
    UpdateReportCommand GetUpdateReportCommand { get; set; }
  }
  /// <summary>
  /// Pushes ZoomSettings into the implementer, the inbound counterpart of IGetZoomSettings, which
  /// pulls them out.
  /// </summary>
  public interface IZoomChanged
  {
    void TriggerZoomChanged(ZoomSettings zoomSettings);
  }
}
