// Stand-in for the optimizer library com.opttek.optquest (an outside optimizer that can't be had):
// objectives. A user-controlled objective is a value the caller reports; a weighted multi-objective
// sums its objectives' weighted values, a frontier multi-objective keeps the solutions no other beats.
namespace com.opttek.optquest
{
    using System.Collections.Generic;

    public abstract class COptQuestObjective
    {
        private readonly string name;

        protected COptQuestObjective(string name)
        {
            this.name = name;
        }

        public string GetName()
        {
            return name;
        }
    }

    public class COptQuestUserControlledObjective : COptQuestObjective
    {
        public COptQuestUserControlledObjective(string name)
            : base(name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new COptQuestException("An objective needs a name.");
            }
            Minimize = true;
        }

        internal bool Minimize { get; private set; }

        /// <summary>0: a fixed number of replications; 1: add replications until the confidence interval is narrow enough.</summary>
        internal int ConfidenceType { get; private set; }

        /// <summary>One-based: 80%, 90%, 95%, 98%, 99%, 99.9%.</summary>
        internal int ConfidenceLevel { get; private set; }

        /// <summary>Largest half-width of the confidence interval allowed, as a fraction of the mean.</summary>
        internal double RelativeError { get; private set; }

        public void SetMinimize()
        {
            Minimize = true;
        }

        public void SetMaximize()
        {
            Minimize = false;
        }

        public bool IsMinimize()
        {
            return Minimize;
        }

        public void SetReplicationConfidence(int type, int level, double relativeError)
        {
            if (type != 0 && type != 1)
            {
                throw new COptQuestException(string.Format("Objective '{0}': confidence type {1} is neither 0 nor 1.", GetName(), type));
            }
            if (relativeError < 0.0 || double.IsNaN(relativeError))
            {
                throw new COptQuestException(string.Format("Objective '{0}': the relative error must not be negative.", GetName()));
            }
            ConfidenceType = type;
            ConfidenceLevel = level;
            RelativeError = relativeError;
        }

        internal double ConfidenceProbability
        {
            get
            {
                double[] levels = { 0.80, 0.90, 0.95, 0.98, 0.99, 0.999 };
                return ConfidenceLevel >= 1 && ConfidenceLevel <= levels.Length ? levels[ConfidenceLevel - 1] : 0.95;
            }
        }
    }

    public abstract class COptQuestMultiObjective : COptQuestObjective
    {
        private readonly List<COptQuestUserControlledObjective> objectives = new List<COptQuestUserControlledObjective>();
        private readonly List<double> weights = new List<double>();

        protected COptQuestMultiObjective(string name)
            : base(name)
        {
        }

        public int GetObjectiveCount()
        {
            return objectives.Count;
        }

        internal IReadOnlyList<COptQuestUserControlledObjective> Objectives => objectives;

        internal IReadOnlyList<double> Weights => weights;

        protected void Add(COptQuestUserControlledObjective objective, double weight)
        {
            if (objective == null)
            {
                throw new COptQuestException("No objective was given.");
            }
            if (objectives.Contains(objective))
            {
                throw new COptQuestException(string.Format("Objective '{0}' was already added.", objective.GetName()));
            }
            objectives.Add(objective);
            weights.Add(weight);
        }
    }

    public class COptQuestWeightedMultiObjective : COptQuestMultiObjective
    {
        public COptQuestWeightedMultiObjective()
            : base("WeightedObjective")
        {
        }

        public void AddObjective(COptQuestUserControlledObjective objective, double weight)
        {
            if (double.IsNaN(weight) || double.IsInfinity(weight))
            {
                throw new COptQuestException(string.Format("Objective '{0}' needs a finite weight.", objective?.GetName()));
            }
            Add(objective, weight);
        }
    }

    public class COptQuestFrontierMultiObjective : COptQuestMultiObjective
    {
        public COptQuestFrontierMultiObjective()
            : base("FrontierObjective")
        {
        }

        public void AddObjective(COptQuestUserControlledObjective objective)
        {
            Add(objective, 1.0);
        }
    }
}
