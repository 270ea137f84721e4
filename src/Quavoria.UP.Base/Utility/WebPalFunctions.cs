/*
 * Turns query results held in ADO.NET DataTable and DataSet objects into typed record lists and
 * display tables for reporting. Each public method takes one result shape and reads columns by
 * name. Depending on the method, a DBNull cell either falls back to a default or fails on a direct
 * cast. A few methods also write into the options object they receive, such as the multiple-curves
 * flag of a time series. The three monitoring methods pivot several tables into one DataTable
 * whose cells carry a bench label or a JSON-serialized stats object colored by threshold ranges;
 * the nested RejectStatsByBench and DatabaseSize classes compute the rates and labels for those
 * cells.
 */
using Quavoria.Project.Json;
using Quavoria.UP.Base.Interfaces;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Models.ResultDatabase;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace Quavoria.UP.Base.Utility
{
    /// <summary>
    /// Holds no fields, so each method depends only on its arguments and on what it changes in
    /// them.
    /// </summary>
    public static class WebPalFunctions
    {
        /// <summary>
        /// filters for reject messages
        /// </summary>
        /// <param name="dataTable"></param>
        /// <param name="pkIdent">when pkIdent is not 0, only a record with the specific entry of pkIdent is returned</param>
        /// <returns></returns>
        public static List<RejectMessageOds_Record> GetRejectMessages(DataTable dataTable, int pkIdent = 0)
        {
            List<RejectMessageOds_Record> records = new List<RejectMessageOds_Record>();

            // One converter instance is created before the loop and reused for every row's serial;
            // its output becomes the sortable serial passed near the end of the record
            // constructor.
            RegexpMatch regSerialDateSort = new RegexpMatch("", "");

            // A null table yields an empty list instead of an exception.
            if (dataTable != null)
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    // Serial and its sortable form are computed before the PkIdent check, so they
                    // are worked out even for rows that are then skipped.
                    string serial = row.RowItem<string>("Serial");
                    string serialSortable = regSerialDateSort.Convert(serial);
                    int pkIdentInRow = row.IntRowItem("PkIdent");

                    // With pkIdent 0 (the default) or any negative value every row is kept; with
                    // pkIdent 42 only rows whose PkIdent is 42 are converted, so the result may
                    // hold zero, one or several records.
                    if (pkIdent > 0 && pkIdent != pkIdentInRow)
                    {
                        continue;
                    };

                    // The "Time" column is read twice, once as a time value and once as a full
                    // DateTime; age of unit and repeat result come from row helpers rather than
                    // from a single named column.
                    RejectMessageOds_Record rec = new RejectMessageOds_Record(
                        pkIdentInRow,
                        row.RowItem<string>("Bench"),
                        row.RowItem<string>("Type"),
                        row.RowItem<string>("BaseType"),
                        serial,
                        row.TimeRowItem("Time"),
                        row.AgeOfUnit(), // returns null if failed
                        row.DateTimeRowItem("Time"),
                        row.RepeatResultText(),
                        row.RepeatResultIndex(),
                        row.RowItem<int>("ErrorCode"),
                        row.IntRowItem("ErrorSequenceNr"),
                        row.RowItem<string>("ErrorText"),
                        row.RowItem<string>("Mode"),
                        row.RowItem<string>("Location"),
                        row.RowItem<string>("Instrument"),
                        row.RowItem<string>("IpParam"),
                        row.RowItem<string>("Channel"),
                        row.RoundedFloatRowItem("Position"),
                        row.RoundedFloatRowItem("Value"),
                        row.RoundedFloatRowItem("Limit"),
                        row.RowItem<string>("Unit"),
                        row.IntRowItem("FirstError"),
                        row.IntRowItem("TestKindId"),
                        row.RowItem<string>("TestKindName"),
                        serialSortable,
                        row.BoolRowItem("ThisLast"),
                        row.IntRowItem("ThisLastResult"),
                        row.IntRowItem("ThisLastRepeated"),
                        row.DateTimeRowItem("TimeOfLastTest"),
                        row.DateTimeRowItem("TimeOfFirstTest"))
                        ;
                    records.Add(rec);
                }
            }

            return records;
        }

        /// <summary>
        /// Builds one record per row, then relabels all records according to the chosen label mode.
        /// The table must have Cnt, ErrorCode, RejectMessage and Category columns; a missing column
        /// throws, while a DBNull cell falls back to 0 or an empty string.
        /// </summary>
        public static List<TopNReject_Record> GetTopNRejects(DataTable dataTable, TopNRejectsLabel topNRejectsLabel)
        {
            List<TopNReject_Record> records = new List<TopNReject_Record>();

            foreach (DataRow row in dataTable.Rows)
            {
                int cnt = 0;
                int errorcode = 0;
                string msg = "";
                string cat = "";

                if (row["Cnt"] != System.DBNull.Value) { cnt = System.Convert.ToInt32(row["Cnt"]); }
                if (row["ErrorCode"] != System.DBNull.Value) { errorcode = System.Convert.ToInt32(row["ErrorCode"]); }
                if (row["RejectMessage"] != System.DBNull.Value) { msg = row["RejectMessage"].ToString(); }
                if (row["Category"] != System.DBNull.Value) { cat = row["Category"].ToString(); }
                // The count as text is the initial label, and it stays in place when the percent
                // mode finds a zero total.
                string label = cnt.ToString();
                TopNReject_Record rec = new TopNReject_Record(cnt, msg, errorcode, cat, label);
                records.Add(rec);
            }

            if (topNRejectsLabel == TopNRejectsLabel.Percent)
            {
                // The percent base is the sum over the rows of this table: counts 30 and 10 give a
                // total of 40 and labels of 75 % and 25 % after p0 rounding, with spacing and sign
                // placement set by the current culture.
                int all = records.Sum(i => i.Count);

                // Guards the division below; with a total of 0 every label keeps its count text.
                if (all == 0) { return records; }

                foreach (TopNReject_Record record in records)
                {
                    // Both operands are cast to float so the division yields a fraction instead of
                    // integer division, which would give 0 for every share below 100 %.
                    float val = (float)record.Count / (float)all;
                    string label = val.ToString("p0");
                    record.SetLabel(label);
                }
            }
            else
            {
                foreach (TopNReject_Record record in records)
                {
                    // For every mode other than Percent, the record picks its own label from a
                    // flag that is true only for the Count mode.
                    record.SetLabel(topNRejectsLabel == TopNRejectsLabel.Count);
                }
            }
            
            return records;
        }

        /// <summary>
        /// Converts key/info rows into display records, keeping at most one record per PkIdent and
        /// translated key, and attaches a wave file path to the two wave key types.
        /// </summary>
        public static List<AdditionalInfoOds_Record> GetAdditionalInfo(DataTable dataTable, FMLine line)
        {
            List<AdditionalInfoOds_Record> records = new List<AdditionalInfoOds_Record>();

            foreach (DataRow row in dataTable.Rows)
            {
                string pkIdent = row.RowItem<int>("PkIdent");
                string infoKey = row.RowItem<string>("KeyName");
                // Wave keys are swapped for their localized captions before the duplicate check,
                // so the check, the "{" test and the WaveUrl dispatch below all compare against
                // the localized text.
                if (infoKey == "WaveFileName")
                {
                    infoKey = LangResource.General_LoadWaveFile;
                }
                else if (infoKey == "CompressedWaveFile")
                {
                    infoKey = LangResource.General_LoadCompressedWaveFile;
                }

                // filter only from table qWebpalOverviewDetailedData
                if (records.Any(i => i.PkIdent == pkIdent && i.AdditionalInfoKey == infoKey) == false)
                {
                    string info = row.RowItem<string>("Info");

                    // do not display WAV Files without filename and KeyName as placeholder for "-"
                    if (!string.IsNullOrWhiteSpace(info) && !info.StartsWith("-") && !infoKey.StartsWith("{")) // no usable info
                    {
                        // infoTarget stays empty for every non-wave key; for wave keys WaveUrl may
                        // also return empty when no directory is found.
                        string infoTarget = "";
                        if (infoKey == LangResource.General_LoadWaveFile)
                        {
                            infoTarget = WaveUrl(info, row.RowItem<string>("TbName"), line);
                        }
                        else if (infoKey == LangResource.General_LoadCompressedWaveFile)
                        {
                            infoTarget = WaveUrl(info, row.RowItem<string>("TbName"), line, true);
                        }

                        AdditionalInfoOds_Record record = new AdditionalInfoOds_Record(
                            pkIdent,
                            infoKey,
                            info,
                            infoTarget);
                        records.Add(record);
                    }
                }
            }

            return records;
        }


        /// <summary>
        /// controller method for removing " (playback)" for file names, which were generated with GetWaveFileInfo
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="tbName"></param>
        /// <param name="line"></param>
        /// <param name="compressedOrFull">if true, uses the compressed file path, else gets the full relative output file path</param>
        /// <returns></returns>
        private static string WaveUrl(string filePath, string tbName,FMLine line, bool compressedOrFull = false)
        {
            // The suffix " (playback)" is 11 characters long, so this cuts the last 11 characters;
            // it assumes the suffix sits at the end, e.g. "a.wav (playback)" becomes "a.wav".
            if (filePath.Contains(" (playback)")) { filePath = filePath.Substring(0, filePath.Length - 11); }
            string directory = "";
            // compressedOrFull false selects the full wave path settings and true the compressed
            // ones; each can come from the line-wide sound settings or from the test stand named
            // by tbName.
            if (!compressedOrFull)
            {
                if (line.Sound.WavFromTestStand)
                {
                    // Stand names compare case-insensitively; with several matches the first in
                    // the stands list wins, and with none directory stays empty.
                    if (line.TestStands.Stands.Any(i => i.Name.Equals(tbName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        directory = line.TestStands.Stands.Where(i => i.Name.Equals(tbName, StringComparison.InvariantCultureIgnoreCase)).First().WavPath;
                    }
                }
                else
                {
                    directory = line.Sound.WavPath;
                }
            }
            else // use POD compressed wave path
            {
                if (line.Sound.CompressedWavFromTestStand)
                {
                    if (line.TestStands.Stands.Any(i => i.Name.Equals(tbName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        directory = line.TestStands.Stands.Where(i => i.Name.Equals(tbName, StringComparison.InvariantCultureIgnoreCase)).First().CompressedWavPath;
                    }
                }
                else
                {
                    directory = line.Sound.CompressedWavPath;
                }
            }

            // An empty directory makes the whole result empty rather than a bare file name, which
            // callers see as no target.
            if (string.IsNullOrEmpty(directory)) { return ""; }
            // Ensures exactly one backslash between directory and file: "Sound\Wav" and
            // "Sound\Wav\" both give "Sound\Wav\a.wav" for file "a.wav".
            if (!directory.EndsWith("\\")) { directory = directory + "\\"; }
            return directory + filePath;
        }

        /// <summary>
        /// Maps each row to a count record, leaving a property at its default when its cell is
        /// DBNull, and returns the list sorted by bench name.
        /// </summary>
        public static List<TestResultCountOds_Record> GetTestCount(DataTable dataTable)
        {
            List<TestResultCountOds_Record> records = new List<TestResultCountOds_Record>();

            foreach (DataRow row in dataTable.Rows)
            {
                TestResultCountOds_Record record = new TestResultCountOds_Record();

                if (row["BenchId"] != System.DBNull.Value) { record.BenchId = Convert.ToInt32(row["BenchId"]); }
                if (row["TypeId"] != System.DBNull.Value) { record.TypeId = Convert.ToInt32(row["TypeId"]); }
                if (row["GoodUnits"] != System.DBNull.Value) { record.GoodUnits = Convert.ToInt32(row["GoodUnits"]); }
                if (row["BadUnits"] != System.DBNull.Value) { record.BadUnits = Convert.ToInt32(row["BadUnits"]); }
                if (row["AllUnits"] != System.DBNull.Value) { record.AllUnits = Convert.ToInt32(row["AllUnits"]); }
                if (row["BenchName"] != System.DBNull.Value) { record.BenchName = row["BenchName"].ToString(); }
                if (row["TypeName"] != System.DBNull.Value) { record.TypeName = row["TypeName"].ToString(); }
                if (row["DateFrom"] != System.DBNull.Value) { record.DateFrom = Convert.ToDateTime(row["DateFrom"]); }
                if (row["DateUntil"] != System.DBNull.Value) { record.DateUntil = Convert.ToDateTime(row["DateUntil"]); }

                records.Add(record);
            }
            // LINQ OrderBy is stable, so rows with the same bench name keep their table order.
            return records.OrderBy(i => i.BenchName).ToList();
        }

        /// <summary>
        /// The index is the row's position in the table starting at 0, so it reflects table order
        /// and not any database key.
        /// </summary>
        public static List<SValue_Record> GetAllSingleValues(DataTable dataTable)
        {
            List<SValue_Record> records = new List<SValue_Record>();

            int index = 0;
            foreach (DataRow row in dataTable.Rows)
            {
                SValue_Record record = new SValue_Record(index,
                    row.RowItem<string>("Mode"),
                    row.RowItem<string>("Location"),
                    row.RowItem<string>("Instrument"),
                    row.RowItem<string>("IpParam"),
                    row.RowItem<string>("Channel"),
                    row.RoundedFloatRowItem("Position"),
                    row.RoundedFloatRowItem("Value"),
                    row.RoundedFloatRowItem("Limit"),
                    row.RoundedFloatRowItem("Average"),
                    row.RowItem<string>("Unit"))
                    ;
                records.Add(record);
                index++;
            }
            return records;
        }

        /// <summary>
        /// table filter for rejects
        /// </summary>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        public static List<TbRejectSv_Record> GetRejectsByShift(DataTable dataTable)
        {
            List<TbRejectSv_Record> records = new List<TbRejectSv_Record>();

            foreach (DataRow row in dataTable.Rows)
            {
                // Columns are read with direct casts, so every cell must be non-null and of
                // exactly the cast type: a DBNull cell, or a long where int is cast, throws
                // InvalidCastException instead of falling back to a default. The last argument is
                // always false.
                TbRejectSv_Record record = new TbRejectSv_Record(
                    (string)row["ShiftName"],
                    (int)row["ShiftId"],
                    (string)row["RejectMessage"],
                    (int)row["ErrorCode"],
                    (string)row["TypeName"],
                    (int)row["TypeId"],
                    false);

                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Uses the same row-position indexing as GetAllSingleValues; each record adds time, bench,
        /// error, repeat and age information of the tested unit to value, limit and unit.
        /// </summary>
        public static List<SvalOfSerial_Record> GetSingleValuesOfSerial(DataTable dataTable)
        {
            List<SvalOfSerial_Record> records = new List<SvalOfSerial_Record>();
            int index = 0;

            foreach (DataRow row in dataTable.Rows)
            {
                SvalOfSerial_Record record = new SvalOfSerial_Record(
                    index,
                    row.TimeRowItem("Time"),
                    row.RowItem<string>("Bench"),
                    row.IntRowItem("ErrorCode"),
                    row.RowItem<string>("ErrorText"),
                    row.RepeatResultText(),
                    row.RepeatResultIndex(),
                    row.AgeOfUnit(),
                    row.RoundedFloatRowItem("Value"),
                    row.RoundedFloatRowItem("Limit"),
                    row.RowItem<string>("Unit"))
                    ;
                index++;
                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Reads one of three result layouts, picked by which columns exist, and reduces each to
        /// records identified as "RepOverall" and/or "RepListFilter".
        /// </summary>
        public static List<ResultCountOverviewOds_Record> GetTestCountOverview(DataTable dataTable)
        {
            List<ResultCountOverviewOds_Record> records = new List<ResultCountOverviewOds_Record>();

            // overview and overview with warnings
            if (dataTable.Columns.Contains("Result"))
            {
                int all = 0;
                int ok = 0;
                int warnings = 0;
                int nok = 0;
                foreach (DataRow row in dataTable.Rows)
                {
                    string category = "";
                    int result = 0;
                    if (row["Category"] != System.DBNull.Value) { category = row["Category"].ToString(); }
                    if (row["Result"] != System.DBNull.Value) { result = System.Convert.ToInt32(row["Result"]); }

                    // Categories other than the four listed are ignored.
                    switch (category)
                    {
                        case "All":
                            all = result;
                            break;
                        case "Ok":
                            ok = result;
                            break;
                        case "Warnings":
                            warnings = result;
                            break;
                        case "Nok":
                            nok = result;
                            break;
                    }
                }
                ResultCountOverviewOds_Record record = new ResultCountOverviewOds_Record("RepOverall", ok, warnings, nok, all, 0);
                records.Add(record);
            }
            else if (dataTable.Columns.Contains("Warnings"))
            {
                foreach (DataRow row in dataTable.Rows)
                {
                    string category = "";
                    int ok = 0;
                    int all = 0;
                    int nok = 0;
                    int warnings = 0;
                    int notEvaluated = 0;
                    if (row["Category"] != System.DBNull.Value) { category = row["Category"].ToString(); }
                    if (row["GoodUnits"] != System.DBNull.Value) { ok = System.Convert.ToInt32(row["GoodUnits"]); }
                    if (row["AllUnits"] != System.DBNull.Value) { all = System.Convert.ToInt32(row["AllUnits"]); }
                    if (row["BadUnits"] != System.DBNull.Value) { nok = System.Convert.ToInt32(row["BadUnits"]); }
                    if (row["Warnings"] != System.DBNull.Value) { warnings = System.Convert.ToInt32(row["Warnings"]); }
                    // NotEvaluatedUnits is optional; its column is checked first because reading a
                    // missing column through the row indexer throws.
                    if (dataTable.Columns.Contains("NotEvaluatedUnits") && row["NotEvaluatedUnits"] != System.DBNull.Value) { notEvaluated = System.Convert.ToInt32(row["NotEvaluatedUnits"]); }

                    if (category == "Overall")
                    {
                        ResultCountOverviewOds_Record record = new ResultCountOverviewOds_Record("RepOverall", ok, warnings, nok, all, notEvaluated);
                        records.Add(record);
                    }
                    else if (category == "Filtered")
                    {
                        ResultCountOverviewOds_Record record = new ResultCountOverviewOds_Record("RepListFilter", ok, warnings, nok, all, notEvaluated);
                        records.Add(record);
                    }
                }
            }
            else
            {
                // Layout 3: counts and warnings come in separate rows; a Stats row creates the
                // record, and the matching Warnings row then patches it, taking the warning count
                // from its GoodUnits column.
                foreach (DataRow row in dataTable.Rows)
                {
                    string category = "";
                    int ok = 0;
                    int nok = 0;
                    int all = 0;
                    if (row["Category"] != System.DBNull.Value) { category = row["Category"].ToString(); }
                    if (row["GoodUnits"] != System.DBNull.Value) { ok = System.Convert.ToInt32(row["GoodUnits"]); }
                    if (row["AllUnits"] != System.DBNull.Value) { all = System.Convert.ToInt32(row["AllUnits"]); }
                    if (row["BadUnits"] != System.DBNull.Value) { nok = System.Convert.ToInt32(row["BadUnits"]); }

                    if (category == "OverallStats")
                    {
                        ResultCountOverviewOds_Record record = new ResultCountOverviewOds_Record(ok, nok, all, 0);
                        record.Identifier = "RepOverall";
                        records.Add(record);
                    }
                    else if (category == "OverallWarnings")
                    {
                        // A Warnings row that arrives before its Stats row finds no record and is
                        // dropped, so OverallStats must precede OverallWarnings and FilteredStats
                        // must precede FilteredWarnings; with two Stats rows only the first record
                        // gets the warnings.
                        if (records.Any(i => i.Identifier == "RepOverall"))
                        {
                            ResultCountOverviewOds_Record rec = records.Where(i => i.Identifier == "RepOverall").First();
                            rec.Warnings = ok;
                        }
                    }
                    else if (category == "FilteredStats")
                    {
                        ResultCountOverviewOds_Record record = new ResultCountOverviewOds_Record(ok, nok, all, 0);
                        record.Identifier = "RepListFilter";
                        records.Add(record);
                    }
                    else if (category == "FilteredWarnings")
                    {
                        if (records.Any(i => i.Identifier == "RepListFilter"))
                        {
                            ResultCountOverviewOds_Record rec = records.Where(i => i.Identifier == "RepListFilter").First();
                            rec.Warnings = ok;
                        }
                    }
                }
            }

            // Sorted by the record Id, so the final order does not depend on row order.
            return records.OrderBy(i => i.Id).ToList();
        }



        /// <summary>
        /// One archive info per row; DBNull cells fall back to an empty string or 0, so a row
        /// without FilePath still yields an entry with an empty path.
        /// </summary>
        public static List<FileDownload.ArchiveFileInfo> GetArchiveFileInfos(DataTable dataTable)
        {
            List<FileDownload.ArchiveFileInfo> infos = new List<FileDownload.ArchiveFileInfo>();

            foreach (DataRow row in dataTable.Rows)
            {
                string filePath = "";
                long offset = 0;
                int pkIdent = 0;

                string baseType = "";
                string testBench = "";

                string serial = "";

                if (row["Serial"] != DBNull.Value) { serial = row["Serial"].ToString(); };
                if (row["BaseType"] != System.DBNull.Value) { baseType = row["BaseType"].ToString(); }
                if (row["TestBench"] != System.DBNull.Value) { testBench = row["TestBench"].ToString(); }
                if (row["FilePath"] != DBNull.Value) { filePath = row["FilePath"].ToString(); }
                if (row["FileOffset"] != DBNull.Value) { offset = Convert.ToInt64(row["FileOffset"]); }
                if (row["PkIdent"] != DBNull.Value) { pkIdent = Convert.ToInt32(row["PkIdent"]); }

                FileDownload.ArchiveFileInfo archiveFileInfo = new FileDownload.ArchiveFileInfo(
                    pkIdent, 
                    offset, 
                    filePath, 
                    baseType, 
                    testBench, 
                    serial);

                infos.Add(archiveFileInfo);
            }

            return infos;
        }

        /// <summary>
        /// Turns value rows into chart points and, as a side effect, sets
        /// BaseParameters.MultipleCurves on the passed object: false for one table, true for
        /// several, unchanged for none, which returns an empty list.
        /// </summary>
        public static List<SvalStatistic_Record> GetSingleValueTimeSeries(DataSet dataSet, ISingleValueStatisticsTimeSeries singleValueStatisticsTimeSeries)
        {
            List<SvalStatistic_Record> records = new List<SvalStatistic_Record>();

            // With one table, every row yields two records sharing the same index: a value point
            // in series "0" with ValOrLimIndex 0 and a limit point from ULimit in series "1" with
            // ValOrLimIndex 1, so 20 rows give 40 records.
            if (dataSet.Tables.Count == 1)
            {
                singleValueStatisticsTimeSeries.BaseParameters.MultipleCurves = false;
                int index = 0;
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    // Time, Serial and Ordinal must be non-null and of exactly DateTime, string
                    // and int; Value and ULimit go through Convert.ToSingle, which accepts any
                    // numeric type but throws on DBNull.
                    DateTime time = (DateTime)row["Time"];
                    string serial = (string)row["Serial"];
                    int ordinal = (int)row["Ordinal"];

                    float val = Convert.ToSingle(row["Value"]);
                    float limit = Convert.ToSingle(row["ULimit"]);


                    SvalStatistic_Record record = new SvalStatistic_Record(
                        index,
                        time,
                        "0",
                        0,
                        LangResource.SingleValueStatistics_Value,
                        serial,
                        val,
                        false,
                        ordinal);
                    record.ValOrLimIndex = 0;
                    records.Add(record);

                    // limit record
                    SvalStatistic_Record rec = new SvalStatistic_Record(
                        index, 
                        time, 
                        "1", 
                        1, 
                        LangResource.SingleValueStatistics_Limit, 
                        serial, 
                        limit, 
                        false, 
                        0);
                    rec.ValOrLimIndex = 1;
                    records.Add(rec);
                    index++;
                }
            }
            else if (dataSet.Tables.Count > 1) // more ds tables means non overlapping version
            {
                // With several tables, each table becomes its own series named after its position,
                // and only value points are produced.
                singleValueStatisticsTimeSeries.BaseParameters.MultipleCurves = true;
                int tbIndex = 0;
                int valOrLimitIndexNoLimits = 0;
                foreach (DataTable table in dataSet.Tables)
                {
                    // The series caption defaults to the localized value text and is replaced by a
                    // TimeSeriesDescriptor extended property when the table carries one.
                    string valueDescriptor = LangResource.SingleValueStatistics_Value;
                    if (table.ExtendedProperties.ContainsKey("TimeSeriesDescriptor"))
                    {
                        valueDescriptor = table.ExtendedProperties["TimeSeriesDescriptor"].ToString();
                    }

                    // index restarts at 0 for each table, so it is only unique together with the
                    // series.
                    int index = 0;
                    foreach (DataRow row in dataSet.Tables[tbIndex].Rows)
                    {
                        DateTime time = (DateTime)row["Time"];
                        string serial = (string)row["Serial"];
                        int ordinal = (int)row["Ordinal"];

                        float val = Convert.ToSingle(row["Value"]);
                        float limit = Convert.ToSingle(row["ULimit"]);


                        SvalStatistic_Record record = new SvalStatistic_Record(
                            index,
                            time,
                            tbIndex.ToString(),
                            tbIndex,
                            valueDescriptor,
                            serial,
                            val,
                            false,
                            ordinal);
                        record.ValOrLimIndex = valOrLimitIndexNoLimits;
                        records.Add(record);
                        index++;
                    }
                    // ValOrLimIndex counts only non-empty tables: with row counts 5, 0, 3, the
                    // first table's points get 0 and the third table's get 1, with no gap for the
                    // empty one.
                    if (dataSet.Tables[tbIndex].Rows.Count > 0) { valOrLimitIndexNoLimits++; }
                    tbIndex++;
                }
            }
            return records;
        }

        /// <summary>
        /// Builds grid records from one or several tables through GetTableRecord, passing the table
        /// position as descriptor, and sorts only in the several-table case.
        /// </summary>
        public static List<SvalStatisticTable_Record> GetSingleValueTimeSeriesTable(DataSet dataSet, ISingleValueStatisticsTable singleValueStatisticsTable)
        {
            List<SvalStatisticTable_Record> records = new List<SvalStatisticTable_Record>();

            string regexpSerialDateSort = "";
            string replacementSerialDateSort = "";

            // A single converter is built once and handed to GetTableRecord for every row.
            RegexpMatch regSerialDateSort = new RegexpMatch(regexpSerialDateSort, replacementSerialDateSort);

            if (dataSet.Tables.Count == 1) // "normal" version, when SelectedSignalInstanceCount < 2
            {
                int index = 0;

                // With a single table, records keep table order with descriptor "0" and are not
                // sorted.
                foreach (DataRow row in dataSet.Tables[0].Rows)
                {
                    SvalStatisticTable_Record record = GetTableRecord(row, singleValueStatisticsTable.Parameters.UseProductionTime, index, "0", regSerialDateSort);

                    records.Add(record);
                    index++;
                }
            }
            else if (dataSet.Tables.Count > 1) // multiple tables means overlapping version
            {
                int tbIndex = 0;
                // Records of all tables go into one list; index restarts per table while the
                // descriptor is the table position, so descriptor and index together identify a
                // row.
                foreach (DataTable table in dataSet.Tables)
                {
                    int index = 0;
                    foreach (DataRow row in table.Rows)
                    {
                        SvalStatisticTable_Record record = GetTableRecord(row, singleValueStatisticsTable.Parameters.UseProductionTime, index, tbIndex.ToString(), regSerialDateSort);

                        records.Add(record);
                        index++;
                    }
                    tbIndex++;
                }

                // order by
                OrderByQueryObject orderBy = singleValueStatisticsTable.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.OrderBy) as OrderByQueryObject;
                // The sort only runs when the collection holds an OrderBy query object; without
                // one, the merged list keeps its table-by-table order.
                if (orderBy != null)
                {
                    if (!string.IsNullOrEmpty(orderBy.GetOrderByString()))
                    {
                        // System.Linq.Dynamic.Core parses the order string at run time, so it must
                        // name properties of the record, e.g. "Time desc"; an unknown name throws
                        // here rather than at compile time.
                        records = records.AsQueryable().OrderBy(orderBy.GetOrderByString()).ToList();
                    }
                    else
                    {
                        // default order when no order by is set
                        records = records.OrderByDescending(i => i.Time).ToList();
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Reads one row into a table record; Time, Serial, BaseType, Type, Bench and Result are
        /// cast directly and must be non-null, while PkIdent is optional and is 0 when its column
        /// is absent.
        /// </summary>
        private static SvalStatisticTable_Record GetTableRecord(DataRow row, bool useProductionTime, int index, string descriptor, RegexpMatch regSerialDateSort)
        {
            DateTime time = (DateTime)row["Time"];
            string serial = (string)row["Serial"];
            // With production time enabled, the sortable serial is the converted serial wrapped in
            // ProductionTime and turned back into text; otherwise it is the plain serial.
            string serialSortable = useProductionTime ? new ProductionTime(regSerialDateSort.Convert(serial)).ToString() : serial;

            float val = Convert.ToSingle(row["Value"]);
            float limit = Convert.ToSingle(row["Limit"]);
            string baseType = (string)row["BaseType"];
            string type = (string)row["Type"];
            string bench = (string)row["Bench"];
            string result = (string)row["Result"];
            int resultIdx = Convert.ToInt32(row["ResultIdx"]);
            int pkIdent = 0;
            if (row.Table.Columns.Contains("PkIdent"))
            {
                pkIdent = Convert.ToInt32(row["PkIdent"]);
            }

            SvalStatisticTable_Record record = new SvalStatisticTable_Record(
                                pkIdent,
                                index,
                                time,
                                descriptor,
                                serial,
                                serialSortable,
                                val,
                                limit,
                                type,
                                baseType, 
                                bench,
                                result,
                                resultIdx,
                                false);
            // The descriptor goes both into the constructor and into ValueDescriptor, so both hold
            // the table position.
            record.ValueDescriptor = descriptor;

            return record;
        }

        /// <summary>
        /// One box per row: the average with a band of one standard deviation each way, plus min,
        /// max and the average limit.
        /// </summary>
        public static List<SvalStatisticAverage_Record> GetSingleValueTimeSeriesBoxplot(DataTable dataTable, ISingleValueStatisticsBoxplot singleValueStatisticsBoxplot)
        {
            List<SvalStatisticAverage_Record> records = new List<SvalStatisticAverage_Record>();

            foreach (DataRow row in dataTable.Rows)
            {
                double val = Convert.ToDouble(row["Aver"]);
                // A null StdDev counts as 0, which collapses the band onto the average; Aver 10
                // with StdDev 2 gives an upper value of 12 and a lower value of 8.
                double stdDev = row["StdDev"] == DBNull.Value ? 0 : Convert.ToDouble(row["StdDev"]);
                int descriptorId = Convert.ToInt32(row["DescriptorId"]);

                // The last argument is a six-slot key ordered test bench, type (used for both Type
                // and BaseType grouping), mode, location, parameter, instance; the slot of the
                // current GroupBy target holds DescriptorId and every other slot holds -1, so
                // grouping by Mode with id 7 gives "-1,-1,7,-1,-1,-1", and any other target gives
                // all -1.
                SvalStatisticAverage_Record record = new SvalStatisticAverage_Record(
                    (string)row["Descriptor"],
                    (int)row["Count"],
                    Convert.ToDouble(row["Max"]),
                    Convert.ToDouble(row["Min"]),
                    val,
                    stdDev,
                    val + stdDev,
                    val - stdDev,
                    Convert.ToDouble(row["AverLimit"]),
                    $"{(singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.TestBench ? descriptorId.ToString() : "-1")},{(singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.Type | singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.BaseType ? descriptorId.ToString() : "-1")},{(singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.Mode ? descriptorId.ToString() : "-1")},{(singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.Location ? descriptorId.ToString() : "-1")},{(singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.Parameter ? descriptorId.ToString() : "-1")},{(singleValueStatisticsBoxplot.Parameters.GroupBy == QueryObjectTarget.Instance ? descriptorId.ToString() : "-1")}")
                    ;
                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Flattens every table of the set into count history records, one per row, each carrying
        /// the constant 100 and the limit from the parameters.
        /// </summary>
        public static List<ResultCountHistory_Record> GetResultHistoryCount(DataSet dataSet, IResultHistory resultHistoryCount)
        {
            List<ResultCountHistory_Record> records = new List<ResultCountHistory_Record>();

            float fix = 100;
            float limit = resultHistoryCount.Parameters.Limit;

            bool isSumMeasures = false;
            string unitDescriptor = "";

            foreach (DataTable table in dataSet.Tables)
            {
                // A table named HistoryCounts1 holds totals rather than weekly rows; isSumMeasures
                // is not reset per table, so once that table is read every later table is treated
                // as totals too, while earlier ones are read as weeks.
                if (table.TableName == "HistoryCounts1")
                {
                    isSumMeasures = true;
                }
                if (table.TableName == "HistoryCounts1")
                {
                    unitDescriptor = LangResource.ResultHistory_Total;
                }

                foreach (DataRow row in table.Rows)
                {
                    // Missing counts default to 0 through the helper's second argument.
                    int all = row.IntRowItem("AllCount", 0);
                    int ok = row.IntRowItem("GoodCount", 0);
                    int nok = row.IntRowItem("BadCount", 0);
                    // Weekly rows need WeekNr, WeekInYear and YearNr; total rows use week 0, year
                    // 0 and the localized total caption in place of the week text.
                    int weekNr = isSumMeasures ? 0 : row.IntRowItem("WeekNr");

                    string weekInYear = "";
                    if (!isSumMeasures)
                    {
                        // Week in year is padded to two digits, so week 5 becomes "05".
                        weekInYear = row.IntRowItem("WeekInYear").ToString("d2");
                    }
                    else
                    {
                        weekInYear = unitDescriptor;
                    }

                    ResultCountHistory_Record record = new ResultCountHistory_Record(
                        all,
                        ok,
                        nok,
                        weekNr,
                        weekInYear,
                        isSumMeasures ? 0 : row.IntRowItem("YearNr", 0),
                        fix,
                        limit);

                    records.Add(record);
                }
            }
            

            return records;
        }

        /// <summary>
        /// Converts grouped reject rows into history records, dropping None and Other groups and
        /// adding an extra All record for every Bad row.
        /// </summary>
        public static List<ResultHistoryRejects_Record> GetResultHistoryRejects(DataTable dataTable, IResultHistoryRejects resultHistoryRejects)
        {
            /*
             * in the FcGroupId column of the database table,
             * the following parameter values have an assigned meaning:
             * -5: None (placeholder)
             * -4: All
             * -3: Bad
             * -2: Other (reserved, not further specified)
             * -1: Good
             * rest: all remaining numbers are IDs in the table of Fc(Filter classification) Groups
             */

            List<ResultHistoryRejects_Record> records = new List<ResultHistoryRejects_Record>();

            // Both display modes are fixed to Percent for every record.
            ResultHistoryRejects_Record.eshowPc eshowPcCor = ResultHistoryRejects_Record.eshowPc.Percent;
            ResultHistoryRejects_Record.eshowPc eshowPcGroups = ResultHistoryRejects_Record.eshowPc.Percent;

            float limit = resultHistoryRejects.Parameters.Limit;

            foreach (DataRow row in dataTable.Rows)
            {
                // StartOfWeek stays DateTime.MinValue when the column is absent or the cell is
                // DBNull.
                DateTime sow = new DateTime();
                if (dataTable.Columns.Contains("StartOfWeek"))
                {
                    if (row["StartOfWeek"] != DBNull.Value)
                    {
                        sow = Convert.ToDateTime(row["StartOfWeek"]);
                    }
                }
                ResultHistoryRejects_Record.eValueDescriptor vd;
                // A missing FcGroupId reads as -5 and thus as None, so such a row is skipped.
                switch (row.IntRowItem("FcGroupId", -5))
                {
                    case -5:
                        vd = ResultHistoryRejects_Record.eValueDescriptor.None;
                        break;
                    case -4:
                        vd = ResultHistoryRejects_Record.eValueDescriptor.All;
                        break;
                    case -3:
                        vd = ResultHistoryRejects_Record.eValueDescriptor.Bad;
                        break;
                    case -2:
                        vd = ResultHistoryRejects_Record.eValueDescriptor.Other;
                        break;
                    case -1:
                        vd = ResultHistoryRejects_Record.eValueDescriptor.Good;
                        break;
                    default:
                        vd = ResultHistoryRejects_Record.eValueDescriptor.Specific;
                        break;
                }

                // Good, Bad, All and Specific rows each yield a record.
                if (vd != ResultHistoryRejects_Record.eValueDescriptor.None & vd != ResultHistoryRejects_Record.eValueDescriptor.Other)
                {
                    ResultHistoryRejects_Record rec1 = new ResultHistoryRejects_Record(
                        row.IntRowItem("Units", 0),
                        row.IntRowItem("AllUnits", 0),
                        vd,
                        row.RowItem<string>("FcGroupName").ToString(),
                        row.IntRowItem("mDay"),
                        row.IntRowItem("mWeek"),
                        row.IntRowItem("mYear"),
                        eshowPcGroups,
                        eshowPcCor, true,
                        limit);
                    rec1.StartOfWeek = sow;

                    records.Add(rec1);

                    // A Bad row is emitted twice: once as Bad and once as All named "All" with the
                    // same Units and AllUnits, so All series points in the output carry the Bad
                    // rows' figures.
                    if (vd == ResultHistoryRejects_Record.eValueDescriptor.Bad)
                    {
                        ResultHistoryRejects_Record rec2 = new ResultHistoryRejects_Record(
                            row.IntRowItem("Units", 0),
                            row.IntRowItem("AllUnits", 0),
                            ResultHistoryRejects_Record.eValueDescriptor.All,
                            "All",
                            row.IntRowItem("mDay"),
                            row.IntRowItem("mWeek"),
                            row.IntRowItem("mYear"),
                            eshowPcGroups,
                            eshowPcCor, true,
                            limit);
                        rec2.StartOfWeek = sow;

                        records.Add(rec2);
                    }
                }
            }
            return records;
        }

        /// <summary>
        /// Lists active query objects that are not omitted from the WHERE clause as label/value
        /// pairs for documenting the applied filters.
        /// </summary>
        public static List<FilterDocOds_Record> GetFilterDocRecords(QueryObjectCollection qoc, List<QueryObjectTarget> queryObjectTargets = null)
        {
            List<QueryObject> queryObjects = new List<QueryObject>();
            // Step 1 keeps active query objects whose WHERE construction is not Omit.
            if (qoc.QueryObjects.Any(i => i.IsActive && i.SqlWhereConstruction != SqlWhere.Omit))
            {
                queryObjects = qoc.QueryObjects.Where(i => i.IsActive && i.SqlWhereConstruction != SqlWhere.Omit).ToList();
            }
            // Step 2 also drops the given targets, but only when something survives; if excluding
            // them would leave nothing, or no targets are given, the list from step 1 stays.
            if (queryObjectTargets != null && qoc.QueryObjects.Any(i => !queryObjectTargets.Contains(i.Target) && i.IsActive && i.SqlWhereConstruction != SqlWhere.Omit))
            {
                queryObjects = qoc.QueryObjects.Where(i => !queryObjectTargets.Contains(i.Target) && i.IsActive && i.SqlWhereConstruction != SqlWhere.Omit).ToList();
            }

            List<FilterDocOds_Record> records = new List<FilterDocOds_Record>();

            // An empty selection returns an empty list.
            if (queryObjects.Count == 0) { return records; }

            int index = 0;
            // Groups by ViewModelContainerKey, and the groups come in order of each key's first
            // appearance.
            foreach (var groupBy in
                from p in queryObjects
                group p by p.ViewModelContainerKey into g
                select new { key = g.Key, values = g.Select(p => p).ToList() })
            {
                // For the TestRepetition group only the first query object counts, and it is
                // listed only if its filter value is non-empty.
                if (groupBy.key == "TestRepetition")
                {
                    QueryObject qo = groupBy.values.First();

                    if (!string.IsNullOrEmpty(qo.FilterValue))
                    {
                        FilterDocOds_Record record = new FilterDocOds_Record(qo.Label, qo.FilterValue, index);
                        records.Add(record);
                        index++;
                    }
                }
                else
                {
                    // Other groups list each WHERE-part object that has a filter value, leaving
                    // date-time objects out.
                    foreach (QueryObject qo in groupBy.values.Where(i => i.SqlConstruction == SqlPart.Where))
                    {
                        if (!(qo is DateTimeQueryObject) && !string.IsNullOrEmpty(qo.FilterValue))
                        {
                            FilterDocOds_Record record = new FilterDocOds_Record(qo.Label, qo.FilterValue, index);
                            records.Add(record);
                            // index counts only added records, so it runs 0, 1, 2 without gaps.
                            index++;
                        }
                    }
                }
            }

            return records;
        }

        /// <summary>
        /// Builds the named parameters for a report: line name, two logo parameters left empty, an
        /// optional Subtitle and the localized BaseTypeOrType caption. SortedList.Add throws on a
        /// duplicate key, so each name may be added only once.
        /// </summary>
        public static SortedList<string, string> GetReportParameters(FMLine line, QueryObjectCollection qoc)
        {
            // all parameters must equal the expected parameters in the ssrs reports
            SortedList<string, string> reportParameters = new SortedList<string, string>()
            {
                { "LineName", line.Name },
                { "QuavoriaReportLogo", "" },
                { "CustomerReportLogo", "" }
            };

            string sub = "";

            // A subtitle is built only when the collection holds both a Time and a
            // LastNMeasurements object; otherwise Subtitle is left out.
            if (qoc.QueryObjects.Any(i => i.Target == QueryObjectTarget.Time) && qoc.QueryObjects.Any(i => i.Target == QueryObjectTarget.LastNMeasurements))
            {
                TopNQueryObject topN = qoc.QueryObjects.Where(i => i.Target == QueryObjectTarget.LastNMeasurements).First() as TopNQueryObject;
                DateTimeQueryObject timeRange = qoc.QueryObjects.Where(i => i.Target == QueryObjectTarget.Time).First() as DateTimeQueryObject;
                // An active TopN starts the text with N between two localized captions.
                if (topN.IsActive)
                {
                    string target1 = Util.GetLocalizedString("QueryObject_LastNMeasurements_TopN1");
                    string target2 = Util.GetLocalizedString("QueryObject_LastNMeasurements_TopN2");

                    sub = target1 + " " + topN.N.ToString() + " " + target2;
                }


                // The end point is the current time when only TopN is active and the end of the
                // time range when both are; a time range alone replaces the text with from/until
                // and a leading space, and with neither active the subtitle stays empty.
                if (!timeRange.IsActive && topN.IsActive)
                {
                    // DateTime.ToString without a format uses the current culture, so the
                    // subtitle's date layout follows the request culture.
                    sub = sub + " " + Util.GetLocalizedString("QueryObject_LastNMeasurements_TopN3") + " " + DateTime.Now.ToString();
                }
                else if (timeRange.IsActive && topN.IsActive)
                {
                    sub = sub + " " + Util.GetLocalizedString("QueryObject_LastNMeasurements_TopN3") + " " + timeRange.Until.ToString();
                }
                else if(timeRange.IsActive && !topN.IsActive)
                {
                    sub = " " + Util.GetLocalizedString("QueryObject_Time_From") + " " + timeRange.From.ToString() + " " + Util.GetLocalizedString("QueryObject_Time_Until") + " " + timeRange.Until.ToString();
                }
            }

            if (!string.IsNullOrEmpty(sub))
            {
                reportParameters.Add("Subtitle", sub);
            }

            bool isbasetype = qoc.IsBaseType();

            // The localized caption key ends in BaseType or Type depending on whether the query
            // runs in base type mode.
            string name = "Enum_BaseTypeOrType.";
            if (isbasetype) { name += "BaseType"; }
            else { name += "Type"; }

            reportParameters.Add("BaseTypeOrType", Util.GetLocalizedString(name));
            
            return reportParameters;
        }

        /// <summary>
        /// Wraps the selected serial and its signal selection in a one-element list.
        /// </summary>
        public static List<SerialDescriptorOds_Record> GetSerialDescriptorRecords(ISingleValuesOfSerial singleValuesOfSerial)
        {
            List<SerialDescriptorOds_Record> records = new List<SerialDescriptorOds_Record>();

            SerialDescriptorOds_Record record = 
                new SerialDescriptorOds_Record(
                    singleValuesOfSerial.Serial, 
                    singleValuesOfSerial.Mode, 
                    singleValuesOfSerial.Instrument, 
                    singleValuesOfSerial.Location, 
                    singleValuesOfSerial.IpParam,
                    singleValuesOfSerial.Channel);
            records.Add(record);

            return records;
        }

        /// <summary>
        /// Describes chart series: one record per selection permutation, naming the bench, type,
        /// mode, instrument, parameter, location, channel and sensor behind it, or a single record
        /// for the plain selection.
        /// </summary>
        public static List<SeriesDescriptorOds_Record> GetSeriesDescriptorRecords(ISingleValueStatistics singleValueStatistic)
        {
            List<SeriesDescriptorOds_Record> records = new List<SeriesDescriptorOds_Record>();

            // convert nameselections list to display value(string) list by target
            List<List<IdNameTableItem>> permutationList = new List<List<IdNameTableItem>>();
            // Permutations are only built for TimeSeries and Table statistics; other types take
            // the single-record branch.
            if (singleValueStatistic.StatisticsType == SingleValueStatistics.TimeSeries | singleValueStatistic.StatisticsType == SingleValueStatistics.Table)
            {
                permutationList = singleValueStatistic.QueryObjectList.GetSelectionPermutations(singleValueStatistic.MultipleSelectionTargets);
            }

            string testStand = "";
            string type = "";
            string mode = "";
            string instrument = "";
            string ipParam = "";
            string location = "";
            string channel = "";
            string sensor = "";
            string index = "";
            string cmbText = "";

            // keys and the name variables live outside the loop and carry over between
            // permutations: a target seen in any earlier permutation stays in keys and is no
            // longer filled by GetSelectedItemNames, and a field keeps the previous permutation's
            // name unless this one sets it.
            List<string> keys = new List<string>();
            if (permutationList.Count > 0)
            {
                foreach (var sel in permutationList)
                {
                    // List<T> compares by reference, so IndexOf on distinct permutation lists
                    // gives the loop position as the series index.
                    index = permutationList.IndexOf(sel).ToString();
                    // The caption joins the selected names with "/", e.g. "Bench 1/Mode A".
                    cmbText = string.Join("/", sel.Select(i => i.Name));

                    foreach (IdNameTableItem item in sel)
                    {
                        keys.Add(item.ParentObject);
                        switch (item.ParentObject)
                        {
                            case "TestBench":
                                testStand = item.Name;
                                break;
                            case "BaseType":
                                type = item.Name;
                                break;
                            case "Type":
                                type = item.Name;
                                break;
                            case "Instrument":
                                instrument = item.Name;
                                break;
                            case "Parameter":
                                ipParam = item.Name;
                                break;
                            case "Mode":
                                mode = item.Name;
                                break;
                            case "Location":
                                location = item.Name;
                                break;
                            case "Instance":
                                // Instance names have the form "channel,sensor": "3,7" gives
                                // channel "3" and sensor "7", a name without a comma fills both,
                                // and only the first two comma parts are used.
                                if (item.Name.Contains(","))
                                {
                                    channel = item.Name.Split(',')[0];
                                    sensor = item.Name.Split(',')[1];
                                }
                                else
                                {
                                    channel = item.Name;
                                    sensor = item.Name;
                                }
                                break;
                        }
                    }
                    // get names of unselected items
                    GetSelectedItemNames(singleValueStatistic, keys, ref testStand, ref type, ref mode, ref instrument, ref ipParam, ref location, ref channel, ref sensor);

                    SeriesDescriptorOds_Record record =
                        new SeriesDescriptorOds_Record(
                            index,
                            cmbText,
                            testStand,
                            type,
                            mode,
                            instrument,
                            ipParam,
                            location,
                            channel,
                            sensor);
                    records.Add(record);
                }
            }
            else
            {
                // Without permutations, the single record gets index "0" and caption "-", and
                // every name comes from the current selection because keys is empty.
                index = "0";
                cmbText = "-";
                // get names of all items
                GetSelectedItemNames(singleValueStatistic, keys, ref testStand, ref type, ref mode, ref instrument, ref ipParam, ref location, ref channel, ref sensor);

                SeriesDescriptorOds_Record record =
                        new SeriesDescriptorOds_Record(
                            index,
                            cmbText,
                            testStand,
                            type,
                            mode,
                            instrument,
                            ipParam,
                            location,
                            channel,
                            sensor);
                records.Add(record);
            }

            return records;
        }

        /// <summary>
        /// Fills each ref name from the current selection for every multiple-selection target not
        /// yet in keys; keys holds target names as strings, so the check relies on enum names such
        /// as TestBench matching the ParentObject strings used by the caller.
        /// </summary>
        public static void GetSelectedItemNames(ISingleValueStatistics singleValueStatistics, List<string> keys, ref string testStand, ref string type, ref string mode, ref string instrument, ref string ipParam, ref string location, ref string channel, ref string sensor)
        {
            foreach (QueryObjectTarget target in singleValueStatistics.MultipleSelectionTargets)
            {
                if (!keys.Contains(target.ToString()))
                {
                    switch (target)
                    {
                        // Signal and Channel have no output field and are skipped.
                        case QueryObjectTarget.Signal:
                            break;
                        case QueryObjectTarget.Channel:
                            break;
                        case QueryObjectTarget.TestBench:
                            testStand = singleValueStatistics.GetSelectedItemName(target);
                            break;
                        case QueryObjectTarget.BaseType:
                            // BaseType and Type both write to type, but the base type mode check
                            // lets only one of them write.
                            if (singleValueStatistics.QueryObjectList.IsBaseType())
                            {
                                type = singleValueStatistics.GetSelectedItemName(target);
                            }
                            break;
                        case QueryObjectTarget.Type:
                            if (!singleValueStatistics.QueryObjectList.IsBaseType())
                            {
                                type = singleValueStatistics.GetSelectedItemName(target);
                            }
                            break;
                        case QueryObjectTarget.Instrument:
                            instrument = singleValueStatistics.GetSelectedItemName(target);
                            break;
                        case QueryObjectTarget.Parameter:
                            ipParam = singleValueStatistics.GetSelectedItemName(target);
                            break;
                        case QueryObjectTarget.Mode:
                            mode = singleValueStatistics.GetSelectedItemName(target);
                            break;
                        case QueryObjectTarget.Location:
                            location = singleValueStatistics.GetSelectedItemName(target);
                            break;
                        case QueryObjectTarget.Instance:
                            string name = singleValueStatistics.GetSelectedItemName(target);
                            // Same channel/sensor split as for permutations: "3,7" gives channel
                            // "3" and sensor "7".
                            if (name.Contains(","))
                            {
                                channel = name.Split(',')[0];
                                sensor = name.Split(',')[1];
                            }
                            else
                            {
                                channel = name;
                                sensor = name;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Tells whether the time window in parentheses in a shift name crosses midnight: "Night
        /// (22:00-06:00)" has a begin of 22h after an end of 6h and gives true, while "Early
        /// (06:00-14:00)" gives false.
        /// </summary>
        public static bool IsShiftOffset(IdNameTableItem item)
        {
            bool isOffset = false;

            // Uses the first "(" and the first ")"; the name must have "(" before ")" for the
            // substring below to be valid.
            if (item.Name.Contains("(") && item.Name.Contains(")"))
            {
                int start = item.Name.IndexOf("(");
                int distance = item.Name.IndexOf(")") - start;

                // distance counts from "(" to ")", so distance - 1 is the length of the text
                // between them.
                string timeframe = item.Name.Substring(start + 1, distance - 1);

                if (timeframe.Contains("-"))
                {
                    string[] parts = timeframe.Split('-');

                    // A window with more than one "-", or with a part TimeSpan cannot parse,
                    // counts as no offset.
                    if (parts.Length == 2)
                    {
                        TimeSpan begin;
                        TimeSpan end;

                        bool begParsed = TimeSpan.TryParse(parts[0], out begin);
                        bool endParsed = TimeSpan.TryParse(parts[1], out end);

                        if (begParsed && endParsed && begin > end)
                        {
                            return true;
                        }
                    }
                }
            }
            return isOffset;
        }

        /// <summary>
        /// Pivots bench activity into a table with one row per line (table name): the line name
        /// first, then one cell per bench holding the bench name and a coarse age label for its
        /// latest test time.
        /// </summary>
        public static System.Data.DataTable GetLinesActivity(DataSet dataSet, List<Models.ColorThreshold> colorThresholds)
        {
            // now is read once, so every age in the table refers to the same instant.
            DateTime now = DateTime.Now;

            SortedList<string, SortedList<string, int>> columns = new SortedList<string, SortedList<string, int>>();
            // testBench and time live outside both loops, so a DBNull cell reuses the previous
            // row's value, even one from a previous table; before any value, time is
            // DateTime.MinValue.
            string testBench = "";
            DateTime time = new DateTime();
            int DTCount = 0;
            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                SortedList<string, int> cols = new SortedList<string, int>();
                // DTCount tracks the largest bench count of any table, which sets the number of
                // bench columns.
                if (dataSet.Tables[i].Rows.Count > DTCount)
                {
                    DTCount = dataSet.Tables[i].Rows.Count;
                }
                foreach (DataRow row in dataSet.Tables[i].Rows)
                {
                    if (row["TestBench"] != DBNull.Value) { testBench = row["TestBench"].ToString(); }
                    if (row["MaxTime"] != DBNull.Value) { time = Convert.ToDateTime(row["MaxTime"]); }

                    int diff;
                    TimeSpan span = now.Subtract(time);
                    // Convert.ToInt32 rounds to the nearest whole minute, with .5 going to the
                    // even number, so 44 min 40 s gives 45.
                    diff = Convert.ToInt32(span.TotalMinutes);

                    // SortedList.Add throws ArgumentException if a bench name appears twice in one
                    // table, and the bench cells end up sorted by name rather than in row order.
                    cols.Add(testBench, diff);
                }
                // Lines are keyed by table name and therefore appear sorted by it in the output.
                columns.Add(dataSet.Tables[i].TableName, cols);
            }

            System.Data.DataTable table = new DataTable();


            // One extra column for the line name: with at most 4 benches per line, the columns are
            // Line, 1, 2, 3, 4.
            DTCount += 1;
            for (int i = 0; i < DTCount; i++)
            {
                if (i == 0)
                {
                    table.Columns.Add("Line");
                }
                else
                {
                    table.Columns.Add(i.ToString());
                }
            }


            foreach (string key in columns.Keys)
            {
                object[] c = new object[DTCount];
                for (int i = 0; i < DTCount; i++)
                {
                    if (i == 0)
                    {
                        c[i] = key;
                    }
                    // replace max time (DateTime) with TimeDifference (double) in minutes
                    else
                    {
                        string label = "0";
                        // Lines with fewer benches than the widest one leave their trailing cells
                        // null.
                        if (i < columns[key].Values.Count + 1)
                        {
                            // The bands are checked as GreenYellow, Orange, Red, and a later match
                            // overwrites the label; with GreenYellow upper 30, Orange 30 to 120
                            // and Red lower 120, an age of 10 gives "< 30 min", 45 gives "30 min -
                            // 2 h" and 200 gives "> 2 h", while an age in no band keeps "0".
                            int diff = columns[key].Values[i - 1];

                            // Thresholds are matched by color name, and only the first threshold
                            // with each name is used.
                            if (colorThresholds.Any(th => th.Color.Name == "GreenYellow"))
                            {
                                Models.ColorThreshold colorThreshold = colorThresholds.Where(th => th.Color.Name == "GreenYellow").First();

                                if (diff < colorThreshold.UpperThreshold)
                                {
                                    label = "< " + LinesActivityConverter(colorThreshold.UpperThreshold);
                                }
                            }
                            if (colorThresholds.Any(th => th.Color.Name == "Orange"))
                            {
                                Models.ColorThreshold colorThreshold = colorThresholds.Where(th => th.Color.Name == "Orange").First();

                                if (diff >= colorThreshold.LowerThreshold & diff <= colorThreshold.UpperThreshold)
                                {
                                    label = LinesActivityConverter(colorThreshold.LowerThreshold) + " - " + LinesActivityConverter(colorThreshold.UpperThreshold);
                                }
                            }
                            if (colorThresholds.Any(th => th.Color.Name == "Red"))
                            {
                                Models.ColorThreshold colorThreshold = colorThresholds.Where(th => th.Color.Name == "Red").First();

                                if (diff > colorThreshold.LowerThreshold)
                                {
                                    label = "> " + LinesActivityConverter(colorThreshold.LowerThreshold);
                                }
                            }
                            // The cell text puts the bench name and the label on two lines.
                            c[i] = columns[key].Keys[i - 1] + Environment.NewLine + label;
                        }
                    }
                }
                table.Rows.Add(c);
            }
            return table;
        }

        /// <summary>
        /// Formats minutes coarsely: below 60 as minutes, from 60 to 1440 as whole hours rounded
        /// down, above 1440 as whole days rounded down, so 90 gives "1 h", 1440 gives "24 h" and
        /// 2000 gives "1 d". Only NaN reaches the last return.
        /// </summary>
        private static string LinesActivityConverter(double diffMinutes)
        {
            if (diffMinutes < 60) { return diffMinutes.ToString() + " min"; }
            else if (diffMinutes >= 60 & diffMinutes <= 1440) 
            {
                return Math.Floor(diffMinutes/60).ToString() + " h";
            }
            else if (diffMinutes > 1440)
            {
                return Math.Floor(diffMinutes/ 1440).ToString() + " d";
            }

            return diffMinutes.ToString();
        }


        /// <summary>
        /// Pivots reject counts into one row per line (table name): the line name, a line-wide sum
        /// cell marked "*" and one cell per bench, each cell a JSON-serialized RejectStatsByBench
        /// whose ColorCode reflects its NOK rate.
        /// </summary>
        public static System.Data.DataTable GetCurrentRejects(DataSet dataSet, List<Models.ColorThreshold> colorThresholds)
        {
            DateTime now = DateTime.Now;
            SortedList<string, List<RejectStatsByBench>> columns = new SortedList<string, List<RejectStatsByBench>>();

            int colCount = 0;

            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                List<RejectStatsByBench> stats = new List<RejectStatsByBench>();
                if (dataSet.Tables[i].Rows.Count > colCount)
                {
                    colCount = dataSet.Tables[i].Rows.Count;
                }

                // Bench name and counts are reset per table but not per row, so a DBNull cell
                // repeats the previous row's value in the same table and is empty or 0 for the
                // first row.
                string testBench = "";

                int goodUnits = 0;
                int badUnits = 0;
                int allUnits = 0;

                foreach (DataRow row in dataSet.Tables[i].Rows)
                {
                    if (row["BenchName"] != DBNull.Value) { testBench = row["BenchName"].ToString(); }
                    if (row["GoodUnits"] != DBNull.Value) { goodUnits = Convert.ToInt32(row["GoodUnits"]); }
                    if (row["BadUnits"] != DBNull.Value) { badUnits = Convert.ToInt32(row["BadUnits"]); }
                    if (row["AllUnits"] != DBNull.Value) { allUnits = Convert.ToInt32(row["AllUnits"]); }

                    RejectStatsByBench stat = new RejectStatsByBench(dataSet.Tables[i].TableName, testBench, goodUnits, badUnits, allUnits);

                    stats.Add(stat);
                }

                // add additional column with an entry "*" for line scope
                RejectStatsByBench sumStat = new RejectStatsByBench(dataSet.Tables[i].TableName, "*", stats.Sum(s => s.GoodUnits), stats.Sum(s => s.BadUnits), stats.Sum(s => s.AllUnits));
                stats.Insert(0, sumStat);
                columns.Add(dataSet.Tables[i].TableName, stats);
            }

            System.Data.DataTable table = new DataTable();
            // Two extra columns, one for the line name and one for the "*" sum cell.
            colCount += 2;

            for (int i = 0; i < colCount; i++)
            {
                if (i == 0)
                {
                    table.Columns.Add("Line");
                }
                else
                {
                    table.Columns.Add(i.ToString());
                }
            }

            foreach (string key in columns.Keys)
            {
                object[] r = new object[colCount];

                for (int i = 0; i <= colCount; i++)
                {
                    if (i == 0)
                    {
                        r[i] = key;
                    }
                    else if (i < columns[key].Count + 1)
                    {
                        RejectStatsByBench labelClass = columns[key][i - 1];

                        // The first threshold whose range, bounds included, contains the NOK rate
                        // in percent sets the color: a rate of 0.1 becomes 10 and matches a range
                        // of 5 to 15; with no match the cell keeps its default ColorCode.
                        if (colorThresholds.Any(th => (labelClass.NokRate * 100) >= th.LowerThreshold & (labelClass.NokRate * 100) <= th.UpperThreshold))
                        {
                            Models.ColorThreshold colorThreshold = colorThresholds.Where(th => (labelClass.NokRate * 100) >= th.LowerThreshold & (labelClass.NokRate * 100) <= th.UpperThreshold).First();

                            labelClass.ColorCode = colorThreshold.Color.Code;
                        }

                        // Cells hold the serialized object rather than plain text.
                        r[i] = JsonObjectSerializer.Serialize(labelClass);
                    }
                }
                table.Rows.Add(r);
            }

            return table;
        }

        /// <summary>
        /// Pivots database sizes into one row per SQL Server instance, with one cell per database
        /// holding a JSON-serialized DatabaseSize colored by total size.
        /// </summary>
        public static System.Data.DataTable GetDatabaseMonitoring(DataSet dataSet, List<Models.ColorThreshold> colorThresholds)
        {
            DateTime now = DateTime.Now;

            SortedList<string, List<DatabaseSize>> columns = new SortedList<string, List<DatabaseSize>>();

            int colCount = 0;

            // all in one line
            List<DatabaseSize> sizes = new List<DatabaseSize>();

            // Rows of all tables are pooled first, so grouping is by server no matter which table
            // a database came from.
            foreach (DataTable DT in dataSet.Tables)
            {
                // define values
                string server = "";
                // Values are reset per table but not per row, so a DBNull cell repeats the
                // previous row's value from the same table.
                string database = "";
                float dbSize = 0.0F;
                float logSize = 0.0F;
                float totalSize = 0.0F;

                foreach (DataRow row in DT.Rows)
                {
                    // attach values
                    if (row["SqlServerInstance"] != System.DBNull.Value) { server = row["SqlServerInstance"].ToString(); }
                    if (row["DatabaseName"] != System.DBNull.Value) { database = row["DatabaseName"].ToString(); }
                    if (row["DatabaseSize"] != System.DBNull.Value) { dbSize = Convert.ToSingle(row["DatabaseSize"]); }
                    if (row["LogSize"] != System.DBNull.Value) { logSize = Convert.ToSingle(row["LogSize"]); }
                    if (row["TotalSize"] != System.DBNull.Value) { totalSize = Convert.ToSingle(row["TotalSize"]); }

                    DatabaseSize size = new DatabaseSize(
                        DT.TableName, server, database, dbSize, logSize, totalSize);

                    sizes.Add(size);
                }

            }

            // GroupBy yields each server once, so Add cannot hit a duplicate key; colCount ends as
            // the largest database count of any server.
            foreach (var group in sizes.GroupBy(i => i.Server))
            {

                colCount = Math.Max(group.Count(), colCount);

                columns.Add(group.Key, group.ToList());
            }



            System.Data.DataTable table = new DataTable();

            // One extra column for the server name.
            colCount += 1;

            for (int i = 0; i < colCount; i++)
            {
                if (i == 0)
                {
                    table.Columns.Add("Server");
                }
                else
                {
                    table.Columns.Add(i.ToString());
                }
            }

            foreach (string key in columns.Keys)
            {
                object[] r = new object[colCount];

                for (int i = 0; i < colCount; i++)
                {
                    if (i == 0)
                    {
                        r[i] = key;
                    }
                    else if (i < columns[key].Count + 1)
                    {
                        DatabaseSize labelClass = columns[key][i - 1];

                        // The first threshold whose range, bounds included, holds TotalSize sets
                        // the color; TotalSize is compared in the unit it arrives in, which the
                        // label shows as GB.
                        if (colorThresholds.Any(th => labelClass.TotalSize >= th.LowerThreshold & labelClass.TotalSize <= th.UpperThreshold))
                        {
                            Models.ColorThreshold colorThreshold = colorThresholds.Where(th => labelClass.TotalSize >= th.LowerThreshold & labelClass.TotalSize <= th.UpperThreshold).First();

                            labelClass.ColorCode = colorThreshold.Color.Code;
                        }

                        r[i] = JsonObjectSerializer.Serialize(labelClass);
                    }
                }
                table.Rows.Add(r);
            }

            return table;
        }

        /// <summary>
        /// Counts of one bench, or of the line sum, for a cell of the current rejects table; Line
        /// is the source table name.
        /// </summary>
        public class RejectStatsByBench
        {
            public string Line { get; set; } = "";

            public string TestBench { get; set; } = "";

            public int GoodUnits { get; set; } = 0;

            public int BadUnits { get; set; } = 0;

            public int AllUnits { get; set; } = 0;

            /// <summary>
            /// The rate is taken over good plus bad, ignoring AllUnits: 90 good and 10 bad give 0.1
            /// even with AllUnits 120, and no good or bad units give 0.
            /// </summary>
            public float NokRate
            {
                get
                {
                    if (this.GoodUnits + this.BadUnits == 0) { return 0; }
                    return Convert.ToSingle(this.BadUnits) / Convert.ToSingle(this.GoodUnits + this.BadUnits);
                }
            }

            /// <summary>
            /// Three lines of text: bench, rate as a percent with one decimal, and good/bad/all
            /// counts, e.g. "B1", "10.0 %", " (90/10/100)", with the percent format depending on
            /// culture.
            /// </summary>
            public string Label
            {
                get
                {
                    return this.TestBench + Environment.NewLine + this.NokRate.ToString("P1") + Environment.NewLine + " (" + this.GoodUnits.ToString() + "/" + this.BadUnits.ToString() + "/" + this.AllUnits.ToString() + ")";
                }
            }

            /// <summary>
            /// Stays at this default unless a threshold match in GetCurrentRejects replaces it.
            /// </summary>
            public string ColorCode { get; set; } = "#FFFFFFFF";

            public RejectStatsByBench(string line, string testBench, int goodUnits, int badUnits, int allUnits)
            {
                this.Line = line;
                this.TestBench = testBench;
                this.GoodUnits = goodUnits;
                this.BadUnits = badUnits;
                this.AllUnits = allUnits;
            }
        }

        /// <summary>
        /// Sizes of one database for a monitoring cell; Line is the source table name and Server is
        /// the grouping key.
        /// </summary>
        public class DatabaseSize
        {
            public string Line { get; set; } = "";

            public string Server { get; set; } = "";

            public string Name { get; set; } = "";

            public float DbSize { get; set; } = 0.0F;

            public float LogSize { get; set; } = 0.0F;

            public float TotalSize { get; set; } = 0.0F;

            public string Label
            {
                get
                {
                    // Values above 1 show one decimal and values up to 1 show two, so 12.34
                    // becomes "12.3" and 0.456 becomes "0.46".
                    string sTotal = TotalSize > 1 ? TotalSize.ToString("F1") : TotalSize.ToString("F2");
                    string sData = DbSize > 1 ? DbSize.ToString("F1") : DbSize.ToString("F2");
                    string sLog = LogSize > 1 ? LogSize.ToString("F1") : LogSize.ToString("F2");

                    // Three lines of text: database name, total size in GB, and data/log sizes in
                    // parentheses.
                    return this.Name + Environment.NewLine + sTotal + " GB" + Environment.NewLine + " (" + sData + "/" + sLog + ")";
                }
            }

            public string ColorCode { get; set; } = "#FFFFFFFF";

            public DatabaseSize(string line, string server, string name, float dbSize, float logSize, float totalSize)
            {
                this.Line = line;
                this.Server = server;
                this.Name = name;
                this.DbSize = dbSize;
                this.LogSize = logSize;
                this.TotalSize = totalSize;
            }
        }

        /// <summary>
        /// One record per row, built from week, day, number, ordinal and result.
        /// </summary>
        public static List<RepetitiveAnalysisOds_Record> GetRepetitiveAnalysisCount(DataTable dataTable)
        {
            List<RepetitiveAnalysisOds_Record> records = new List<RepetitiveAnalysisOds_Record>();

            // These variables live outside the loop, so a DBNull cell repeats the previous row's
            // value; before any value the day is the current time and the numbers are 0.
            int cWeek = 0;
            DateTime cDay = DateTime.Now;
            int num = 0;
            int ordNum = 0;
            int result = 0;

            foreach (DataRow row in dataTable.Rows)
            {
                if (row["CDay"] != DBNull.Value) { cDay = Convert.ToDateTime(row["CDay"]); };
                if (row["CWeek"] != DBNull.Value) { cWeek = Convert.ToInt32(row["CWeek"]); };
                if (row["Number"] != DBNull.Value) { num = Convert.ToInt32(row["Number"]); };
                if (row["Ordinal"] != DBNull.Value) { ordNum = Convert.ToInt32(row["Ordinal"]); };
                if (row["Result"] != DBNull.Value) { result = Convert.ToInt32(row["Result"]); };

                RepetitiveAnalysisOds_Record record = new RepetitiveAnalysisOds_Record(cWeek, cDay, num, ordNum, result);
                records.Add(record);
            }

            return records;
        }
    }
}
