/*
 * Recycles AllocationGroup instances through a stack: Rent reuses the most recently returned group
 * or creates one for the model run, then initializes it with the given origin, destination, run
 * space and key. Return resets a group, which hands its units back to the unit pool, before
 * pushing it, so callers must stop using a group once it is returned.
 */
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Definitions;
using Storage;

namespace Allocation
{
    sealed class AllocationGroupPool
    {
        readonly ModelRun modelRun;
        readonly Stack<AllocationGroup> available;

        public AllocationGroupPool( ModelRun @in )
        {
            modelRun = @in;
            available = new Stack<AllocationGroup>();
        }

        internal AllocationGroup Rent( TokenRunSpace2 allocatedObject, ObjectRunSpace materialTypeDefinition, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string keyName )
        {
            // Get a new allocation manager since none are available.
            AllocationGroup allocationManager;
            if( available.Count == 0 )
            {
                allocationManager = new AllocationGroup( modelRun );
            }

            // Get an inactive material allocation manager.
            else
            {
                allocationManager = available.Pop();
            }

            // Initialize and return the material allocation manager.
            allocationManager.Initialize( allocatedObject, materialTypeDefinition, billOfMaterialsGroupRunSpace, keyName );
            return allocationManager;
        }

        internal void Return( AllocationGroup allocationManager )
        {
            allocationManager.Reset();
            available.Push( allocationManager );
        }
    }
}
