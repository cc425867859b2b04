/*
 * Tracks one token's need for a quantity of one material lot or component from an inventory
 * tracker. It checks availability against a projected allocation, consumes stock into
 * QuantityAllocated, and records backorders with the pool. Initialize binds the pool, the two
 * quantity ranges and the reservation key, marks the requirement incomplete and may notify the
 * pool of new demand. TryAllocate or TryAllocateStock must set StockAvailabilityCheckResult before
 * ConsumeStock takes any stock. ConsumeStock either completes the requirement or queues it, and
 * Complete ends it early. Two calendar events, rented once in the constructor, drive the backorder
 * policy check and the backorder timeout; Reset unbinds everything and unschedules both.
 */
using System;
using Localization;
using Routing;
using ModelHelpers;
using Buffers;
using Dorvetec.Engine.Materials.Inventory;
using Storage;
using Textures;
using Allocation;
using Constraints;
using App.Experiments;
using LogExpressions;
using App.Inventory;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Recording;

/// <summary>
/// Serves both IMaterialRequirement and ITokenRunContext, and takes its token, owner object and
/// group lookups from the AllocationBatch passed to the constructor.
/// </summary>
internal sealed class TokenStockAllocation : IMaterialRequirement, ITokenRunContext
{
	private InventoryTracker stockPool;

	private string lotID = string.Empty;

	private double quantity;

	private bool notifiedNewDemandOrder;

	private bool checkedAllowBackorderPolicy;

	private double quantityBackordered;

	private readonly AllocationTracker projectedStockAllocation;

	/// <summary>
	/// Null means availability has not been decided this round; TryAllocate computes it only while
	/// it is null.
	/// </summary>
	private bool? stockAvailabilityCheckResult;

	private bool canComplete;

	private int repeatGroupRowIndex;

	private int listIndex;

	/// <summary>
	/// Starts true, so an instance counts as completed until Initialize sets IsCompleted to false.
	/// </summary>
	private bool isCompleted = true;

	private double quantityAllocated;

	/// <summary>
	/// Scales QuantityRemaining; Initialize and Reset both set it to 1.
	/// </summary>
	private double quantityRemainingMultiplier;

	private bool isBackordered;

	private readonly ModelRun modelRun;

	private readonly AllocationBatch batch;

	/// <summary>
	/// The four handlers are built once in the constructor, so each range setter adds and removes
	/// the same delegate instances.
	/// </summary>
	private readonly EventHandler constraintMinChangedHandler;

	private readonly EventHandler constraintMaxChangedHandler;

	private readonly EventHandler lotSelectorMinChangedHandler;

	private readonly EventHandler lotSelectorMaxChangedHandler;

	private BomGroupQuantityRange constraint;

	private ComponentQuantityRange lotSelector;

	private ReservationKey stockKey;

	private ConstraintRecord constraintRecord;

	private bool enforceBackorderPolicy;

	private ElementPropertyInstance backorderPolicy;

	private StepSequence backorderPolicyAlias;

	private QueueEntry<TokenStockAllocation> queueEntry;

	/// <summary>
	/// Both events are rented from the clock's pool in the constructor and are only scheduled or
	/// unscheduled afterwards.
	/// </summary>
	private readonly CalendarEvent backorderPolicyCheckEvent;

	private readonly CalendarEvent backorderTimeoutEvent;

	public TokenRunSpace2 TokenRunSpace => batch.GetEngine();

	public ObjectRunSpace OwnerObjectRunSpace => batch.GetParentRunSpace();

	TokenRunSpace2 ITokenRunContext.TokenRunSpace => TokenRunSpace;

	ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => OwnerObjectRunSpace;

	public Dorvetec.DorvetecEnums.ConstraintScope ConstraintScope => Dorvetec.DorvetecEnums.ConstraintScope.None;

	public InventoryRunSpace ReservingObject => GetStockPool().MaterialSpace;

	public FixedObjectRunSpace ParentObject => GetStockPool().ObjectSpace;

	public BillOfMaterialsGroupRunSpace ComponentSpec => Constraint?.GetBomGroupRunSpace();

	public BillOfMaterialsRunSpace LotSpec => LotSelector?.GetParentRunSpace();

	public string ComponentID => LotSelector?.GetGroupName() ?? string.Empty;

	public string LotID
	{
		get
		{
			return lotID;
		}
		private set
		{
			lotID = value;
		}
	}

	public BomGroupQuantityRange Constraint
	{
		get
		{
			return constraint;
		}
		private set
		{
			// The object cast makes this a reference comparison; old subscriptions are dropped
			// before new ones are added, so a range never holds two subscriptions from this
			// instance.
			if ((object)value != constraint)
			{
				constraint?.RemoveMinChanged(constraintMinChangedHandler);
				constraint?.RemoveMaxChanged(constraintMaxChangedHandler);
				constraint = value;
				constraint?.AddMinChanged(constraintMinChangedHandler);
				constraint?.AddMaxChanged(constraintMaxChangedHandler);
			}
		}
	}

	public ComponentQuantityRange LotSelector
	{
		get
		{
			return lotSelector;
		}
		private set
		{
			// Same rewiring as Constraint, for the component range's min and max changes.
			if ((object)value != lotSelector)
			{
				lotSelector?.RemoveMinChanged(lotSelectorMinChangedHandler);
				lotSelector?.RemoveMaxChanged(lotSelectorMaxChangedHandler);
				lotSelector = value;
				lotSelector?.AddMinChanged(lotSelectorMinChangedHandler);
				lotSelector?.AddMaxChanged(lotSelectorMaxChangedHandler);
			}
		}
	}

	public ReservationKey StockKey => stockKey;

	public double Quantity
	{
		get
		{
			return quantity;
		}
		private set
		{
			quantity = value;
		}
	}

	public double QuantityAllocated
	{
		get
		{
			return quantityAllocated;
		}
		private set
		{
			// The change event fires only when the new value differs beyond the 1E-09 and 1E-12
			// tolerances, so tiny rounding changes stay silent.
			double previous = quantityAllocated;
			quantityAllocated = value;
			if (!DoubleExtensions.IsApproximatelyEqual(quantityAllocated, previous, 1E-09, 1E-12))
			{
				QuantityAllocatedChanged?.Invoke(this, new QuantityEventArgs(previous, quantityAllocated));
			}
		}
	}

	/// <summary>
	/// An infinite allocation gives 0; otherwise Quantity minus QuantityAllocated is snapped to
	/// zero within 1E-08 and then multiplied. Example: Quantity 10, allocated 4, multiplier 1 gives
	/// 6; a multiplier of 0 gives 0.
	/// </summary>
	public double QuantityRemaining => ((!double.IsInfinity(QuantityAllocated)) ? DoubleExtensions.SnapToZero(Quantity - QuantityAllocated, 1E-08) : 0.0) * QuantityRemainingMultiplier;

	public double QuantityRemainingMultiplier
	{
		get
		{
			return quantityRemainingMultiplier;
		}
		set
		{
			// While backordered, a changed multiplier reports only the difference to the pool.
			// Example: QuantityBackordered 6 with the multiplier dropping to 0 records -6.
			quantityRemainingMultiplier = value;
			if (IsBackordered && !DoubleExtensions.IsApproximatelyEqual(QuantityRemaining, QuantityBackordered, 1E-09, 1E-12))
			{
				GetStockPool().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining - QuantityBackordered);
			}
		}
	}

	public bool NotifiedNewDemandOrder
	{
		get
		{
			return notifiedNewDemandOrder;
		}
		set
		{
			notifiedNewDemandOrder = value;
		}
	}

	public bool CheckedAllowBackorderPolicy
	{
		get
		{
			return checkedAllowBackorderPolicy;
		}
		set
		{
			checkedAllowBackorderPolicy = value;
		}
	}

	public bool IsBackordered
	{
		get
		{
			return isBackordered;
		}
		set
		{
			// Setting the same value does nothing, so the pool never sees a duplicate record or
			// withdrawal.
			if (value == isBackordered)
			{
				return;
			}
			if (isBackordered)
			{
				// Leaving backorder withdraws the remaining quantity with a negative record and
				// cancels any pending timeout.
				if (QuantityRemaining > 0.0)
				{
					if (TokenRunSpace.TraceFlag)
					{
						string format = ResourceStrings.StockConsumptionRequirementRemovingBackorder();
						object[] array = new object[8]
						{
							OwnerObjectRunSpace.HierarchicalName,
							QuantityRemaining,
							ReservingObject?.HierarchicalName ?? "<none>",
							string.IsNullOrEmpty(LotID) ? "<unspecified>" : LotID,
							ParentObject?.HierarchicalName ?? "<none>",
							string.IsNullOrEmpty(ComponentID) ? "<unspecified>" : ComponentID,
							LotSpec?.HierarchicalName ?? "<none>",
							ComponentSpec?.HierarchicalName ?? "<none>"
						};
						string text = string.Format(format, array);
						TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text);
					}
					GetStockPool().RecordBackorder(this, OwnerObjectRunSpace, 0.0 - QuantityRemaining);
				}
				modelRun.Clock().Unschedule(backorderTimeoutEvent);
			}
			isBackordered = value;
			if (!isBackordered)
			{
				return;
			}
			if (TokenRunSpace.TraceFlag)
			{
				string format2 = ResourceStrings.StockConsumptionRequirementBackordering();
				object[] array2 = new object[8]
				{
					OwnerObjectRunSpace.HierarchicalName,
					QuantityRemaining,
					ReservingObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(LotID) ? "<unspecified>" : LotID,
					ParentObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(ComponentID) ? "<unspecified>" : ComponentID,
					LotSpec?.HierarchicalName ?? "<none>",
					ComponentSpec?.HierarchicalName ?? "<none>"
				};
				string text2 = string.Format(format2, array2);
				TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text2);
			}
			GetStockPool().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining);
			// Lead time decides the timeout. Infinity schedules none. A positive value schedules
			// it that many hours ahead, for example at 7 when the clock reads 5 and the lead is 2.
			// Zero or less fires it now.
			double num = GetStockPool().GetBackorderLeadTime(this);
			if (double.IsPositiveInfinity(num))
			{
				return;
			}
			if (num > double.Epsilon)
			{
				backorderTimeoutEvent.SetPriority(modelRun.Clock().CurrentHours() + num);
				modelRun.Clock().Schedule(backorderTimeoutEvent);
			}
			else
			{
				modelRun.Clock().ScheduleNormalNow(backorderTimeoutEvent);
			}
		}
	}

	public double QuantityBackordered
	{
		get
		{
			return quantityBackordered;
		}
		set
		{
			quantityBackordered = value;
		}
	}

	public AllocationTracker ProjectedStockAllocation => projectedStockAllocation;

	// IMaterialRequirement names the same values as its callers see them: the requiring token
	// and its object, the material and the site that stocks it, the BOM group and BOM, the
	// component id (name) and lot id (description), and the projected stock allocation.
	TokenRunSpace2 IMaterialRequirement.Requirement => TokenRunSpace;

	ObjectRunSpace IMaterialRequirement.RequirementRunSpace => OwnerObjectRunSpace;

	InventoryRunSpace IMaterialRequirement.MaterialRunSpace => ReservingObject;

	FixedObjectRunSpace IMaterialRequirement.SiteObjectRunSpace => ParentObject;

	BillOfMaterialsGroupRunSpace IMaterialRequirement.BillOfMaterialsGroupRunSpace => ComponentSpec;

	BillOfMaterialsRunSpace IMaterialRequirement.BillOfMaterialsRunSpace => LotSpec;

	string IMaterialRequirement.RequirementName => ComponentID;

	string IMaterialRequirement.RequirementDescription => LotID;

	BomGroupQuantityRange IMaterialRequirement.AlternativeBOM => Constraint;

	ComponentQuantityRange IMaterialRequirement.BOMComponent => LotSelector;

	AllocationTracker IMaterialRequirement.StockAvailability => ProjectedStockAllocation;

	public bool? StockAvailabilityCheckResult
	{
		get
		{
			return stockAvailabilityCheckResult;
		}
		set
		{
			stockAvailabilityCheckResult = value;
		}
	}

	public bool CanComplete
	{
		get
		{
			return canComplete;
		}
		set
		{
			canComplete = value;
		}
	}

	public bool IsCompleted
	{
		get
		{
			return isCompleted;
		}
		private set
		{
			if (value == isCompleted)
			{
				return;
			}
			isCompleted = value;
			// On completion the pending transfer loses this constraint, the open constraint record
			// is ended and cleared, and Completed is raised.
			if (isCompleted)
			{
				TokenRunSpace.GetPendingTransfer()?.RemoveConstraint();
				modelRun.EndConstraintRecord(constraintRecord);
				constraintRecord = null;
				Completed?.Invoke(this, EventArgs.Empty);
			}
			if (!isCompleted)
			{
				TokenRunSpace.GetPendingTransfer()?.AddConstraint();
				if (modelRun.IsConstraintLogEnabled())
				{
					// The description joins the BOM group path, BOM path and component id with
					// "/", then adds the material path, "." plus the lot and "@" plus the site
					// path, skipping empty parts. Example: parts A, none, c, M, L, P give
					// "A/c/M.L@P".
					string description = (ComponentSpec == null ? string.Empty : ComponentSpec.GetDisplayPath() + "/")
						+ (LotSpec == null ? string.Empty : LotSpec.GetDisplayPath() + "/")
						+ (string.IsNullOrWhiteSpace(ComponentID) ? string.Empty : ComponentID + "/")
						+ (ReservingObject?.GetDisplayPath() ?? string.Empty)
						+ (string.IsNullOrWhiteSpace(LotID) ? string.Empty : "." + LotID)
						+ (ParentObject == null ? string.Empty : "@" + ((ElementRunSpace)ParentObject).GetDisplayPath());
					constraintRecord = modelRun.CreateConstraintRecord(OwnerObjectRunSpace, TokenRunSpace.GetPendingTransfer()?.InstanceId ?? 0, "Material Availability", ReservingObject?.HierarchicalName ?? string.Empty, description, ReservingObject?.GetDescriptionOrName() ?? string.Empty);
				}
			}
		}
	}

	public int RepeatGroupRowIndex
	{
		get
		{
			return repeatGroupRowIndex;
		}
		private set
		{
			repeatGroupRowIndex = value;
		}
	}

	public int ListIndex
	{
		get
		{
			return listIndex;
		}
		set
		{
			listIndex = value;
		}
	}

	public event EventHandler<QuantityEventArgs> QuantityAllocatedChanged;

	public event EventHandler Completed;

	public TokenStockAllocation(ModelRun run, AllocationBatch allocationBatch)
	{
		modelRun = run;
		batch = allocationBatch;
		// The projected allocation tracker is owned by this requirement and lives as long as the
		// instance.
		projectedStockAllocation = new AllocationTracker(this);
		constraintMinChangedHandler = OnConstraintMinChanged;
		constraintMaxChangedHandler = OnConstraintMaxChanged;
		lotSelectorMinChangedHandler = OnLotSelectorMinChanged;
		lotSelectorMaxChangedHandler = OnLotSelectorMaxChanged;
		backorderPolicyCheckEvent = run.Clock().Pool().Rent();
		backorderPolicyCheckEvent.SetActive(false);
		backorderPolicyCheckEvent.SetCallback(OnBackorderPolicyCheck);
		backorderTimeoutEvent = run.Clock().Pool().Rent();
		backorderTimeoutEvent.SetActive(false);
		backorderTimeoutEvent.SetCallback(OnBackorderTimeout);
	}

	public InventoryTracker GetStockPool()
	{
		return stockPool;
	}

	private void SetStockPool(InventoryTracker value)
	{
		stockPool = value;
	}

	public bool StockReservationExists()
	{
		// Needs the pool set by Initialize, because it counts reservations for stockKey in it.
		return GetStockPool().GetCountByItem(stockKey) > 0;
	}

	internal void Initialize(InventoryTracker inventoryData, BomGroupQuantityRange componentLocation, ComponentQuantityRange materialConsumer, string lotID, double quantity, bool enforceBackorderPolicy, ElementPropertyInstance backorderPolicy, StepSequence backorderPolicyAlias, int repeatGroupRowIndex)
	{
		// The pool and both ranges must be set before stockKey is built, because ComponentSpec,
		// LotSpec and ComponentID are read from them.
		SetStockPool(inventoryData);
		Constraint = componentLocation;
		LotSelector = materialConsumer;
		LotID = lotID;
		Quantity = quantity;
		// Writing the field directly resets the amount without raising QuantityAllocatedChanged.
		quantityAllocated = 0.0;
		quantityRemainingMultiplier = 1.0;
		QuantityBackordered = 0.0;
		this.enforceBackorderPolicy = enforceBackorderPolicy;
		this.backorderPolicy = backorderPolicy;
		this.backorderPolicyAlias = backorderPolicyAlias;
		RepeatGroupRowIndex = repeatGroupRowIndex;
		// Turning incomplete adds the constraint to the pending transfer and, when logging is on,
		// opens a constraint record.
		IsCompleted = false;
		NotifiedNewDemandOrder = false;
		CheckedAllowBackorderPolicy = false;
		stockKey = new ReservationKey(OwnerObjectRunSpace, GetStockPool(), ComponentSpec, LotSpec, ComponentID, LotID);
		// Demand is reported when a reservation exists or both ranges are valid (a missing range
		// counts as valid). It is not reported when a reservation exists and the run treats
		// reservation requests as demand. Example: no reservation and an invalid range means no
		// notification.
		if ((StockReservationExists() || ((Constraint?.IsValid(TokenRunSpace, OwnerObjectRunSpace) ?? true) && (LotSelector?.IsValid(TokenRunSpace, OwnerObjectRunSpace, LotID, ComponentSpec) ?? true))) && (!StockReservationExists() || !modelRun.TreatStockConstraintReservationRequestsAsDemand()))
		{
			GetStockPool().NotifyNewDemandOrder(this);
		}
	}

	/// <summary>
	/// Queues this requirement once. A later call while queueEntry is set only traces.
	/// </summary>
	internal void RegisterQueueEntry()
	{
		if (!IsCompleted)
		{
			if (TokenRunSpace.TraceFlag)
			{
				string format = ResourceStrings.StockConsumptionRequirementWaiting();
				object[] array = new object[8]
				{
					OwnerObjectRunSpace.HierarchicalName,
					QuantityRemaining,
					ReservingObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(LotID) ? "<unspecified>" : LotID,
					ParentObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(ComponentID) ? "<unspecified>" : ComponentID,
					LotSpec?.HierarchicalName ?? "<none>",
					ComponentSpec?.HierarchicalName ?? "<none>"
				};
				string text = string.Format(format, array);
				TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text);
			}
			if (queueEntry == null)
			{
				queueEntry = modelRun.stockAllocationPopulation.Acquire(this);
				GetStockPool().EnqueueOrder(queueEntry);
				// Unscheduling first leaves at most one pending policy check, which runs at the
				// current time.
				modelRun.Clock().Unschedule(backorderPolicyCheckEvent);
				modelRun.Clock().ScheduleNormalNow(backorderPolicyCheckEvent);
			}
		}
	}

	/// <summary>
	/// A completed requirement counts as available. Otherwise availability is decided once, by the
	/// repeat-group batch for this row when one exists.
	/// </summary>
	internal bool TryAllocate(AllowPartialAllocationType allowPartialAllocation)
	{
		if (IsCompleted)
		{
			return true;
		}
		if (!StockAvailabilityCheckResult.HasValue)
		{
			if (batch.GetGroupBatch(RepeatGroupRowIndex) is { } group)
			{
				group.TryAllocate(allowPartialAllocation);
			}
			else
			{
				// Projects the remaining quantity with no restriction. Example: remaining 6 with 4
				// projected gives true and CanComplete false; 6 projected makes CanComplete true.
				double num = ProjectedStockAllocation.Allocate(AllocationRestrictionType.Unrestricted, allowPartialAllocation, QuantityRemaining);
				StockAvailabilityCheckResult = num > 0.0;
				CanComplete = num == QuantityRemaining;
			}
		}
		return StockAvailabilityCheckResult == true;
	}

	/// <summary>
	/// Takes stock only after a positive availability check, and returns whether the requirement
	/// ended completed.
	/// </summary>
	internal bool ConsumeStock()
	{
		if (IsCompleted)
		{
			return false;
		}
		if (StockAvailabilityCheckResult == true)
		{
			double num = GetStockPool().GetAvailableQuantity(TokenRunSpace, stockKey);
			// An available amount within tolerance of the remaining quantity is treated as exactly
			// equal, so the comparison of allocated to remaining is not thrown off by rounding.
			if (DoubleExtensions.IsApproximatelyEqual(num, QuantityRemaining, 1E-09, 1E-12))
			{
				num = QuantityRemaining;
			}
			double num2 = ProjectedStockAllocation.GetAllocated();
			// Consumes no more than is both projected and actually available. Example: 5 projected
			// and 3 available consumes 3 and raises a warning that shows both numbers.
			double num3 = Math.Min(num2, num);
			if (num3 != num2)
			{
				TokenRunSpace2 tokenRunSpace = TokenRunSpace;
				ObjectRunSpace parentRunSpace = TokenRunSpace.ParentRunSpace;
				RuntimeWarning warning = new RuntimeWarning("StockConsumptionRequirement_ProjectedStockAllocationNotAvailable");
				TokenRunSpace2 tokenRunSpace2 = TokenRunSpace;
				string heading = ResourceStrings.Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Heading;
				string format = ResourceStrings.Warning_StockConsumptionRequirement_ProjectedStockAllocationNotAvailable_Content;
				object[] array = new object[9]
				{
					OwnerObjectRunSpace.HierarchicalName,
					num2,
					ReservingObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(LotID) ? "<unspecified>" : LotID,
					ParentObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(ComponentID) ? "<unspecified>" : ComponentID,
					LotSpec?.HierarchicalName ?? "<none>",
					ComponentSpec?.HierarchicalName ?? "<none>",
					num3
				};
				tokenRunSpace.runtimeWarningHandler(parentRunSpace, warning, tokenRunSpace2, heading, string.Format(format, array), null);
			}
			// Completion follows CanComplete from the availability check and is set before the
			// stock is received.
			IsCompleted = CanComplete;
			if (num3 > 0.0)
			{
				QuantityAllocated = QuantityAllocated + num3;
				GetStockPool().ReceiveOrder(this, num3, enforceBackorderPolicy, backorderPolicyAlias, backorderPolicy?.GetNamedTargets(TokenRunSpace, TokenRunSpace.ParentRunSpace));
				if (IsCompleted && !CanComplete)
				{
					return true;
				}
			}
		}
		// When completed, the queue entry is dropped, unless the batch is already complete. With
		// no entry the pool's order queue is cleared. Backorder status is cleared and a notified
		// demand is resolved.
		if (IsCompleted)
		{
			if (queueEntry != null)
			{
				if (!batch.IsComplete())
				{
					GetStockPool().DequeueOrder(queueEntry);
				}
			}
			else
			{
				GetStockPool().ClearOrderQueue();
			}
			queueEntry = null;
			IsBackordered = false;
			if (NotifiedNewDemandOrder)
			{
				GetStockPool().ResolveOrder(this);
			}
			batch.IncrementFullyAllocated();
		}
		else
		{
			// Otherwise the requirement waits in the pool's queue until a later allocation
			// attempt.
			RegisterQueueEntry();
		}
		return IsCompleted;
	}

	/// <summary>
	/// A cancelled batch retries every member with partial allocation disallowed; otherwise the
	/// batch checks are reset and this requirement tries with conditional partial allocation.
	/// </summary>
	internal bool TryAllocateStock()
	{
		if (IsCompleted)
		{
			return false;
		}
		if (batch.IsCancelled())
		{
			return batch.TryAllocateAll(AllowPartialAllocationType.Never);
		}
		batch.ResetChecks();
		return TryAllocate(AllowPartialAllocationType.Conditional);
	}

	internal void ClearInventoryHold()
	{
		// Commits the batch with false as its argument.
		batch.Commit(false);
	}

	/// <summary>
	/// Ends the requirement without further allocation; it does nothing if it is already completed.
	/// </summary>
	internal void Complete(bool cancelOrder = false)
	{
		if (IsCompleted)
		{
			return;
		}
		if (TokenRunSpace.TraceFlag)
		{
			string format = ResourceStrings.StockConsumptionRequirementCancelling();
			object[] array = new object[8]
			{
				OwnerObjectRunSpace.HierarchicalName,
				QuantityRemaining,
				ReservingObject?.HierarchicalName ?? "<none>",
				string.IsNullOrEmpty(LotID) ? "<unspecified>" : LotID,
				ParentObject?.HierarchicalName ?? "<none>",
				string.IsNullOrEmpty(ComponentID) ? "<unspecified>" : ComponentID,
				LotSpec?.HierarchicalName ?? "<none>",
				ComponentSpec?.HierarchicalName ?? "<none>"
			};
			string text = string.Format(format, array);
			TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text);
		}
		// Completion comes first, so Completed fires and the constraint record closes before the
		// queue and the backorder are handled.
		IsCompleted = true;
		if (queueEntry != null)
		{
			// The entry stays in the queue while the parent run space is reporting statistics.
			if (!batch.GetParentRunSpace().IsReportingStatistics())
			{
				GetStockPool().DequeueOrder(queueEntry);
			}
		}
		else
		{
			GetStockPool().ClearOrderQueue();
		}
		queueEntry = null;
		// Only notified demand has pool state to settle. cancelOrder cancels its allocation;
		// otherwise the pool processes it as a backorder.
		if (NotifiedNewDemandOrder)
		{
			IsBackordered = false;
			if (cancelOrder)
			{
				GetStockPool().CancelOrderAllocation(this);
			}
			else
			{
				GetStockPool().ProcessBackorder(this);
			}
		}
		// The batch counts this as fully allocated when any quantity was allocated, and as
		// partially allocated when none was.
		if (QuantityAllocated > 0.0)
		{
			batch.IncrementFullyAllocated();
		}
		else
		{
			batch.IncrementPartiallyAllocated();
		}
	}

	internal void CompleteWithPolicy()
	{
		// The order is cancelled unless the backorder policy was checked and allowed.
		Complete(!CheckedAllowBackorderPolicy);
	}

	internal void Reset()
	{
		// Fields are written directly, which bypasses their setters, so Reset records no backorder
		// change, ends no constraint record and raises no event. The range setters still run,
		// which unsubscribes the handlers.
		SetStockPool(null);
		Constraint = null;
		LotSelector = null;
		stockKey = default(ReservationKey);
		constraintRecord = null;
		enforceBackorderPolicy = false;
		backorderPolicy = null;
		backorderPolicyAlias = null;
		queueEntry = null;
		quantityAllocated = 0.0;
		quantityRemainingMultiplier = 1.0;
		isBackordered = false;
		isCompleted = true;
		// Both rented events are unscheduled, so neither callback can fire on an unbound instance.
		modelRun.Clock().Unschedule(backorderPolicyCheckEvent);
		modelRun.Clock().Unschedule(backorderTimeoutEvent);
	}

	/// <summary>
	/// A lower minimum may make the requirement valid again, so demand is rechecked.
	/// </summary>
	private void OnConstraintMinChanged(object sender, EventArgs e)
	{
		if (!IsCompleted)
		{
			CheckDemand();
		}
	}

	/// <summary>
	/// A changed maximum clears backorder status, which withdraws the remaining quantity from the
	/// pool.
	/// </summary>
	private void OnConstraintMaxChanged(object sender, EventArgs e)
	{
		if (!IsCompleted)
		{
			IsBackordered = false;
		}
	}

	private void OnLotSelectorMinChanged(object sender, EventArgs e)
	{
		if (!IsCompleted)
		{
			CheckDemand();
		}
	}

	private void OnLotSelectorMaxChanged(object sender, EventArgs e)
	{
		if (!IsCompleted)
		{
			IsBackordered = false;
		}
	}

	/// <summary>
	/// If the pool rejects the backorder policy, the requirement is cancelled. Otherwise it becomes
	/// backordered exactly when demand was already notified.
	/// </summary>
	private void OnBackorderPolicyCheck(CalendarEvent calendarEvent)
	{
		if (!IsCompleted)
		{
			if (!GetStockPool().EvaluateBackorderPolicy(this))
			{
				Complete(true);
			}
			else
			{
				IsBackordered = NotifiedNewDemandOrder;
			}
		}
	}

	/// <summary>
	/// Uses the same validity test as Initialize. The NotifiedNewDemandOrder flag stops the pool
	/// from being notified twice.
	/// </summary>
	private void CheckDemand()
	{
		if (StockReservationExists() || ((Constraint?.IsValid(TokenRunSpace, OwnerObjectRunSpace) ?? true) && (LotSelector?.IsValid(TokenRunSpace, OwnerObjectRunSpace, LotID, ComponentSpec) ?? true)))
		{
			if (!NotifiedNewDemandOrder && (!StockReservationExists() || !modelRun.TreatStockConstraintReservationRequestsAsDemand()))
			{
				GetStockPool().NotifyNewDemandOrder(this);
			}
			// Once the policy has been checked as allowing backorders, the requirement is
			// backordered and the pool is asked to process its orders.
			if (CheckedAllowBackorderPolicy && !IsBackordered)
			{
				IsBackordered = true;
				GetStockPool().ScheduleProcessOrders();
			}
		}
	}

	/// <summary>
	/// When the maximum wait expires while still incomplete, the queue entry is removed from its
	/// parent queue state, passing true.
	/// </summary>
	private void OnBackorderTimeout(CalendarEvent calendarEvent)
	{
		if (!IsCompleted)
		{
			if (TokenRunSpace.TraceFlag)
			{
				string format = ResourceStrings.StockConsumptionRequirementBackorderMaxWaitTimeExpired();
				object[] array = new object[8]
				{
					OwnerObjectRunSpace.HierarchicalName,
					QuantityRemaining,
					ReservingObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(LotID) ? "<unspecified>" : LotID,
					ParentObject?.HierarchicalName ?? "<none>",
					string.IsNullOrEmpty(ComponentID) ? "<unspecified>" : ComponentID,
					LotSpec?.HierarchicalName ?? "<none>",
					ComponentSpec?.HierarchicalName ?? "<none>"
				};
				string text = string.Format(format, array);
				TokenRunSpace.traceMethod(TokenRunSpace, ScopeKind.Scope0, text);
			}
			queueEntry?.RemoveFromParentQueueState(true);
		}
	}
}
