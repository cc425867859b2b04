/*
 * Takes model elements, processes, object instances, stations and links out of this definition,
 * either with a removal record that undo can replay or permanently, and puts recorded items back.
 * Each removal follows the same shape: detach the item and its dependents, remove it from the list
 * that owns it by its RunSpaceIndex, clear its parent and name-scope entry, renumber the items
 * after it, then notify. Restores reverse this from the record, restoring children only after
 * their parent. The same class also sends change notifications to listeners across the definition
 * and its child facilities, and BusyGuard can hold that work off and mark it pending. Callers
 * subscribe to that notification pass through a thread-safe delegate field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using App.Inventory;
using Bindings;
using Calendars;
using ComponentExtensions;
using Definitions;
using Experimentation;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using PropertyGrid;
using Recording;
using Schedules;
using Tables;
using ElementDefinition = Hosting.ElementDefinition;
using EventDefinition = Recording.EventDefinition;
using ObjectReferenceProperty = ModelElements.ObjectReferenceProperty;
using ResourceInfoLogExpression = DataTable2.ResourceInfoLogExpression;

namespace Storage
{
    internal partial class ObjectDefinition : Hosting.ElementDefinition
    {
        /// <summary>
        /// Removes the object from the active collections.
        /// </summary>
        /// <remarks>The object is still active after removal to support undo/redo operations.</remarks>
        public IObjectCompletion RemoveElementWithRecord(ModelElement element)
        {
            // Only elements owned by this definition can be removed; any other element gets null
            // and nothing changes.
            if (element.Parent != this)
            {
                return null;
            }
            object state = null;
            // Process elements keep their own list and handle/batch bookkeeping, so they take the
            // node path and return its record instead.
            ProcessElement process = element as ProcessElement;
            if (process != null)
            {
                return RemoveNodeWithRecord(process);
            }
            // The state returned here is stored in the record and handed back to NotifyRestored on
            // restore; it may be null.
            state = element.NotifyRemoving();
            NotifyElementRemoved(element);
            // Position is the removed slot, or -1 when the element's RunSpaceIndex was stale;
            // RenumberFrom below treats -1 as 0 and renumbers the whole list.
            int position = RemoveIndexed<ModelElement>((Collection<ModelElement>)Elements, element);
            // Network elements are also tracked in Connectors, so they must leave that list too or
            // a restored copy would appear twice.
            NetworkElement connector = element as NetworkElement;
            if (connector != null)
            {
                Connectors.Remove(connector);
            }
            ((ObjectInstance)element).Parent = null;
            // The parent is cleared before the name is dropped from the scope, and the element
            // object itself is kept so undo can re-add the same instance.
            GetNameScope().Remove(element.InstanceName, element);
            // Example: Elements [a, b, c] with b removed at 1 leaves [a, c], and c.RunSpaceIndex
            // is set from 2 to 1.
            RenumberFrom<ModelElement>((Collection<ModelElement>)Elements, position);
            NotifyElementChanged(element);
            // Listeners and subclass hooks run only after the lists and indices are consistent
            // again.
            RemoveElementInternal(element);
            if (elementRemoved != null)
            {
                elementRemoved.Invoke(this, new ProcessAddedEventArgs(element));
            }
            // No batch or batch list is needed for a plain element; only process records carry
            // those.
            return new ElementRemovalRecord(element, this, null, null, state);
        }

        /// <summary>
        /// Restores the object to the active collections.
        /// </summary>
        public ModelElement RestoreElement(IObjectCompletion completion)
        {
            // Expects the ElementRemovalRecord built by RemoveElementWithRecord or
            // RemoveNodeWithRecord; a record owned by another definition returns null.
            ElementRemovalRecord record = completion as ElementRemovalRecord;
            if (record.GetOwner() == this)
            {
                // Process records go back through RestoreNode, which handles the
                // handle-or-reinsert choice.
                if (record.GetElement() is ProcessElement)
                {
                    return RestoreNode(record);
                }
                // Parent is set before insertion so code reacting to the insert already sees this
                // definition as owner.
                record.GetElement().Parent = this;
                InsertElement(record.GetElement(), record.GetIndex());
                OnElementInserted(record.GetElement(), record.GetIndex());
                // Elements whose NotifyRemoving returned no state are not told they were restored.
                if (record.GetState() != null)
                {
                    record.GetElement().NotifyRestored(record.GetState());
                }
                NotifyElementAdded(record.GetElement());
                return record.GetElement();
            }
            return null;
        }

        /// <summary>
        /// Restores the object instance to the simulation.
        /// </summary>
        public IExportContext2 RestoreObject(InstanceRemovalRecord removal)
        {
            // Only ElementInstanceRecord records are handled here; any other record type gives
            // null without any change.
            ElementInstanceRecord record = removal as ElementInstanceRecord;
            if (record != null)
            {
                // A record can only be replayed into the definition that produced it, and only
                // once; both cases throw InvalidOperationException rather than corrupt the lists.
                if (record.GetOwner() != this)
                {
                    throw new InvalidOperationException("Trying to restore an object to a different definition than it was removed from");
                }
                if (record.IsRestored())
                {
                    throw new InvalidOperationException("Trying to restore an object twice");
                }
                // Both scopes wrap the reinsertion and the recursive child restores, so
                // intermediate states are not acted on until everything is back.
                using (BeginSuspension())
                {
                    using (record.GetObject().GetNestingCounter().CreateScope())
                    {
                        // Stations, links and other objects each live in a different list, so the
                        // insertion call is chosen by type; stations and plain objects return to
                        // their recorded index, while links are added without one.
                        if (record.GetObject() is FacilityNode)
                        {
                            InsertProcess(record.GetObject() as FacilityNode, false, record.GetIndex());
                        }
                        else
                        {
                            RouteLink link = record.GetObject() as RouteLink;
                            if (link != null)
                            {
                                AddNode(link);
                            }
                            else
                            {
                                InsertModelObject(record.GetObject(), false, record.GetIndex());
                            }
                        }
                        // The defaults captured at removal are passed back here so the recreated
                        // object gets its earlier data.
                        NotifyObjectCreated(record.GetObject(), record.GetDefaults());
                        NotifyObjectDeleted(record.GetObject());
                        if (record.GetObject() is FacilityNode)
                        {
                            NotifyProcessInserted(record.GetObject() as FacilityNode, record.GetIndex());
                        }
                        else
                        {
                            OnObjectInserted(record.GetObject(), record.GetIndex());
                        }
                        // Property expressions are recompiled after insertion so that they resolve
                        // against the object's restored context.
                        record.GetObject().propertyGroup.CompileAll();
                        // The record is marked before the children are restored, so a second
                        // replay of this record is refused even while its children are being
                        // processed.
                        record.MarkRestored();
                        if (record.GetChildren() != null)
                        {
                            // Child records were collected when the parent was removed; each is
                            // restored recursively through this same method.
                            foreach (InstanceRemovalRecord child in record.GetChildren())
                            {
                                RestoreObject(child);
                            }
                        }
                    }
                }
                // Extra restoration defined by the record type runs outside the suspension and
                // nesting scopes, after every child is back.
                record.DoAdditionalRestoration();
                // Re-registers with the parent only after the scopes are disposed, mirroring the
                // DefaultObjects.Remove done at removal.
                record.GetObject().GetParentObject()?.DefaultObjects.Add(record.GetObject());
                // Rebinding the owning property happens last so the reference points at the fully
                // restored object.
                record.GetObject().GetOwnerProperty()?.RebindReferencedObject(record.GetObject());
                return record.GetObject();
            }
            return null;
        }

        /// <summary>
        /// Removes the object instance from the simulation.
        /// </summary>
        /// <remarks>The object is still active after removal to support undo/redo operations.</remarks>
        public virtual InstanceRemovalRecord RemoveObjectInstance(IExportContext2 instance)
        {
            // Instances owned by another definition get null; the caller receives no record and
            // nothing is removed.
            if (instance.Parent != this)
            {
                return null;
            }
            // Pending changes are applied before removal so that the record captures the current
            // state.
            ApplyChanges(ChangeFlags.All);
            FacilityNode node = instance as FacilityNode;
            if (node != null)
            {
                // A station nested under a parent object is not removed on its own here; the call
                // returns null.
                if (node.ParentObject != null)
                {
                    return null;
                }
                return RemoveStation(node);
            }
            RouteLink link = instance as RouteLink;
            if (link != null)
            {
                // Links are removed with Phase.Start, which RemoveLink forwards to the owning
                // property's link-removed handler.
                return RemoveLink(link, Phase.Start);
            }
            return RemoveObjectRecursive(instance);
        }

        /// <summary>
        /// Removes item from items, using its RunSpaceIndex as a fast path when that slot really
        /// holds this same object, and returns that index. If the index is out of range or points
        /// at another item, it falls back to a search-and-remove and returns -1 so the caller's
        /// renumbering starts at 0. Example: items [x, y, z] with y.RunSpaceIndex 1 removes slot 1
        /// and returns 1; with a stale y.RunSpaceIndex of 2, z is found there instead, so Remove(y)
        /// runs and -1 is returned.
        /// </summary>
        private static int RemoveIndexed<T>(List<T> items, T item) where T : ModelElement
        {
            // Reference comparison is used so that an overridden equality operator cannot make a
            // different item match.
            if (item.RunSpaceIndex >= 0 && item.RunSpaceIndex < items.Count && (object)items[item.RunSpaceIndex] == (object)item)
            {
                items.RemoveAt(item.RunSpaceIndex);
                return item.RunSpaceIndex;
            }
            items.Remove(item);
            return -1;
        }

        /// <summary>
        /// Resets RunSpaceIndex for every item from start to the end of the list, so indices again
        /// equal list positions; a negative start is clamped to 0, and a start at or beyond Count
        /// does nothing.
        /// </summary>
        private static void RenumberFrom<T>(List<T> items, int start) where T : ModelElement
        {
            for (int index = Math.Max(0, start); index < items.Count; index++)
            {
                items[index].RunSpaceIndex = index;
            }
        }

        /// <summary>
        /// Same rule as the List overload, for Collection-backed lists such as Elements.
        /// </summary>
        private static int RemoveIndexed<T>(Collection<T> items, T item) where T : ModelElement
        {
            if (item.RunSpaceIndex >= 0 && item.RunSpaceIndex < items.Count && (object)items[item.RunSpaceIndex] == (object)item)
            {
                items.RemoveAt(item.RunSpaceIndex);
                return item.RunSpaceIndex;
            }
            items.Remove(item);
            return -1;
        }

        /// <summary>
        /// Same renumbering as the List overload, for Collection-backed lists; with start -1 every
        /// item is renumbered.
        /// </summary>
        private static void RenumberFrom<T>(Collection<T> items, int start) where T : ModelElement
        {
            for (int index = Math.Max(0, start); index < items.Count; index++)
            {
                items[index].RunSpaceIndex = index;
            }
        }

        /// <summary>
        /// Removes an object, its nested stations and its attached objects, and builds a record
        /// whose child list lets RestoreObject rebuild the whole tree.
        /// </summary>
        private InstanceRemovalRecord RemoveObjectRecursive(IExportContext2 instance)
        {
            ObjectCollector collector = new ObjectCollector();
            collector.Owner = this;
            collector.Collected = new List<InstanceRemovalRecord>();
            // Nested stations are handed to the collector, which shares Collected with the loop
            // below so their records nest in this record too.
            instance.NodeInstances.ForEach(new Action<FacilityNode>(collector.CollectObject));
            int index, position;
            Dictionary<Guid, List<object>> defaults;
            // Children are removed first, and each yields its own record nested in this one so
            // restore can rebuild them. Iterating an array copy keeps the loop valid even if
            // removing a child changes DefaultObjects.
            foreach (IExportContext2 child in Enumerable.OrderBy<IExportContext2, int>(instance.AttachedObjects.ToArray(), DelegateCache.LinkOrderKeySelector ?? (DelegateCache.LinkOrderKeySelector = new Func<IExportContext2, int>(DelegateCache.Instance.GetLinkOrderKey))))
            {
                FacilityNode node = child as FacilityNode;
                if (node != null)
                {
                    // Attached stations go through RemoveStation so their links are recorded with
                    // them; other attached objects recurse.
                    collector.Collected.Add(RemoveStation(node));
                }
                else
                {
                    collector.Collected.Add(RemoveObjectRecursive(child));
                }
            }
            NotifyElementRemoved(instance);
            // The index is read before removal because RemoveIndexed and RenumberFrom rewrite
            // RunSpaceIndex; this value is where restore reinserts the object.
            index = instance.RunSpaceIndex;
            position = RemoveIndexed<IExportContext2>(ModelObjects, instance);
            ((ObjectInstance)instance).Parent = null;
            GetNameScope().Remove(instance.InstanceName, instance);
            RenumberFrom<IExportContext2>(ModelObjects, position);
            NotifyElementChanged(instance);
            NotifyObjectUpdated(instance);
            // Defaults are queried after the object has left the lists, and their result is kept
            // in the record for NotifyObjectCreated on restore.
            defaults = QueryObjectDataWithFilter(instance, ToggleState.Enabled);
            OnObjectRemoved(instance);
            // Mirrors the DefaultObjects.Add that RestoreObject performs after restoring.
            instance.GetParentObject()?.DefaultObjects.Remove(instance);
            return new ElementInstanceRecord(this, instance, defaults, collector.Collected, index);
        }

        /// <summary>
        /// Permanently removes an instance with no record, destroying its nested stations and
        /// attached objects first; notify only controls the NotifyElementChanged call, and the
        /// other notifications always run.
        /// </summary>
        public virtual void DestroyObjectInstance(IExportContext2 instance, bool notify = true)
        {
            if (instance.Parent != this)
            {
                return;
            }
            // As with RemoveObjectInstance, pending changes are applied before anything is torn
            // down.
            ApplyChanges(ChangeFlags.All);
            FacilityNode node = instance as FacilityNode;
            if (node != null)
            {
                DestroyStation(node);
                return;
            }
            RouteLink link = instance as RouteLink;
            if (link != null)
            {
                DestroyLink(link);
                return;
            }
            // Nested stations and attached objects are destroyed before the instance itself, so
            // they never refer to a destroyed parent.
            instance.NodeInstances.ForEach(new Action<FacilityNode>(DestroyNestedStation));
            instance.AttachedObjects.ForEach(new Action<IExportContext2>(DestroyNestedObject));
            instance.DestroyInstance();
            NotifyElementRemoved(instance);
            int position = RemoveIndexed<IExportContext2>(ModelObjects, instance);
            // Both the instance and its definition are asked to destroy it, the instance first and
            // its definition after it leaves ModelObjects.
            instance.definition.DestroyInstance(instance);
            ((ObjectInstance)instance).Parent = null;
            GetNameScope().Remove(instance.InstanceName, instance);
            RenumberFrom<IExportContext2>(ModelObjects, position);
            if (notify)
            {
                NotifyElementChanged(instance);
            }
            NotifyObjectUpdated(instance);
            QueryObjectData(instance);
            OnObjectRemoved(instance);
        }

        /// <summary>
        /// Removes a link with a record that also keeps the affected network elements, so undo can
        /// reconnect them.
        /// </summary>
        public InstanceRemovalRecord RemoveLink(RouteLink link, Phase phase = Phase.Start)
        {
            if (link.Parent != this)
            {
                return null;
            }
            // The network list is taken before any change, because it is both updated now and
            // stored in the record.
            List<NetworkElement> connectors = link.GetNetworks(true);
            int index, position;
            Dictionary<Guid, List<object>> defaults;
            foreach (NetworkElement connector in connectors)
            {
                // Each network element drops the link and is then reported to listeners through
                // NotifyConnectorAdded.
                connector.HandleLinkRemoved(link);
                NotifyConnectorAdded(connector);
            }
            NotifyElementRemoved(link);
            index = link.RunSpaceIndex;
            position = RemoveIndexed<IExportContext2>(ModelObjects, link);
            // A link is listed in both ModelObjects and RouteLinks, and it must leave both.
            RouteLinks.Remove(link);
            ((ObjectInstance)link).Parent = null;
            GetNameScope().Remove(link.InstanceName, link);
            // The link is unhooked from its start node's outbound list and its end node's inbound
            // list only when a start node is set.
            if (link.startNode != null)
            {
                link.startNode.OutboundLinkList.Remove(link);
                link.endNode.InboundLinkList.Remove(link);
            }
            RenumberFrom<IExportContext2>(ModelObjects, position);
            NotifyElementChanged(link);
            // The owning property is told after the link has left all lists, and gets the phase
            // and this definition as the remover.
            link.GetOwnerProperty()?.OnReferencedLinkRemoved(link, phase, this);
            NotifyObjectUpdated(link);
            defaults = QueryObjectDataWithFilter(link, ToggleState.Enabled);
            OnObjectRemoved(link);
            // The record stores the index captured before removal and the networks list from the
            // start of the method.
            return new LinkRemovalRecord(this, link, defaults, null, connectors, index);
        }

        /// <summary>
        /// Permanent counterpart of RemoveLink: it takes the same steps, without a record and with
        /// instance and definition destruction.
        /// </summary>
        public void DestroyLink(RouteLink link)
        {
            if (link.Parent != this)
            {
                return;
            }
            int position;
            foreach (NetworkElement connector in link.GetNetworks(true))
            {
                connector.HandleLinkRemoved(link);
                NotifyConnectorAdded(connector);
            }
            link.DestroyInstance();
            NotifyElementRemoved(link);
            position = RemoveIndexed<IExportContext2>(ModelObjects, link);
            RouteLinks.Remove(link);
            link.definition.DestroyInstance(link);
            ((ObjectInstance)link).Parent = null;
            GetNameScope().Remove(link.InstanceName, link);
            if (link.startNode != null)
            {
                link.startNode.OutboundLinkList.Remove(link);
                link.endNode.InboundLinkList.Remove(link);
            }
            RenumberFrom<IExportContext2>(ModelObjects, position);
            NotifyElementChanged(link);
            NotifyObjectUpdated(link);
            QueryObjectData(link);
            OnObjectRemoved(link);
        }

        /// <summary>
        /// Sets each process's RunSpaceIndex to its position in Processes, starting at 0; the next
        /// three methods do the same for Elements, FacilityNodes and ModelObjects.
        /// </summary>
        private void IndexNodes()
        {
            int index = 0;
            foreach (ProcessElement process in Processes)
            {
                process.RunSpaceIndex = index++;
            }
        }

        private void IndexElements()
        {
            int index = 0;
            foreach (ModelElement element in Elements)
            {
                element.RunSpaceIndex = index++;
            }
        }

        private void IndexStations()
        {
            int index = 0;
            foreach (FacilityNode node in FacilityNodes)
            {
                node.RunSpaceIndex = index++;
            }
        }

        private void IndexObjects()
        {
            int index = 0;
            foreach (IExportContext2 instance in ModelObjects)
            {
                instance.RunSpaceIndex = index++;
            }
        }

        /// <summary>
        /// External nodes are numbered through SortOrder rather than RunSpaceIndex.
        /// </summary>
        private void IndexTracks()
        {
            int index = 0;
            foreach (ExternalNodeElement node in Nodes)
            {
                node.SortOrder = index++;
            }
        }

        /// <summary>
        /// Removes the process's slot from Processes; process.RunSpaceIndex must be a valid index
        /// into that list or the lookup throws.
        /// </summary>
        private void RemoveNode(ProcessElement process, bool destroy)
        {
            ProcessElement current = Processes[process.RunSpaceIndex];
            // When another process now occupies that slot, that one is released before removal,
            // and it is the entry actually removed.
            if (current != process)
            {
                ReleaseNode(current, destroy);
            }
            int position = RemoveIndexed<ProcessElement>(Processes, current);
            RemoveName(current.InstanceName, current);
            RenumberFrom<ProcessElement>(Processes, position);
            NotifyElementChanged(current);
            if (elementRemoved != null)
            {
                // The removed event and OnProcessRemoved receive the process that was passed in,
                // not the entry taken from the slot.
                elementRemoved.Invoke(this, new ProcessAddedEventArgs(process));
            }
            OnProcessRemoved(process, destroy);
        }

        /// <summary>
        /// Detaches a process only when this definition owns it; destroy decides whether the
        /// instance and its definition are also destroyed, and the parent is cleared either way.
        /// </summary>
        private void ReleaseNode(ProcessElement process, bool destroy)
        {
            if (process.Parent == this)
            {
                if (destroy)
                {
                    process.DestroyInstance();
                }
                NotifyElementRemoved(process);
                if (destroy)
                {
                    process.definition.DestroyInstance(process);
                }
                ((ObjectInstance)process).Parent = null;
            }
        }

        /// <summary>
        /// Non-override processes are released, destroyed and removed; an override with an
        /// interface index is turned into a handle instead; an override with index -1 is left
        /// unchanged.
        /// </summary>
        public void DestroyNode(ProcessElement process)
        {
            if (process.Parent == this)
            {
                if (!process.isOverride)
                {
                    ReleaseNode(process, true);
                    RemoveNode(process, true);
                    return;
                }
                if (process.isOverride && process.interfaceProcessIndex != -1)
                {
                    CreateProcessHandle(process);
                }
            }
        }

        /// <summary>
        /// A process counts as active when this definition owns it and it is either not an override
        /// or has an interface index other than -1; RemoveNodeWithRecord acts on nothing else.
        /// </summary>
        public bool IsActiveNode(ProcessElement process)
        {
            return process.Parent == this && (!process.isOverride || process.interfaceProcessIndex != -1);
        }

        /// <summary>
        /// Removes a process with a record for undo, by one of two paths chosen by its interface
        /// index.
        /// </summary>
        public IObjectCompletion RemoveNodeWithRecord(ProcessElement process)
        {
            if (IsActiveNode(process))
            {
                List<IBatchCompletion> batches = new List<IBatchCompletion>();
                IBatchCompletion batch = null;
                // A process with an interface index is not removed from the list; a handle is
                // created and the returned batch is what restore resolves.
                if (process.interfaceProcessIndex != -1)
                {
                    batch = CreateProcessHandle(process);
                }
                else
                {
                    // Replacements are recorded into batches before the process is released and
                    // removed, without destroying it, so undo can bring back both.
                    RecordProcessReplacement(process, batches);
                    ReleaseNode(process, false);
                    RemoveNode(process, false);
                }
                return new ElementRemovalRecord(process, this, batch, batches, null);
            }
            return null;
        }

        /// <summary>
        /// Undo for RemoveNodeWithRecord: a record without a batch means the process left the list
        /// and is put back at its index, while a record with a batch means a handle was made and is
        /// resolved.
        /// </summary>
        public ProcessElement RestoreNode(IObjectCompletion completion)
        {
            ElementRemovalRecord record = completion as ElementRemovalRecord;
            if (record.GetOwner() == this)
            {
                ProcessElement process = null;
                if (record.GetBatch() == null)
                {
                    process = record.GetElement() as ProcessElement;
                    ((ObjectInstance)process).Parent = this;
                    NotifyElementAdded((ModelElement)process);
                    InsertTransporter(process, record.GetIndex());
                }
                else
                {
                    process = ResolveProcessHandle(record.GetBatch());
                }
                // The batch list is replayed on both paths; on the handle path it was never
                // filled, so it stays empty.
                AddAutoCompleteChoices(record.GetBatches());
                return process;
            }
            return null;
        }

        /// <summary>
        /// Permanently removes a top-level station owned by this definition; nested stations and
        /// stations owned elsewhere are ignored.
        /// </summary>
        public void DestroyStation(FacilityNode node)
        {
            if (node.Parent != this)
            {
                return;
            }
            if (node.ParentObject != null)
            {
                return;
            }
            DestroyStationLinks(node);
        }

        /// <summary>
        /// Every inbound and outbound link is destroyed before the station itself goes, so no link
        /// is left pointing at a removed node.
        /// </summary>
        private void DestroyStationLinks(FacilityNode node)
        {
            // The link lists are copied first because destroying a link removes it from these same
            // lists, which would break iteration over the originals.
            List<RouteLink> inbound = new List<RouteLink>((IEnumerable<RouteLink>)node.InboundLinkList);
            inbound.ForEach(new Action<RouteLink>(DestroyInboundLink));
            List<RouteLink> outbound = new List<RouteLink>((IEnumerable<RouteLink>)node.OutboundLinkList);
            outbound.ForEach(new Action<RouteLink>(DestroyOutboundLink));
            node.DestroyInstance();
            NotifyElementRemoved(node);
            int position = RemoveIndexed<FacilityNode>(FacilityNodes, node);
            node.definition.DestroyInstance(node);
            ((ObjectInstance)node).Parent = null;
            GetNameScope().Remove(node.InstanceName, node);
            RenumberFrom<FacilityNode>(FacilityNodes, position);
            NotifyElementChanged(node);
            NotifyObjectUpdated(node);
            QueryObjectData(node);
            NotifyProcessRemoved(node);
        }

        /// <summary>
        /// Record-producing counterpart of DestroyStationLinks: links are removed into the
        /// collector's list, which becomes the station record's children.
        /// </summary>
        private InstanceRemovalRecord RemoveStation(FacilityNode node)
        {
            TupleCollector collector = new TupleCollector();
            collector.Owner = this;
            collector.Collected = new List<InstanceRemovalRecord>();
            // Copies are iterated for the same reason as in DestroyStationLinks; inbound and
            // outbound links go through different collector callbacks.
            List<RouteLink> inbound = new List<RouteLink>((IEnumerable<RouteLink>)node.InboundLinkList);
            inbound.ForEach(new Action<RouteLink>(collector.CollectTuple));
            List<RouteLink> outbound = new List<RouteLink>((IEnumerable<RouteLink>)node.OutboundLinkList);
            outbound.ForEach(new Action<RouteLink>(collector.CollectTupleAgain));
            NotifyElementRemoved(node);
            // Index is captured before RemoveIndexed rewrites it, so restore can reinsert the
            // station at the same position.
            int index = node.RunSpaceIndex;
            int position = RemoveIndexed<FacilityNode>(FacilityNodes, node);
            ((ObjectInstance)node).Parent = null;
            GetNameScope().Remove(node.InstanceName, node);
            RenumberFrom<FacilityNode>(FacilityNodes, position);
            NotifyElementChanged(node);
            NotifyObjectUpdated(node);
            Dictionary<Guid, List<object>> defaults = QueryObjectDataWithFilter(node, ToggleState.Enabled);
            NotifyProcessRemoved(node);
            return new ElementInstanceRecord(this, node, defaults, collector.Collected, index);
        }

        /// <summary>
        /// Walks every instance in this definition through a NodeVisitor wrapper, then passes each
        /// kind of definition item to the visitor directly, in a fixed order: properties, states,
        /// events, tokens, tables, rate tables, networks, day patterns, schedules, matrices,
        /// lookups, functions and parameters.
        /// </summary>
        internal void AddAllocationChanged(Action<ISearchableItem> visit)
        {
            NodeVisitor visitor = new NodeVisitor();
            visitor.Visitor = visit;
            AddAllocationChanged(new Action<ObjectInstance>(visitor.VisitNode));
            foreach (PropertyDefinition property in GetRootPropertyGroup().GetProperties())
            {
                visitor.Visitor.Invoke((ISearchableItem)property);
            }
            foreach (StateVariableDefinition state in GetStates())
            {
                visitor.Visitor.Invoke((ISearchableItem)state);
            }
            foreach (EventDefinition definition in GetEvents())
            {
                visitor.Visitor.Invoke((ISearchableItem)definition);
            }
            foreach (TokenDefinition token in GetTokenDefinitions())
            {
                visitor.Visitor.Invoke((ISearchableItem)token);
            }
            foreach (BoundTable table in GetScheduleHelper())
            {
                visitor.Visitor.Invoke((ISearchableItem)table);
            }
            foreach (RateTable rateTable in GetBehaviorHelper())
            {
                visitor.Visitor.Invoke((ISearchableItem)rateTable);
            }
            foreach (NeuralNetworkModel network in GetFacilityHelper())
            {
                visitor.Visitor.Invoke((ISearchableItem)network);
            }
            foreach (DayPattern2 pattern in getExperimentSetup().GetDays())
            {
                visitor.Visitor.Invoke((ISearchableItem)pattern);
            }
            foreach (WorkSchedule schedule in getExperimentSetup().GetSchedules())
            {
                visitor.Visitor.Invoke((ISearchableItem)schedule);
            }
            foreach (ChangeoverMatrix matrix in getRunSetup())
            {
                visitor.Visitor.Invoke((ISearchableItem)matrix);
            }
            foreach (LookupTable lookup in getObjectCollection())
            {
                visitor.Visitor.Invoke((ISearchableItem)lookup);
            }
            foreach (ExpressionFunction function in GetHierarchyHelper())
            {
                visitor.Visitor.Invoke((ISearchableItem)function);
            }
            foreach (InputParameter parameter in GetIndexHelper())
            {
                visitor.Visitor.Invoke((ISearchableItem)parameter);
            }
        }

        /// <summary>
        /// Enumerates related facility definitions for recursive updates; UpdateAll and
        /// SuspendUpdates rely on it and on EnumerateChildFacilities to reach children.
        /// </summary>
        private IEnumerable<ObjectDefinition> EnumerateFacilities()
        {
            return new ParentChainEnumerator(-2) { Owner = this };
        }

        /// <summary>
        /// Visits every instance through a ConditionalVisitor, then every row of every bound table.
        /// </summary>
        private void ForEachTokenInScope(Action<TableRow> visit, Func<ContextFlags, bool> filter = null)
        {
            ConditionalVisitor visitor = new ConditionalVisitor();
            visitor.Visit = visit;
            visitor.Filter = filter;
            AddAllocationChanged(new Action<ObjectInstance>(visitor.VisitIfMatched));
            foreach (BoundTable table in GetScheduleHelper())
            {
                // Row visits happen inside an update scope on the table info, and the scope ends
                // once all rows of that table are done.
                using (table.GetTableInfo().BeginUpdate())
                {
                    // The filter is evaluated once per table against its column definitions; with
                    // no filter, matched is null and counts as false.
                    bool? matched = visitor.Filter?.Invoke(table.GetModel().GetColumnDefinitions());
                    foreach (TableRow row in table.GetTableInfo().Rows)
                    {
                        visitor.Visit.Invoke(row);
                        // A row of a table whose columns pass the filter is visited twice;
                        // otherwise once.
                        if (matched.GetValueOrDefault())
                        {
                            visitor.Visit.Invoke(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visits processes with their steps, model objects, elements, stations, external nodes and
        /// object lists, then experiment instances when a coordinator exists, and finally the
        /// active element if one is set.
        /// </summary>
        private void AddAllocationChanged(Action<ObjectInstance> visit)
        {
            foreach (ProcessElement process in Processes)
            {
                visit.Invoke(process);
                foreach (ModelStep step in process.GetSteps())
                {
                    visit.Invoke(step);
                }
            }
            foreach (IExportContext2 instance in ModelObjects)
            {
                visit.Invoke(instance);
            }
            foreach (ModelElement element in Elements)
            {
                visit.Invoke(element);
            }
            foreach (FacilityNode node in FacilityNodes)
            {
                visit.Invoke(node);
            }
            foreach (ExternalNodeElement externalNode in Nodes)
            {
                visit.Invoke(externalNode);
            }
            foreach (ObjectList list in GetProcessHelper())
            {
                visit.Invoke(list);
            }
            if (Coordinator != null)
            {
                foreach (Experiment2 experiment in Coordinator.GetExperiments())
                {
                    foreach (ObjectInstance item in experiment.GetInstances())
                    {
                        visit.Invoke(item);
                    }
                }
            }
            if (ActiveElement != null)
            {
                visit.Invoke(ActiveElement);
            }
        }

        /// <summary>
        /// Runs the partial update, then handles any refresh that was deferred while updates were
        /// suspended, and clears the flag.
        /// </summary>
        private void RefreshState()
        {
            RunUpdate();
            ProcessUpdateState(refreshPending);
            refreshPending = false;
        }

        /// <summary>
        /// Returns true when any definition in flags is an object reference property with
        /// non-default values; RunUpdate uses this as its filter for bound tables.
        /// </summary>
        private static bool HasActiveTimer(ContextFlags flags)
        {
            using (List<PropertyDefinition>.Enumerator enumerator = flags.GetDefinitionCursor())
            {
                while (enumerator.MoveNext())
                {
                    ObjectReferenceProperty reference = enumerator.Current as ObjectReferenceProperty;
                    if (reference != null && reference.HasNonDefaultValues())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Error-list change and reset suspension is held for the whole update; when there is no
        /// coordinator or error list the using statements receive null and do nothing.
        /// </summary>
        internal void RunUpdate()
        {
            using (Coordinator?.ObjectErrors()?.SuspendChanges())
            {
                using (Coordinator?.ObjectErrors()?.SuspendResets())
                {
                    // Branch scope limits notification to items owned by this definition, recurse
                    // false keeps the update to this definition only, and the delegates are cached
                    // in static fields on first use.
                    UpdateAll(DelegateCache.PartialRefreshAction ?? (DelegateCache.PartialRefreshAction = new Action<IParentChangeListener>(DelegateCache.Instance.RefreshPartially)), ChangeHandlers.Branch, false, null, Filters.ElementFilter ?? (Filters.ElementFilter = new Func<ContextFlags, bool>(HasActiveTimer)), ChangeHandlerDefaults.Initial);
                }
            }
        }

        /// <summary>
        /// Holds off logic triggered by property updates in IIntelligentObject elements (and their children).
        /// </summary>
        public IDisposable SuspendUpdates()
        {
            // A BusyGuard scope is taken on this definition and on each child facility; disposing
            // the returned group ends all of them.
            List<IDisposable> scopes = new List<IDisposable>();
            scopes.Add(BusyGuard.CreateScope());
            foreach (ObjectDefinition child in EnumerateChildFacilities())
            {
                scopes.Add(child.BusyGuard.CreateScope());
            }
            return new DisposableGroup(scopes.ToArray());
        }

        /// <summary>
        /// Reports only this definition's own guard; a child suspended through its own guard does
        /// not make this return true.
        /// </summary>
        public bool IsUpdateSuspended()
        {
            return BusyGuard.IsActive;
        }

        /// <summary>
        /// Sends action to this definition's listeners, experiment and breakpoint listeners, and,
        /// when recurse is set, to each facility from EnumerateFacilities.
        /// </summary>
        private void UpdateAll(Action<IParentChangeListener> action, ChangeHandlers scope = ChangeHandlers.Leaf, bool recurse = true, Func<ObjectDefinition, IDisposable> childScope = null, Func<ContextFlags, bool> filter = null, ChangeHandlerDefaults defaults = ChangeHandlerDefaults.Initial)
        {
            // While updates are suspended nothing is sent; a recursive request marks
            // refreshPending so RefreshState can run later, while a non-recursive one such as
            // RunUpdate is dropped.
            if (BusyGuard.IsActive)
            {
                if (recurse)
                {
                    refreshPending = true;
                }
                return;
            }
            NotifyAllChildren(action, scope, filter, defaults);
            if (Coordinator != null)
            {
                foreach (Experiment2 experiment in Coordinator.GetExperiments())
                {
                    experiment.ForEachChild(action);
                }
                foreach (BreakpointItem breakpoint in Coordinator.GetBreakpoints())
                {
                    foreach (IParentChangeListener listener in breakpoint.GetGridItems())
                    {
                        if (listener != null)
                        {
                            action.Invoke(listener);
                        }
                    }
                }
            }
            if (recurse)
            {
                // Each facility may be wrapped in a scope from childScope, and is notified without
                // the filter, so table rows there are visited once each.
                foreach (ObjectDefinition child in EnumerateFacilities())
                {
                    using (childScope?.Invoke(child))
                    {
                        child.NotifyAllChildren(action, scope, null, defaults);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first: each listener gets the action before its own listeners, which are reached
        /// when the listener is itself a listener source.
        /// </summary>
        private static void NotifyListeners(IListenerSource source, Action<IParentChangeListener> action)
        {
            if (source != null)
            {
                foreach (IParentChangeListener listener in source.Listeners)
                {
                    action.Invoke(listener);
                    NotifyListeners(listener as IListenerSource, action);
                }
            }
        }

        /// <summary>
        /// Sends the action to every listener this definition holds, in a fixed order. With Leaf
        /// scope all items are included; with any other scope only items for which IsOwnedBy(this)
        /// is true, so inherited items are skipped.
        /// </summary>
        private void NotifyAllChildren(Action<IParentChangeListener> action, ChangeHandlers scope = ChangeHandlers.Leaf, Func<ContextFlags, bool> filter = null, ChangeHandlerDefaults defaults = ChangeHandlerDefaults.Initial)
        {
            ChangeDispatcher dispatcher = new ChangeDispatcher();
            dispatcher.Handler = action;
            dispatcher.ScopeMode = scope;
            dispatcher.Owner = this;
            // Graphics settings entries are notified unless the Final defaults mode is requested.
            if (defaults != ChangeHandlerDefaults.Final)
            {
                graphicsSettings.ApplyToEntries(dispatcher.Handler);
            }
            IParentChangeListener primary, secondary, tertiary;
            // Each bound table and its model are notified as separate listeners before any other
            // item.
            foreach (BoundTable table in GetScheduleHelper())
            {
                dispatcher.Handler.Invoke((IParentChangeListener)table);
                dispatcher.Handler.Invoke((IParentChangeListener)table.GetModel());
            }
            dispatcher.ObjectHandler = new Action<PropertyInstance>(dispatcher.DispatchObject);
            // The object handler is assigned before rows are dispatched, and the filter decides
            // which tables' rows are visited twice.
            ForEachTokenInScope(new Action<TableRow>(dispatcher.DispatchResource), filter);
            foreach (ProcessElement process in Processes)
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || process.IsOwnedBy(this))
                {
                    foreach (ModelStep step in process.GetSteps())
                    {
                        // Steps produce an exclusion editor on request; steps returning null have
                        // nothing to notify.
                        IParentChangeListener editor = step.CreateExclusionEditor();
                        if (editor != null)
                        {
                            dispatcher.Handler.Invoke(editor);
                        }
                    }
                }
            }
            foreach (ChangeoverMatrix matrix in getRunSetup())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || matrix.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)matrix);
                }
            }
            foreach (StateVariableDefinition state in GetStates())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || state.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)state);
                }
            }
            foreach (BoundTable table in GetScheduleHelper())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || table.IsOwnedBy(this))
                {
                    // Table state variables go through a handler created on first use and reused
                    // for every later table.
                    table.GetModel().ForEachState(dispatcher.TableHandler ?? (dispatcher.TableHandler = new Action<StateVariableDefinition>(dispatcher.DispatchTable)));
                }
            }
            foreach (WorkSchedule schedule in getExperimentSetup().GetSchedules())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || schedule.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)schedule);
                    foreach (WorkPeriodException exception in schedule.WorkPeriodExceptions)
                    {
                        if (dispatcher.ScopeMode == ChangeHandlers.Leaf || exception.IsOwnedBy(this))
                        {
                            foreach (IParentChangeListener listener in exception.GetParentChangeListeners())
                            {
                                if (listener != null)
                                {
                                    dispatcher.Handler.Invoke(listener);
                                }
                            }
                        }
                    }
                }
            }
            foreach (TableSchedule tableSchedule in getExperimentSetup().GetExceptions())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || tableSchedule.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)tableSchedule);
                    // Table schedules are notified themselves and then, recursively, every nested
                    // listener they expose.
                    NotifyListeners((IListenerSource)tableSchedule, dispatcher.Handler);
                }
            }
            foreach (DayPattern2 pattern in getExperimentSetup().GetDays())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || pattern.IsOwnedBy(this))
                {
                    foreach (WorkPeriod period in pattern.WorkPeriods)
                    {
                        if (dispatcher.ScopeMode == ChangeHandlers.Leaf || period.IsOwnedBy(this))
                        {
                            foreach (IParentChangeListener listener in period.GetEvaluatorItems())
                            {
                                if (listener != null)
                                {
                                    dispatcher.Handler.Invoke(listener);
                                }
                            }
                        }
                    }
                }
            }
            foreach (ResourceLogExpression expression in getAnimationSettings())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (ResourceStateLogExpression expression in getTagCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (ResourceCapacityLogExpression expression in getDataCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (TaskLogExpression expression in getStateCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (IExpressionColumn column in getStatisticsSettings())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || column.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)column);
                }
            }
            foreach (ResourceInfoLogExpression expression in getSourceCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (ConstraintExpression expression in getExpressionStore())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (TransporterLogExpression expression in getResourceSettings())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (MaterialUsageLogExpression expression in getViewSettings())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (InventoryReviewLogExpression expression in getTaskSettings())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (StateObservationExpression expression in GetResourceCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (TallyLogExpression expression in GetNodeCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (PeriodicOutputStatisticLogExpression expression in GetLinkCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (PeriodicStateStatisticLogExpression expression in GetRouteCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (PeriodicTallyLogExpression expression in GetPathCollection())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || expression.IsOwnedBy(this))
                {
                    dispatcher.Handler.Invoke((IParentChangeListener)expression);
                }
            }
            foreach (ExpressionFunction function in GetHierarchyHelper())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || function.IsOwnedBy(this))
                {
                    IParentChangeListener editor = function.CreateEditor();
                    if (editor != null)
                    {
                        dispatcher.Handler.Invoke(editor);
                    }
                }
            }
            foreach (InputParameter parameter in GetIndexHelper())
            {
                if (dispatcher.ScopeMode == ChangeHandlers.Leaf || parameter.IsOwnedBy(this))
                {
                    IParentChangeListener listener = parameter.ChildObjectChangeListener;
                    if (listener != null)
                    {
                        dispatcher.Handler.Invoke(listener);
                    }
                }
            }
            // Property definitions and property bag nodes from the root group are dispatched after
            // all definition collections.
            GetRootPropertyGroup().ForEachDefinition(new Action<PropertyDefinition>(dispatcher.DispatchElement));
            GetRootPropertyGroup().ForEachNode(new Action<PropertyBagNode>(dispatcher.DispatchPlainElement));
            // The three contexts are notified only when they implement the listener interface.
            primary = GetPrimaryContext() as IParentChangeListener;
            if (primary != null)
            {
                dispatcher.Handler.Invoke(primary);
            }
            secondary = GetSecondaryContext() as IParentChangeListener;
            if (secondary != null)
            {
                dispatcher.Handler.Invoke(secondary);
            }
            tertiary = GetTertiaryContext() as IParentChangeListener;
            if (tertiary != null)
            {
                dispatcher.Handler.Invoke(tertiary);
            }
            // Subscribers added through the public AddAllocationChanged receive the handler last.
            AddAllocationChanged(dispatcher.Handler);
        }

        /// <summary>
        /// Adds a subscriber without a lock: the combined delegate is stored only if the field
        /// still holds the value read, otherwise the loop retries with the newer value, so
        /// concurrent adds are not lost.
        /// </summary>
        public void AddAllocationChanged(Action<Action<IParentChangeListener>> handler)
        {
            Action<Action<IParentChangeListener>> current = connectionAction;
            Action<Action<IParentChangeListener>> original;
            do
            {
                original = current;
                Action<Action<IParentChangeListener>> combined = (Action<Action<IParentChangeListener>>)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref connectionAction, combined, original);
            }
            while ((object)current != (object)original);
        }

        /// <summary>
        /// Same compare-exchange loop as the add, with Delegate.Remove; removing a handler that is
        /// not subscribed leaves the field as it was.
        /// </summary>
        public void RemoveAllocationChanged(Action<Action<IParentChangeListener>> handler)
        {
            Action<Action<IParentChangeListener>> current = connectionAction;
            Action<Action<IParentChangeListener>> original;
            do
            {
                original = current;
                Action<Action<IParentChangeListener>> remaining = (Action<Action<IParentChangeListener>>)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref connectionAction, remaining, original);
            }
            while ((object)current != (object)original);
        }

        /// <summary>
        /// Invokes every subscriber with action; with no subscribers the field is null and nothing
        /// runs.
        /// </summary>
        private void AddAllocationChanged(Action<IParentChangeListener> action)
        {
            connectionAction?.Invoke(action);
        }

        /// <summary>
        /// Tells all listeners here and in child facilities about one element; when updates are
        /// suspended this only marks a refresh as pending.
        /// </summary>
        public void NotifyElementChanged(ModelElement element)
        {
            ElementChangeNotifier notifier = new ElementChangeNotifier();
            notifier.Element = element;
            UpdateAll(new Action<IParentChangeListener>(notifier.NotifyElementChange), ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
        }

        /// <summary>
        /// This definition reports no element type, run-space type or default definition; all three
        /// overrides return null.
        /// </summary>
        public override Type ElementType
        {
            get
            {
                return null;
            }
        }

        public override Type RunSpaceType
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Synchronizes two collections of the same type by passing the same ranker and locator for
        /// both the source and the target side.
        /// </summary>
        public static void CopyCollections<T, TL>(TL source, TL target, ItemRanker<TL> ranker, ItemLocator<T, TL> locator, ItemVisitor<T, TL> visitor, IndexedAction<TL> indexedAction, Comparison<T> comparison, ItemAction<TL> itemAction, ResultFactory<T, TL> factory)
        {
            SynchronizeCollections<T, TL, TL>(source, target, ranker, locator, visitor, indexedAction, comparison, itemAction, factory, ranker, locator);
        }

        public override ElementDefinition DefaultDefinition
        {
            get
            {
                return null;
            }
        }
    }
}
