/*
 * Manages the external nodes a definition exposes and the placed instances that mirror them. Each
 * node in Nodes has a SortOrder index that lines up with the nodeTimes and initialValuesOverrides
 * lists, and each placed instance from GetInstances keeps FacilityNodes for those nodes in its
 * NodeInstances list. Inserting, removing, moving or replacing a node therefore updates Nodes, the
 * name scope, the per-index lists and every placed instance together, then repeats the change in
 * dependent models through ForEachDependentModel. Node locations and initial values resolve in
 * order: the node itself when this definition owns it, then a local override, then ParentFacility.
 * Element creation checks CanAddElement, resolves the definition through GetQueryHelper, inserts
 * the instance and raises notifications; AddFacilityElement then fills object reference properties
 * with default objects, using definitionStack to stop a definition from creating itself again.
 */
#pragma warning disable 114
#pragma warning disable 108
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

namespace Storage {
    internal partial class ObjectDefinition: global::Hosting.ElementDefinition, GalteZa.IModel, GalteZa.IElementObjects, GalteZa.INamedDorvetecCollection<GalteZa.IElementObject>, GalteZa.IDorvetecCollection<GalteZa.IElementObject>, System.Collections.Generic.IEnumerable<GalteZa.IElementObject>, System.Collections.IEnumerable, GalteZa.IMutableDorvetecCollection<GalteZa.IElementObject>, GalteZa.IFacility, GalteZa.IIntelligentObjects, GalteZa.INamedDorvetecCollection<GalteZa.IIntelligentObject>, GalteZa.IDorvetecCollection<GalteZa.IIntelligentObject>, System.Collections.Generic.IEnumerable<GalteZa.IIntelligentObject>, GalteZa.IExperiments, GalteZa.INamedDorvetecCollection<GalteZa.IExperiment>, GalteZa.IDorvetecCollection<GalteZa.IExperiment>, System.Collections.Generic.IEnumerable<GalteZa.IExperiment>, GalteZa.INamedMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IMutableDorvetecCollection<GalteZa.IExperiment>, GalteZa.IRunSetup, GalteZa.Extensions.IGenericQuery {
        /// <summary>
        /// Swaps the old process for the new one in name registration and notifications. The old
        /// process's changed notification is skipped when GetSkipRebindNotification is set.
        /// </summary>
        internal void RebindModels(global::Definitions.ProcessElement oldProcess, global::Definitions.ProcessElement newProcess) {
            // The pair is held in a scope object so that scope.Apply, handed to
            // ForEachDependentModel below, can work on the same old and new process in each
            // dependent model.
            ObjectDefinition.BindScope scope = new ObjectDefinition.BindScope();
            scope.First = oldProcess;
            scope.Second = newProcess;
            // The old name is released before the new one is registered, so the name table never
            // holds both processes at once, even when they share an InstanceName.
            this.RemoveName(scope.First.InstanceName, (object) scope.First);
            this.NotifyElementRemoved((global::LogExpressions.ModelElement) scope.First);
            this.RegisterName(scope.Second.InstanceName, (object) scope.Second);
            if (!GetSkipRebindNotification(Context)) {
                this.NotifyElementChanged((global::LogExpressions.ModelElement)scope.First);
            }

            this.NotifyElementAdded((global::LogExpressions.ModelElement) scope.Second);
            // Dependent models are updated only after this definition's own name table and
            // notifications reflect the swap. RaiseRouted runs last, after RefreshAndUpdate, so
            // its listeners see the finished state with both processes at hand.
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(scope.Apply));
            RefreshAndUpdate();
            this.RaiseRouted(scope.First, scope.Second);
        }

        /// <summary>
        /// Passes each step of the process to RegisterStep, then validates the process as a grid
        /// object. The method below reverses the step handling.
        /// </summary>
        private void ApplyModelNodes(global::Definitions.ProcessElement process) {
            process.GetSteps().ForEach(new System.Action<global::Tables.ModelStep>(this.RegisterStep));
            this.Validate((global::PropertyGrid2.IGridObject)process);
        }

        /// <summary>
        /// Passes each step of the process to UnregisterStep, then clears any object errors the
        /// coordinator holds for the process.
        /// </summary>
        private void RegisterModelNodes(global::Definitions.ProcessElement process) {
            process.GetSteps().ForEach(new System.Action<global::Tables.ModelStep>(this.UnregisterStep));
            Coordinator.ObjectErrors().RemoveObjectErrors((global::PropertyGrid2.IGridObject)process);
        }

        /// <summary>
        /// Reads the isDirty field. After SetInitialized(true), this returns true until the field
        /// is set again.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsInitialized() {
            return isDirty;
        }
        /// <summary>
        /// Writes the same isDirty field that IsInitialized reads.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetInitialized(bool value) {
            isDirty = value;
        }

        public global::ModelElements.ExternalNodeElement CreateNode() {
            // New external nodes come from the factory bound to this definition's Context.
            global::ModelElements.ExternalNodeFactory factory = global::ModelElements.ExternalNodeFactory.GetFactory(Context);
            string prefix = "Node";
            ObjectDefinition owner = this;
            global::ModelElements.ExternalNodeElement node;
            // The counter is raised before use, so the first call yields "Node1" (changeCount goes
            // from 0 to 1). Nothing in DeleteNode lowers it, so names already given out are not
            // produced again by this counter.
            int count = changeCount + 1;
            owner.changeCount = count;
            // The name is the prefix plus the counter; for example, "Node3" when changeCount was
            // 2.
            node = (global::ModelElements.ExternalNodeElement)(object)factory.CreateInstance(prefix + count.ToString());
            // Nodes.Count is the index AddNode inserts at, because it appends. This makes
            // SortOrder match the node's slot in Nodes and in the per-index lists.
            node.SortOrder = Nodes.Count;

            ((global::Bindings.ObjectInstance) node).Parent = this;
            // Adding before notifying means listeners already find the node in Nodes, in the name
            // scope and in each placed instance.
            this.AddNode(node);
            this.NotifyNodeAdded(node);
            return node;
        }

        /// <summary>
        /// Removes the node for good. The removal specs collected along the way are dropped, so no
        /// token exists to bring it back.
        /// </summary>
        public void DeleteNode(global::ModelElements.ExternalNodeElement node) {
            // A node owned by a different definition is left untouched. A node with no Parent is
            // still processed.
            if (node.Parent != null && (object) node.Parent != (object)this) {
                return;
            }

            // keepLinks is false here. CollectNodeRemovals reads the node's old SortOrder to drop
            // its per-index entries and renumbers the remaining nodes.
            this.CollectNodeRemovals(node, false);
            // -1 marks the node as having no slot. GetNodeTime, HasNodeTime and
            // GetInitialPropertyValues treat it as out of range, and CollectNodeRemovals skips
            // index removal for it.
            node.SortOrder = -1;
            ((global::Bindings.ObjectInstance) node).Parent = (ObjectDefinition)null;
            this.NotifyNodeRemoved(node);
        }

        /// <summary>
        /// Like DeleteNode, but returns a token for ReattachNode. It returns null when the node
        /// belongs to another definition.
        /// </summary>
        public ObjectDefinition.RemovalToken DetachNode(global::ModelElements.ExternalNodeElement node, bool keepLinks) {
            if (node.Parent != null && (object)node.Parent != (object)this) {
                return (ObjectDefinition.RemovalToken)null;
            }

            // Unlike DeleteNode, this leaves SortOrder as it was, so the token can put the node
            // back at the same position.
            System.Collections.Generic.List<ObjectDefinition.ConnectionSpec> removals = this.CollectNodeRemovals(node, keepLinks);
            ((global::Bindings.ObjectInstance)node).Parent = (ObjectDefinition)null;
            // The removed notification fires after the node has left Nodes and the placed
            // instances.
            this.NotifyNodeRemoved(node);
            // The record keeps this definition, the node and the collected specs. ReattachNode
            // accepts it only on the same definition.
            return (ObjectDefinition.RemovalToken) new ObjectDefinition.RemovalRecord(this, node, removals);
        }

        /// <summary>
        /// Puts a detached node back where it was and restores its facility nodes from the saved
        /// specs. Tokens from another definition give null and change nothing.
        /// </summary>
        public global::ModelElements.ExternalNodeElement ReattachNode(ObjectDefinition.RemovalToken token) {
            // The token is read as the record DetachNode produced. The owner, node and connection
            // specs all come from it.
            ObjectDefinition.RemovalRecord record = (object)token as ObjectDefinition.RemovalRecord;
            // Only a record whose owner is this definition is honored. Any other record returns
            // null.
            if ((object)record.GetOwner() == (object)this) {
                ((global::Bindings.ObjectInstance) record.GetNode()).Parent = this;
                // The node goes back at its preserved SortOrder, together with the saved specs, so
                // InsertNode can restore or reuse each instance's facility node. For example, a
                // node detached from index 2 of four nodes returns to index 2 of the three that
                // remain.
                this.InsertNode(record.GetNode(), record.GetNode().SortOrder, record.GetConnections());
                // Listeners are told only after the node and its facility nodes are back in place.
                this.NotifyNodeAdded(record.GetNode());
                return record.GetNode();
            }

            return (global::ModelElements.ExternalNodeElement)null;
        }

        /// <summary>
        /// Appends at the end, with no specs, so no facility node is restored from an earlier
        /// removal.
        /// </summary>
        public void AddNode(global::ModelElements.ExternalNodeElement node) {
            this.InsertNode(node, Nodes.Count, (System.Collections.Generic.IEnumerable<ObjectDefinition.ConnectionSpec>)null);
        }

        /// <summary>
        /// index must lie between 0 and Nodes.Count, because List.Insert throws outside that range.
        /// connections may be null.
        /// </summary>
        public void InsertNode(global::ModelElements.ExternalNodeElement node, int index, System.Collections.Generic.IEnumerable<ObjectDefinition.ConnectionSpec> connections) {
            // The node enters Nodes before any per-instance work, so later lookups by index
            // already see it.
            Nodes.Insert(index, node);
            // The name scope is keyed by InstanceName and receives the node together with Nodes.
            GetNameScope().Add(node.InstanceName, node);
            // Each placed instance of this definition gets a facility node for the inserted node.
            using (System.Collections.Generic.List<global::Bindings.ObjectInstance>.Enumerator instances = GetInstances().GetEnumerator()) {
                while (instances.MoveNext()) {
                    // matcher carries the current instance into matcher.Matches, the predicate
                    // used to pick a spec from connections.
                    ObjectDefinition.HandleMatcher matcher = new ObjectDefinition.HandleMatcher();
                    matcher.Owner = (IExportContext2)instances.Current;
                    // Instances whose Parent is null are skipped, because restoring and placing
                    // both go through that parent.
                    ObjectDefinition parent = matcher.Owner.Parent;
                    if (parent != null) {
                        ObjectDefinition.InstanceNameMatcher2 nameMatcher = new ObjectDefinition.InstanceNameMatcher2();
                        // Target starts as a blank spec. When connections are given, it is
                        // replaced by the first spec that matcher accepts.
                        nameMatcher.Target = new ObjectDefinition.ConnectionSpec();
                        if (connections != null)
                            nameMatcher.Target = System.Linq.Enumerable.FirstOrDefault<ObjectDefinition.ConnectionSpec>((System.Collections.Generic.IEnumerable<ObjectDefinition.ConnectionSpec>)connections, new System.Func<ObjectDefinition.ConnectionSpec, bool>(matcher.Matches));

                        // There are three cases. A spec with a Completion is restored as an object
                        // in the parent. A spec with only a Description reuses a matching facility
                        // node already in the parent and renames it to DisplayName. Otherwise the
                        // parent places a fresh facility node at index. The first two are inserted
                        // at the spec's saved Index in the instance's NodeInstances.
                        if (nameMatcher.Target.Completion != null) {
                            global::Nodes.FacilityNode restored = parent.RestoreObject(nameMatcher.Target.Completion) as global::Nodes.FacilityNode;
                            // When the restored object is not a FacilityNode, the instance gets no
                            // facility node for this node in this pass.
                            if (restored != null) {
                                restored.ReferencedObject = node;
                                restored.ParentObject = nameMatcher.Target.Element;
                                matcher.Owner.NodeInstances.Insert(nameMatcher.Target.Index, restored);
                            }
                        }
                        else if (nameMatcher.Target.Description != null) {
                            // nameMatcher.Matches picks, from the parent's FacilityNodes, the node
                            // the saved spec describes.
                            global::Nodes.FacilityNode existing = System.Linq.Enumerable.FirstOrDefault<global::Nodes.FacilityNode>((System.Collections.Generic.IEnumerable<global::Nodes.FacilityNode>)parent.FacilityNodes, new System.Func<global::Nodes.FacilityNode, bool>(nameMatcher.Matches));
                            if (existing != null) {
                                existing.ReferencedObject = node;
                                existing.ParentObject = nameMatcher.Target.Element;
                                // The reused node takes the display name saved in the spec, not
                                // its current name.
                                existing.InstanceName = nameMatcher.Target.DisplayName;
                                matcher.Owner.NodeInstances.Insert(nameMatcher.Target.Index, existing);
                            }
                        }
                        else
                            parent.PlaceNode(node, index, matcher.Owner, node.NodeReference);
                    }
                }
            }

            // A null entry means this definition has no override, so GetNodeTime and GetInitialPropertyValues
            // fall back to the parent facility or to the node's own values.
            nodeTimes.Insert(index, new System.Nullable<global::Schedules.LocationData>());
            // An entry goes into both per-index lists at the same index as Nodes, so nodeTimes[i]
            // and initialValuesOverrides[i] keep belonging to the node whose SortOrder is i.
            initialValuesOverrides.Insert(index, (global::Properties2.PropertyRowCollection)null);
            // Name registration, dependent models and change propagation run last, after all local
            // lists are consistent.
            this.FinishNodeInsert(node, index, connections);
        }

        /// <summary>
        /// Removes the node from this definition's lists and returns every spec needed to restore
        /// it later. Instance specs come first, then those gathered from dependent models.
        /// </summary>
        private System.Collections.Generic.List<ObjectDefinition.ConnectionSpec> CollectNodeRemovals(global::ModelElements.ExternalNodeElement node, bool keepLinks) {
            System.Collections.Generic.List<ObjectDefinition.ConnectionSpec> removals = new System.Collections.Generic.List<ObjectDefinition.ConnectionSpec>();
            // Each placed instance removes its facility nodes for this node and appends the specs
            // describing them to removals.
            foreach (global::Bindings.ObjectInstance instance in GetInstances()) {
                ((IExportContext2) instance).RemoveNodeInstances(node, keepLinks, removals);
            }

            Nodes.Remove(node);
            GetNameScope().Remove(node.InstanceName, (object) node);
            // A node already marked -1 has no slot, so nothing is removed from the per-index lists
            // for it.
            if (node.SortOrder != -1) {
                // The old SortOrder is used before the renumbering below, so the node's own time
                // and override entries are the ones dropped.
                nodeTimes.RemoveAt(node.SortOrder);
                initialValuesOverrides.RemoveAt(node.SortOrder);
            }

            // Renumbering restores SortOrder equal to the list index. For example, removing B from
            // [A, B, C] leaves A at 0 and C at 1.
            for (int i = 0; i < Nodes.Count; i++)
                Nodes[i].SortOrder = i;
            // Specs from dependent models are appended after the per-instance specs already
            // collected.
            removals.AddRange(this.CollectConnectionSpecs(node, keepLinks));
            return removals;
        }

        /// <summary>
        /// Swaps the node at index for another without changing the index, so the per-index time
        /// and override entries stay with the slot.
        /// </summary>
        private void ReplaceNodeAt(int index, global::ModelElements.ExternalNodeElement node) {
            ObjectDefinition.IndexedObjectAction action = new ObjectDefinition.IndexedObjectAction();
            action.Index = index;
            action.Object = node;
            global::ModelElements.ExternalNodeElement previous = Nodes[action.Index];
            // Replacing a node with itself is a no-op.
            if ((object)previous == (object)action.Object) {
                return;
            }

            Nodes[action.Index] = action.Object;
            // The old name is released before the new one is registered, as in RebindModels.
            this.RemoveName(previous.InstanceName, (object) previous);
            this.RegisterName(action.Object.InstanceName, (object) action.Object);
            // Collects the distinct models that own the placed instances and opens one
            // deferred-update scope per model through BeginDeferredUpdates. The scopes are grouped
            // in a DisposableGroup for this block, so a model with several instances still gets a
            // single scope.
            using (new global::ComponentExtensions.DisposableGroup((System.IDisposable[]) System.Linq.Enumerable.ToArray<System.IDisposable>((System.Collections.Generic.IEnumerable<System.IDisposable>)System.Linq.Enumerable.Select<ObjectDefinition, System.IDisposable>((System.Collections.Generic.IEnumerable<ObjectDefinition>)System.Linq.Enumerable.ToList<ObjectDefinition>((System.Collections.Generic.IEnumerable<ObjectDefinition>)System.Linq.Enumerable.Distinct<ObjectDefinition>((System.Collections.Generic.IEnumerable<ObjectDefinition>)System.Linq.Enumerable.Select<global::Bindings.ObjectInstance, ObjectDefinition>((System.Collections.Generic.IEnumerable<global::Bindings.ObjectInstance>)GetInstances(), ObjectDefinition.DelegateCache.OwnerModelSelector ?? (ObjectDefinition.DelegateCache.OwnerModelSelector = new System.Func<global::Bindings.ObjectInstance, ObjectDefinition>(ObjectDefinition.DelegateCache.Instance.GetOwnerModel))))), ObjectDefinition.DelegateCache.DeferredUpdatesSelector ?? (ObjectDefinition.DelegateCache.DeferredUpdatesSelector = new System.Func<ObjectDefinition, System.IDisposable>(ObjectDefinition.DelegateCache.Instance.BeginDeferredUpdates)))))) {
                // Each placed instance swaps its facility node from the previous node to the new
                // one while the deferred scopes are open.
                foreach (IExportContext2 instance in GetInstances()) {
                    ((IExportContext2) instance).ReplaceNodeInstance(previous, action.Object);
                }
            }
            // Dependent models are updated after the deferred scopes have closed.
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(action.Apply));
        }

        /// <summary>
        /// Completes InsertNode: registers the node's name, repeats the insert in dependent models,
        /// refreshes, then applies all change flags.
        /// </summary>
        private void FinishNodeInsert(global::ModelElements.ExternalNodeElement node, int index, System.Collections.Generic.IEnumerable<ObjectDefinition.ConnectionSpec> connections) {
            ObjectDefinition.ObjectRangeAction action = new ObjectDefinition.ObjectRangeAction();
            action.Object = node;
            // The Count field carries the insert index through to action.Apply.
            action.Count = index;
            action.Objects = connections;
            this.RegisterName(action.Object.InstanceName, (object)action.Object);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(action.Apply));
            RefreshAndUpdate();
            // ApplyChanges with ChangeFlags.All runs after RefreshAndUpdate, once dependent models
            // already hold the node.
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
        }

        /// <summary>
        /// Asks each dependent model to remove the node and report the specs it removed. They are
        /// gathered in action.Objects and returned.
        /// </summary>
        private System.Collections.Generic.List<ObjectDefinition.ConnectionSpec> CollectConnectionSpecs(global::ModelElements.ExternalNodeElement node, bool keepLinks) {
            ObjectDefinition.ObjectAddRangeAction action = new ObjectDefinition.ObjectAddRangeAction();
            action.Object = node;
            action.Flag = keepLinks;
            action.Objects = new System.Collections.Generic.List<ObjectDefinition.ConnectionSpec>();
            // The node's name is released before dependent models process the removal.
            this.RemoveName(action.Object.InstanceName, (object) action.Object);
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(action.Apply));
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            return action.Objects;
        }

        /// <summary>
        /// Moves a transfer point and everything indexed with it from fromIndex to toIndex.
        /// </summary>
        private void MoveTransferPoint(int fromIndex, int toIndex) {
            ObjectDefinition.IndexPairAction action = new ObjectDefinition.IndexPairAction();
            action.First = fromIndex;
            action.Second = toIndex;
            // The move is a removal followed by an insert into the shortened list. For example,
            // moving 0 to 2 in [A, B, C] gives [B, C, A].
            global::ModelElements.ExternalNodeElement node = transferPointsList()[action.First];
            transferPointsList().RemoveAt(action.First);
            transferPointsList().Insert(action.Second, node);
            // The time and override entries move the same way, so they stay aligned with the moved
            // node.
            System.Nullable<global::Schedules.LocationData> time = nodeTimes[action.First];
            nodeTimes.RemoveAt(action.First);
            nodeTimes.Insert(action.Second, time);
            global::Properties2.PropertyRowCollection values = initialValuesOverrides[action.First];
            initialValuesOverrides.RemoveAt(action.First);
            initialValuesOverrides.Insert(action.Second, values);
            // Renumbering makes each SortOrder equal its new position again.
            for (int i = 0; i < transferPointsList().Count; i++)
                transferPointsList()[i].SortOrder = i;
            using (System.Collections.Generic.List<global::Bindings.ObjectInstance>.Enumerator instances = GetInstances().GetEnumerator()) {
                while (instances.MoveNext()) {
                    IExportContext2 instance = (IExportContext2)instances.Current;
                    // The active element is left out. Every other placed instance moves its
                    // facility node by the same two indexes, which relies on its NodeInstances
                    // order matching the node order.
                    if (((object)instance != (object)this.ActiveElement)) {
                        global::Nodes.FacilityNode nodeInstance = instance.NodeInstances[action.First];
                        instance.NodeInstances.RemoveAt(action.First);
                        instance.NodeInstances.Insert(action.Second, nodeInstance);
                    }
                }
            }

            // Dependent models receive the same index pair through action.Apply.
            this.ForEachDependentModel(new System.Action<ObjectDefinition>(action.Apply));
        }

        /// <summary>
        /// For each placed instance, replaces the facility node that points at node. The
        /// replacement is either converted to nodeDefinition's type or pasted from savedState. The
        /// method returns the per-model state produced, or null when nothing was replaced.
        /// </summary>
        public object BindLinkInstances(global::ModelElements.ExternalNodeElement node, global::Nodes.NodeObject nodeDefinition, object savedState) {
            ObjectDefinition.ObjectDictionaryMerger merger = new ObjectDefinition.ObjectDictionaryMerger();
            merger.Target = node;
            merger.Owner = nodeDefinition;
            // savedState has the same dictionary shape this method returns, so the result of one
            // call can be passed to a later call. Any other value is treated as no saved state.
            System.Collections.Generic.Dictionary<System.Guid, object> saved = savedState as System.Collections.Generic.Dictionary<System.Guid, object>;
            merger.Merged = new System.Collections.Generic.Dictionary<System.Guid, object>();
            using (System.Collections.Generic.List<global::Bindings.ObjectInstance>.Enumerator instances = GetInstances().GetEnumerator()) {
                while (instances.MoveNext()) {
                    IExportContext2 instance = (IExportContext2)instances.Current;
                    // The loop stops at the first instance without a NodeInstances list, so
                    // instances after it are not processed.
                    if (instance.NodeInstances == null)
                        break;
                    // The predicate is built once and cached on merger.Filter for the rest of the
                    // loop.
                    global::Nodes.FacilityNode nodeInstance = System.Linq.Enumerable.FirstOrDefault<global::Nodes.FacilityNode>((System.Collections.Generic.IEnumerable<global::Nodes.FacilityNode>)instance.NodeInstances, merger.Filter ?? (merger.Filter = new System.Func<global::Nodes.FacilityNode, bool>(merger.Matches)));
                    if (nodeInstance != null) {
                        ObjectDefinition parent = nodeInstance.Parent;
                        if (parent != null) {
                            // The position is recorded before removal so the replacement goes back
                            // into the same slot.
                            int position = instance.NodeInstances.IndexOf(nodeInstance);
                            instance.NodeInstances.Remove(nodeInstance);
                            // The old facility node is unhooked from its instance and its node
                            // before a replacement is made.
                            nodeInstance.ParentObject = (IExportContext2)null;
                            nodeInstance.ReferencedObject = (global::ModelElements.ExternalNodeElement)null;
                            global::Nodes.FacilityNode replacement = (global::Nodes.FacilityNode)null;
                            // With no saved state, the node is converted in its parent to
                            // nodeDefinition's type, or to the default NodeObject when none was
                            // given. It is then dropped from the group of its replacement.
                            if (saved == null || saved.Count == 0) {
                                if (merger.Owner == null)
                                    merger.Owner = global::Nodes.NodeObject.GetOrCreate(Context);
                                ObjectDefinition.CopyResult moved = parent.TryMoveElement((IExportContext2)nodeInstance, parent.GetQueryHelper().ResolveDefinition((ObjectDefinition)merger.Owner), false);
                                replacement = moved.Instance as global::Nodes.FacilityNode;
                                // Every iteration writes under this definition's model id, so with
                                // several instances the dictionary keeps the state from the last
                                // one.
                                merger.Merged[GetModelId()] = moved.State;
                                ((global::Bindings.ObjectInstance)nodeInstance).RemoveInstanceFromGroup((global::Bindings.ObjectInstance)replacement);
                            }
                            else {
                                // Saved state must contain an entry under this definition's model
                                // id; the indexer throws KeyNotFoundException otherwise.
                                ObjectDefinition.CopyResult pasted = parent.Paste(saved[GetModelId()]);
                                replacement = pasted.Instance as global::Nodes.FacilityNode;
                                merger.Merged[GetModelId()] = pasted.State;
                            }

                            // The replacement is tied to the same external node and instance as
                            // the one it replaces.
                            replacement.ReferencedObject = merger.Target;
                            replacement.ParentObject = instance;
                            instance.NodeInstances.Insert(position, replacement);
                        }
                    }
                }
            }

            this.ForEachDependentModel(new System.Action<ObjectDefinition>(merger.Apply));
            // An empty result means no facility node was replaced, and null is returned instead of
            // the dictionary.
            if (merger.Merged.Count == 0)
                return null;
            return merger.Merged;
        }

        /// <summary>
        /// Sends a parent-change notice about node through UpdateAll to the leaf change listeners,
        /// using the initial handler defaults.
        /// </summary>
        public void RefreshNodeBindings(global::ModelElements.ExternalNodeElement node) {
            ObjectDefinition.ParentTransferNotifier notifier = new ObjectDefinition.ParentTransferNotifier();
            notifier.Object = node;
            this.UpdateAll(new System.Action<global::PropertyGrid.IParentChangeListener>(notifier.NotifyParentChange), ObjectDefinition.ChangeHandlers.Leaf, true, (System.Func<ObjectDefinition, System.IDisposable>)null, (System.Func<global::Bindings.ContextFlags, bool>)null, ObjectDefinition.ChangeHandlerDefaults.Initial);
        }

        /// <summary>
        /// Puts the facility node each placed instance holds for the external node back at the
        /// node's location inside this definition (as GetNodeTime answers it), so that a
        /// replacement of those facility nodes (BindLinkInstances) starts from there.
        /// </summary>
        public void PropagateInternalLocationsToConnectors(global::ModelElements.ExternalNodeElement node) {
            // The location is resolved once and the same value is handed to every placed instance.
            global::Schedules.LocationData location = this.GetNodeTime(node);
            foreach (global::Bindings.ObjectInstance instance in GetInstances())
                ((IExportContext2)instance).MoveNodeInstance(node, location);
        }

        /// <summary>
        /// Resolution order: the node's own location when this definition owns it, then a stored
        /// override at its SortOrder, then ParentFacility, then the node's own location. For
        /// example, an inherited node at SortOrder 1 with an empty nodeTimes[1] is answered by the
        /// parent facility.
        /// </summary>
        public global::Schedules.LocationData GetNodeTime(global::ModelElements.ExternalNodeElement node) {
            if ((object) node.Parent == (object)this)
                return node.GetLocation();
            // The range check covers nodes marked -1 after deletion and indexes beyond the list.
            if (node.SortOrder >= 0 && node.SortOrder < nodeTimes.Count) {
                System.Nullable<global::Schedules.LocationData> time = nodeTimes[node.SortOrder];
                if (time.HasValue)
                    return time.Value;
            }
            if (ParentFacility != null)
                return ParentFacility.GetNodeTime(node);
            return node.GetLocation();
        }

        /// <summary>
        /// Writes to the node when this definition owns it, or otherwise to the override slot at
        /// its SortOrder. Either way, MoveNode receives the location held before the change.
        /// </summary>
        public void SetNodeTime(global::ModelElements.ExternalNodeElement node, global::Schedules.LocationData location) {
            // previous starts as the node's own location and is replaced by an existing override
            // when there is one.
            global::Schedules.LocationData previous = node.GetLocation();
            if ((object)node.Parent == (object)this)
                node.SetLocation(location);
            else if (node.SortOrder >= 0 && node.SortOrder < nodeTimes.Count)
            {
                // An empty slot keeps previous at the node's own location, the value GetNodeTime
                // would have fallen back to unless a parent facility answered.
                if (nodeTimes[node.SortOrder].HasValue)
                    previous = nodeTimes[node.SortOrder].Value;
                nodeTimes[node.SortOrder] = new System.Nullable<global::Schedules.LocationData>(location);
            }

            // MoveNode runs even when the node is foreign and has no slot, in which case no value
            // was stored.
            this.MoveNode(node, previous);
        }

        [System.Runtime.CompilerServices.SpecialName]
        private bool AllTimesKnown() {
            if (nodeTimes.Count > 0)
                return System.Linq.Enumerable.All<System.Nullable<global::Schedules.LocationData>>((System.Collections.Generic.IEnumerable<System.Nullable<global::Schedules.LocationData>>)nodeTimes, ObjectDefinition.DelegateCache.HasTimePredicate ?? (ObjectDefinition.DelegateCache.HasTimePredicate = new System.Func<System.Nullable<global::Schedules.LocationData>, bool>(ObjectDefinition.DelegateCache.Instance.HasTime)));
            return false;
        }

        /// <summary>
        /// False for a node with SortOrder -1 or beyond the list, and for an empty slot.
        /// </summary>
        internal bool HasNodeTime(global::ModelElements.ExternalNodeElement node) {
            int index = node.SortOrder;
            if (index >= 0 && index < nodeTimes.Count)
                return nodeTimes[index].HasValue;
            return false;
        }

        /// <summary>
        /// Same order as GetNodeTime. With create set, an empty local slot gets a new collection
        /// that is stored and returned, so later edits apply only to this definition.
        /// </summary>
        public global::Properties2.PropertyRowCollection GetInitialPropertyValues(global::ModelElements.ExternalNodeElement node, bool create = false) {
            if ((object) node.Parent == (object)this)
                return node.GetInitialValues();

            if (node.SortOrder >= 0 && node.SortOrder < initialValuesOverrides.Count) {
                global::Properties2.PropertyRowCollection values = initialValuesOverrides[node.SortOrder];
                // The single & evaluates both sides, which gives the same result as && here.
                if (values == null & create) {
                    values = node.CreateInitialValues(this);
                    initialValuesOverrides[node.SortOrder] = values;
                }
                // A stored but empty collection is skipped unless create is set. For example, an
                // override with zero rows makes the call fall through to the parent facility.
                if (values != null && (create || values.Count > 0))
                    return values;
            }

            // The parent is asked with create false, so any new collection is created only in the
            // definition the caller addressed.
            if (ParentFacility != null)
                return ParentFacility.GetInitialPropertyValues(node, false);
            return node.GetInitialValues();
        }

        [System.Runtime.CompilerServices.SpecialName]
        private bool HasRoutes() {
            if (initialValuesOverrides.Count > 0)
                return System.Linq.Enumerable.Any<global::Properties2.PropertyRowCollection>((System.Collections.Generic.IEnumerable<global::Properties2.PropertyRowCollection>)initialValuesOverrides, ObjectDefinition.DelegateCache.NotNullRowsPredicate ?? (ObjectDefinition.DelegateCache.NotNullRowsPredicate = new System.Func<global::Properties2.PropertyRowCollection, bool>(ObjectDefinition.DelegateCache.Instance.IsNotNullRows)));
            return false;
        }

        /// <summary>
        /// Creates the facility node that stands for node inside owner and inserts it into this
        /// definition and into owner's NodeInstances.
        /// </summary>
        public global::Nodes.FacilityNode CreateFacilityNode(string name, global::ModelElements.ExternalNodeElement node, int index, Dorvetec.DorvetecEnums.ElementScope scope, IExportContext2 owner, global::Nodes.NodeObject nodeDefinition) {
            // An explicit nodeDefinition takes precedence over the node's own NodeReference.
            // Either one is resolved through the query helper of the definition that owns the
            // node.
            global::Nodes.NodeObject definition = node.Parent.GetQueryHelper().ResolveDefinition((ObjectDefinition) (nodeDefinition == null ? node.NodeReference : nodeDefinition)) as global::Nodes.NodeObject;
            // When resolution succeeds, an external reference from the owner's definition is
            // recorded.
            if (definition != null)
                this.GetQueryHelper().AddExternalReference(definition, owner.definition as ObjectDefinition, (string)null);
            if (definition == null) {
                // When resolution fails, a fresh NodeObject from this Context is used.
                definition = global::Nodes.NodeObject.CreateFromContext(Context);
            }

            global::Nodes.FacilityNode instance = (global::Nodes.FacilityNode) definition.CreateInstance(name);
            ((global::LogExpressions.ModelElement)instance).SetScope(scope);
            instance.ParentObject = owner;
            instance.ReferencedObject = node;
            instance.SetRotationChangesLocation(node.GetRotationChangesLocation());
            // Initial values come from the owner's definition, which applies the override and
            // parent chain. When that yields null, the node's own values are used.
            global::Properties2.PropertyRowCollection values = ((ObjectDefinition) owner.definition).GetInitialPropertyValues(node, false) ?? node.GetInitialValues();
            if (values != null) {
                values.ExportRows(instance.propertyGroup, global::Bindings.TableRow.ContextReason.Default);
            }

            // The facility node is inserted as a process before it is attached to owner.
            this.InsertProcess(instance, true, -1);
            if (owner != null) {
                // An index of -1 or less appends; otherwise the node is inserted at that position.
                if (index >= 0)
                    owner.NodeInstances.Insert(index, instance);
                else
                    owner.NodeInstances.Add(instance);
            }

            this.AddObjectWithoutQuery((IExportContext2)instance);
            this.NotifyObjectDeleted((IExportContext2)instance);
            // The insert notice passes the last index of objectsList.
            this.NotifyProcessInserted(instance, this.objectsList().Count - 1);
            return instance;
        }

        /// <summary>
        /// Adds an instance of definition at location and then builds its default objects. The
        /// result is null when AddElementByType refuses the definition.
        /// </summary>
        public IExportContext2 AddFacilityElement(ObjectDefinition definition, Dorvetec.DorvetecEnums.ElementScope scope, global::Schedules.LocationData location, IExportContext2 owner = null) {
            if (definition == null)
                throw new System.ArgumentNullException();
            definition = this.GetQueryHelper().ResolveDefinition(definition);
            ObjectDefinition parent;
            // Walks up the ParentFacility chain until it ends or reaches the root, resolving each
            // ancestor this model does not yet reference. A null parent makes the comparison with
            // false fail, which ends the loop.
            for (parent = definition.ParentFacility; parent?.IsRoot() == false; parent = parent.ParentFacility) {
                if (!this.GetQueryHelper().HasReferenceTo(parent))
                    this.GetQueryHelper().ResolveDefinition(parent);
            }
            // The instance is named from the definition's name, made unique within this model.
            IExportContext2 created = this.AddElementByType(definition, this.GetUniqueName(definition.Name), scope, owner);
            if (created != null) {
                // The instance is placed at location before its defaults are built.
                created.MoveTo(location, global::PropertyGrid.ToggleKind.Off);
                this.BuildFacilityElement(definition, scope, location, created);
            }
            // Changes are applied even when nothing was created.
            this.ApplyChanges(ObjectDefinition.ChangeFlags.All);
            return created;
        }

        /// <summary>
        /// definitionStack records the definitions currently being built, and ApplyDefaultValue
        /// refuses any definition already on it. The finally block keeps the stack balanced when
        /// population throws.
        /// </summary>
        private void BuildFacilityElement(ObjectDefinition definition, Dorvetec.DorvetecEnums.ElementScope scope, global::Schedules.LocationData location, IExportContext2 owner) {
            this.definitionStack.Push(definition);
            try {
                this.PopulateDefaults(definition, scope, location, owner);
            }
            finally {
                this.definitionStack.Pop();
            }
        }

        /// <summary>
        /// Fills each object reference property of the new instance according to its
        /// DefaultValueInstantiation.
        /// </summary>
        private void PopulateDefaults(ObjectDefinition definition, Dorvetec.DorvetecEnums.ElementScope scope, global::Schedules.LocationData location, IExportContext2 owner) {
            ObjectDefinition.AttachedCountCounter counter = new ObjectDefinition.AttachedCountCounter();
            counter.Owner = owner;
            // Object reference properties are visited in the order given by counter.CountLink (objects before links).
            using (System.Collections.Generic.IEnumerator<global::ModelElements.ObjectReferenceProperty> properties = System.Linq.Enumerable.OrderBy<global::ModelElements.ObjectReferenceProperty, int>((System.Collections.Generic.IEnumerable<global::ModelElements.ObjectReferenceProperty>)System.Linq.Enumerable.OfType<global::ModelElements.ObjectReferenceProperty>((System.Collections.IEnumerable)definition.GetRootPropertyGroup().GetPropertyList()), new System.Func<global::ModelElements.ObjectReferenceProperty, int>(counter.CountLink)).GetEnumerator()) {
                while (properties.MoveNext()) {
                    global::ModelElements.ObjectReferenceProperty property = properties.Current;
                    // Properties whose object definition does not resolve for this instance are
                    // skipped.
                    if (property.GetObjectDefinition(((IExportContext2)counter.Owner).propertyGroup) != null) {
                        // None does nothing. IndependentLocal only links an existing object.
                        // WithLinkedStructuralComponent always creates one. LinkToCritical links
                        // when it can and creates an object only when linking fails.
                        switch (property.DefaultValueInstantiation) {
                            case GalteZa.DefaultValueInstantiation.None:
                                break;
                            case GalteZa.DefaultValueInstantiation.IndependentLocal:
                                this.TryLinkDefault(counter.Owner, property);
                                break;
                            case GalteZa.DefaultValueInstantiation.WithLinkedStructuralComponent:
                                this.ApplyDefaultValue(scope, location, counter.Owner, property);
                                break;
                            case GalteZa.DefaultValueInstantiation.LinkToCritical:
                                // linked ends false only when TryLinkDefault found nothing, and
                                // only that case creates a new object.
                                bool linked = true;
                                if (!this.TryLinkDefault(counter.Owner, property))
                                    linked = false;
                                if (!linked)
                                    this.ApplyDefaultValue(scope, location, counter.Owner, property);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks for an existing model object that matcher accepts for this property. When one is
        /// found, its name goes into the property and the method returns true.
        /// </summary>
        private bool TryLinkDefault(IExportContext2 owner, global::ModelElements.ObjectReferenceProperty property) {
            ObjectDefinition.ElementTypeMatcher2 matcher = new ObjectDefinition.ElementTypeMatcher2();
            matcher.Type = property;
            matcher.Owner = owner;
            IExportContext2 existing = System.Linq.Enumerable.FirstOrDefault<IExportContext2>((System.Collections.Generic.IEnumerable<IExportContext2>)this.ModelObjects, new System.Func<IExportContext2, bool>(matcher.Matches));
            if (existing != null) {
                // The property is filled by the object's InstanceName, at the index the property
                // reports.
                matcher.Owner.propertyGroup[matcher.Type.PropertyIndex].Value = existing.InstanceName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the default object for one property and records it on owner. Definitions already
        /// being built are skipped to stop recursion.
        /// </summary>
        private void ApplyDefaultValue(Dorvetec.DorvetecEnums.ElementScope scope, global::Schedules.LocationData location, IExportContext2 owner, global::ModelElements.ObjectReferenceProperty property) {
            ObjectDefinition definition = property.GetObjectDefinition(owner.propertyGroup);
            // Without this check, a definition whose defaults include itself would keep creating
            // nested instances.
            if (this.definitionStack.Contains(definition))
                return;
            IExportContext2 created = null;
            global::Nodes.LinkElement linkDefinition = definition as global::Nodes.LinkElement;
            // Link definitions become connectors between the property's start and end facility
            // nodes. Anything else becomes a nested facility element.
            if (linkDefinition != null) {
                global::Nodes.FacilityNode startNode = property.GetStartingNode(owner.propertyGroup);
                global::Nodes.FacilityNode endNode = property.GetEndingNode(owner.propertyGroup);
                // A connector is created only when both end nodes exist and differ. Otherwise
                // nothing is created and the property is left as it was.
                if (startNode != null && endNode != null && (object)startNode != (object)endNode) {
                    created = this.AddConnector(linkDefinition, startNode, endNode, global::Dorvetec.DorvetecEnums.ElementScope.Public, (string)null);
                    // NaN components are the fallback GetSize receives when the property gives no
                    // size for the connector.
                    global::Schedules.ResizeInfo size = property.GetSize(owner.propertyGroup, new global::Schedules.ResizeInfo(double.NaN, double.NaN, double.NaN));
                    (created as global::Nodes.RouteLink).SetSize(size, true);
                }
            }
            else {
                // The property's offset is added to location. AddFacilityElement builds this
                // object's own defaults in turn, with the stack guarding against cycles.
                created = this.AddFacilityElement(definition, scope, location + property.GetOffset(owner.propertyGroup, global::Expressions2.Direction3D.Zero), owner);
                // When the element cannot be added, the property stays unset and nothing is
                // recorded.
                if (created == null)
                    return;
                double yaw = property.GetYaw(owner.propertyGroup, created.Yaw);
                created.Yaw = yaw;
                global::Schedules.ResizeInfo size = property.GetSize(owner.propertyGroup, created.Size);
                // The size is set only when the property gives a value different from the
                // element's current size.
                if (size != created.Size)
                    created.SetSize(size, true);
            }
            if (created != null) {
                // The property now names the created object, and owner keeps it in DefaultObjects.
                owner.propertyGroup[property.PropertyIndex].Value = created.InstanceName;
                owner.DefaultObjects.Add(created);
            }
        }

        /// <summary>
        /// Refuses a definition whose inheritance relation to this one is Gamma, or that reports
        /// this definition as a descendant.
        /// </summary>
        public bool CanAddElement(ObjectDefinition definition) {
            if (definition.GetInheritanceRelation(this) == ObjectDefinition.DefinitionRelation.Gamma || definition.HasDescendant(this))
                return false;
            return true;
        }

        /// <summary>
        /// Adds with AddMode.Off and no default population.
        /// </summary>
        public IExportContext2 AddElementByType(ObjectDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope, IExportContext2 parent = null) {
            return this.AddElement(definition, name, scope, ObjectDefinition.AddMode.Off, parent, false);
        }

        /// <summary>
        /// Returns null when CanAddElement refuses. Node definitions go to AddLinkInstance; other
        /// definitions get a new instance inserted, notified, optionally given facility nodes, and
        /// optionally populated with defaults.
        /// </summary>
        public IExportContext2 AddElement(ObjectDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope, ObjectDefinition.AddMode mode, IExportContext2 parent = null, bool populateDefaults = false) {
            if (!this.CanAddElement(definition))
                return null;
            definition = this.GetQueryHelper().ResolveDefinition(definition);
            global::Nodes.NodeObject nodeDefinition = definition as global::Nodes.NodeObject;
            // For node definitions, mode and populateDefaults have no effect.
            if (nodeDefinition != null)
                return this.AddLinkInstance(nodeDefinition, name, scope, parent);
            ObjectDefinition.ElementCallbackAction callback = new ObjectDefinition.ElementCallbackAction();
            callback.Owner = (IExportContext2)definition.CreateInstance(name);
            callback.Owner.SetParentObject(parent);
            // InsertModelObject runs inside a scope of the instance's nesting counter, which is
            // disposed at the end of the block.
            using (global::Support.NestingCounter.CounterScope counterScope = callback.Owner.GetNestingCounter().CreateScope()) {
                this.InsertModelObject(callback.Owner, true, -1);
            }
            this.AddObjectWithoutQuery(callback.Owner);
            this.NotifyObjectDeleted(callback.Owner);
            this.OnObjectInserted(callback.Owner, this.elementsList().Count - 1);
            // Only when mode is 0 does the instance get a facility node for each node of its
            // definition, each appended to its list.
            if (mode == 0) {
                foreach (global::ModelElements.ExternalNodeElement node in definition.Nodes)
                    this.PlaceNode((global::ModelElements.ExternalNodeElement)node, -1, callback.Owner, (global::Nodes.NodeObject)null);
            }

            // callback.Apply runs for each run space with the new instance at hand.
            this.ForEachRunSpace(new System.Action<ObjectRunSpace>(callback.Apply));
            ((global::LogExpressions.ModelElement)callback.Owner).SetScope(scope);
            if (populateDefaults)
                this.BuildFacilityElement(definition, scope, (global::Schedules.LocationData)callback.Owner.Location, callback.Owner);
            return callback.Owner;
        }

        /// <summary>
        /// Places with Public scope.
        /// </summary>
        internal void PlaceNode(global::ModelElements.ExternalNodeElement node, int index, IExportContext2 owner, global::Nodes.NodeObject nodeDefinition) {
            this.PlaceNodeWithScope(node, index, owner, nodeDefinition, global::Dorvetec.DorvetecEnums.ElementScope.Public);
        }

        /// <summary>
        /// Joins the node name and owner name with "@"; for example, "Node1" on "Station2" gives
        /// "Node1@Station2".
        /// </summary>
        private string BuildNodeKey(global::ModelElements.ExternalNodeElement node, IExportContext2 owner) {
            return node.InstanceName + "@" + owner.InstanceName.ToString();
        }

        internal void PlaceNodeWithScope(global::ModelElements.ExternalNodeElement node, int index, IExportContext2 owner, global::Nodes.NodeObject nodeDefinition, Dorvetec.DorvetecEnums.ElementScope scope) {
            string name = this.BuildNodeKey(node, owner);
            global::Nodes.FacilityNode instance = this.CreateFacilityNode(name, node, index, scope, owner, nodeDefinition);
            // The absolute position is the sum of the node's location in the owner's definition,
            // the value RaiseCapacityChanged returns for the new facility node, and the owner's
            // Location.
            global::Schedules.LocationData location = ((ObjectDefinition) owner.definition).GetNodeTime(node) + this.RaiseCapacityChanged(instance) + owner.Location;
            instance.MoveTo(location, global::PropertyGrid.ToggleKind.Off);
        }

        /// <summary>
        /// Creates a stand-alone facility node of the given definition, with the same steps
        /// CreateFacilityNode uses but no external node attached.
        /// </summary>
        public global::Nodes.FacilityNode AddLinkInstance(global::Nodes.NodeObject definition, string name, Dorvetec.DorvetecEnums.ElementScope scope, IExportContext2 parent = null) {
            if (!this.CanAddElement((ObjectDefinition)definition))
                return null;
            definition = (global::Nodes.NodeObject) this.GetQueryHelper().ResolveDefinition((ObjectDefinition)definition);
            global::Nodes.FacilityNode instance = (global::Nodes.FacilityNode) definition.CreateInstance(name);
            ((global::LogExpressions.ModelElement)instance).SetScope(scope);
            instance.SetParentObject(parent);
            this.InsertProcess(instance, true, -1);
            this.AddObjectWithoutQuery((IExportContext2)instance);
            this.NotifyObjectDeleted((IExportContext2)instance);
            this.NotifyProcessInserted(instance, this.objectsList().Count - 1);
            return instance;
        }

        /// <summary>
        /// Returns null when CanAddElement refuses or when either end node belongs to another
        /// definition.
        /// </summary>
        public global::Nodes.RouteLink AddConnector(global::Nodes.LinkElement linkDefinition, global::Nodes.FacilityNode startNode, global::Nodes.FacilityNode endNode, Dorvetec.DorvetecEnums.ElementScope scope, string name = null) {
            if (!this.CanAddElement((ObjectDefinition)linkDefinition))
                return null;
            if ((object)startNode.Parent != (object)this || (object)endNode.Parent != (object)this)
                return null;
            linkDefinition = (global::Nodes.LinkElement) this.GetQueryHelper().ResolveDefinition((ObjectDefinition)linkDefinition);
            // Without a name, the link is named from its definition, made unique within this
            // model.
            global::Nodes.RouteLink link = (global::Nodes.RouteLink) linkDefinition.CreateInstance(name ?? this.GetUniqueName(linkDefinition.Name));
            // The link is added through AddNode, so it enters Nodes and each placed instance in
            // the same way as a node created by CreateNode.
            this.AddNode(link);
            ((global::LogExpressions.ModelElement)link).SetScope(scope);
            link.startNode = startNode;
            link.endNode = endNode;
            if (startNode != null) {
                link.startNode = startNode;
                link.endNode = endNode;
                // The link is recorded on both end nodes. RebindConnectors relies on these lists
                // to move links between facility nodes.
                startNode.OutboundLinkList.Add(link);
                endNode.InboundLinkList.Add(link);
            }

            link.propertyGroup.Refresh();
            // The geometry is rebuilt after the end nodes and properties are set.
            link.UpdateGeometry((global::Nodes.LinkElement2)null, true);
            this.NotifyNodeAdded(link);
            this.NotifyNodeRemoved(link);
            this.AddObjectWithoutQuery((IExportContext2)link);
            this.NotifyObjectDeleted((IExportContext2)link);
            this.OnObjectInserted((IExportContext2)link, this.elementsList().Count - 1);
            return link;
        }

        /// <summary>
        /// Creates a transporter instance, inserts it, refreshes its properties and registers its
        /// name last.
        /// </summary>
        public global::Nodes.TransporterElement AddTransporterInstance(global::Nodes.TransporterDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope) {
            if (!this.CanAddElement((ObjectDefinition)definition))
                return null;
            definition = (global::Nodes.TransporterDefinition) this.GetQueryHelper().ResolveDefinition((ObjectDefinition)definition);
            global::Nodes.TransporterElement transporter = (global::Nodes.TransporterElement) definition.CreateInstance(name);
            this.InsertModelObject((IExportContext2)transporter, true, -1);
            ((global::LogExpressions.ModelElement)transporter).SetScope(scope);
            transporter.propertyGroup.Refresh();
            this.AddObjectWithoutQuery((IExportContext2)transporter);
            this.NotifyObjectDeleted((IExportContext2)transporter);
            this.RegisterName(transporter.InstanceName, (object)transporter);
            return transporter;
        }

        /// <summary>
        /// The link's networks are copied into a list before the action runs. The networks that
        /// held the link are told of its removal, the action moves one end, and then those same
        /// networks are told of its addition.
        /// </summary>
        private void InvokeConnectorAction(global::Nodes.RouteLink link, global::Nodes.FacilityNode node, ObjectDefinition.ConnectorAction action) {
            System.Collections.Generic.List<global::App.Inventory.NetworkElement> networks = new System.Collections.Generic.List<global::App.Inventory.NetworkElement>((System.Collections.Generic.IEnumerable<global::App.Inventory.NetworkElement>)link.GetNetworks(true));
            for (int i = 0; i < networks.Count; i++)
                networks[i].HandleLinkRemoved(link);
            action.Invoke(link, node);
            for (int j = 0; j < networks.Count; j++) {
                networks[j].HandleLinkAdded(link);
                this.NotifyConnectorAdded(networks[j]);
            }
        }

        /// <summary>
        /// Moves every link attached to source onto target. Inbound links get a new end and
        /// outbound links get a new start.
        /// </summary>
        private void RebindConnectors(global::Nodes.FacilityNode source, global::Nodes.FacilityNode target) {
            using (System.Collections.Generic.List<global::Nodes.RouteLink>.Enumerator inbound = source.InboundLinkList.GetEnumerator()) {
                while (inbound.MoveNext()) {
                    global::Nodes.RouteLink link = inbound.Current;
                    this.InvokeConnectorAction(link, target, ObjectDefinition.DelegateCache.ConnectLinkEndAction ?? (ObjectDefinition.DelegateCache.ConnectLinkEndAction = new ObjectDefinition.ConnectorAction(ObjectDefinition.DelegateCache.Instance.ConnectLinkEnd)));
                }
            }
            // Each list is cleared after its loop, not during it, because a List enumerator throws
            // if the list changes mid-loop.
            source.InboundLinkList.Clear();
            using (System.Collections.Generic.List<global::Nodes.RouteLink>.Enumerator outbound = source.OutboundLinkList.GetEnumerator()) {
                while (outbound.MoveNext()) {
                    global::Nodes.RouteLink link = outbound.Current;
                    this.InvokeConnectorAction(link, target, ObjectDefinition.DelegateCache.ConnectLinkStartAction ?? (ObjectDefinition.DelegateCache.ConnectLinkStartAction = new ObjectDefinition.ConnectorAction(ObjectDefinition.DelegateCache.Instance.ConnectLinkStart)));
                }
            }
            source.OutboundLinkList.Clear();
        }

        /// <summary>
        /// Reports whether element could be changed to an instance of definition, using the same
        /// cases TryMoveElement handles.
        /// </summary>
        public bool CanReparent(IExportContext2 element, ObjectDefinition definition) {
            if (element != null && definition != null) {
                // A definition with the same model id as the element's current one is refused.
                if (((ObjectDefinition) element.definition).GetModelId() == definition.GetModelId())
                    return false;
                global::Nodes.FacilityNode node = element as global::Nodes.FacilityNode;
                // A facility node not attached to any instance can always become another node
                // definition.
                if (node != null && (object)definition is global::Nodes.NodeObject && node.ParentObject == null)
                    return true;
                if (element is global::Nodes.RouteLink && (object)definition is global::Nodes.LinkElement)
                    return true;
                // Fixed objects and element bases need every facility node with links matched to
                // the target's nodes. The matches themselves are discarded here.
                if (element.GetType() == typeof(global::Textures.FixedObjectInstance) || (object)element is global::Textures.ElementBase) {
                    if (definition.GetType() == typeof(global::Textures.FixedObjectDefinition) || (object)definition is global::Textures.NestedCollection) {
                        System.Collections.Generic.Dictionary<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement> matches;
                        if (this.MatchAllNodes(element, definition, out matches))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts element to an instance of definition by type pair. An unsupported pair returns
        /// CopyResult.Failed.
        /// </summary>
        public ObjectDefinition.CopyResult TryMoveElement(IExportContext2 element, ObjectDefinition definition, bool keepValues = false) {
            // Elements held by an object reference property fail unless that property's object
            // type is unresolved.
            if (element.GetOwnerProperty() != null && !((object)element.GetOwnerProperty().GetDefinition() as global::ModelElements.ObjectReferenceProperty).IsUnresolvedObjectType())
                return ObjectDefinition.CopyResult.Failed;
            definition = this.GetQueryHelper().ResolveDefinition(definition);
            // An element already of the resolved definition is returned as is, with no copy made.
            if ((object)element.definition == (object)definition) {
                return new ObjectDefinition.CopyResult() {
                    Instance = element
                };
            }

            global::Nodes.FacilityNode node = element as global::Nodes.FacilityNode;
            global::Nodes.NodeObject nodeDefinition;
            if (node != null) {
                nodeDefinition = definition as global::Nodes.NodeObject;
                if (nodeDefinition != null)
                    return this.CopyProcess(node, nodeDefinition);
            }

            global::Nodes.RouteLink link = element as global::Nodes.RouteLink;
            if (link != null) {
                global::Nodes.LinkElement linkDefinition = definition as global::Nodes.LinkElement;
                if (linkDefinition != null)
                    return this.CopyNode(link, linkDefinition);
            }

            if (element.GetType() == typeof(global::Textures.FixedObjectInstance) || (object)element is global::Textures.ElementBase) {
                if (definition.GetType() == typeof(global::Textures.FixedObjectDefinition) || (object)definition is global::Textures.NestedCollection)
                    return this.CopyElement(element, definition, keepValues);
            }

            return ObjectDefinition.CopyResult.Failed;
        }

        /// <summary>
        /// Pairs facility nodes with definition nodes in two passes. The first pairs by matching
        /// instance name; the second gives each unmatched facility node the first remaining node
        /// that filter accepts. For example, instances referencing A and X against nodes A and B
        /// pair A with A, then X with B if filter accepts B.
        /// </summary>
        private void MatchLinkNodes(System.Collections.Generic.Dictionary<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement> matches, global::Nodes.FacilityNode[] nodeInstances, global::ModelElements.ExternalNodeElement[] nodes) {
            ObjectDefinition.NameSetFilter filter = new ObjectDefinition.NameSetFilter();
            // With no facility nodes there is nothing to match, and matches is left unchanged.
            if (nodeInstances.Length == 0)
                return;
            filter.Names = new System.Collections.Generic.Dictionary<string, global::ModelElements.ExternalNodeElement>();

            foreach (global::ModelElements.ExternalNodeElement node in nodes)
                filter.Names[node.InstanceName] = node;
            foreach (global::Nodes.FacilityNode nodeInstance in nodeInstances) {
                global::ModelElements.ExternalNodeElement match;
                if (filter.Names.TryGetValue(nodeInstance.ReferencedObject.InstanceName, out match)) {
                    matches[nodeInstance] = match;
                    // A matched name is removed so no second facility node can claim the same
                    // definition node.
                    filter.Names.Remove(match.InstanceName);
                }
            }

            foreach (global::Nodes.FacilityNode nodeInstance in nodeInstances) {
                if (!matches.ContainsKey(nodeInstance)) {
                    // filter.Matches is the predicate for the fallback pass and works with the
                    // same shrinking Names dictionary.
                    global::ModelElements.ExternalNodeElement match = System.Linq.Enumerable.FirstOrDefault<global::ModelElements.ExternalNodeElement>((System.Collections.Generic.IEnumerable<global::ModelElements.ExternalNodeElement>)nodes, filter.Filter ?? (filter.Filter = new System.Func<global::ModelElements.ExternalNodeElement, bool>(filter.Matches)));
                    if (match != null) {
                        matches[nodeInstance] = match;
                        filter.Names.Remove(match.InstanceName);
                    }
                }
            }
        }

        /// <summary>
        /// Only instances and definition nodes accepted by the predicate are compared, and the
        /// instances must also pass HasLinks. Having more such instances than definition nodes
        /// fails; for example, three instances against two nodes returns false.
        /// </summary>
        private bool MatchNodesByFilter(System.Collections.Generic.Dictionary<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement> matches, System.Func<global::ModelElements.ExternalNodeElement, bool> predicate, IExportContext2 element, ObjectDefinition definition) {
            ObjectDefinition.EntityFilterAdapter adapter = new ObjectDefinition.EntityFilterAdapter();
            adapter.Filter = predicate;
            global::Nodes.FacilityNode[] nodeInstances = System.Linq.Enumerable.ToArray<global::Nodes.FacilityNode>(System.Linq.Enumerable.Where<global::Nodes.FacilityNode>(System.Linq.Enumerable.Where<global::Nodes.FacilityNode>((System.Collections.Generic.IEnumerable<global::Nodes.FacilityNode>)element.NodeInstances, new System.Func<global::Nodes.FacilityNode, bool>(adapter.Matches)), ObjectDefinition.DelegateCache.HasLinksPredicate ?? (ObjectDefinition.DelegateCache.HasLinksPredicate = new System.Func<global::Nodes.FacilityNode, bool>(ObjectDefinition.DelegateCache.Instance.HasLinks))));
            // Only definition nodes the predicate accepts are candidates.
            global::ModelElements.ExternalNodeElement[] nodes = System.Linq.Enumerable.ToArray<global::ModelElements.ExternalNodeElement>(System.Linq.Enumerable.Where<global::ModelElements.ExternalNodeElement>((System.Collections.Generic.IEnumerable<global::ModelElements.ExternalNodeElement>)definition.Nodes, adapter.Filter));
            if (nodeInstances.Length > nodes.Length)
                return false;
            // The count check already passed, so matching runs and the method reports success even
            // if some instances stay unmatched.
            this.MatchLinkNodes(matches, nodeInstances, nodes);
            return true;
        }

        /// <summary>
        /// Both partitions must fit: nodes with a non-default input logic type and nodes with the
        /// default one.
        /// Matching never crosses between the two.
        /// </summary>
        private bool MatchAllNodes(IExportContext2 element, ObjectDefinition definition, out System.Collections.Generic.Dictionary<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement> matches) {
            // Both passes fill the same dictionary, and the first failing partition makes the
            // method return false.
            matches = new System.Collections.Generic.Dictionary<global::Nodes.FacilityNode, global::ModelElements.ExternalNodeElement>();
            if (!this.MatchNodesByFilter(matches, ObjectDefinition.DelegateCache.NonDefaultInputLogicPredicate ?? (ObjectDefinition.DelegateCache.NonDefaultInputLogicPredicate = new System.Func<global::ModelElements.ExternalNodeElement, bool>(ObjectDefinition.DelegateCache.Instance.HasNonDefaultInputLogic)), element, definition))
                return false;
            if (!this.MatchNodesByFilter(matches, ObjectDefinition.DelegateCache.DefaultInputLogicPredicate ?? (ObjectDefinition.DelegateCache.DefaultInputLogicPredicate = new System.Func<global::ModelElements.ExternalNodeElement, bool>(ObjectDefinition.DelegateCache.Instance.HasDefaultInputLogic)), element, definition))
                return false;
            return true;
        }

        /// <summary>
        /// Adds second to first's group at the index just past the common ancestor's root
        /// properties, with matcher.Matches deciding, pair by pair, which property values to keep.
        /// </summary>
        private void UpdatePathNames(IExportContext2 first, IExportContext2 second) {
            ObjectDefinition.PairNameMatcher matcher = new ObjectDefinition.PairNameMatcher();
            matcher.Owner = this;
            // Falls back to the definition from Context when the two have no common ancestor.
            ObjectDefinition common = ((ObjectDefinition) first.definition).FindCommonAncestor((ObjectDefinition)second.definition) ?? GetDefinition(Context);
            // The prefixes are the definition names followed by a dot, the form PathNameMatches
            // looks for in property values.
            matcher.SecondPrefix = second.definition.Name + ".";
            matcher.FirstPrefix = first.definition.Name + ".";
            matcher.SecondParentName = (second as global::Nodes.FacilityNode)?.ParentObject?.definition?.Name;
            matcher.FirstParentName = (first as global::Nodes.FacilityNode)?.ParentObject?.definition?.Name;
            // With no common definition, -1 is passed as the insertion index.
            first.AddInstanceToGroupAt((global::Bindings.ObjectInstance)second, common == null ? -1 : common.GetRootPropertyGroup().Count, true, new System.Func<global::Properties2.PropertyInstance, global::Properties2.PropertyInstance, bool>(matcher.Matches));
        }

        /// <summary>
        /// A first value already changed from its default is always kept. Otherwise it is replaced
        /// when second's value refers to second's path, or when second is still at its default
        /// without such a reference while first's value refers to first's path.
        /// </summary>
        private bool ShouldKeepPathName(global::Properties2.PropertyInstance first, global::Properties2.PropertyInstance second, string firstPrefix, string firstParentName, string secondPrefix, string secondParentName) {
            if (first.Value != first.NormalizeValue(first.GetDefinition().DefaultString))
                return true;
            bool firstMatches = this.PathNameMatches(first, firstPrefix, firstParentName);
            bool secondMatches = this.PathNameMatches(second, secondPrefix, secondParentName);
            // For example, with first at its default "Conveyor.Out", second at its default with no
            // path reference, and prefix "Conveyor.", this returns false.
            if ((second.Value == second.NormalizeValue(second.GetDefinition().DefaultString) && !secondMatches) && firstMatches)
                return false;
            if (secondMatches)
                return false;
            return true;
        }

        /// <summary>
        /// True when the value contains the prefix or, given a parent name, that name followed by a
        /// dot or "Is." followed by the name. For example, "Station.Input" with prefix "Station."
        /// matches.
        /// </summary>
        private bool PathNameMatches(global::Properties2.PropertyInstance property, string prefix, string parentName) {
            if (property.Value.Contains(prefix))
                return true;
            if (parentName != null) {
                if (property.Value.Contains(parentName + "."))
                    return true;
                if (property.Value.Contains("Is." + parentName))
                    return true;
            }
            return false;
        }

    }
}
