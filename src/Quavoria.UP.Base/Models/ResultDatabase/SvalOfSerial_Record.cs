/*
 * Holds one test result of a serial: time, bench, error code and text, result text and index, unit
 * age, and value, limit and unit as text.
 */
using System;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SvalOfSerial_Record
	{
		public int Index { get; set; }
		public string Time { get; set; }
        public string Bench { get; set; }
        public string ErrorText { get; set; }
        public int ErrorCode { get; set; }
        public string Result { get; set; }
		public int ResultIdx { get; set; }
		public string AgeOfUnit { get; set; }
		public string Value { get; set; }
		public string Limit { get; set; }
		public string Unit { get; set; }
		/// <summary>
		/// errorCode comes before errorText here, the reverse of the property order.
		/// </summary>
		public SvalOfSerial_Record ( int index, string time, string bench, int errorCode, string errorText, string result,int resultIdx, string ageOfUnit, string value, string limit, string unit )
		{
			Index = index;
			Time = time;
			Bench = bench;
			ErrorCode = errorCode;
			ErrorText = errorText;
			Result = result;
			ResultIdx = resultIdx;
			AgeOfUnit = ageOfUnit;
			Value = value;
			Limit = limit;
			Unit = unit;
		}
	}
}
