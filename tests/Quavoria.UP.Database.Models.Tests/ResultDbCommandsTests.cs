/*
 * Builds thematic models, sets their query objects as a client would, runs them against
 * RecordingDbManager and asserts on the SQL and parameters that MsSqlResultDbCommands and
 * MsSqlDbCommands produce. The tests cover how filters become WHERE conditions, how the last-N
 * limit replaces the lower date bound, which statements a report issues, how grouping picks its
 * columns, and that a WHERE clause never keeps a stray AND when filters are missing. Assertions
 * match literal fragments, so spacing and bracket style in the generated SQL matter.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Database.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Quavoria.UP.Database.Models.Tests
{
    public class ResultDbCommandsTests
    {
        /// <summary>
        /// Fixed bounds one week apart, so the recorded date parameters can be compared by value.
        /// </summary>
        private static readonly DateTime From = new DateTime(2024, 3, 1, 6, 0, 0);
        private static readonly DateTime Until = new DateTime(2024, 3, 8, 6, 0, 0);

        /// <summary>
        /// The cast throws if the query object under that target has another type, so a wrong
        /// target fails at once.
        /// </summary>
        private static T Qo<T>(ThematicModel model, QueryObjectTarget target) where T : QueryObject
            => (T)model.QueryObjectList.GetQueryObjectByKey(target);

        // A time range and a selection of the given target (e.g. bench 3).
        private static void SetFilters(ThematicModel model, QueryObjectTarget selectionTarget, int id)
        {
            // Activating the time object and adding one selected id is enough for the SQL to carry
            // a date bound and an In (id) condition on the target's column.
            var time = Qo<DateTimeQueryObject>(model, QueryObjectTarget.Time);
            time.IsActive = true;
            time.From = From;
            time.Until = Until;
            var selection = Qo<IdNameTableQueryObject>(model, selectionTarget);
            selection.IsActive = true;
            selection.IdNameTable.AddToSelectedItems(new IdNameTableItem(id, "Item" + id));
        }

        [Fact]
        public async Task RejectMessages_QueryCarriesLastNBenchUntilAndErrorSequence()
        {
            var model = new RejectMessagesModel("R", new FMLine { Name = "L1" }) { ReturnType = WebApiReturnType.DataTable };
            SetFilters(model, QueryObjectTarget.TestBench, 3);
            // N is set, but the last-N object is not activated here; the TOP(25) subquery asserted
            // below shows it is active by default.
            Qo<TopNQueryObject>(model, QueryObjectTarget.LastNMeasurements).N = 25;
            var sequence = Qo<StaticSqlQueryObject>(model, QueryObjectTarget.ErrorSequence);
            sequence.IsActive = true;
            // FirstError becomes the ErrorData.Nr = 0 condition appended after the last-N
            // subquery.
            sequence.StaticSqlStringEnum = ErrorSequence.FirstError;
            var db = new RecordingDbManager();

            await model.ExecuteCommand(db);

            // A DataTable return type issues exactly one query, recorded under the table name
            // RejectMessages.
            var call = Assert.Single(db.Calls);
            Assert.Equal("RejectMessages", call.TableName);
            Assert.Contains("WHERE PkIdent IN (SELECT PkIdent FROM (SELECT DISTINCT TOP(25) PkIdent,MainData.[Time]", call.Sql);
            Assert.Contains("[MainData].[TestBench] In (3)", call.Sql);
            Assert.Contains("MainData.Time <= @dateUntil", call.Sql);
            Assert.Contains("ORDER BY MainData.[Time] DESC) q) AND ErrorData.Nr = 0", call.Sql);
            // With the last-N limit active the lower date bound is left to it.
            Assert.DoesNotContain("@dateFrom", call.Sql);
            Assert.Equal(Until, call.Parameters["@dateUntil"]);
        }

        [Fact]
        public async Task TopNRejects_ReportGroupsByBenchAndLimitsOnlyTheFilteredCount()
        {
            var model = new TopNRejectsModel("T", new FMLine { Name = "L1" }) { ReturnType = WebApiReturnType.Report, TopNCount = 5 };
            // Switched off so the full time range applies and both @dateFrom and @dateUntil
            // appear.
            Qo<TopNQueryObject>(model, QueryObjectTarget.LastNMeasurements).IsActive = false;
            SetFilters(model, QueryObjectTarget.Type, 7);
            Qo<GroupByQueryObject>(model, QueryObjectTarget.TopNGroupBy).StaticSqlStringEnum = TopNGroupBy.TestBench;
            var db = new RecordingDbManager();

            await model.ExecuteCommand(db);

            // A report issues the TopN query first and then the count overview; the order matters
            // because the calls are read by index.
            Assert.Equal(new[] { "TopNRejects", "TestCountOverview" }, db.Calls.Select(c => c.TableName));
            var topN = db.Calls[0];
            // TopNCount 5 becomes TOP 5, and grouping by bench selects the bench id as the
            // ErrorCode column and groups by BenchId.Id, BenchId.Name.
            Assert.StartsWith(" SELECT TOP 5 COUNT(DISTINCT MainData.PkIdent) AS Cnt,BenchId.Id AS ErrorCode", topN.Sql);
            Assert.Contains("[MainData].[Type] In (7)", topN.Sql);
            Assert.Contains("MainData.Time >= @dateFrom AND MainData.Time <= @dateUntil", topN.Sql);
            Assert.EndsWith("GROUP BY BenchId.Id, BenchId.Name ORDER BY Cnt DESC", topN.Sql);
            Assert.Equal(From, topN.Parameters["@dateFrom"]);
            Assert.Equal(Until, topN.Parameters["@dateUntil"]);

            // The overall row is limited by time only, the filtered row also by type.
            var parts = db.Calls[1].Sql.Split(" UNION ");
            Assert.Contains("'Overall'", parts[0]);
            Assert.DoesNotContain("[MainData].[Type] In (7)", parts[0]);
            Assert.Contains("[MainData].[Type] In (7)", parts[1]);
            Assert.Equal(SqlWhere.AndConcatenation, Qo<QueryObject>(model, QueryObjectTarget.Type).SqlWhereConstruction);
        }

        [Fact]
        public async Task SingleValueBoxplot_GroupsByModeAndRestrictsToInstrument()
        {
            var model = new SingleValueStatisticsBoxplotModel("S", new FMLine { Name = "L1" }) { ReturnType = WebApiReturnType.Report };
            // Grouping by Mode makes the mode text the Descriptor and joins ModeId on
            // ProtocolData.FkMode.
            model.Parameters.GroupBy = QueryObjectTarget.Mode;
            SetFilters(model, QueryObjectTarget.Instrument, 4);
            var db = new RecordingDbManager();

            await model.ExecuteCommand(db);

            var call = Assert.Single(db.Calls);
            Assert.Equal("Boxplot", call.TableName);
            Assert.Contains("SELECT ModeId.Text AS Descriptor, ProtocolData.FkMode AS DescriptorId,COUNT(ProtocolData.Value)", call.Sql);
            Assert.Contains("INNER JOIN ModeId ON ProtocolData.FkMode = ModeId.Id", call.Sql);
            // An instrument selection filters ProtocolData rows, not MainData.
            Assert.Contains("[ProtocolData].[FkInstrument] In (4)", call.Sql);
            Assert.Contains("TOP(100)", call.Sql);
            Assert.Contains("MainData.Time <= @dateUntil", call.Sql);
            Assert.Equal(Until, call.Parameters["@dateUntil"]);
        }

        [Fact]
        public void WithoutActiveFilters_TheFixedConditionsOpenTheWhereClause()
        {
            var line = new FMLine { Name = "L1" };
            var topN = new TopNRejectsModel("T", line) { TopNCount = 5 };
            var repetitions = new RepetitiveAnalysisModel("R", line) { MaxRepetitions = 3 };
            var shifts = new RejectsByShiftModel("S", line);
            // Switches off every query object of all three models, leaving only each query's fixed
            // conditions.
            foreach (var qo in new ThematicModel[] { topN, repetitions, shifts }.SelectMany(m => m.QueryObjectList.QueryObjects))
                qo.IsActive = false;
            var db = new RecordingDbManager();
            var commands = new MsSqlResultDbCommands();

            // The call order sets the indexes below: 0 TopN, 1 overview, 2 repetitions, 3 shifts.
            commands.GetTopNRejects(db, topN);
            commands.GetTestCountOverview(db, topN);
            commands.GetRepetitionCount(db, repetitions);
            commands.GetRejectsByShift(db, shifts);

            // No query may leave an AND after the join condition when no filter contributes one.
            Assert.All(db.Calls, c => Assert.DoesNotContain("ErrorData.FkIdent AND", c.Sql));
            Assert.Contains("InstanceId.Id  WHERE ErrorData.Nr = 0 GROUP BY", db.Calls[0].Sql);
            // MaxRepetitions 3 becomes the Ordinal <= 3 condition, which opens the WHERE on its
            // own.
            Assert.Contains("MainData WHERE Ordinal <= 3 GROUP BY", db.Calls[2].Sql);
            Assert.EndsWith("MainData.PkIdent  WHERE ErrorData.Nr = 0) main", db.Calls[3].Sql);
        }

        [Fact]
        public void TimeSeries_AFailedCombinationLeavesTheOthers()
        {
            var model = new SingleValueStatisticsTimeSeriesModel("S", new FMLine { Name = "L1" });
            var instrument = Qo<IdNameTableQueryObject>(model, QueryObjectTarget.Instrument);
            instrument.IsActive = true;
            instrument.IdNameTable.AddToSelectedItems(new IdNameTableItem(1, "I1"));
            instrument.IdNameTable.AddToSelectedItems(new IdNameTableItem(2, "I2"));
            // Two selected instruments give two queries, TimeSeries0 and TimeSeries1, and the
            // first one answers null as on a database error.
            var db = new RecordingDbManager { FailingTable = "TimeSeries0" };

            var tables = new MsSqlResultDbCommands().GetSingleValuesTimeSeries(db, model).Tables;

            // Only the successful table reaches the result DataSet; the failed one is skipped and
            // does not abort the rest.
            Assert.Equal("TimeSeries1", Assert.Single(tables.Cast<System.Data.DataTable>()).TableName);
        }

        [Fact]
        public void TimeFilter_WithOnlyAStartDate_EndsWithoutDanglingAnd()
        {
            var model = new RejectMessagesModel("R", new FMLine { Name = "L1" });
            Qo<TopNQueryObject>(model, QueryObjectTarget.LastNMeasurements).IsActive = false;
            var time = Qo<DateTimeQueryObject>(model, QueryObjectTarget.Time);
            time.IsActive = true;
            time.From = From;
            // DateTime.MinValue counts as no upper bound, so only the lower condition remains,
            // with no trailing AND.
            time.Until = DateTime.MinValue;

            string where = new MsSqlDbCommands().GetSqlWherePartString(time, new RecordingDbManager(), model.QueryObjectList.QueryObjects);

            Assert.Equal("MainData.Time >= @dateFrom", where);
        }

        [Fact]
        public void SqlVersion_MapsTheServerVersionToItsYear()
        {
            // RecordingDbManager reports "16.0.1000.6".
            Assert.Equal(2022, new MsSqlDbCommands().ReturnSqlVersionNumber(new RecordingDbManager()));
        }

        /// <summary>
        /// The last-N object stays active by default, so the WHERE string ends with its subquery
        /// and its ORDER BY direction.
        /// </summary>
        [Theory]
        [InlineData(ListSortDirection.Ascending, "ASC")]
        [InlineData(ListSortDirection.Descending, "DESC")]
        public void LastNProxy_OrdersInTheChosenDirection(ListSortDirection direction, string sql)
        {
            var model = new RejectMessagesModel("R", new FMLine { Name = "L1" });
            Qo<TopNQueryObject>(model, QueryObjectTarget.LastNMeasurements).SortDirection = direction;

            string where = new MsSqlDbCommands().GetSqlWhereString(new RecordingDbManager(), model.QueryObjectList);

            Assert.EndsWith("ORDER BY MainData.[Time] " + sql + ") q)", where);
        }

        [Theory]
        [InlineData(TopNGroupBy.ErrorCode, "ErrorData.FkInternCode, ErrorCodes.Text")]
        [InlineData(TopNGroupBy.BaseType, "BaseTypeId.Id, BaseTypeId.Text")]
        [InlineData(TopNGroupBy.Channel, "InstanceId.Id, InstanceId.Text")]
        public void TopNGroupBy_ChoosesTheGroupingColumns(TopNGroupBy groupBy, string columns)
        {
            // Only the grouping object is passed and the returned string is discarded; the test
            // reads the GroupBy property that the call sets.
            var qo = new GroupByQueryObject { Target = QueryObjectTarget.TopNGroupBy, StaticSqlStringEnum = groupBy };

            new MsSqlDbCommands().GetSqlWherePartString(qo);

            Assert.Equal(columns, qo.GroupBy);
        }
    }
}
