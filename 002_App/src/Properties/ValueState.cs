/*
 * Carries a numeric value with its minimum, maximum, lower and upper limits and a flag for whether
 * it holds a value. It is an immutable struct whose With methods return copies with a new range.
 */
using Dorvetec;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal struct ValueState
	{
		public readonly double value;

		public readonly double minimum;

		public readonly double maximum;

		public readonly double lowerLimit;

		public readonly double upperLimit;

		public readonly bool hasValue;

		public ValueState(double value, double minimum, double maximum, double lowerLimit, double upperLimit, bool hasValue)
		{
			this.value = value;
			this.minimum = minimum;
			this.maximum = maximum;
			this.lowerLimit = lowerLimit;
			this.upperLimit = upperLimit;
			this.hasValue = hasValue;
		}

		public ValueState WithMinimum(double newMinimum)
		{
			return new ValueState(this.value, newMinimum, this.maximum, this.lowerLimit, this.upperLimit, this.hasValue);
		}

		internal ValueState WithRange(double newMinimum, double newMaximum)
		{
			return new ValueState(this.value, newMinimum, newMaximum, this.lowerLimit, this.upperLimit, this.hasValue);
		}

		/// <summary>
		/// Empty sets every number to NaN and hasValue to false. Because NaN never equals itself,
		/// test hasValue rather than comparing the numbers.
		/// </summary>
		public static readonly ValueState Empty = new ValueState(double.NaN, double.NaN, double.NaN, double.NaN, double.NaN, false);
	}
}
