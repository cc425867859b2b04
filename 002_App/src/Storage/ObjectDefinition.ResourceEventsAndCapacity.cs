/*
 * Gives ObjectDefinition its subscriber lists for allocation, capacity, queue, entry, status and
 * resource notifications, plus the Capacity family of expression functions. Each notification has
 * an Add/Remove pair that folds a handler into or out of a multicast delegate field with
 * Delegate.Combine and Delegate.Remove, and a Raise method that invokes that field only when it is
 * non-null. The Apply methods pack their arguments into a small closure object, notify this
 * definition's own subscribers first, and then hand one of the closure's methods to
 * ForEachDependentModel. The static element functions cast the run space to ObjectRunSpace, read
 * its ResourceState() and return 0 when there is none, or NaN for the last-change time.
 */
using System;
using System.Collections.Generic;
using GalteZa;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using GalteZa.Extensions;

namespace Storage
{
    internal partial class ObjectDefinition : global::Hosting.ElementDefinition, IFacility, IGenericQuery
    {
        /// <summary>
        /// Carries a table's allocation change from oldState to newState. The three values go into
        /// an AllocationClosure so that the same source and range can travel as one bound method,
        /// closure.ApplyRange, to ForEachDependentModel.
        /// </summary>
        internal void ApplyAllocation(global::Tables.BoundTable table, int oldState, int newState)
        {
            AllocationClosure closure = new AllocationClosure();
            closure.Source = table;
            closure.Start = oldState;
            closure.End = newState;
            // RaiseResized gets exactly the values stored in the closure, and it runs before the
            // dependent-model pass, so this definition's own handling always comes first.
            RaiseResized(closure.Source, closure.Start, closure.End);
            // Only the method is passed; the closure instance carries the table and the old and
            // new state to every call made through it.
            ForEachDependentModel(closure.ApplyRange);
        }
        /// <summary>
        /// Delegate.Combine returns the handler itself when the list is empty and appends it
        /// otherwise, so adding the same handler twice makes it run twice per raise.
        /// </summary>
        public void AddAllocationChanged(System.Action<global::Descriptors.NamedDataBinding, global::Tables.BoundTable, string> action)
        {
            allocationChanged = (System.Action<global::Descriptors.NamedDataBinding, global::Tables.BoundTable, string>)System.Delegate.Combine(allocationChanged, action);
        }
        /// <summary>
        /// Delegate.Remove drops the last matching occurrence of the handler. Removing one that was
        /// never added leaves the list unchanged, and removing the only handler sets the field back
        /// to null.
        /// </summary>
        public void RemoveAllocationChanged(System.Action<global::Descriptors.NamedDataBinding, global::Tables.BoundTable, string> action)
        {
            allocationChanged = (System.Action<global::Descriptors.NamedDataBinding, global::Tables.BoundTable, string>)System.Delegate.Remove(allocationChanged, action);
        }
        private void RaiseAllocationChanged(global::Descriptors.NamedDataBinding binding, global::Tables.BoundTable table, string state)
        {
            // The null-conditional invoke makes raising with no subscribers a no-op. Handlers run
            // in the order they were added, and an exception thrown by one stops the rest from
            // running.
            allocationChanged?.Invoke(binding, table, state);
        }

        /// <summary>
        /// Handlers stored here in pointAction are the ones ApplyRelease reaches through
        /// RaiseUnitAllocated, receiving the importer and its previous and current capacity.
        /// </summary>
        public void AddUnitAllocated(System.Action<global::ModelElements.GridDataImporter, int, int> action)
        {
            pointAction = (System.Action<global::ModelElements.GridDataImporter, int, int>)System.Delegate.Combine(pointAction, action);
        }
        public void RemoveUnitAllocated(System.Action<global::ModelElements.GridDataImporter, int, int> action)
        {
            pointAction = (System.Action<global::ModelElements.GridDataImporter, int, int>)System.Delegate.Remove(pointAction, action);
        }
        private void RaiseUnitAllocated(global::ModelElements.GridDataImporter resource, int previousCapacity, int currentCapacity)
        {
            pointAction?.Invoke(resource, previousCapacity, currentCapacity);
        }
        /// <summary>
        /// Same pattern as ApplyAllocation, but for an importer's capacity change. An
        /// IndexedRangeApplier holds sender, oldCapacity and newCapacity, and the unit-allocated
        /// subscribers are told before the dependent models. For example, a change from 3 to 5
        /// reaches subscribers as (sender, 3, 5) and builds an applier with Start 3 and End 5.
        /// </summary>
        internal void ApplyRelease(global::ModelElements.GridDataImporter sender, int oldCapacity, int newCapacity)
        {
            IndexedRangeApplier applier = new IndexedRangeApplier();
            applier.Source = sender;
            applier.Start = oldCapacity;
            applier.End = newCapacity;
            // Local subscribers are raised from the applier's fields, not from the parameters, so
            // they always see the same values as the dependent-model pass.
            RaiseUnitAllocated(applier.Source, applier.Start, applier.End);
            // ApplyIndexedRange is handed over as a bound method, so each dependent model is
            // reached with this applier's source and range.
            ForEachDependentModel(applier.ApplyIndexedRange);
        }
        /// <summary>
        /// Handlers added here are kept in elementRemoveAction and are the ones ApplyStateChange
        /// reaches through RaiseStateChanged.
        /// </summary>
        public void AddStateChanged(System.Action<global::Tables.BoundTable> action)
        {
            elementRemoveAction = (System.Action<global::Tables.BoundTable>)System.Delegate.Combine(elementRemoveAction, action);
        }
        public void RemoveStateChanged(System.Action<global::Tables.BoundTable> action)
        {
            elementRemoveAction = (System.Action<global::Tables.BoundTable>)System.Delegate.Remove(elementRemoveAction, action);
        }
        private void RaiseStateChanged(global::Tables.BoundTable server)
        {
            elementRemoveAction?.Invoke(server);
        }
        /// <summary>
        /// Notifies local state-changed subscribers with the table first. It then passes
        /// ChangeClosure.InvokeNodeCallback, which holds that same table as Node, to
        /// ForEachDependentModel.
        /// </summary>
        internal void ApplyStateChange(global::Tables.BoundTable server)
        {
            ChangeClosure closure = new ChangeClosure();
            closure.Node = server;
            RaiseStateChanged(closure.Node);
            ForEachDependentModel(closure.InvokeNodeCallback);
        }
        public void AddResourceAdded(System.Action<global::ValueProviders.TableTarget> action)
        {
            connectorAction = (System.Action<global::ValueProviders.TableTarget>)System.Delegate.Combine(connectorAction, action);
        }
        public void RemoveResourceAdded(System.Action<global::ValueProviders.TableTarget> action)
        {
            connectorAction = (System.Action<global::ValueProviders.TableTarget>)System.Delegate.Remove(connectorAction, action);
        }
        /// <summary>
        /// It is internal so callers in the assembly can raise it directly. Unlike the Apply
        /// methods, it only reaches subscribers of this definition and forwards nothing to
        /// dependent models.
        /// </summary>
        internal void RaiseResourceAdded(global::ValueProviders.TableTarget queue)
        {
            connectorAction?.Invoke(queue);
        }
        public void AddResourceRemoved(System.Action<global::ValueProviders.TableTarget> action)
        {
            connectorRemoveAction = (System.Action<global::ValueProviders.TableTarget>)System.Delegate.Combine(connectorRemoveAction, action);
        }
        public void RemoveResourceRemoved(System.Action<global::ValueProviders.TableTarget> action)
        {
            connectorRemoveAction = (System.Action<global::ValueProviders.TableTarget>)System.Delegate.Remove(connectorRemoveAction, action);
        }
        /// <summary>
        /// Raises only the removal list in connectorRemoveAction, which is kept apart from the
        /// added list, so a handler must be added to each list it wants.
        /// </summary>
        internal void RaiseResourceRemoved(global::ValueProviders.TableTarget queue)
        {
            connectorRemoveAction?.Invoke(queue);
        }
        public void AddEntryStarted(System.Action<global::ModelElements.GridDataImporter> action)
        {
            entryStarted = (System.Action<global::ModelElements.GridDataImporter>)System.Delegate.Combine(entryStarted, action);
        }
        public void RemoveEntryStarted(System.Action<global::ModelElements.GridDataImporter> action)
        {
            entryStarted = (System.Action<global::ModelElements.GridDataImporter>)System.Delegate.Remove(entryStarted, action);
        }
        /// <summary>
        /// Fires the entry-started subscribers with the importer; with none registered nothing
        /// happens.
        /// </summary>
        internal void RaiseEntryStarted(global::ModelElements.GridDataImporter resource)
        {
            entryStarted?.Invoke(resource);
        }
        /// <summary>
        /// These subscribers are stored in pointRenameAction and receive the importer together with
        /// a state string through RaiseReportedQuantity.
        /// </summary>
        public void AddReportedQuantity(System.Action<global::ModelElements.GridDataImporter, string> action)
        {
            pointRenameAction = (System.Action<global::ModelElements.GridDataImporter, string>)System.Delegate.Combine(pointRenameAction, action);
        }
        public void RemoveReportedQuantity(System.Action<global::ModelElements.GridDataImporter, string> action)
        {
            pointRenameAction = (System.Action<global::ModelElements.GridDataImporter, string>)System.Delegate.Remove(pointRenameAction, action);
        }
        internal void RaiseReportedQuantity(global::ModelElements.GridDataImporter resource, string state)
        {
            pointRenameAction?.Invoke(resource, state);
        }
        public void AddEntryCompleted(System.Action<global::ModelElements.GridDataImporter> action)
        {
            entryCompleted = (System.Action<global::ModelElements.GridDataImporter>)System.Delegate.Combine(entryCompleted, action);
        }
        public void RemoveEntryCompleted(System.Action<global::ModelElements.GridDataImporter> action)
        {
            entryCompleted = (System.Action<global::ModelElements.GridDataImporter>)System.Delegate.Remove(entryCompleted, action);
        }
        /// <summary>
        /// Counterpart of RaiseEntryStarted, reaching the separate entryCompleted list with the
        /// same importer argument.
        /// </summary>
        internal void RaiseEntryCompleted(global::ModelElements.GridDataImporter resource)
        {
            entryCompleted?.Invoke(resource);
        }
        public void AddStatusChanged(System.Action<global::App.Collections.ImporterConfiguration, global::Properties2.ImporterItem, string> action)
        {
            eventAction = (System.Action<global::App.Collections.ImporterConfiguration, global::Properties2.ImporterItem, string>)System.Delegate.Combine(eventAction, action);
        }
        public void RemoveStatusChanged(System.Action<global::App.Collections.ImporterConfiguration, global::Properties2.ImporterItem, string> action)
        {
            eventAction = (System.Action<global::App.Collections.ImporterConfiguration, global::Properties2.ImporterItem, string>)System.Delegate.Remove(eventAction, action);
        }
        /// <summary>
        /// Passes the configuration, the item and the status text unchanged to every status
        /// subscriber in registration order.
        /// </summary>
        internal void RaiseStatusChanged(global::App.Collections.ImporterConfiguration configuration, global::Properties2.ImporterItem item, string status)
        {
            eventAction?.Invoke(configuration, item, status);
        }

        /// <summary>
        /// Unlike the Action-based lists above, these handlers follow the EventHandler shape and
        /// receive this definition as sender.
        /// </summary>
        public void AddCapacityChanged(System.EventHandler<ResourceChangedArgs> value)
        {
            capacityChanged = (System.EventHandler<ResourceChangedArgs>)System.Delegate.Combine(capacityChanged, value);
        }

        public void RemoveCapacityChanged(System.EventHandler<ResourceChangedArgs> value)
        {
            capacityChanged = (System.EventHandler<ResourceChangedArgs>)System.Delegate.Remove(capacityChanged, value);
        }

        /// <summary>
        /// Unlike the Action-based raisers, this one returns a value. One ResourceChangedArgs built
        /// from the node is passed to every handler in turn, and whatever GetResult reports after
        /// they have all run is returned.
        /// </summary>
        internal global::Expressions2.Direction3D RaiseCapacityChanged(global::Nodes.FacilityNode node)
        {
            ResourceChangedArgs args = new ResourceChangedArgs(node);
            // The field is checked once and then called directly, so all subscribers run in order
            // on the same args instance, and a later handler sees anything an earlier one set.
            if (capacityChanged != null)
            {
                capacityChanged(this, args);
            }
            // GetResult is reached even when no handler ran; the result is then whatever the
            // untouched args report for that node.
            return args.GetResult();
        }

        public void AddQueueChanged(System.EventHandler<QueueChangedArgs> value)
        {
            eventHandlerB = (System.EventHandler<QueueChangedArgs>)System.Delegate.Combine(eventHandlerB, value);
        }
        public void RemoveQueueChanged(System.EventHandler<QueueChangedArgs> value)
        {
            eventHandlerB = (System.EventHandler<QueueChangedArgs>)System.Delegate.Remove(eventHandlerB, value);
        }
        /// <summary>
        /// Mirrors RaiseCapacityChanged for queues. The context is wrapped in a single
        /// QueueChangedArgs that all handlers share, and its result is returned even when no
        /// handler ran.
        /// </summary>
        internal global::Schedules.ResizeInfo RaiseQueueChanged(IExportContext2 context)
        {
            QueueChangedArgs args = new QueueChangedArgs(context);
            if (eventHandlerB != null)
            {
                eventHandlerB(this, args);
            }
            return args.GetResult();
        }

        public void AddElementsChanged(System.EventHandler value)
        {
            elementsChanged = (System.EventHandler)System.Delegate.Combine(elementsChanged, value);
        }
        public void RemoveElementsChanged(System.EventHandler value)
        {
            elementsChanged = (System.EventHandler)System.Delegate.Remove(elementsChanged, value);
        }
        /// <summary>
        /// Passes EventArgs.Empty because the notification carries nothing beyond the sender, which
        /// is this definition.
        /// </summary>
        private void RaiseElementsChanged()
        {
            elementsChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public void AddCountChanged(System.EventHandler<SourceChangedArgs> value)
        {
            countChanged = (System.EventHandler<SourceChangedArgs>)System.Delegate.Combine(countChanged, value);
        }
        public void RemoveCountChanged(System.EventHandler<SourceChangedArgs> value)
        {
            countChanged = (System.EventHandler<SourceChangedArgs>)System.Delegate.Remove(countChanged, value);
        }
        /// <summary>
        /// The SourceChangedArgs is only allocated when someone is subscribed. Each handler
        /// receives this definition as sender and the same args wrapping run.
        /// </summary>
        private void RaiseCountChanged(global::ModelElements.ObjectList run)
        {
            if (countChanged != null)
            {
                countChanged(this, new SourceChangedArgs(run));
            }
        }

        public void AddUsageChanged(System.EventHandler<SourceChangedArgs> value)
        {
            eventHandlerD = (System.EventHandler<SourceChangedArgs>)System.Delegate.Combine(eventHandlerD, value);
        }
        public void RemoveUsageChanged(System.EventHandler<SourceChangedArgs> value)
        {
            eventHandlerD = (System.EventHandler<SourceChangedArgs>)System.Delegate.Remove(eventHandlerD, value);
        }
        /// <summary>
        /// Same shape as RaiseCountChanged, but for the usage subscribers kept in eventHandlerD.
        /// </summary>
        private void RaiseUsageChanged(global::ModelElements.ObjectList run)
        {
            if (eventHandlerD != null)
            {
                eventHandlerD(this, new SourceChangedArgs(run));
            }
        }

        public void AddLevelChanged(System.EventHandler<SourceChangedArgs> value)
        {
            eventHandlerE = (System.EventHandler<SourceChangedArgs>)System.Delegate.Combine(eventHandlerE, value);
        }
        public void RemoveLevelChanged(System.EventHandler<SourceChangedArgs> value)
        {
            eventHandlerE = (System.EventHandler<SourceChangedArgs>)System.Delegate.Remove(eventHandlerE, value);
        }
        /// <summary>
        /// Same shape again, for the level subscribers kept in eventHandlerE.
        /// </summary>
        private void RaiseLevelChanged(global::ModelElements.ObjectList run)
        {
            if (eventHandlerE != null)
            {
                eventHandlerE(this, new SourceChangedArgs(run));
            }
        }

        public void AddLimitChanged(System.EventHandler<SourceChangedArgs> value)
        {
            eventHandlerF = (System.EventHandler<SourceChangedArgs>)System.Delegate.Combine(eventHandlerF, value);
        }
        public void RemoveLimitChanged(System.EventHandler<SourceChangedArgs> value)
        {
            eventHandlerF = (System.EventHandler<SourceChangedArgs>)System.Delegate.Remove(eventHandlerF, value);
        }
        /// <summary>
        /// Same shape again, for the limit subscribers kept in eventHandlerF.
        /// </summary>
        private void RaiseLimitChanged(global::ModelElements.ObjectList run)
        {
            if (eventHandlerF != null)
            {
                eventHandlerF(this, new SourceChangedArgs(run));
            }
        }

        /// <summary>
        /// Filters which events are listed for this definition. Only CapacityChanged gets the extra
        /// check.
        /// </summary>
        public override bool CanShowInEventNameLists(global::Recording.EventDefinition eventDefinition)
        {
            // The CapacityChanged event is only offered when resource logic is enabled
            if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(eventDefinition.Name, "CapacityChanged"))
            {
                // When ResourceLogic is on, CapacityChanged falls through to the base rule like
                // every other event, so the base can still hide it.
                if (!this.ResourceLogic)
                    return false;
            }
            return base.CanShowInEventNameLists(eventDefinition);
        }

        #region Element Functions
        /// <summary>
        /// The static functions below are found through their ElementFunction attributes. Each
        /// takes the element's run space and an execution context and returns a double.
        /// </summary>
        [FunctionNamespace("Capacity", 42)]
        [ElementFunction("Capacity", IsResourceFunction = true)]
        public static double GetCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            // The cast assumes the run space belongs to an ObjectDefinition element. Any other run
            // space type throws InvalidCastException here instead of returning 0.
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            // A run space without resource state yields 0 instead of failing. ResourceState() is
            // called again after the check, and the code relies on it returning the same state
            // both times.
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Capacity is the current value held by the resource state, as opposed to the initial,
            // previous or statistical readers that follow.
            return resource.ResourceState().Capacity();
        }

        [ElementFunction("Capacity.Initial", IsResourceFunction = true)]
        public static double GetInitialCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Reads the capacity the state started with; as in every function of this group, it
            // gives 0 when there is no state.
            return resource.ResourceState().InitialCapacity();
        }

        [ElementFunction("Capacity.Previous", IsResourceFunction = true)]
        public static double GetPreviousCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Reads the capacity before the latest change, as kept by the resource state.
            return resource.ResourceState().PreviousCapacity();
        }

        [ElementFunction("Capacity.Next", IsResourceFunction = true)]
        public static double GetNextCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Capacity.Next is answered by CapacityOrExpiration, not by a dedicated next-capacity
            // reader.
            return resource.ResourceState().CapacityOrExpiration();
        }

        /// <summary>
        /// IsStatisticFunction marks this reader and the other average, minimum, maximum and total
        /// readers. The value comes from statistics the resource state keeps and is not computed
        /// here.
        /// </summary>
        [ElementFunction("Capacity.Average", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetAverageCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().AverageCapacity();
        }

        [ElementFunction("Capacity.Minimum", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetMinimumCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().LowestCapacity();
        }

        [ElementFunction("Capacity.Maximum", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetMaximumCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().HighestCapacity();
        }

        [ElementFunction("Capacity.Allocated", IsResourceFunction = true)]
        public static double GetAllocatedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Reports the amount currently allocated across all holders. Capacity.AllocatedTo
            // narrows this to a single owner.
            return resource.ResourceState().AllocatedCapacity();
        }

        /// <summary>
        /// Takes one argument, declared in the attribute as owner, and reports the amount of this
        /// resource tied to that owner's active seizures.
        /// </summary>
        [ElementFunction("Capacity.AllocatedTo", new string[] { "owner" }, IsResourceFunction = true)]
        public static double GetCapacityAllocatedTo(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context, global::Expressions2.ExpressionValue[] argumentList)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            // The as cast yields null when the argument is not an ObjectRunSpace element, and that
            // leads to 0. argumentList must hold at least one entry, or the index throws.
            ObjectRunSpace owner = argumentList[0].GetElement() as ObjectRunSpace;
            if (owner == null || resource.ResourceState() == null)
            {
                return 0;
            }
            // This total is summed from the owner's ActiveSeizures against this resource rather
            // than read from the resource state, though a state must still exist to get past the
            // check.
            return global::Routing.SeizeRecordQueries.SumSequences(resource, owner.ActiveSeizures);
        }

        [ElementFunction("Capacity.Allocated.Average", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetAverageAllocatedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().AverageAllocated();
        }

        [ElementFunction("Capacity.Allocated.Minimum", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetMinimumAllocatedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().LowestAllocated();
        }

        [ElementFunction("Capacity.Allocated.Maximum", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetMaximumAllocatedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().HighestAllocated();
        }

        [ElementFunction("Capacity.Allocated.Total", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetTotalAllocatedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // The total comes from TotalAllocatedAmount, a running figure the state keeps, and not
            // from adding up the current allocations.
            return resource.ResourceState().TotalAllocatedAmount();
        }

        [ElementFunction("Capacity.Remaining", IsResourceFunction = true)]
        public static double GetRemainingCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Capacity.Remaining is read from AvailableCapacity on the state and is not derived
            // here as capacity minus allocated.
            return resource.ResourceState().AvailableCapacity();
        }

        [ElementFunction("Capacity.Utilized", IsResourceFunction = true)]
        public static double GetUtilizedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Reads the current utilized amount; the three functions that follow give its average,
            // lowest and highest values.
            return resource.ResourceState().UtilizedCapacity();
        }

        [ElementFunction("Capacity.Utilized.Average", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetAverageUtilizedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().AverageUtilized();
        }

        [ElementFunction("Capacity.Utilized.Minimum", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetMinimumUtilizedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().LowestUtilized();
        }

        [ElementFunction("Capacity.Utilized.Maximum", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetMaximumUtilizedCapacity(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().HighestUtilized();
        }

        [ElementFunction("Capacity.ScheduledUtilization", IsResourceFunction = true, IsStatisticFunction = true)]
        public static double GetScheduledUtilization(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // Capacity.ScheduledUtilization is taken from UtilizationPercent on the state, without
            // any scaling here.
            return resource.ResourceState().UtilizationPercent();
        }

        /// <summary>
        /// UnitType.Currency tags the result as a currency value; the idle cost comes from
        /// AccumulatedCost.
        /// </summary>
        [ElementFunction("Capacity.IdleCost", IsResourceFunction = true, IsStatisticFunction = true, UnitType = UnitType.Currency)]
        public static double GetIdleCost(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            return resource.ResourceState().AccumulatedCost();
        }

        [ElementFunction("Capacity.UsageCostCharged", IsResourceFunction = true, IsStatisticFunction = true, UnitType = UnitType.Currency)]
        public static double GetUsageCostCharged(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return 0;
            }
            // The usage cost is a separate accumulator, AccumulatedAllocationCost, kept apart from
            // the idle cost above.
            return resource.ResourceState().AccumulatedAllocationCost();
        }

        /// <summary>
        /// Returns NaN rather than 0 when there is no resource state, so a missing state cannot be
        /// mistaken for a change at time 0. UnitType.Time tags the result as a time.
        /// </summary>
        [ElementFunction("Capacity.TimeOfLastChange", IsResourceFunction = true, UnitType = UnitType.Time)]
        public static double GetTimeOfLastCapacityChange(global::LogExpressions.ElementRunSpace runSpace, global::Calendars.ExecutionContext context)
        {
            ObjectRunSpace resource = (ObjectRunSpace)runSpace;
            if (resource.ResourceState() == null)
            {
                return double.NaN;
            }
            return resource.ResourceState().LastChangeTime();
        }
        #endregion
    }
}
