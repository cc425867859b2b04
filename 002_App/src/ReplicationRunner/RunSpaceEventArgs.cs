/*
 * Event data that carries one TokenRunSpace2, set in the constructor and read-only afterward.
 */
using System;
using Definitions;

namespace ReplicationRunner {
    internal class RunSpaceEventArgs : EventArgs {
        public readonly TokenRunSpace2 RunSpace;

        public RunSpaceEventArgs(TokenRunSpace2 runSpace) {
            RunSpace = runSpace;
        }
    }
}
