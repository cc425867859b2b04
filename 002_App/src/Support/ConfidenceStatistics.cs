/*
 * Supplies confidence-interval arithmetic keyed by the four Point levels of
 * StatisticConfidenceIntervalType: tabulated and stepped Student t critical values, fixed normal
 * critical values, and a numeric inverse of the t distribution built on a rational approximation
 * of the inverse normal. ComputeStatistics and ComputeProportion turn counts and means supplied by
 * the caller into spread and interval half-widths. SampleSummary combines ComputeStatistics with
 * position-based percentiles and rank bounds. Any other level makes the critical-value lookups
 * return NaN, which then flows into every derived width. The class also maps between the statistic
 * level enum and the experiment level enum.
 */
using Dorvetec.DorvetecEnums;
using GalteZa;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Support
{
  internal class ConfidenceStatistics
  {
    /// <summary>
    /// Each table holds 30 t critical values indexed by degrees of freedom, so index k serves k + 1
    /// samples, and index 0 holds 9999.9 for a single sample; the static constructor fills all four
    /// tables.
    /// </summary>
    private static readonly double[] TCritical90;

    private static readonly double[] TCritical95;

    private static readonly double[] TCritical98;

    private static readonly double[] TCritical99;

    public const int UpperQuartilePercent = 75;

    public const int LowerQuartilePercent = 25;

    /// <summary>
    /// Returns the t value whose lower-tail probability, under a Student t distribution with the
    /// given (possibly fractional) degrees of freedom, equals probability, without using the
    /// tables. Degrees of freedom below 1 and probabilities outside the open interval (0, 1) raise
    /// SystemException.
    /// </summary>
    public static double InverseStudentT(double probability, double degreesOfFreedom)
    {
      double result;
      if (degreesOfFreedom < 1.0 || probability >= 1.0 || probability <= 0.0)
        throw new SystemException("Illegal parameters");
      bool negate;
      double twoTailed;
      // The work is done on the two-tailed upper probability, so 0.975 and 0.025 both become 0.05;
      // negate restores the sign at the end, making results below the median negative.
      if (probability > 0.5)
      {
        negate = false;
        twoTailed = 2.0 * (1.0 - probability);
      }
      else
      {
        negate = true;
        twoTailed = 2.0 * probability;
      }
      // Degrees of freedom within 1e-8 of 1 use the closed form cot(pi/2 * twoTailed): probability
      // 0.975 gives twoTailed 0.05, angle 0.0785 and 12.706, the 95% table entry for one degree of
      // freedom.
      if (degreesOfFreedom - 1.0 < 1E-08)
      {
        double angle = 1.5707963267948966 * twoTailed;
        result = Math.Cos(angle) / Math.Sin(angle);
      }
      else if (degreesOfFreedom - 2.0 < 1E-08)
      {
        // Closed form for two degrees of freedom; because the previous test only took values near
        // 1, this branch also takes every value between 1 and 2. With twoTailed 0.05 it gives
        // sqrt(2 / 0.0975 - 2) = 4.303, the 95% table entry for two degrees of freedom.
        result = Math.Sqrt(2.0 / (twoTailed * (2.0 - twoTailed)) - 2.0);
      }
      else
      {
        // Larger degrees of freedom use an approximation built from coefA = 1 / (df - 0.5) and the
        // derived coefB, coefC and coefD; power starts as an estimate from twoTailed scaled by
        // coefD.
        double coefA = 1.0 / (degreesOfFreedom - 0.5);
        double coefB = 48.0 / (coefA * coefA);
        double coefC = ((20700.0 * coefA / coefB - 98.0) * coefA - 16.0) * coefA + 96.36;
        double coefD = ((94.5 / (coefB + coefC) - 3.0) / coefB + 1.0) * Math.Sqrt(coefA * Math.PI / 2.0) * degreesOfFreedom;
        double scaled = twoTailed * coefD;
        double power = Math.Pow(scaled, 2.0 / degreesOfFreedom);
        // Above 0.05 + coefA the estimate is replaced by one driven by the normal quantile of half
        // the two-tailed probability. That argument lies in (0, 0.5], so normal is zero or
        // negative; otherwise the else branch refines power directly.
        if (power > 0.05 + coefA)
        {
          double normal = ConfidenceStatistics.InverseNormal(twoTailed * 0.5);
          double normalSquared = normal * normal;
          // Below five degrees of freedom coefC gets an extra adjustment from normal before it is
          // used.
          if (degreesOfFreedom < 5.0)
            coefC += 0.3 * (degreesOfFreedom - 4.5) * (normal + 0.6);
          double adjustedC = coefC + ((((0.05 * coefD * normal - 5.0) * normal - 7.0) * normal - 2.0) * normal + coefB);
          double correction = (((((0.4 * normalSquared + 6.3) * normalSquared + 36.0) * normalSquared + 94.5) / adjustedC - normalSquared - 3.0) / coefB + 1.0) * normal;
          double exponent = coefA * correction * correction;
          // For exponent up to 0.002 the series exponent + exponent^2 / 2 stands in for
          // exp(exponent) - 1, which would lose precision to cancellation at such small values.
          power = exponent <= 0.002 ? exponent + 0.5 * exponent * exponent : Math.Exp(exponent) - 1.0;
        }
        else
          power = ((1.0 / (((degreesOfFreedom + 6.0) / (degreesOfFreedom * power) - 0.089 * coefD - 0.822) * (degreesOfFreedom + 2.0) * 3.0) + 0.5 / (degreesOfFreedom + 4.0)) * power - 1.0) * (degreesOfFreedom + 1.0) / (degreesOfFreedom + 2.0) + 1.0 / power;
        // Both branches leave power scaled so that the t value is sqrt(df * power).
        result = Math.Sqrt(degreesOfFreedom * power);
      }
      if (negate)
        result = -result;
      return result;
    }

    /// <summary>
    /// Returns the standard normal quantile of probability from rational polynomial approximations
    /// over three regions, each evaluated by Horner's rule from the highest order down. The regions
    /// are the centre, where the probability is within 0.425 of 0.5; the tails, where
    /// sqrt(-ln(tail)) is up to 5; and the far tails beyond that.
    /// </summary>
    private static double InverseNormal(double probability)
    {
      double centralNum0 = 3.3871328727963665;
      double centralNum1 = 133.14166789178438;
      double centralNum2 = 1971.5909503065513;
      double centralNum3 = 13731.69376550946;
      double centralNum4 = 45921.95393154987;
      double centralNum5 = 67265.7709270087;
      double centralNum6 = 33430.57558358813;
      double centralNum7 = 2509.0809287301227;
      double centralDen1 = 42.31333070160091;
      double centralDen2 = 687.1870074920579;
      double centralDen3 = 5394.196021424751;
      double centralDen4 = 21213.794301586597;
      double centralDen5 = 39307.89580009271;
      double centralDen6 = 28729.085735721943;
      double centralDen7 = 5226.495278852854;
      double tailNum0 = 1.4234371107496835;
      double tailNum1 = 4.630337846156546;
      double tailNum2 = 5.769497221460691;
      double tailNum3 = 3.6478483247632045;
      double tailNum4 = 1.2704582524523684;
      double tailNum5 = 0.2417807251774506;
      double tailNum6 = 0.022723844989269184;
      double tailNum7 = 0.0007745450142783414;
      double tailDen1 = 2.053191626637759;
      double tailDen2 = 1.6763848301838038;
      double tailDen3 = 0.6897673349851;
      double tailDen4 = 0.14810397642748008;
      double tailDen5 = 0.015198666563616457;
      double tailDen6 = 0.0005475938084995345;
      double tailDen7 = 1.0507500716444169E-09;
      double farNum0 = 6.657904643501103;
      double farNum1 = 5.463784911164114;
      double farNum2 = 1.7848265399172913;
      double farNum3 = 0.29656057182850487;
      double farNum4 = 0.026532189526576124;
      double farNum5 = 0.0012426609473880784;
      double farNum6 = 2.7115555687434876E-05;
      double farNum7 = 2.0103343992922881E-07;
      double farDen1 = 0.599832206555888;
      double farDen2 = 0.1369298809227358;
      double farDen3 = 0.014875361290850615;
      double farDen4 = 0.0007868691311456133;
      double farDen5 = 1.8463183175100548E-05;
      double farDen6 = 1.421511758316446E-07;
      double farDen7 = 2.0442631033899397E-15;
      double centralSplit = 0.425;
      double tailSplit = 5.0;
      double centralConstant = 0.180625;
      double tailConstant = 1.6;
      // Offset is the distance from the median, so probability 0.5 gives offset 0 and a result of
      // 0.
      double offset = probability - 0.5;
      double result;
      if (Math.Abs(offset) < centralSplit)
      {
        // 0.180625 is 0.425 squared, so radius falls to zero at the edge of the central region.
        double radius = centralConstant - offset * offset;
        result = offset * (((((((centralNum7 * radius + centralNum6) * radius + centralNum5) * radius + centralNum4) * radius + centralNum3) * radius + centralNum2) * radius + centralNum1) * radius + centralNum0) / (((((((centralDen7 * radius + centralDen6) * radius + centralDen5) * radius + centralDen4) * radius + centralDen3) * radius + centralDen2) * radius + centralDen1) * radius + 1.0);
      }
      else
      {
        // Outside the centre the smaller tail area is used, and the sign is restored from offset
        // at the end.
        double tail = offset >= 0.0 ? 1.0 - probability : probability;
        // A tail of zero or less, as with probability 0 or 1, returns 0 rather than an infinite
        // quantile.
        if (tail <= 0.0)
        {
          result = 0.0;
        }
        else
        {
          // root grows as the tail shrinks; up to 5 the tail coefficients are used with a shift of
          // 1.6, and beyond that the far-tail coefficients with a shift of 5.
          double root = Math.Sqrt(-Math.Log(tail));
          if (root <= tailSplit)
          {
            double shifted = root - tailConstant;
            result = (((((((tailNum7 * shifted + tailNum6) * shifted + tailNum5) * shifted + tailNum4) * shifted + tailNum3) * shifted + tailNum2) * shifted + tailNum1) * shifted + tailNum0) / (((((((tailDen7 * shifted + tailDen6) * shifted + tailDen5) * shifted + tailDen4) * shifted + tailDen3) * shifted + tailDen2) * shifted + tailDen1) * shifted + 1.0);
          }
          else
          {
            double shifted = root - tailSplit;
            result = (((((((farNum7 * shifted + farNum6) * shifted + farNum5) * shifted + farNum4) * shifted + farNum3) * shifted + farNum2) * shifted + farNum1) * shifted + farNum0) / (((((((farDen7 * shifted + farDen6) * shifted + farDen5) * shifted + farDen4) * shifted + farDen3) * shifted + farDen2) * shifted + farDen1) * shifted + 1.0);
          }
          if (offset < 0.0)
            result = -result;
        }
      }
      return result;
    }

    static ConfidenceStatistics()
    {
      double[] values90 = new double[30]
      {
        9999.9,
        6.314,
        2.92,
        2.353,
        2.132,
        2.015,
        1.943,
        1.895,
        1.86,
        1.833,
        1.812,
        1.796,
        1.782,
        1.771,
        1.761,
        1.753,
        1.746,
        1.74,
        1.734,
        1.729,
        1.725,
        1.721,
        1.717,
        1.714,
        1.711,
        1.708,
        1.706,
        1.703,
        1.701,
        1.699
      };
      double[] values95 = new double[30]
      {
        9999.9,
        12.706,
        4.303,
        3.182,
        2.776,
        2.571,
        2.447,
        2.365,
        2.306,
        2.262,
        2.228,
        2.201,
        2.179,
        2.16,
        2.145,
        2.131,
        2.12,
        2.11,
        2.101,
        2.093,
        2.086,
        2.08,
        2.074,
        2.069,
        2.064,
        2.06,
        2.056,
        2.052,
        2.048,
        2.045
      };
      double[] values98 = new double[30]
      {
        9999.9,
        31.821,
        6.965,
        4.541,
        3.747,
        3.365,
        3.143,
        2.998,
        2.896,
        2.821,
        2.764,
        2.718,
        2.681,
        2.65,
        2.624,
        2.602,
        2.583,
        2.567,
        2.552,
        2.539,
        2.528,
        2.518,
        2.508,
        2.5,
        2.492,
        2.485,
        2.479,
        2.473,
        2.467,
        2.462
      };
      double[] values99 = new double[30]
      {
        9999.9,
        63.657,
        9.925,
        5.841,
        4.604,
        4.032,
        3.707,
        3.499,
        3.355,
        3.25,
        3.169,
        3.106,
        3.055,
        3.012,
        2.977,
        2.947,
        2.921,
        2.898,
        2.878,
        2.861,
        2.845,
        2.831,
        2.819,
        2.807,
        2.797,
        2.787,
        2.779,
        2.771,
        2.763,
        2.756
      };
      ConfidenceStatistics.TCritical90 = ((IEnumerable<double>) values90).ToArray<double>();
      ConfidenceStatistics.TCritical95 = ((IEnumerable<double>) values95).ToArray<double>();
      ConfidenceStatistics.TCritical98 = ((IEnumerable<double>) values98).ToArray<double>();
      ConfidenceStatistics.TCritical99 = ((IEnumerable<double>) values99).ToArray<double>();
    }

    /// <summary>
    /// Up to 30 samples the table entry at sampleCount - 1 is returned, with fractional counts
    /// truncated: 10 samples at Point95 read index 9, giving 2.262. Counts below 1 produce a
    /// negative index and throw. From 31 samples on, stepped constants take over: 45 samples at
    /// Point95 give 2.02, and 500 or more give 1.96. UserDefined, Auto and any other level give
    /// NaN.
    /// </summary>
    public static double GetTCritical(
      double sampleCount,
      StatisticConfidenceIntervalType level)
    {
      switch (level)
      {
        case StatisticConfidenceIntervalType.Point90:
          if (sampleCount < 31.0)
            return ConfidenceStatistics.TCritical90[(int) sampleCount - 1];
          return sampleCount < 41.0 ? 1.7 : (sampleCount < 51.0 ? 1.68 : (sampleCount < 101.0 ? 1.68 : (sampleCount < 201.0 ? 1.66 : (sampleCount < 500.0 ? 1.65 : 1.645))));
        case StatisticConfidenceIntervalType.Point95:
          if (sampleCount < 31.0)
            return ConfidenceStatistics.TCritical95[(int) sampleCount - 1];
          return sampleCount < 41.0 ? 2.04 : (sampleCount < 51.0 ? 2.02 : (sampleCount < 101.0 ? 2.01 : (sampleCount < 201.0 ? 1.98 : (sampleCount < 500.0 ? 1.97 : 1.96))));
        case StatisticConfidenceIntervalType.Point98:
          if (sampleCount < 31.0)
            return ConfidenceStatistics.TCritical98[(int) sampleCount - 1];
          return sampleCount < 41.0 ? 2.46 : (sampleCount < 51.0 ? 2.42 : (sampleCount < 101.0 ? 2.4 : (sampleCount < 201.0 ? 2.37 : (sampleCount < 500.0 ? 2.35 : 2.33))));
        case StatisticConfidenceIntervalType.Point99:
          if (sampleCount < 31.0)
            return ConfidenceStatistics.TCritical99[(int) sampleCount - 1];
          return sampleCount < 41.0 ? 2.75 : (sampleCount < 51.0 ? 2.7 : (sampleCount < 101.0 ? 2.68 : (sampleCount < 201.0 ? 2.63 : (sampleCount < 500.0 ? 2.6 : 2.58))));
        default:
          return double.NaN;
      }
    }

    /// <summary>
    /// Fixed two-sided normal critical values for the four Point levels, equal to the limits
    /// GetTCritical returns from 500 samples on; other levels give NaN.
    /// </summary>
    public static double GetZCritical(
      StatisticConfidenceIntervalType level)
    {
      switch (level)
      {
        case StatisticConfidenceIntervalType.Point90:
          return 1.645;
        case StatisticConfidenceIntervalType.Point95:
          return 1.96;
        case StatisticConfidenceIntervalType.Point98:
          return 2.33;
        case StatisticConfidenceIntervalType.Point99:
          return 2.58;
        default:
          return double.NaN;
      }
    }

    /// <summary>
    /// Null stays null, the manual level becomes UserDefined, the four percentage levels become
    /// their Point counterparts, and any other value becomes Auto.
    /// </summary>
    public static StatisticConfidenceIntervalType? ToIntervalType(
      ExperimentConfidenceLevelType? level)
    {
      if (!level.HasValue)
        return new StatisticConfidenceIntervalType?();
      if (level.HasValue)
      {
        switch (level.GetValueOrDefault())
        {
          case ExperimentConfidenceLevelType.LevelManual:
            return new StatisticConfidenceIntervalType?(StatisticConfidenceIntervalType.UserDefined);
          case ExperimentConfidenceLevelType.Level90Pct:
            return new StatisticConfidenceIntervalType?(StatisticConfidenceIntervalType.Point90);
          case ExperimentConfidenceLevelType.Level95Pct:
            return new StatisticConfidenceIntervalType?(StatisticConfidenceIntervalType.Point95);
          case ExperimentConfidenceLevelType.Level98Pct:
            return new StatisticConfidenceIntervalType?(StatisticConfidenceIntervalType.Point98);
          case ExperimentConfidenceLevelType.Level99Pct:
            return new StatisticConfidenceIntervalType?(StatisticConfidenceIntervalType.Point99);
        }
      }
      return new StatisticConfidenceIntervalType?(StatisticConfidenceIntervalType.Auto);
    }

    /// <summary>
    /// UserDefined, Auto and any other level all become LevelManual, so Auto comes back as
    /// UserDefined after a round trip through ToIntervalType.
    /// </summary>
    public static ExperimentConfidenceLevelType ToExperimentLevel(
      StatisticConfidenceIntervalType level)
    {
      switch (level)
      {
        case StatisticConfidenceIntervalType.Point90:
          return ExperimentConfidenceLevelType.Level90Pct;
        case StatisticConfidenceIntervalType.Point95:
          return ExperimentConfidenceLevelType.Level95Pct;
        case StatisticConfidenceIntervalType.Point98:
          return ExperimentConfidenceLevelType.Level98Pct;
        case StatisticConfidenceIntervalType.Point99:
          return ExperimentConfidenceLevelType.Level99Pct;
        default:
          return ExperimentConfidenceLevelType.LevelManual;
      }
    }

    /// <summary>
    /// count and mean come from the caller and are not recomputed. NaN values are skipped in the
    /// sum of squares but not in the divisor, so count should be the number of non-NaN values.
    /// StandardError holds the t critical value times s / sqrt(count), the half-width of the
    /// interval for the mean. Example: values 2, 4, 6 with mean 4 and count 3 give sum of squares
    /// 8, variance 4 and deviation 2; at Point95 (t 4.303) the result is 4.303 * 2 / 1.732 = 4.969.
    /// </summary>
    public static ConfidenceStatistics.SampleStatistics ComputeStatistics(
      IEnumerable<double> values,
      int count,
      double mean,
      StatisticConfidenceIntervalType level)
    {
      double sumOfSquares = 0.0;
      foreach (double value in values)
      {
        if (!double.IsNaN(value))
        {
          double deviation = value - mean;
          sumOfSquares += deviation * deviation;
        }
      }
      // count - 1 is the sample divisor; a count of 1 divides by zero and yields NaN or infinity
      // rather than an exception.
      double variance = sumOfSquares / (double) (count - 1);
      double standardDeviation = Math.Sqrt(variance);
      double standardError = ConfidenceStatistics.GetTCritical((double) count, level) * (standardDeviation / Math.Sqrt((double) count));
      return new ConfidenceStatistics.SampleStatistics(standardDeviation, standardError, sumOfSquares, variance);
    }

    /// <summary>
    /// center = (p + z^2 / 2n) / (1 + z^2 / n) and margin = z * sqrt(p(1 - p) / n + z^2 / 4n^2),
    /// with z from GetZCritical. Example: p 0.5 and n 100 at Point95 (z 1.96) give center 0.519208
    /// / 1.038416 = 0.5 and margin 1.96 * sqrt(0.00259604) = 0.0999. Non-Point levels give NaN in
    /// both fields, and a zero count gives non-finite values.
    /// </summary>
    public static ConfidenceStatistics.ProportionStatistics ComputeProportion(
      double proportion,
      int count,
      StatisticConfidenceIntervalType level)
    {
      double zCritical = ConfidenceStatistics.GetZCritical(level);
      double zSquared = zCritical * zCritical;
      double denominator = 1.0 + 1.0 / (double) count * zSquared;
      double center = (proportion + 1.0 / (double) (2 * count) * zSquared) / denominator;
      double margin = zCritical * Math.Sqrt(proportion * (1.0 - proportion) / (double) count + zSquared / (double) (4 * count * count));
      return new ConfidenceStatistics.ProportionStatistics(center, margin);
    }

    public static ConfidenceStatistics.SampleSummary CreateSummary(
      IEnumerable<double> values,
      int count,
      double mean,
      StatisticConfidenceIntervalType level,
      double lowPercentile,
      double highPercentile)
    {
      // The SampleSummary constructor is internal, so this is the entry point for building one.
      return new ConfidenceStatistics.SampleSummary(values, count, mean, level, lowPercentile, highPercentile);
    }

    /// <summary>
    /// Immutable result of ComputeStatistics; Empty, with every field NaN, marks statistics that
    /// were not computed.
    /// </summary>
    public struct SampleStatistics
    {
      public readonly double StandardDeviation;
      public readonly double StandardError;
      public readonly double SumOfSquares;
      public readonly double Variance;

      public SampleStatistics(double standardDeviation, double standardError, double sumOfSquares, double variance)
      {
        this.StandardDeviation = standardDeviation;
        this.StandardError = standardError;
        this.SumOfSquares = sumOfSquares;
        this.Variance = variance;
      }

      public static readonly ConfidenceStatistics.SampleStatistics Empty = new ConfidenceStatistics.SampleStatistics(double.NaN, double.NaN, double.NaN, double.NaN);
    }

    /// <summary>
    /// Proportion holds the adjusted centre from ComputeProportion, not the observed proportion
    /// that was passed in.
    /// </summary>
    public struct ProportionStatistics
    {
      public readonly double Proportion;
      public readonly double MarginOfError;

      public ProportionStatistics(double proportion, double marginOfError)
      {
        this.Proportion = proportion;
        this.MarginOfError = marginOfError;
      }
    }

    /// <summary>
    /// Every field starts as NaN and keeps that value wherever the constructor cannot compute it.
    /// </summary>
    public class SampleSummary
    {
      public readonly ConfidenceStatistics.SampleStatistics Statistics = ConfidenceStatistics.SampleStatistics.Empty;
      public readonly double PercentileLow = double.NaN;
      public readonly double Median = double.NaN;
      public readonly double PercentileHigh = double.NaN;
      public readonly double LowerBoundLow = double.NaN;
      public readonly double UpperBoundLow = double.NaN;
      public readonly double LowerBoundHigh = double.NaN;
      public readonly double UpperBoundHigh = double.NaN;

      internal SampleSummary(
        IEnumerable<double> values,
        int count,
        double mean,
        StatisticConfidenceIntervalType level,
        double lowPercentile,
        double highPercentile)
      {
        // Five or fewer samples leave the whole summary NaN.
        if (count <= 5)
          return;
        this.Statistics = ConfidenceStatistics.ComputeStatistics(values, count, mean, level);
        double low = lowPercentile;
        double high = highPercentile;
        double sampleCount = (double) count;
        // Percentiles are read by position from the sequence as given, so the values must already
        // be sorted ascending, and lowPercentile and highPercentile are fractions below 1. With
        // count 20, fractions 0.25 and 0.75 read indexes 5, 10 and 15.
        double[] samples = values.ToArray<double>();
        this.PercentileLow = samples[(int) (low * sampleCount)];
        this.Median = samples[(int) (0.5 * sampleCount)];
        this.PercentileHigh = samples[(int) (high * sampleCount)];
        double tCritical = ConfidenceStatistics.GetTCritical(sampleCount, level);
        this.LowerBoundLow = double.NaN;
        this.UpperBoundLow = double.NaN;
        // Rank bounds for the low percentile use margin = t * sqrt(p(1 - p) / (n - 1)) and ranks
        // (p ± margin) * n. With n 20, p 0.25 and Point95 (t 2.093) the margin is 0.2079, giving
        // indexes 0 and 9. A NaN t value from a non-Point level leaves both bounds NaN.
        double lowMargin = tCritical * Math.Sqrt(low * (1.0 - low) / (sampleCount - 1.0));
        if (!double.IsNaN(lowMargin) && !double.IsInfinity(lowMargin))
        {
          // The cast truncates toward zero, so a product between -1 and 0 still yields index 0.
          int lowerIndex = (int) ((low - lowMargin) * sampleCount);
          int upperIndex = (int) ((low + lowMargin) * sampleCount);
          // Both bounds are set only when both indexes fall inside the sample; otherwise the pair
          // stays NaN.
          if (lowerIndex >= 0 && upperIndex < count)
          {
            this.LowerBoundLow = samples[lowerIndex];
            this.UpperBoundLow = samples[upperIndex];
          }
        }
        this.LowerBoundHigh = double.NaN;
        this.UpperBoundHigh = double.NaN;
        // Same calculation for the high percentile: with n 20, p 0.75 and t 2.093 it gives indexes
        // 10 and 19.
        double highMargin = tCritical * Math.Sqrt(high * (1.0 - high) / (sampleCount - 1.0));
        if (double.IsNaN(highMargin) || double.IsInfinity(highMargin))
          return;
        int highLowerIndex = (int) ((high - highMargin) * sampleCount);
        int highUpperIndex = (int) ((high + highMargin) * sampleCount);
        if (highLowerIndex < 0 || highUpperIndex >= count)
          return;
        this.LowerBoundHigh = samples[highLowerIndex];
        this.UpperBoundHigh = samples[highUpperIndex];
      }
    }
  }
}
