/*
 * Holds one summary row of a value series and renders it as semicolon-separated text. The row
 * carries count, max, min, mean, standard deviation, the AverPlus, AverMinus and AverLimit values,
 * and link arguments. GetPropertyNames gives the header and GetFormattedText the values, both by
 * filtering the reflected public properties through IncludedProperties.
 */
using Quavoria.UP.Base.LangResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SvalStatisticAverage_Record
	{
		public string Descriptor { get; set; }
		public int Count { get; set; }
		public double Max { get; set; }
		public double Min { get; set; }
		public double Aver { get; set; }
		public double StdDev { get; set; }
		public double AverPlus { get; set; }
		public double AverMinus { get; set; }
		public double AverLimit { get; set; }
		public string HyperLinkArguments { get; set; }
		public int Index { get; set; }

		#region List of properties that should be copied to the clipboard
		/// <summary>
		/// Index and HyperLinkArguments are left out of the export.
		/// </summary>
		private static List<string> IncludedProperties = new List<string>()
		{
			nameof(Descriptor),
			nameof(Count),
			nameof(Max),
			nameof(Min),
			nameof(Aver),
			nameof(StdDev),
			nameof(StdDev),
			nameof(AverPlus),
			nameof(AverMinus),
			nameof(AverLimit),
		};
		#endregion

		#region Public methods
		#region GetPropertyNames
		public static string GetPropertyNames()
		{
			try
			{
				// Names appear in reflection order, not list order; any exception is returned as
				// message text in place of the header.
				return string.Join(";", typeof(SvalStatisticAverage_Record).GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.Name?.ToString()));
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
				// Null values become empty fields, because string.Join treats null as empty.
				return string.Join(";", GetType().GetProperties().Where(i => IncludedProperties.Contains(i.Name)).Select(i => i.GetValue(this)?.ToString()));
			}
			catch(Exception ex)
			{
				return "Data could not be copied to the clipboard: " + ex.Message;
			}
		}
		#endregion
		#endregion
		#region Construction
		public SvalStatisticAverage_Record ( string descriptor, int count, double max, double min, double aver, double stdDev, double averPlus, double averMinus, double averLimit, string hyperLinkArguments )
		{
			// Wraps the descriptor in brackets, so "A" becomes "[A]".
			Descriptor = "[" + descriptor + "]";
			Count = count;
			Max = max;
			Min = min;
			Aver = aver;
			StdDev = stdDev;
			AverPlus = averPlus;
			AverMinus = averMinus;
			AverLimit = averLimit;
			HyperLinkArguments = hyperLinkArguments;
		}
		#endregion
	}
}
