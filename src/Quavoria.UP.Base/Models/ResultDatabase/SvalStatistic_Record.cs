/*
 * Holds one point of a value series with its time, serial and descriptors. ValOrLim tags whether
 * the point is a measured value, a limit or another derived sequence. SvalStatDistributionOds
 * reads the value, limit and extra-limit codes and the localized limit descriptor. The record also
 * exports selected properties as semicolon-separated text.
 */
using Quavoria.UP.Base.LangResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SvalStatistic_Record
	{
		#region Construction
		public SvalStatistic_Record(int index, DateTime time, string valueDescriptor, int valOrLim, string valOrLimDescriptor, string serial, double value, bool isTimeOfSerial, int ordinal = 0)
		{
			Index = index;
			Time = time;
			// Value is narrowed to float before it is stored as double.
			Value = (float)value;
			ValOrLim = valOrLim;
			ValOrLimDescriptor = valOrLimDescriptor;
			Serial = serial;
			ValueDescriptor = valueDescriptor;
			IsTimeOfSerial = isTimeOfSerial;
			Ordinal = ordinal;
		}
		#endregion
		#region Properties
		public int Index { get; set; }
		public DateTime Time { get; set; }
        /// <summary>
        /// ProductionTime, ValOrLimIndex, TypeBt and Bench are not set by the constructor and stay
        /// null or 0 until assigned.
        /// </summary>
        public string ProductionTime { get; set; }
		public string ValueDescriptor { get; set; }
		public int ValOrLim { get; set; }
		public int ValOrLimIndex { get; set; }
		public string ValOrLimDescriptor { get; set; }
		public string Serial { get; set; }
		public double Value { get; set; }
        public string TypeBt { get; set; }
        public string Bench { get; set; }
        public bool IsTimeOfSerial { get; set; }
        public int Ordinal { get; set; }
		#region Constants
		/// <summary>
		/// Codes for ValOrLim; DataSeriesStatistics and GetDistribution skip records with any code
		/// they do not handle.
		/// </summary>
		public const int ValSequence = 0;
		public const int LimSequence = 1;
		public const int ExtralimSequence = 2;
		public const int FastAverageSequence = 3;
		public const int SlowAverageSequence = 4;
		public const int ReColorValueSequence = 5;
		#endregion
		#endregion
		#region <Private>
		#region Public methods Copy to ClipBoard
		#region GetPropertyNames
		public static string GetPropertyNames()
		{
			try
			{
				// Builds the header in reflection order; an exception returns its message instead.
				return string.Join(";", typeof(SvalStatistic_Record).GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.Name?.ToString()));
			}
			catch(Exception ex)
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}
		#endregion
		#region GetFormattedText
		public string GetFormattedText()
		{
			try
			{
				// Writes each included value via ToString, with null giving an empty field.
				return string.Join(";", GetType().GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.GetValue(this)?.ToString()));
			}
			catch(Exception ex)
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}
		#endregion
		#endregion
		#region List of properties that should be copied to the clipboard
		/// <summary>
		/// The export takes only index, time, both descriptors, serial and value.
		/// </summary>
		private static List<string> IncludedProperties = new List<string>()
		{
			nameof(Index),
			nameof(Time),
			nameof(ValueDescriptor),
			nameof(ValOrLimDescriptor),
			nameof(Serial),
			nameof(Value),
		};
		#endregion
		#endregion
	}
}
