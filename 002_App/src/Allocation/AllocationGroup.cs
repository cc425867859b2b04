/*
 * Groups the allocation units that share one origin, destination, key and bill-of-materials group
 * run space, and tries to allocate them as a set. AddUnit rents units from the model run's unit
 * pool and records each one's position as its index. Reset hands the units back to that pool.
 * TryAllocate picks an order, walks the units until one can be satisfied, then flags every other
 * unsatisfied unit through ApplyFlags. Initialize, called by AllocationGroupPool.Rent, must run
 * before the getters or TryAllocate give meaningful results.
 */
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Definitions;
using Dorvetec.Engine.Materials.Inventory;
using Storage;

namespace Allocation
{
    sealed class AllocationGroup
    {
        TokenRunSpace2 origin;
        ObjectRunSpace destination;
        string key;
        readonly ModelRun modelRun;
        /// <summary>
        /// Units in insertion order; each unit's index equals its position here and serves as the
        /// tie-breaker in Comparison.
        /// </summary>
        readonly List<AllocationUnit> units;
        /// <summary>
        /// Reusable buffer for the ordered view; it is filled from units once and then only
        /// re-sorted until AddUnit or Reset clears hasSortedCopy.
        /// </summary>
        readonly List<AllocationUnit> sortedUnits;
        bool hasSortedCopy;
        public AllocationGroup( ModelRun @in )
        {
            key = string.Empty;
            modelRun = @in;
            units = new List<AllocationUnit>();
            sortedUnits = new List<AllocationUnit>();
        }

        private static readonly Comparer<AllocationUnit> unitComparer = Comparer<AllocationUnit>.Create( Comparison );

        internal void Initialize( TokenRunSpace2 allocatedObject, ObjectRunSpace materialTypeDefinition, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string keyName )
        {
            origin = allocatedObject;
            destination = materialTypeDefinition;
            RunSpace = billOfMaterialsGroupRunSpace;
            key = keyName;
        }

        public TokenRunSpace2 GetOrigin() => origin;

        public ObjectRunSpace GetDestination() => destination;

        public BillOfMaterialsGroupRunSpace RunSpace { get; private set; }

        public string GetKey() => key;

        /// <summary>
        /// Dropping the sorted copy makes the next TryAllocate rebuild it so the new unit is
        /// included.
        /// </summary>
        internal AllocationUnit AddUnit( BomGroupQuantityRange definition )
        {
            var allocationCriterion = modelRun.GetAllocationUnitPool().Rent( this, definition );
            units.Add( allocationCriterion );
            allocationCriterion.SetIndex( units.Count - 1 );
            hasSortedCopy = false;
            return allocationCriterion;
        }

        internal bool TryAllocate( AllowPartialAllocationType partialAllocationRule )
        {
            // Get all the allocation criterions and sort them if necessary.
            List<AllocationUnit> criterionGroup;
            // A single unit needs no ordering, and when no unit reports CanAllocate the insertion
            // order is used unchanged.
            if( units.Count == 1 )
            {
                criterionGroup = units;
            }
            else if( HasPendingUnit() )
            {
                if( !hasSortedCopy )
                {
                    sortedUnits.Clear();
                    sortedUnits.AddRange( units );
                    hasSortedCopy = true;
                }

                // Re-sorted on every call because each unit's CanAllocate result can change
                // between calls.
                sortedUnits.Sort( unitComparer );
                criterionGroup = sortedUnits;
            }
            else
            {
                criterionGroup = units;
            }

            var allocationSuccessful = false;

            // Iterate over each material criterion based on the preferred order.
            var completedAllocations = 0;
            for( var n = 0; n < criterionGroup.Count; n++ )
            {
                var allocationCriterion = criterionGroup[ n ];
                // Already satisfied units count toward completion and are skipped.
                if( allocationCriterion.IsSatisfied() )
                {
                    completedAllocations ++;
                    continue;
                }

                // Get the match requirements for this material criterion.
                var requiresMatch = allocationCriterion.CanAllocate();
                // A unit reporting CanAllocate is always restricted to reserved resources; one
                // that does not may proceed unrestricted only when its request is valid for this
                // origin and destination.
                var allocateRestrictions = !requiresMatch && allocationCriterion.GetRequest().IsValid( GetOrigin(), GetDestination() ) ? AllocationRestrictionType.Unrestricted : AllocationRestrictionType.RestrictedToReserved;

                if( requiresMatch || allocateRestrictions == AllocationRestrictionType.Unrestricted )
                {
                    // Allocate this resource using the associated to determine what to do for partial.
                    if( !allocationCriterion.CanSatisfy( allocateRestrictions, partialAllocationRule ) )
                    {
                        continue;
                    }

                    // The first unit that can be satisfied ends the search, and every other still
                    // unsatisfied unit, before or after it, gets ApplyFlags(true, true).
                    allocationSuccessful = true;

                    // Update the other pending criterions.
                    for( var n2 = 0; n2 < n; n2++ )
                    {
                        if( criterionGroup[ n2 ].IsSatisfied() ) continue;
                        criterionGroup[ n2 ].ApplyFlags( true, true );
                    }

                    for( var n2 = n + 1; n2 < criterionGroup.Count; n2++ )
                    {
                        if( criterionGroup[ n2 ].IsSatisfied() ) continue;
                        criterionGroup[ n2 ].ApplyFlags( true, true );
                    }

                    break;
                }
                else
                {
                    // Need to reset this criterion match requirement.
                    allocationCriterion.ApplyFlags( false, false );
                }
            }

            // completedAllocations counts only satisfied units seen before a break, so this holds
            // when all units were already satisfied, including an empty group, where 0 equals 0.
            if( completedAllocations == units.Count ) allocationSuccessful = true;
            return allocationSuccessful;
        }

        /// <summary>
        /// An empty group returns false.
        /// </summary>
        internal bool HasPendingUnit()
        {
            foreach( var allocationCriterion in units )
            {
                if( allocationCriterion.CanAllocate() ) return true;
            }

            return false;
        }

        /// <summary>
        /// Units reporting CanAllocate sort first because right is compared to left; ties fall back
        /// to ascending index, e.g. index 0 (cannot) and index 1 (can) end up ordered 1, 0.
        /// </summary>
        private static int Comparison( AllocationUnit left, AllocationUnit right )
        {
            var results = right.CanAllocate().CompareTo( left.CanAllocate() );
            return results == 0 ? left.GetIndex().CompareTo( right.GetIndex() ) : results;
        }

        /// <summary>
        /// The key is left as is until the next Initialize overwrites it.
        /// </summary>
        internal void Reset()
        {
            origin = null;
            destination = null;
            RunSpace = null;
            foreach( var entry in units )
            {
                modelRun.GetAllocationUnitPool().Return( entry );
            }

            units.Clear();
            sortedUnits.Clear();
            hasSortedCopy = false;
        }
    }
}
