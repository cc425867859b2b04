/*
 * Runtime object for a storage element whose first state run space is a queue; initialization sets
 * that queue's ranking and statistics.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System.Collections.Generic;

namespace Storage
{
    internal class StorageRunSpace : LogExpressions.ElementRunSpace
    {
        /// <summary>
        /// The as cast yields null if the first state run space is not a QueueState of
        /// ObjectRunSpace.
        /// </summary>
        public Definitions.QueueState<ObjectRunSpace> GetHandle() => StateRunSpaces[0] as Definitions.QueueState<ObjectRunSpace>;
        public StorageRunSpace(ObjectRunSpace owner, App.Experiments.ModelRun run, LogExpressions.ModelElement element) : base(owner, run, element)
        {
        }
        public override void Initialize(bool initializeState, bool initializeStatistics)
        {
            base.Initialize(initializeState, initializeStatistics);
            if (initializeState)
            {
                StorageElement storageElement = ElementDefinition as StorageElement;
                // The ranking comes from evaluating the element's Queue enum value in this run's
                // context, and is set together with the element's selection condition.
                GetHandle().SetRanking((QueueRanking)storageElement.Queue().GetEnumValue((Calendars.ExecutionContext)this, ParentRunSpace), storageElement.SelectionCondition());
            }
            if (initializeStatistics)
            {
                GetHandle().EnsureStatistics();
            }
        }
    }
}
