/*
 * Runs each screen's thematic model through ExecuteCommand against a RecordingDbManager and
 * compares the table names it was asked for, in call order, with an expected comma-separated list.
 * CreateModel builds the model for a screen name on a line named L1; the theory then sets the
 * row's command and return type before the call. Screens that query several lines carry one Lines
 * entry keyed L1, which is why their expected table name is that key rather than a fixed table.
 */
using Quavoria.Project;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Database.Models;
using Quavoria.UP.Database.Models.Tests;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Quavoria.UP.Base.Tests
{
    /// <summary>
    /// Each screen's thematic model, given the command and return type that screen sends, reaches
    /// the command-set method that fetches its data (named by the table it asks for).
    /// </summary>
    public class ScreenCommandTests
    {
        /// <summary>
        /// Every model gets the name "S" and the same line; any name not listed, such as
        /// DatabaseMonitoring, falls to the default case.
        /// </summary>
        private static ThematicModel CreateModel(string screen)
        {
            var line = new FMLine { Name = "L1" };
            switch (screen)
            {
                case "TestResultCount": return new TestResultCountModel("S", line);
                case "RejectsByShift": return new RejectsByShiftModel("S", line);
                case "TopNRejects": return new TopNRejectsModel("S", line);
                // RejectMessagesModel is the only model here constructed with an explicit model
                // type, SerialNumber.
                case "RejectMessages": return new RejectMessagesModel("S", line, ThematicModelType.SerialNumber);
                case "AllSingleValues": return new AllSingleValuesModel("S", line);
                case "SingleValuesOfSerial": return new SingleValuesOfSerialModel("S", line);
                case "SingleValueStatisticsTimeSeries": return new SingleValueStatisticsTimeSeriesModel("S", line);
                case "SingleValueStatisticsBoxplot": return new SingleValueStatisticsBoxplotModel("S", line);
                case "SingleValueStatisticsTable": return new SingleValueStatisticsTableModel("S", line);
                case "ResultHistoryCount": return new ResultHistoryCountModel("S", line);
                case "ResultHistoryRejects": return new ResultHistoryRejectsModel("S", line);
                case "PalAdmin": return new PalAdminModel("S", line);
                // The expected table name for this screen is the entry's key L1, not a table of
                // the connection string's database.
                case "LinesActivity": return new LinesActivityModel("S", line) { Lines = { new KeyValueObject("L1", "Server=x;Database=QuavoriaData_L1") } };
                case "CurrentRejects": return new CurrentRejectsModel("S", line) { Lines = { new KeyValueObject("L1", "Server=x;Database=QuavoriaData_L1") } };
                default: return new DatabaseMonitoringModel("S", line) { Lines = { new KeyValueObject("L1", "Server=x;Database=QuavoriaData_L1") } };
            }
        }

        /// <summary>
        /// Each row gives screen, command, return type and the expected table names joined with
        /// commas; order matters, so RejectsByShift must query RejectsByShift before
        /// TestCountOverview. The two SingleValueStatisticsTable rows show one model sending two
        /// commands to different queries.
        /// </summary>
        [Theory]
        [InlineData("TestResultCount", WebApiCommand.SelectData, WebApiReturnType.Report, "Data")]
        [InlineData("RejectsByShift", WebApiCommand.SelectData, WebApiReturnType.Report, "RejectsByShift,TestCountOverview")]
        [InlineData("TopNRejects", WebApiCommand.SelectData, WebApiReturnType.Report, "TopNRejects,TestCountOverview")]
        [InlineData("RejectMessages", WebApiCommand.SelectData, WebApiReturnType.Report, "RejectMessages,AdditionalInfo")]
        [InlineData("AllSingleValues", WebApiCommand.SelectData, WebApiReturnType.Report, "AllSingleValues,RejectMessages")]
        [InlineData("SingleValuesOfSerial", WebApiCommand.SelectData, WebApiReturnType.Report, "SingleValuesOfSerial")]
        [InlineData("SingleValueStatisticsTimeSeries", WebApiCommand.SelectData, WebApiReturnType.Report, "TimeSeries")]
        [InlineData("SingleValueStatisticsBoxplot", WebApiCommand.SelectData, WebApiReturnType.Report, "Boxplot")]
        [InlineData("SingleValueStatisticsTable", WebApiCommand.SelectData, WebApiReturnType.Report, "Table")]
        [InlineData("SingleValueStatisticsTable", WebApiCommand.LoadIdNameTables, WebApiReturnType.Report, "ProtocolCrossReference")]
        [InlineData("ResultHistoryCount", WebApiCommand.SelectData, WebApiReturnType.Report, "HistoryCounts0,HistoryCounts1")]
        [InlineData("ResultHistoryRejects", WebApiCommand.SelectData, WebApiReturnType.Report, "HistoryCounts")]
        [InlineData("PalAdmin", WebApiCommand.SelectData, WebApiReturnType.DataTable, "Data")]
        [InlineData("LinesActivity", WebApiCommand.SelectData, WebApiReturnType.DataTable, "L1")]
        [InlineData("CurrentRejects", WebApiCommand.SelectData, WebApiReturnType.DataTable, "L1")]
        [InlineData("DatabaseMonitoring", WebApiCommand.SelectData, WebApiReturnType.DataTable, "L1")]
        public async Task Screen_ReachesItsDataQuery(string screen, WebApiCommand command, WebApiReturnType returnType, string tables)
        {
            var model = CreateModel(screen);
            model.SelectedCommand = command;
            model.ReturnType = returnType;
            // A fresh manager per run keeps Calls limited to this model's queries.
            var db = new RecordingDbManager();

            var result = await model.ExecuteCommand(db);

            // A non-null result is required besides the recorded calls, so a command that queries
            // but returns nothing still fails.
            Assert.NotNull(result);
            // string.Join turns, for example, two calls into "HistoryCounts0,HistoryCounts1"; an
            // extra, missing or reordered call changes the string.
            Assert.Equal(tables, string.Join(",", db.Calls.Select(c => c.TableName)));
        }
    }
}
