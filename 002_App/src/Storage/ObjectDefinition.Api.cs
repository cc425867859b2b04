using System;
using System.Collections.Generic;
using Experimentation;

namespace Storage
{
    /// <summary>
    /// The model's API collections that no other piece holds: its elements (Elements), its
    /// experiments (the session's list) and its run setup (the session's run settings).
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Run-setup members throw without a session. They have no empty value to return.
        /// </summary>
        private Localization.RunSetup3 GetApiRunSettings()
        {
            if (Coordinator == null)
            {
                throw new InvalidOperationException("The model has no session, so it has no run setup.");
            }
            return Coordinator.GetRunSettings();
        }

        private IList<Experiment2> GetApiExperiments()
        {
            if (Coordinator == null)
            {
                throw new InvalidOperationException("The model has no session, so it has no experiments.");
            }
            return Coordinator.GetExperiments();
        }

        GalteZa.RunStartingTimeType GalteZa.IRunSetup.StartingTimeType
        {
            get { return GetApiRunSettings().GetRunStartingTimeType(); }
            set { GetApiRunSettings().SetRunStartingTimeType(value); }
        }

        DateTime GalteZa.IRunSetup.StartingTime
        {
            get { return GetApiRunSettings().StartTime; }
            set { GetApiRunSettings().StartTime = value; }
        }

        GalteZa.RunEndingTimeType GalteZa.IRunSetup.EndingTimeType
        {
            // Both casts rely on the two enums keeping the same numeric values.
            get { return (GalteZa.RunEndingTimeType)GetApiRunSettings().RunEndType; }
            set { GetApiRunSettings().RunEndType = (Dorvetec.RunEndType)value; }
        }

        DateTime GalteZa.IRunSetup.EndingTime
        {
            get { return GetApiRunSettings().EndTime; }
            set { GetApiRunSettings().EndTime = value; }
        }

        /// <summary>
        /// A model's own runs have no warm-up (ModelRun.WarmUpPeriod is zero without a
        /// replication context); only an experiment carries one, through its own IRunSetup.
        /// </summary>
        TimeSpan GalteZa.IRunSetup.WarmupPeriod
        {
            get { return TimeSpan.Zero; }
            set
            {
                // Zero is accepted so that writing back a value just read succeeds.
                if (value != TimeSpan.Zero)
                {
                    throw new NotSupportedException("A model's run setup has no warm-up period; set it on an experiment.");
                }
            }
        }

        // Elements: the model's element list, in list order.

        int GalteZa.IDorvetecCollection<GalteZa.IElementObject>.Count => Elements.Count;

        /// <summary>
        /// An index outside the element list throws from the list indexer.
        /// </summary>
        GalteZa.IElementObject GalteZa.IDorvetecCollection<GalteZa.IElementObject>.this[int index] => Elements[index];

        GalteZa.IElementObject GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                // Names match case-insensitively; the first match wins and a missing name gives null.
                foreach (LogExpressions.ModelElement element in Elements)
                {
                    // string.Compare with ignoreCase true compares under the current culture.
                    if (string.Compare(element.InstanceName, name, true) == 0)
                    {
                        return element;
                    }
                }
                return null;
            }
        }

        IEnumerator<GalteZa.IElementObject> IEnumerable<GalteZa.IElementObject>.GetEnumerator()
        {
            // The copy is taken when enumeration starts. Elements removed while enumerating do not
            // break the loop.
            foreach (LogExpressions.ModelElement element in new List<LogExpressions.ModelElement>(Elements))
            {
                yield return element;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<GalteZa.IElementObject>)this).GetEnumerator();
        }

        /// <summary>
        /// An element can only be made from its element type, which this call does not name.
        /// </summary>
        GalteZa.IElementObject GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>.Create()
        {
            throw new NotSupportedException("An element is created from its element type; the element collection cannot choose one.");
        }

        GalteZa.IElementObject GalteZa.INamedMutableDorvetecCollection<GalteZa.IElementObject>.Create(string name)
        {
            throw new NotSupportedException("An element is created from its element type; the element collection cannot choose one.");
        }

        bool GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>.Remove(GalteZa.IElementObject item)
        {
            // Anything that is not a ModelElement of this list returns false instead of throwing.
            LogExpressions.ModelElement element = item as LogExpressions.ModelElement;
            if (element == null || !Elements.Contains(element))
            {
                return false;
            }
            RemoveElement(element);
            return true;
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>.RemoveAt(int index)
        {
            RemoveElement(Elements[index]);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>.RemoveRange(int index, int count)
        {
            // Example: index 2, count 3 removes the elements at 4, 3 and then 2.
            if (index < 0 || count < 0 || index + count > Elements.Count)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Removed from the last down, so the earlier indexes stay valid.
            for (int i = index + count - 1; i >= index; i--)
            {
                RemoveElement(Elements[i]);
            }
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>.Clear()
        {
            for (int i = Elements.Count - 1; i >= 0; i--)
            {
                RemoveElement(Elements[i]);
            }
        }

        // Experiments: the session's experiment list.

        int GalteZa.IDorvetecCollection<GalteZa.IExperiment>.Count => Coordinator == null ? 0 : Coordinator.GetExperiments().Count;

        GalteZa.IExperiment GalteZa.IDorvetecCollection<GalteZa.IExperiment>.this[int index] => GetApiExperiments()[index];

        GalteZa.IExperiment GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>.this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (Coordinator == null)
                {
                    return null;
                }
                foreach (Experiment2 experiment in Coordinator.GetExperiments())
                {
                    if (string.Compare(experiment.Name, name, true) == 0)
                    {
                        return experiment;
                    }
                }
                return null;
            }
        }

        IEnumerator<GalteZa.IExperiment> IEnumerable<GalteZa.IExperiment>.GetEnumerator()
        {
            if (Coordinator == null)
            {
                yield break;
            }
            foreach (Experiment2 experiment in new List<Experiment2>(Coordinator.GetExperiments()))
            {
                yield return experiment;
            }
        }

        GalteZa.IExperiment GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>.Create()
        {
            if (Coordinator == null)
            {
                throw new InvalidOperationException("The model has no session, so it has no experiments.");
            }
            return Coordinator.AddExperiment();
        }

        GalteZa.IExperiment GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>.Create(string name)
        {
            if (Coordinator == null)
            {
                throw new InvalidOperationException("The model has no session, so it has no experiments.");
            }
            Experiment2 experiment = Coordinator.AddExperiment();
            // A null or empty name keeps the name AddExperiment gave.
            if (!string.IsNullOrEmpty(name))
            {
                experiment.Name = name;
            }
            return experiment;
        }

        bool GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>.Remove(GalteZa.IExperiment item)
        {
            Experiment2 experiment = item as Experiment2;
            return experiment != null && Coordinator != null && Coordinator.RemoveExperiment(experiment);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>.RemoveAt(int index)
        {
            // Without a session, GetApiExperiments throws InvalidOperationException before
            // Coordinator is dereferenced.
            Coordinator.RemoveExperiment(GetApiExperiments()[index]);
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>.RemoveRange(int index, int count)
        {
            IList<Experiment2> experiments = GetApiExperiments();
            if (index < 0 || count < 0 || index + count > experiments.Count)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            // Works from the last down. If the list shrinks as experiments go, earlier indexes
            // still name the same experiments.
            for (int i = index + count - 1; i >= index; i--)
            {
                Coordinator.RemoveExperiment(experiments[i]);
            }
        }

        void GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>.Clear()
        {
            if (Coordinator == null)
            {
                return;
            }
            IList<Experiment2> experiments = Coordinator.GetExperiments();
            for (int i = experiments.Count - 1; i >= 0; i--)
            {
                Coordinator.RemoveExperiment(experiments[i]);
            }
        }
    }
}
