using System;
using System.Collections.Generic;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// What moving a placed object to another definition (TryMoveElement) or putting it back
        /// (Paste) gave: the object now in place, and the state Paste needs to undo the move.
        /// </summary>
        public struct CopyResult
        {
            /// <summary>
            /// The move was not possible; no object, no state.
            /// </summary>
            public static readonly CopyResult Failed = default(CopyResult);

            public IExportContext2 Instance;

            public object State;

            public bool Succeeded => Instance != null;
        }

        /// <summary>
        /// How to undo a move: the record of the object taken out, the object put in its place,
        /// and the nodes whose connectors were moved (from, to).
        /// </summary>
        public sealed class CopyState
        {
            public InstanceRemovalRecord Removal;

            public IExportContext2 Copy;

            public List<Tuple<Nodes.FacilityNode, Nodes.FacilityNode>> Pairs;
        }

        /// <summary>
        /// What DetachNode hands back so ReattachNode can put the transfer point back; opaque
        /// to the holder.
        /// </summary>
        public abstract class RemovalToken
        {
        }

        /// <summary>
        /// The transfer point taken out, the definition it was taken from and the connections of
        /// the instances' nodes to restore with it.
        /// </summary>
        public sealed class RemovalRecord : RemovalToken
        {
            private readonly ObjectDefinition owner;
            private readonly ModelElements.ExternalNodeElement node;
            private readonly List<ConnectionSpec> connections;

            public RemovalRecord(ObjectDefinition owner, ModelElements.ExternalNodeElement node, List<ConnectionSpec> connections)
            {
                this.owner = owner;
                this.node = node;
                this.connections = connections;
            }

            public ObjectDefinition GetOwner()
            {
                return owner;
            }

            public ModelElements.ExternalNodeElement GetNode()
            {
                return node;
            }

            public List<ConnectionSpec> GetConnections()
            {
                return connections;
            }
        }
    }
}
