/*
 * A singly linked node that carries a traveling entity and an edge type, built to be reused. Set
 * fills it, Clear empties it, and Next chains it either into a caller's list or into the free list
 * of TravelerEdgeNodePool.
 */
using Dorvetec;

namespace App.Collections
{
    internal class TravelerEdgeNode
    {
        private Nodes.TravelingEntity RuntimeTraveler;
        private Dorvetec.TravelerEdgeType _edgeType;

        private TravelerEdgeNode _pNext;

        public TravelerEdgeNode()
        {
        }

        internal void Set(Nodes.TravelingEntity runtimeTraveler, TravelerEdgeType edgeType)
        {
            this.RuntimeTraveler = runtimeTraveler;
            this._edgeType = edgeType;
        }

        public Nodes.TravelingEntity Entity
        {
            get
            {
                return this.RuntimeTraveler;
            }
        }

        public TravelerEdgeType EdgeType
        {
            get
            {
                return this._edgeType;
            }
        }

        public TravelerEdgeNode Next
        {
            get
            {
                return this._pNext;
            }
            set
            {
                this._pNext = value;
            }
        }

        /// <summary>
        /// The entity and the next link are dropped, but _edgeType is left as it is, because the
        /// next Set overwrites it.
        /// </summary>
        internal void Clear()
        {
            this.RuntimeTraveler = null;
            this._pNext = null;
        }
    }
}
