/*
 * Carries one single-value result row, with an int index and every other field, including value,
 * limit and average, already as text.
 */
using System;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SValue_Record
	{
		public int Index { get; set; }
		public string Mode { get; set; }
		public string Location { get; set; }
		public string Instrument { get; set; }
		public string IpParam { get; set; }
		public string Channel { get; set; }
		public string Position { get; set; }
		public string Value { get; set; }
		public string Limit { get; set; }
		public string Average { get; set; }
		public string Unit { get; set; }
		/// <summary>
		/// Takes location before instrument, unlike the property order, so positional callers must
		/// follow the parameter list.
		/// </summary>
		public SValue_Record ( int index, string mode, string location, string instrument, string ipParam, string channel, string position, string value, string limit, string average, string unit )
		{
			Index = index;
			Mode = mode;
			Instrument = instrument;
			Location = location;
			IpParam = ipParam;
			Channel = channel;
			Position = position;
			Value = value;
			Limit = limit;
			Average = average;
			Unit = unit;
		}
	}
}
