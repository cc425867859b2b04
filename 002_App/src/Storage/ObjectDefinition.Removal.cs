using System;
using System.Collections.Generic;
using App.Inventory;
using Nodes;

namespace Storage
{
    /// <summary>
    /// The records of removed elements, placed objects, stations and links that RestoreElement,
    /// RestoreNode and RestoreObject put back. DoneWithObjects is called once a removal is final:
    /// whatever was not put back is destroyed then.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// A removed element or process. For a process that stays in place behind an interface
        /// only the handle (Batch) is kept; Batches are the replacements recorded at removal.
        /// </summary>
        private sealed class ElementRemovalRecord : IObjectCompletion
        {
            private readonly LogExpressions.ModelElement element;
            private readonly ObjectDefinition owner;
            private readonly IBatchCompletion batch;
            private readonly List<IBatchCompletion> batches;
            private readonly object state;
            private readonly int index;

            public ElementRemovalRecord(LogExpressions.ModelElement element, ObjectDefinition owner, IBatchCompletion batch, List<IBatchCompletion> batches, object state)
            {
                this.element = element;
                this.owner = owner;
                this.batch = batch;
                this.batches = batches;
                this.state = state;
                // The element keeps its index while it is out of the list.
                index = element.RunSpaceIndex;
            }

            public LogExpressions.ModelElement GetElement() => element;

            public ObjectDefinition GetOwner() => owner;

            public IBatchCompletion GetBatch() => batch;

            public List<IBatchCompletion> GetBatches() => batches;

            public object GetState() => state;

            public int GetIndex() => index;

            public void DoneWithObjects()
            {
                batch?.DoneWithObjects();
                if (batches != null)
                {
                    foreach (IBatchCompletion completion in batches)
                    {
                        completion?.DoneWithObjects();
                    }
                }
                // An element that was put back has its parent again and stays alive.
                if (batch == null && ((Bindings.ObjectInstance)element).Parent == null)
                {
                    element.DestroyInstance();
                    element.definition?.DestroyInstance(element);
                }
            }
        }

        /// <summary>
        /// Handle for a process override that was taken out while the inherited process was
        /// restored in its slot: ResolveProcessHandle swaps the override back in; once the removal
        /// is final the override, if it was not put back, is destroyed.
        /// </summary>
        private sealed class ProcessHandleImpl : IBatchCompletion
        {
            private readonly ObjectDefinition model;
            private readonly Definitions.ProcessElement process;
            private readonly Definitions.ProcessElement replacement;

            public ProcessHandleImpl(ObjectDefinition model, Definitions.ProcessElement process, Definitions.ProcessElement replacement)
            {
                this.model = model;
                this.process = process;
                this.replacement = replacement;
            }

            /// <summary>The model whose process slot the handle restores.</summary>
            public ObjectDefinition GetModel() => model;

            /// <summary>The overriding process that was taken out.</summary>
            public Definitions.ProcessElement GetProcess() => process;

            /// <summary>The inherited process restored in its place.</summary>
            public Definitions.ProcessElement GetReplacement() => replacement;

            public void DoneWithObjects()
            {
                if (process != null && ((Bindings.ObjectInstance)process).Parent == null)
                {
                    process.DestroyInstance();
                    process.definition?.DestroyInstance(process);
                }
            }
        }

        /// <summary>
        /// A removed placed object or station, with the records of what was removed with it
        /// (its nodes, attached objects or links) and the data handlers kept for it.
        /// </summary>
        internal class ElementInstanceRecord : InstanceRemovalRecord, IObjectCompletion
        {
            private readonly ObjectDefinition owner;
            private readonly IExportContext2 instance;
            private readonly Dictionary<Guid, List<object>> defaults;
            private readonly List<InstanceRemovalRecord> children;
            private readonly int index;
            private bool restored;

            public ElementInstanceRecord(ObjectDefinition owner, IExportContext2 instance, Dictionary<Guid, List<object>> defaults, List<InstanceRemovalRecord> children, int index)
            {
                this.owner = owner;
                this.instance = instance;
                this.defaults = defaults;
                this.children = children;
                this.index = index;
            }

            public ObjectDefinition GetOwner() => owner;

            public IExportContext2 GetObject() => instance;

            public Dictionary<Guid, List<object>> GetDefaults() => defaults;

            public List<InstanceRemovalRecord> GetChildren() => children;

            public int GetIndex() => index;

            public bool IsRestored() => restored;

            public void MarkRestored()
            {
                restored = true;
            }

            /// <summary>
            /// What a record must redo after the object is back and registered (a link rejoins
            /// its networks).
            /// </summary>
            public virtual void DoAdditionalRestoration()
            {
            }

            public void DoneWithObjects()
            {
                if (children != null)
                {
                    foreach (InstanceRemovalRecord child in children)
                    {
                        child?.DoneWithObjects();
                    }
                }
                if (!restored)
                {
                    instance.DestroyInstance();
                    instance.definition?.DestroyInstance(instance);
                }
            }
        }

        /// <summary>
        /// A removed link and the networks it was taken out of.
        /// </summary>
        private sealed class LinkRemovalRecord : ElementInstanceRecord
        {
            private readonly List<NetworkElement> networks;

            public LinkRemovalRecord(ObjectDefinition owner, RouteLink link, Dictionary<Guid, List<object>> defaults, List<InstanceRemovalRecord> children, List<NetworkElement> networks, int index)
                : base(owner, link, defaults, children, index)
            {
                this.networks = networks;
            }

            public override void DoAdditionalRestoration()
            {
                if (networks == null)
                {
                    return;
                }
                RouteLink link = (RouteLink)GetObject();
                foreach (NetworkElement network in networks)
                {
                    network.HandleLinkAdded(link);
                    GetOwner().NotifyConnectorAdded(network);
                }
            }
        }

        /// <summary>
        /// Removes the stations of an object being removed, keeping their records.
        /// </summary>
        private sealed class ObjectCollector
        {
            public ObjectDefinition Owner;

            public List<InstanceRemovalRecord> Collected;

            internal void CollectObject(FacilityNode node)
            {
                InstanceRemovalRecord record = Owner.RemoveStation(node);
                if (record != null)
                {
                    Collected.Add(record);
                }
            }
        }

        /// <summary>
        /// Removes the links of a station being removed, keeping their records. A link already
        /// removed (through the station's other list) gives no record.
        /// </summary>
        private sealed class TupleCollector
        {
            public ObjectDefinition Owner;

            public List<InstanceRemovalRecord> Collected;

            internal void CollectTuple(RouteLink link)
            {
                InstanceRemovalRecord record = Owner.RemoveLink(link, Phase.Start);
                if (record != null)
                {
                    Collected.Add(record);
                }
            }

            internal void CollectTupleAgain(RouteLink link)
            {
                CollectTuple(link);
            }
        }

        // The pieces DestroyObjectInstance and DestroyStationLinks hand to ForEach.

        /// <summary>
        /// A station of an object being destroyed goes with it, whatever its ParentObject says.
        /// </summary>
        private void DestroyNestedStation(FacilityNode node)
        {
            DestroyStationLinks(node);
        }

        private void DestroyNestedObject(IExportContext2 child)
        {
            DestroyObjectInstance(child);
        }

        private void DestroyInboundLink(RouteLink link)
        {
            DestroyLink(link);
        }

        private void DestroyOutboundLink(RouteLink link)
        {
            DestroyLink(link);
        }
    }
}
