/*
 * Smooths a stream of float samples: up to the time constant the samples are averaged with equal
 * weight, and after that each new sample enters with the fixed weight 1 − exp(−1/timeConstant).
 * NextAverage advances a sample count and has NextFactor set m_alpha, the weight of the old
 * average, and m_a = 1 − m_alpha, the weight of the new sample. FirstAverRunin feeds values
 * through the same path during run-in.
 */
using System;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
	public class Averager
	{
		/// <summary>
		/// Alternative factor: it uses the exponential weight once count/timeConstant exceeds 45
		/// and the running mean for time constants of 10000 or more. Otherwise it blends
		/// exp(−1/timeConstant) with exp(−count/timeConstant).
		/// </summary>
		protected void NextFactorQuavoriaCpp ( )
		{
			double expTimeConstant = Math.Exp ( -1.0 / m_timeConstant );
			double exponent = m_cnt / m_timeConstant;
			double f = 1.0;
			if ( exponent > EQUILBOUND )
			{
				f = expTimeConstant;
			}
			else
			{
				if( m_timeConstant >= INFINITY )
				{
					f = ( m_cnt - 1.0 ) / m_cnt;
				}
				else
				{
					double expExponent = Math.Exp ( -exponent );
					f = 1.0 / ( 1.0 + ( 1.0 - expTimeConstant ) / (expTimeConstant - expExponent));
				}			
			}
			this.m_alpha = (float)f;
			this.m_a = (float)( 1.0 - f );
		}
		/// <summary>
		/// For a count n at or below the time constant, alpha is (n−1)/n: n=1 gives 0, so the
		/// sample replaces the average, and n=2 gives 0.5. Above the time constant alpha is
		/// exp(−1/timeConstant), about 0.980 for 50.
		/// </summary>
		protected void NextFactor ( )
		{
			double expTimeConstant = Math.Exp ( -1.0 / m_timeConstant );
			double exponent = m_cnt / m_timeConstant;
			double f = 1.0;
			if ( m_cnt > m_timeConstant )
			{
				f = expTimeConstant;
			}
			else
			{
				f = ( m_cnt - 1.0 ) / m_cnt;
			}
			
			this.m_alpha = (float)f;
			this.m_a = (float)( 1.0 - f );
		}
		public Averager ( float timeConstant )
		{
			this.Init ( timeConstant );
		}
		/// <summary>
		/// The run-in length is the time constant truncated to int, and the starting weights
		/// already hold the exponential value.
		/// </summary>
		protected void Init ( float timeConstant )
		{
			m_aver = 0.0f;
			m_cnt = 0L;
			NrRunin = (int)timeConstant;
			m_timeConstant = timeConstant;
			m_expTimeConstant = (float)Math.Exp ( -1.0 / m_timeConstant );
			m_alpha = m_expTimeConstant;
			m_a = 1.0f - m_alpha;
		}
		/// <summary>
		/// Returns false once the count exceeds NrRunin; the very first value becomes the average
		/// directly, without weighting.
		/// </summary>
		public bool FirstAverRunin ( float value )
		{
			if ( m_cnt > NrRunin )
			{
				return false;
			}
			else
			{
				if ( m_cnt == 0 )
				{
					m_aver = value;
					++ m_cnt;
				}
				else
				{
					NextAverage ( value );
				}
				return true;
			}
		}
		public float Alpha { get => m_alpha ; }
		/// <summary>
		/// The count stops growing once it passes the time constant, so after run-in the weights
		/// are no longer recomputed.
		/// </summary>
		public float NextAverage ( float x )
		{
			if (m_cnt <= m_timeConstant)
			{
				m_cnt++;
				NextFactor();
			}
			m_aver = m_alpha * m_aver + m_a * x;
			return m_aver;
		}
		public int NrRunin { get; set; }
		private const int INFINITY = 10000;
		private const int EQUILBOUND = 45;
		private float m_aver;
		private long m_cnt;
		private float m_a = 0;
		private float m_alpha = 0;
		private float m_timeConstant;
		private float m_expTimeConstant;
	}
}
