/*
 * Turns rows of result-database tables into display values and defines the record types those
 * values are copied into. OdsTools derives result and repeat status codes, their texts from
 * LangResource and a compact unit age from a DataRow, reading columns through RecordTools.
 * RecordTools' getters map DBNull to a fixed default and rewrap any read or cast failure as an
 * Exception naming the column. Three of the record classes build semicolon-separated header and
 * data lines by reflecting over a static whitelist of property names, so both kinds of line come
 * from the same filter.
 */
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

#region OdsAccess

namespace Quavoria.UP.Base.Models.ResultDatabase
{
    public static class OdsTools
    {
        /// <summary>
        /// Collapses the three columns into one code. A DBNull in any of them gives 0, ResultIdx 1
        /// gives 1 and ResultIdx 3 gives 3. ResultIdx 2 or 4 gives 4 only when ThisLast is 0 and
        /// ThisLastResult is 1, and gives 2 otherwise; any other ResultIdx gives 0. For example,
        /// ResultIdx 4 with ThisLast 0 and ThisLastResult 1 returns 4. The direct (int) casts need
        /// Int32 values in the cells, and any other stored type throws InvalidCastException, which
        /// is not caught here.
        /// </summary>
        public static int RepeatResultIndex(this DataRow r)
        {
            // the column RepeatResult has the following coding
            // PlannedToRepeat  ->  returns 0
            // GoodUnit         ->1
            // NoGoodUnit       ->2
            // not planned to repeat   -> 3
            // GoodAfter-..              returns 4
            if (r["ResultIdx"] == DBNull.Value)
                return 0;
            if (r["ThisLast"] == DBNull.Value)
                return 0;
            if (r["ThisLastResult"] == DBNull.Value)
                return 0;
            int ri = (int)r["ResultIdx"];
            int tl = (int)r["ThisLast"];
            int tlr = (int)r["ThisLastResult"];

            if (ri == 1)
                return 1;
            if (ri == 2 | ri == 4)
            {
                if (tl == 0 && tlr == 1)
                    return 4;
                return 2;
            }
            if (ri == 3)
                return 3;
            return 0;
        }


        /// <summary>
        /// Prefixes the status text with the repeat counters: Repeated 2, ThisLastRepeated 3 and
        /// code 1 give "2/3 " followed by LangResource.ResultOK. A DBNull counter prints as -1
        /// through IntRowItem's default, and code 0 leaves a trailing space after the counters.
        /// </summary>
        public static string RepeatResultText(this DataRow r)
        {
            int ri = RepeatResultIndex(r);
            string rt = "";
            switch (ri)
            {
                case 0: rt = String.Empty; break;
                case 1: rt = LangResource.ResultOK; break;
                case 2: rt = LangResource.ResultNOK; break;
                case 3: rt = "-"; break;
                case 4: rt = LangResource.RepeatOK; break;
                default: rt = String.Empty; break;
            }
            rt = RecordTools.IntRowItem(r, "Repeated").ToString() + "/" +
                RecordTools.IntRowItem(r, "ThisLastRepeated").ToString()
                + " " + rt;
            return rt;
        }


        /// <summary>
        /// Returns the raw ResultIdx, or 0 when it is DBNull. Unlike RepeatResultIndex it ignores
        /// the ThisLast columns and passes values such as 4 through unchanged.
        /// </summary>
        public static int ResultIndex(DataRow r)
        {
            if (r["ResultIdx"] == DBNull.Value)
                return 0;

            int ri = (int)r["ResultIdx"];

            return ri;
        }

        /// <summary>
        /// Value 4 and any other value outside 1 to 3 fall to the default and give an empty string,
        /// so LangResource.RepeatOK only appears through RepeatResultText.
        /// </summary>
        public static string ResultText(DataRow r)
        {
            int ri = ResultIndex(r);
            string rt = "";
            switch (ri)
            {
                case 0: rt = String.Empty; break;
                case 1: rt = LangResource.ResultOK; break;
                case 2: rt = LangResource.ResultNOK; break;
                case 3: rt = "-"; break;
                default: rt = String.Empty; break;
            }
            return rt;
        }

        /// <summary>
        /// Measures from TimeOfFirstTest to Time. A DBNull in either column becomes
        /// DateTime.MinValue. A missing first-test time therefore yields a span of many years shown
        /// in days, and a missing Time yields a negative span, which Age shows as a single space.
        /// </summary>
        public static string AgeOfUnit(this DataRow r)
        {
            return Age(RecordTools.DateTimeRowItem(r, "Time").Subtract(RecordTools.DateTimeRowItem(r, "TimeOfFirstTest")));
        }

        /// <summary>
        /// Picks a unit by the span's size: under one minute (negatives included) gives a space,
        /// under an hour minutes only, under ten hours hours plus zero-padded minutes, under a day
        /// whole hours, under ten days days plus zero-padded hours, otherwise days. Examples: 45
        /// min gives "45m", 3 h 5 min gives "3h05m", 15 h 40 min gives "15h", 2 d 4 h gives
        /// "2d04h", and 12 d 6 h gives "12d".
        /// </summary>
        public static string Age(TimeSpan age)
        {
            string ageOfUnit = "";
            if (age.TotalMinutes < 1.0)
            {
                ageOfUnit = " ";
            }
            else if (age.TotalHours < 1.0)
            {
                ageOfUnit = String.Format("{0}m", age.Minutes);
            }
            else if (age.TotalHours < 10.0)
            {
                ageOfUnit = String.Format("{0}h{1}m", age.Hours, age.Minutes.ToString("00"));
            }
            else if (age.TotalDays < 1.0)
            {
                ageOfUnit = String.Format("{0}h", age.Hours);
            }
            else if (age.TotalDays < 10.0)
            {
                ageOfUnit = String.Format("{0}d{1}h", age.Days, age.Hours.ToString("00"));
            }
            else
            {
                ageOfUnit = String.Format("{0}d", age.Days);
            }
            return ageOfUnit;
        }
    }

    /// <summary>
    /// Each getter returns a fixed default when the cell is DBNull. An unknown column or a failed
    /// conversion is rethrown as a plain Exception whose message joins "Exception casting", the
    /// column name and the original exception's text; no inner exception is set.
    /// </summary>
    public static class RecordTools
    {
        public static bool BoolRowItem(this DataRow r, string sel)
        {
            bool ok = false;
            try
            {
                // The && stops before Convert.ToBoolean on DBNull, so an empty cell reads as
                // false. A numeric cell counts as true when nonzero, and a string cell must parse
                // as true or false, ignoring case.
                ok = (r[sel] != DBNull.Value && Convert.ToBoolean(r[sel]));
            }
            catch (Exception ex)
            {
                throw new Exception("Exception casting " + sel + ex.ToString());
            }
            return ok;
        }

        public static string RowItem<T>(this DataRow r, string sel)
        {
            string ri = String.Empty;
            try
            {
                // (T) is an unboxing cast, so T must match the stored type exactly: an Int32 cell
                // read with T as long throws and is rewrapped below.
                ri = (r[sel] == DBNull.Value) ? String.Empty : ((T)r[sel]).ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Exception casting " + sel + ex.ToString());
            }
            return ri;
        }

        public static int IntRowItem(this DataRow r, string sel)
        {
            // Defaults to -1 for DBNull, which lets callers tell an empty cell from a stored 0.
            return IntRowItem(r, sel, -1);
        }

        public static int IntRowItem(this DataRow r, string sel, int defInt)
        {
            int ri = defInt;
            try
            {
                // Convert.ToInt32 accepts any convertible cell type such as decimal or string. A
                // fractional value is rounded to even, so 2.5 becomes 2.
                ri = (r[sel] == DBNull.Value) ? defInt : Convert.ToInt32(r[sel]);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception casting " + sel + ex.ToString());
            }
            return ri;
        }

        public static string RoundedFloatRowItem(this DataRow r, string sel)
        {
            // With the -1.0 default a DBNull cell renders with three decimals, as -1.000, because
            // NrFormat(-1) gives "f3".
            return RoundedFloatRowItem(r, sel, -1.0);
        }

        public static string RoundedFloatRowItem(this DataRow r, string sel, double defFloat)
        {
            double ri = defFloat;
            try
            {
                ri = (r[sel] == DBNull.Value) ? defFloat : Convert.ToDouble(r[sel]);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception casting " + sel + ex.ToString());
            }
            return ri.ToString(NrFormat(ri));
        }

        /// <summary>
        /// Chooses a format that shows about four significant digits. Magnitudes below 1e-06 use
        /// "f0" and print as 0, and those below 0.01 use "G3". Otherwise the format is "f" with 3
        /// minus the decimal exponent, dropping to "f0" from 1000 up. Examples: 0.005 gives G3,
        /// 0.05 gives f5 (exponent -2), 12.3 gives f2, 5000 gives f0 with exponent 3, and 12345
        /// gives f0.
        /// </summary>
        public static string NrFormat(double val)
        {
            double v = Math.Abs(val);
            if (v < 1e-06)
                return "f0";
            if (v < 0.01)
                return "G3";
            int lg10v = (int)Math.Floor(Math.Log10(v));
            if (lg10v > 3) return "f0";
            return "f" + (3 - lg10v).ToString();
        }

        public static DateTime DateTimeRowItem(this DataRow r, string sel)
        {
            DateTime ri = DateTime.MinValue;
            try
            {
                // The direct cast needs a DateTime in the cell; DBNull becomes DateTime.MinValue,
                // which AgeOfUnit relies on.
                ri = (r[sel] == DBNull.Value) ? DateTime.MinValue : (DateTime)r[sel];
            }
            catch (Exception ex)
            {
                throw new Exception("Exception casting " + sel + ex.ToString());
            }
            return ri;
        }

        public static string TimeRowItem(this DataRow r, string sel)
        {
            try
            {
                // DBNull prints as "?", not the empty string the other getters use;
                // DateTimeFormater formats the cells that hold a value.
                return (r[sel] == DBNull.Value) ? "?" : DateTimeFormater.UicUniversalDateShortTime((DateTime)r[sel]);
            }
            catch (Exception ex)
            {
                throw new Exception("Exception casting " + sel + ex.ToString());
            }
        }
    }

    /// <summary>
    /// Plain value holder filled through the constructor or its properties, with no behaviour of
    /// its own.
    /// </summary>
    public class RepetitiveAnalysisOds_Record
    {
        public int CalendarWeek { get; set; }
        public DateTime CalendarDay { get; set; }
        public int Number { get; set; }
        public int Ordinal { get; set; }
        public int Result { get; set; }

        public RepetitiveAnalysisOds_Record()
        {
        }

        public RepetitiveAnalysisOds_Record(int calendarWeek, DateTime calendarDay, int number, int ordinal, int result)
        {
            CalendarWeek = calendarWeek;
            CalendarDay = calendarDay;
            Number = number;
            Ordinal = ordinal;
            Result = result;
        }
    }

    /// <summary>
    /// Flat record for one reject row, holding display strings that are already formatted alongside
    /// raw indices and times. Only properties named in IncludedProperties appear in the text built
    /// by GetPropertyNames and GetFormattedText.
    /// </summary>
    public class RejectMessageOds_Record
    {
        public int PkIdent { get; set; }

        public string Bench { get; set; }
        public string Type { get; set; }
        public string BaseType { get; set; }
        public string Serial { get; set; }
        public string Time { get; set; }
        public string AgeOfUnit { get; set; }
        public DateTime DateTime { get; set; }
        public string Result { get; set; }
        public int ResultIdx { get; set; }

        public string ErrorCode { get; set; }
        public int ErrorSequenceNumber { get; set; }
        public string ErrorText { get; set; }
        public string Mode { get; set; }
        public string Location { get; set; }
        public string Instrument { get; set; }
        public string IpParam { get; set; }
        public string Channel { get; set; }
        public string Position { get; set; }
        public string Value { get; set; }
        public string Limit { get; set; }
        public string Unit { get; set; }

        /// <summary>
        /// An ErrorSequenceNumber of 0 counts as an error; only negative numbers mean none.
        /// </summary>
        public bool HasErrors
        {
            get
            {
                return ErrorSequenceNumber >= 0;
            }
        }

        public int FirstError { get; set; }
        public int TestKindId { get; set; }

        public string TestKindName { get; set; }

        public string ProductionDate { get; set; }

        public bool ThisLast { get; set; }

        public int ThisLastResult { get; set; }

        public int ThisLastRepeated { get; set; }
        public DateTime TimeOfLastTest { get; set; }
        public DateTime TimeOfFirstTest { get; set; }

        public RejectMessageOds_Record()
        {
        }

        public RejectMessageOds_Record(int pkIdent, string bench, string type, string baseType, string serial, string time, string ageOfUnit, DateTime dateTime,
            string result, int resultIdx, string errorCode, int errorSequenceNumber, string errorText,
            string mode, string location, string instrument, string ipParam, string channel, string position, string value, string limit, string unit,
            int firstError, int testKindId, string testKindName, string prodDate,
            bool thisLast, int thisLastResult, int thisLastRepeated, DateTime timeOfLastTest, DateTime timeOfFirstTest)
        {
            PkIdent = pkIdent;
            Bench = bench;
            Type = type;
            BaseType = baseType;
            Serial = serial;
            Time = time;
            AgeOfUnit = ageOfUnit;
            DateTime = dateTime;
            Result = result;
            ResultIdx = resultIdx;
            ErrorCode = errorCode;
            ErrorSequenceNumber = errorSequenceNumber;
            ErrorText = errorText;
            Mode = mode;
            Instrument = instrument;
            Location = location;
            IpParam = ipParam;
            Channel = channel;
            Position = position;
            Value = value;
            Limit = limit;
            Unit = unit;
            FirstError = firstError;
            TestKindId = testKindId;
            TestKindName = testKindName;
            ProductionDate = prodDate;
            ThisLast = thisLast;
            ThisLastResult = thisLastResult;
            ThisLastRepeated = thisLastRepeated;

            TimeOfLastTest = timeOfLastTest;
            TimeOfFirstTest = timeOfFirstTest;
        }

        /// <summary>
        /// Whitelist and column order for the semicolon text. Both methods below filter the
        /// reflected properties by this list and sort them by their position in it, so the header
        /// from GetPropertyNames lines up with each GetFormattedText line. A name here without a
        /// matching public property is simply skipped.
        /// </summary>
        static List<string> IncludedProperties = new List<string>() {
            "Serial",
            "Time",
            "Bench",
            "Type",
            "BaseType",
            "Result",
            "ErrorCode",
            "ErrorText",
            "Mode",
            "Location",
            "Instrument",
            "IpParam",
            "Channel",
            "Position",
            "Value",
            "Limit" };

        /// <summary>
        /// Any exception is turned into a message string returned in place of the header rather
        /// than propagated.
        /// </summary>
        public static string GetPropertyNames()
        {
            try
            {
                return string.Join(";", typeof(RejectMessageOds_Record)
                                                            .GetProperties()
                                                            .Where(i => IncludedProperties.Contains(i.Name))
                                                            .OrderBy(i => IncludedProperties.IndexOf(i.Name))
                                                            .Select(j => j.Name?.ToString()));
            }
            catch (Exception ex)
            { return "Data could not be copied to the clipboard: " + ex.Message; }
        }

        /// <summary>
        /// Null property values become empty fields, because string.Join treats null elements as
        /// empty.
        /// </summary>
        public string GetFormattedText()
        {
            try
            {
                return string.Join(";", GetType()
                                                            .GetProperties()
                                                            .Where(i => IncludedProperties.Contains(i.Name))
                                                            .OrderBy(i => IncludedProperties.IndexOf(i.Name))
                                                            .Select(j => j.GetValue(this)?.ToString()));
            }
            catch(Exception ex)
            {
                return "Data could not be copied to the clipboard: "+ex.Message;
            }
        }
    }

    public class AdditionalInfoOds_Record
    {
        public string PkIdent { get; set; }
        public string AdditionalInfoKey { get; set; }
        public string AdditionalInfoText { get; set; }
        public string AdditionalInfoUrl { get; set; }

        public AdditionalInfoOds_Record(string pkIdent, string additionalInfoKey, string additionalInfoText, string additionalInfoUrl)
        {
            PkIdent = pkIdent;
            AdditionalInfoKey = additionalInfoKey;
            AdditionalInfoText = additionalInfoText;
            AdditionalInfoUrl = additionalInfoUrl;
        }
    }

    public class TestResultCountOds_Record
    {
        public string BenchName { get; set; }
        public string TypeName { get; set; }
        public int GoodUnits { get; set; }
        public int BadUnits { get; set; }
        public int AllUnits { get; set; }
        /// <summary>
        /// Uses GoodUnits plus BadUnits as the base, not AllUnits: 90 good and 10 bad give 10.0. A
        /// zero or negative sum returns 0 instead of dividing by zero.
        /// </summary>
        public float PercentNok { get { return (BadUnits + GoodUnits) <= 0 ? 0 : (BadUnits / (float)(GoodUnits + BadUnits)) * 100; } }
        public int TypeSortKey { get; set; }
        public int BenchSortKey { get; set; }
        public int TypeId { get; set; }
        public int BenchId { get; set; }
        public int WarningLevel { get; set; }
        public DateTime DateFrom { get; set; }
        public DateTime DateUntil { get; set; }

        public TestResultCountOds_Record()
        {
        }

        public TestResultCountOds_Record(string benchName, string typeName, int goodUnits, int badUnits, int allUnits, int typeId, int benchId, DateTime dateFrom, DateTime dateUntil)
        {
            BenchName = benchName;
            TypeName = typeName;
            GoodUnits = goodUnits;
            BadUnits = badUnits;
            AllUnits = allUnits;
            TypeId = typeId;
            BenchId = benchId;
            DateFrom = dateFrom;
            DateUntil = dateUntil;
        }

        /// <summary>
        /// Only six names are listed, so BadUnits, PercentNok and the sort keys are left out of the
        /// text. Unlike RejectMessageOds_Record, no OrderBy is applied below, so the column order
        /// is whatever GetProperties returns, the same for the header and each line.
        /// </summary>
        static List<string> IncludedProperties = new List<string>() {
            "BenchName",
            "TypeName",
            "GoodUnits",
            "AllUnits",
            "TypeId",
            "BenchId" };

        public static string GetPropertyNames()
        {
            try
            {
                return string.Join(";", typeof(TestResultCountOds_Record)
                                                            .GetProperties()
                                                            .Where(i => IncludedProperties.Contains(i.Name))
                                                            .Select(j => j.Name?.ToString()));
            }
            catch (Exception ex)
            { return "Data could not be copied to the clipboard: " + ex.Message; }
        }

        public string GetFormattedText()
        {
            try
            {
                return string.Join(";", GetType()
                                                            .GetProperties()
                                                            .Where(i => IncludedProperties.Contains(i.Name))
                                                            .Select(j => j.GetValue(this)?.ToString()));
            }
            catch (Exception ex)
            {
                return "Data could not be copied to the clipboard: " + ex.Message;
            }
        }
    }
}
#endregion
