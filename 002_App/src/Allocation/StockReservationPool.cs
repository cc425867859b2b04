/*
 * Recycles StockReservation2 instances in a stack, the same way the lot allocation pool does: Rent
 * pops the most recently returned instance or constructs a new one, then always runs Initialize,
 * which registers the reservation with its tracker and may schedule its timer.
 */
namespace Allocation;

using System.Collections.Generic;

internal sealed class StockReservationPool
{
    private readonly App.Experiments.ModelRun modelRun;

    private readonly Stack<StockReservation2> pool;

    public StockReservationPool(App.Experiments.ModelRun modelRun)
    {
        this.modelRun = modelRun;
        this.pool = new Stack<StockReservation2>();
    }

    internal StockReservation2 Rent(
        InventoryTracker owner,
        Definitions.TokenRunSpace2 tokenRunSpace,
        Storage.ObjectRunSpace entity,
        App.Inventory.BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace,
        App.Inventory.BillOfMaterialsRunSpace billOfMaterialsRunSpace,
        string groupId,
        string materialId,
        double materialQuantity,
        double issueDuration)
    {
        StockReservation2 result;

        if (this.pool.Count == 0)
        {
            result = new StockReservation2(this.modelRun);
        }
        else
        {
            result = this.pool.Pop();
        }

        result.Initialize(
            owner,
            tokenRunSpace,
            entity,
            billOfMaterialsGroupRunSpace,
            billOfMaterialsRunSpace,
            groupId,
            materialId,
            materialQuantity,
            issueDuration);

        return result;
    }

    /// <summary>
    /// Called by the reservation itself once its quantity reaches zero; Reset cancels any pending
    /// timer and detaches the source handler before the instance is pushed.
    /// </summary>
    internal void Return(StockReservation2 stockReservation)
    {
        stockReservation.Reset();

        this.pool.Push(stockReservation);
    }
}
