/*
 * Declares the result database query contract. Each method takes the IDbManager it runs through,
 * and most also take a thematic model interface whose properties describe the query. Many queries
 * come in pairs: the plain form returns a DataTable or DataSet, while the DO form returns a typed
 * record list.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.FileDownload;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using System;
using System.Collections.Generic;
using System.Data;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IResultDbCommands : IDbCommands
    {
        #region Public Methods

        #region Standard Tables

        DataTable GetRepetitionCount(IDbManager dbManager, IRepetitiveAnalysis repetitiveAnalysisModel);

        DataTable GetRejectMessages(IDbManager dbManager, IRejectMessages rejectMessagesModel);

        DataTable GetRejectsByShift(IDbManager dbManager, IRejectsByShift rejectsByShiftModel);

        /// <summary>
        /// DO variants take the same model as their plain form but return typed record lists
        /// instead of a DataTable.
        /// </summary>
        List<TbRejectSv_Record> GetRejectsByShiftDO(IDbManager dbManager, IRejectsByShift rejectsByShiftModel);

        DataTable GetTopNRejects(IDbManager dbManager, ITopNRejects topNRejectsModel);

        DataTable GetAllSingleValues(IDbManager dbManager, IAllSingleValues allSingleValuesModel);

        List<SValue_Record> GetAllSingleValuesDO(IDbManager dbManager, IAllSingleValues allSingleValuesModel);

        DataTable GetSingleValuesOfSerial(IDbManager dbManager, ISingleValuesOfSerial singleValuesOfSerialModel);

        List<SvalOfSerial_Record> GetSingleValuesOfSerialDO(IDbManager dbManager, ISingleValuesOfSerial singleValuesOfSerialModel);

        /// <summary>
        /// The test count methods take only the base IThematicModel, no specialised interface.
        /// </summary>
        DataTable GetTestCount(IDbManager dbManager, IThematicModel tm);
        DataTable GetTestCountOverview(IDbManager dbManager, IThematicModel tm);
        List<ResultCountOverviewOds_Record> GetTestCountOverviewDO(IDbManager dbManager, IThematicModel tm);

        DataTable GetAdditionalInfo(IDbManager dbManager, IRejectMessages rejectMessagesModel);

        /// <summary>
        /// Unlike GetAdditionalInfo, it also needs an FMLine.
        /// </summary>
        List<AdditionalInfoOds_Record> GetAdditionalInfoDO(IDbManager dbManager, IRejectMessages rejectMessagesModel, FMLine line);

        /// <summary>
        /// Returns int ids, the element type GetArchiveFileInfo and its DO form accept.
        /// </summary>
        List<int> GetIdsOfLastAverages(IDbManager dbManager, int pkIdent, List<AverageArchive> averages);

        DataTable GetArchiveFileInfo(IDbManager dbManager, List<int> pkIdents);

        List<ArchiveFileInfo> GetArchiveFileInfoDO(IDbManager dbManager, List<int> pkIdents);

        /// <summary>
        /// Time series and table statistics return a DataSet in plain form, while boxplot returns a
        /// DataTable.
        /// </summary>
        DataSet GetSingleValuesTimeSeries(IDbManager dbManager, ISingleValueStatisticsTimeSeries timeSeriesModel);
        List<SvalStatistic_Record> GetSingleValuesTimeSeriesDO(IDbManager dbManager, ISingleValueStatisticsTimeSeries timeSeriesModel);

        DataTable GetSingleValuesBoxplot(IDbManager dbManager, ISingleValueStatisticsBoxplot boxplotModel);
        List<SvalStatisticAverage_Record> GetSingleValuesBoxplotDO(IDbManager dbManager, ISingleValueStatisticsBoxplot boxplotModel);

        DataSet GetSingleValuesTable(IDbManager dbManager, ISingleValueStatisticsTable tableModel);
        List<SvalStatisticTable_Record> GetSingleValuesTableDO(IDbManager dbManager, ISingleValueStatisticsTable tableModel);

        /// <summary>
        /// The only method here taking nothing but the IDbManager.
        /// </summary>
        DataTable GetProtocolCrossReference(IDbManager dbManager);

        DataSet GetResultHistoryCount(IDbManager dbManager, IResultHistory historyCount);

        /// <summary>
        /// IResultHistoryRejects extends IResultHistory, so the same object also fits
        /// GetResultHistoryCount.
        /// </summary>
        DataTable GetResultHistoryRejects(IDbManager dbManager, IResultHistoryRejects historyRejects);

        DataSet GetCurrentRejects(IDbManager dbManager, ICurrentRejects currentRejectsModel);

        /// <summary>
        /// Shares ICurrentRejects with GetCurrentRejects but returns one DataTable, not a DataSet.
        /// </summary>
        DataTable CurrentRejectsAggregates(IDbManager dbManager, ICurrentRejects currentRejectsModel);

        DataSet GetLinesActivity(IDbManager dbManager, ILinesActivity linesActivityModel);

        DataSet GetDatabaseMonitoring(IDbManager dbManager, IDatabaseMonitoring databaseMonitoring); 

        #endregion
        #endregion
    }
}
