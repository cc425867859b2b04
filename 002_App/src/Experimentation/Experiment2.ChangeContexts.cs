using System.ComponentModel;
using Dorvetec.Containers;
using Properties2;

namespace Experimentation
{
    internal sealed partial class Experiment2
    {
        /// <summary>
        /// A changed model property and its control column, with the grid notice to send for it:
        /// the column was hidden, shown, or only its content changed.
        /// </summary>
        private sealed class PropertyChangeContext
        {
            public Experiment2 Owner;

            public PropertyDefinition Property;

            // Position among the visible control columns; -1 when the property has no column.
            public int Index;

            public void HandleHidden(Experiment2 experiment)
            {
                Owner.NotifyEntityRemoved(Index, Property);
            }

            public void HandleShown(Experiment2 experiment)
            {
                Owner.NotifyEntityAdded(Index, Property);
            }

            public void HandleChanged(Experiment2 experiment)
            {
                if (Index != -1)
                {
                    Owner.RaiseListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorChanged, ColumnDescriptors.Count + Index, Visuals.ExperimentControlDescriptor.Create(Property)));
                }
            }
        }

        /// <summary>
        /// Turns the observations of one statistic summary into detail rows of the experiment.
        /// </summary>
        private sealed class StatisticsCollector
        {
            public Experiment2 Owner;

            public StatisticsReturnValueSummary Summary;

            public void Collect(Descriptors.Observation observation)
            {
                Owner.statisticsDetails.Add(new StatisticsReturnValueDetail(Summary.Identifier, observation.ObservationIndex, observation.Value, Summary.UnitType, Owner));
            }
        }
    }
}
