/*
 * Immutable pairing of a run space with an event handler for RunSpaceEventArgs; Empty holds null
 * for both.
 */
using System;
using Definitions;

namespace ReplicationRunner {
    internal struct RunSpaceSlot {
        public readonly TokenRunSpace2 RunSpace;
        public readonly EventHandler<RunSpaceEventArgs> Handler;

        public RunSpaceSlot(TokenRunSpace2 runSpace, EventHandler<RunSpaceEventArgs> handler) {
            RunSpace = runSpace;
            Handler = handler;
        }

        public static readonly RunSpaceSlot Empty = new RunSpaceSlot(null, null);
    }
}
