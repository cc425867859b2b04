using App.Experiments;
using System;

namespace Localization
{
    /// <summary>
    /// Wraps one scenario's result for a constraint, together with that constraint. Bound checks
    /// read the constraint's current bounds each time, so a bound edit changes the highlighting
    /// without rebuilding values.
    /// </summary>
    internal class ConstraintValue : IComparable<ConstraintValue>, IComparable
    {
        private ExperimentConstraint _experimentConstraint;
        private Nullable<double> _value;

        public ConstraintValue(Nullable<double> value, ExperimentConstraint experimentConstraint)
        {
            this._value = value;
            this._experimentConstraint = experimentConstraint;
        }

        /// <summary>
        /// Makes a value with no number and no constraint. With no number the bound checks return
        /// false without reading the constraint.
        /// </summary>
        public ConstraintValue()
            : this(null, null)
        {
        }

        public Nullable<double> GetBoundValue()
        {
            return this._value;
        }

        public override string ToString()
        {
            if (this._value.HasValue)
            {
                // "G6" keeps six significant digits; for example, 3.14159265 is shown as
                // "3.14159". A missing value is shown as an empty string.
                return this._value.Value.ToString("G6");
            }
            return string.Empty;
        }

        public bool IsAboveUpperBound()
        {
            if (this._value.HasValue)
            {
                Nullable<double> upperBound = this._experimentConstraint.GetUpperBound();
                // With an upper bound of 10, a value of 10.5 gives true. No bound, or no value,
                // gives false.
                if (upperBound.HasValue && this._value.Value > upperBound.Value)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsBelowLowerBound()
        {
            if (this._value.HasValue)
            {
                Nullable<double> lowerBound = this._experimentConstraint.GetLowerBound();
                if (lowerBound.HasValue && this._value.Value < lowerBound.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Numbers compare numerically. A present value sorts before a missing one, so ascending
        /// order puts blanks last, and two missing values are equal. For example, 3 against null
        /// gives -1.
        /// </summary>
        public int CompareTo(ConstraintValue comparable)
        {
            if (GetBoundValue().HasValue && comparable.GetBoundValue().HasValue)
            {
                double value = GetBoundValue().Value;
                return value.CompareTo(comparable.GetBoundValue().Value);
            }
            else if (GetBoundValue().HasValue)
            {
                return -1;
            }
            else if (comparable.GetBoundValue().HasValue)
            {
                return 1;
            }

            return 0;
        }

        public int CompareTo(object obj)
        {
            // A non-ConstraintValue argument arrives as null here.
            return CompareTo(obj as ConstraintValue);
        }
    }
}
