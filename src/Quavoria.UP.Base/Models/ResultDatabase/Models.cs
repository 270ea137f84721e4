/*
 * Holds the records and option objects behind result history charts and tables, measurement
 * listings and error groupings. ResultHistoryRejects_Record and ResultCountHistory_Record each
 * compute their display strings, reject rate and warning level once, in the constructor, from raw
 * counts and display options. Each can also export a fixed subset of its properties as
 * semicolon-separated text: GetPropertyNames gives the header and GetFormattedText gives a row in
 * the same column order. The two parameter classes hold chart options and copy themselves property
 * by property. The remaining types are plain containers, and ErrorData.Contains matches one named
 * key against its MInfo or Quinter.
 */
using System;
using System.Collections.Generic;
using Quavoria.UP.Base.LangResources;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	/// <summary>
	/// One row of the reject history: a descriptor (all, good, bad, other, a specific error or
	/// none) for a day or week, with its count, reject rate and warning level, all fixed by the
	/// constructor.
	/// </summary>
	public class ResultHistoryRejects_Record
	{
		/// <summary>
		/// ValueId stores the cast of this enum, so callers see the numeric values (Specific is 3,
		/// Other is 99, None is -1). None adds no unit suffix to the table header and gives a bare
		/// number in CountString.
		/// </summary>
		public enum eValueDescriptor {All = 0, Good = 1, Bad = 2, Other=99, Specific=3, None = -1 };
		public enum eshowPc { Percent, PPM, none };

		private static string[] m_wdNames = {	LangResource.ResultDbModels_WD_1,
												LangResource.ResultDbModels_WD_2,
												LangResource.ResultDbModels_WD_3,
												LangResource.ResultDbModels_WD_4,
												LangResource.ResultDbModels_WD_5,
												LangResource.ResultDbModels_WD_6,
												LangResource.ResultDbModels_WD_7};

		public float CountValue { get;set; }
		public string CountString { get; set; }
		public string ValueDescriptor { get;set; }
		public string ValueDescriptorTable { get;set; }
		public int ValueId { get;set; }
		public int Week { get; set; }
		public string WeekDescriptor { get; set; }
		public int Year { get; set; }
		public int Day { get; set; }
		public string DayName { get; set; }
		public float RejectPPM { get;set; }
		public float LimitPPM { get;set; }
		public int WarningLevel { get;set; }
		public bool ShowCount { get; set; }
		public float Limit { get; set; }

		/// <summary>
		/// Returns 0 for a cumulative row (WeekDescriptor "Cum", set when week &lt;= 0) while
		/// ShowCount is set; otherwise it returns CountValue.
		/// </summary>
		public float Count
		{
			get
			{
				if (ShowCount && this.WeekDescriptor == "Cum")
				{
					return 0;
				}
				else
				{
					return CountValue;
				}
			}
		}

		/// <summary>
		/// Parses the integer between the first '&lt;' and the first '&gt;' of ValueDescriptor,
		/// e.g. "Leak &lt;1042&gt;" gives 1042. Without both characters it returns 0, and
		/// non-numeric text between them makes Convert.ToInt32 throw.
		/// </summary>
		public int ErrorCode
		{
			get
			{
				if (this.ValueDescriptor.Contains("<") && this.ValueDescriptor.Contains(">"))
				{
					int start = this.ValueDescriptor.IndexOf("<");
					int end = this.ValueDescriptor.IndexOf(">");
					return Convert.ToInt32(this.ValueDescriptor.Substring(start + 1, end - start - 1));
				}
				
				return 0;
			}
		}

		public DateTime StartOfWeek { get; set; }

		/// <summary>
		/// Everything is derived here once; later changes to ShowCount or Limit do not recompute
		/// CountString, RejectPPM or WarningLevel.
		/// </summary>
		public ResultHistoryRejects_Record(int count, int all, eValueDescriptor vde, string valueDescriptorText, int day, int week, int year, eshowPc showPcInGraph, eshowPc showPcInTable=eshowPc.Percent, bool showNumbers=true, float limit = 5.0f)
		{
			// Scale for RejectPPM and the warning level: parts per million, unless the graph shows
			// percent or the row is Good, which then uses percent. Example: Bad, count 3, all
			// 1200, ppm graph gives RejectPPM 1e6*3/1200 = 2500.
			float factor = 1000000;
			if((showPcInGraph == eshowPc.Percent) || (vde == eValueDescriptor.Good))
			{
				factor = 100;
			}
			if (vde == eValueDescriptor.Specific)
			{
				ValueDescriptor = valueDescriptorText;
			}
			else
			{
				ValueDescriptor = LocalizedDescriptor(vde);
			}
			// The table header is the descriptor, then a newline when numbers are shown or a space
			// otherwise, then "%" or "ppm". Good rows take "%" even in a ppm table, and
			// eshowPc.none adds only the separator.
			ValueDescriptorTable = ValueDescriptor;
			if (vde != eValueDescriptor.None)
			{
				if (showNumbers)
				{
					ValueDescriptorTable += "\n";
				}
				else
				{
					ValueDescriptorTable += " ";
				}
				if (showPcInTable == eshowPc.Percent || ((vde == eValueDescriptor.Good) && (showPcInTable == eshowPc.PPM)))
				{
					ValueDescriptorTable += "%";
				}
				else if (showPcInTable == eshowPc.PPM)
				{
					ValueDescriptorTable += "ppm";
				}
			}

			Year = year;
			Week = week;
			WeekDescriptor = week.ToString();
			// A week of 0 or below marks the cumulative row, which the Count property checks
			// through the "Cum" text.
			if (week <= 0)
			{
				WeekDescriptor = "Cum";
			}
			Day = day;
			DayName = LocalizedWeekday(day);
			// The All row shows the total; every other row shows its own count.
			if (vde == eValueDescriptor.All)
			{
				CountValue = all;
			}
			else
			{
				CountValue = count;
			}
			RejectPPM = all>0? factor * ((float)count / all) : 0;
			LimitPPM = limit;
			WarningLevel = 1;
			ValueId = (int)vde;

			// All and Good rows, and Other rows with a zero count, stay at level 1; every other
			// row is graded by WarningLevelValue using the same factor as RejectPPM.
			if ((vde == eValueDescriptor.All) ||  (vde == eValueDescriptor.Good))
			{
				WarningLevel = 1;
			}
			else if ((vde == Models.ResultDatabase.ResultHistoryRejects_Record.eValueDescriptor.Other) && (count == 0))
			{
				WarningLevel = 1;
			}
			else
			{
				WarningLevel = WarningLevelValue(all, count, limit, factor);
			}
			
			// CountString stays empty whenever CountValue is 0. For None it is only the number.
			// Otherwise it is the number plus a newline when showNumbers is set, followed by the
			// rate when the table shows percent or ppm.
			if (this.CountValue > 0)
			{
				if (vde == eValueDescriptor.None)
				{
					CountString = CountValue.ToString();
					return;
				}
				else
				{
					if (showNumbers)
					{
						CountString = CountValue.ToString();
						if (showPcInTable != eshowPc.none)
						{
							CountString += "\n";
						}
					}
				}
				// The rate is recomputed from count/all with a fixed scale, independent of factor.
				// Example: count 6 of all 1200 gives "0.5" in percent or Math.Floor(5000) = "5000"
				// in ppm; Good rows in a ppm table still get percent.
				if (showPcInTable == eshowPc.Percent || ((vde == eValueDescriptor.Good) && (showPcInTable == eshowPc.PPM)))
				{
					CountString += $"{(all > 0 ? 100f * ((float)count / all) : 0):0.0}";						
				}
				else if (showPcInTable == eshowPc.PPM)
				{
					CountString += Math.Floor(all > 0 ? 1000000f * ((float)count / all) : 0).ToString();
				}
			}
			else
			{
				CountString = "";
			}
		}
		/// <summary>
		/// Specific rows never reach this method. None, and any other unlisted value, yields "?".
		/// </summary>
		protected string LocalizedDescriptor(eValueDescriptor vde)
		{
			switch (vde)
			{
				case eValueDescriptor.All: return LangResource.ResultDbModels_Stat_All;
				case eValueDescriptor.Good: return LangResource.ResultDbModels_Stat_OK;
				case eValueDescriptor.Bad: return LangResource.ResultDbModels_Stat_NOK;
				case eValueDescriptor.Other: return LangResource.ResultDbModels_Stat_Other;
			}
			return "?";
		}
		/// <summary>
		/// Maps 1 to 7 to the localized weekday names and 0 to a blank; any other number gives "?".
		/// </summary>
		protected string LocalizedWeekday(int wd)
		{
			switch (wd)
			{
				case 1: return LangResource.ResultDbModels_WD_1;
				case 2: return LangResource.ResultDbModels_WD_2;
				case 3: return LangResource.ResultDbModels_WD_3;
				case 4: return LangResource.ResultDbModels_WD_4;
				case 5: return LangResource.ResultDbModels_WD_5;
				case 6: return LangResource.ResultDbModels_WD_6;
				case 7: return LangResource.ResultDbModels_WD_7;
				case 0: return " ";
			}
			return "?";
		}
		/// <summary>
		/// Returns 2 for 50 or fewer items; otherwise 3 to 6. Example with limit 5 and factor 100:
		/// step is 3.33. Six bad of 200 is 3%, which truncates to 0, so i is 2 and the result is 3.
		/// Thirty bad of 200 is 15%, which gives 4+2=6, capped to 5, so the result is 6. The limit
		/// must be in the same unit as factor.
		/// </summary>
		protected int WarningLevelValue(int all, int bad, float limit, float factor)
		{
			if (all <= 50)
			{
				return 2;
			}
			else
			{
				float dppm = ((float)bad / all) * factor;		// Beyond 50 nn, use simple Poisson
				float step = (2f*limit / 3f);
				int i = (int)(dppm / step) + 2;
				i = (i <= 5) ? i : 5;
				return i+1;
			}
		}

		/// <summary>
		/// Selects and orders the export columns; any name that matches no public property is left
		/// out of both the header and the row.
		/// </summary>
		static List<string> IncludedProperties = new List<string>() { "Year", "Week", "Day", "StartOfWeek", "WeekDescriptor", "ValueDescriptor", "CountValue", "RejectPPM", "LimitPPM" };

		/// <summary>
		/// The header row. Its column order matches GetFormattedText because both order by the
		/// index in IncludedProperties.
		/// </summary>
		public static string GetPropertyNames()
		{
			try
			{
				var properties = typeof(ResultHistoryRejects_Record).GetProperties().Where(i => IncludedProperties.Contains(i.Name)).OrderBy(i => IncludedProperties.IndexOf(i.Name)).Select(i => $"{i.Name}");
				
				return string.Join(";", properties);
			}
			catch (Exception e)
			{
				return "Data could not be copied to the clipboard: " + e.Message;
			}
		}

		/// <summary>
		/// Values use default string formatting, so floats and DateTime follow the current culture.
		/// On any exception the returned text is the error message instead of a data row.
		/// </summary>
		public String GetFormattedText()
		{
			try
			{
				var properties = GetType().GetProperties().Where(i => IncludedProperties.Contains(i.Name)).OrderBy(i => IncludedProperties.IndexOf(i.Name)).Select(i => $"{i.GetValue(this, null)}");

				return string.Join(";", properties);
			}
			catch (Exception e)
			{
				return "Data could not be copied to the clipboard: " + e.Message;
			}
		}
	}

	/// <summary>
	/// One week's all/good/bad totals. RejectPPM uses the caller's factor, but the warning level
	/// always works in percent.
	/// </summary>
	public class ResultCountHistory_Record
	{
		static List<string> IncludedProperties = new List<string>() { "Week", "Year", "WeekDescriptor", "All", "Good", "Bad", "RejectPPM", "LimitPPM" };

		public int All { get; set; }
		public int Good { get; set; }
		public int Bad { get; set; }
		public string WeekDescriptor { get; set; }
		public int Week { get; set; }
		public int Year { get; set; }
		public float RejectPPM { get; set; }
		public float LimitPPM { get; set; }
		public int WarningLevel { get; set; }


		/// <summary>
		/// Example: all 400, bad 8, factor 1e6 gives RejectPPM 20000. With all 0, RejectPPM is 0.
		/// </summary>
		public ResultCountHistory_Record(int all, int good, int bad, int week, string weekDescriptor, int year, float factor, float limit)
		{
			All = all;
			Good = good;
			Bad = bad;
			WeekDescriptor = weekDescriptor;
			Week = week;
			Year = year;
			RejectPPM = All>0 ? factor * ((float)Bad / All) : 0;
			LimitPPM = limit;
			WarningLevel = WarningLevelValue(all, bad, limit);
		}

		/// <summary>
		/// Only LimitPPM changes; WarningLevel keeps the value computed from the limit passed to
		/// the constructor.
		/// </summary>
		public void RecalculateLimit(float limit)
		{
			LimitPPM = limit;
		}
		
		/// <summary>
		/// Returns 1 for 50 or fewer items, else 2 to 5 with no +1 step. Example with limit 5: 8
		/// bad of 400 is 2%, which gives level 2; 40 bad of 400 is 10%, which gives 3+2 = 5.
		/// </summary>
		protected int WarningLevelValue(int all, int bad, float limit)
		{
			
			if (all <= 50)
			{
				return 1;
			}
			else
			{
				float dppm = ((float)bad / all) * 100;      // Beyond 50 nn, use simple Poisson
				float step = 2f * limit / 3f;
				int i = (int)(dppm / step) + 2;             // use 2 as threshold for orange
				i = (i <= 5) ? i : 5;                       // limit 
				return i;
			}
		}

		/// <summary>
		/// Header counterpart of GetFormattedText, in IncludedProperties order, joined with ';'.
		/// </summary>
		public static string GetPropertyNames()
		{
			try
			{
				var properties = typeof(ResultCountHistory_Record).GetProperties().Where(i => IncludedProperties.Contains(i.Name)).OrderBy(i => IncludedProperties.IndexOf(i.Name)).Select(i => $"{i.Name}");

				return string.Join(";", properties);
			}
			catch (Exception e)
			{
				return "Data could not be copied to the clipboard: " + e.Message;
			}
		}

		/// <summary>
		/// Same reflection export as the rejects record: one ';'-joined row, or the error message
		/// text on failure.
		/// </summary>
		public String GetFormattedText()
		{
			try
			{
				var properties = GetType().GetProperties().Where(i => IncludedProperties.Contains(i.Name)).OrderBy(i => IncludedProperties.IndexOf(i.Name)).Select(i => $"{i.GetValue(this, null)}");
				
				return string.Join(";", properties);
			}
			catch (Exception e)
			{
				return "Data could not be copied to the clipboard: " + e.Message;
			}
		}
	}

	/// <summary>
	/// Options for the count history view. Limit defaults to 5 and is the value the records compare
	/// rates against.
	/// </summary>
	public class ResultHistoryParameters
	{
		public float Limit { get; set; }
		public bool ShowLimit { get; set; }
		public bool ShowTable { get; set; }
		public bool PercentageOrPPM { get; set; }
		public bool UpdateHistoryData { get; set; }

		public ResultHistoryParameters()
		{
			Limit = 5;
			ShowLimit = true;
			ShowTable = false;
			PercentageOrPPM = true;
			UpdateHistoryData = false;
		}

		/// <summary>
		/// Copies every public property through reflection and Convert.ChangeType. If any step
		/// throws, the copy keeps the values set so far and constructor defaults for the rest.
		/// </summary>
		public ResultHistoryParameters Copy()
		{
			ResultHistoryParameters rhpCopy = new ResultHistoryParameters();

			try
			{
				PropertyInfo[] properties = GetType().GetProperties();
				foreach (var propertyinfo in properties)
				{
					PropertyInfo info = rhpCopy.GetType().GetProperty(propertyinfo.Name);
					var privalue = info.GetValue(this);
					info.SetValue(rhpCopy, Convert.ChangeType(privalue, info.PropertyType), null);
				}

			}
			catch (Exception)
			{
				// Skip, use just initialized data
			}
			return rhpCopy;
		}
	}

	/// <summary>
	/// Options for the reject history view. ShowOthers is not set in the constructor, so it starts
	/// as false.
	/// </summary>
	public class ResultHistoryRejectsParameters
	{
		public bool TopNOrErrorGroups { get; set; }	// true == TopN Rejects, false == Errorgroups
		public int TopN { get; set; }
		public bool ShowPercentages { get; set; }
		public bool ShowNumbers { get; set; }
		public bool WeeklyOrDaily { get; set; }
		public bool ShowCount { get; set; }
		public bool ShowOthers {get; set;}

		public ResultHistoryRejectsParameters()
		{
			TopNOrErrorGroups = true;
			TopN = 5;
			ShowPercentages = true;
			ShowNumbers = false;
			WeeklyOrDaily = true;
			ShowCount = false;
		}
		/// <summary>
		/// Same reflection copy as ResultHistoryParameters.Copy, with the same partial result when
		/// a step throws.
		/// </summary>
		public ResultHistoryRejectsParameters Copy()
		{
			ResultHistoryRejectsParameters rhpCopy = new ResultHistoryRejectsParameters();
			try
			{
				PropertyInfo[] properties = GetType().GetProperties();
				foreach (var propertyinfo in properties)
				{
					PropertyInfo info = rhpCopy.GetType().GetProperty(propertyinfo.Name);
					var privalue = info.GetValue(this);
					info.SetValue(rhpCopy, Convert.ChangeType(privalue, info.PropertyType), null);
				}

			}
			catch (Exception)
			{
				// Skip, use just initialized data
			}
			return rhpCopy;
		}
	}

	/// <summary>
	/// One error of a measurement, with every value held as display text.
	/// </summary>
	public class MeasurementError
	{
		public int PkIdent { get; set; }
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

		public MeasurementError()
		{

		}
		public MeasurementError(int pkIdent, string errorCode, int errorSequenceNumber, string errorText, string mode, 
								string location, string instrument, string ipParam, string channel, string position,
								string value, string limit, string unit)
		{
			PkIdent = pkIdent;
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

		}
	}

	/// <summary>
	/// One test run. HasErrors is derived from Errors, which both constructors start as an empty
	/// list; assigning null to Errors makes HasErrors throw.
	/// </summary>
	public class Measurement
	{
		public int PkIdent { get;set; }
		public string Bench { get;set; }
		public string Type { get; set; }
		public string BaseType {get;set;}
		public string Serial { get; set; }
		public string Time { get;set; }
		public string AgeOfUnit { get; set; }
		public DateTime DateTime { get; set; }
		public string Result { get; set; }
		public int ResultIdx { get; set; }
		public bool HasErrors
		{
			get
			{ 
				return Errors.Count > 0;
			}
		}
		public int FirstError { get; set; }
		public int TestKindId { get; set; }
		public string TestKindName { get; set; }
		public string ProductionDate { get; set; }
		public bool ThisLast { get; set; }
		public List<MeasurementError> Errors { get; set; }
		public Measurement()
		{
			Errors = new List<MeasurementError>();
		}
		public Measurement(int pkIdent, string bench, string type, string baseType, 
							string serial, string time, string ageOfUnit, DateTime dateTime, string result,
							int resultIdx, int firstError, int testKindId, string testKindName, string prodDate, bool thisLast)
		{
			Errors = new List<MeasurementError>();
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
			FirstError = firstError;
			TestKindId = testKindId;
			TestKindName = testKindName;
			ProductionDate = prodDate;
			ThisLast = thisLast;
		}
	}

	/// <summary>
	/// A set of measurements with summary fields. The list constructor keeps the caller's list
	/// itself rather than a new one, and it leaves the other fields at their defaults.
	/// </summary>
	public class MeasurementGroup
	{
		public string Serial { get; set; }
		public DateTime TimeOfLastTest { get; set; }
		public DateTime TimeOfFirstTest { get; set; }
		public int Repetitions { get; set; }
		public int FinalResultId { get; set; }
		public string FinalResult { get; set; }
		public string Type { get; set; }
		public string BaseType { get; set; }
		public List<Measurement> Measurements { get; set; }

		public MeasurementGroup()
		{
			Measurements = new List<Measurement>();
		}
		public MeasurementGroup(List<Measurement> measurements)
		{
			Measurements = measurements;
		}
	}

	/// <summary>
	/// The five-part key of an error. ErrorData.Contains compares its fields for the keys
	/// "Instrument", "Parameter", "Mode", "Location" and "Instance".
	/// </summary>
	public class Quinter
	{
		public String Instrument { get; set; }
		public String Parameter { get; set; }
		public String Mode { get; set; }
		public String Location { get; set; }
		public String Instance { get; set; }
		public Quinter()
		{}	// default constructor for JSON-Deserialization
		public Quinter(string instrument, string parameter, string mode, string location, string instance)
		{
			Instrument = instrument;
			Parameter = parameter;
			Mode = mode;
			Location = location;
			Instance = instance;
		}
	}

	/// <summary>
	/// Summary of one measurement, referenced by ErrorGroupData and ErrorData.
	/// </summary>
	public class MeasurementInfo
	{
		public int PkIdent		{ get; set; }
		public int Ordinal		{ get; set; }
		public string Serial	{ get; set; }
		public string Type		{ get; set; }
		public string BaseType	{ get; set; }
		public String TestBench { get; set; }
		public DateTime TimeStamp { get; set; }
		public int Property		{ get; set; }
		public int TestKind		{ get; set; }
		public int Result		{ get; set; }
		public bool ThisLast	{ get; set; }
		public DateTime TimeOfNextMeasurement { get; set; }

		public MeasurementInfo()
		{ }	// default constructor for JSON-Deserialization
		public MeasurementInfo(int pkIdent, int ordinal, string serial, string type, string baseType,
			string testBench, DateTime timeStamp, int property, int testKind, int result, bool thisLast, DateTime timeOfNextMeasurement)
		{
			PkIdent = pkIdent;
			Ordinal = ordinal;
			Serial = serial;
			Type = type;
			BaseType = baseType;
			TestBench = testBench;
			TimeStamp = timeStamp;
			Property = property;
			TestKind = testKind;
			Result = result;
			ThisLast = thisLast;
			TimeOfNextMeasurement = timeOfNextMeasurement;
		}
	}

	/// <summary>
	/// An entry keyed either by an error code (TargetErrorCode true, with ErrorText) or by a
	/// GroupBy value (TargetErrorCode false). The parameterless constructor leaves TargetErrorCode
	/// false.
	/// </summary>
	public class TopNErrorItem
	{
		public int		Cnt					{ get; set; }
		public int		ErrorCode			{ get; set; }
		public string	ErrorText			{ get; set; }
		public string	GroupBy				{ get; set; }
		public bool		TargetErrorCode		{ get; set; }
		public List<ErrorData>	ErrorEntries		{ get; set; }
		public TopNErrorItem()
		{
			ErrorEntries = new List<ErrorData>();
		}
		public TopNErrorItem(int cnt, int errorCode, string errorText)
		{
			ErrorEntries	= new List<ErrorData>();
			Cnt				= cnt;
			ErrorCode		= errorCode;
			TargetErrorCode = true;
			ErrorText		= errorText;
		}
		public TopNErrorItem(int cnt, string groupBy)
		{
			ErrorEntries	= new List<ErrorData>();
			Cnt				= cnt;
			GroupBy			= groupBy;
			TargetErrorCode = false;
		}
	}

	/// <summary>
	/// An aggregated error: its count, code, message and key, plus the measurements it occurred in.
	/// </summary>
	public class ErrorGroupData
	{
		public int Id					{ get; set; }			// Index of List<Measurement>

		public int Cnt					{ get; set; }
		public int ErrorCode			{ get; set; }
		public string RejectMessage		{ get; set; }
		public Quinter Quinter			{ get; set; }
		public List<MeasurementInfo> MInfo {get; set;}     // Referenz auf jeweiligeses Measurement
		public ErrorGroupData()
		{
			MInfo = new List<Models.ResultDatabase.MeasurementInfo>();
		}
		public ErrorGroupData(int id, int cnt, int errorCode, string rejectMessage, Quinter quinter)
		{
			MInfo = new List<Models.ResultDatabase.MeasurementInfo>();
			Id = id;
			Cnt = cnt;
			ErrorCode = errorCode;
			RejectMessage = rejectMessage;
			Quinter = quinter;
		}
	}

	/// <summary>
	/// A single error occurrence. Neither constructor sets MInfo, so it must be assigned before
	/// Contains is called with "Type" or "TestBench".
	/// </summary>
	public class ErrorData
	{
		public MeasurementInfo MInfo	{ get; set; }
		public int FkIdent			{ get; set; }
		public int Nr				{ get; set; }
		public int ErrorCode		{ get; set; }
		public string RejectMessage	{ get; set; }
		public Quinter Quinter		{ get; set; }
		public float Value			{ get; set; }
		public float Limit			{ get; set; }
		public float Position		{ get; set; }
		public string Unit			{ get; set; }
		public ErrorData()
		{ }	// default constructor for JSON-Deserialization
		public ErrorData(int fkIdent, int nr, int errorCode, Quinter quinter, float value,
			float limit, float position, string unit)
		{
			FkIdent			= fkIdent;
			Nr				= nr;
			ErrorCode		= errorCode;
			Quinter			= quinter;
			Value			= value;
			Limit			= limit;
			Position		= position;
			Unit			= unit;
		}
		/// <summary>
		/// Exact, case-sensitive comparison of one field chosen by clavis. Type and TestBench are
		/// read from MInfo and the other keys from Quinter; an unknown key returns false.
		/// </summary>
		public bool Contains(string clavis, string name)
		{
			bool bFound = false;
			switch (clavis)
			{
				case "Type":
					if (MInfo.Type == name) bFound = true;
					break;
				case "TestBench":
					if (MInfo.TestBench == name) bFound = true;
					break;
				case "Instrument":
					if (Quinter.Instrument == name) bFound = true;
					break;
				case "Parameter":
					if (Quinter.Parameter == name) bFound = true;
					break;
				case "Mode":
					if (Quinter.Mode == name) bFound = true;
					break;
				case "Location":
					if (Quinter.Location == name) bFound = true;
					break;
				case "Instance":
					if (Quinter.Instance == name) bFound = true;
					break;
			}
			return bFound;
		}
	}
}
