/*
 * Tracks the stock of one material, either at one site object or as a material-level total, and
 * drives the allocation and replenishment work built on it. It keeps on-hand stock overall and per
 * lot, reserved quantities per owner, lot and reservation key, backorders, pending replenishment
 * orders and costs, together with time-weighted statistics, order tallies and stock-out figures. A
 * tracker whose element differs from its MaterialSpace repeats many of its changes on
 * MaterialSpace.InventoryLogic, so the material-level tracker accumulates the totals of its sites.
 * Waiting orders sit in a ranked queue served by a pooled calendar event, and replenishment checks
 * run through a second event, started either continuously after changes or by a review timer. The
 * expected order of calls is construction, then Configure, then Initialize for the statistics
 * baseline, with ClearState returning the tracker to empty.
 */
using System;
using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Bindings;
using Buffers;
using Calendars;
using Constraints;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using PeriodicStatistics;
using Properties;
using Properties2;
using Recording;
using Routing;
using Scheduling;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using Storage;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;
using PooledRunSpace = DataTable2.PooledRunSpace;

namespace Allocation
{
	/// <summary>
	/// Nearly every mutator below tests element != MaterialSpace &amp;&amp; MaterialSpace != null
	/// and, when that holds, repeats the same change on the material-level tracker. A change made
	/// on a site tracker therefore reaches two trackers, while a material-level tracker, or one
	/// with no material, keeps the change to itself.
	/// </summary>
	internal sealed class InventoryTracker
	{
		/// <summary>
		/// Set by Configure and cleared by ClearState. When this is a different object from
		/// element, it is the forwarding target for the material-level totals, and it supplies the
		/// material name used in traces and logs.
		/// </summary>
		public InventoryRunSpace MaterialSpace
		{
			get
			{
				return materialSpace;
			} private set
			{
				materialSpace = value;
			}
		}

		/// <summary>
		/// The site object passed to Configure. It is the object handed to the pooled contexts in
		/// which the condition, cost, balk and lead-time expressions are evaluated, and it names
		/// the site in traces.
		/// </summary>
		public FixedObjectRunSpace ObjectSpace
		{
			get
			{
				return objectSpace;
			} private set
			{
				objectSpace = value;
			}
		}

		private InventoryRunSpace materialSpace;

		private FixedObjectRunSpace objectSpace;

		/// <summary>
		/// May hold positive or negative infinity, because ApplyQuantityChange stores an infinite
		/// change outright instead of adding it.
		/// </summary>
		private double onHandQuantity;

		public double OnHandQuantity()
		{
			return onHandQuantity;
		}

		private void SetOnHandQuantity(double value)
		{
			onHandQuantity = value;
		}

		/// <summary>
		/// Returns the time-weighted average since statisticsStartTime. For example, 10 units held
		/// from hour 0 to hour 2 and then 4 units until hour 5 give an integral of 20 + 12 = 32,
		/// and 32 / 5 = 6.4. When no time has passed yet, the current on-hand quantity is returned,
		/// which avoids dividing by zero.
		/// </summary>
		public double AverageOnHandQuantity()
		{
			double elapsed = calendar.CurrentHours() - statisticsStartTime;
			if (elapsed <= 0.0)
				return OnHandQuantity();
			return ComputeOnHandIntegral() / elapsed;
		}

		private double maximumOnHandQuantity;

		public double MaximumOnHandQuantity()
		{
			return maximumOnHandQuantity;
		}

		private void SetMaximumOnHandQuantity(double value)
		{
			maximumOnHandQuantity = value;
		}

		private double minimumOnHandQuantity;

		public double MinimumOnHandQuantity()
		{
			return minimumOnHandQuantity;
		}

		private void SetMinimumOnHandQuantity(double value)
		{
			minimumOnHandQuantity = value;
		}

		/// <summary>
		/// Stores on-hand stock per lot id. An entry is created on the first change for a lot and
		/// is removed only by ClearState, so a lot that has been drawn down keeps a zero entry.
		/// </summary>
		private readonly Dictionary<string, double> quantityByLot = new Dictionary<string, double>();

		/// <summary>
		/// For a lot that has never been seen, TryGetValue leaves quantity at its default, so the
		/// method returns 0.
		/// </summary>
		public double GetQuantityByLot(string lotID)
		{
			double quantity;
			quantityByLot.TryGetValue(lotID, out quantity);
			return quantity;
		}

		/// <summary>
		/// This is the single path through which on-hand stock changes: it updates the totals,
		/// per-lot stock, extremes, statistics, logs, net stock and scheduling, and then forwards
		/// the change to the material tracker. A positive quantity adds stock and a negative one
		/// removes it. When suppressNotifications is set, the receipt is not counted,
		/// NetStockChanged is not raised, and neither order processing nor replenishment is
		/// scheduled.
		/// </summary>
		internal void ApplyQuantityChange(TokenRunSpace2 tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, double quantity, string lotID, string ownerName, string ownerDisplayName, int taskId, string bomGroupName, string bomName, string componentID, bool immediatelyTryAllocate, bool suppressNotifications = false)
		{
			quantity = DoubleExtensions.SnapToZero(quantity, 1e-08);
			// The integral is brought up to date before the level changes, so the interval that is
			// ending is weighted by the old quantity. The matching timestamp is written further
			// down, once the new level is in place.
			onHandIntegral = ComputeOnHandIntegral();
			// An infinite change is stored outright instead of being added, so that a +infinity
			// following a -infinity gives -infinity rather than the NaN that infinite addition
			// would produce.
			if (double.IsPositiveInfinity(quantity))
				SetOnHandQuantity(double.PositiveInfinity);
			else if (double.IsNegativeInfinity(quantity))
				SetOnHandQuantity(double.NegativeInfinity);
			else
				SetOnHandQuantity(DoubleExtensions.SnapToZero(OnHandQuantity() + quantity, 1e-08));
			double existingQuantity;
			// Lots are handled in the same way as the total. A lot seen for the first time stores
			// the raw change, so withdrawing 5 from an unknown lot records -5 for it.
			if (quantityByLot.TryGetValue(lotID, out existingQuantity))
			{
				if (double.IsPositiveInfinity(quantity))
					quantityByLot[lotID] = double.PositiveInfinity;
				else if (double.IsNegativeInfinity(quantity))
					quantityByLot[lotID] = double.NegativeInfinity;
				else quantityByLot[lotID] = DoubleExtensions.SnapToZero(existingQuantity + quantity, 1e-08);
			}
			else
				quantityByLot.Add(lotID, quantity);
			// The maximum and minimum are compared against the values seeded by Initialize, so
			// they describe the extremes since the last Initialize call.
			if (MaximumOnHandQuantity() < OnHandQuantity())
				SetMaximumOnHandQuantity(OnHandQuantity());
			if (MinimumOnHandQuantity() > OnHandQuantity())
				SetMinimumOnHandQuantity(OnHandQuantity());
			// A zero change takes the received branch and adds nothing. A suppressed receipt adds
			// 0 to TotalReceived, while a withdrawal always adds its magnitude, for example -3
			// adds 3 to TotalWithdrawn.
			if (quantity >= 0.0)
				SetTotalReceived(TotalReceived() + (suppressNotifications ? 0.0 : quantity));
			else
				SetTotalWithdrawn(TotalWithdrawn() + -1.0 * quantity);
			onHandIntegralTime = calendar.CurrentHours();
			// InventoryPosition is built from on-hand stock, so the cached value must be dropped
			// after every change to it.
			cachedInventoryPosition = null;
			if (logInventoryChanges && MaterialSpace != null)
				element.GetRunContext().RecordMaterialUsage(calendar.CurrentTime(), tokenRunSpace, ownerObjectRunSpace, MaterialSpace, ObjectSpace, element, lotID, ownerName, ownerDisplayName, taskId, bomGroupName, bomName, componentID, quantity, OnHandQuantity(), GetQuantityByLot(lotID));
			// On the suppressed path, netStockLevel is written directly instead of through
			// SetNetStockLevel, which skips the NetStockChanged event.
			if (suppressNotifications)
			{
				// By this point OnHandQuantity already holds the new value. If the subscription
				// registered in the constructor fires on this SetValue, its comparison finds the
				// two values equal and does not apply the change a second time.
				onHandState.SetValue(OnHandQuantity());
				netStockLevel = OnHandQuantity() - TotalRequested();
			}
			else
			{
				onHandState.SetValue(OnHandQuantity());
				SetNetStockLevel(OnHandQuantity() - TotalRequested());
				// A receipt schedules one urgent queue pass. When immediate allocation is
				// requested, ProcessOrders is instead called directly at the end of this method,
				// after the material tracker has been updated.
				if (quantity > 0.0 && !immediatelyTryAllocate)
					ScheduleProcessOrders();
				// Under continuous review, only withdrawals request a replenishment check here.
				// Receipts cannot lower the position.
				if (quantity < 0.0 && reviewPeriod == InventoryReviewPeriod.Continuous)
					ScheduleReplenishmentCheck();
			}
			// A zero change cannot move stock across the zero line, so the stock-out tracker is
			// sampled only for non-zero changes.
			if (quantity != 0.0)
				stockOutTracker.RecordSample();
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.ApplyQuantityChange(tokenRunSpace, ownerObjectRunSpace, quantity, lotID, ownerName, ownerDisplayName, taskId, bomGroupName, bomName, componentID, immediatelyTryAllocate, suppressNotifications);
			// Allocation runs only after the material-level tracker has also received the stock,
			// so the material totals are up to date when queued orders are served.
			if (quantity > 0.0 & immediatelyTryAllocate)
				ProcessOrders();
		}

		/// <summary>
		/// Fills an order from stock, in this order: matching reservations are consumed, cost is
		/// accrued, any new shortfall is recorded as a backorder, the quantity is withdrawn through
		/// ApplyQuantityChange, the filled-cost tally is updated, and optionally a token is spawned
		/// in receivedProcess. The withdrawal passes immediatelyTryAllocate as false.
		/// </summary>
		internal void ReceiveOrder(TokenStockAllocation order, double quantity, bool accrueCost, StepSequence receivedProcess, NamedTarget[] assignments)
		{
			// Reservations for the order's key are consumed first, in list order, up to the
			// quantity filled. This lowers the reserved totals before on-hand stock is reduced.
			ConsumeReservedStock(order.TokenRunSpace, order.StockKey, quantity);
			if (element.TraceFlag && (order.TokenRunSpace?.TraceFlag ?? true))
				element.traceMethod(order.TokenRunSpace, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataConsumingStock(), order.OwnerObjectRunSpace.HierarchicalName, quantity, MaterialSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(order.LotID) ? order.LotID : "<unspecified>", ObjectSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(order.ComponentID) ? order.ComponentID : "<unspecified>", order.LotSpec?.HierarchicalName ?? "<none>", order.ComponentSpec?.HierarchicalName ?? "<none>"));
			if (accrueCost)
			{
				// The cost is the quantity times the unit value returned by
				// EvaluateQualifiedSpikeDemand, so 3 units at 2.5 accrue 7.5. That amount is added
				// to the owner's cost with the rate left unchanged.
				double cost = quantity * EvaluateQualifiedSpikeDemand(order.TokenRunSpace, order.OwnerObjectRunSpace);
				order.OwnerObjectRunSpace.Cost.SetCostAndRate(order.OwnerObjectRunSpace.Cost.GetCost() + cost, order.OwnerObjectRunSpace.Cost.GetCostRate());
				// Each ancestor cost center reached by MoveToParent receives the same cost, with a
				// rate change of 0.
				using (CostCenterEnumerator costCenters = CostCenterExtensions.EnumerateAncestors(order.OwnerObjectRunSpace).CreateEnumerator())
				{
					while (costCenters.MoveToParent())
						costCenters.GetCurrentCostCenter().UpdateCostStateAndRate(cost, 0.0);
				}
				// AddCost adds the cost to this tracker's TotalCost and repeats it on the material
				// tracker.
				AddCost(cost);
			}
			// Only the part not yet recorded is added as a backorder. With 8 remaining and 5
			// already backordered, 3 more are recorded. With 2 remaining and 5 backordered, -3 is
			// recorded, which lowers the backorder total.
			if (order.IsBackordered && !DoubleExtensions.IsApproximatelyEqual(order.QuantityRemaining, order.QuantityBackordered, 1E-09, 1E-12))
				RecordBackorder(order, order.OwnerObjectRunSpace, order.QuantityRemaining - order.QuantityBackordered);
			TravelingEntity entity = order.OwnerObjectRunSpace as TravelingEntity;
			TokenRunSpace2 token = order.TokenRunSpace;
			ObjectRunSpace ownerObject = order.OwnerObjectRunSpace;
			// The filled quantity leaves stock, so it is applied as a negative change.
			double change = -quantity;
			string lotID = order.LotID;
			// Owner names are logged only for TravelingEntity owners. Other owners are logged with
			// empty strings, because the logging path receives the names through the ??
			// string.Empty fallbacks.
			string ownerName = entity != null ? entity.HierarchicalName : null;
			if (ownerName == null) ownerName = string.Empty;
			string ownerDisplayName = entity != null ? ((ElementRunSpace) entity).GetDisplayPath() : null;
			if (ownerDisplayName == null) ownerDisplayName = string.Empty;
			// When the token has no pending transfer, taskId is null, and GetValueOrDefault turns
			// it into 0.
			int? taskId = order.TokenRunSpace?.GetPendingTransfer()?.InstanceId;
			ApplyQuantityChange(token, ownerObject, change, lotID, ownerName, ownerDisplayName, taskId.GetValueOrDefault(), order.ComponentSpec?.HierarchicalName ?? string.Empty, order.LotSpec?.HierarchicalName ?? string.Empty, order.ComponentID, false);
			// The filled-cost tally only counts orders that were first announced through
			// NotifyNewDemandOrder.
			if (order.NotifiedNewDemandOrder)
				RecordFilledCost(order, quantity);
			if (receivedProcess != null)
			{
				// The spawned token carries a pooled lot allocation for the filled quantity and
				// lot. It is parented to ParentOverride when that is set, and otherwise to the
				// element's parent run space.
				LotAllocation allocation = modelRun.GetLotAllocationPool().Rent(MaterialSpace, MaterialSpace?.FindRunSpace(ObjectSpace), order.TokenRunSpace?.Allocation?.GetMaterials(), quantity, order.LotID);
				TokenRunSpace2 newToken = receivedProcess.SpawnToken(null, null, order.OwnerObjectRunSpace, element.ParentOverride ?? element.ParentRunSpace, order.TokenRunSpace?.GetPendingTransfer(), allocation, order.TokenRunSpace?.tableRowReferences);
				if (assignments != null)
					receivedProcess.AssignAttributes(newToken, assignments);
				receivedProcess.ProcessToken(newToken);
			}
		}

		public double TotalWithdrawn()
		{
			return totalWithdrawn;
		}

		private void SetTotalWithdrawn(double value)
		{
			totalWithdrawn = value;
		}

		/// <summary>
		/// Adds produced stock, either at once or after delay hours, and optionally starts
		/// producedProcess. A delayed receipt is stored as a ProduceStockEvent record until its
		/// calendar event fires.
		/// </summary>
		internal void ApplyMovement(TokenRunSpace2 token, ObjectRunSpace ownerObjectRunSpace, BillOfMaterialsGroupRunSpace bomGroup, BillOfMaterialsRunSpace bom, string componentID, string lotID, double quantity, double delay, bool recordAsOrderReceived, StepSequence producedProcess, NamedTarget[] assignments, bool immediatelyTryAllocate)
		{
			bool trace = element.TraceFlag && (token != null ? token.TraceFlag : true);
			// A positive delay defers the receipt. A delay of zero or less applies the stock in
			// the else branch below.
			if (delay > 0.0)
			{
				if (trace)
				{
					element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataSchedulingProduceStock(), ((ElementRunSpace) ownerObjectRunSpace).GetDisplayPath(), modelRun.ScaleToDisplayUnits(calendar.CurrentHours() + delay, UnitType.Time), modelRun.GetDisplayUnitName(UnitType.Time), quantity, MaterialSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(lotID) ? lotID : "<unspecified>", ObjectSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(componentID) ? componentID : "<unspecified>", bom?.HierarchicalName ?? "<none>", bomGroup?.HierarchicalName ?? "<none>"));
				}
				// The event is rented from the run's event pool. ClearState unschedules any
				// produce events that are still pending and returns them to that pool.
				CalendarEvent produceEvent = modelRun.GetEventPool().Rent();
				produceEvent.SetCallback(produceStockHandler);
				// Because delay is already above zero, only a delay equal to Double.Epsilon, the
				// smallest positive double, takes the urgent-now branch. Any other delay is
				// scheduled at the current time plus the delay.
				if (delay > Double.Epsilon)
				{
					produceEvent.SetPriority(calendar.CurrentHours() + delay);
					calendar.Schedule(produceEvent);
				}
				else
					calendar.ScheduleUrgentNow(produceEvent);
				int? taskId = token?.GetPendingTransfer()?.InstanceId;
				// The record keeps everything ApplyQuantityChange will need later. OwnerWasEntity
				// decides whether OnProduceStockEvent logs the stored names or empty strings.
				produceStockEvents.Add(new ProduceStockEvent(produceEvent, quantity, bomGroup?.HierarchicalName ?? string.Empty, bom?.HierarchicalName ?? string.Empty, componentID, lotID, ownerObjectRunSpace is TravelingEntity, ownerObjectRunSpace.HierarchicalName, ((ElementRunSpace) ownerObjectRunSpace).GetDisplayPath(), taskId.GetValueOrDefault(), recordAsOrderReceived, immediatelyTryAllocate));
			}
			else
			{
				if (trace)
					element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataProducingStock(), ownerObjectRunSpace.HierarchicalName, quantity, MaterialSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(lotID) ? lotID : "<unspecified>", ObjectSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(componentID) ? componentID : "<unspecified>", bom?.HierarchicalName ?? "<none>", bomGroup?.HierarchicalName ?? "<none>"));
				// Stock received against an order reduces the pending amount by at most what is
				// pending. With 10 pending, producing 4 adjusts by -4; with 3 pending, it adjusts
				// by -3. fromReceipt keeps this reduction from starting a replenishment check.
				if (PendingOrderQuantity() > 0.0 & recordAsOrderReceived)
					AdjustPendingOrders(-1.0 * Math.Min(PendingOrderQuantity(), quantity), true);
				TravelingEntity entity = ownerObjectRunSpace as TravelingEntity;
				int? taskId = token?.GetPendingTransfer()?.InstanceId;
				ApplyQuantityChange(token, ownerObjectRunSpace, quantity, lotID, entity?.HierarchicalName ?? string.Empty, (entity != null ? ((ElementRunSpace) entity).GetDisplayPath() : null) ?? string.Empty, taskId.GetValueOrDefault(), bomGroup?.HierarchicalName ?? string.Empty, bom?.HierarchicalName ?? string.Empty, componentID, immediatelyTryAllocate, false);
			}
			// This block runs whether or not the stock was delayed, so with a positive delay the
			// token is spawned before the stock reaches on-hand.
			if (producedProcess != null)
			{
				LotAllocation allocation = modelRun.GetLotAllocationPool().Rent(MaterialSpace, token?.Allocation?.GetGroup(), MaterialSpace?.FindRunSpace(ObjectSpace), quantity, lotID);
				TokenRunSpace2 newToken = producedProcess.SpawnToken(null, null, ownerObjectRunSpace, element.ParentOverride ?? element.ParentRunSpace, token?.GetPendingTransfer(), allocation, token != null ? token.tableRowReferences : null);
				if (assignments != null)
					producedProcess.AssignAttributes(newToken, assignments);
				producedProcess.ProcessToken(newToken);
			}
		}

		public double TotalReceived()
		{
			return totalReceived;
		}

		private void SetTotalReceived(double value)
		{
			totalReceived = value;
		}

		/// <summary>
		/// Returns the unit value used by ReceiveOrder for cost. When unitCostExpression is
		/// configured and enabled it is evaluated for the owner and site. Otherwise the material
		/// tracker is asked, and with no material tracker the result is 0.
		/// </summary>
		internal double EvaluateQualifiedSpikeDemand(TokenRunSpace2 tokenRunSpace, ObjectRunSpace ownerObject)
		{
			if (unitCostExpression != null && unitCostEnabled)
			{
				double cost;
				using (PooledRunSpace context = modelRun.GetTokenRunSpacePool().Acquire(ownerObject, ObjectSpace, element.ParentRunSpace, tokenRunSpace != null ? tokenRunSpace.tableRowReferences : null))
				{
					Expressions2.ExpressionValue value = unitCostExpression.Evaluate(context, element.ParentRunSpace, element);
					// A negative result is reported as a property error, but it is still returned
					// and used as the cost.
					if ((double)value < 0.0)
						ErrorReporter.ReportPropertyError(element, unitCostExpression, string.Format(ResourceStrings.ErrorNegativeCostParameterException(), value, unitCostExpression.GetHierarchicalName()));
					cost = (double)value;
				}
				return cost;
			}
			else
			{
				if (element != MaterialSpace && MaterialSpace != null)
					return MaterialSpace.InventoryLogic.EvaluateQualifiedSpikeDemand(tokenRunSpace, ownerObject);
				return 0.0;
			}
		}

		/// <summary>
		/// Adds the cost to this tracker's total and repeats it on the material tracker, so the
		/// material total is the sum across its sites.
		/// </summary>
		internal void AddCost(double cost)
		{
			SetTotalCost(TotalCost() + cost);
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.AddCost(cost);
		}

		private double totalCost;

		public double TotalCost()
		{
			return totalCost;
		}

		private void SetTotalCost(double value)
		{
			totalCost = value;
		}

		/// <summary>
		/// This is the sum of the quantities passed to ReceiveItem. NetStockLevel and
		/// InventoryPosition subtract it from on-hand stock.
		/// </summary>
		private double totalRequested;

		public double TotalRequested()
		{
			return totalRequested;
		}

		private void SetTotalRequested(double value)
		{
			totalRequested = value;
		}

		/// <summary>
		/// Stores, per owner object, the quantity accumulated by ReceiveItem.
		/// UpdateReservedBackorderOverlap compares it with that owner's backorders.
		/// </summary>
		private readonly Dictionary<ObjectRunSpace, double> requestedByOwner = new Dictionary<ObjectRunSpace, double>();

		public double GetQuantityByOwner(ObjectRunSpace ownerObject)
		{
			double quantity;
			requestedByOwner.TryGetValue(ownerObject, out quantity);
			return quantity;
		}

		private readonly Dictionary<string, double> requestedByLot = new Dictionary<string, double>();

		/// <summary>
		/// Reads requestedByLot, which ReceiveItem keys by lot id, so despite the method's name the
		/// argument is a lot id.
		/// </summary>
		public double GetQuantityByComponent(string lotID)
		{
			double quantity;
			requestedByLot.TryGetValue(lotID, out quantity);
			return quantity;
		}

		/// <summary>
		/// Unlike the dictionary lookups, this sums the live reservations in allocations. A
		/// reservation counts only when its source is the given owner and its material id matches
		/// lotID exactly under ordinal comparison.
		/// </summary>
		public double GetQuantityByOwnerAndLot(ObjectRunSpace ownerObject, string lotID)
		{
			double total = 0.0;
			foreach (StockReservation2 reservation in allocations)
			{
				if (reservation.GetSource() == ownerObject && string.Equals(reservation.GetMaterialId(), lotID, StringComparison.Ordinal))
					total += reservation.GetQuantity();
			}
			return total;
		}

		/// <summary>
		/// Stores the accumulated quantity per full reservation key. GetAvailableQuantity and
		/// ConstraintLedger.RecordUsage read it.
		/// </summary>
		private readonly Dictionary<ReservationKey, double> requestedByItem = new Dictionary<ReservationKey, double>();

		public double GetQuantityByItem(ReservationKey key)
		{
			double quantity;
			requestedByItem.TryGetValue(key, out quantity);
			return quantity;
		}

		private readonly Dictionary<ReservationKey, int> allocationCountByItem = new Dictionary<ReservationKey, int>();

		/// <summary>
		/// Registers a reservation here, counts it under its key, and forwards it to the material
		/// tracker. Only the tracker at the end of that chain increments the BOM group count, so
		/// each reservation is counted once in its group.
		/// </summary>
		internal void AddAllocation(StockReservation2 reservation)
		{
			allocations.Add(reservation);
			int count;
			if (allocationCountByItem.TryGetValue(reservation.GetAllocation(), out count))
				allocationCountByItem[reservation.GetAllocation()] = count + 1;
			else
				allocationCountByItem.Add(reservation.GetAllocation(), 1);
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.AddAllocation(reservation);
			else
				reservation.BillOfMaterials?.IncrementGroupCount(reservation);
		}

		/// <summary>
		/// List.Remove drops the first matching reservation. A key with no count entry reads as 0
		/// and is then stored as -1. Counts that reach 0 stay in the dictionary as zero entries.
		/// </summary>
		internal void RemoveAllocation(StockReservation2 reservation)
		{
			allocations.Remove(reservation);
			int count;
			allocationCountByItem.TryGetValue(reservation.GetAllocation(), out count);
			allocationCountByItem[reservation.GetAllocation()] = count - 1;
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.RemoveAllocation(reservation);
			else
				reservation.BillOfMaterials?.DecrementGroupCount(reservation);
		}

		internal int GetCountByItem(ReservationKey key)
		{
			int count;
			allocationCountByItem.TryGetValue(key, out count);
			return count;
		}

		/// <summary>
		/// Releases up to quantity from reservations matching key, in list order. Nothing happens
		/// for a quantity of zero or less.
		/// </summary>
		internal void ConsumeAllocations(TokenRunSpace2 token, ReservationKey key, double quantity)
		{
			if (quantity <= 0.0)
				return;
			if (element.TraceFlag)
			{
				if (token != null ? token.TraceFlag : true)
					element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataCancellingStockReservations(), key.GetOwnerObject().HierarchicalName, quantity, MaterialSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(key.GetLotId()) ? key.GetLotId() : "<unspecified>", ObjectSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(key.GetComponentId()) ? key.GetComponentId() : "<unspecified>", key.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>", key.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>"));
			}
			double released = 0.0;
			int index = 0;
			// The index is not advanced after a match. The loop moves past a matching reservation
			// only when the list shrinks at that index, or ends when released reaches quantity.
			while (index < allocations.Count && released < quantity)
			{
				if (allocations[index].GetAllocation().Equals(key))
				{
					released += allocations[index].ReleaseQuantity(quantity - released, token);
					// Snapping a near-equal total to exactly quantity ends the loop despite
					// floating-point residue, such as 0.1 + 0.2 compared with 0.3.
					if (DoubleExtensions.IsApproximatelyEqual(released, quantity, 1E-09, 1E-12))
						released = quantity;
				}
				else
					index++;
			}
		}

		/// <summary>
		/// Adds quantity to the reserved totals overall, per owner, per lot and per key. A negative
		/// quantity takes reservations away. The change is then reflected in net stock and the
		/// inventory position and repeated on the material tracker.
		/// </summary>
		internal void ReceiveItem(ReservationKey key, double quantity, bool notify = true)
		{
			quantity = DoubleExtensions.SnapToZero(quantity, 1e-08);
			// These values are captured before the change so that the rise in net stock and the
			// fall in position can be detected afterwards.
			double previousPosition = InventoryPosition();
			double previousNetStock = NetStockLevel();
			SetTotalRequested(DoubleExtensions.SnapToZero(TotalRequested() + quantity, 1e-08));
			double previousOwnerQuantity = 0.0;
			double existing;
			if (requestedByOwner.TryGetValue(key.GetOwnerObject(), out existing))
			{
				previousOwnerQuantity = existing;
				requestedByOwner[key.GetOwnerObject()] = DoubleExtensions.SnapToZero(existing + quantity, 1e-08);
			}
			else
				requestedByOwner.Add(key.GetOwnerObject(), quantity);
			double ownerBackordered;
			backorderedByOwner.TryGetValue(key.GetOwnerObject(), out ownerBackordered);
			// The owner's requested amount has just changed while its backorders have not, so the
			// owner's previous requested value and its current backorder are passed in.
			UpdateReservedBackorderOverlap(key.GetOwnerObject(), previousOwnerQuantity, ownerBackordered);
			if (requestedByLot.TryGetValue(key.GetLotId(), out existing))
			{
				requestedByLot[key.GetLotId()] = DoubleExtensions.SnapToZero(existing + quantity, 1e-08);
			}
			else
				requestedByLot.Add(key.GetLotId(), quantity);
			if (requestedByItem.TryGetValue(key, out existing))
			{
				requestedByItem[key] = DoubleExtensions.SnapToZero(existing + quantity, 1e-08);
			}
			else
				requestedByItem.Add(key, quantity);
			cachedInventoryPosition = null;
			// With notify set, the NetStockChanged event can fire, and a queue pass is scheduled
			// only when net stock rose. For example, with 10 on hand, lowering the requested total
			// from 6 to 4 raises net stock from 4 to 6.
			if (notify)
			{
				SetNetStockLevel(OnHandQuantity() - TotalRequested());
				if (NetStockLevel() > previousNetStock)
					ScheduleProcessOrders();
			}
			else
				netStockLevel = OnHandQuantity() - TotalRequested();
			// More reserved stock lowers the inventory position, which under continuous review
			// requests a check.
			if (reviewPeriod == InventoryReviewPeriod.Continuous && InventoryPosition() < previousPosition)
				ScheduleReplenishmentCheck();
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.ReceiveItem(key, quantity, notify);
		}

		/// <summary>
		/// The order of this list matters: ConsumeAllocations and ConsumeReservedStock serve
		/// matching reservations from the front. Callers see it only through allocationsView.
		/// </summary>
		private readonly List<StockReservation2> allocations = new List<StockReservation2>();

		public ReadOnlyListView<StockReservation2> Allocations()
		{
			return allocationsView;
		}

		/// <summary>
		/// This is on-hand stock minus TotalRequested. ApplyQuantityChange and ReceiveItem keep it
		/// up to date after every change to either value.
		/// </summary>
		public double NetStockLevel()
		{
			return netStockLevel;
		}

		/// <summary>
		/// The event is raised only when the new value differs beyond the 1E-09 relative and 1E-12
		/// absolute tolerances passed to IsApproximatelyEqual, and it carries both the old and the
		/// new value.
		/// </summary>
		private void SetNetStockLevel(double value)
		{
			double previous = netStockLevel;
			netStockLevel = value;
			if (!DoubleExtensions.IsApproximatelyEqual(netStockLevel, previous, 1E-09, 1E-12))
			{
				if (netStockChanged != null)
					netStockChanged(this, new ReservationEventArgs(previous, netStockLevel));
			}
		}

		/// <summary>
		/// Returns positive infinity when the allocation condition passes. Otherwise the lot's
		/// stock is shared out. With 10 on hand, 7 requested for the lot and 3 of that for this
		/// key, the result is 10 - (7 - 3) = 6. When the lot is over-requested, for example 12
		/// against 10 on hand, the key gets min(10, its own 3) = 3.
		/// </summary>
		public double GetAvailableQuantity(TokenRunSpace2 token, ReservationKey key)
		{
			if (CanAllocate(token, key.GetOwnerObject()))
				return double.PositiveInfinity;
			double onHandForLot = GetQuantityByLot(key.GetLotId());
			double requestedForLot = GetQuantityByComponent(key.GetLotId());
			double requestedForItem = GetQuantityByItem(key);
			if (requestedForLot < onHandForLot || DoubleExtensions.IsApproximatelyEqual(requestedForLot, onHandForLot, 1E-09, 1E-12))
				return onHandForLot - (requestedForLot - requestedForItem);
			return Math.Min(onHandForLot, requestedForItem);
		}

		private EventHandler<ReservationEventArgs> netStockChanged;

		/// <summary>
		/// Both accessors read the delegate, build the combined or reduced delegate, and swap it in
		/// with CompareExchange. If another thread changed the field in between, they retry, so
		/// concurrent subscriptions are not lost.
		/// </summary>
		public event EventHandler<ReservationEventArgs> NetStockChanged
		{
			add
			{
				EventHandler<ReservationEventArgs> current = netStockChanged, original;
				do
				{
					original = current;
					EventHandler<ReservationEventArgs> combined = (EventHandler<ReservationEventArgs>)Delegate.Combine(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref netStockChanged, combined, original);
				}
				while (current != original);
			}
			remove
			{
				EventHandler<ReservationEventArgs> current = netStockChanged, original;
				do
				{
					original = current;
					EventHandler<ReservationEventArgs> remaining = (EventHandler<ReservationEventArgs>)Delegate.Remove(original, value);
					current = System.Threading.Interlocked.CompareExchange(ref netStockChanged, remaining, original);
				}
				while (current != original);
			}
		}

		/// <summary>
		/// Reads only the enabled flag, not the condition's value, and falls back to the material
		/// tracker. ProcessOrders uses it to decide whether an empty stock may still be allocated.
		/// </summary>
		internal bool AllowsAllocation()
		{
			if (allocationConditionEnabled)
				return true;
			if (element != MaterialSpace && MaterialSpace != null)
				return MaterialSpace.InventoryLogic.AllowsAllocation();
			return false;
		}

		/// <summary>
		/// Passes when the allocation condition evaluates above 0 for the owner and site. When no
		/// condition is configured and enabled here, the material tracker decides, and with no
		/// material tracker the answer is false.
		/// </summary>
		internal bool CanAllocate(TokenRunSpace2 tokenRunSpace, ObjectRunSpace ownerObject)
		{
			if (allocationCondition != null && allocationConditionEnabled)
			{
				using (PooledRunSpace context = modelRun.GetTokenRunSpacePool().Acquire(ownerObject, ObjectSpace, element.ParentRunSpace, tokenRunSpace != null ? tokenRunSpace.tableRowReferences : null))
					return (double)allocationCondition.Evaluate(context, element.ParentRunSpace, element) > 0.0;
			}
			else
			{
				if (element != MaterialSpace && MaterialSpace != null)
					return MaterialSpace.InventoryLogic.CanAllocate(tokenRunSpace, ownerObject);

                return false;
			}
		}

		/// <summary>
		/// Unlike CanAllocate, this reads token.tableRowReferences without a null check, so the
		/// token must be non-null whenever a release condition is configured and enabled.
		/// </summary>
		internal bool CanRelease(TokenRunSpace2 token, ObjectRunSpace ownerObject)
		{
			if (releaseCondition != null && releaseConditionEnabled)
			{
				using (PooledRunSpace context = modelRun.GetTokenRunSpacePool().Acquire(ownerObject, ObjectSpace, element.ParentRunSpace, token.tableRowReferences))
					return (double)releaseCondition.Evaluate(context, element.ParentRunSpace, element) > 0.0;
			}
			else
			{
				if (element != MaterialSpace && MaterialSpace != null)
					return MaterialSpace.InventoryLogic.CanRelease(token, ownerObject);
				return false;
			}
		}

		private readonly QueueState<TokenStockAllocation> orderQueue;

		/// <summary>
		/// The entry is ranked by the current clock time, and a queue pass is scheduled so that the
		/// new order is tried.
		/// </summary>
		internal void EnqueueOrder(QueueEntry<TokenStockAllocation> entry)
		{
			orderQueue.InsertItemWithRank(entry, modelRun.Clock().CurrentHours());
			ScheduleProcessOrders();
		}

		internal void DequeueOrder(QueueEntry<TokenStockAllocation> entry)
		{
			orderQueue.RemoveItem(entry);
		}

		internal void ClearOrderQueue()
		{
			orderQueue.ClearStatistics();
		}

		/// <summary>
		/// Decides whether a requirement that cannot be filled may wait as a backorder, and marks
		/// the requirement as checked. Trace text is built only for the two buffer-stock policies,
		/// which are the only ones that trace. Any policy value not handled in the switch leaves
		/// the answer false.
		/// </summary>
		internal bool EvaluateBackorderPolicy(IMaterialRequirement requirement)
		{
			bool allowBackorder = false;
			TokenRunSpace2 token = requirement.Requirement;
			bool trace = element.TraceFlag;
			double quantityRemaining = requirement.QuantityRemaining;
			string ownerName = null;
			string materialName = null;
			string lotName = null;
			string siteName = null;
			string componentName = null;
			string bomName = null;
			string bomGroupName = null;
			if (trace)
			{
				if (backorderPolicy == AllowBackorderPolicy.BufferStockPolicy || backorderPolicy == AllowBackorderPolicy.BufferStockPolicyWithProbability)
				{
					ownerName = requirement.RequirementRunSpace.HierarchicalName;
					materialName = requirement.MaterialRunSpace?.HierarchicalName ?? "<none>";
					lotName = !string.IsNullOrEmpty(requirement.RequirementDescription) ? requirement.RequirementDescription : "<unspecified>";
					siteName = requirement.SiteObjectRunSpace?.HierarchicalName ?? "<none>";
					componentName = !string.IsNullOrEmpty(requirement.RequirementName) ? requirement.RequirementName : "<unspecified>";
					bomName = requirement.BillOfMaterialsRunSpace?.HierarchicalName ?? "<none>";
					bomGroupName = requirement.BillOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>";
				}
			}
			switch (backorderPolicy)
			{
				case AllowBackorderPolicy.AllowBackordersFIFO:
					allowBackorder = true;
					break;
				case AllowBackorderPolicy.DisallowBackorders:
					allowBackorder = false;
					break;
				// A balk result above 0 refuses the backorder. A missing balk expression counts as
				// 0, so the backorder is allowed.
				case AllowBackorderPolicy.BufferStockPolicy:
					if (trace)
						element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataEvaluatingBalkAtBackorderCondition(), ownerName, quantityRemaining, materialName, lotName, siteName, componentName, bomName, bomGroupName));
					using (PooledRunSpace conditionContext = modelRun.GetTokenRunSpacePool().Acquire(requirement.RequirementRunSpace, ObjectSpace, element.ParentRunSpace, requirement.Requirement.tableRowReferences))
					{
						double balk = balkExpression != null ? (double)balkExpression.Evaluate(conditionContext, element.ParentRunSpace, element) : 0.0;
						if (trace)
							element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataBalkAtBackorderConditionResult(), balk > 0.0 ? "True" : "False", ownerName, quantityRemaining, materialName, lotName, siteName, componentName, bomName, bomGroupName));
						allowBackorder = balk <= 0.0;
					}
					break;
				// The balk value is treated as the probability of refusing. With p = 0.3, a sample
				// of 0.25 refuses and a sample of 0.8 allows. When p is 0 or less, the backorder
				// is always allowed.
				case AllowBackorderPolicy.BufferStockPolicyWithProbability:
				{
					if (trace)
						element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataEvaluatingBalkAtBackorderProbability(), ownerName, quantityRemaining, materialName, lotName, siteName, componentName, bomName, bomGroupName));
					using (PooledRunSpace probabilityContext = modelRun.GetTokenRunSpacePool().Acquire(requirement.RequirementRunSpace, ObjectSpace, element.ParentRunSpace, requirement.Requirement.tableRowReferences))
					{
						double probability = balkExpression != null ? (double)balkExpression.Evaluate(probabilityContext, element.ParentRunSpace, element) : 0.0;
						if (trace)
							element.traceMethod(token, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataBalkAtBackorderProbability(), probability, ownerName, quantityRemaining, materialName, lotName, siteName, componentName, bomName, bomGroupName));
						// An out-of-range probability is reported, but the decision still uses it.
						if (probability < 0.0 || probability > 1.0)
							ErrorReporter.ReportPropertyError(element, balkExpression, string.Format(ResourceStrings.ErrorProbabilityValueOutOfRangeException(), probability));
						// The sample is taken from stream 0 of the event registry, and
						// RandomnessDisabled is passed on to Uniform.
						double sample = modelRun.EventRegistry().GetStream(0).Uniform(0.0, 1.0, modelRun.RandomnessDisabled());
						allowBackorder = probability <= 0.0 || sample > probability;
					}
					break;
				}
			}
			requirement.CheckedAllowBackorderPolicy = true;
			return allowBackorder;
		}

		/// <summary>
		/// Counts the requirement's remaining quantity as a remaining order here and on the
		/// material tracker. When a remaining-order process was resolved, a token carrying that
		/// remaining quantity is spawned in it.
		/// </summary>
		internal void CancelOrderAllocation(IMaterialRequirement requirement)
		{
			orderTally.RecordRemainingOrder(requirement);
			if (element != MaterialSpace)
				MaterialSpace?.InventoryLogic.CancelOrderAllocation(requirement);
			if (remainingOrderProcess != null && remainingOrderProcessProperty != null)
			{
				TokenRunSpace2 token = requirement.Requirement;
				ObjectRunSpace parent = element.ParentRunSpace;
				LotAllocation allocation = modelRun.GetLotAllocationPool().Rent(MaterialSpace, MaterialSpace?.FindRunSpace(ObjectSpace), token.Allocation?.GetMaterials(), requirement.QuantityRemaining, requirement.RequirementDescription);
				TokenRunSpace2 newToken = remainingOrderProcess.SpawnToken(null, null, requirement.RequirementRunSpace, element.ParentOverride ?? parent, token.GetPendingTransfer(), allocation, token.tableRowReferences);
				NamedTarget[] targets = remainingOrderProcessProperty.GetNamedTargets(newToken, parent);
				if (targets != null)
					remainingOrderProcess.AssignAttributes(newToken, targets);
				remainingOrderProcess.ProcessToken(newToken);
			}
		}

		public double TotalBackorderedQuantity()
		{
			return totalBackorderedQuantity;
		}

		private void SetTotalBackorderedQuantity(double value)
		{
			totalBackorderedQuantity = value;
		}

		private readonly Dictionary<ObjectRunSpace, double> backorderedByOwner = new Dictionary<ObjectRunSpace, double>();

		public double GetBackorderedByOwner(ObjectRunSpace ownerObject)
		{
			double quantity;
			backorderedByOwner.TryGetValue(ownerObject, out quantity);
			return quantity;
		}

		/// <summary>
		/// Uses the same time-weighted scheme as AverageOnHandQuantity, applied to the backordered
		/// total.
		/// </summary>
		public double AverageBackorderedQuantity()
		{
			double elapsed = calendar.CurrentHours() - statisticsStartTime;
			if (elapsed <= 0.0)
				return TotalBackorderedQuantity();
			return ComputeBackorderedIntegral() / elapsed;
		}

		private double maximumBackorderedQuantity;

		public double MaximumBackorderedQuantity()
		{
			return maximumBackorderedQuantity;
		}

		private void SetMaximumBackorderedQuantity(double value)
		{
			maximumBackorderedQuantity = value;
		}

		private double minimumBackorderedQuantity;

		public double MinimumBackorderedQuantity()
		{
			return minimumBackorderedQuantity;
		}

		private void SetMinimumBackorderedQuantity(double value)
		{
			minimumBackorderedQuantity = value;
		}

		/// <summary>
		/// Adds quantity to the backorders, overall and per owner, and to the order itself when one
		/// is given. The material tracker is called with a null order, so the requirement's own
		/// backordered count changes only once.
		/// </summary>
		internal void RecordBackorder(IMaterialRequirement order, ObjectRunSpace ownerObject, double quantity)
		{
			quantity = DoubleExtensions.SnapToZero(quantity, 1e-08);
			double previousPosition = InventoryPosition();
			// As with on-hand stock, the integral is closed at the old total before the total
			// changes.
			backorderedIntegral = ComputeBackorderedIntegral();
			if (order != null)
				order.QuantityBackordered = DoubleExtensions.SnapToZero(order.QuantityBackordered + quantity, 1e-08);
			SetTotalBackorderedQuantity(DoubleExtensions.SnapToZero(TotalBackorderedQuantity() + quantity, 1e-08));
			double previousOwnerBackordered = 0.0;
			double existing;
			if (backorderedByOwner.TryGetValue(ownerObject, out existing))
			{
				previousOwnerBackordered = existing;
				backorderedByOwner[ownerObject] = DoubleExtensions.SnapToZero(existing + quantity, 1e-08);
			}
			else
				backorderedByOwner.Add(ownerObject, quantity);
			double ownerRequested;
			requestedByOwner.TryGetValue(ownerObject, out ownerRequested);
			// This time the backorder has changed while the requested amount has not, so the
			// owner's current requested value and its previous backorder are passed.
			UpdateReservedBackorderOverlap(ownerObject, ownerRequested, previousOwnerBackordered);
			if (MaximumBackorderedQuantity() < TotalBackorderedQuantity())
				SetMaximumBackorderedQuantity(TotalBackorderedQuantity());
			if (MinimumBackorderedQuantity() > TotalBackorderedQuantity())
				SetMinimumBackorderedQuantity(TotalBackorderedQuantity());
			backorderedIntegralTime = calendar.CurrentHours();
			cachedInventoryPosition = null;
			// Only an increase can lower the position, so only an increase under continuous review
			// requests a check.
			if (quantity > 0.0 && reviewPeriod == InventoryReviewPeriod.Continuous && InventoryPosition() < previousPosition)
				ScheduleReplenishmentCheck();
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.RecordBackorder(null, ownerObject, quantity);
		}

		/// <summary>
		/// Returns positive infinity when no lead-time expression is configured. A negative result
		/// is reported in the token's context, in display time units, and is still returned.
		/// </summary>
		internal double GetBackorderLeadTime(IMaterialRequirement requirement)
		{
			using (PooledRunSpace context = modelRun.GetTokenRunSpacePool().Acquire(requirement.RequirementRunSpace, ObjectSpace, element.ParentRunSpace, requirement.Requirement.tableRowReferences))
			{
				if (backorderLeadTimeExpression != null)
				{
					Expressions2.ExpressionValue value = backorderLeadTimeExpression.Evaluate(context, element.ParentRunSpace, element);
					if ((double)value < 0.0)
					{
						TokenRunSpace2 token = requirement.Requirement;
						string message = ResourceStrings.ErrorNegativeValueException();
						double displayValue = modelRun.ScaleToDisplayUnits((double)value, UnitType.Time);
						ErrorReporter.ReportErrorInContext(token, string.Format(message, displayValue.ToString(), modelRun.GetDisplayUnitName(UnitType.Time) + " ", backorderLeadTimeExpression.GetHierarchicalName()));
					}
					return (double)value;
				}
				return double.PositiveInfinity;
			}
		}

		/// <summary>
		/// Counts the requirement as a short order here and on the material tracker. When a
		/// short-order process was resolved, a token carrying the remaining quantity is spawned in
		/// it.
		/// </summary>
		internal void ProcessBackorder(IMaterialRequirement requirement)
		{
			orderTally.RecordShortOrder(requirement);
			if (element != MaterialSpace)
				MaterialSpace?.InventoryLogic.ProcessBackorder(requirement);
			if (shortOrderProcess != null && shortOrderProcessProperty != null)
			{
				TokenRunSpace2 token = requirement.Requirement;
				ObjectRunSpace parent = element.ParentRunSpace;
				LotAllocation allocation = modelRun.GetLotAllocationPool().Rent(MaterialSpace, MaterialSpace?.FindRunSpace(ObjectSpace), token.Allocation?.GetMaterials(), requirement.QuantityRemaining, requirement.RequirementDescription);
				TokenRunSpace2 newToken = shortOrderProcess.SpawnToken(null, null, requirement.RequirementRunSpace, element.ParentOverride ?? parent, token.GetPendingTransfer(), allocation, token.tableRowReferences);
				NamedTarget[] targets = shortOrderProcessProperty.GetNamedTargets(newToken, parent);
				if (targets != null)
					shortOrderProcess.AssignAttributes(newToken, targets);
				shortOrderProcess.ProcessToken(newToken);
			}
		}

		private double pendingOrderQuantity;

		public double PendingOrderQuantity()
		{
			return pendingOrderQuantity;
		}

		private void SetPendingOrderQuantity(double value)
		{
			pendingOrderQuantity = value;
		}

		/// <summary>
		/// Changes the quantity on order but not yet received, using the same infinity handling as
		/// on-hand stock, and mirrors the result into pendingOrderState.
		/// </summary>
		internal void AdjustPendingOrders(double quantity, bool fromReceipt = false)
		{
			quantity = DoubleExtensions.SnapToZero(quantity, 1e-08);
			if (double.IsPositiveInfinity(quantity))
				SetPendingOrderQuantity(double.PositiveInfinity);
			else if (double.IsNegativeInfinity(quantity))
				SetPendingOrderQuantity(double.NegativeInfinity);
			else SetPendingOrderQuantity(DoubleExtensions.SnapToZero(PendingOrderQuantity() + quantity, 1e-08));
			pendingOrderState.SetValue(PendingOrderQuantity());
			cachedInventoryPosition = null;
			// A decrease that did not come from a receipt lowers the position, so under continuous
			// review it requests a check. Decreases from receipts are excluded because the stock
			// arrives at the same time.
			if (quantity < 0.0 && !fromReceipt && reviewPeriod == InventoryReviewPeriod.Continuous)
				ScheduleReplenishmentCheck();
			if (element != MaterialSpace && MaterialSpace != null)
				MaterialSpace.InventoryLogic.AdjustPendingOrders(quantity, fromReceipt);
		}

		/// <summary>
		/// Computed as on-hand + pending - backordered - (requested - overlap) and cached until the
		/// next change. With 20 on hand, 10 pending, 5 backordered, 8 requested and an overlap of
		/// 3, the result is 20 + 10 - 5 - 5 = 20. Subtracting the overlap means an owner's quantity
		/// that is both reserved and backordered is deducted only once.
		/// </summary>
		public double InventoryPosition()
		{
			if (!cachedInventoryPosition.HasValue)
			{
				double unreserved = DoubleExtensions.SnapToZero(TotalRequested() - reservedBackorderOverlap, 1e-08);
				cachedInventoryPosition = OnHandQuantity() + PendingOrderQuantity() - TotalBackorderedQuantity() - unreserved;
			}
			return cachedInventoryPosition.Value;
		}

		private double? qualifiedSpikeDemand;

		public double? QualifiedSpikeDemand()
		{
			return qualifiedSpikeDemand;
		}

		private void SetQualifiedSpikeDemand(double? value)
		{
			qualifiedSpikeDemand = value;
		}

		/// <summary>
		/// An invalid value is reported but still stored. The material tracker receives this
		/// tracker's change rather than its value, so that its figure stays the sum across sites.
		/// Moving a site from 4 to 6 while the material holds 10 leaves the material at 12. On the
		/// first call, the previous null counts as 0.
		/// </summary>
		internal void UpdateQualifiedSpikeDemand(double value)
		{
			if (double.IsNaN(value) || double.IsPositiveInfinity(value) || value < 0.0)
				ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorInventoryDataInvalidDdmrpReplenishmentPolicyParameter(), MaterialSpace?.HierarchicalName ?? "<none>", ObjectSpace?.HierarchicalName ?? "<none>", value, "Qualified Spike Demand"));
			double? previous = QualifiedSpikeDemand();
			SetQualifiedSpikeDemand(value);
			if (element != MaterialSpace && MaterialSpace != null)
			{
				double delta = value - (previous ?? 0.0);
				double? parentValue = MaterialSpace.InventoryLogic.QualifiedSpikeDemand();
				value = DoubleExtensions.SnapToZero((parentValue ?? 0.0) + delta, 1e-08);
				MaterialSpace.InventoryLogic.UpdateQualifiedSpikeDemand(value);
			}
		}

		/// <summary>
		/// Returns null until a qualified spike demand has been set. Otherwise it is the inventory
		/// position minus that demand.
		/// </summary>
		public double? NetFlowPosition()
		{
			double? spikeDemand = QualifiedSpikeDemand();
			if (spikeDemand.HasValue)
			{
				double position = InventoryPosition();
				spikeDemand = QualifiedSpikeDemand();
				return position - spikeDemand.Value;
			}
			spikeDemand = null;
			return spikeDemand;
		}

		private double? redZoneSize;

		public double? RedZoneSize()
		{
			return redZoneSize;
		}

		private void SetRedZoneSize(double? value)
		{
			redZoneSize = value;
		}

		/// <summary>
		/// Validates the value and forwards the change to the material tracker in the same way as
		/// UpdateQualifiedSpikeDemand, here for the red zone.
		/// </summary>
		internal void UpdateRedZoneSize(double value)
		{
			if (double.IsNaN(value) || double.IsPositiveInfinity(value) || value < 0.0)
				ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorInventoryDataInvalidDdmrpReplenishmentPolicyParameter(), MaterialSpace?.HierarchicalName ?? "<none>", ObjectSpace?.HierarchicalName ?? "<none>", value, "Buffer Red Zone Size"));
			double? previous = RedZoneSize();
			SetRedZoneSize(value);
			if (element != MaterialSpace && MaterialSpace != null)
			{
				double delta = value - (previous ?? 0.0);
				double? parentValue = MaterialSpace.InventoryLogic.RedZoneSize();
				value = DoubleExtensions.SnapToZero((parentValue ?? 0.0) + delta, 1e-08);
				MaterialSpace.InventoryLogic.UpdateRedZoneSize(value);
			}
		}

		private double? yellowZoneSize;

		public double? YellowZoneSize()
		{
			return yellowZoneSize;
		}

		private void SetYellowZoneSize(double? value)
		{
			yellowZoneSize = value;
		}

		/// <summary>
		/// Handles the yellow zone with the same validation and forwarding of the change.
		/// </summary>
		internal void UpdateYellowZoneSize(double value)
		{
			if (double.IsNaN(value) || double.IsPositiveInfinity(value) || value < 0.0)
				ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorInventoryDataInvalidDdmrpReplenishmentPolicyParameter(), MaterialSpace?.HierarchicalName ?? "<none>", ObjectSpace?.HierarchicalName ?? "<none>", value, "Buffer Yellow Zone Size"));
			double? previous = YellowZoneSize();
			SetYellowZoneSize(value);
			if (element != MaterialSpace && MaterialSpace != null)
			{
				double delta = value - (previous ?? 0.0);
				double? parentValue = MaterialSpace.InventoryLogic.YellowZoneSize();
				value = DoubleExtensions.SnapToZero((parentValue ?? 0.0) + delta, 1e-08);
				MaterialSpace.InventoryLogic.UpdateYellowZoneSize(value);
			}
		}

		private double? greenZoneSize;

		public double? GreenZoneSize()
		{
			return greenZoneSize;
		}

		private void SetGreenZoneSize(double? value)
		{
			greenZoneSize = value;
		}

		/// <summary>
		/// Handles the green zone with the same validation and forwarding of the change.
		/// </summary>
		internal void UpdateGreenZoneSize(double value)
		{
			if (double.IsNaN(value) || double.IsPositiveInfinity(value) || value < 0.0)
				ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorInventoryDataInvalidDdmrpReplenishmentPolicyParameter(), MaterialSpace?.HierarchicalName ?? "<none>", ObjectSpace?.HierarchicalName ?? "<none>", value, "Buffer Green Zone Size"));
			double? previous = GreenZoneSize();
			SetGreenZoneSize(value);
			if (element != MaterialSpace && MaterialSpace != null)
			{
				double delta = value - (previous ?? 0.0);
				double? parentValue = MaterialSpace.InventoryLogic.GreenZoneSize();
				value = DoubleExtensions.SnapToZero((parentValue ?? 0.0) + delta, 1e-08);
				MaterialSpace.InventoryLogic.UpdateGreenZoneSize(value);
			}
		}

		/// <summary>
		/// The flag set here is what later lets ReceiveOrder record filled cost for this
		/// requirement.
		/// </summary>
		internal void NotifyNewDemandOrder(IMaterialRequirement requirement)
		{
			orderTally.RecordOrder(requirement);
			if (element != MaterialSpace)
				MaterialSpace?.InventoryLogic.NotifyNewDemandOrder(requirement);
			requirement.NotifiedNewDemandOrder = true;
		}

		public int GetOrderCount()
		{
			return orderTally.GetCount();
		}

		public double GetOrderQuantity()
		{
			return orderTally.GetQuantity();
		}

		public int GetRemainingOrderCount()
		{
			return orderTally.GetRemainingCount();
		}

		public double GetRemainingOrderQuantity()
		{
			return orderTally.GetRemainingQuantity();
		}

		public int GetShortOrderCount()
		{
			return orderTally.GetShortCount();
		}

		public double GetShortOrderQuantity()
		{
			return orderTally.GetShortQuantity();
		}

		/// <summary>
		/// OrderTally.RecordFill ignores requirements whose backorder policy has been checked, so
		/// only orders resolved without that check change the fill figures.
		/// </summary>
		internal void ResolveOrder(IMaterialRequirement requirement)
		{
			orderTally.RecordFill(requirement);
			if (element != MaterialSpace)
				MaterialSpace?.InventoryLogic.ResolveOrder(requirement);
		}

		public double GetFillRate()
		{
			return orderTally.GetFillRate();
		}

		internal void RecordFilledCost(IMaterialRequirement requirement, double quantity)
		{
			orderTally.RecordFilledCostTally(requirement, quantity);
			if (element != MaterialSpace)
				MaterialSpace?.InventoryLogic.RecordFilledCost(requirement, quantity);
		}

		public double GetFillQuantityRate()
		{
			return orderTally.GetFillQuantityRate();
		}

		/// <summary>
		/// Counts an inbound quantity as an order that was filled in full, here and on the material
		/// tracker.
		/// </summary>
		internal void RecordInboundBacklog(double quantity)
		{
			orderTally.RecordInbound(quantity);
			if (element != MaterialSpace)
				MaterialSpace?.InventoryLogic.RecordInboundBacklog(quantity);
		}

		public int GetStockOutCount()
		{
			return stockOutTracker.GetStockOutCount();
		}

		public double GetAverageStockOutDuration()
		{
			return stockOutTracker.GetAverageStockOutDuration();
		}

		public double GetStockOutTime()
		{
			return stockOutTracker.GetStockOutTime();
		}

		public double GetStockOutPercentage()
		{
			return stockOutTracker.GetStockOutPercentage();
		}

		/// <summary>
		/// Only the part and BOM scopes have ledgers. Any other scope is ignored here, and
		/// GetConstraintUsage reports 0 for it.
		/// </summary>
		internal void AddConstraintUsage(ConstraintScope scope, ReservationKey key, double quantity)
		{
			switch (scope)
			{
				case ConstraintScope.PartConstraints:
					partConstraints.RecordUsage(key, quantity);
					break;
				case ConstraintScope.BomConstraints:
					bomConstraints.RecordUsage(key, quantity);
					break;
			}
		}

		internal double GetConstraintUsage(ConstraintScope scope, ReservationKey key)
		{
			switch (scope)
			{
				case ConstraintScope.PartConstraints:
					return partConstraints.GetAvailableQuantity(key);
				case ConstraintScope.BomConstraints:
					return bomConstraints.GetAvailableQuantity(key);
            }

            return 0.0;
		}

		internal void ClearConstraintUsage(ConstraintScope scope)
		{
			switch (scope)
			{
				case ConstraintScope.PartConstraints:
					partConstraints.Clear();
					break;
				case ConstraintScope.BomConstraints:
					bomConstraints.Clear();
					break;
			}
		}

		private double totalWithdrawn;

		private double totalReceived;

		private readonly ReadOnlyListView<StockReservation2> allocationsView;

		private double totalBackorderedQuantity;

		private readonly ElementRunSpace element;

		private readonly ModelRun modelRun;

		private readonly Calendar calendar;

		private readonly DoubleState onHandState;

		private readonly DoubleState pendingOrderState;

		/// <summary>
		/// This event is rented once in the constructor and reused, and the IsScheduled check keeps
		/// at most one queue pass pending. ProcessOrders unschedules it while it works.
		/// </summary>
		private readonly CalendarEvent processOrdersEvent;

		private readonly CalendarEvent replenishmentCheckEvent;

		private readonly OrderTally orderTally;

		private readonly StockOutTracker stockOutTracker;

		private readonly TableRowHandler produceStockHandler;

		private readonly ConstraintLedger partConstraints;

		private readonly ConstraintLedger bomConstraints;

		private bool logInventoryChanges;

		private bool logReplenishmentChecks;

		/// <summary>
		/// Set by Initialize. The averages and the stock-out figures measure time from this point.
		/// </summary>
		private double statisticsStartTime;

		private double onHandIntegralTime;

		private double onHandIntegral;

		private NumericExpression unitCostExpression;

		private bool unitCostEnabled;

		private double netStockLevel;

		/// <summary>
		/// Holds the running sum, over owners, of min(requested, backordered).
		/// UpdateReservedBackorderOverlap maintains it and InventoryPosition reads it.
		/// </summary>
		private double reservedBackorderOverlap;

		private NumericExpression allocationCondition;

		private bool allocationConditionEnabled;

		private NumericExpression releaseCondition;

		private bool releaseConditionEnabled;

		private AllowBackorderPolicy backorderPolicy;

		private NumericExpression balkExpression;

		private ElementPropertyInstance remainingOrderProcessProperty;

		private StepSequence remainingOrderProcess;

		private double backorderedIntegralTime;

		private double backorderedIntegral;

		private NumericExpression backorderLeadTimeExpression;

		private ElementPropertyInstance shortOrderProcessProperty;

		private StepSequence shortOrderProcess;

		private double? cachedInventoryPosition;

		private InventoryReviewPeriod reviewPeriod;

		private TimerElement2 reviewTimer;

		private ReplenishmentPolicyRef replenishmentPolicy;

		private ReplenishmentContext replenishmentContext;

		private ElementPropertyInstance replenishmentProcessProperty;

		private StepSequence replenishmentProcess;

		/// <summary>
		/// Delayed receipts waiting for their calendar event. OnProduceStockEvent finds an entry by
		/// its event and removes it.
		/// </summary>
		private readonly List<ProduceStockEvent> produceStockEvents = new List<ProduceStockEvent>();

		/// <summary>
		/// Subscribes to both state objects, so that outside assignments become quantity changes,
		/// and rents the two reusable events in an inactive state. The material, site and policies
		/// are supplied later by Configure.
		/// </summary>
		internal InventoryTracker(ElementRunSpace element, DoubleState onHandState, DoubleState pendingOrderState, QueueState<TokenStockAllocation> orderQueue)
		{
			this.element = element;
			modelRun = element.GetRunContext();
			calendar = element.GetModelContext();
			this.onHandState = onHandState;
			this.onHandState.AddSubscription(new RuleVisitor(OnOnHandStateChanged), null);
			this.pendingOrderState = pendingOrderState;
			this.pendingOrderState.AddSubscription(new RuleVisitor(OnPendingOrderStateChanged), null);
			this.orderQueue = orderQueue;
			produceStockHandler = new TableRowHandler(OnProduceStockEvent);
			processOrdersEvent = calendar.Pool().Rent();
			processOrdersEvent.SetActive(false);
			processOrdersEvent.SetCallback(new TableRowHandler(OnProcessOrdersEvent));
			replenishmentCheckEvent = calendar.Pool().Rent();
			replenishmentCheckEvent.SetActive(false);
			replenishmentCheckEvent.SetCallback(new TableRowHandler(OnReplenishmentCheckEvent));
			orderTally = new OrderTally(this);
			stockOutTracker = new StockOutTracker(this, calendar);
			partConstraints = new ConstraintLedger(this);
			bomConstraints = new ConstraintLedger(this);
			allocationsView = ReadOnlyListExtensions.AsReadOnly(allocations);
		}

		/// <summary>
		/// Stores the policies and expressions, resolves only the processes that the chosen
		/// settings can use, and starts the review mechanism. The replenishment process is resolved
		/// only when the review period is not Never. The remaining-order process is resolved only
		/// when backorders are not FIFO, and the short-order process only when backorders are not
		/// disallowed.
		/// </summary>
		internal void Configure(InventoryRunSpace materialRunSpace, FixedObjectRunSpace siteObject, InventoryReviewPeriod reviewPeriod, TimerElement2 reviewTimer, ReplenishmentPolicyRef replenishmentPolicy, bool logReplenishmentChecks, ElementPropertyInstance replenishmentProcessProperty, QueueRanking ranking, NumericExpression rankingExpression, NumericExpression allocationCondition, NumericExpression releaseCondition, NumericExpression unitCostExpression, AllowBackorderPolicy backorderPolicy, NumericExpression balkExpression, ElementPropertyInstance remainingOrderProcessProperty, NumericExpression backorderLeadTimeExpression, ElementPropertyInstance shortOrderProcessProperty, bool logInventoryChanges)
		{
			MaterialSpace = materialRunSpace;
			ObjectSpace = siteObject;
			// Listed with the run's allocation manager under its material, so allocation across sites
			// finds it.
			modelRun.GetAllocationManager().Register(this);
			this.reviewPeriod = reviewPeriod;
			this.reviewTimer = reviewTimer;
			this.replenishmentPolicy = replenishmentPolicy;
			this.logReplenishmentChecks = logReplenishmentChecks;
			this.replenishmentProcessProperty = replenishmentProcessProperty;
			replenishmentProcess = reviewPeriod != InventoryReviewPeriod.Never && replenishmentProcessProperty != null ? ElementResolver.ResolveSpecificElement<StepSequence>(element, replenishmentProcessProperty, false, false) : null;
			orderQueue.SetRankingWithCallback(ranking, rankingExpression, ToggleBackorderCheck);
			this.allocationCondition = allocationCondition;
			// A condition counts as enabled only when HasValueFor returns exactly 1.0 for this
			// element. When it does not, CanAllocate ignores the expression and defers to the
			// material tracker.
			allocationConditionEnabled = this.allocationCondition != null && this.allocationCondition.HasValueFor(element, element.ParentRunSpace) == 1.0;
			this.releaseCondition = releaseCondition;
			releaseConditionEnabled = this.releaseCondition != null && this.releaseCondition.HasValueFor(element, element.ParentRunSpace) == 1.0;
			this.unitCostExpression = unitCostExpression;
			unitCostEnabled = this.unitCostExpression != null && this.unitCostExpression.HasValueFor(element, element.ParentRunSpace) == 1.0;
			this.backorderPolicy = backorderPolicy;
			this.balkExpression = balkExpression;
			this.remainingOrderProcessProperty = remainingOrderProcessProperty;
			remainingOrderProcess = backorderPolicy != AllowBackorderPolicy.AllowBackordersFIFO && remainingOrderProcessProperty != null ? ElementResolver.ResolveSpecificElement<StepSequence>(element, remainingOrderProcessProperty, false, false) : null;
			this.backorderLeadTimeExpression = backorderLeadTimeExpression;
			this.shortOrderProcessProperty = shortOrderProcessProperty;
			shortOrderProcess = backorderPolicy != AllowBackorderPolicy.DisallowBackorders && shortOrderProcessProperty != null ? ElementResolver.ResolveSpecificElement<StepSequence>(element, shortOrderProcessProperty, false, false) : null;
			this.logInventoryChanges = logInventoryChanges;
			// Pushes the current on-hand quantity into the observable state, so the state starts
			// out equal to the tracked value.
			onHandState.SetValue(OnHandQuantity());
			// Continuous review queues a first check straight away. Dynamic review waits for the
			// timer, whose firing calls ScheduleReplenishmentCheck. Other review periods schedule
			// nothing here.
			switch (this.reviewPeriod)
			{
				case InventoryReviewPeriod.Continuous:
					ScheduleReplenishmentCheck();
					break;
				case InventoryReviewPeriod.Dynamic:
					this.reviewTimer?.GetTimerState().Subscribe(element, new EventHandler<ScheduledEventArgs>(OnReviewTimerFired), false);
					break;
			}
			// ReplenishmentContext is created only when a policy exists. The check event reads the
			// policy through ?., so a missing policy means no reorder.
			if (this.replenishmentPolicy.ReplenishmentPolicy != null)
				replenishmentContext = new ReplenishmentContext(element, this);
		}

		/// <summary>
		/// Starts the statistics over without changing any quantity. The extremes begin at the
		/// current levels, the integrals at zero from the current time, and the tallies and
		/// stock-out tracking are reset.
		/// </summary>
		internal void Initialize()
		{
			SetMaximumOnHandQuantity(OnHandQuantity());
			SetMinimumOnHandQuantity(OnHandQuantity());
			SetTotalWithdrawn(0.0);
			SetTotalReceived(0.0);
			SetTotalCost(0.0);
			onHandIntegral = 0.0;
			onHandIntegralTime = calendar.CurrentHours();
			SetMaximumBackorderedQuantity(TotalBackorderedQuantity());
			SetMinimumBackorderedQuantity(TotalBackorderedQuantity());
			backorderedIntegral = 0.0;
			backorderedIntegralTime = calendar.CurrentHours();
			orderTally.Reset();
			stockOutTracker.Reset();
			orderQueue.EnsureStatistics();
			statisticsStartTime = calendar.CurrentHours();
		}

		/// <summary>
		/// A material-level tracker whose inventory is enabled does not serve a queue. Otherwise an
		/// urgent event is scheduled only when none is already pending.
		/// </summary>
		internal void ScheduleProcessOrders()
		{
			if (element == MaterialSpace && MaterialSpace.IsInventoryEnabled)
				return;
			if (!processOrdersEvent.IsScheduled())
				calendar.ScheduleUrgentNow(processOrdersEvent);
		}

		/// <summary>
		/// Empties the quantities, reservations, policies and pending events and drops every
		/// NetStockChanged subscriber. Statistics are reset by Initialize, not here. Pooled produce
		/// events are returned to the pool, while the two reusable events are only unscheduled.
		/// </summary>
		internal void ClearState()
		{
			MaterialSpace = null;
			ObjectSpace = null;
			reviewPeriod = InventoryReviewPeriod.Never;
			reviewTimer = null;
			replenishmentPolicy = ReplenishmentPolicyRef.Empty;
			replenishmentProcessProperty = null;
			replenishmentProcess = null;
			replenishmentContext = null;
			SetOnHandQuantity(0.0);
			quantityByLot.Clear();
			allocations.Clear();
			SetTotalRequested(0.0);
			requestedByOwner.Clear();
			requestedByLot.Clear();
			requestedByItem.Clear();
			allocationCountByItem.Clear();
			netStockLevel = 0.0;
			allocationCondition = null;
			releaseCondition = null;
			SetTotalBackorderedQuantity(0.0);
			backorderedByOwner.Clear();
			reservedBackorderOverlap = 0.0;
			SetPendingOrderQuantity(0.0);
			balkExpression = null;
			remainingOrderProcessProperty = null;
			remainingOrderProcess = null;
			backorderLeadTimeExpression = null;
			shortOrderProcessProperty = null;
			shortOrderProcess = null;
			cachedInventoryPosition = null;
			unitCostExpression = null;
			foreach (ProduceStockEvent produceEvent in produceStockEvents)
			{
				calendar.Unschedule(produceEvent.CalendarEvent);
				modelRun.GetEventPool().Return(produceEvent.CalendarEvent);
			}
			produceStockEvents.Clear();
			calendar.Unschedule(processOrdersEvent);
			calendar.Unschedule(replenishmentCheckEvent);
			netStockChanged = null;
			partConstraints.Clear();
			bomConstraints.Clear();
		}

		/// <summary>
		/// Turns an outside assignment to the on-hand state into a quantity change of the
		/// difference, with empty lot and owner details. Setting the state to 15 while 12 is
		/// tracked applies +3. At a material-level tracker with inventory enabled, the assignment
		/// is reported as read-only instead.
		/// </summary>
		private void OnOnHandStateChanged(StateInstance state)
		{
			if (onHandState.GetValue() != OnHandQuantity())
			{
				if (element == MaterialSpace && MaterialSpace.IsInventoryEnabled)
						ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentReadOnlyException(), onHandState.GetHierarchicalName(), onHandState.GetValue()));
				else
				{
					if (double.IsNaN(onHandState.GetValue()))
						ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentNotANumberException(), onHandState.GetHierarchicalName(), onHandState.GetValue()));
					else ApplyQuantityChange(null, element.ParentRunSpace, onHandState.GetValue() - OnHandQuantity(), string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, modelRun.AlwaysTryImmediatelyAllocateMaterial(), false);
				}
			}
		}

		/// <summary>
		/// Returns the integral as of now without storing it, except when it turns infinite. Once
		/// infinite it stays infinite, because the infinity check returns the stored value before
		/// anything is added.
		/// </summary>
		private double ComputeOnHandIntegral()
		{
			double elapsed = calendar.CurrentHours() - onHandIntegralTime;
			if (elapsed <= 0.0 || double.IsInfinity(onHandIntegral))
				return onHandIntegral;
			if (double.IsPositiveInfinity(OnHandQuantity()))
				return onHandIntegral = double.PositiveInfinity;
			if (double.IsNegativeInfinity(OnHandQuantity()))
				return onHandIntegral = double.NegativeInfinity;
			return onHandIntegral + OnHandQuantity() * elapsed;
		}

		/// <summary>
		/// The event passed in must belong to a record still in produceStockEvents. The record is
		/// removed before ApplyQuantityChange runs.
		/// </summary>
		private void OnProduceStockEvent(CalendarEvent calendarEvent)
		{
			int index = produceStockEvents.FindIndex(x => x.CalendarEvent == calendarEvent);
			ProduceStockEvent produceEvent = produceStockEvents[index];
			produceStockEvents.RemoveAt(index);
			if (element.TraceFlag)
				element.traceMethod(null, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataProducingStock(), produceEvent.OwnerName, produceEvent.Quantity, MaterialSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(produceEvent.LotId) ? produceEvent.LotId : "<unspecified>", ObjectSpace?.HierarchicalName ?? "<none>", !string.IsNullOrEmpty(produceEvent.ComponentId) ? produceEvent.ComponentId : "<unspecified>", !string.IsNullOrEmpty(produceEvent.BomName) ? produceEvent.BomName : "<none>", !string.IsNullOrEmpty(produceEvent.BomGroupName) ? produceEvent.BomGroupName : "<none>"));
			if (PendingOrderQuantity() > 0.0 && produceEvent.RecordAsOrderReceived)
				AdjustPendingOrders(-1.0 * Math.Min(PendingOrderQuantity(), produceEvent.Quantity), true);
			ApplyQuantityChange(null, element.ParentRunSpace, produceEvent.Quantity, produceEvent.LotId, produceEvent.OwnerWasEntity ? produceEvent.OwnerName : string.Empty, produceEvent.OwnerWasEntity ? produceEvent.OwnerDisplayName : string.Empty, produceEvent.TaskId, produceEvent.BomGroupName, produceEvent.BomName, produceEvent.ComponentId, produceEvent.ImmediatelyTryAllocate, false);
		}

		/// <summary>
		/// Uses the same loop as ConsumeAllocations, but calls Consume on each matching reservation
		/// instead of ReleaseQuantity. ReceiveOrder calls it before withdrawing stock.
		/// </summary>
		private void ConsumeReservedStock(TokenRunSpace2 token, ReservationKey key, double quantity)
		{
			if (quantity <= 0.0)
				return;
			double consumed = 0.0;
			int index = 0;
			while (index < allocations.Count && consumed < quantity)
			{
				if (allocations[index].GetAllocation().Equals(key))
				{
					consumed += allocations[index].Consume(quantity - consumed, token);
					if (DoubleExtensions.IsApproximatelyEqual(consumed, quantity, 1E-09, 1E-12))
						consumed = quantity;
				}
				else
					index++;
			}
		}

        /// <summary>
        /// This is the callback Configure passes with the queue ranking. It completes the entry
        /// with the negation of the entry's CheckedAllowBackorderPolicy flag.
        /// </summary>
        private static void ToggleBackorderCheck(Calendars.ExecutionContext tokenRunSpace, QueueEntry<TokenStockAllocation> entry)
		{
			entry.GetItem().Complete(!entry.GetItem().CheckedAllowBackorderPolicy);
		}

		/// <summary>
		/// Uses the same scheme as ComputeOnHandIntegral, but without the infinity handling.
		/// </summary>
		private double ComputeBackorderedIntegral()
		{
			double elapsed = calendar.CurrentHours() - backorderedIntegralTime;
			if (elapsed <= 0.0)
				return backorderedIntegral;
			return backorderedIntegral + TotalBackorderedQuantity() * elapsed;
		}

		/// <summary>
		/// Adjusts the overlap total by the change in this owner's min(requested, backordered).
		/// With 2 requested and 3 backordered the overlap is 2; raising the requested amount to 5
		/// makes it 3, so the total rises by 1.
		/// </summary>
		private void UpdateReservedBackorderOverlap(ObjectRunSpace ownerObject, double previousRequested, double previousBackordered)
		{
			double requested;
			requestedByOwner.TryGetValue(ownerObject, out requested);
			double backordered;
			backorderedByOwner.TryGetValue(ownerObject, out backordered);
			double previousOverlap = Math.Min(previousRequested, previousBackordered);
			double overlap = Math.Min(requested, backordered);
			reservedBackorderOverlap = DoubleExtensions.SnapToZero(reservedBackorderOverlap + overlap - previousOverlap, 1e-08);
		}

        private void OnProcessOrdersEvent(CalendarEvent calendarEvent)
		{
			ProcessOrders();
		}

		/// <summary>
		/// Serves the queue until it is empty, stock runs out, or no entry can allocate. Each round
		/// scans the entries in rank order, numbering their entry times 1, 2, 3 and so on, takes
		/// the first entry whose TryAllocateStock succeeds, and clears its inventory hold.
		/// </summary>
		private void ProcessOrders()
		{
			bool trace = element.TraceFlag;
			string materialName = null;
			string siteName = null;
			if (trace)
			{
				materialName = MaterialSpace?.HierarchicalName ?? "<none>";
				siteName = ObjectSpace?.HierarchicalName ?? "<none>";
			}
			while (orderQueue.NumberInQueue > 0)
			{
				// Any pass queued in the meantime is cancelled, because this loop is already
				// serving the queue.
				calendar.Unschedule(processOrdersEvent);
				if (trace)
					element.traceMethod(null, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataCheckingAllocationQueue(), materialName, siteName, orderQueue.NumberInQueue));
				// Only an on-hand state of exactly 0 stops the pass, and only when no allocation
				// condition is enabled here or on the material tracker.
				if (onHandState.GetValue() == 0.0 && !AllowsAllocation())
				{
					if (trace)
						element.traceMethod(null, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataOutOfStock(), materialName, siteName));
					break;
				}
				QueueEntry<TokenStockAllocation> selected = null;
				int rank = 0;
				using (EntryQueue<TokenStockAllocation>.EntryEnumerator entries = orderQueue.GetItemQueue().CreateEnumerator())
				{
					while (entries.MoveNext())
					{
						QueueEntry<TokenStockAllocation> entry = entries.Current;
						entry.SetEntryTime(rank = rank + 1);
						if (entry.GetItem().TryAllocateStock())
						{
							selected = entry;
							break;
						}
					}
				}
				if (selected == null)
					break;
				if (trace)
					element.traceMethod(null, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataSelectingAllocationQueueItem(),
						selected.AssociatedObjectRunSpace.HierarchicalName,
                        selected.GetPosition(),
						materialName,
						siteName
                        ));
				selected.GetItem().ClearInventoryHold();
			}
		}

		/// <summary>
		/// Turns an outside assignment to the pending-order state into an AdjustPendingOrders call.
		/// A negative value produces a warning and is replaced by 0. With 5 pending, an assignment
		/// of -2 sets the state to 0 and adjusts by -5.
		/// </summary>
		private void OnPendingOrderStateChanged(StateInstance state)
		{
			if (pendingOrderState.GetValue() != PendingOrderQuantity())
			{
				if (element == MaterialSpace && MaterialSpace.IsInventoryEnabled)
					ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentReadOnlyException(), pendingOrderState.GetHierarchicalName(), pendingOrderState.GetValue()));
				else
				{
					if (double.IsNaN(pendingOrderState.GetValue()))
						ErrorReporter.ReportErrorInContext(element, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentNotANumberException(), pendingOrderState.GetHierarchicalName(), pendingOrderState.GetValue()));
					else
					{
						if (pendingOrderState.GetValue() < 0.0)
						{
							element.runtimeWarningHandler(element.ParentRunSpace, new RuntimeWarning(pendingOrderState.GetHierarchicalName() + "_NegativeValueAssigned"), null, string.Format(ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedHeading, pendingOrderState.GetHierarchicalName(), pendingOrderState.GetValue()), ResourceStrings.WarningRuntimeStateAssignmentNegativeValueAssignedContent, null);
							pendingOrderState.SetValue(0.0);
						}
						AdjustPendingOrders(pendingOrderState.GetValue() - PendingOrderQuantity(), false);
					}
				}
			}
		}

		private void OnReviewTimerFired(object sender, ScheduledEventArgs e)
		{
			ScheduleReplenishmentCheck();
		}

		/// <summary>
		/// Uses normal rather than urgent priority, and at most one check is pending at a time.
		/// </summary>
		private void ScheduleReplenishmentCheck()
		{
			if (!replenishmentCheckEvent.IsScheduled())
				calendar.ScheduleNormalNow(replenishmentCheckEvent);
		}

		/// <summary>
		/// Asks the replenishment policy whether to reorder and how much, logs the result, and on a
		/// reorder raises the pending quantity and starts the replenishment process. A refused or
		/// negative quantity is recorded as 0. A reorder that returns a negative quantity therefore
		/// adjusts pending orders by 0.
		/// </summary>
		private void OnReplenishmentCheckEvent(CalendarEvent calendarEvent)
		{
			bool trace = element.TraceFlag;
			string materialName = null;
			string siteName = null;
			if (trace)
			{
				materialName = MaterialSpace?.HierarchicalName ?? "<none>";
				siteName = ObjectSpace?.HierarchicalName ?? "<none>";
				element.traceMethod(null, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataCheckingReplenishmentPolicy(), replenishmentPolicy.GetLabel(), materialName, siteName));
			}
			double orderQuantity = 0.0;
			bool reorder = replenishmentPolicy.ReplenishmentPolicy?.CheckPolicy(replenishmentContext, out orderQuantity) ?? false;
			if (!reorder || orderQuantity < 0.0)
				orderQuantity = 0.0;
			if (trace)
			{
				element.traceMethod(null, ScopeKind.Scope0, string.Format(ResourceStrings.InventoryDataReplenishmentPolicyCheckResult(), orderQuantity, replenishmentPolicy.GetLabel(), materialName, siteName));
			}
			if (logReplenishmentChecks)
				modelRun.RecordStateSummary(calendar.CurrentTime(), element.ParentRunSpace, element, MaterialSpace?.HierarchicalName, ObjectSpace?.HierarchicalName, ((ElementRunSpace) ObjectSpace)?.GetDisplayPath(), OnHandQuantity(), PendingOrderQuantity(), TotalBackorderedQuantity(), TotalRequested(), InventoryPosition(), QualifiedSpikeDemand(), NetFlowPosition(), RedZoneSize(), YellowZoneSize(), GreenZoneSize(), orderQuantity);
			if (reorder)
			{
				AdjustPendingOrders(orderQuantity, false);
				if (replenishmentProcess != null && replenishmentProcessProperty != null)
				{
					ObjectRunSpace parent = element.ParentRunSpace;
					// The token carries a pooled lot allocation for the ordered quantity with an
					// empty lot id, and it takes the element's own table rows rather than a
					// requesting token's.
					LotAllocation allocation = modelRun.GetLotAllocationPool().Rent(MaterialSpace, null, MaterialSpace?.FindRunSpace(ObjectSpace), orderQuantity, string.Empty);
					TokenRunSpace2 token = replenishmentProcess.SpawnToken(null, null, element.ParentOverride ?? parent, parent, null, allocation, element.tableRowReferences);
					NamedTarget[] targets = replenishmentProcessProperty.GetNamedTargets(token, parent);
					if (targets != null)
						replenishmentProcess.AssignAttributes(token, targets);
					replenishmentProcess.ProcessToken(token);
				}
			}
		}

		/// <summary>
		/// Counts orders and their quantities: all orders, remaining orders, short orders and
		/// filled orders. GetFillRate and GetFillQuantityRate turn these counts into percentages.
		/// </summary>
		private sealed class OrderTally
		{

		private int count;

		internal int GetCount()
		{
			return count;
		}

		private void SetCount(int value)
		{
			count = value;
		}

		private double quantity;

		internal double GetQuantity()
		{
			return quantity;
		}

		private void SetQuantity(double value)
		{
			quantity = value;
		}

		private int remainingCount;

		internal int GetRemainingCount()
		{
			return remainingCount;
		}

		private void SetRemainingCount(int value)
		{
			remainingCount = value;
		}

		private double remainingQuantity;

		internal double GetRemainingQuantity()
		{
			return remainingQuantity;
		}

		private void SetRemainingQuantity(double value)
		{
			remainingQuantity = value;
		}

		private int shortCount;

		internal int GetShortCount()
		{
			return shortCount;
		}

		private void SetShortCount(int value)
		{
			shortCount = value;
		}

		private double shortQuantity;

		internal double GetShortQuantity()
		{
			return shortQuantity;
		}

		private void SetShortQuantity(double value)
		{
			shortQuantity = value;
		}

		private readonly InventoryTracker tracker;

		public OrderTally(InventoryTracker tracker)
		{
			this.tracker = tracker;
		}

		internal void Reset()
		{
			SetCount(0);
			SetQuantity(0.0);
			SetRemainingCount(0);
			SetRemainingQuantity(0.0);
			SetShortCount(0);
			SetShortQuantity(0.0);
			filledCount = 0;
			filledQuantity = 0.0;
		}

		internal void RecordOrder(IMaterialRequirement requirement)
		{
			int previous = GetCount();
			SetCount(previous + 1);
			SetQuantity(GetQuantity() + requirement.Quantity);
		}

		private int filledCount;

		private double filledQuantity;

		internal void RecordRemainingOrder(IMaterialRequirement requirement)
		{
			int previous = GetRemainingCount();
			SetRemainingCount(previous + 1);
			SetRemainingQuantity(GetRemainingQuantity() + requirement.QuantityRemaining);
		}

		internal void RecordShortOrder(IMaterialRequirement requirement)
		{
			int previous = GetShortCount();
			SetShortCount(previous + 1);
			SetShortQuantity(GetShortQuantity() + requirement.QuantityRemaining);
		}

		/// <summary>
		/// Requirements whose backorder policy has been checked are skipped. For the others, an
		/// order that received any allocation counts as filled, and one that received none is taken
		/// out of the order count. The order quantity keeps only what was allocated, so for 10
		/// ordered and 6 allocated the total falls by 4.
		/// </summary>
		internal void RecordFill(IMaterialRequirement requirement)
		{
			if (!requirement.CheckedAllowBackorderPolicy)
			{
				if (requirement.QuantityAllocated > 0.0)
					filledCount++;
				else
				{
					int previous = GetCount();
					SetCount(previous - 1);
				}
				SetQuantity(DoubleExtensions.SnapToZero(GetQuantity() - requirement.Quantity + requirement.QuantityAllocated, 1e-08));
			}
		}

		/// <summary>
		/// Returns the percentage of counted orders that were filled, or NaN when there are no
		/// orders.
		/// </summary>
		internal double GetFillRate()
		{
			if (GetCount() == 0)
				return double.NaN;
			return filledCount / (double)GetCount() * 100.0;
		}

		internal void RecordFilledCostTally(IMaterialRequirement requirement, double quantity)
		{
			if (!requirement.CheckedAllowBackorderPolicy)
				filledQuantity += quantity;
		}

		/// <summary>
		/// Returns the filled quantity as a percentage of the ordered quantity, or NaN when that
		/// quantity is 0.
		/// </summary>
		internal double GetFillQuantityRate()
		{
			if (GetQuantity() == 0.0)
				return double.NaN;
			return filledQuantity / GetQuantity() * 100.0;
		}

		internal void RecordInbound(double quantity)
		{
			int previous = GetCount();
			SetCount(previous + 1);
			SetQuantity(GetQuantity() + quantity);
			filledCount++;
			filledQuantity += quantity;
		}
		}

		/// <summary>
		/// Holds everything ApplyQuantityChange needs for a delayed receipt, keyed by the calendar
		/// event that will deliver it.
		/// </summary>
		private readonly record struct ProduceStockEvent(CalendarEvent CalendarEvent, double Quantity, string BomGroupName, string BomName, string ComponentId, string LotId, bool OwnerWasEntity, string OwnerName, string OwnerDisplayName, int TaskId, bool RecordAsOrderReceived, bool ImmediatelyTryAllocate);

		/// <summary>
		/// Records constraint usage per key and per lot. It also records how much of that usage is
		/// applied, meaning the usage that falls within each key's requested quantity on the
		/// tracker.
		/// </summary>
		private sealed class ConstraintLedger
		{

		private readonly InventoryTracker tracker;

		private readonly Dictionary<ReservationKey, double> usageByItem;

		private readonly Dictionary<string, double> usageByLot;

		private readonly Dictionary<ReservationKey, double> appliedByItem;

		private readonly Dictionary<string, double> appliedByLot;

		public ConstraintLedger(InventoryTracker tracker)
		{
			this.tracker = tracker;
			usageByItem = new Dictionary<ReservationKey, double>();
			usageByLot = new Dictionary<string, double>();
			appliedByItem = new Dictionary<ReservationKey, double>();
			appliedByLot = new Dictionary<string, double>();
		}

		/// <summary>
		/// With 5 requested for a key that already has 3 used and 3 applied, adding 4 makes the
		/// usage 7 and the applied amount min(7, 5) = 5. The increment of 2 is added to both the
		/// key's and the lot's applied totals.
		/// </summary>
		internal void RecordUsage(ReservationKey key, double quantity)
		{
			string lotID = key.GetLotId();
			double itemUsage;
			usageByItem.TryGetValue(key, out itemUsage);
			itemUsage = DoubleExtensions.SnapToZero(itemUsage + quantity, 1e-08);
			usageByItem[key] = itemUsage;
			double lotUsage;
			usageByLot.TryGetValue(lotID, out lotUsage);
			lotUsage = DoubleExtensions.SnapToZero(lotUsage + quantity, 1e-08);
			usageByLot[lotID] = lotUsage;
			double requested = tracker.GetQuantityByItem(key);
			double itemApplied;
			appliedByItem.TryGetValue(key, out itemApplied);
			double increment = DoubleExtensions.SnapToZero(Math.Min(itemUsage, requested) - itemApplied, 1e-08);
			appliedByItem[key] = DoubleExtensions.SnapToZero(itemApplied + increment, 1e-08);
			double lotApplied;
			appliedByLot.TryGetValue(lotID, out lotApplied);
			appliedByLot[lotID] = DoubleExtensions.SnapToZero(lotApplied + increment, 1e-08);
		}

		/// <summary>
		/// Returns the lot's usage minus the part applied to other keys. With a lot usage of 7, a
		/// lot applied total of 5 and this key's applied 5, the result is 7.
		/// </summary>
		internal double GetAvailableQuantity(ReservationKey key)
		{
			return GetUsageByLot(key.GetLotId()) - (GetAppliedByLot(key.GetLotId()) - GetAppliedByItem(key));
		}

		internal void Clear()
		{
			usageByItem.Clear();
			usageByLot.Clear();
			appliedByItem.Clear();
			appliedByLot.Clear();
		}

		private double GetUsageByLot(string lotID)
		{
			double quantity;
			usageByLot.TryGetValue(lotID, out quantity);
			return quantity;
		}

		private double GetAppliedByItem(ReservationKey key)
		{
			double quantity;
			appliedByItem.TryGetValue(key, out quantity);
			return quantity;
		}

		private double GetAppliedByLot(string lotID)
		{
			double quantity;
			appliedByLot.TryGetValue(lotID, out quantity);
			return quantity;
		}
		}

		/// <summary>
		/// Gives a replenishment policy the tracker's position and buffer figures. Unset values
		/// read as NaN, and the setters go through the validating Update methods.
		/// </summary>
		private sealed class ReplenishmentContext : ExecutionContextBase, IReplenishmentPolicyContext, IExecutionContext
		{

		private readonly InventoryTracker tracker;

		public double CurrentInventoryPosition
		{
			get
			{
				return tracker.InventoryPosition();
			}
		}

		public double CurrentQualifiedSpikeDemand
		{
			get
			{
				return tracker.QualifiedSpikeDemand() ?? double.NaN;
			} set
			{
				tracker.UpdateQualifiedSpikeDemand(value);
			}
		}

		public double CurrentNetFlowPosition
		{
			get
			{
				return tracker.NetFlowPosition() ?? double.NaN;
			}
		}

		public double CurrentRedZoneSize
		{
			get
			{
				return tracker.RedZoneSize() ?? double.NaN;
			} set
			{
				tracker.UpdateRedZoneSize(value);
			}
		}

		public double CurrentYellowZoneSize
		{
			get
			{
				return tracker.YellowZoneSize() ?? double.NaN;
			} set
			{
				tracker.UpdateYellowZoneSize(value);
			}
		}

		public double CurrentGreenZoneSize
		{
			get
			{
				return tracker.GreenZoneSize() ?? double.NaN;
			} set
			{
				tracker.UpdateGreenZoneSize(value);
			}
		}

		public ReplenishmentContext(ElementRunSpace element, InventoryTracker tracker) : base(element, element.ParentRunSpace, (ObjectInstance)element.ElementDefinition, (IRuntimeEventHandler)element)
		{
			this.tracker = tracker;
		}

		/// <summary>
		/// CreateExecutionContextWithCandidate builds instances through this constructor, which
		/// sets no tracker.
		/// </summary>
		public ReplenishmentContext(ExecutionContextBase context, ObjectRunSpace candidate) : base(context, candidate)
		{
		}

		protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate)
		{
			return new ReplenishmentContext(context, candidate);
		}
		}

		/// <summary>
		/// Measures stock-outs, meaning on-hand stock of 0 or less, as the number of episodes and
		/// the time spent out. stockedOut is 1 while out and 0 otherwise, so it can be multiplied
		/// directly by elapsed time.
		/// </summary>
		private sealed class StockOutTracker
		{

		private readonly InventoryTracker tracker;

		private readonly Calendar calendar;

		private int stockedOut;

		private int stockOutCount;

		private double lastChangeTime;

		private double lastStockOutTime;

		private double accumulatedStockOutTime;

		private double startTime;

		public StockOutTracker(InventoryTracker tracker, Calendar calendar)
		{
			this.tracker = tracker;
			this.calendar = calendar;
		}

		/// <summary>
		/// Starts measuring from now, seeding the stock-out state from the current on-hand
		/// quantity.
		/// </summary>
		internal void Reset()
		{
			double now = CurrentHours();
			stockedOut = tracker.OnHandQuantity() <= 0.0 ? 1 : 0;
			accumulatedStockOutTime = 0.0;
			lastChangeTime = now;
			lastStockOutTime = double.NaN;
			stockOutCount = 0;
			startTime = now;
		}

		/// <summary>
		/// Acts only when on-hand stock crosses zero. A stock-out that ends after a positive
		/// duration is counted and stamped with the time it ended. Flips at that same instant undo
		/// each other: a stock-out ending at hour 5 counts 1, a renewed stock-out at hour 5 takes
		/// that count back, and ending it again at hour 5 restores it.
		/// </summary>
		internal void RecordSample()
		{
			double now = CurrentHours();
			double onHand = tracker.OnHandQuantity();
			if (stockedOut == 0 && onHand <= 0.0 || stockedOut == 1 && onHand > 0.0)
			{
				accumulatedStockOutTime = AccumulatedStockOutTime();
				if (now > lastChangeTime)
				{
					if (stockedOut == 1)
					{
						lastStockOutTime = now;
						stockOutCount++;
					}
				}
				else
				{
					if (now == lastStockOutTime)
					{
						if (stockedOut == 1)
							stockOutCount++;
						else
							stockOutCount--;
					}
				}
				stockedOut = onHand <= 0.0 ? 1 : 0;
				lastChangeTime = now;
			}
		}

		/// <summary>
		/// A stock-out still in progress adds one to the count, once any time has passed since it
		/// began.
		/// </summary>
		internal int GetStockOutCount()
		{
			int completed = stockOutCount;
			int ongoing;
			if (stockedOut == 1 && CurrentHours() > lastChangeTime)
			{
				ongoing = 1;
			}
			else
			{
				ongoing = 0;
			}
			return completed + ongoing;
		}

		internal double GetAverageStockOutDuration()
		{
			int count = GetStockOutCount();
			if (count == 0)
				return double.NaN;
			return GetStockOutTime() / count;
		}

		/// <summary>
		/// Derived from the percentage: 25% of 8 elapsed hours gives 2 hours.
		/// </summary>
		internal double GetStockOutTime()
		{
			return (CurrentHours() - startTime) * (GetStockOutPercentage() / 100.0);
		}

		internal double GetStockOutPercentage()
		{
			double elapsed = CurrentHours() - startTime;
			if (elapsed <= 0.0)
				return 0.0;
			return AccumulatedStockOutTime() / elapsed * 100.0;
		}

		/// <summary>
		/// Adds the still-open interval, counted only while stocked out, to the time accumulated at
		/// earlier changes.
		/// </summary>
		private double AccumulatedStockOutTime()
		{
			double elapsed = CurrentHours() - lastChangeTime;
			return accumulatedStockOutTime + (elapsed <= 0.0 ? 0.0 : stockedOut * elapsed);
		}

		private double CurrentHours()
		{
			return calendar.CurrentHours();
		}
		}
	}
}
