/*
 * Wraps a response's statistics for display, sorting and bounds checks, and pairs a value with its
 * replication number. Averages held in base units are converted to the response's display unit
 * only for display; bound checks compare base units to base-unit bounds. NaN averages become null
 * for callers and sort after every numeric average.
 */
using App.Experiments;
using ComponentExtensions;
using GalteZa;
using GalteZa.Extensions;
using System;

#pragma warning disable IDE0060

namespace ReplicationRunner
{
	/// <summary>
	/// A thin view over one ResponseStatistics; it holds no values of its own, so it reflects later
	/// observations.
	/// </summary>
	internal class ResponseSummaryValue : IComparable<ResponseSummaryValue>, IComparable
	{
		private readonly ResponseStatistics statistics;

		public ResponseSummaryValue(ResponseStatistics statistics)
		{
            this.statistics = statistics;
		}

		public double? GetAverage()
		{
			// Average already turns infinities into NaN, so both come back as null here.
			if (double.IsNaN(this.statistics.Average))
			{
				return null;
			}
			return this.statistics.Average;
		}

		/// <summary>
		/// Null means no observations; a NaN average is returned as NaN and skips unit conversion.
		/// </summary>
		public double? GetConvertedAverage()
		{
			if (this.statistics.Count == 0)
			{
				return null;
			}
			double value = this.statistics.Average;
			if (!double.IsNaN(value))
			{
				ExperimentResponse response = this.statistics.Response;
				Calendars.UnitConversions conversions = response.GetExperiment().UnitConversions;
				// Without unit conversions on the experiment the base-unit average is returned
				// unchanged.
				if (conversions != null)
				{
					value = ComponentExtensions.UnitConversions.FromBaseUnits(response.UnitType, response.DisplayUnitSubType, (ICurrencyAware)conversions, this.statistics.Average);
				}
			}
			return value;
		}

        public override string ToString()
        {
            // Six significant digits in the current culture, so 3.14159265 prints as "3.14159"; a
            // null average prints as an empty string.
            return this.GetConvertedAverage()?.ToString("G6") ?? string.Empty;
        }

        public bool IsAboveUpperBound()
		{
            // Works in base units, matching UpperBoundInBaseUnits; a NaN average or an absent
            // bound gives false.
            double? num = this.GetAverage();
			if (num != null)
			{
                double valueOrDefault = num.GetValueOrDefault();
				ExperimentResponse response = this.statistics.Response;
                double? upperBoundInBaseUnits = response.UpperBoundInBaseUnits;
				if (upperBoundInBaseUnits != null)
				{
					double value = upperBoundInBaseUnits.Value;
					return valueOrDefault > value;
				}
			}
			return false;
        }

        public bool IsBelowLowerBound()
        {
            // Same rule as IsAboveUpperBound: a NaN average or an absent lower bound is never
            // reported as out of range.
            double? num = this.GetAverage();
            if (num != null)
            {
                double valueOrDefault = num.GetValueOrDefault();
                ExperimentResponse response = this.statistics.Response;
                double? lowerBoundInBaseUnits = response.LowerBoundInBaseUnits;
                if (lowerBoundInBaseUnits != null)
                {
                    double value = lowerBoundInBaseUnits.Value;
                    return valueOrDefault < value;
                }
            }
            return false;
        }

        public bool IsBad()
		{
			return this.statistics.IsBadResponse;
		}

		/// <summary>
		/// A missing argument or missing statistics sorts after this one, and NaN averages sort
		/// after numbers. For averages NaN, 2 and 1 the sorted order is 1, 2, NaN.
		/// </summary>
		public int CompareTo(ResponseSummaryValue typedObject)
		{
            int result;
			if (typedObject == null || typedObject.statistics == null)
			{
                result = -1;
			}
			else if (this.statistics == null)
			{
				result = 1;
			}
			else if (double.IsNaN(this.statistics.Average) && double.IsNaN(typedObject.statistics.Average))
			{
                result = 0;
			}
			else if (double.IsNaN(this.statistics.Average))
			{
                result = 1;
			}
			else if (double.IsNaN(typedObject.statistics.Average))
			{
                result = -1;
			}
			else
			{
                result = this.statistics.Average.CompareTo(typedObject.statistics.Average);
			}
            return result;
		}

		public int CompareTo(object objectToCompareTo)
		{
            return this.CompareTo(objectToCompareTo as ResponseSummaryValue);
		}
	}
	/// <summary>
	/// Pairs a value with its replication number; ResponseStatistics uses -1 when the number is
	/// unknown.
	/// </summary>
	internal struct Observation
	{
		private readonly double value;

		private readonly int replication;

		public Observation(double value, int replication)
		{
			this.value = value;
			this.replication = replication;
		}

		public readonly double GetValue()
		{
            return this.value;
		}

		public readonly int GetReplication()
		{
            return this.replication;
		}
	}
}
