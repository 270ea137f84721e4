/*
 * Fits a normal-shaped model to a stream of measured values and evaluates it at a point. AddValue
 * maps each value onto the configured axis and adds it to running power sums. It also compares the
 * value with a running average kept by an Averager, which splits squared deviations into
 * below-average and above-average sums. CalculateDistributionParameters turns these sums into a
 * mean and three kinds of spread. Phi runs that step on first use, maps its argument the same way
 * and returns the standard normal density at the argument standardized with the spread the
 * distribution type selects.
 */
using System;

namespace Quavoria.UP.Base.Models.ResultDatabase
{
public class DistributionModel
{
    #region Distribution Model Types

    public enum eDistributionType
    {
        Normal, HalfNormal, HighPassNormal
    }

    public enum eAxisType
    {
        Normal, Log, Sqr
    }

    #endregion

    #region Calculated Distribution Moments

    /// <summary>
    /// Only decides which spread Phi uses; AddValue builds the sums for all three spreads whatever
    /// the type.
    /// </summary>
    private eDistributionType m_distributionType;
    private eAxisType m_axisType;
    /// <summary>
    /// Holds a running sum while values are added and becomes a mean only when
    /// CalculateDistributionParameters divides it by m_nrMeasurements; the power sums below follow
    /// the same sum-then-mean cycle.
    /// </summary>
    double m_average;
    double m_averageSquares;
    double m_average3Pow;
    double m_average4Pow;
    public double m_sigma;
    double m_skewness;
    double m_kurtosis;

    //Sigmas for below and above average distributions
    double m_averageVarianceAboveAver;
    /// <summary>
    /// Sums of squared deviations from the running average, split by side; each becomes a mean when
    /// divided by its own counter m_nrmBelow or m_nrmAbove, while the high-pass sum is divided by
    /// the total count.
    /// </summary>
    double m_averageVarianceBelowAver;
    double m_averageVarianceHighPass;
    double m_sigmaAboveAver, m_sigmaBelowAver, m_sigmaHp;
    int m_nrmAbove, m_nrmBelow;

    #endregion

    private Averager m_averager;
    private int m_averageTC;
 
    public int m_nrMeasurements;
    /// <summary>
    /// Never reset once set, so values added after the first Phi call do not change the parameters
    /// Phi uses.
    /// </summary>
    private bool m_distributionCalculated = false;

    private double m_factor;

    #region Constructor

    public DistributionModel(eDistributionType distributionType, eAxisType axisType, int averageTC)
    {
        m_distributionType = distributionType;
        m_axisType = axisType;
        m_average = 0;
        m_averageSquares = 0;
        m_average3Pow = 0;
        m_average4Pow = 0;
        m_sigma = 0;
        m_distributionCalculated = false;
        m_nrMeasurements = 0;
        m_factor = 0.2;

        m_averageTC = averageTC;
        // The averager's running value is the reference that AddValue uses to sort each value into
        // the below or above sums.
        m_averager = new Averager(m_averageTC);
        m_nrmAbove = m_nrmBelow = 0;
        m_averageVarianceBelowAver = 0;
        m_averageVarianceBelowAver = 0;
        m_averageVarianceHighPass = 0;
    }

    #endregion

    #region Calculations 

    /// <summary>
    /// Passes a value to the averager's run-in path only; no sum or counter changes, so run-in
    /// values never count as measurements.
    /// </summary>
    public void RuninValue(double y)
    {
        m_averager.FirstAverRunin((float)y);
    }

    public void AddValue(double y)
    {
        if (m_axisType == eAxisType.Log)
        {
            // The clamp keeps zero or negative input away from Math.Log, e.g. y = 0 becomes 1e-10
            // and maps to 0.2 · ln(1e-10) ≈ -4.6.
            if (y < 1.0e-10)
                y = 1.0e-10;
            y = m_factor * Math.Log(y);
        }

        if (m_axisType == eAxisType.Sqr)
        {
            // Same clamp for the square-root axis, so a negative input yields about 1e-5 instead
            // of NaN.
            if (y < 1.0e-10)
                y = 1.0e-10;
            y = Math.Sqrt(y);
        }

        m_average += y;

        // The running average is fed the transformed value, so all deviations are measured in axis
        // units, not raw units.
        float aver = m_averager.NextAverage((float)y);
        float variance = (float)y - aver;
        variance *= variance;
        m_averageVarianceHighPass += variance;
        // A value equal to the running average counts as above, so m_nrmBelow + m_nrmAbove always
        // equals m_nrMeasurements.
        if (y < aver)
        {
            m_averageVarianceBelowAver += variance;
            m_nrmBelow++;
        }
        else
        {
            m_averageVarianceAboveAver += variance;
            m_nrmAbove++;
        }

        // y is reused and overwritten by repeated squaring, so the transformed value itself is not
        // available after this point.
        y = y * y;
        m_averageSquares += y;
        y *= y;
        m_average3Pow += y;
        y *= y;
        m_average4Pow += y;

        m_nrMeasurements++;
    }

    /// <summary>
    /// Divides the sums in place, so it must run once, after all AddValue calls. With no values, or
    /// none on one side, the division is 0 / 0 and the affected means and sigmas become NaN.
    /// </summary>
    public void CalculateDistributionParameters()
    {
        m_average /= (double)m_nrMeasurements;
        m_averageSquares /= (double)m_nrMeasurements;
        m_average3Pow /= (double)m_nrMeasurements;
        m_average4Pow /= (double)m_nrMeasurements;

        m_averageVarianceBelowAver /= (double)m_nrmBelow;
        m_averageVarianceAboveAver /= (double)m_nrmAbove;
        m_averageVarianceHighPass /= (double)m_nrMeasurements;

        // Subtracting the squared mean turns the mean of squares into a variance, e.g. values 1
        // and 3 give 5 - 4 = 1, so m_sigma is 1.
        m_averageSquares -= m_average * m_average;
        m_average3Pow -= m_average * m_average * m_average;
        m_average4Pow -= m_average * m_average * m_average * m_average;

        m_sigma = Math.Sqrt(m_averageSquares);
        m_skewness = m_average3Pow / (m_sigma * m_sigma * m_sigma);
        m_kurtosis = m_average4Pow / (m_averageSquares * m_averageSquares);

        m_distributionCalculated = true;

        m_sigmaBelowAver = Math.Sqrt(m_averageVarianceBelowAver);
        m_sigmaAboveAver = Math.Sqrt(m_averageVarianceAboveAver);
        m_sigmaHp = Math.Sqrt(m_averageVarianceHighPass);
    }

    public double Phi(double x)
    {
        // Parameters are calculated lazily on the first call.
        if (!m_distributionCalculated)
        {
            CalculateDistributionParameters();
        }

        // On a log axis x is mapped with the same 0.2 * ln(x) that AddValue applies.
        if (m_axisType == eAxisType.Log)
        {
            if (x < 1.0e-10)
                x = 1.0e-10;
            x = m_factor * Math.Log(x);
        }
        else if (m_axisType == eAxisType.Sqr)
        {
            if (x < 1.0e-10)
                x = 1.0e-10;
            x = Math.Sqrt(x);
        }

        double phi;

        // HalfNormal uses the lower-side spread at or below the mean and the upper-side spread
        // above it, so the curve can be lopsided.
        if (m_distributionType == eDistributionType.HalfNormal)
        {
            if (x <= m_average)
            {
                phi = PhiNorm(x, m_average, m_sigmaBelowAver);
            }
            else
            {
                phi = PhiNorm(x, m_average, m_sigmaAboveAver);
            }
        }
        else if (m_distributionType == eDistributionType.HighPassNormal)
        {
            phi = PhiNorm(x, m_average, m_sigmaHp);
        }
        else
        {
            phi = PhiNorm(x, m_average, m_sigma);
        }

        return phi;
    }

    /// <summary>
    /// Example: x = 12, mean 10, sigma 2 gives z = 1, and NormDist(1) ≈ 0.242.
    /// </summary>
    private double PhiNorm(double x, double aver, double sigma)
    {
        double z = (x - aver) / sigma;
        return NormDist(z);
    }

    // Numerical approximation for the cumulative standard normal distribution (i.e. mean = 0 and standard deviation = 1).
    private double CumulativeNormDist(double x)
    {
        double a1 = 0.254829592;
        double a2 = -0.284496736;
        double a3 = 1.421413741;
        double a4 = -1.453152027;
        double a5 = 1.061405429;
        double p = 0.3275911;

        // Save the sign of x
        int sign = 1;
        if (x < 0)
            sign = -1;
        // The formula works on |x| / √2, and the sign is restored at the end through the symmetry
        // of the normal curve; e.g. x = 0 gives t = 1, y ≈ 0 and a result of 0.5.
        x = Math.Abs(x) / Math.Sqrt(2.0);

        // A&S formula 7.1.26
        double t = 1.0 / (1.0 + p * x);
        double y = 1.0 - (((((a5 * t + a4) * t) + a3) * t + a2) * t + a1) * t * Math.Exp(-x * x);

        return 0.5 * (1.0 + sign * y);
    }

    /// <summary>
    /// Returns the standard normal density 1/√(2π) · e^(−x²/2), about 0.399 at x = 0 and falling
    /// symmetrically on both sides.
    /// </summary>
    private double NormDist(double x)
    {
        double y = -(x * x) / 2.0;
        return (1.0 / Math.Sqrt(2 * Math.PI)) * Math.Exp(y);
    }
    #endregion
}
}
