/*
 * Represents one reservation of a material quantity held against an InventoryTracker, rented from
 * the stock reservation pool. Initialize stores the source, bill of materials references and
 * identifiers, registers with the tracker, reports the reserved amount under a ReservationKey and
 * may schedule a calendar event that releases the remainder when the issue duration elapses.
 * Consume and ReleaseQuantity reduce the quantity and report the change to the tracker. At zero
 * the reservation removes itself from the tracker and returns to the pool, whose Reset cancels any
 * pending event and detaches from the source.
 */
namespace Allocation;

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using static Localization.ScopeKind;
using static Localization.ResourceStrings;
using Math = System.Math;
using Object = System.Object;

internal sealed class StockReservation2
{
    private readonly App.Experiments.ModelRun modelRun;

    /// <summary>
    /// Stored once so the same delegate instance is added to and removed from each source.
    /// </summary>
    private readonly System.EventHandler ownerInitializedHandler;

    private readonly Constraints.TableRowHandler timerHandler;

    private InventoryTracker tracker;

    private Storage.ObjectRunSpace source;

    private Constraints.CalendarEvent timer;

    /// <summary>
    /// Built in Initialize; every change reported to the tracker uses this key.
    /// </summary>
    private ReservationKey allocation;

    private int reservationId;

    private double quantity;

    private string groupId = string.Empty;

    private string materialId = string.Empty;

    internal StockReservation2(App.Experiments.ModelRun modelRun)
    {
        this.modelRun = modelRun;
        this.ownerInitializedHandler = this.handleOwnerInitialized;
        this.timerHandler = this.handleScheduledEnd;
    }

    /// <summary>
    /// Runs on both new and recycled instances; a fresh reservation id is drawn each time, so a
    /// reused object never keeps its previous id.
    /// </summary>
    internal void Initialize(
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
        this.tracker = owner;
        this.SetReservationId(this.modelRun.FourthIdSequence().Next());
        this.SetSource(entity);
        this.BillOfMaterialsGroup = billOfMaterialsGroupRunSpace;
        this.BillOfMaterials = billOfMaterialsRunSpace;
        this.SetGroupId(groupId);
        this.SetMaterialId(materialId);
        this.SetQuantity(materialQuantity);

        // Tracing follows the token's flag when a token is given and the model run's flag
        // otherwise; Consume and ReleaseQuantity use the same rule.
        if (tokenRunSpace != null ? tokenRunSpace.TraceFlag : this.modelRun.TraceFlag)
        {
            this.modelRun.traceMethod(
                tokenRunSpace,
                Scope0,
                string.Format(
                    InventoryStockReservationCreatingStockReservation(),
                    this.GetSource().HierarchicalName,
                    this.GetReservationId(),
                    materialQuantity,
                    this.Item?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(this.GetMaterialId()) ? this.GetMaterialId() : "<unspecified>",
                    this.Location?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(this.GetGroupId()) ? this.GetGroupId() : "<unspecified>",
                    this.BillOfMaterials?.HierarchicalName ?? "<none>",
                    this.BillOfMaterialsGroup?.HierarchicalName ?? "<none>"));
        }

        // The key is built from the values stored above, so those setters must run first.
        this.allocation = new ReservationKey(this.GetSource(), this.tracker, this.BillOfMaterialsGroup, this.BillOfMaterials, this.GetGroupId(), this.GetMaterialId());
        this.tracker.AddAllocation(this);
        // Reports the full reserved quantity with the flag set to true, the same flag
        // ReleaseQuantity passes when handing quantity back.
        this.tracker.ReceiveItem(this.allocation, this.GetQuantity(), true);

        // An infinite duration schedules nothing. For example, at 10 clock hours with a duration
        // of 2.5 the event gets priority 12.5; a duration not above double.Epsilon schedules it at
        // the current time.
        if (!double.IsPositiveInfinity(issueDuration))
        {
            this.timer = this.modelRun.GetEventPool().Rent();
            this.timer.SetCallback(this.timerHandler);
            Constraints.Calendar clock = this.modelRun.Clock();

            if (issueDuration > double.Epsilon)
            {
                this.timer.SetPriority(clock.CurrentHours() + issueDuration);
                clock.ScheduleNormal(this.timer);
            }
            else
            {
                clock.ScheduleNormalNow(this.timer);
            }
        }
    }

    public int GetReservationId()
    {
        return this.reservationId;
    }

    private void SetReservationId(int value)
    {
        this.reservationId = value;
    }

    public string GetKey()
    {
        return $"StockReservation.{this.GetReservationId()}";
    }

    public Storage.ObjectRunSpace GetSource()
    {
        return this.source;
    }

    /// <summary>
    /// Compares by reference; when the source changes, the initialized handler moves from the old
    /// source to the new one, only for sources that are Textures.PopulationAgent. Reset passes null
    /// here to detach.
    /// </summary>
    private void SetSource(Storage.ObjectRunSpace value)
    {
        if ((object)value != (object)this.source)
        {
            ((object)this.source as Textures.PopulationAgent)?.RemoveInitializedHandler(this.ownerInitializedHandler);
            this.source = value;
            ((object)this.source as Textures.PopulationAgent)?.AddInitializedHandler(this.ownerInitializedHandler);
        }
    }

    public App.Inventory.InventoryRunSpace Item
    {
        get
        {
            return this.tracker?.MaterialSpace;
        }
    }

    public Textures.FixedObjectRunSpace Location
    {
        get
        {
            return this.tracker?.ObjectSpace;
        }
    }

    public App.Inventory.BillOfMaterialsGroupRunSpace BillOfMaterialsGroup { get; private set; }

    public App.Inventory.BillOfMaterialsRunSpace BillOfMaterials { get; private set; }

    public string GetGroupId()
    {
        return this.groupId;
    }

    private void SetGroupId(string value)
    {
        this.groupId = value;
    }

    public string GetMaterialId()
    {
        return this.materialId;
    }

    private void SetMaterialId(string value)
    {
        this.materialId = value;
    }

    public ReservationKey GetAllocation()
    {
        return this.allocation;
    }

    public double GetQuantity()
    {
        return this.quantity;
    }

    internal void SetQuantity(double materialQuantity)
    {
        this.quantity = materialQuantity;
    }

    /// <summary>
    /// Takes up to openMaterialQuantity and returns the amount taken; a zero or negative request
    /// returns 0 and changes nothing. For example, with 5 reserved, a request of 3 returns 3 and
    /// leaves 2, while a request of 8 returns 5 and ends the reservation.
    /// </summary>
    internal double Consume(double openMaterialQuantity, Definitions.TokenRunSpace2 tokenRunSpace = null)
    {
        if (openMaterialQuantity <= 0.0)
        {
            return 0.0;
        }

        double result = Math.Min(this.GetQuantity(), openMaterialQuantity);

        if (tokenRunSpace != null ? tokenRunSpace.TraceFlag : this.modelRun.TraceFlag)
        {
            this.modelRun.traceMethod(
                tokenRunSpace,
                Scope0,
                string.Format(
                    InventoryStockReservationCompletingStockReservation(),
                    this.GetReservationId(),
                    this.GetSource().HierarchicalName,
                    result,
                    this.Item?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(this.GetMaterialId()) ? this.GetMaterialId() : "<unspecified>",
                    this.Location?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(this.GetGroupId()) ? this.GetGroupId() : "<unspecified>",
                    this.BillOfMaterials?.HierarchicalName ?? "<none>",
                    this.BillOfMaterialsGroup?.HierarchicalName ?? "<none>"));
        }

        // The remainder passes through SnapToZero with a 1e-8 tolerance before the exact zero test
        // below.
        this.SetQuantity(Buffers.DoubleExtensions.SnapToZero(this.GetQuantity() - result, 1.0E-8));

        // Unlike ReleaseQuantity, this reports the negative amount with the flag false.
        this.tracker.ReceiveItem(this.allocation, -result, false);

        // Once at zero the instance is back in the pool and may be reinitialized by the next Rent,
        // so callers must not keep using it.
        if (this.GetQuantity() == 0.0)
        {
            this.tracker.RemoveAllocation(this);
            this.modelRun.GetStockReservationPool().Return(this);
        }

        return result;
    }

    /// <summary>
    /// Same range rules and zero-quantity ending as Consume; positive infinity releases everything
    /// left, as the event handlers below do.
    /// </summary>
    internal double ReleaseQuantity(double openMaterialQuantity, Definitions.TokenRunSpace2 tokenRunSpace = null)
    {
        if (openMaterialQuantity <= 0.0)
        {
            return 0.0;
        }

        double result = Math.Min(this.GetQuantity(), openMaterialQuantity);

        if (tokenRunSpace != null ? tokenRunSpace.TraceFlag : this.modelRun.TraceFlag)
        {
            this.modelRun.traceMethod(
                tokenRunSpace,
                Scope0,
                string.Format(
                    InventoryStockReservationCancellingStockReservation(),
                    this.GetReservationId(),
                    this.GetSource().HierarchicalName,
                    result,
                    this.Item?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(this.GetMaterialId()) ? this.GetMaterialId() : "<unspecified>",
                    this.Location?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(this.GetGroupId()) ? this.GetGroupId() : "<unspecified>",
                    this.BillOfMaterials?.HierarchicalName ?? "<none>",
                    this.BillOfMaterialsGroup?.HierarchicalName ?? "<none>"));
        }

        this.SetQuantity(Buffers.DoubleExtensions.SnapToZero(this.GetQuantity() - result, 1.0E-8));

        this.tracker.ReceiveItem(this.allocation, -result, true);

        if (this.GetQuantity() == 0.0)
        {
            this.tracker.RemoveAllocation(this);
            this.modelRun.GetStockReservationPool().Return(this);
        }

        return result;
    }

    /// <summary>
    /// Unschedules and returns a pending timer first so it cannot fire into a recycled reservation;
    /// quantity and identifiers are left for the next Initialize to overwrite.
    /// </summary>
    internal void Reset()
    {
        if (this.timer != null)
        {
            this.modelRun.Clock().Unschedule(this.timer);
            this.modelRun.GetEventPool().Return(this.timer);
            this.timer = null;
        }

        this.tracker = null;
        this.SetSource(null);
        this.BillOfMaterialsGroup = null;
        this.BillOfMaterials = null;
        this.allocation = default(ReservationKey);
    }

    public override string ToString()
    {
        return string.Format(
            InventoryStockReservationDescription(),
            this.GetReservationId(),
            this.GetSource()?.HierarchicalName ?? "<none>",
            this.Item?.HierarchicalName ?? "<none>",
            this.Location?.HierarchicalName ?? "<none>",
            this.BillOfMaterialsGroup?.HierarchicalName ?? "<none>",
            this.BillOfMaterials?.HierarchicalName ?? "<none>",
            !string.IsNullOrEmpty(this.GetGroupId()) ? this.GetGroupId() : "<unspecified>",
            !string.IsNullOrEmpty(this.GetMaterialId()) ? this.GetMaterialId() : "<unspecified>",
            this.GetQuantity());
    }

    private void handleOwnerInitialized(object sender, System.EventArgs e)
    {
        this.ReleaseQuantity(double.PositiveInfinity, null);
    }

    /// <summary>
    /// The timer is cleared before releasing because the release may reach Reset through the pool,
    /// and Reset would otherwise try to unschedule and return the event that has just fired.
    /// </summary>
    private void handleScheduledEnd(Constraints.CalendarEvent _)
    {
        this.timer = null;
        this.ReleaseQuantity(double.PositiveInfinity, null);
    }
}
