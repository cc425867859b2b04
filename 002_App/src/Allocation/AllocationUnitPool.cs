/*
 * Stack-based pool of AllocationUnit objects for one model run: Rent pops a returned unit or
 * creates one, then binds it to the group and request. Return clears the unit, giving its
 * allocations back to their pool, before pushing it for reuse.
 */
using System.Collections.Generic;
using App.Experiments;

namespace Allocation
{
    sealed class AllocationUnitPool
    {
        readonly ModelRun modelRun;
        readonly Stack<AllocationUnit> available;

        public AllocationUnitPool( ModelRun @in )
        {
            modelRun = @in;
            available = new Stack<AllocationUnit>();
        }

        internal AllocationUnit Rent( AllocationGroup allocationManager, BomGroupQuantityRange definition )
        {
            AllocationUnit allocationCriterion;
            if( available.Count == 0 )
            {
                allocationCriterion = new AllocationUnit( modelRun );
            }
            else
            {
                allocationCriterion = available.Pop();
            }

            allocationCriterion.Bind( allocationManager, definition );
            return allocationCriterion;
        }

        internal void Return( AllocationUnit allocationCriterion )
        {
            allocationCriterion.Clear();
            available.Push( allocationCriterion );
        }
    }
}
