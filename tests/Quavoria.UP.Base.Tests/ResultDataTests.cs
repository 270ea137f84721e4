/*
 * Feeds hand-built DataTables through the result-data conversions and checks the records that come
 * out. Covered are reject messages, additional info, a single-value time series and its histogram,
 * the distribution model and running averager, a rejects history record, total rollups of test
 * counts, and the JSON read-back of tables and data sets. The Table helper types each column from
 * its value in the first row. T0 anchors every time, so ages and date ranges come out as fixed
 * values.
 */
using Quavoria.Project.Json;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using Quavoria.UP.Base.Utility;
using Quavoria.UP.Base.WebApi;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Quavoria.UP.Base.Tests
{
    public class ResultDataTests
    {
        /// <summary>Columns typed from the first row.</summary>
        internal static DataTable Table(string columns, params object[][] rows)
        {
            var table = new DataTable("T");
            // Names are split on commas with no trimming, so the column list must not contain
            // spaces.
            string[] names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
                table.Columns.Add(names[i], rows[0][i].GetType());
            foreach (object[] row in rows)
                table.Rows.Add(row);
            return table;
        }

        static readonly DateTime T0 = new DateTime(2024, 5, 6, 8, 0, 0);

        [Fact]
        public void GetRejectMessages_TurnsRowsIntoRecords()
        {
            // In the first row, Time is 2h05m after TimeOfFirstTest, giving that AgeOfUnit.
            // Repeated 1 and ThisLastRepeated 2 match the "1/2" count, and with ThisLastResult 1
            // they match the RepeatOK text and ResultIdx 4.
            DataTable table = Table("PkIdent,Serial,Bench,Type,BaseType,Time,TimeOfFirstTest,TimeOfLastTest,ResultIdx,ThisLast,ThisLastResult,Repeated,ThisLastRepeated," +
                "ErrorCode,ErrorSequenceNr,ErrorText,Mode,Location,Instrument,IpParam,Channel,Position,Value,Limit,Unit,FirstError,TestKindId,TestKindName",
                new object[] { 7, "S1", "TB1", "T1", "B1", T0.AddHours(2).AddMinutes(5), T0, T0.AddHours(3), 2, 0, 1, 1, 2,
                    123, 1, "Noise", "M", "L", "Mic", "P", "C", 2000.4, 1234.0, 1500.0, "dB", 123, 1, "Series" },
                new object[] { 8, "S2", "TB2", "T1", "B1", T0, T0, T0, 2, 1, 2, 2, 2,
                    124, 1, "Hum", "M", "L", "Mic", "P", "C", 1.0, 1.0, 1.0, "dB", 124, 1, "Series" });
            // This row is added directly because its DBNulls cannot type columns. It shows what
            // each field falls back to when its value is missing.
            table.Rows.Add(9, "S3", "TB2", "T1", "B1", DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value, 1, 1, DBNull.Value, DBNull.Value,
                DBNull.Value, DBNull.Value, DBNull.Value, "M", "L", "Mic", "P", "C", DBNull.Value, DBNull.Value, DBNull.Value, "dB", 0, 1, "Series");

            List<RejectMessageOds_Record> records = WebPalFunctions.GetRejectMessages(table);
            RejectMessageOds_Record r = records[0];
            Assert.Equal(3, records.Count);
            // PkIdent stays a number, while ErrorCode 123 comes out as the text "123".
            Assert.Equal((7, "TB1", "S1", "123", 1, "Noise"), (r.PkIdent, r.Bench, r.Serial, r.ErrorCode, r.ErrorSequenceNumber, r.ErrorText));
            Assert.Equal("2h05m", r.AgeOfUnit);
            Assert.Equal(T0.AddHours(2).AddMinutes(5), r.DateTime);
            // bad, repeated later and good at the last test
            Assert.Equal(4, r.ResultIdx);
            Assert.Equal("1/2 " + LangResource.RepeatOK, r.Result);
            // Value 1234.0, Limit 1500.0 and Position 2000.4 come out without decimals, as "1234",
            // "1500" and "2000".
            Assert.Equal(("1234", "1500", "2000"), (r.Value, r.Limit, r.Position));
            Assert.False(r.ThisLast);
            Assert.Equal(T0.AddHours(3), r.TimeOfLastTest);
            // bad at the last test
            Assert.Equal((2, "2/2 " + LangResource.ResultNOK), (records[1].ResultIdx, records[1].Result));
            // missing values
            RejectMessageOds_Record empty = records[2];
            // Null counts show as -1 in the "-1/-1 " text. A missing Time shows as "?", a missing
            // age as a single space, and the sequence number as -1.
            Assert.Equal(("?", " ", 0, "-1/-1 ", "", -1), (empty.Time, empty.AgeOfUnit, empty.ResultIdx, empty.Result, empty.ErrorCode, empty.ErrorSequenceNumber));
            // A missing Value becomes -1 with three decimals in the current culture, hence
            // ToString instead of a literal. A missing DateTime becomes DateTime.MinValue.
            Assert.Equal(((-1.0).ToString("f3"), DateTime.MinValue), (empty.Value, empty.DateTime));

            // The second argument keeps only the row whose PkIdent is 8.
            Assert.Equal("S2", WebPalFunctions.GetRejectMessages(table, 8).Single().Serial);
        }

        [Fact]
        public void GetAdditionalInfo_KeepsOneUsableEntryPerKeyAndLinksWaveFiles()
        {
            var line = new FMLine("L1");
            // The path has no trailing backslash, and the link joins it to the file name with one.
            line.Sound.WavPath = @"W:\Sound";
            // PkIdent 7 has two wave files and the operator "-", while PkIdent 8 has the operator
            // Jo.
            DataTable table = Table("PkIdent,KeyName,Info,TbName",
                new object[] { 7, "WaveFileName", "a.wav (playback)", "TB1" },
                new object[] { 7, "WaveFileName", "b.wav", "TB1" },
                new object[] { 7, "Operator", "-", "TB1" },
                new object[] { 8, "Operator", "Jo", "TB1" });

            // Two records remain. For 7 only the first wave file is kept, its " (playback)" note
            // is dropped, its key becomes the load-wave-file label, and the "-" operator is left
            // out. For 8 the operator Jo is kept, with no link.
            List<AdditionalInfoOds_Record> records = WebPalFunctions.GetAdditionalInfo(table, line);
            Assert.Equal(2, records.Count);
            Assert.Equal(("7", LangResource.General_LoadWaveFile, @"W:\Sound\a.wav"), (records[0].PkIdent, records[0].AdditionalInfoKey, records[0].AdditionalInfoUrl));
            Assert.Equal(("8", "Jo", ""), (records[1].PkIdent, records[1].AdditionalInfoText, records[1].AdditionalInfoUrl));
        }

        [Fact]
        public void Distribution_OfATimeSeriesTable_GivesHistogramModelAndLimit()
        {
            // Ten values with mean 5: six at 5, two at 4 and two at 6. Every row has an upper
            // limit of 9.
            double[] values = { 4, 5, 5, 6, 5, 4, 6, 5, 5, 5 };
            var rows = values.Select((v, i) => new object[] { T0.AddMinutes(i), "S" + i, 1, v, 9.0 }).ToArray();
            var dataSet = new DataSet();
            dataSet.Tables.Add(Table("Time,Serial,Ordinal,Value,ULimit", rows));
            // MultipleCurves starts as true, and reading this single table resets it to false.
            var model = new SingleValueStatisticsTimeSeriesModel { BaseParameters = new SvalStatParameters { MultipleCurves = true } };

            List<SvalStatistic_Record> series = WebPalFunctions.GetSingleValueTimeSeries(dataSet, model);
            Assert.False(model.BaseParameters.MultipleCurves);
            // Each of the 10 rows gives two records, a value then a limit, hence 20.
            Assert.Equal(20, series.Count);
            Assert.Equal(new[] { SvalStatistic_Record.ValSequence, SvalStatistic_Record.LimSequence }, series.Take(2).Select(i => i.ValOrLim));

            // Bin values are percentages of the 10 values. The bin at 5 holds 6 of them, giving
            // 60, and the cumulative SumValue ends at 100.
            List<SvalDistribution_Record> dist = new SvalStatDistributionOds(10, averageTC: 5).GetDistribution(series);
            Assert.Equal(100, dist.Sum(i => i.Value), 3);
            Assert.Equal(100, dist.Last().SumValue, 3);
            Assert.Equal(60, dist.Single(i => Math.Abs(i.X - 5) < 1e-6).Value, 3);
            // PhiValue sums to about 100 over the bins and is largest at the mean 5.
            Assert.Equal(100, dist.Sum(i => i.PhiValue), 0);
            Assert.Equal(5, dist.OrderByDescending(i => i.PhiValue).First().X, 3);
            // LimValue 100 marks the bin at the upper limit 9.
            Assert.Equal(9f, dist.Single(i => i.LimValue == 100).X);
            // No input records give no bins.
            Assert.Empty(new SvalStatDistributionOds(10).GetDistribution(new List<SvalStatistic_Record>()));
        }

        [Fact]
        public void DistributionModelAndAverager_ComputeMomentsAndRunningMeans()
        {
            var normal = new DistributionModel(DistributionModel.eDistributionType.Normal, DistributionModel.eAxisType.Normal, 2);
            normal.AddValue(1);
            normal.AddValue(3);
            // Values 1 and 3 give mean 2 and sigma 1, with squared deviations divided by n rather
            // than n - 1. So Phi at the mean equals the standard normal peak 1/sqrt(2 pi).
            Assert.Equal(1 / Math.Sqrt(2 * Math.PI), normal.Phi(2), 9);
            Assert.Equal(1, normal.m_sigma, 9);
            var log = new DistributionModel(DistributionModel.eDistributionType.Normal, DistributionModel.eAxisType.Log, 2);
            log.AddValue(0);                                   // clamped, not -infinity
            log.AddValue(1);
            Assert.False(double.IsNaN(log.Phi(1)));

            var averager = new Averager(4);
            Assert.Equal(new[] { 2f, 3f, 4f, 5f }, new[] { 2f, 4f, 6f, 8f }.Select(averager.NextAverage));   // plain mean while n <= 4
            float next = averager.NextAverage(10);
            // From the fifth value on, averaging is exponential. Alpha is exp(-1/4), the previous
            // average 5 keeps weight Alpha, and the new value 10 gets 1 - Alpha.
            Assert.Equal((float)Math.Exp(-0.25), averager.Alpha, 5);
            Assert.Equal(5 * averager.Alpha + 10 * (1 - averager.Alpha), next, 4);
            var runin = new Averager(4);
            // During run-in FirstAverRunin returns true and still gives a plain mean, so after
            // three values the old average weighs 2/3.
            Assert.Equal(new[] { true, true, true }, new[] { 2f, 4f, 6f }.Select(runin.FirstAverRunin));
            Assert.Equal(2f / 3, runin.Alpha, 5);                                                            // the third value weighs a third
            Assert.Equal(new[] { true, true, false }, new[] { 8f, 10f, 12f }.Select(runin.FirstAverRunin));  // run-in takes NrRunin + 1 values
        }

        [Fact]
        public void DistributionModel_LogAxisPhiPeaksAtTheMeanOfTheStoredValues()
        {
            var log = new DistributionModel(DistributionModel.eDistributionType.Normal, DistributionModel.eAxisType.Log, 2);
            log.AddValue(Math.Exp(1));
            log.AddValue(Math.Exp(3));
            // On the log axis the values count as 1 and 3, giving mean 2 and sigma 1, and Phi
            // takes the log of its argument. So Phi(e^2) is the standard normal peak.
            Assert.Equal(1 / Math.Sqrt(2 * Math.PI), log.Phi(Math.Exp(2)), 6);
        }

        [Fact]
        public void ResultHistoryRejectsRecord_TableShowsPercentWhileTheGraphShowsPpm()
        {
            // 3 bad of 600 units is 0.5 percent, or 5000 ppm. CountString shows the percent with
            // one decimal in the current culture.
            var rec = new ResultHistoryRejects_Record(3, 600, ResultHistoryRejects_Record.eValueDescriptor.Bad, "Bad", 1, 10, 2024,
                ResultHistoryRejects_Record.eshowPc.PPM, ResultHistoryRejects_Record.eshowPc.Percent, false);
            Assert.Equal(0.5.ToString("0.0"), rec.CountString);
        }

        [Fact]
        public void TotalRollup_AddsTotalsAndSortKeys()
        {
            // Inputs are TB1/T1 with 100 units, TB2/T1 with 50 and TB2/T2 with 200.
            DataTable table = Table("BenchId,TypeId,GoodUnits,BadUnits,AllUnits,BenchName,TypeName,DateFrom,DateUntil",
                new object[] { 1, 10, 90, 10, 100, "TB1", "T1", T0, T0.AddDays(1) },
                new object[] { 2, 10, 45, 5, 50, "TB2", "T1", T0.AddDays(-1), T0 },
                new object[] { 2, 11, 190, 10, 200, "TB2", "T2", T0, T0.AddDays(2) });
            List<TestResultCountOds_Record> records = WebPalFunctions.GetTestCount(table);

            new TotalRollup(new RegexpMatch("", "")).Evaluate(records);

            // Three input rows, plus one total for each bench (TB1, TB2), one for each type (T1,
            // T2) and one grand total.
            Assert.Equal(3 + 2 + 2 + 1, records.Count);
            TestResultCountOds_Record total = records.Single(i => i.BenchName == "Total" && i.TypeName == "Total");
            // Grand total: good 90 + 45 + 190 = 325, bad 25, all 350. Its range runs from the
            // earliest DateFrom to the latest DateUntil.
            Assert.Equal((325, 25, 350), (total.GoodUnits, total.BadUnits, total.AllUnits));
            Assert.Equal((T0.AddDays(-1), T0.AddDays(2)), (total.DateFrom, total.DateUntil));
            TestResultCountOds_Record tb2 = records.Single(i => i.BenchName == "TB2" && i.TypeName == "Total");
            // The TB2 total sums 50 + 200 = 250, keeps BenchId 2 and takes TypeId -1.
            Assert.Equal((250, -1, 2), (tb2.AllUnits, tb2.TypeId, tb2.BenchId));
            // types ranked by units (T2 200 before T1 150), benches by name; totals first
            Assert.Equal((2, 3), (records.First(i => i.TypeName == "T2").TypeSortKey, records.First(i => i.TypeName == "T1").TypeSortKey));
            // The first two records get bench ranks 2 and 3, and the TB2 bench total gets type
            // rank 1.
            Assert.Equal((2, 3, 1), (records[0].BenchSortKey, records[1].BenchSortKey, tb2.TypeSortKey));
        }

        [Fact]
        public void DataTableCustomFormatter_ReadsTheCustomResponseBody()
        {
            DataTable table = Table("Id,Name,Time,Value", new object[] { 1, "a", T0, 1.5 });
            // A DBNull in the second row checks that a null survives the JSON round trip.
            table.Rows.Add(2, DBNull.Value, T0, 2.5);
            var options = new JsonSerializerOptions { Converters = { new DataTableJsonConverter(), new DataSetJsonConverter() } };

            DataTable read = DataTableCustomFormatter.DataTableFromStream(new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(table, options)));
            // The table name, the column types and the row count come back, with Time still a
            // DateTime column.
            Assert.Equal(("T", typeof(DateTime), 2), (read.TableName, read.Columns["Time"].DataType, read.Rows.Count));
            Assert.Equal((1, "a", T0, 1.5), ((int)read.Rows[0][0], (string)read.Rows[0][1], (DateTime)read.Rows[0][2], (double)read.Rows[0][3]));
            Assert.Equal(DBNull.Value, read.Rows[1]["Name"]);

            var dataSet = new DataSet("DS");
            dataSet.Tables.Add(table);
            DataTable second = Table("X", new object[] { "y" });
            second.TableName = "T2";
            dataSet.Tables.Add(second);
            DataSet readSet = DataTableCustomFormatter.DataSetFromStream(new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(dataSet, options)));
            Assert.Equal(("DS", "T2", "y"), (readSet.DataSetName, readSet.Tables[1].TableName, (string)readSet.Tables[1].Rows[0][0]));
            // A lone "[" is not a valid table body and gives a JsonException.
            Assert.Throws<JsonException>(() => DataTableCustomFormatter.DataTableFromStream(new MemoryStream(new byte[] { (byte)'[' })));
        }
    }
}
