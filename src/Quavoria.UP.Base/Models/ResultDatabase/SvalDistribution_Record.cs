/*
 * One histogram bin as built by SvalStatDistributionOds.GetDistribution: X is the bin position and
 * the other values are percentages. A hidden series holds −0.1, and LimValue is 100 only on the
 * limit bin.
 */
namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SvalDistribution_Record
	{
		public float X { get; set; }
		public string DisOrSumDescriptor { get; set; }
		public double Value { get; set; }
		public double SumValue { get; set; }
		public double PhiValue { get; set; }
		public double LimValue { get; set; }
		public SvalDistribution_Record ( float x, double value, double sumValue, double phiValue, double limValue )
		{
			X = x;
			Value = value;
			SumValue = sumValue;
			PhiValue = phiValue;
			LimValue = limValue;
		}
	}
}
