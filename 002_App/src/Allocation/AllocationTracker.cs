/*
 * Tracks how much stock each material requirement is projected to take, and groups those
 * requirements into pooled batches that are driven by a model clock. AllocationTracker works out
 * an allocation from available or reserved stock, capped by the remaining requirement and a caller
 * limit. It records only the change as constraint usage on the inventory tracker, so later
 * availability checks see it. AllocationBatch reuses a list of TokenStockAllocation items, counts
 * full and partial allocations, and keeps at most one pooled calendar event pending. Once every
 * live item has been counted, that event's callback either runs the token's primary exit or
 * releases the token, then hands the batch back to AllocationBatchPool. The pool calls Release
 * before reuse, which unschedules the event, resets the items and returns the groups to their own
 * pool.
 */
using System;
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using AllocationModel;
using Buffers;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using Recording;
using Storage;
using Textures;
using Visuals;

namespace Allocation
{
    /// <summary>
    /// Holds the quantity one requirement currently claims and keeps the inventory tracker's
    /// constraint usage in step by adding only differences. Reset zeros the field without touching
    /// the tracker, so usage must be cleared separately, as AllocationBatch.ResetChecks does for
    /// the AtEvent scope.
    /// </summary>
    internal sealed class AllocationTracker
    {
        private readonly IMaterialRequirement requirement;

        /// <summary>
        /// Quantity last pushed to the tracker as constraint usage for this requirement; it starts
        /// at zero and changes only through Allocate, SetAllocated or Reset.
        /// </summary>
        private double projectedAllocation=0.0;

        public AllocationTracker(IMaterialRequirement inventoryEntry) { requirement = inventoryEntry; }

        /// <summary>
        /// Computes the new allocation, applies the partial-allocation rule, then records the
        /// difference from the previous value. Example: available 8, remaining 10, cap 20 gives 8;
        /// that is partial, so Never or a failing Conditional check drops it to 0. Otherwise 8
        /// stays, and with a previous value of 3 the tracker gets +5.
        /// </summary>
        internal double Allocate(Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType allocationRestrictionType, Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType allowPartialAllocation, double maxQuantityToAllocate)
        {
            TokenRunSpace2 traceManager = requirement.Requirement;
            bool traceEnabled = traceManager.TraceFlag;
            ReservationKey stockKey = requirement.StockKey;
            InventoryTracker inventoryData = stockKey.GetInventoryData();
            double requestedAllocationQuantity = requirement.QuantityRemaining;
            // These trace strings are filled only when tracing is on; when it is off they stay
            // null and are never formatted.
            string entityNameStr = default;
            string entityMaterialStr = default;
            string sourceNameStr = default;
            string sourceMaterialStr = default;
            string originNameStr = default;
            string originMaterialStr = default;
            string bomNameStr = default;
            
            if (traceEnabled)
            {
                entityNameStr = requirement.RequirementRunSpace.HierarchicalName;
                entityMaterialStr = requirement.MaterialRunSpace?.HierarchicalName ?? "<none>";
                sourceNameStr = string.IsNullOrEmpty(requirement.RequirementDescription) ? "<unspecified>" : requirement.RequirementDescription;
                sourceMaterialStr = requirement.SiteObjectRunSpace?.HierarchicalName ?? "<none>";
                originNameStr = string.IsNullOrEmpty(requirement.RequirementName) ? "<unspecified>" : requirement.RequirementName;
                originMaterialStr = requirement.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>";
                bomNameStr = requirement.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>";
                traceManager.traceMethod(traceManager, ScopeKind.Scope0, string.Format(ResourceStrings.ProjectedStockAllocationCheckingStockAvailability(), entityNameStr, requestedAllocationQuantity, entityMaterialStr, sourceNameStr, sourceMaterialStr, originNameStr, originMaterialStr, bomNameStr, allocationRestrictionType, allowPartialAllocation, maxQuantityToAllocate));
            }

            // Availability already excludes usage recorded by other requirements, so this is what
            // remains for this one.
            double maximumAvailableQuantity = GetMaximumAvailableQuantity(allocationRestrictionType);

            if (traceEnabled)
            {
                traceManager.traceMethod(traceManager, ScopeKind.Scope0, string.Format(ResourceStrings.ProjectedStockAllocationFinishedCheckingStockAvailability(), entityNameStr, maximumAvailableQuantity, entityMaterialStr, sourceNameStr, sourceMaterialStr, originNameStr, originMaterialStr, bomNameStr));
            }

            // The result is the smallest of what remains in stock, what the requirement still
            // needs and the caller's cap. A cap of 0 therefore always yields 0.
            double newProjectedStockAllocation = Math.Min(Math.Min(maximumAvailableQuantity, requestedAllocationQuantity), maxQuantityToAllocate);
            
            if (traceEnabled)
            {
                traceManager.traceMethod(traceManager, ScopeKind.Scope0, string.Format(ResourceStrings.ProjectedStockAllocationValueCalculated(), newProjectedStockAllocation, entityNameStr, requestedAllocationQuantity,entityMaterialStr,sourceNameStr,sourceMaterialStr, originNameStr,originMaterialStr,bomNameStr));
            }

            // Only a strictly partial amount is tested. Zero passes through, and so does a full
            // amount; near-equal availability was already snapped to the requested quantity, so
            // tiny float shortfalls count as full.
            if (newProjectedStockAllocation > 0 && newProjectedStockAllocation < requestedAllocationQuantity)
            {
                // && binds tighter than ||, so CanRelease is consulted only for Conditional; any
                // other partial setting keeps the partial amount.
                if (allowPartialAllocation == Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType.Never || allowPartialAllocation == Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType.Conditional && !inventoryData
                     .CanRelease(traceManager, requirement.RequirementRunSpace))
                {
                    if (traceEnabled)
                    {
                        traceManager.traceMethod(traceManager, ScopeKind.Scope0, string.Format(ResourceStrings.ProjectedStockAllocationPartialAllocationConditionNotSatisfied(), entityNameStr, newProjectedStockAllocation, entityMaterialStr,sourceNameStr,sourceMaterialStr,originNameStr,originMaterialStr,bomNameStr));
                    }

                    newProjectedStockAllocation = 0.0;

                    if (traceEnabled)
                    {
                        traceManager.traceMethod(traceManager, ScopeKind.Scope0, string.Format(ResourceStrings.ProjectedStockAllocationValueAdjusted(), newProjectedStockAllocation, entityNameStr, requestedAllocationQuantity,entityMaterialStr,sourceNameStr, sourceMaterialStr,originNameStr,originMaterialStr,bomNameStr));
                    }
                }
            }

            // Pushing only the difference lets Allocate be called repeatedly without counting the
            // same quantity twice in the tracker's usage.
            double delta = newProjectedStockAllocation - projectedAllocation;

            // Changes within the relative and absolute tolerances are ignored entirely. Neither
            // the tracker nor the field is updated, so the previous value is returned.
            if (!DoubleExtensions.IsApproximatelyEqual(delta, 0.0, 1e-09, 1e-12))
            {
                inventoryData.AddConstraintUsage(requirement.ConstraintScope, stockKey, delta);
                projectedAllocation = newProjectedStockAllocation;
            }

            return projectedAllocation;
        }

        /// <summary>
        /// Forces the allocation to a given value with no clamping or partial check, and pushes the
        /// difference to the tracker. Unlike Allocate, it compares exactly, so any nonzero change
        /// is recorded.
        /// </summary>
        internal void SetAllocated(double newProjectedStockAllocation)
        {
            if (newProjectedStockAllocation != projectedAllocation)
            {
                double delta = newProjectedStockAllocation - projectedAllocation;

                // The field is updated before tracing so the trace message shows the new value.
                projectedAllocation = newProjectedStockAllocation;

                TokenRunSpace2 traceManager = requirement.Requirement;
                bool traceEnabled = traceManager.TraceFlag;
                ReservationKey stockKey = requirement.StockKey;
                InventoryTracker inventoryData = stockKey.GetInventoryData();
                
                if (traceEnabled)
                {
                    traceManager.traceMethod(traceManager,
                        ScopeKind.Scope0,
                        string.Format(ResourceStrings.ProjectedStockAllocationValueAdjusted(),
                            projectedAllocation,
                            requirement.RequirementRunSpace.HierarchicalName,
                            requirement.QuantityRemaining,
                            requirement.MaterialRunSpace?.HierarchicalName ?? "<none>",
                            !string.IsNullOrEmpty(requirement.RequirementDescription) ? requirement.RequirementDescription : "<unspecified>",
                            requirement.SiteObjectRunSpace?.HierarchicalName ?? "<none>",
                            !string.IsNullOrEmpty(requirement.RequirementName) ? requirement.RequirementName : "<unspecified>",
                            requirement.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>",
                            requirement.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>"));
                }

                inventoryData.AddConstraintUsage(requirement.ConstraintScope, stockKey, delta);
            }
        }

        /// <summary>
        /// Returns the last recorded value without recomputing availability.
        /// </summary>
        internal double GetAllocated() { return projectedAllocation; }

        /// <summary>
        /// Only the local value is zeroed; the usage already added to the tracker stays until the
        /// caller clears it.
        /// </summary>
        internal void Reset() {projectedAllocation = 0.0; }

        /// <summary>
        /// Subtracts projected usage from stock. AtEvent usage is always counted, and AtRequest
        /// usage is added only when this requirement's scope is AtRequest. Example: available 12,
        /// AtEvent 4, AtRequest 3 and scope AtRequest gives 12 − 7 = 5; with another scope it gives
        /// 8.
        /// </summary>
        private double GetMaximumAvailableQuantity(Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType allocationRestrictionType)
        {
            TokenRunSpace2 traceManager = requirement.Requirement;
            ReservationKey stockKey = requirement.StockKey;
            InventoryTracker inventoryData = stockKey.GetInventoryData();
            double requestedQuantity = requirement.QuantityRemaining;
            double quantityProjectedToBeAllocated = inventoryData.GetConstraintUsage(Dorvetec.DorvetecEnums.ConstraintScope.AtEvent, stockKey);

            if (requirement.ConstraintScope == Dorvetec.DorvetecEnums.ConstraintScope.AtRequest)
            {
                quantityProjectedToBeAllocated += inventoryData.GetConstraintUsage(Dorvetec.DorvetecEnums.ConstraintScope.AtRequest, stockKey);
            }

            // Unrestricted draws on all available quantity and RestrictedToReserved only on the
            // quantity held for this item. Both are floored at zero, and any other restriction
            // type allows nothing.
            double maximumAvailableQuantity = allocationRestrictionType switch
            {
                Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType.Unrestricted            => Math.Max(inventoryData.GetAvailableQuantity(traceManager, stockKey) - quantityProjectedToBeAllocated, 0.0),
                Dorvetec.Engine.Materials.Inventory.AllocationRestrictionType.RestrictedToReserved    => Math.Max(inventoryData.GetQuantityByItem(stockKey) - quantityProjectedToBeAllocated, 0.0),
                _                                                                                  => 0.0
            };

            // Snapping a near-equal result to the exact request lets Allocate treat it as a full
            // allocation rather than a partial one.
            if (DoubleExtensions.IsApproximatelyEqual(maximumAvailableQuantity, requestedQuantity, 1e-09, 1e-12))
            {
                maximumAvailableQuantity = requestedQuantity;
            }

            return maximumAvailableQuantity;
        }
    }

    /// <summary>
    /// Carries two doubles in event arguments. FirstValue returns the first constructor argument
    /// and SecondValue the second.
    /// </summary>
    internal sealed class QuantityEventArgs
    (double maximumInventory, 
        double reorderPoint) : System.EventArgs
    {
        private readonly double maximumInventoryValue = maximumInventory;

        private readonly double reorderPointValue = reorderPoint;
        
        public double FirstValue() => maximumInventoryValue;
        public double SecondValue() => reorderPointValue;
    }

    /// <summary>
    /// Carries two doubles in event arguments. FirstAmount returns the first constructor argument
    /// and SecondAmount the second.
    /// </summary>
    internal sealed class ReservationEventArgs(double inventoryLeadTimeNormalHours, double inventoryLeadTimeGammaScale) : System.EventArgs
    {
        private readonly double leadTimeNormalHours = inventoryLeadTimeNormalHours;

        private readonly double leadTimeGammaScale = inventoryLeadTimeGammaScale;
        
        public double FirstAmount() => leadTimeNormalHours;
        public double SecondAmount() => leadTimeGammaScale;
    }

    internal readonly struct ReplenishmentPolicyRef
    {
        public static readonly ReplenishmentPolicyRef Empty = new ReplenishmentPolicyRef(null, null);

        private readonly GalteZa.Extensions.IReplenishmentPolicy policy;

        private readonly ReplenishmentPolicyAdapter adapter;

        private const string NoneLabel = "<none>";

        public ReplenishmentPolicyRef(ReplenishmentPolicyAdapter policyAdapter, GalteZa.Extensions.IReplenishmentPolicy replenishmentPolicy)
        {
            policy = replenishmentPolicy;
            adapter = policyAdapter;
        }

        public GalteZa.Extensions.IReplenishmentPolicy ReplenishmentPolicy
        {
            get
            {
                return policy;
            }
        }

        public string GetLabel()
        {
            return adapter?.DefinitionName ?? NoneLabel;
        }

        /// <summary>
        /// Resolves the instance against the context's parent run space. If the resolved object is
        /// not a ReplenishmentPolicyInstance or yields no adapter, both fields end up null. The run
        /// space is passed by ref, so the call may replace it.
        /// </summary>
        public static ReplenishmentPolicyRef Create(Calendars.ExecutionContext context, ReplenishmentPolicyInstance policyInstance)
        {
            ObjectRunSpace parentRunSpace = context.ParentObjectRunSpace;
            ReplenishmentPolicyAdapter policyAdapter = (policyInstance.ResolveInstance(context, parentRunSpace, ref parentRunSpace) as ReplenishmentPolicyInstance)?.GetReplenishmentPolicy();
            GalteZa.Extensions.IReplenishmentPolicy replenishmentPolicy = policyAdapter?.GetReplenishmentPolicy();
            return new ReplenishmentPolicyRef(policyAdapter, replenishmentPolicy);
        }

        public override string ToString()
        {
            return this.GetLabel();
        }
    }

    /// <summary>
    /// One reusable unit of stock allocation for a token. Items are added, tried, committed, and
    /// counted as full or partial allocations. When all items are counted, the scheduled callback
    /// finishes the token and returns the batch to its pool.
    /// </summary>
    internal sealed class AllocationBatch
    {
        private readonly ModelRun modelRun;

        /// <summary>
        /// These delegates are created once in the constructor and reused for every subscribe,
        /// unsubscribe and scheduling call.
        /// </summary>
        private readonly System.EventHandler initializedHandler;
        
        private readonly System.EventHandler sizeChangedHandler;
        
        private readonly TableRowHandler eventCallback;

        /// <summary>
        /// Kept across reuses: only the first itemCount entries are live, and the entries after
        /// them wait to be reinitialized by AddItem.
        /// </summary>
        private readonly System.Collections.Generic.List<TokenStockAllocation> items = new System.Collections.Generic.List<TokenStockAllocation>();

        /// <summary>
        /// The distinct inventory trackers touched by live items, used to clear AtEvent usage
        /// before a fresh allocation pass.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<InventoryTracker> trackers = new System.Collections.Generic.HashSet<InventoryTracker>();

        /// <summary>
        /// Groups rented from the model's group pool, keyed by the caller's key; Release returns
        /// them all.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, AllocationGroup> groups = new System.Collections.Generic.Dictionary<int, AllocationGroup>();

        private TokenRunSpace2 token;

        private bool complete;

        private bool cancelled;

        private int itemCount;

        private int fullyAllocatedCount;

        private int partiallyAllocatedCount;

        private ObjectRunSpace parentRunSpace;

        private CalendarEvent scheduledEvent;

        internal AllocationBatch(ModelRun run)
        {
            modelRun = run;
            
            eventCallback = this.OnScheduledEvent;
            initializedHandler = this.OnInitialized;
            sizeChangedHandler = this.OnSizeChanged;
        }

        internal void Initialize(TokenRunSpace2 batchToken, ObjectRunSpace runSpace, bool isCancelled)
        {
            this.SetToken(batchToken);
            
            this.SetParentRunSpace(runSpace);

            this.SetIsCancelled(isCancelled);
        }

        public TokenRunSpace2 GetEngine()
        {
            return token;
        }

        private void SetToken(TokenRunSpace2 value)
        {
            token = value;
        }

        public ObjectRunSpace GetParentRunSpace()
        {
            return parentRunSpace;
        }

        private void SetParentRunSpace(ObjectRunSpace value)
        {
            // Returning early keeps handlers from being removed and re-added on the same agent.
            if (ReferenceEquals(value, parentRunSpace))
            {
                return;
            }

            (parentRunSpace as PopulationAgent)?.RemoveInitializedHandler(initializedHandler);
            
            (parentRunSpace as PopulationAgent)?.RemoveSizeChangedHandler(sizeChangedHandler);
            
            // Handlers leave the old agent before the swap and join the new one. This happens only
            // when the run space is a PopulationAgent, so passing null simply detaches them.
            parentRunSpace = value;

            (parentRunSpace as PopulationAgent)?.AddInitializedHandler(initializedHandler);
            
            (parentRunSpace as PopulationAgent)?.AddSizeChangedHandler(sizeChangedHandler);
        }

        public bool IsComplete()
        {
            return complete;
        }

        private void SetIsComplete(bool value)
        {
            complete = value;
        }

        public bool IsCancelled()
        {
            return cancelled;
        }

        private void SetIsCancelled(bool value)
        {
            cancelled = value;
        }

        internal TokenStockAllocation AddItem(InventoryTracker inventoryData, BomGroupQuantityRange groupRange, ComponentQuantityRange componentRange, string lotID, double quantity, bool isRequired, ElementPropertyInstance property, StepSequence sequence, int index)
        {
            TokenStockAllocation transfer;
            
            // Reuses a pooled item from an earlier use when one exists, so allocation objects are
            // created only when the list grows.
            if (this.ItemCount() < items.Count)
            {
                transfer = items[this.ItemCount()];
            }
            else
            {
                transfer = new TokenStockAllocation(modelRun, this);
                
                items.Add(transfer);
            }

            transfer.Initialize(inventoryData, groupRange, componentRange, lotID, quantity, isRequired, property, sequence, index);
            
            // The set ignores a tracker that is already present, so items sharing a tracker clear
            // its usage once.
            trackers.Add(inventoryData);

            int num = this.ItemCount();
            
            this.SetItemCount(num + 1);
            
            return transfer;
        }

        public int ItemCount()
        {
            return itemCount;
        }

        private void SetItemCount(int value)
        {
            itemCount = value;
        }

        internal void ProcessItems()
        {
            // Only live items are registered; leftover pooled entries beyond itemCount are
            // skipped.
            for (int z = 0; z < this.ItemCount(); z++)
            {
                items[z].RegisterQueueEntry();
            }
        }

        /// <summary>
        /// Each count change schedules the completion check, which runs when the clock fires.
        /// </summary>
        internal void IncrementFullyAllocated()
        {
            int num = this.FullyAllocatedCount();
            
            this.SetFullyAllocatedCount(num + 1);
            
            this.EnsureScheduled();
        }

        public int FullyAllocatedCount()
        {
            return fullyAllocatedCount;
        }

        private void SetFullyAllocatedCount(int value)
        {
            fullyAllocatedCount = value;
        }

        internal void IncrementPartiallyAllocated()
        {
            int num = this.PartiallyAllocatedCount();
            
            this.SetPartiallyAllocatedCount(num + 1);
            
            this.EnsureScheduled();
        }

        public int PartiallyAllocatedCount()
        {
            return partiallyAllocatedCount;
        }

        private void SetPartiallyAllocatedCount(int value)
        {
            partiallyAllocatedCount = value;
        }

        /// <summary>
        /// Clears earlier checks and projected allocations, then tries each live item. A cancelled
        /// batch stops at the first failure; otherwise every item is tried. The result is true only
        /// if every attempted item succeeded.
        /// </summary>
        internal bool TryAllocateAll(Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType allowPartialAllocation)
        {
            bool result = true;
            
            this.ResetChecks();
            
            for (int z = 0; z < this.ItemCount(); z++)
            {
                if (!items[z].TryAllocate(allowPartialAllocation))
                {
                    result = false;
                    
                    if (this.IsCancelled())
                    {
                        break;
                    }
                }
            }

            return result;
        }

        internal bool Commit(bool checkAllocation = false)
        {
            // Stock is consumed unless the check is requested, it fails and the batch is
            // cancelled. The enum value passed is 0 when cancelled and 2 otherwise. When not
            // cancelled, the check still runs but its result does not block consumption.
            if (!checkAllocation || this.TryAllocateAll((Dorvetec.Engine.Materials.Inventory.AllowPartialAllocationType)(this.IsCancelled()? 0 : 2)) || !this.IsCancelled())
            {
                for (int z = 0; z < this.ItemCount(); z++)
                {
                    items[z].ConsumeStock();
                }
            }
            
            // True when every live item has been counted as fully or partially allocated.
            return this.FullyAllocatedCount() + this.PartiallyAllocatedCount() == this.ItemCount();
        }

        internal void ClearScheduledEvent()
        {
            // Runs the completion check directly; a null event leaves any pending scheduled event
            // untouched.
            this.OnScheduledEvent((CalendarEvent)null);
        }

        internal void ResetChecks()
        {
            for (int z = 0; z < this.ItemCount(); z++)
            {
                // Clearing each item's check result and tracker value along with the trackers'
                // AtEvent usage keeps the two sides consistent for the next pass.
                items[z].StockAvailabilityCheckResult = null;
                
                items[z].ProjectedStockAllocation.Reset();
            }
            
            foreach (InventoryTracker inventoryData in trackers)
            {
                inventoryData.ClearConstraintUsage(Dorvetec.DorvetecEnums.ConstraintScope.AtEvent);
            }
        }

        internal AllocationGroup CreateGroupBatch(int key, TokenRunSpace2 groupToken, ObjectRunSpace runSpace, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string groupName)
        {
            // The group is rented before insertion; Dictionary.Add throws on a duplicate key.
            AllocationGroup billOfMaterialsTracking = modelRun.GetAllocationGroupPool().Rent(groupToken, runSpace, billOfMaterialsGroupRunSpace, groupName);
            
            groups.Add(key, billOfMaterialsTracking);
            
            return billOfMaterialsTracking;
        }

        internal AllocationGroup GetGroupBatch(int key)
        {
            // Returns null when no group was created for the key.
            groups.TryGetValue(key, out AllocationGroup result);
            return result;
        }

        /// <summary>
        /// Unschedules any pending event before returning it to the event pool, then resets the
        /// live items and clears the token, run space and counters. The cancelled flag is left as
        /// is; Initialize sets it on the next Acquire.
        /// </summary>
        internal void Release()
        {
            if (scheduledEvent != null)
            {
                modelRun.Clock().Unschedule(scheduledEvent);
                
                modelRun.GetEventPool().Return(scheduledEvent);

                scheduledEvent = null;
            }

            for (int y = 0; y < this.ItemCount(); y++)
            {
                items[y].Reset();
            }

            this.SetToken((TokenRunSpace2)null);
            
            // Passing null detaches the initialized and size-changed handlers from the old
            // population agent.
            this.SetParentRunSpace((ObjectRunSpace)null);
            
            this.SetIsComplete(false);
            
            this.SetItemCount(0);
            
            this.SetFullyAllocatedCount(0);
            
            this.SetPartiallyAllocatedCount(0);
            
            trackers.Clear();
            
            foreach (AllocationGroup billOfMaterialsTracking in groups.Values)
            {
                modelRun.GetAllocationGroupPool().Return(billOfMaterialsTracking);
            }

            groups.Clear();
        }

        /// <summary>
        /// A non-null event means the clock fired it, so the field is cleared. Once all items are
        /// counted, the token takes its primary exit if at least one item was fully allocated and
        /// trace info exists; otherwise it is released. The token is read before the batch returns
        /// to the pool, because Release nulls it.
        /// </summary>
        private void OnScheduledEvent(CalendarEvent area)
        {
            bool flag = area != null;

            if (flag)
            {
                scheduledEvent = null;
            }

            if (this.FullyAllocatedCount() + this.PartiallyAllocatedCount() == this.ItemCount())
            {
                if (this.FullyAllocatedCount() > 0 && this.GetEngine().traceInfo != null)
                {
                    this.GetEngine().traceInfo.PrimaryExit.Execute(this.GetEngine(), flag);
                }
                else
                {
                    this.GetEngine().GetOwner().ReleaseToken(this.GetEngine());
                }

                modelRun.GetAllocationBatchPool().Return(this);
            }
        }

        /// <summary>
        /// At most one event is pending, so several count changes before it fires share a single
        /// completion check.
        /// </summary>
        private void EnsureScheduled()
        {
            if (scheduledEvent == null)
            {
                scheduledEvent = modelRun.GetEventPool().Rent();
                
                scheduledEvent.SetCallback(eventCallback);
                
                modelRun.Clock().Schedule(scheduledEvent);
            }
        }

        /// <summary>
        /// When the parent agent reports initialization, each live item completes with its policy.
        /// </summary>
        private void OnInitialized(object sender, System.EventArgs e)
        {
            for (int z = 0; z < this.ItemCount(); z++)
            {
                items[z].CompleteWithPolicy();
            }
        }

        /// <summary>
        /// Any size change on the parent agent marks the batch complete.
        /// </summary>
        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            this.SetIsComplete(true);
        }
    }

    internal sealed class AllocationBatchPool
    {
        private readonly ModelRun modelRun;

        /// <summary>
        /// A LIFO stack, so the most recently returned batch is reused first.
        /// </summary>
        private readonly System.Collections.Generic.Stack<AllocationBatch> pool;

        public AllocationBatchPool(ModelRun run)
        {
            modelRun = run;
            
            pool = new System.Collections.Generic.Stack<AllocationBatch>();
        }

        /// <summary>
        /// Creates a batch only when the stack is empty, and always reinitializes it with the new
        /// token, run space and cancelled flag.
        /// </summary>
        internal AllocationBatch Acquire(TokenRunSpace2 token, ObjectRunSpace runSpace, bool isCancelled)
        {
            AllocationBatch requestingTokenTransfer;
            
            if (pool.Count == 0)
            {
                requestingTokenTransfer = new AllocationBatch(modelRun);
            }
            else
            {
                requestingTokenTransfer = pool.Pop();
            }

            requestingTokenTransfer.Initialize(token, runSpace, isCancelled);
            
            return requestingTokenTransfer;
        }

        /// <summary>
        /// Release runs before the push, so a pooled batch holds no token, agent handlers,
        /// scheduled event or groups.
        /// </summary>
        internal void Return(AllocationBatch batch)
        {
            batch.Release();
            
            pool.Push(batch);
        }
    }
}
