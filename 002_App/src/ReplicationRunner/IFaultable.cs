using System;

namespace ReplicationRunner {
    /// <summary>
    /// A replication runner node that can enter a faulted state on its own (outside a WCF
    /// communication object); the pool drops the node's slots when Faulted is raised.
    /// </summary>
    internal interface IFaultable {
        event EventHandler Faulted;
    }
}
