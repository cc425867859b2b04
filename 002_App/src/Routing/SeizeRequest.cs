/*
 * Collects the resource requirements that one seizing token places at a node, and is rented from
 * and returned to a per-run pool so it can be reused. The pool calls Initialize with the seizer,
 * the node and optional filter expressions. Callers then add requirements one at a time through
 * TrySeizeWithProperties or TrySeizeByType; each reuses the slot at the active count or appends a
 * new one, and keeps it only if ValidateRequirement accepts it. Dispose hands the request back to
 * the run's pool, which calls ResetForPool to clear the used slots and stop observing the entity
 * before the object joins the free list. Requirement objects stay in the list across rentals, so
 * repeated seizes reuse them instead of allocating new ones.
 */
using System;
using System.Collections.Generic;
using AddInLoading;
using AllocationModel;
using App.Experiments;
using App.Inventory;
using Calendars;
using Hosting;
using Localization;
using ModelElements;
using Nodes;
using Properties;
using PropertyGrid;
using ReplicationRunner;
using Resources2;
using Scheduling;
using Dorvetec.Engine.Resources;
using Dorvetec.DorvetecEnums;
using Storage;
using Definitions;
using LogExpressions;
using ItemSelectionValue = Definitions.ItemSelectionValue;
using ElementRunSpace = LogExpressions.ElementRunSpace;
namespace Routing
{
    class SeizeRequest : IDisposable
    {
        private ModelRun modelRun;
        private Definitions.TokenRunSpace2 seizer;
        private ObjectRunSpace seizeNode;
        /// <summary>
        /// Wraps the whole requirements list, so it also exposes slots past GetActiveCount that
        /// hold cleared spare requirements; only the first GetActiveCount entries belong to the
        /// current request.
        /// </summary>
        public readonly ReadOnlyListView<ResourceRequirement> RequestView;
        /// <summary>
        /// Never shrinks: slots [0, activeCount) are in use, and any later slots are cleared
        /// requirements waiting to be reused by the next TrySeize call.
        /// </summary>
        private readonly List<ResourceRequirement> requirements = [];
        private int activeCount;
        /// <summary>
        /// Holds the InstanceId of selectionItem as captured at Initialize, or -1 when there is
        /// none, so GetSelectionItem can tell whether the task object now stands for a different
        /// instance.
        /// </summary>
        private int selectionItemId = -1;
        private ResourcesFilterType filterType;
        private Definitions.TokenRunSpace2 observedEntity;
        private TaskNode selectionItem;
        private bool requestPending;
        /// <summary>
        /// Created once per object in the constructor, so each rental subscribes and unsubscribes
        /// this same delegate instead of building a new one.
        /// </summary>
        private readonly EventHandler<RunSpaceEventArgs> runSpaceDestroyedHandler;
        /// <summary>
        /// Link for the pool's singly linked free list; it is set only while the request sits in
        /// the pool and is cleared when the request is rented.
        /// </summary>
        private SeizeRequest nextInPool;
        public SeizeRequest()
        {
            RequestView = ReadOnlyListExtensions.AsReadOnly<ResourceRequirement>(requirements);
            runSpaceDestroyedHandler = OnRunSpaceDestroyed;
        }
        /// <summary>
        /// The seizer is stored first because the later steps evaluate the filter, element and task
        /// expressions in the seizer and its ParentRunSpace. The observed entity is resolved only
        /// for the ResourceList filter with ab given, and the selection item only for the
        /// ResourcesOfType filter with ac given; otherwise each is left null.
        /// </summary>
        internal void Initialize(Definitions.TokenRunSpace2 y,
                                 ObjectRunSpace z,
                                 EnumGridProperty aa,
                                 NumericExpression ab,
                                 NumericExpression ac,
                                 bool ad)
        {
            SetSeizer(y);
            SetSeizeNode(z);
            // Without an enum property the filter type falls back to the enum's zero value.
            SetFilterType((aa != null) ? (ResourcesFilterType)aa.GetEnumValue(y, y.ParentRunSpace) : 0);
            SetObservedEntity(GetFilterType() == ResourcesFilterType.ResourceList && ab != null
                      ? ElementResolver.ResolveSpecificElement<TokenRunSpace2>(y, ab, false, true)
                      : null);

            selectionItem = GetFilterType() == ResourcesFilterType.ResourcesOfType && ac != null
                      ? ac.Evaluate(y, y.ParentRunSpace).GetTask()
                      : null;
            // Records the task's instance id at this moment; -1 when no selection item was
            // resolved.
            selectionItemId = selectionItem?.InstanceId ?? -1;

            // Subscribing lets OnRunSpaceDestroyed clear observedEntity when that entity
            // completes, so the request does not keep using it; ResetForPool removes this
            // subscription.
            if (GetObservedEntity() != null)
            {
                GetObservedEntity().SubscribeCompleted(runSpaceDestroyedHandler);
            }

            SetRequestPending(ad);
            // The run is captured here so Dispose can reach the pool; the cast requires the seizer
            // to be an ElementRunSpace.
            modelRun = ((ElementRunSpace)GetSeizer()).GetRunContext();
        }
        public Definitions.TokenRunSpace2 GetSeizer() => seizer;
        private void SetSeizer(Definitions.TokenRunSpace2 y) => seizer = y;
        public ObjectRunSpace GetSeizeNode() => seizeNode;
        private void SetSeizeNode(ObjectRunSpace y) => seizeNode = y;

        /// <summary>
        /// Evaluates property handles for one requirement and, if it passes validation, adds it to
        /// the active set and returns true. z is passed as the index to every expression
        /// resolution, and aa turns on the non-positive number-of-resources check in
        /// ValidateRequirement. It returns false, with the active count unchanged, when the skip
        /// condition holds or validation fails.
        /// </summary>
        public bool TrySeizeWithProperties(ConstraintLogicRunSpace y,
                      ElementHandle<EnumGridProperty> resourceTypePropertyInstance,
                      ElementHandle<CollectionArgument> resourceNamePropertyInstance,
                      ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance,
                      ElementHandle<EnumGridProperty> quantityTypePropertyInstance,
                      ElementHandle<NumericExpression> numberOfResourcesPropertyInstance,
                      ElementHandle<NumericExpression> unitsPerResourcePropertyInstance,
                      ElementHandle<EnumGridProperty> selectionGoalPropertyInstance,
                      ElementHandle<NumericExpression> selectionValueExpressionPropertyInstance,
                      ElementHandle<NumericExpression> selectionConditionPropertyInstance,
                      ElementHandle<NumericExpression> resourceEfficiencyPropertyInstance,
                      ElementHandle<EnumGridProperty> moveOrReleaseOrderPropertyInstance,
                      ElementHandle<NumericExpression> keepReservedConditionPropertyInstance,
                      ElementHandle<NumericExpression> reservationTimeoutPropertyInstance,
                      ElementHandle<LogExpressions.ElementPropertyInstance> onSeizedProcessPropertyInstance,
                      ElementHandle<LogExpressions.ElementPropertyInstance> onReleasedProcessPropertyInstance,
                      ElementHandle<EnumGridProperty> requestMovePropertyInstance,
                      ElementHandle<ItemSelectionValue> destinationNodePropertyInstance,
                      ElementHandle<NumericExpression> movePriorityPropertyInstance,
                      ElementHandle<EnumGridProperty> recordResourceCostPropertyInstance,
                      ElementHandle<EnumGridProperty> perUseCostAccrualMethodPropertyInstance,
                      ElementHandle<NumericExpression> randomNumberStreamPropertyInstance,
                      ElementHandle<LogExpressions.ElementPropertyInstance> onCapacityChangedProcessPropertyInstance,
                      ElementHandle<NumericExpression> skipRequirementConditionPropertyInstance,
                      int z,
                      bool aa = false)
        {
            // The skip condition is resolved in the seizer's context, and any value above zero
            // counts as true: 1 skips the requirement, while 0 or a negative value keeps it.
            if (skipRequirementConditionPropertyInstance.HasTarget() &&
                skipRequirementConditionPropertyInstance.Resolve((ExecutionContext)GetSeizer(), GetSeizer().ParentRunSpace, z) >
                    0)
            {
                return false;
            }
            ResourceRequirement fe;
            // Reuses the first spare slot when one exists; for example, with 3 slots and an active
            // count of 1, requirements[1] is reinitialized, while with an active count of 3 a new
            // requirement is appended.
            if (GetActiveCount() < requirements.Count)
            {
                fe = requirements[GetActiveCount()];
            }
            else
            {
                fe = new ResourceRequirement(this);
                requirements.Add(fe);
            }
            fe.Initialize(y, resourceTypePropertyInstance, resourceNamePropertyInstance,
                 resourceListNamePropertyInstance, quantityTypePropertyInstance,
                 numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance,
                 selectionGoalPropertyInstance, selectionValueExpressionPropertyInstance,
                 selectionConditionPropertyInstance, resourceEfficiencyPropertyInstance,
                 moveOrReleaseOrderPropertyInstance,
                 keepReservedConditionPropertyInstance,
                 reservationTimeoutPropertyInstance, onSeizedProcessPropertyInstance,
                 onReleasedProcessPropertyInstance, requestMovePropertyInstance,
                 destinationNodePropertyInstance, movePriorityPropertyInstance,
                 recordResourceCostPropertyInstance,
                 perUseCostAccrualMethodPropertyInstance,
                 randomNumberStreamPropertyInstance,
                 onCapacityChangedProcessPropertyInstance, z);

            // Only an accepted requirement advances the active count, which keeps the slots below
            // the count all valid.
            if (ValidateRequirement(fe, aa))
            {
                int fe1 = GetActiveCount();
                SetActiveCount(fe1 + 1);
                return true;
            }
            // A rejected slot is cleared but left in the list, and the count is not advanced, so
            // the next call reuses this same slot.
            fe.ClearState();
            return false;
        }
        /// <summary>
        /// Same slot-reuse and validation flow as TrySeizeWithProperties, but the seize type,
        /// quantity type, goal, release order, processes and move settings arrive as values instead
        /// of property handles, and the skip condition is always resolved with index 0.
        /// </summary>
        public bool TrySeizeByType(ConstraintLogicRunSpace y,
                      ObjectSeizeType z,
                      ObjectRunSpace aa,
                      ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance,
                      QuantityType ab,
                      ElementHandle<NumericExpression> numberOfResourcesPropertyInstance,
                      ElementHandle<NumericExpression> unitsPerResourcePropertyInstance,
                      SeizeSelectionGoal ac,
                      ElementHandle<NumericExpression> selectionValueExpressionPropertyInstance,
                      ElementHandle<NumericExpression> selectionConditionPropertyInstance,
                      ElementHandle<NumericExpression> resourceEfficiencyPropertyInstance,
                      ObjectReleaseOrder ad,
                      ElementHandle<NumericExpression> keepReservedConditionPropertyInstance,
                      ElementHandle<NumericExpression> reservationTimeoutPropertyInstance,
                      Definitions.StepSequence? ae,
                      Definitions.StepSequence? af,
                      SeizeRequestVisitType ag,
                      TransferNode? ah,
                      ElementHandle<NumericExpression> movePriorityPropertyInstance,
                      bool ai,
                      SeizePerUseCostAccrualMethod aj,
                      int ak,
                      Definitions.StepSequence? al,
                      ElementHandle<NumericExpression> skipRequirementConditionPropertyInstance,
                      bool am = false)
        {
            if (skipRequirementConditionPropertyInstance.HasTarget() &&
                skipRequirementConditionPropertyInstance.Resolve((ExecutionContext)GetSeizer(), GetSeizer().ParentRunSpace, 0) >
                    0)
            {
                return false;
            }
            ResourceRequirement fe;
            if (GetActiveCount() < requirements.Count)
            {
                fe = requirements[GetActiveCount()];
            }
            else
            {
                fe = new ResourceRequirement(this);
                requirements.Add(fe);
            }
            fe.InitializeFromRecord(y, z, aa, resourceListNamePropertyInstance, ab,
                 numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance,
                 ac, selectionValueExpressionPropertyInstance,
                 selectionConditionPropertyInstance, resourceEfficiencyPropertyInstance,
                 ad, keepReservedConditionPropertyInstance,
                 reservationTimeoutPropertyInstance, ae, af, ag, ah,
                 movePriorityPropertyInstance, ai, aj, ak, al);

            if (ValidateRequirement(fe, am))
            {
                int fe2 = GetActiveCount();
                SetActiveCount(fe2 + 1);
                return true;
            }
            fe.ClearState();
            return false;
        }
        public int GetActiveCount() => activeCount;
        private void SetActiveCount(int y) => activeCount = y;
        /// <summary>
        /// Checks run in a fixed order and the first failure returns false. First a fixed or
        /// dynamic seize must have an entity, then a resource-list seize must have members, then,
        /// only when z is true, the number of resources must be positive, and finally any computed
        /// units per resource must be positive. Trace messages are written only while the seizer's
        /// TraceFlag is set, using the entity-specific wording when SeizingEntity is set.
        /// </summary>
        private bool ValidateRequirement(ResourceRequirement y,
                       bool z)
        {
            // Exit gracefully in the case of faulty input data:
            if ((y.ObjectSeizeType == ObjectSeizeType.DynamicResources ||
                 y.ObjectSeizeType == ObjectSeizeType.FixedResources) &&
                y.Entity == null)
            {
                return false;
            }
            // An empty resource collection always rejects the requirement, but the trace message
            // is written only when a resource list is actually named.
            if (y.ObjectSeizeType == ObjectSeizeType.ResourceList && y.ResourceCollection.Count == 0)
            {
                if (!y.ResourceList.IsEmpty() && GetSeizer().TraceFlag)
                {
                    if (y.SeizingEntity != null)
                    {
                        string message =
                            string.Format(ResourceStrings.ResourceRequirementEmptyResourceListForEntity(), GetSeizeNode().HierarchicalName,
                                          y.ObjectSeizeType.ToString(), y.ResourceList.GetInstanceName());
                        GetSeizer().traceMethod(GetSeizer(), ScopeKind.Scope0, message);
                    }
                    else
                    {
                        string message = string.Format(
                            ResourceStrings.ResourceRequirementEmptyResourceList(), GetSeizeNode().HierarchicalName,
                            GetSeizer().traceInfo.definition.Name.ToLower(), y.ObjectSeizeType.ToString(),
                            y.ResourceList.GetInstanceName());
                        GetSeizer().traceMethod(GetSeizer(), ScopeKind.Scope0, message);
                    }
                }
                return false;
            }
            // Reset runs only after the structural checks pass, and before the number of resources
            // and the quantity are computed below.
            y.Reset();
            // With z false, a zero or negative number of resources does not reject the requirement
            // here.
            if (z && y.ComputeNumberOfResources() <= 0)
            {
                if (GetSeizer().TraceFlag)
                {
                    if (y.SeizingEntity != null)
                    {
                        string message =
                            string.Format(ResourceStrings.ResourceRequirementNonPositiveNumberOfResourcesForEntity(), GetSeizeNode().HierarchicalName,
                                          y.ComputeNumberOfResources().ToString(), y.ObjectSeizeType.ToString(), y.HierarchicalName);
                        GetSeizer().traceMethod(GetSeizer(), ScopeKind.Scope0, message);
                    }
                    else
                    {
                        string message =
                            string.Format(ResourceStrings.ResourceRequirementNonPositiveNumberOfResources(), GetSeizeNode().HierarchicalName,
                                          GetSeizer().traceInfo.definition.Name.ToLower(),
                                          y.ComputeNumberOfResources().ToString(), y.ObjectSeizeType.ToString(), y.HierarchicalName);
                        GetSeizer().traceMethod(GetSeizer(), ScopeKind.Scope0, message);
                    }
                }
                return false;
            }
            // The units check applies only when TryComputeQuantity succeeds; a computed 0 or -2
            // rejects the requirement, and when no quantity can be computed the requirement is
            // accepted.
            if (y.TryComputeQuantity(out int w2) && w2 <= 0)
            {
                if (GetSeizer().TraceFlag)
                {
                    if (y.SeizingEntity != null)
                    {
                        string message =
                            string.Format(ResourceStrings.ResourceRequirementNonPositiveUnitsPerResourceForEntity(), GetSeizeNode().HierarchicalName,
                                          w2.ToString(), y.ObjectSeizeType.ToString(), y.HierarchicalName);
                        GetSeizer().traceMethod(GetSeizer(), ScopeKind.Scope0, message);
                    }
                    else
                    {
                        string message =
                            string.Format(ResourceStrings.ResourceRequirementNonPositiveUnitsPerResource(), GetSeizeNode().HierarchicalName,
                                          GetSeizer().traceInfo.definition.Name.ToLower(),
                                          w2.ToString(), y.ObjectSeizeType.ToString(), y.HierarchicalName);
                        GetSeizer().traceMethod(GetSeizer(), ScopeKind.Scope0, message);
                    }
                }
                return false;
            }
            return true;
        }
        public ResourcesFilterType GetFilterType() => filterType;
        private void SetFilterType(ResourcesFilterType y) => filterType = y;
        public Definitions.TokenRunSpace2 GetObservedEntity() => observedEntity;
        private void SetObservedEntity(Definitions.TokenRunSpace2 y) => observedEntity = y;
        /// <summary>
        /// Returns null once the task's InstanceId differs from the id captured at Initialize; for
        /// example, an id captured as 42 that now reads 43 yields null.
        /// </summary>
        public TaskNode GetSelectionItem() =>
            selectionItem != null && selectionItem.InstanceId == selectionItemId ? selectionItem : null;
        public bool IsRequestPending() => requestPending;
        private void SetRequestPending(bool y) => requestPending = y;
        /// <summary>
        /// Clears whichever stored reference matches the run space that raised the event; the
        /// seizer is checked first, so at most one field is cleared per event.
        /// </summary>
        private void OnRunSpaceDestroyed(object y, RunSpaceEventArgs z)
        {
            if (z.RunSpace == GetSeizer())
            {
                SetSeizer(null);
            }
            else if (z.RunSpace == GetObservedEntity())
            {
                SetObservedEntity(null);
            }
        }
        public SeizeRequest GetNextInPool() => nextInPool;
        public void SetNextInPool(SeizeRequest y) => nextInPool = y;

        /// <summary>
        /// Only the first GetActiveCount slots need clearing, because any slot beyond them was
        /// already cleared when it was rejected or by an earlier reset. The loop must therefore run
        /// before the count is set back to zero.
        /// </summary>
        internal void ResetForPool()
        {
            // Clear the resource requirements in use:
            for (int i = 0; i < GetActiveCount(); ++i)
            {
                requirements[i].ClearState();
            }

            // Reset the local state:
            SetActiveCount(0);
            SetSeizer(null);
            SetSeizeNode(null);
            SetFilterType(ResourcesFilterType.None);

            // Stop observing the entity, if any:
            if (GetObservedEntity() != null)
            {
                // Unsubscribing before dropping the reference stops the entity from calling into
                // this object after it has been returned to the pool and possibly rented for
                // another request.
                GetObservedEntity().UnsubscribeCompleted(runSpaceDestroyedHandler);
                SetObservedEntity(null);
            }
            selectionItem = null;
            selectionItemId = -1;
            modelRun = null;
            SetNextInPool(null);
        }
        /// <summary>
        /// Depends on modelRun, which Initialize sets and the pool's ResetForPool clears, so it
        /// applies once per rental.
        /// </summary>
        public void Dispose() => modelRun.GetSeizeRequestPool().Return(this);
    }
}
