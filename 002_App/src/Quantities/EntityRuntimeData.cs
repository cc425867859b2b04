/*
 * Exposes a traveling entity's runtime data through IEntityRuntimeData and adds the entity's
 * current network. CurrentNetwork returns null when the entity has no current network, and
 * otherwise returns that network's RuntimeData.
 */
using Dorvetec;

namespace Quantities
{
    internal class EntityRuntimeData : LogExpressions.AgentRuntimeData, GalteZa.IEntityRuntimeData
    {
        private readonly Nodes.TravelingEntity RuntimeEntity;
        public EntityRuntimeData( Nodes.TravelingEntity  entity)
            : base( entity)
        {
            this.RuntimeEntity = entity;
        }

        public GalteZa.INetworkRuntimeData CurrentNetwork
        {
            get
            {
                if( this.RuntimeEntity.GetCurrentNetwork() == null)
                {
                    return null;
                }

                return this.RuntimeEntity.GetCurrentNetwork().RuntimeData;
            }
        }
    }
}
