/*
 * Recycles LotAllocation instances in a stack: Rent pops the most recently returned one, or
 * constructs a new one when the stack is empty, and initializes it with the caller's values;
 * Return resets an instance and pushes it back.
 */
namespace Allocation;

using System.Collections.Generic;

internal sealed class LotAllocationPool
{
    private readonly App.Experiments.ModelRun modelRun;

    private readonly Stack<LotAllocation> pool;

    public LotAllocationPool(App.Experiments.ModelRun modelRun)
    {
        this.modelRun = modelRun;
        this.pool = new Stack<LotAllocation>();
    }

    internal LotAllocation Rent(
        App.Inventory.InventoryRunSpace item,
        App.Inventory.InventoryElementRunSpace group,
        App.Inventory.InventoryElementRunSpace materials,
        double quantity,
        string lotID)
    {
        LotAllocation result;

        if (this.pool.Count == 0)
        {
            result = new LotAllocation(this.modelRun);
        }
        else
        {
            result = this.pool.Pop();
        }

        result.Initialize(item, group, materials, quantity, lotID);
        return result;
    }

    /// <summary>
    /// Reached from LotAllocation.Release once its count reaches zero.
    /// </summary>
    internal void Return(LotAllocation lotAllocation)
    {
        lotAllocation.Reset();

        this.pool.Push(lotAllocation);
    }
}
