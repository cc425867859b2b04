// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had): decision
// variables (continuous, integer, discrete, design, binary) and user-controlled variables, whose values
// the caller sets after each evaluation.
namespace com.opttek.optquest
{
    using System;

    public abstract class COptQuestVariable
    {
        private readonly string name;

        protected COptQuestVariable(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new COptQuestException("A variable needs a name.");
            }
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>False for variables whose values the caller reports rather than the optimizer chooses.</summary>
        internal virtual bool IsDecision => true;

        internal virtual double Lower => 0.0;

        internal virtual double Upper => 0.0;

        /// <summary>Distance between neighbouring values; NaN for a continuous range.</summary>
        internal virtual double Step => double.NaN;

        /// <summary>How many values the variable can take, or -1 when the range is continuous.</summary>
        internal long ValueCount
        {
            get
            {
                if (double.IsNaN(Step))
                {
                    return -1;
                }
                return (long)Math.Floor((Upper - Lower) / Step + 1e-9) + 1;
            }
        }

        internal double ValueAt(long index)
        {
            return Math.Min(Upper, Lower + index * Step);
        }

        internal long IndexOf(double value)
        {
            long index = (long)Math.Round((value - Lower) / Step);
            return Math.Max(0, Math.Min(ValueCount - 1, index));
        }

        /// <summary>Brings a value into the range and, for a stepped range, onto its nearest step.</summary>
        internal double Snap(double value)
        {
            if (double.IsNaN(Step))
            {
                return Math.Max(Lower, Math.Min(Upper, value));
            }
            return ValueAt(IndexOf(value));
        }

        protected static void CheckRange(string name, double lower, double upper)
        {
            if (double.IsNaN(lower) || double.IsNaN(upper) || double.IsInfinity(lower) || double.IsInfinity(upper))
            {
                throw new COptQuestException(string.Format("Variable '{0}' needs finite bounds.", name));
            }
            if (lower > upper)
            {
                throw new COptQuestException(string.Format("Variable '{0}' has a lower bound {1} above its upper bound {2}.", name, lower, upper));
            }
        }
    }

    public class COptQuestContinuousVariable : COptQuestVariable
    {
        private readonly double lower;
        private readonly double upper;

        public COptQuestContinuousVariable(string name, double lower, double upper)
            : base(name)
        {
            CheckRange(name, lower, upper);
            this.lower = lower;
            this.upper = upper;
        }

        internal override double Lower => lower;

        internal override double Upper => upper;
    }

    public class COptQuestDiscreteVariable : COptQuestVariable
    {
        private readonly double lower;
        private readonly double upper;
        private readonly double step;

        public COptQuestDiscreteVariable(string name, double lower, double upper, double step)
            : base(name)
        {
            CheckRange(name, lower, upper);
            if (!(step > 0.0) || double.IsInfinity(step))
            {
                throw new COptQuestException(string.Format("Variable '{0}' needs a positive step.", name));
            }
            this.lower = lower;
            this.upper = upper;
            this.step = step;
        }

        internal override double Lower => lower;

        internal override double Upper => upper;

        internal override double Step => step;
    }

    /// <summary>A choice among the values lower, lower + step, ..., upper, with no order between them.</summary>
    public class COptQuestDesignVariable : COptQuestDiscreteVariable
    {
        public COptQuestDesignVariable(string name, double lower, double upper, double step)
            : base(name, lower, upper, step)
        {
        }
    }

    public class COptQuestIntegerVariable : COptQuestDiscreteVariable
    {
        public COptQuestIntegerVariable(string name, double lower, double upper)
            : base(name, Math.Ceiling(lower), Math.Max(Math.Ceiling(lower), Math.Floor(upper)), 1.0)
        {
        }
    }

    public class COptQuestBinaryVariable : COptQuestDiscreteVariable
    {
        public COptQuestBinaryVariable(string name)
            : base(name, 0.0, 1.0, 1.0)
        {
        }
    }

    public class COptQuestUserControlledVariable : COptQuestVariable
    {
        public COptQuestUserControlledVariable(string name)
            : base(name)
        {
        }

        internal override bool IsDecision => false;
    }
}
