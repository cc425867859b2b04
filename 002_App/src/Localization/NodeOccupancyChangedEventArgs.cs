/*
 * Event data holding a traveling entity, in the field named Node, and an occupancy change type,
 * both set once in the constructor.
 */
using System;
using Nodes;

namespace Localization
{
    internal class NodeOccupancyChangedEventArgs : EventArgs
    {
        public readonly TravelingEntity Node;
        public readonly Dorvetec.Nodes.NodeOccupancyChangeType ChangeType;

        public NodeOccupancyChangedEventArgs(TravelingEntity node, Dorvetec.Nodes.NodeOccupancyChangeType changeType)
        {
            Node = node;
            ChangeType = changeType;
        }
    }
}
