/*
 * A constraint that passes when enough matching resources have spare capacity for the owner
 * object, and then reserves that capacity. Initialize stores the requirement, collects the
 * matching resources and subscribes handlers to each one's state, capacity and allocation queue.
 * Clear unsubscribes those same handlers before it drops the matches. CheckConstraintCore filters
 * the matches through IsResourceAvailable, sorts the survivors unless selection is random, and
 * records scope counts for the first required number. ReserveConstraintCore reads the candidates
 * left by the latest check. The handlers ask the owner to re-evaluate and flag whether the change
 * could free capacity.
 */
using AllocationModel;
using App.Experiments;
using App.Inventory;
using Constraints;
using Localization;
using LogExpressions;
using PropertyGrid;
using Routing;
using Dorvetec.Engine.Resources;
using Dorvetec.DorvetecEnums;
using Storage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Recording
{
    internal sealed class ResourceAvailabilityConstraint : ConstraintBase
    {
        /// <summary>
        /// Set to null by Clear.
        /// </summary>
        private ResourceRequirement resourceRequirement;

        /// <summary>
        /// The delegates are kept in fields so that Clear can remove exactly the instances
        /// Initialize added.
        /// </summary>
        private readonly EventHandler<ResourceStateChangeArgs> stateChangedHandler;

        private readonly EventHandler<PairedValueEventArgs> capacityChangedHandler;

        private readonly EventHandler<ResourceEventArgs> queueItemRemovedHandler;

        /// <summary>
        /// Resources that passed the latest check, with score, hold flags and units. It is rebuilt
        /// by every CheckConstraintCore and read by ReserveConstraintCore.
        /// </summary>
        private readonly List<ResourceCandidate> candidates = new List<ResourceCandidate>();

        /// <summary>
        /// Units already promised per resource during the current check. A resource that appears in
        /// several matches is charged for all of them, not just one.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, int> pendingUnits = new Dictionary<ObjectRunSpace, int>();

        /// <summary>
        /// Every resource and list row that could satisfy the requirement. It is filled once by
        /// CollectMatches and also defines which resources have handlers attached.
        /// </summary>
        private List<ResourceCandidate> matches = new List<ResourceCandidate>();

        public ResourceAvailabilityConstraint(ConstraintManager manager)
            : base(manager, ConstraintType.ResourceAvailability)
        {
            stateChangedHandler = OnResourceStateChanged;
            capacityChangedHandler = OnCapacityChanged;
            queueItemRemovedHandler = OnQueueItemRemoved;
        }

        internal void Initialize(ConstraintLogicRunSpace logic, ObjectRunSpace owner, ResourceRequirement requirement, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int index)
        {
            Initialize(logic, owner, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, index);
            SetResourceRequirement(requirement);
            SetConstraintLabel(requirement.DisplayName);
            SetDefaultLabel("Resource Availability");
            SetItemLabel(requirement.ModelName);
            SetDescriptionLabel(requirement.ResourceName);
            // The event subscriptions below cover exactly the resources found here. Clear walks
            // the same list to undo them.
            GetResourceRequirement().CollectMatches(ref matches);
            foreach (ResourceCandidate item in matches)
            {
                item.GetResourceObject().ResourceState().AddAvailableCapacityChanged(stateChangedHandler);
                item.GetResourceObject().ResourceState().AddAvailableCapacityChanged(capacityChangedHandler);
                item.GetResourceObject().GetAllocationQueue().QueueItemRemoved += queueItemRemovedHandler;
            }
        }

        public ResourceRequirement GetResourceRequirement()
        {
            return resourceRequirement;
        }

        private void SetResourceRequirement(ResourceRequirement requirement)
        {
            resourceRequirement = requirement;
        }

        /// <summary>
        /// The requirement is reset and the required count is recomputed on each check.
        /// </summary>
        protected override bool CheckConstraintCore()
        {
            GetResourceRequirement().Reset();
            int requiredCount = GetResourceRequirement().ComputeNumberOfResources();
            if (TokenRunSpace.TraceFlag)
            {
                string format = ResourceStrings.ResourceAvailabilityCheckTrace();
                string text = string.Format(format, OwnerObjectRunSpace.HierarchicalName, requiredCount, GetResourceRequirement().ObjectSeizeType, GetResourceRequirement().HierarchicalName);
                TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text);
            }
            // A count of zero or less passes immediately. ReserveConstraintCore then takes no
            // candidates.
            if (requiredCount <= 0)
            {
                return true;
            }
            // Both lists are cleared so results and pending units from an earlier check do not
            // carry over.
            candidates.Clear();
            pendingUnits.Clear();
            foreach (ResourceCandidate item in matches)
            {
                if (IsResourceAvailable(item.GetResourceObject(), item.GetResourceList(), out var units))
                {
                    double score = double.NaN;
                    bool hasHold = false;
                    bool holdMatches = false;
                    // Score and hold flags are only computed when there is more than one match to
                    // order. Otherwise the score stays NaN and both flags stay false.
                    if (matches.Count > 1)
                    {
                        score = GetResourceRequirement().ComputeSelectionScore(item.GetResourceObject(), item.GetResourceList());
                        // A hold exists when FindReservation returns a non-negative index. It
                        // matches when its value equals the requirement's non-empty resource list.
                        hasHold = item.GetResourceObject().ResourceState().FindReservation(OwnerObjectRunSpace, out var hold) >= 0;
                        holdMatches = hasHold && !GetResourceRequirement().ResourceList.IsEmpty() && (hold.GetTimeUnit()).Equals(GetResourceRequirement().ResourceList);
                    }
                    candidates.Add(new ResourceCandidate(item.GetResourceObject(), item.GetResourceList(), score, hasHold, holdMatches, item.GetListIndex(), units));
                    // Recording the units here makes a later match on the same resource see them
                    // as already used.
                    AddPendingUnits(item.GetResourceObject(), units);
                }
            }
            // For example, if 2 are required and 3 resources pass, the check is satisfied, but
            // only the first 2 after sorting get scope counts.
            bool satisfied = candidates.Count >= requiredCount;
            if (TokenRunSpace.TraceFlag)
            {
                string format2 = ResourceStrings.ResourceAvailabilityFoundTrace();
                string text2 = string.Format(format2, OwnerObjectRunSpace.HierarchicalName, candidates.Count, GetResourceRequirement().ObjectSeizeType, GetResourceRequirement().HierarchicalName);
                TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text2);
                if (!satisfied)
                {
                    text2 = string.Format(ResourceStrings.ResourceAvailabilityInsufficientTrace(), requiredCount, GetResourceRequirement().ObjectSeizeType, GetResourceRequirement().HierarchicalName);
                    TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text2);
                }
            }
            if (satisfied)
            {
                // With Random, candidates keep the order of matches.
                if (GetResourceRequirement().SelectionGoal != SeizeSelectionGoal.Random)
                {
                    candidates.Sort(ResourceCandidate.GetComparer());
                }
                foreach (ResourceCandidate candidate in candidates.Take(requiredCount))
                {
                    // The scope count marks these units as used, so later availability checks for
                    // the same owner subtract them.
                    base.GetOwner().AddScopeCount(ConstraintScope, candidate.GetResourceObject(), candidate.GetUnitsPerResource());
                }
            }
            return satisfied;
        }

        /// <summary>
        /// This must follow a satisfied check, because it takes the same leading candidates that
        /// check chose and sorted.
        /// </summary>
        protected override void ReserveConstraintCore()
        {
            int requiredCount = GetResourceRequirement().ComputeNumberOfResources();
            foreach (ResourceCandidate item in candidates.Take(requiredCount))
            {
                int scopeCount = base.GetOwner().GetScopeCount(ConstraintScope, item.GetResourceObject());
                if (ConstraintScope == ConstraintScope.ByType)
                {
                    scopeCount += base.GetOwner().GetScopeCount(ConstraintScope.ByBlock, item.GetResourceObject());
                }
                // New reservation = units + scope count − amount already reserved for the owner,
                // floored at 0. With units 2, scope 1 and reserved 1, it reserves 2. With reserved
                // 4, it gives max(−1, 0) = 0 and nothing is added. Reservations are made with
                // infinite duration.
                double val = Math.Max(item.GetUnitsPerResource() + (double)scopeCount - item.GetResourceObject().ResourceState().GetReservedAmount(OwnerObjectRunSpace), 0.0);
                if (val > 0.0)
                {
                    item.GetResourceObject().ResourceState().AddReservation(val, double.PositiveInfinity, OwnerObjectRunSpace, TokenRunSpace, GetResourceRequirement().ResourceList);
                }
                base.GetOwner().AddScopeCount(ConstraintScope, item.GetResourceObject(), item.GetUnitsPerResource());
            }
        }

        protected override void CancelConstraintCore()
        {
        }

        protected override void NotifyWaitingForConstraintCore()
        {
        }

        /// <summary>
        /// The handlers are detached before matches is cleared, because afterwards the resources
        /// they were attached to can no longer be found.
        /// </summary>
        internal override void Clear()
        {
            SetResourceRequirement(null);
            foreach (ResourceCandidate item in matches)
            {
                item.GetResourceObject().ResourceState().RemoveAvailableCapacityChanged(stateChangedHandler);
                item.GetResourceObject().ResourceState().RemoveAvailableCapacityChanged(capacityChangedHandler);
                item.GetResourceObject().GetAllocationQueue().QueueItemRemoved -= queueItemRemovedHandler;
            }
            matches.Clear();
            candidates.Clear();
            pendingUnits.Clear();
            base.Clear();
        }

        /// <summary>
        /// The units are computed first and always returned through the out parameter, even when
        /// the resource is rejected.
        /// </summary>
        private bool IsResourceAvailable(ObjectRunSpace resource, ColumnValue row, out int units)
        {
            units = GetResourceRequirement().ComputeUnitsPerResource(resource, row);
            if (TokenRunSpace.TraceFlag)
            {
                string format = string.Format(ResourceStrings.ResourceAvailabilityUnitsRequiredTrace(), OwnerObjectRunSpace.HierarchicalName, units, resource.HierarchicalName);
                TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format);
            }
            // Used capacity combines the scope count, the ByBlock count when scope is ByType, and
            // units pending in this check.
            int usedCount = base.GetOwner().GetScopeCount(ConstraintScope, resource);
            if (ConstraintScope == ConstraintScope.ByType)
            {
                usedCount += base.GetOwner().GetScopeCount(ConstraintScope.ByBlock, resource);
            }
            usedCount += GetPendingUnits(resource);
            bool conditionMet = GetResourceRequirement().IsSelectionConditionMet(resource, row);
            // When the resource is the owner itself, it passes on plain available capacity and the
            // selection condition alone. The rule-set and capacity-process checks are skipped.
            if (resource == OwnerObjectRunSpace && resource.ResourceState().AvailableCapacity() - usedCount >= units && conditionMet)
            {
                return true;
            }
            // For example, if 5 are available to the owner, 2 are used and 4 are needed, then 3 <
            // 4 and the resource is rejected.
            double available = (resource.ResourceState().GetAvailableForEntity(OwnerObjectRunSpace)) - (double)usedCount;
            if (available < (double)units)
            {
                if (TokenRunSpace.TraceFlag)
                {
                    string format2 = string.Format(ResourceStrings.ResourceAvailabilityCapacityInsufficientTrace(), OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format2);
                }
                return false;
            }
            if (TokenRunSpace.TraceFlag)
            {
                string format3 = string.Format(ResourceStrings.ResourceAvailabilityCapacityAvailableTrace(), OwnerObjectRunSpace.HierarchicalName, available.ToString(), resource.HierarchicalName);
                TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format3);
            }
            // The condition is evaluated earlier but only enforced after the capacity test, so the
            // capacity trace comes first.
            if (!conditionMet)
            {
                if (TokenRunSpace.TraceFlag)
                {
                    string format4 = string.Format(ResourceStrings.ResourceAvailabilitySelectionConditionFailedTrace(), OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format4);
                }
                return false;
            }
            // The seize rule is checked against the owner's path and the resource list's instance
            // name, or the resource's path when the list is empty. The location name is empty when
            // the owner has no location parent.
            if (base.GetOwner().GetContext().HasSeizeRuleSetCreated() && !base.GetOwner().GetContext().IsSeizeAllowed(((ElementRunSpace)OwnerObjectRunSpace).GetDisplayPath(), ((!GetResourceRequirement().ResourceList.IsEmpty()) ? GetResourceRequirement().ResourceList.GetInstanceName() : ((ElementRunSpace)resource).GetDisplayPath()), (OwnerObjectRunSpace.CurrentLocationParent)?.HierarchicalName ?? string.Empty))
            {
                if (TokenRunSpace.TraceFlag)
                {
                    string format5 = string.Format(ResourceStrings.ResourceAvailabilityLocationRestrictedTrace(), OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format5);
                }
                return false;
            }
            // This applies only when a resource list is named.
            if (base.GetOwner().GetContext().HasSeizeRuleSet() && !GetResourceRequirement().ResourceList.IsEmpty() && !base.GetOwner().GetContext().IsResourceListAllowed(((ElementRunSpace)OwnerObjectRunSpace).GetDisplayPath(), GetResourceRequirement().ResourceList.GetInstanceName(), ((ElementRunSpace)resource).GetDisplayPath(), (OwnerObjectRunSpace.CurrentLocationParent)?.HierarchicalName ?? string.Empty))
            {
                if (TokenRunSpace.TraceFlag)
                {
                    string format6 = string.Format(ResourceStrings.ResourceAvailabilityTransitionRestrictedTrace(), OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                    TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format6);
                }
                return false;
            }
            // Resources with a capacity process must also accept this owner and row.
            if (resource.ResourceState().HasCapacityProcess())
            {
                if (TokenRunSpace.TraceFlag)
                {
                    string format7 = string.Format(ResourceStrings.ResourceAvailabilityCheckingEligibilityTrace(), OwnerObjectRunSpace.HierarchicalName, resource.HierarchicalName);
                    TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format7);
                }
                if (!resource.ResourceState().CheckCapacityProcess(OwnerObjectRunSpace, row))
                {
                    if (TokenRunSpace.TraceFlag)
                    {
                        string format8 = string.Format(ResourceStrings.ResourceAvailabilityNotEligibleTrace(), OwnerObjectRunSpace.HierarchicalName, units.ToString(), resource.HierarchicalName);
                        TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, format8);
                    }
                    return false;
                }
            }
            return true;
        }

        private void AddPendingUnits(ObjectRunSpace resource, int units)
        {
            if (pendingUnits.TryGetValue(resource, out var value))
            {
                pendingUnits[resource] = value + units;
            }
            else
            {
                pendingUnits.Add(resource, units);
            }
        }

        /// <summary>
        /// A resource with no entry yields the int default of 0.
        /// </summary>
        private int GetPendingUnits(ObjectRunSpace resource)
        {
            pendingUnits.TryGetValue(resource, out var value);
            return value;
        }

        /// <summary>
        /// All three handlers ignore events once the constraint is completed. The flag is true only
        /// when the resource leaves OffShift or Failed for some other state.
        /// </summary>
        private void OnResourceStateChanged(object sender, ResourceStateChangeArgs e)
        {
            if (!IsCompleted)
            {
                bool becameAvailable = (e.OldState() == ResourceAutoState.OffShift || e.OldState() == ResourceAutoState.Failed) && e.NewState() != ResourceAutoState.OffShift && e.NewState() != ResourceAutoState.Failed;
                base.GetOwner().RaiseStateChanged(this, becameAvailable);
            }
        }

        private void OnCapacityChanged(object sender, PairedValueEventArgs e)
        {
            if (!IsCompleted)
            {
                // The flag is true when the event's second value exceeds its first.
                bool increased = e.Second() > e.First();
                base.GetOwner().RaiseStateChanged(this, increased);
            }
        }

        private void OnQueueItemRemoved(object sender, ResourceEventArgs e)
        {
            if (!IsCompleted)
            {
                ObjectRunSpace resource = (ObjectRunSpace)e.Kind().GetRunSpace();
                QueueEntry<ResourceAvailabilityChecker> entry = (QueueEntry<ResourceAvailabilityChecker>)e.Source();
                // The flag is true when the removed queue entry's checker was aborted, or finished
                // without seizing anything from this resource.
                bool released = entry.GetItem().IsAborted() || (entry.GetItem().IsFinished() && entry.GetItem().GetSeizedAmount(resource) == 0);
                base.GetOwner().RaiseStateChanged(this, released);
            }
        }
    }
}
