/*
 * Binds a transfer node to the source that decides whether entities may enter it: another node, a
 * process station or a container, chosen by the external node's input logic type. The constructor
 * registers the node in its run space's NodeSlots array. When the property's definition mode is 1,
 * it also marks the input satisfied and caches the resolved source; otherwise getters resolve the
 * source on each call. Queue resolution can follow chains of linked node inputs to a station.
 * While listening, changes to the watched stations' queues and capacity trigger a recomputation
 * that is published through the inputChanged handlers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;

namespace App.Collections
{
    class NodeInput
    {
        private readonly Nodes.TransferNode node;

        private readonly ModelElements.ExternalNodeElement externalNode;

        private Textures.FixedObjectRunSpace context;

        /// <summary>
        /// Set only in the constructor; pending is always its negation.
        /// </summary>
        private bool satisfied;

        private bool pending;

        private Dorvetec.DorvetecEnums.NodeInputLogicType logicType;

        /// <summary>
        /// These three caches are filled only when the definition mode is 1 and a reference is set.
        /// A null cache makes the getters resolve again on every call.
        /// </summary>
        private Nodes.TransferNode cachedLogicElement;

        private Definitions.Station2 cachedQueueSource;

        private Storage.ContainerRunSpace cachedSourceInput;

        /// <summary>
        /// True between a successful StartListening and the next StopListening; it keeps
        /// subscriptions from being added twice.
        /// </summary>
        private bool listening;

        /// <summary>
        /// The last computed queue total and delta, kept so that OnStateChanged can report both the
        /// previous and the current values.
        /// </summary>
        private double currentValue;

        private double currentDelta;

        /// <summary>
        /// Multicast handler field, updated by the compare-exchange loops below rather than by
        /// event accessors.
        /// </summary>
        private System.EventHandler<InputChangedEventArgs> inputChanged;

        public NodeInput(Nodes.TransferNode transferNode, Textures.FixedObjectRunSpace runSpace)
        {
            node = transferNode;
            // ElementDefinition must be a FacilityNode; otherwise the as-cast yields null and
            // reading ReferencedObject throws.
            externalNode = (transferNode.ElementDefinition as Nodes.FacilityNode).ReferencedObject;
            SetContext(runSpace);
            // When NodeSlots is missing or too short, it grows to exactly SortOrder + 1 entries
            // and keeps the earlier slots. Example: with length 3 and SortOrder 5, the new array
            // has 6 entries, slots 0 to 2 are copied, 3 and 4 are null, and this node goes in slot
            // 5.
            if (GetContext().NodeSlots == null || externalNode.SortOrder >= GetContext().NodeSlots.Length)
            {
                Nodes.TransferNode[] previousSlots = GetContext().NodeSlots;
                GetContext().NodeSlots = new Nodes.TransferNode[externalNode.SortOrder + 1];
                if (previousSlots != null)
                {
                    previousSlots.CopyTo(GetContext().NodeSlots, 0);
                }
            }
            GetContext().NodeSlots[externalNode.SortOrder] = node;
            // The logic type is read once here and never changes afterwards, so every later switch
            // takes the same branch.
            SetLogicType((Dorvetec.DorvetecEnums.NodeInputLogicType)externalNode.GetInputLogicTypeProperty().GetEnumValue(GetContext(), GetContext().ParentRunSpace));
            switch (GetLogicType())
            {
                case Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode:
                    // Only definition mode 1 counts as satisfied. Any other mode leaves the input
                    // unsatisfied and pending, with nothing cached.
                    if (externalNode.GetNodeProperty().GetDefinitionMode(node, GetContext()) == 1d)
                    {
                        SetSatisfied(true);
                        if (externalNode.GetNodeProperty().GetReferencedNode() != null)
                        {
                            cachedLogicElement = Properties.ElementResolver.ResolveSpecificElementInRunSpace<Nodes.TransferNode>(node, externalNode.GetNodeProperty(), GetContext(), false, false);
                        }
                    }
                    break;
                case Dorvetec.DorvetecEnums.NodeInputLogicType.ProcessStation:
                    if (externalNode.GetStationProperty().GetDefinitionMode(node, GetContext()) == 1d)
                    {
                        SetSatisfied(true);
                        if (externalNode.GetStationProperty().GetReferencedElement() != null)
                        {
                            cachedQueueSource = Properties.ElementResolver.ResolveSpecificElementInRunSpace<Definitions.Station2>(node, externalNode.GetStationProperty(), GetContext(), false, false);
                        }
                    }
                    break;
                case Dorvetec.DorvetecEnums.NodeInputLogicType.Container:
                    if (externalNode.GetContainerProperty().GetDefinitionMode(node, GetContext()) == 1d)
                    {
                        SetSatisfied(true);
                        if (externalNode.GetContainerProperty().GetReferencedElement() != null)
                        {
                            cachedSourceInput = Properties.ElementResolver.ResolveSpecificElementInRunSpace<Storage.ContainerRunSpace>(node, externalNode.GetContainerProperty(), GetContext(), false, false);
                        }
                    }
                    break;
            }
            SetPending(!IsSatisfied());
        }

        public Textures.FixedObjectRunSpace GetContext()
        {
            return context;
        }

        private void SetContext(Textures.FixedObjectRunSpace value)
        {
            context = value;
        }

        public bool IsSatisfied()
        {
            return satisfied;
        }

        private void SetSatisfied(bool value)
        {
            satisfied = value;
        }

        public bool IsPending()
        {
            return pending;
        }

        private void SetPending(bool value)
        {
            pending = value;
        }

        ///<summary>
        ///The DorvetecEnums.NodeInputLogicType of the receiver</summary>
        public Dorvetec.DorvetecEnums.NodeInputLogicType GetLogicType()
        {
            return logicType;
        }

        private void SetLogicType(Dorvetec.DorvetecEnums.NodeInputLogicType value)
        {
            logicType = value;
        }

        public bool IsReadyFor(Nodes.TravelingEntity entity)
        {
            // A missing source makes the node not ready, and a logic type outside the three
            // handled cases is never ready.
            switch (GetLogicType())
            {
                case Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode:
                    Nodes.TransferNode logicElement = GetLogicElement();
                    if (logicElement == null)
                    {
                        return false;
                    }
                    // With UsesDefaultCostCenter, entry also requires the logic element's own
                    // input to accept the entity, so the check chains along linked nodes; a node
                    // that is its own logic element ends the chain.
                    if (logicElement.UsesDefaultCostCenter() && logicElement != node)
                    {
                        return logicElement.CanEnter(entity) && logicElement.GetNodeInput().IsReadyFor(entity);
                    }
                    return logicElement.CanEnter(entity);
                case Dorvetec.DorvetecEnums.NodeInputLogicType.ProcessStation:
                    Definitions.Station2 station = GetQueueSource();
                    if (station == null)
                    {
                        return false;
                    }
                    return station.CanAcceptEntity(entity);
                case Dorvetec.DorvetecEnums.NodeInputLogicType.Container:
                    Storage.ContainerRunSpace container = GetSourceInput();
                    if (container == null)
                    {
                        return false;
                    }
                    return container.CanAccept(entity);
                default:
                    return false;
            }
        }

        public Nodes.TransferNode GetLogicElement()
        {
            // Returns null for every logic type except FacilityNode.
            if (GetLogicType() == Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode)
            {
                return cachedLogicElement ?? Properties.ElementResolver.ResolveSpecificElementInRunSpace<Nodes.TransferNode>(node, externalNode.GetNodeProperty(), GetContext(), false, false);
            }
            return default(Nodes.TransferNode);
        }

        public Definitions.Station2 GetQueueSource()
        {
            // With followLogicElement false, a FacilityNode input yields null here, so only
            // ProcessStation inputs return a station; that station's route target replaces it when
            // one is present.
            return ResolveQueueSource(false, true);
        }

        public Definitions.Station2 ResolveQueueSource(bool followLogicElement, bool followRoute)
        {
            // FacilityNode inputs are resolved only when followLogicElement is set, by recursing
            // into the logic element's own input while that element uses the default cost center.
            // Container inputs fall through to null.
            switch (GetLogicType())
            {
                case Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode:
                    if (followLogicElement)
                    {
                        Nodes.TransferNode logicElement = GetLogicElement();
                        // A node whose logic element is itself is reported as a property error,
                        // and resolution stops there with no station.
                        if (logicElement != null && logicElement == node)
                        {
                            Properties.ErrorReporter.ReportPropertyError(node, externalNode.GetNodeProperty(), string.Format(Localization.ResourceStrings.ErrorExternalNodeResolvesToItself(), logicElement.HierarchicalName, externalNode.Name));
                            return default(Definitions.Station2);
                        }
                        if (logicElement != null && logicElement.UsesDefaultCostCenter())
                        {
                            return logicElement.GetNodeInput().ResolveQueueSource(followLogicElement, followRoute);
                        }
                    }
                    // Reached when not following, when there is no logic element, or when the
                    // logic element does not use the default cost center.
                    return default(Definitions.Station2);
                case Dorvetec.DorvetecEnums.NodeInputLogicType.ProcessStation:
                    Definitions.Station2 station = cachedQueueSource ?? Properties.ElementResolver.ResolveSpecificElementInRunSpace<Definitions.Station2>(node, externalNode.GetStationProperty(), GetContext(), false, false);
                    // With followRoute, the station given by GetQualifiedName replaces the
                    // resolved one when it is not null; otherwise the resolved station is returned
                    // unchanged.
                    if (followRoute && station != null)
                    {
                        Definitions.Station2 next = station.GetQualifiedName().station;
                        if (next != null)
                        {
                            return next;
                        }
                    }
                    return station;
            }
            return default(Definitions.Station2);
        }

        public Storage.ContainerRunSpace GetSourceInput()
        {
            return ResolveSourceInput(false);
        }

        public Storage.ContainerRunSpace ResolveSourceInput(bool followLogicElement)
        {
            // Mirrors ResolveQueueSource. FacilityNode inputs recurse through default-cost-center
            // logic elements when followLogicElement is set. Container inputs return the cached or
            // freshly resolved container, and ProcessStation inputs give null.
            switch (GetLogicType())
            {
                case Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode:
                    if (followLogicElement)
                    {
                        Nodes.TransferNode logicElement = GetLogicElement();
                        if (logicElement != null && logicElement.UsesDefaultCostCenter())
                        {
                            return logicElement.GetNodeInput().ResolveSourceInput(followLogicElement);
                        }
                    }
                    return default(Storage.ContainerRunSpace);
                case Dorvetec.DorvetecEnums.NodeInputLogicType.Container:
                    return cachedSourceInput ?? Properties.ElementResolver.ResolveSpecificElementInRunSpace<Storage.ContainerRunSpace>(node, externalNode.GetContainerProperty(), GetContext(), false, false);
            }
            return default(Storage.ContainerRunSpace);
        }

        public object GetCurrentSource()
        {
            // Returns the immediate source without following logic elements, so a FacilityNode
            // input yields its logic element rather than a station.
            switch (GetLogicType())
            {
                case Dorvetec.DorvetecEnums.NodeInputLogicType.FacilityNode:
                    return GetLogicElement();
                case Dorvetec.DorvetecEnums.NodeInputLogicType.ProcessStation:
                    return GetQueueSource();
                case Dorvetec.DorvetecEnums.NodeInputLogicType.Container:
                    return GetSourceInput();
                default:
                    return null;
            }
        }

        public Definitions.Station2 GetFinalQueue()
        {
            // Follows both logic elements and routes, giving the station whose queues
            // ComputeQueueValue counts.
            return ResolveQueueSource(true, true);
        }

        public double ComputeQueueValue(out double excess)
        {
            // The total is the node's sealed routing-in count plus the final station's waiting and
            // entry queues, plus each linked station's entry queue. Capacity sums the Operations
            // of all those stations' capacity resources. Example: in-count 1, waiting 2, entry 1
            // and capacity 3, plus one linked station with entry 2 and capacity 1, gives total 6,
            // capacity 4 and excess 2, and returns 6.
            Definitions.Station2 station = GetFinalQueue();
            if (station != null)
            {
                double total = node.GetSealedRoutingInCount() + station.WaitingQueue().NumberInQueue + station.EntryQueue().NumberInQueue;
                double capacity = station.CapacityResource().Operations();
                foreach (Definitions.Station2 linked in station.GetElementData())
                {
                    total += linked.EntryQueue().NumberInQueue;
                    capacity += linked.CapacityResource().Operations();
                }
                excess = total - capacity;
                return total;
            }
            // With no station the value is 0 and the excess is negative infinity, so value minus
            // excess becomes positive infinity.
            excess = double.NegativeInfinity;
            return 0d;
        }

        internal void StartListening()
        {
            if (!listening)
            {
                // Subscriptions start from the station resolved without following routes and walk
                // upward through IsRoot().station, while the values come from GetFinalQueue, which
                // does follow routes. If no station resolves, listening stays false and a later
                // call tries again.
                Definitions.Station2 station = ResolveQueueSource(true, false);
                if (station != null)
                {
                    double excess;
                    currentValue = ComputeQueueValue(out excess);
                    // Value minus excess equals the summed capacity: with a total of 6 and an
                    // excess of 2, the delta is 4.
                    currentDelta = currentValue - excess;
                    // Each station in the chain gets subscriptions on its waiting queue, entry
                    // queue and capacity resource, all pointing to OnStateChanged.
                    for (; station != null; station = station.IsRoot().station)
                    {
                        ((Bindings.StateInstance)station.WaitingQueue()).AddSubscription(new Properties.RuleVisitor(OnStateChanged), default(Bindings.StateInstance.NotificationScope?));
                        ((Bindings.StateInstance)station.EntryQueue()).AddSubscription(new Properties.RuleVisitor(OnStateChanged), default(Bindings.StateInstance.NotificationScope?));
                        station.CapacityResource().AddSubscription(new Properties.RuleVisitor(OnStateChanged), default(Bindings.StateInstance.NotificationScope?));
                    }
                    listening = true;
                }
            }
        }

        internal void StopListening()
        {
            if (listening)
            {
                // The chain is resolved again at stop time rather than stored, so it is walked as
                // it resolves at that moment.
                for (Definitions.Station2 station = ResolveQueueSource(true, false); station != null; station = station.IsRoot().station)
                {
                    station.WaitingQueue().RemoveSubscription(new Properties.RuleVisitor(OnStateChanged), default(Bindings.StateInstance.NotificationScope?));
                    station.EntryQueue().RemoveSubscription(new Properties.RuleVisitor(OnStateChanged), default(Bindings.StateInstance.NotificationScope?));
                    station.CapacityResource().RemoveSubscription(new Properties.RuleVisitor(OnStateChanged), default(Bindings.StateInstance.NotificationScope?));
                }
                listening = false;
            }
        }

        private void OnStateChanged(Bindings.StateInstance state)
        {
            // The state argument is not read, which lets RefreshValue pass null. The
            // null-conditional call reads the handler list once and passes the node as sender.
            double previousValue = currentValue;
            double previousDelta = currentDelta;
            double excess;
            currentValue = ComputeQueueValue(out excess);
            currentDelta = currentValue - excess;
            inputChanged?.Invoke(node, new InputChangedEventArgs(previousValue, currentValue, previousDelta, currentDelta));
        }

        internal void RefreshValue()
        {
            // Does nothing unless StartListening succeeded, so an input that never subscribed
            // raises no event.
            if (listening)
            {
                OnStateChanged(null);
            }
        }

        public void AddInputChangedHandler(System.EventHandler<InputChangedEventArgs> handler)
        {
            // The combined delegate is stored only if the field still holds the value it was built
            // from. If another thread changed the field in the meantime, the loop rebuilds from
            // the new value.
            System.EventHandler<InputChangedEventArgs> current = inputChanged;
            System.EventHandler<InputChangedEventArgs> expected;
            do
            {
                expected = current;
                System.EventHandler<InputChangedEventArgs> combined = (System.EventHandler<InputChangedEventArgs>)System.Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref inputChanged, combined, expected);
            }
            while (current != expected);
        }

        public void RemoveInputChangedHandler(System.EventHandler<InputChangedEventArgs> handler)
        {
            // Uses the same retry loop as adding; removing a handler that is not present leaves
            // the list unchanged.
            System.EventHandler<InputChangedEventArgs> current = inputChanged;
            System.EventHandler<InputChangedEventArgs> expected;
            do
            {
                expected = current;
                System.EventHandler<InputChangedEventArgs> remaining = (System.EventHandler<InputChangedEventArgs>)System.Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref inputChanged, remaining, expected);
            }
            while (current != expected);
        }
    }
}
