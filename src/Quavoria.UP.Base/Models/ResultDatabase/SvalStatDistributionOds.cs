/*
 * Turns a series of SvalStatistic_Record points into histogram rows: value percentage per bin,
 * cumulative percentage, a fitted DistributionModel curve and a limit marker. GetDistribution
 * finds value and limit ranges with DataSeriesStatistics and picks bin width and start with
 * AxisInterval and AxisStart. It then seeds the model with the first averageTC values, and finally
 * bins every value and feeds it to the model. The constructor fixes which curves are shown, and a
 * hidden curve gets −0.1. m_nrBins is overwritten by each GetDistribution call, so a later call on
 * the same instance starts from the recomputed bin count.
 */
using Quavoria.UP.Base.LangResources;
using System;
using System.Collections.Generic;
using System.Linq;
using static Quavoria.UP.Base.Models.ResultDatabase.DistributionModel;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class SvalStatDistributionOds
	{
		protected enum eGroupBy : int
		{
			None = 0,
			Bench = 1,
			Type = 2,
			Mode = 3
		}

		#region members
		/// <summary>
		/// Holds the requested tick count from construction, which GetDistribution replaces with
		/// the real bin count.
		/// </summary>
		private int m_nrBins;
		/// <summary>
		/// Number of leading values used to seed the model, also passed to DistributionModel as an
		/// int.
		/// </summary>
		private float m_averageTC ;
		private DistributionModel.eDistributionType m_distributionType;
		private DistributionModel.eAxisType m_axisType;

		private bool m_showDisValue;
		private bool m_showDisModel;
		private bool m_showCDF;
		private bool m_showDisLimit;
		private bool m_showExtraLimit;
		/// <summary>
		/// Used as the limit position only when the limit series is hidden and the extra limit is
		/// shown.
		/// </summary>
		private double m_extraLimitValue;
		#endregion

		#region members
		public SvalStatDistributionOds ( int nrBins, bool showDisValue = true, bool showDisModel = true, bool showCDF = true, bool showDisLimit = true, bool showExtraLimit = false, double extraLimitValue = 100, float averageTC = 50, DistributionModel.eAxisType axisType = DistributionModel.eAxisType.Normal ,DistributionModel.eDistributionType distributionType = DistributionModel.eDistributionType.Normal )
		{
			m_axisType = axisType;
			m_distributionType = distributionType;
			m_averageTC = averageTC;
			this.m_nrBins = nrBins;
			this.m_showDisValue = showDisValue;
			this.m_showDisModel = showDisModel;
			this.m_showCDF = showCDF;
			this.m_showDisLimit = showDisLimit;
			this.m_showExtraLimit = showExtraLimit;
			this.m_extraLimitValue = extraLimitValue;
		}
		#endregion
		#region public functions
		/// <summary>
		/// Rounds range·1.05/nrTicks to 1, 2, 2.5, 5 or 10 times a power of ten. For 0…10 with 10
		/// ticks, 10.5/10 = 1.05 has mantissa below 1.5 and gives step 1; for 0…37, 3.885 gives
		/// 2.5. A reversed range keeps its negative sign. A range below 0.00001 returns 0.00001
		/// with that sign, and an equal max and min count as negative.
		/// </summary>
		public double AxisInterval ( double maxVal, double minVal, double nrTicks )
		{
			double range = maxVal - minVal;
			range *= 1.05;
			double magnitude = Math.Abs ( range );
			double sign = ( range > 0.0 ) ? 1.0 : -1.0;
			double mantissa;
			
			if ( Math.Abs ( magnitude ) < 0.00001 )
			{
				return 0.00001 * sign;
			}

			magnitude /= nrTicks;
			int exponent = (int)Math.Floor ( Math.Log10 ( magnitude ) );
			double step = 1.0;
			mantissa = magnitude / Math.Pow ( 10.0, exponent );
			if ( mantissa < 1.5 )
			{
				step = 1.0;
			}
			else if ( mantissa < 2.5 )
			{
				step = 2.0;
			}
			else if ( mantissa < 5.0 )
			{
				step = 2.5;
			}
			else if ( mantissa < 7.5 )
			{
				step = 5.0;
			}
			else
			{
				step = 10.0;
			}

			step *= Math.Pow ( 10.0, exponent );
			return step * sign;
		}
		/// <summary>
		/// Snaps minVal to a multiple of the step at or below it: 3.7 with step 1 gives 3.0. For a
		/// negative step the +1 after Floor keeps the result at or below minVal, so 3.7 with step
		/// −1 also gives 3.
		/// </summary>
		public double AxisStart ( double maxVal, double minVal, double nrTicks )
		{
			double interval = AxisInterval ( maxVal, minVal, nrTicks );
			double start;
			if ( interval > 0.0 )
			{
				start = Math.Floor ( minVal / interval ) * interval;
			}
			else
			{
				start = (Math.Floor( minVal / interval) + 1.0) * interval;
			}
			return start;
		}
		#endregion
		#region protected methods
		/// <summary>
		/// Splits records by ValOrLim into value and limit ranges and skips other codes. A range
		/// with no records stays at float.MaxValue / float.MinValue, so with no limits the data
		/// range wins the comparisons in GetDistribution.
		/// </summary>
		protected void DataSeriesStatistics ( List<SvalStatistic_Record> dataSeries, out double dataMin, out double dataMax, out double limMin, out double limMax )
		{
			dataMin = limMin = float.MaxValue;
			dataMax = limMax = float.MinValue;

			foreach(var item in dataSeries)
			{
				switch(item.ValOrLim)
				{
					case SvalStatistic_Record.ValSequence:
						dataMin = dataMin > item.Value ? item.Value : dataMin;
						dataMax = dataMax < item.Value ? item.Value : dataMax;
						break;
					case SvalStatistic_Record.LimSequence:
						limMin = limMin > item.Value ? item.Value : limMin;
						limMax = limMax < item.Value ? item.Value : limMax;
						break;
				}
			}
			}
		#endregion

		/// <summary>
		/// Calculates value distribution and distribution model for the value series in timeDataSeries.
		/// </summary>
		/// <param name="timeDataSeries">Data point series from which the distribution and the distribution model are calculated.</param>
		/// <returns></returns>
		public List<SvalDistribution_Record> GetDistribution(List<SvalStatistic_Record> timeDataSeries)
		{
			List<SvalDistribution_Record> res = new List<SvalDistribution_Record>();
			// An empty input returns an empty list before any model is built.
			if ( timeDataSeries.Count == 0 )
			{
				return res;
			}

			DataSeriesStatistics(timeDataSeries, out double dataMin, out double dataMax, out double limMin, out double limMax);

			// Create distribution model
			DistributionModel distributionModel = new DistributionModel(m_distributionType, m_axisType, (int)m_averageTC);

			// Determine interval in x axis
			double xMin;
			double xMax;
			// With the limit shown, the axis spans values and limits together, so the marker bin
			// exists.
			if(m_showDisLimit)
			{
				if(dataMin < limMin)
				{
					xMin = dataMin;
				}
				else
				{
					xMin = limMin;
				}
				if(dataMax > limMax)
				{
					xMax = dataMax;
				}
				else
				{
					xMax = limMax;
				}
			}
			else
			{
				xMin = dataMin;
				xMax = dataMax;
			}

			// Calculate diagram range etc.
			double s = AxisInterval(xMax, xMin, m_nrBins);
			double t = AxisStart(xMax, xMin, m_nrBins);
			// The bin count covers the start to xMax plus one spare: 0…10 with step 1 and start 0
			// gives 10 + 2 = 12 bins. The spare keeps rounded top values inside the array.
			m_nrBins = (int)Math.Floor((xMax - t) / s) + 2;

			// Initialize value distribution
			float[] nX = new float[m_nrBins];
			for(int i = 1; i < m_nrBins; i++)
			{
				nX[i] = 0.0f;
			}
			float iTotalCount = 0.0f;

			// Needed for lim and extralimit line
			double itemValueLimMin = Double.PositiveInfinity;
			double itemValueLimMax = Double.NegativeInfinity;

			// Seeds the model with exactly the first m_averageTC value records; with 50, the 51st
			// drives the counter to −1 and ends the loop. Limit records are not counted.
			int average = (int)m_averageTC;
			// Calculate distribution models seeding values
			foreach(var item in timeDataSeries)
			{
				if(item.ValOrLim == SvalStatistic_Record.ValSequence)
				{
					// Break calculation of distribution model seeding values after m_averageTC values.
					average--;
					if(average < 0)
						break;
					distributionModel.RuninValue(item.Value);
				}
			}

			// Calculate distributions and models
			foreach(var item in timeDataSeries)
			{
				// Tracks the limit range separately from DataSeriesStatistics; only the maximum is
				// used below.
				if(item.ValOrLim == SvalStatistic_Record.LimSequence)
				{
					itemValueLimMin = itemValueLimMin > item.Value ? item.Value : itemValueLimMin;
					itemValueLimMax = itemValueLimMax < item.Value ? item.Value : itemValueLimMax;
				}
				else if(item.ValOrLim == SvalStatistic_Record.ExtralimSequence)
				{
					var itemValueExtraLim = item.Value;
				}
				else if(item.ValOrLim == SvalStatistic_Record.ValSequence)
				{
					// Value sequence.
					double iItemValue = item.Value;

					// Calculate model
					distributionModel.AddValue(iItemValue);

					// Calculate distribution
					int iClass = (int)Math.Truncate((iItemValue - t +0.5*s) / s);
					// The index rounds to the nearest bin, because bins are centred on t + i·s:
					// with t 0 and s 1, 3.4 goes to bin 3 and 3.6 to bin 4.
					nX[iClass]++;
					iTotalCount++;
				}
			}

			// Calculate final distribution
			if(!m_showDisLimit && m_showExtraLimit)
			{
				// With only the extra limit shown, its configured value takes the place of the
				// recorded limit maximum.
				itemValueLimMax = m_extraLimitValue;
			}

			// Turns bin counts into percentages of all binned values.
			float totalMeasurementsInv = 100.0f / iTotalCount;

			distributionModel.CalculateDistributionParameters();
			double sumSum = 0;
			bool bLimitReached = false;
			double limValue = -0.1;

			// Function Phi() can only be evaluated after distribution parameters are calculated, so do it here.
			double phiSum = 0.0; // Need phi sum for normalizing distribution model
			// Samples Phi at t + i·s for i from 0 to m_nrBins, one point more than the output
			// rows, so the curve can be scaled until those samples sum to 100.
			for(int i = 0; i < m_nrBins + 1; i++)
			{
				double X = t + i * s;
				phiSum += distributionModel.Phi(X);
			}

			double distSumInv = 100.0 / iTotalCount;
			double phiSumInv = 100.0 / phiSum;
			double noValue = -0.1;
			for(int i = 0; i < m_nrBins; i++)
			{
				float distValue = nX[i];
				sumSum += distValue;

				double x = t + i * s;
				// Only the first bin whose position reaches the limit maximum gets 100, because
				// limValue is reset to −0.1 after each row. With no limit records the maximum
				// stays negative infinity, and bin 0 takes the marker.
				if(x >= itemValueLimMax && !bLimitReached)
				{
					limValue = 100;
					bLimitReached = true;
				}
				// Avoid adding unnecessary series
				if(!m_showDisLimit && !m_showExtraLimit) 
				{
					limValue = noValue;
				}

				double distributionValue = totalMeasurementsInv * distValue;
				if(!m_showDisValue)
				{
					distributionValue = noValue;
				}

				// Running percentage of binned values, reaching 100 at the last bin.
				double cumulativeValue = distSumInv * sumSum;
				if(!m_showCDF)
				{
					cumulativeValue = noValue;
				}

				double modelValue = phiSumInv * distributionModel.Phi(x);
				if(!m_showDisModel)
				{
					modelValue = noValue;
				}

				SvalDistribution_Record rec =
				new SvalDistribution_Record((float)x, distributionValue, cumulativeValue, modelValue, limValue);
				res.Add(rec);
				limValue = noValue;
			}


			// Place the limit record at the original limit value.
			if(res.Any(i => i.LimValue == 100))
			{
				float limitValue = 0;
				// The last record carrying the localized Limit descriptor supplies the exact
				// limit. The marker row's X moves there only when that value is positive;
				// otherwise it keeps its bin position.
				if(timeDataSeries.Any(i => i.ValOrLimDescriptor == LangResource.SingleValueStatistics_Limit))
				{
					limitValue = (float)timeDataSeries.Where(i => i.ValOrLimDescriptor == LangResource.SingleValueStatistics_Limit).Last().Value;
				}
				
				if(limitValue>0)
				{
					res.Where(i => i.LimValue == 100).First().X = limitValue;
				}
			}

			return res;
		}
	}
}
