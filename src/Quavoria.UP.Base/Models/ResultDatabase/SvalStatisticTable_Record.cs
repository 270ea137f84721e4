/*
 * Holds one row of a single-value table: a measured value with its limit, serial, type, bench and
 * result. It exports the row as semicolon-separated text by filtering reflected properties through
 * IncludedProperties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SvalStatisticTable_Record
	{
		/// <summary>
		/// PkIdent, ResultIdx and IsTimeOfSerial are kept on the record but not exported.
		/// </summary>
		private static List<string> IncludedProperties = new List<string>()
		{
			nameof(Index),
			nameof(Time),
			nameof(Value),
			nameof(Limit),
			nameof(Serial),
			nameof(ProductionTime),
			nameof(ValueDescriptor),
			nameof(Type),
			nameof(BaseType),
			nameof(Bench),
			nameof(Result)
		};

		public int PkIdent { get; set; }
		public int Index { get; set; }
		public DateTime Time { get; set; }
		public string ValueDescriptor { get; set; }
		public string Serial { get; set; }
        public string ProductionTime { get; set; }
		public double Value { get; set; }
		public double Limit { get; set; }
		public string Type { get; set; }
		public string BaseType { get; set; }
		public string Bench { get; set; }
		public string Result { get; set; }
		public int ResultIdx { get; set; }
		public bool IsTimeOfSerial { get; set; }

		public static string GetPropertyNames()
		{
			try
			{
				// Column names come in reflection order, and on an exception the message replaces
				// the header.
				return string.Join(";", typeof(SvalStatisticTable_Record).GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.Name?.ToString()));
			}
			catch(Exception ex)
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}
		public string GetFormattedText()
		{
			try
			{
				// Time is written with DateTime.ToString, so its format follows the current
				// culture, and null strings give empty fields.
				return string.Join(";", GetType().GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.GetValue(this)?.ToString()));
			}
			catch(Exception ex)
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}

		public SvalStatisticTable_Record(int pkIdent, int index, DateTime time, string valueDescriptor, string serial,
			string productionTime, double value, double limit, string type, string baseType, string bench, string result, int resultIdx,  bool isTimeOfSerial)
		{
			PkIdent = pkIdent;
			Index = index;
			Time = time;
			// Value and Limit pass through float, so the stored doubles carry only float
			// precision: 0.1 becomes 0.100000001490116.
			Value = (float)value;
			Limit = (float)limit;
			Serial = serial;
			ProductionTime = productionTime;
			ValueDescriptor = valueDescriptor;
			Type = type;
			BaseType = baseType;
			Bench = bench;
			Result = result;
			ResultIdx = resultIdx;
			IsTimeOfSerial = isTimeOfSerial;
		}
	}
}
