/*
 * Holds one pooled record of an inventory item, a group and a materials element, a quantity and a
 * lot identifier, with a reference count that decides when it goes back to the model run's lot
 * allocation pool. The pool's Rent fills it through Initialize, and holders call AddRef and
 * Release. The Release that brings the count to zero hands the instance to the pool, whose Return
 * calls Reset to clear the fields before reuse.
 */
namespace Allocation;

using System;
using System.Runtime.CompilerServices;
using static Localization.ResourceStrings;
using Math = System.Math;

internal sealed class LotAllocation
{
    private readonly App.Experiments.ModelRun modelRun;

    private App.Inventory.InventoryRunSpace item;

    private App.Inventory.InventoryElementRunSpace group;

    private App.Inventory.InventoryElementRunSpace materials;

    private double quantity;

    private string lotId;

    /// <summary>
    /// Starts at zero for a new instance; Rent does not increment it, so each holder calls AddRef
    /// to take a share.
    /// </summary>
    private int referenceCount;

    public LotAllocation(App.Experiments.ModelRun modelRun)
    {
        this.lotId = string.Empty;
        this.modelRun = modelRun;
    }

    /// <summary>
    /// Called by the pool on both new and recycled instances, so every field is overwritten here
    /// rather than in the constructor.
    /// </summary>
    internal void Initialize(
        App.Inventory.InventoryRunSpace item,
        App.Inventory.InventoryElementRunSpace group,
        App.Inventory.InventoryElementRunSpace materials,
        double quantity,
        string lotID)
    {
        this.SetItem(item);
        this.SetGroup(group);
        this.SetMaterials(materials);
        this.SetQuantity(quantity);
        this.LotId = lotID;
    }

    public App.Inventory.InventoryRunSpace GetItem()
    {
        return this.item;
    }

    private void SetItem(App.Inventory.InventoryRunSpace value)
    {
        this.item = value;
    }

    public App.Inventory.InventoryElementRunSpace GetGroup()
    {
        return this.group;
    }

    private void SetGroup(App.Inventory.InventoryElementRunSpace value)
    {
        this.group = value;
    }

    public App.Inventory.InventoryElementRunSpace GetMaterials()
    {
        return this.materials;
    }

    private void SetMaterials(App.Inventory.InventoryElementRunSpace value)
    {
        this.materials = value;
    }

    public double GetQuantity()
    {
        return this.quantity;
    }

    private void SetQuantity(double value)
    {
        this.quantity = value;
    }

    public string LotId
    {
        get
        {
            return lotId;
        }

        private set
        {
            lotId = value;
        }
    }

    internal void AddRef()
    {
        referenceCount++;
    }

    internal void Release()
    {
        referenceCount--;

        // For example, two AddRef calls followed by two Release calls return the instance on the
        // second Release only.
        if (referenceCount == 0)
        {
            modelRun.GetLotAllocationPool().Return(this);
        }
    }

    internal void Reset()
    {
        this.SetItem(null);
        this.SetGroup(null);
        this.SetMaterials(null);
        this.SetQuantity(0.0);
        this.LotId = string.Empty;
    }

    public override string ToString()
    {
        return string.Format(
            InventoryStockReplenishmentOrderDescription(),
            this.GetItem()?.HierarchicalName ?? "<none>",
            this.GetGroup()?.Statistics().ObjectSpace?.HierarchicalName ?? "<none>",
            this.GetMaterials()?.Statistics().ObjectSpace?.HierarchicalName ?? "<none>",
            !string.IsNullOrEmpty(this.LotId) ? this.LotId : "<unspecified>",
            this.GetQuantity());
    }
}
