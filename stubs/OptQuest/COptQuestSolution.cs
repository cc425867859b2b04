// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had): one
// replication of one proposed point (an "iteration"). The caller reads the decision values, runs the
// point and reports the results; feasibility and objective values use the mean over the point's
// finished replications.
namespace com.opttek.optquest
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class COptQuestSolution
    {
        private readonly Dictionary<object, double> reported = new Dictionary<object, double>();
        private bool rejected;

        internal COptQuestSolution(SolutionPoint point, int replication)
        {
            Point = point;
            Replication = replication;
        }

        internal SolutionPoint Point { get; }

        internal int Replication { get; }

        internal bool LastReplication { get; set; }

        public int GetIteration()
        {
            return Point.Iteration;
        }

        public int GetReplication()
        {
            return Replication;
        }

        public bool IsLastReplication()
        {
            return LastReplication;
        }

        public bool IsRejected()
        {
            return rejected;
        }

        public void RejectSolution()
        {
            rejected = true;
        }

        public double GetVariableValue(COptQuestVariable variable)
        {
            if (variable == null)
            {
                throw new COptQuestException("No variable was given.");
            }
            if (variable.IsDecision)
            {
                if (Point.Decision.TryGetValue(variable, out double value))
                {
                    return value;
                }
                throw new COptQuestException(string.Format("Variable '{0}' is not part of this optimization.", variable.GetName()));
            }
            return Point.Mean(variable, this);
        }

        public void SetVariableValue(COptQuestVariable variable, double value)
        {
            if (variable == null || variable.IsDecision)
            {
                throw new COptQuestException("Only user-controlled variables take reported values.");
            }
            reported[variable] = value;
        }

        public void SetObjectiveValue(COptQuestUserControlledObjective objective, double value)
        {
            if (objective == null)
            {
                throw new COptQuestException("No objective was given.");
            }
            reported[objective] = value;
        }

        public double GetObjectiveValue(COptQuestUserControlledObjective objective)
        {
            return Point.Mean(objective, this);
        }

        public void SetRequirementValue(COptQuestRequirement requirement, double value)
        {
            if (requirement == null)
            {
                throw new COptQuestException("No requirement was given.");
            }
            reported[requirement] = value;
        }

        public double GetRequirementValue(COptQuestRequirement requirement)
        {
            return Point.Mean(requirement, this);
        }

        public bool IsFeasible(COptQuestRequirement requirement)
        {
            return requirement.IsSatisfied(GetRequirementValue(requirement));
        }

        public bool IsConstraintFeasible(COptQuestStringConstraint constraint)
        {
            return constraint.IsSatisfied(ValueOfName);
        }

        /// <summary>Feasible when every requirement and every constraint of the optimization holds.</summary>
        public bool IsFeasible()
        {
            COptQuestOptimization owner = Point.Owner;
            return owner.Requirements.All(IsFeasible) && owner.Constraints.All(IsConstraintFeasible);
        }

        internal bool TryGetReported(object key, out double value)
        {
            return reported.TryGetValue(key, out value);
        }

        private double ValueOfName(string name)
        {
            COptQuestVariable variable = Point.Owner.GetVariable(name);
            return variable == null ? double.NaN : GetVariableValue(variable);
        }
    }

    /// <summary>A point proposed by the search, with the replications run for it.</summary>
    internal sealed class SolutionPoint
    {
        public SolutionPoint(COptQuestOptimization owner, int iteration, Dictionary<COptQuestVariable, double> decision, int requiredReplications)
        {
            Owner = owner;
            Iteration = iteration;
            Decision = decision;
            RequiredReplications = requiredReplications;
        }

        public COptQuestOptimization Owner { get; }

        public int Iteration { get; }

        public Dictionary<COptQuestVariable, double> Decision { get; }

        public int RequiredReplications { get; set; }

        public int IssuedReplications { get; set; }

        /// <summary>Replications reported back and not rejected, in the order they came.</summary>
        public List<COptQuestSolution> Completed { get; } = new List<COptQuestSolution>();

        public bool Rejected { get; set; }

        public bool Finished { get; set; }

        /// <summary>The latest finished replication, which stands for the point.</summary>
        public COptQuestSolution Representative => Completed.Count > 0 ? Completed[Completed.Count - 1] : null;

        public bool IsFeasible => !Rejected && Representative != null && Representative.IsFeasible();

        /// <summary>
        /// Mean of a reported value over the finished replications; for a replication still running,
        /// its own reported value. NaN when nothing was reported.
        /// </summary>
        public double Mean(object key, COptQuestSolution asking)
        {
            double sum = 0.0;
            int count = 0;
            foreach (COptQuestSolution solution in Completed)
            {
                if (solution.TryGetReported(key, out double value))
                {
                    sum += value;
                    count++;
                }
            }
            if (count > 0 && (Completed.Contains(asking) || !asking.TryGetReported(key, out _)))
            {
                return sum / count;
            }
            return asking.TryGetReported(key, out double own) ? own : double.NaN;
        }

        public List<double> Values(object key)
        {
            List<double> values = new List<double>();
            foreach (COptQuestSolution solution in Completed)
            {
                if (solution.TryGetReported(key, out double value))
                {
                    values.Add(value);
                }
            }
            return values;
        }

        public string Key()
        {
            return KeyOf(Decision);
        }

        /// <summary>Text that is equal for equal decision values, to tell points already proposed.</summary>
        public static string KeyOf(Dictionary<COptQuestVariable, double> decision)
        {
            return string.Join("|", decision.Values.Select(v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
