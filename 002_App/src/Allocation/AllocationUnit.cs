/*
 * Tracks one quantity request of an allocation group as a set of material allocations and decides
 * whether the request can be met. AddRequirement merges requirements that share a non-empty name
 * into one MaterialAllocation and keeps satisfiedCount, the number of complete allocations, in
 * step; IsSatisfied compares that count to the allocation count. CanSatisfy tries the allocations
 * under a restriction and a partial rule, and ApplyFlags pushes results to the incomplete ones.
 * Bind must precede any call that reads the group or request.
 */
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Definitions;
using Dorvetec.Engine.Materials.Inventory;
using Storage;

namespace Allocation
{
    sealed class AllocationUnit
    {
        readonly ModelRun modelRun;
        /// <summary>
        /// Only named requirements are indexed here; each unnamed one gets its own allocation.
        /// </summary>
        readonly Dictionary<string, MaterialAllocation> allocationsByName;
        readonly List<MaterialAllocation> allocations;
        readonly List<MaterialAllocation> matchingAllocations;
        AllocationGroup group;
        /// <summary>
        /// Incremented here on add and by IncrementSatisfied from outside.
        /// </summary>
        int satisfiedCount;
        int index;

        public AllocationUnit( ModelRun @in )
        {
            modelRun = @in;
            allocationsByName = new Dictionary<string, MaterialAllocation>();
            allocations = new List<MaterialAllocation>();
            matchingAllocations = new List<MaterialAllocation>();
        }

        BomGroupQuantityRange request;

        internal void Bind( AllocationGroup criterionManager, BomGroupQuantityRange definition )
        {
            group = criterionManager;
            request = definition;
        }

        public BillOfMaterialsGroupRunSpace RunSpace => group.RunSpace;

        public TokenRunSpace2 GetOrigin() => group.GetOrigin();

        public ObjectRunSpace GetDestination() => group.GetDestination();

        public BillOfMaterialsRunSpace GetResourceProfile() => this.GetRequest().ComponentSpace;

        public BomGroupQuantityRange GetRequest() => request;

        internal void AddRequirement( IMaterialRequirement allocationDefinition )
        {
            MaterialAllocation itemManager;
            // A new allocation is counted as satisfied up front; the check below takes it back off
            // if adding the component leaves it incomplete.
            if( string.IsNullOrEmpty( allocationDefinition.RequirementName ) || !allocationsByName.TryGetValue( allocationDefinition.RequirementName, out itemManager ) )
            {
                itemManager = modelRun.GetAllocationPool().Rent( this, allocationDefinition.RequirementName );
                allocations.Add( itemManager );
                satisfiedCount++;
                if( !string.IsNullOrEmpty( allocationDefinition.RequirementName ) )
                {
                    allocationsByName.Add( allocationDefinition.RequirementName, itemManager );
                }
            }

            // Check if the item was complete before the allocation definition was added and adjust the count.
            var isConsumedBefore = itemManager.IsComplete();

            itemManager.AddComponent( allocationDefinition );

            // Only a complete-to-incomplete change lowers the count, e.g. a second requirement
            // named X merged into an already complete X that now needs more; an X that was already
            // incomplete is not subtracted again.
            if( isConsumedBefore && !itemManager.IsComplete() )
            {
                satisfiedCount -= 1;
            }
        }

        internal bool CanSatisfy( AllocationRestrictionType allocationRule, AllowPartialAllocationType partialAllocationRule )
        {
            // Returns before any attempt, which also covers a unit with no allocations.
            if( this.IsSatisfied() ) return true;

            // Get each item that fits this allocation restriction.
            var entryCount = allocations.Count;
            matchingAllocations.Clear();

            // With partial allocation disallowed, the first failure decides the result, so the
            // loop stops there unless both the constraint log and tracing are enabled.
            var hasShortcutAvailable = partialAllocationRule == AllowPartialAllocationType.Never && ( !modelRun.IsConstraintLogEnabled() || !modelRun.IsTraceEnabled() );
            for( var l = 0; l < entryCount; l++ )
            {
                var item = allocations[ l ];
                if( item.TryAllocate( allocationRule, partialAllocationRule ) )
                {
                    matchingAllocations.Add( item );
                }
                else if( hasShortcutAvailable )
                {
                    break;
                }
            }

            var totalMatchingEntries = matchingAllocations.Count;

            // Reject the material allocation if there was not enough matching item managers and state managers.
            if( partialAllocationRule == AllowPartialAllocationType.Never && totalMatchingEntries < entryCount )
            {
                for( var l = 0; l < totalMatchingEntries; l++ )
                {
                    matchingAllocations[ l ].SetResults( null, false );
                }
            }

            return partialAllocationRule == AllowPartialAllocationType.Never ? totalMatchingEntries == entryCount : totalMatchingEntries > 0;
        }

        public bool IsSatisfied() => satisfiedCount == allocations.Count;

        internal bool CanAllocate()
        {
            var materialSpecification = this.GetResourceProfile();
            return materialSpecification.HasActiveGroup( this.GetDestination(), RunSpace, GetKey() );
        }

        /// <summary>
        /// Complete allocations keep their results.
        /// </summary>
        internal void ApplyFlags( bool? inRoute = null, bool? partialValue = null )
        {
            foreach( var item in allocations )
            {
                if( item.IsComplete() ) continue;
                item.SetResults( inRoute, partialValue );
            }
        }

        public int GetIndex() => index;

        public string GetKey() => group.GetKey();

        public void SetIndex( int value ) => index = value;

        /// <summary>
        /// Index is left unchanged; AddUnit sets it again after the next rent.
        /// </summary>
        internal void Clear()
        {
            group = null;
            request = null;
            allocationsByName.Clear();
            foreach( var entry in allocations )
            {
                modelRun.GetAllocationPool().Return( entry );
            }

            allocations.Clear();
            matchingAllocations.Clear();
            satisfiedCount = 0;
        }

        internal void IncrementSatisfied() => satisfiedCount++;
    }
}
