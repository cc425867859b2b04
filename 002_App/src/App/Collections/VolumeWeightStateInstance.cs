/*
 * Sits between the VolumeWeightState definition and the run-time state. For each element run space
 * requested, it creates one VolumeWeightRunSpace that points back to this instance.
 */
using Dorvetec;

namespace App.Collections
{
    using Bindings;
    using Resources2;

    internal class VolumeWeightStateInstance : Definitions.QueueStateInstance<Nodes.TravelingEntity>
    {
        public VolumeWeightStateInstance(VolumeWeightState parent, Properties.StateTableList container)
            : base(parent, container)
        {
        }

        public override StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace runSpace)
        {
            return new VolumeWeightRunSpace(this, runSpace);
        }
    }
}
