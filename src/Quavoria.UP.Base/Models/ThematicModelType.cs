/*
 * Kind of thematic model; several names match interfaces here, such as RejectMessages and
 * TopNRejects. With no explicit values, General is 0 and the default, and inserting a member
 * shifts every later integer.
 */
namespace Quavoria.UP.Base.Models
{
    public enum ThematicModelType
    {
        General,
        RejectMessages,
        TopNRejects,
        TestResultCount,
        AllSingleValues,
        RejectsByShift,
        SingleValuesOfSerial,
        SingleValueStatistics,
        SingleValueStatisticsTable,
        SingleValueStatisticsBoxplot,
        SingleValueStatisticsTimeSeries,
        AllTests,
        PalAdmin,
        ResultHistory,
        ResultHistoryCount,
        ResultHistoryRejects,
        SerialNumber,
        CurrentRejects,
        LinesActivity,
        RepetitiveAnalysis,
        ClavisIndex,
        ResamplingParameters,
        DatabaseMonitoring
    }
}
