namespace Storage
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using AddInLoading;
	using Allocation;
	using AllocationModel;
	using App.Experiments;
	using App.Inventory;
	using App.Reservations;
	using Bindings;
	using Buffers;
	using Definitions;
	using Localization;
	using LogExpressions;
	using Properties;
	using Routing;
	using Scheduling;
	using Visuals;
	using ElementRunSpace = LogExpressions.ElementRunSpace;
	using ErrorReporter = Properties.ErrorReporter;

	/// <summary>
	/// Runtime instance of an Element that represents Storage.
	/// </summary>
	internal class StorageRunSpaceBase : ElementRunSpace
	{
		[System.Runtime.CompilerServices.SpecialName]
		public DoubleState FirstLevel()
		{
			return (DoubleState)StateRunSpaces[0];
		}

		[System.Runtime.CompilerServices.SpecialName]
		public DoubleState SecondLevel()
		{
			return (DoubleState)StateRunSpaces[1];
		}

		[System.Runtime.CompilerServices.SpecialName]
		public DoubleState ThirdLevel()
		{
			return (DoubleState)StateRunSpaces[2];
		}

		/// <summary>
		/// Inventory in storage.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public double FirstAvailable()
		{
			// Free room in the first measure is the level minus what is already held (committed)
			// and what is promised (pending). For example, level 100, committed 30 and pending 10
			// leave 60. The result can go negative if the level is lowered below current use.
			return FirstLevel().GetValue() - FirstCommitted() - FirstPending();
		}

		/// <summary>
		/// Inventory in the buffer. 
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public double SecondAvailable()
		{
			return SecondLevel().GetValue() - SecondCommitted() - SecondPending();
		}

		/// <summary>
		/// Inventory offsite.
		/// </summary>
		[System.Runtime.CompilerServices.SpecialName]
		public double ThirdAvailable()
		{
			return ThirdLevel().GetValue() - ThirdCommitted() - ThirdPending();
		}

		private readonly EntryQueue<ExecutionArgs> quantities;
		[System.Runtime.CompilerServices.SpecialName]
		public EntryQueue<ExecutionArgs> Quantities()
		{
			return this.quantities;
		}

		private double firstCommitted;
		[System.Runtime.CompilerServices.SpecialName]
		public double FirstCommitted()
		{
			return firstCommitted;
		}

		/// <summary>
		/// Inventory in storage.
		/// </summary>
		internal void AdjustFirstCommitted(double amount)
		{
			if (double.IsNaN(amount)) return;
			// Drift smaller than 1e-8 is snapped to exactly zero, so add/remove pairs return to 0
			// and equality checks elsewhere stay exact. Observers still receive the raw, unsnapped
			// amount.
			this.firstCommitted = DoubleExtensions.SnapToZero(this.firstCommitted + amount, 0.00000001);
			foreach (var observer in this.observers)
				observer.AddOutflowA(amount);
		}

		private double secondCommitted;
		[System.Runtime.CompilerServices.SpecialName]
		public double SecondCommitted()
		{
			return secondCommitted;
		}

		/// <summary>
		/// Inventory in the buffer.
		/// </summary>
		internal void AdjustSecondCommitted(double amount)
		{
			// Same rule as the first measure: NaN is ignored, tiny residue snaps to zero, and
			// observers get the raw delta.
			if (double.IsNaN(amount)) return;
			this.secondCommitted = DoubleExtensions.SnapToZero(this.secondCommitted + amount, 0.00000001);
			foreach (var observer in this.observers)
				observer.AddOutflowB(amount);
		}

		private double thirdCommitted;
		[System.Runtime.CompilerServices.SpecialName]
		public double ThirdCommitted()
		{
			return thirdCommitted;
		}

		/// <summary>
		/// Inventory offsite.
		/// </summary>
		internal void AdjustThirdCommitted(double amount)
		{
			if (double.IsNaN(amount)) return;
			this.thirdCommitted = DoubleExtensions.SnapToZero(this.thirdCommitted + amount, 0.00000001);
			foreach (var observer in this.observers)
				observer.AddOutflowC(amount);
		}

		private readonly ReadOnlyListView<StockReservation> requestsView;
		[System.Runtime.CompilerServices.SpecialName]
		public ReadOnlyListView<StockReservation> Requests()
		{
			return this.requestsView;
		}

		private double firstPending;
		[System.Runtime.CompilerServices.SpecialName]
		public double FirstPending()
		{
			return firstPending;
		}

		internal void AdjustFirstPending(double amount)
		{
			// Pending is kept apart from committed so FirstAvailable can subtract both. A NaN
			// amount is dropped without notice.
			if (double.IsNaN(amount)) return;
			this.firstPending = DoubleExtensions.SnapToZero(this.firstPending + amount, 0.00000001);
			foreach (var observer in this.observers)
				observer.AddReservedA(amount);
		}

		private double secondPending;
		[System.Runtime.CompilerServices.SpecialName]
		public double SecondPending()
		{
			return secondPending;
		}

		internal void AdjustSecondPending(double amount)
		{
			if (double.IsNaN(amount)) return;
			this.secondPending = DoubleExtensions.SnapToZero(this.secondPending + amount, 0.00000001);
			foreach (var observer in this.observers)
				observer.AddReservedB(amount);
		}

		private double thirdPending;
		[System.Runtime.CompilerServices.SpecialName]
		public double ThirdPending()
		{
			return thirdPending;
		}

		internal void AdjustThirdPending(double amount)
		{
			if (double.IsNaN(amount)) return;
			this.thirdPending = DoubleExtensions.SnapToZero(this.thirdPending + amount, 0.00000001);
			foreach (var observer in this.observers)
				observer.AddReservedC(amount);
		}

		private readonly Dictionary<InventoryRunSpace, double> inflows = new Dictionary<InventoryRunSpace, double>();
		/// <summary>
		/// Get an amount of <paramref name="materialType"/> in storage.
		/// </summary>
		/// <param name="materialType">Material type for which to get an amount.</param>
		/// <returns>Amount of <paramref name="materialType"/> material type in storage.</returns>
		public double GetInflow(InventoryRunSpace materialType)
		{
			// A null material type reads as zero rather than throwing. A type never added also
			// reads as zero through the TryGetValue default.
			if (materialType == null) return 0;
			this.inflows.TryGetValue(materialType, out var amount);
			return amount;
		}

		private bool contentsChanged;
		/// <summary>
		/// Add an amount of <paramref name="materialType"/> to storage.
		/// </summary>
		/// <param name="materialType">Material type for which to add an amount.</param>
		/// <param name="amount">Amount to be added.</param>
		internal void AddInflow(InventoryRunSpace materialType, double amount)
		{
			if (materialType == null || double.IsNaN(amount)) return;
			// The first sum for a type is stored as given, without snapping. Only later sums are
			// snapped to zero.
			if (this.inflows.TryGetValue(materialType, out var current))
				this.inflows[materialType] = DoubleExtensions.SnapToZero(current + amount, 0.00000001);
			else
				this.inflows.Add(materialType, amount);
			// Marks the cached contents summary as stale, so GetContentsSummary rebuilds it on its
			// next call.
			this.contentsChanged = true;
			// Every inflow also moves the reserved tally by the same amount, so reserved tracks
			// inflow minus outflow per type. RemoveStock checks against that tally.
			this.AddReserved(materialType, amount);

			foreach (var observer in this.observers)
				observer.AddPrimaryAmount(materialType, amount);
		}

		private readonly Dictionary<InventoryRunSpace, double> outflows = new Dictionary<InventoryRunSpace, double>();
		/// <summary>
		/// Get an amount of <paramref name="materialType"/> in the buffer.
		/// </summary>
		/// <param name="materialType">Material type for which to get an amount.</param>
		/// <returns>Amount of <paramref name="materialType"/> material type in the buffer.</returns>
		public double GetOutflow(InventoryRunSpace materialType)
		{
			if (materialType == null) return 0;
			this.outflows.TryGetValue(materialType, out var amount);
			return amount;
		}

		/// <summary>
		/// Add an amount of <paramref name="materialType"/> to the buffer.
		/// </summary>
		/// <param name="materialType">Material type for which to add an amount.</param>
		/// <param name="amount">Amount to be added.</param>
		internal void AddOutflow(InventoryRunSpace materialType, double amount)
		{
			if (materialType == null || double.IsNaN(amount)) return;
			if (this.outflows.TryGetValue(materialType, out var current))
				this.outflows[materialType] = DoubleExtensions.SnapToZero(current + amount, 0.00000001);
			else
				this.outflows.Add(materialType, amount);
			// Outflow lowers the reserved tally. A negative outflow, which undoes a reservation,
			// raises it back.
			this.AddReserved(materialType, -amount);

			foreach (var observer in this.observers)
				observer.AddSecondaryAmount(materialType, amount);
		}

		private readonly Dictionary<InventoryRunSpace, double> reserved = new Dictionary<InventoryRunSpace, double>();
		/// <summary>
		/// Get an committed amount of <paramref name="materialType"/> in storage to storages or outbound movements.
		/// </summary>
		/// <param name="materialType">Material type for which to get an amount.</param>
		/// <returns>Amount of <paramref name="materialType"/> material type in storage committed to storages or outbound movements.</returns>
		public double GetReserved(InventoryRunSpace materialType)
		{
			if (materialType == null) return 0;
			this.reserved.TryGetValue(materialType, out var amount);
			return amount;
		}

		private readonly Dictionary<InventoryRunSpace, double> pending = new Dictionary<InventoryRunSpace, double>();
		/// <summary>
		/// Get an committed amount of <paramref name="materialType"/> in the buffer to storages or outbound movements.
		/// </summary>
		/// <param name="materialType">Material type for which to get an amount.</param>
		/// <returns>Amount of <paramref name="materialType"/> material type in storage committed to storages or outbound movements.</returns>
		public double GetPending(InventoryRunSpace materialType)
		{
			if (materialType == null) return 0;
			this.pending.TryGetValue(materialType, out var amount);
			return amount;
		}

		/// <summary>
		/// Add an amount of <paramref name="materialType"/> committed to storages or outbound movements.
		/// </summary>
		/// <param name="materialType">Material type for which to add an amount.</param>
		/// <param name="amount">Amount to be added.</param>
		internal void AddPending(InventoryRunSpace materialType, double amount)
		{
			// Unlike AddInflow, this does not touch the reserved tally or the contents-changed
			// flag.
			if (materialType == null || double.IsNaN(amount)) return;

			if (this.pending.TryGetValue(materialType, out var current))
				this.pending[materialType] = DoubleExtensions.SnapToZero(current + amount, 0.00000001);
			else
				this.pending.Add(materialType, amount);

			foreach (var observer in this.observers)
				observer.AddQuaternaryAmount(materialType, amount);
		}

		private readonly Dictionary<ExecutionArgs, QueueEntry<ExecutionArgs>> tokenEntries = new Dictionary<ExecutionArgs, QueueEntry<ExecutionArgs>>();
		/// <summary>
		/// Check if there is enough storage for a material batch.
		/// </summary>
		/// <param name="materialType">Material type for which to check available storage.</param>
		/// <param name="amount">Amount of material of a specific type that needs to be stored.</param>
		/// <param name="remaining">Remaining amount of material in storage.</param>
		/// <param name="storageOffset">Amount of stock in storage.</param>
		/// <param name="bufferOffset">Amount of stock in the buffer.</param>
		/// <param name="offsiteOffset">Amount of stock transferred to another location.</param>
		/// <returns>True if <paramref name="amount"/> amount fits within remaining storage, else returns false.</returns>
		public bool CanFulfill(InventoryRunSpace materialType, double amount, out double remaining, double storageOffset = 0, double bufferOffset = 0, double offsiteOffset = 0)
		{
			// Capacity is expressed in material units: remaining room divided by the room one unit
			// takes. For example, 50 free with 2 per unit gives 25 units. A per-unit size of zero
			// or less means this measure never limits, so it becomes infinity.
			var storageCapacity = materialType.GetMinimumLevel() > 0 ? (this.FirstAvailable() - storageOffset) / materialType.GetMinimumLevel() : double.PositiveInfinity;
			var bufferCapacity = materialType.GetReorderPoint() > 0 ? (this.SecondAvailable() - bufferOffset) / materialType.GetReorderPoint() : double.PositiveInfinity;
			var offsiteCapacity = materialType.GetMaximumLevel() > 0 ? (this.ThirdAvailable() - offsiteOffset) / materialType.GetMaximumLevel() : double.PositiveInfinity;

			// The tightest of the three measures sets how many units still fit. If all three
			// per-unit sizes are zero, this stays infinite.
			remaining = Math.Min(Math.Min(storageCapacity, bufferCapacity), offsiteCapacity);

			// amount == 0 - Check whether there is at least 1 available spot in storage
			// remaining > 0 - at least part of the amount can be sent to this storage
			return amount == 0 || (remaining > 0 && (amount < remaining || DoubleExtensions.IsApproximatelyEqual(amount, remaining, 1e-09, 1e-12)));
		}

		/// <summary>
		/// Check if specified <paramref name="materialType"/> amount fits within remaining buffer.
		/// </summary>
		/// <param name="materialType">Material type for which to check available storage.</param>
		/// <param name="amount">Material amount to be checked.</param>
		/// <param name="remaining">Remaining amount of allowed <paramref name="materialType"/> in this storage.</param>
		/// <returns>True if <paramref name="amount"/> amount fits within remaining storage, else returns false.</returns>
		public bool CanFulfillReserved(InventoryRunSpace materialType, double amount, out double remaining)
		{
			// The limit here is the reserved tally for the type, not free room. Amounts already
			// selected for removal therefore cannot be taken twice.
			remaining = this.GetReserved(materialType);
			// amount == 0 - Check whether there is at least 1 available spot in storage
			// remaining > 0 - at least part of the amount can be sent to this storage
			return amount == 0 || (remaining > 0 && (amount < remaining || DoubleExtensions.IsApproximatelyEqual(amount, remaining, 1e-09, 1e-12)));
		}

		/// <summary>
		/// Sends material into this storage.
		/// </summary>
		/// <param name="tokenRunSpace">RunSpace instance.</param>
		/// <param name="materialType">Material type to be transferred to this storage.</param>
		/// <param name="amount">Amount to be transferred to this storage.</param>
		/// <param name="stockQuantSelectionConditionPropertyInstance">SelectionCondition property for stock selection.</param>
		/// <param name="routeIndex">Index of the inbound route for which the thread is created, if inbound destination selector present.</param>
		internal void PutawayStock(TokenRunSpace2 tokenRunSpace, InventoryRunSpace materialType, double amount, ElementHandle<NumericExpression> stockQuantSelectionConditionPropertyInstance, int routeIndex)
		{
			ExecutionArgs stock;
			StockSelection selection;
			string message;
			if (double.IsNaN(amount) || amount <= 0)
			{
				if (tokenRunSpace.TraceFlag == true)
				{
					message = string.Format(ResourceStrings.TraceStorageBinAddingStockQuantityNotAPositiveNumber(), amount, materialType.HierarchicalName, this.HierarchicalName);

					tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, message);
				}

				return;
			}

			// Capacity is checked before any stock is selected or created, so a rejected putaway
			// leaves storage untouched and only traces.
			if (!CanFulfill(materialType, amount, out _))
			{
				if (tokenRunSpace.TraceFlag == true)
				{
					var msg = string.Format(ResourceStrings.StorageBinAddingStockInsufficientCapacityAvailable(), amount, materialType.HierarchicalName, this.HierarchicalName);

					tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
				}

				return;
			}

			// A putaway selection gives its whole amount to the first matching stock, so only the
			// first item is used. The selection is then returned to the pool.
			if (TrySelectStock(Dorvetec.Engine.Materials.Storage.StockReservationType.Putaway, tokenRunSpace, materialType, amount, stockQuantSelectionConditionPropertyInstance, routeIndex, out selection) && selection != null)
			{
				stock = selection.First().Stock();
				GetRunContext().StockSelections().Release(selection);
			}
			else
				stock = CreateToken(tokenRunSpace, materialType);

			AddToStock(tokenRunSpace, amount, stock);
		}
		
		/// <summary>
		/// Sends material into this storage.
		/// </summary>
		/// <param name="tokenRunSpace">RunSpace instance.</param>
		/// <param name="reservation">Material batch to be transferred to this storage.</param>
		internal void PutawayRequest(TokenRunSpace2 tokenRunSpace, StockReservation reservation)
		{
			var amount = reservation.GetQuantity();
			var stock = reservation.GetStockQuant();

			// The reservation is completed before the quantity is added. Any reservation-side
			// bookkeeping therefore runs before the observers see the inflow.
			reservation.Complete(tokenRunSpace);

			AddToStock(tokenRunSpace, amount, stock);
		}

		/// <summary>
		/// Removes <paramref name="amount"/> amount of the <paramref name="materialType"/> material type from storage.
		/// </summary>
		/// <param name="tokenRunSpace">RunSpace instance.</param>
		/// <param name="materialType">Material type to be transferred from this storage.</param>
		/// <param name="amount">Amount to be transferred from this storage.</param>
		/// <param name="stockQuantSelectionConditionPropertyInstance">SelectionCondition property for stock selection.</param>
		/// <param name="routeIndex">Index of the outbound route for which the thread is created, if outbound source selector present.</param>
		internal void RemoveStock(TokenRunSpace2 tokenRunSpace, InventoryRunSpace materialType, double amount, ElementHandle<NumericExpression> stockQuantSelectionConditionPropertyInstance, int routeIndex)
		{
			StockSelection selection;
			string message;
			if (double.IsNaN(amount) || amount <= 0)
			{
				if (tokenRunSpace.TraceFlag == true)
				{
					message = string.Format(ResourceStrings.TraceStorageBinRemovingStockQuantityNotAPositiveNumber(), amount, materialType.HierarchicalName, this.HierarchicalName);

					tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, message);
				}

				return;
			}

			// The reserved check runs first and short-circuits, so TrySelectStock never acquires a
			// selection when the tally is already too low.
			if (!CanFulfillReserved(materialType, amount, out _) || !TrySelectStock(Dorvetec.Engine.Materials.Storage.StockReservationType.Removal, tokenRunSpace, materialType, amount, stockQuantSelectionConditionPropertyInstance, routeIndex, out selection))
			{
				if (tokenRunSpace.TraceFlag == true)
				{
					var msg = string.Format(ResourceStrings.TraceStorageBinRemovingStockInsufficientStockAvailable(), amount, materialType.HierarchicalName, this.HierarchicalName);

					tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
				}

				return;
			}

			if (selection != null)
			{
				// First every selected item is reserved and counted as outflow. Observers see the
				// full removal before any stock is actually taken.
				foreach (var item in selection)
				{
					var stock = item.Stock();
					stock.SetReservedQuantity(stock.ReservedQuantity() + item.Quantity());
					AddOutflow(materialType, item.Quantity());
				}
				// Second pass: each reservation is undone and the outflow reversed, then the stock
				// is removed. The net effect on the reserved tally is the removal alone.
				foreach (var item in selection)
				{
					item.Stock().SetReservedQuantity(DoubleExtensions.SnapToZero(item.Stock().ReservedQuantity() - item.Quantity(), 0.00000001));
					AddOutflow(materialType, -item.Quantity());
					RemoveFromStock(tokenRunSpace, item.Quantity(), item.Stock());

					// If stock selection has been changed at the notification callback,
					// then abandon current selection. Rest should be handled inside the notification callback
					if (selection.Storage() != this)
						break;
				}
				// The selection is released even when the loop exits early.
				GetRunContext().StockSelections().Release(selection);
			}
		}

		/// <summary>
		/// Remove <paramref name="reservation"/> amount from this storage.
		/// </summary>
		/// <param name="tokenRunSpace">RunSpace instance.</param>
		/// <param name="reservation">Material batch to be transferred from this storage.</param>
		internal void ConsumeRequest(TokenRunSpace2 tokenRunSpace, StockReservation reservation)
		{
			var amount = reservation.GetQuantity();
			var stock = reservation.GetStockQuant();

			// As with putaway, the reservation completes before the stock is reduced and possibly
			// destroyed.
			reservation.Complete(tokenRunSpace);

			RemoveFromStock(tokenRunSpace, amount, stock);
		}

		/// <summary>
		/// Adds Stock instance to storage.
		/// </summary>
		/// <param name="tokenRunSpace">RunSpace instance.</param>
		/// <param name="materialType">Material type to be added</param>
		internal ExecutionArgs CreateToken(TokenRunSpace2 tokenRunSpace, InventoryRunSpace materialType)
		{
			var stock = GetRunContext().StockFactory().Create(this, materialType);

			// Without a token run space, the storage's own trace flag decides whether to trace.
			if (tokenRunSpace?.TraceFlag ?? TraceFlag == true)
			{
				var msg = string.Format(ResourceStrings.TraceStorageBinAddingStockQuant(), stock.Identifier(), stock.MaterialType().HierarchicalName, HierarchicalName);

				traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
			}

			// The queue entry is stamped with the current model time and kept in tokenEntries, so
			// DestroyToken can find and release it. Dictionary.Add throws if the same stock is
			// created twice.
			var entry = this.GetRunContext().executionArgsPopulation.Acquire(stock);

			this.Quantities().Insert(entry, this.GetModelContext().CurrentHours());
			tokenEntries.Add(stock, entry);

			foreach (var observer in this.observers)
				observer.PlaceItem(stock);

			// Takes a reference for this storage. DestroyToken or RemoveFromStock drops it again.
			stock.NotifyReferenceAdded();

			return stock;
		}

		/// <summary>
		/// Removes Stock instance from storage.
		/// </summary>
		/// <param name="tokenRunSpace">RunSpace instance.</param>
		/// <param name="stock">Stock to be removed</param>
		/// <param name="notifyRemoved">Notify whether to dereference the stock or not.</param>
		internal bool DestroyToken(TokenRunSpace2 tokenRunSpace, ExecutionArgs stock, bool notifyRemoved = true)
		{
			// A stock leaves storage only when it holds nothing and expects nothing more, and only
			// if this storage owns it. Otherwise this returns false and nothing changes.
			if (stock.Quantity() <= 0 && stock.IncomingQuantity() <= 0 && this.tokenEntries.TryGetValue(stock, out var entry))
			{
				if (tokenRunSpace?.TraceFlag ?? TraceFlag)
				{
					var msg = string.Format(ResourceStrings.TraceStorageBinRemovingStockQuant(), stock.Identifier(), stock.MaterialType().HierarchicalName, this.HierarchicalName);

					this.traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
				}

				// The entry is removed from the queue before it goes back to the pool, so the
				// queue never holds a recycled entry.
				this.Quantities().Remove(entry);
				this.GetRunContext().executionArgsPopulation.Release(entry);
				tokenEntries.Remove(stock);

				foreach (var observer in this.observers)
					observer.RemoveItem(stock);

				// The caller can pass false to drop the reference itself after doing more work
				// with the stock.
				if (notifyRemoved)
					stock.NotifyReferenceRemoved();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Checks whether the given <paramref name="stock"/> item is already added in storage
		/// </summary>
		/// <param name="stock"> Stock item. </param>
		/// <returns> Whether the given <paramref name="stock"/> item is already added in storage </returns>
		internal bool ContainsToken(ExecutionArgs stock)
		{
			return tokenEntries.ContainsKey(stock);
		}

		private readonly List<StockReservation> requests = new List<StockReservation>();
		/// <summary>
		/// Adds a material batch changing storages.
		/// </summary>
		/// <param name="reservation">Material batch to be added.</param>
		internal void AddRequest(StockReservation reservation)
		{
			this.requests.Add(reservation);

			foreach (var observer in this.observers)
				observer.AttachFlow(reservation);
		}

		/// <summary>
		/// Removes a material batch changing storages.
		/// </summary>
		/// <param name="reservation">Material batch to be removed.</param>
		internal void RemoveRequest(StockReservation reservation)
		{
			this.requests.Remove(reservation);

			foreach (var observer in this.observers)
				observer.DetachFlow(reservation);
		}

		private readonly List<(double, Color)> contentsSummary = new List<(double, Color)>();
		/// <summary>
		/// Returns a sequence of each stock value and the color of its material type.
		/// </summary>
		/// <returns>A sequence of decimal values representing area and a parallel sequence of corresponding colors.</returns>
		public List<(double, Color)> GetContentsSummary()
		{
			// The summary is rebuilt only after AddInflow marks a change. Otherwise the same list
			// instance is returned, so callers must not keep or edit it.
			if (this.contentsChanged)
			{
				this.contentsSummary.Clear();

				using (var enumerator = Quantities().CreateEnumerator())
					while (enumerator.MoveNext())
					{
						var stock = enumerator.Current.GetItem();

						// Each area is the stock quantity times the per-unit first-measure size.
						// For example, 4 units at 2.5 give 10.
						this.contentsSummary.Add((stock.Quantity() * stock.MaterialType().GetMinimumLevel(), stock.MaterialType().DisplayColor));
					}

				this.contentsChanged = false;
			}

			return this.contentsSummary;
		}

		private readonly List<StorageGroup> observers = new List<StorageGroup>();
		/// <summary>
		/// Adds a <see cref="StorageGroup"/> object.
		/// </summary>
		/// <param name="observer">Metric handler instance.</param>
		/// <returns>Whether the metric tracker is added with success.</returns>
		internal bool AddObserver(StorageGroup observer)
		{
			// The observer is recorded even if AddExclusiveUnit returns false; the return value
			// only reports that result.
			this.observers.Add(observer);
			return observer.AddExclusiveUnit(this);
		}

		/// <summary>
		/// Removes <see cref="StorageGroup"/> object.
		/// </summary>
		internal void RemoveObserver(StorageGroup observer)
		{
			this.observers.Remove(observer);

			observer.RemoveExclusiveUnit(this);
		}

		public override void Clear(DisplayMode ecfState)
		{
			// This loop ends only if each UnlinkUnit call removes this storage from the observers
			// list. In the other modes, observers are simply dropped without being unlinked.
			if (ecfState == DisplayMode.Mode1 || ecfState == DisplayMode.Mode2)
				while (observers.Count > 0)
					observers[0].UnlinkUnit(this);

			this.observers.Clear();
			this.inflows.Clear();
			this.outflows.Clear();
			this.reserved.Clear();
			this.pending.Clear();
			this.requests.Clear();

			// Queue entries are not released here; only the lookup map is cleared.
			this.tokenEntries.Clear();
			this.contentsSummary.Clear();
			this.contentsChanged = false;

			base.Clear(ecfState);	
		}

		private readonly StorageBinElement storageBin;
		private double lastFirstLevel;
		private double lastSecondLevel;
		private double lastThirdLevel;

		public StorageRunSpaceBase(ObjectRunSpace objectRunSpace, ModelRun modelRun, ModelElement element) : base(objectRunSpace, modelRun, element)
		{
			storageBin = (StorageBinElement)element;

			// Level changes are pushed to observers as deltas through these subscriptions, so the
			// state objects must exist before construction.
			this.FirstLevel().AddSubscription(new RuleVisitor(this.OnFirstLevelChanged), null);
			this.SecondLevel().AddSubscription(new RuleVisitor(this.OnSecondLevelChanged), null);
			this.ThirdLevel().AddSubscription(new RuleVisitor(this.OnThirdLevelChanged), null);

			// The queue draws entries from the same run-context pool that CreateToken acquires
			// from and DestroyToken releases to.
			quantities = new EntryQueue<ExecutionArgs>(this.GetRunContext().executionArgsPopulation);
			requestsView = ReadOnlyListExtensions.AsReadOnly(requests);
		}

		public override void Initialize(bool ecfFromStart, bool ecfPreserveState)
		{
			base.Initialize(ecfFromStart, ecfPreserveState);

			// Levels and committed amounts are reset only on a fresh start; a preserved run keeps
			// them. Pending amounts are not reset here.
			if (ecfFromStart)
			{
				FirstLevel().SetValue(storageBin.VolumeReference().Evaluate(this, ParentRunSpace));
				SecondLevel().SetValue(storageBin.WeightReference().Evaluate(this, ParentRunSpace));
				ThirdLevel().SetValue(storageBin.TotalReference().Evaluate(this, ParentRunSpace));
				
				firstCommitted = 0;
				secondCommitted = 0;
				thirdCommitted = 0;
				// Leftover stock entries from a previous run are drained in FIFO order.
				Quantities().Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);
			}
		}

		private void OnSecondLevelChanged(StateInstance state)
		{
			// A negative or NaN level is reported but still applied, and a delta is still computed
			// from it.
			if (double.IsNaN(SecondLevel().GetValue()) || 0 > SecondLevel().GetValue())
				ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentNegativeOrNotANumberException(), SecondLevel().GetHierarchicalName(), SecondLevel().GetValue()));

			// The delta is measured against the last level seen, which starts at 0. The first
			// assignment of 100 therefore sends +100 to the observers.
			double delta = SecondLevel().GetValue() - lastSecondLevel;

			if (delta != 0)
			{
				lastSecondLevel = SecondLevel().GetValue();

				foreach (var observer in this.observers)
					observer.AddInflowB(delta);
			}
		}

		private void OnFirstLevelChanged(StateInstance state)
		{
			if (double.IsNaN(FirstLevel().GetValue()) || 0 > FirstLevel().GetValue())
				ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentNegativeOrNotANumberException(), FirstLevel().GetHierarchicalName(), FirstLevel().GetValue()));

			double delta = FirstLevel().GetValue() - lastFirstLevel;

			if (delta != 0)
			{
				lastFirstLevel = FirstLevel().GetValue();

				foreach (var observer in this.observers)
					observer.AddInflowA(delta);
			}
		}

		private void OnThirdLevelChanged(StateInstance state)
		{
			if (double.IsNaN(ThirdLevel().GetValue()) || 0 > ThirdLevel().GetValue())
				ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorRuntimeStateAssignmentNegativeOrNotANumberException(), ThirdLevel().GetHierarchicalName(), ThirdLevel().GetValue()));

			double delta = ThirdLevel().GetValue() - lastThirdLevel;

			if (delta != 0)
			{
				lastThirdLevel = ThirdLevel().GetValue();

				foreach (var observer in this.observers)
					observer.AddInflowC(delta);
			}
		}

		private void AddToStock(TokenRunSpace2 tokenRunSpace, double amount, ExecutionArgs stock)
		{
			if (tokenRunSpace.TraceFlag == true)
			{
				var msg = string.Format(
							ResourceStrings.StorageBinAddingStock(), amount, stock.MaterialType().HierarchicalName,
							stock.Identifier(), this.HierarchicalName
						);

				tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
			}

			// Committed room grows by the amount times each per-unit size. For example, 3 units at
			// size 2 add 6 to the first measure. The inflow then updates the reserved tally and
			// the observers.
			stock.SetQuantity(stock.Quantity() + amount);
			this.AdjustFirstCommitted(amount * stock.MaterialType().GetMinimumLevel());
			this.AdjustSecondCommitted(amount * stock.MaterialType().GetReorderPoint());
			this.AdjustThirdCommitted(amount * stock.MaterialType().GetMaximumLevel());
			this.AddInflow(stock.MaterialType(), amount);
			((AddStockInstance)tokenRunSpace.traceInfo).FinalizeExecution(tokenRunSpace, stock);
		}

		private void RemoveFromStock(TokenRunSpace2 tokenRunSpace, double amount, ExecutionArgs stock)
		{
			if (tokenRunSpace.TraceFlag == true)
			{
				var msg = string.Format(
							ResourceStrings.TraceStorageBinRemovingStock(), amount, stock.MaterialType().HierarchicalName,
							stock.Identifier(), this.HierarchicalName
						);

				tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
			}

			// Quantity snaps to zero below 1e-8, so the DestroyToken emptiness test sees exactly 0
			// after a full removal.
			stock.SetQuantity(DoubleExtensions.SnapToZero(stock.Quantity() - amount, 0.00000001));
			this.AdjustFirstCommitted(-amount * stock.MaterialType().GetMinimumLevel());
			this.AdjustSecondCommitted(-amount * stock.MaterialType().GetReorderPoint());
			this.AdjustThirdCommitted(-amount * stock.MaterialType().GetMaximumLevel());
			this.AddInflow(stock.MaterialType(), -amount);

			// The reference is kept until the stock quantity has been saved to the trace info. It
			// is dropped afterwards, so the stock stays valid for that call.
			var removed = this.DestroyToken(tokenRunSpace, stock, false);
			((RemoveStockInstance)tokenRunSpace.traceInfo).SaveStockQuantity(tokenRunSpace, stock);

			if (removed)
				stock.NotifyReferenceRemoved();
		}

		private bool TrySelectStock(Dorvetec.Engine.Materials.Storage.StockReservationType reservationType, TokenRunSpace2 tokenRunSpace, InventoryRunSpace materialType, double amount, ElementHandle<NumericExpression> stockQuantSelectionConditionPropertyInstance, int routeIndex, out StockSelection selection)
		{
			selection = null;

			// A zero or negative amount never acquires a selection.
			if (amount <= 0)
				return false;

			// The condition is evaluated per stock only when the property reports that one is set.
			// Otherwise every stock of the type qualifies.
			var hasCondition = stockQuantSelectionConditionPropertyInstance.ResolveFlag(tokenRunSpace, tokenRunSpace.ParentRunSpace, routeIndex);
			selection = GetRunContext().StockSelections().Acquire(this);

			var remaining = amount;
			using (var enumerator = Quantities().CreateEnumerator())
				while (enumerator.MoveNext())
				{
					var stock = enumerator.Current.GetItem();

					// Putaway accepts any stock of the type. Removal skips stock with no available
					// quantity.
					if (stock.MaterialType() == materialType && (reservationType == Dorvetec.Engine.Materials.Storage.StockReservationType.Putaway || stock.AvailableQuantity() > 0) && (!hasCondition || stockQuantSelectionConditionPropertyInstance.Resolve(tokenRunSpace, tokenRunSpace.ParentRunSpace, stock, routeIndex) > 0))
					{
						// Putaway puts the whole remainder on the first match. Removal takes at
						// most what each stock has available. For example, asking for 5 from
						// stocks with 3 and 4 gives 3 + 2.
						var quantity = reservationType == Dorvetec.Engine.Materials.Storage.StockReservationType.Putaway ? remaining : Math.Min(remaining, stock.AvailableQuantity());
						selection.Add(new StockSelectionItem(stock, quantity));

						remaining = DoubleExtensions.SnapToZero(remaining - quantity, 0.00000001);
						// The walk stops once the request is covered, so later stocks are not
						// evaluated against the condition.
						if (remaining == 0) break;
					}
				}

			// A partial match counts as failure: the selection goes back to the pool and the out
			// value is null.
			if (remaining > 0)
			{
				this.GetRunContext().StockSelections().Release(selection);
				selection = null;
				return false;
			}

			if (tokenRunSpace.TraceFlag == true)
				foreach (var item in selection)
				{
					var msg = reservationType == Dorvetec.Engine.Materials.Storage.StockReservationType.Putaway
						? string.Format(
							ResourceStrings.TraceStorageBinAddingStockSelectingStockQuant(), item.Stock().Identifier(), this.HierarchicalName,
							item.Quantity(), materialType.HierarchicalName
						)
						: string.Format(
							ResourceStrings.TraceStorageBinRemovingStockSelectingStockQuant(), item.Stock().Identifier(), this.HierarchicalName,
							item.Quantity(), materialType.HierarchicalName
						);

					tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0, msg);
				}

			return true;
		}

		private void AddReserved(InventoryRunSpace materialType, double amount)
		{
			if (materialType == null || double.IsNaN(amount)) return;

			// Tiny residues are snapped to zero on update. A first entry is stored as given.
			if (this.reserved.TryGetValue(materialType, out var current))
			{
				this.reserved[materialType] = DoubleExtensions.SnapToZero(current + amount, 0.00000001);
				return;
			}

			this.reserved.Add(materialType, amount);
		}
	}
}
