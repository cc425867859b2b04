/*
 * Immutable event arguments that carry a transfer node to wake, the traversing entity and one
 * boolean flag, all set in the constructor.
 */
using sys = System;
using Nodes;

namespace Routing
{
    internal class PathEventArgs : sys::EventArgs
    {
        public PathEventArgs(TransferNode nodeToWakeup, TravelingEntity traversingEntity, bool isClear)
        {
            node = nodeToWakeup;
            entity = traversingEntity;
            isBlocking = isClear;
        }

        public readonly TransferNode node;
        public readonly TravelingEntity entity;
        public readonly bool isBlocking;
    }

}
