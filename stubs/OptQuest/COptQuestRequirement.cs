// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had):
// requirements, bounds that a reported value must keep for a solution to be feasible.
namespace com.opttek.optquest
{
    public abstract class COptQuestRequirement
    {
        private readonly string name;

        protected COptQuestRequirement(string name, double lower, double upper)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new COptQuestException("A requirement needs a name.");
            }
            if (lower > upper)
            {
                throw new COptQuestException(string.Format("Requirement '{0}' has a lower bound {1} above its upper bound {2}.", name, lower, upper));
            }
            this.name = name;
            LowerBound = lower;
            UpperBound = upper;
        }

        public string GetName()
        {
            return name;
        }

        public double GetLowerBound()
        {
            return LowerBound;
        }

        public double GetUpperBound()
        {
            return UpperBound;
        }

        internal double LowerBound { get; }

        internal double UpperBound { get; }

        internal bool IsSatisfied(double value)
        {
            if (double.IsNaN(value))
            {
                return false;
            }
            return value >= LowerBound - Tolerance(LowerBound) && value <= UpperBound + Tolerance(UpperBound);
        }

        private static double Tolerance(double bound)
        {
            return double.IsInfinity(bound) ? 0.0 : 1e-9 * System.Math.Max(1.0, System.Math.Abs(bound));
        }
    }

    public class COptQuestUpperRequirement : COptQuestRequirement
    {
        public COptQuestUpperRequirement(string name, double upper)
            : base(name, double.NegativeInfinity, upper)
        {
        }
    }

    public class COptQuestLowerRequirement : COptQuestRequirement
    {
        public COptQuestLowerRequirement(string name, double lower)
            : base(name, lower, double.PositiveInfinity)
        {
        }
    }

    public class COptQuestDualRequirement : COptQuestRequirement
    {
        public COptQuestDualRequirement(string name, double lower, double upper)
            : base(name, lower, upper)
        {
        }
    }
}
