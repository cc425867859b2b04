/*
 * Keeps running totals for a storage area that gathers other storage areas and storage bins listed
 * in its instance rows. On a first run, Initialize reads each row and calls LinkGroup or LinkUnit.
 * These copy the linked element's nine scalar totals, queued items, per-inventory amounts and
 * attached flows into this group. Every Add, PlaceItem, RemoveItem, AttachFlow and DetachFlow call
 * then repeats itself on each group in childGroups, so a change reaches every group that linked
 * this one, directly or through further links. The exclusive group and bin sets reject a second
 * path to the same element. CanTake and CanTakeUpTo answer capacity questions from the totals, and
 * Clear undoes links and empties the collections.
 */
using System.Collections.Generic;
using System.Drawing;
using Allocation;
using AllocationModel;
using App.Experiments;
using App.Inventory;
using Buffers;
using Descriptors;
using Localization;
using LogExpressions;
using Properties;
using Routing;
using Scheduling;
using Visuals;
using ErrorReporter = Properties.ErrorReporter;

namespace Storage
{

	/// <summary>
	/// In this class, childGroups holds the groups that linked this one, because LinkGroup calls
	/// group.AddChildGroup(this). Propagation therefore runs from a linked group outward to each
	/// group that contains it.
	/// </summary>
	internal class StorageGroup : ElementRunSpace
	{

		public StorageGroup(ObjectRunSpace owner, ModelRun modelRun, ModelElement element) : base(owner, modelRun, element)
		{
			// The cast throws InvalidCastException if the element is not a StorageAreaInstance.
			storageArea = (StorageAreaInstance)element;
			linkedGroupsView = ReadOnlyListExtensions.AsReadOnly(linkedGroups);
			linkedUnitsView = ReadOnlyListExtensions.AsReadOnly(linkedUnits);
			exclusiveGroupsView = ReadOnlyListExtensions.AsReadOnly(exclusiveGroups);
			exclusiveUnitsView = ReadOnlyListExtensions.AsReadOnly(exclusiveUnits);
			// Contents is built over the run context's executionArgsPopulation, the same pool that
			// PlaceItem acquires entries from and RemoveItem releases them to.
			contents = new EntryQueue<ExecutionArgs>(GetRunContext().executionArgsPopulation);
			attachedFlowsView = ReadOnlyListExtensions.AsReadOnly(attachedFlows);
		}

		public override void Initialize(bool isFirstRun, bool isFirstRunInSequence)
		{
			base.Initialize(isFirstRun, isFirstRunInSequence);
			// On later runs this method does nothing beyond base.Initialize, so links and totals
			// built here carry over unless Clear removed them.
			if (isFirstRun)
			{
				inflowA = 0.0;
				inflowB = 0.0;
				inflowC = 0.0;
				outflowA = 0.0;
				outflowB = 0.0;
				outflowC = 0.0;
				reservedA = 0.0;
				reservedB = 0.0;
				reservedC = 0.0;
				// Drains queued entries before the links below place items again, so items from an
				// earlier pass are not counted twice in Contents.
				Contents.Drain(Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut);
				// The row count is read once. Each row names one element: column 0 gives its kind,
				// column 1 a storage area and column 2 a storage bin.
				for (int count = storageArea.GetInstanceReference().GetRowCount(this, ParentRunSpace, this), row = 0; row < count; row++)
				{
					using (ResolutionScope scope = storageArea.GetInstanceReference().CreateRowScope(row, this, ParentRunSpace, this, StatisticsOption.Option0))
					{
						ElementHandle<EnumGridProperty> typeHandle = scope.CreateHandle<EnumGridProperty>(0);
						Dorvetec.DorvetecEnums.StorageLocationType locationType = (Dorvetec.DorvetecEnums.StorageLocationType)typeHandle.ResolveEnum(this, ParentRunSpace, row);
						// Any other location type is ignored, and a row whose element resolves to
						// null links nothing.
						switch (locationType)
						{
							case Dorvetec.DorvetecEnums.StorageLocationType.StorageArea:
								StorageGroup group = ElementResolver.ResolveSpecificElementByProperty<StorageGroup, ElementPropertyInstance>(this, scope.CreateHandle<ElementPropertyInstance>(1), row, false, false);
								if (group != null)
									LinkGroup(group);
								break;
							case Dorvetec.DorvetecEnums.StorageLocationType.StorageBin:
								StorageRunSpaceBase unit = ElementResolver.ResolveSpecificElementByProperty<StorageRunSpaceBase, ElementPropertyInstance>(this, scope.CreateHandle<ElementPropertyInstance>(2), row, false, false);
								if (unit != null)
									LinkUnit(unit);
								break;
						}
					}
				}
			}
		}

		public double InflowA
		{
			get { return inflowA; }
		}

		internal void AddInflowA(double value)
		{
			// A NaN delta is dropped so it cannot spoil this total and every total fed from it.
			// The sum goes through SnapToZero with tolerance 1e-08. Each child then receives the
			// raw delta, not the snapped total, and repeats the same steps.
			if (double.IsNaN(value))
				return;
			inflowA = DoubleExtensions.SnapToZero(inflowA + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddInflowA(value);
		}

		public double InflowB
		{
			get { return inflowB; }
		}

		internal void AddInflowB(double value)
		{
			// Same pattern as AddInflowA: skip NaN, snap the sum, forward the raw delta to every
			// group in childGroups.
			if (double.IsNaN(value))
				return;
			inflowB = DoubleExtensions.SnapToZero(inflowB + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddInflowB(value);
		}

		public double InflowC
		{
			get { return inflowC; }
		}

		internal void AddInflowC(double value)
		{
			if (double.IsNaN(value))
				return;
			inflowC = DoubleExtensions.SnapToZero(inflowC + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddInflowC(value);
		}

		public double AvailableA
		{
			// Example: InflowA 50, OutflowA 20 and ReservedA 10 give AvailableA 20. Nothing here
			// caps outflow or reservations, so the result can be negative.
			get { return InflowA - OutflowA - ReservedA; }
		}

		public double AvailableB
		{
			get { return InflowB - OutflowB - ReservedB; }
		}

		public double AvailableC
		{
			get { return InflowC - OutflowC - ReservedC; }
		}

		public EntryQueue<ExecutionArgs> Contents
		{
			get { return contents; }
		}

		public double OutflowA
		{
			get { return outflowA; }
		}

		internal void AddOutflowA(double value)
		{
			// Outflow and reserved totals follow the same skip-NaN, snap, forward pattern as the
			// inflow totals.
			if (double.IsNaN(value))
				return;
			outflowA = DoubleExtensions.SnapToZero(outflowA + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddOutflowA(value);
		}

		public double OutflowB
		{
			get { return outflowB; }
		}

		internal void AddOutflowB(double value)
		{
			if (double.IsNaN(value))
				return;
			outflowB = DoubleExtensions.SnapToZero(outflowB + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddOutflowB(value);
		}

		public double OutflowC
		{
			get { return outflowC; }
		}

		internal void AddOutflowC(double value)
		{
			if (double.IsNaN(value))
				return;
			outflowC = DoubleExtensions.SnapToZero(outflowC + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddOutflowC(value);
		}

		public ReadOnlyListView<StockReservation> AttachedFlows
		{
			get { return attachedFlowsView; }
		}

		public double ReservedA
		{
			get { return reservedA; }
		}

		internal void AddReservedA(double value)
		{
			if (double.IsNaN(value))
				return;
			reservedA = DoubleExtensions.SnapToZero(reservedA + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddReservedA(value);
		}

		public double ReservedB
		{
			get { return reservedB; }
		}

		internal void AddReservedB(double value)
		{
			if (double.IsNaN(value))
				return;
			reservedB = DoubleExtensions.SnapToZero(reservedB + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddReservedB(value);
		}

		public double ReservedC
		{
			get { return reservedC; }
		}

		internal void AddReservedC(double value)
		{
			if (double.IsNaN(value))
				return;
			reservedC = DoubleExtensions.SnapToZero(reservedC + value, 1e-08);
			foreach (StorageGroup group in childGroups)
				group.AddReservedC(value);
		}

		public double GetPrimaryAmount(InventoryRunSpace inventory)
		{
			// A null inventory reads as 0 rather than throwing.
			if (inventory == null)
				return 0.0;
			double amount;
			// TryGetValue leaves amount at 0 for a missing key, so an inventory never added reads
			// as 0.
			primaryAmounts.TryGetValue(inventory, out amount);
			return amount;
		}

		internal void AddPrimaryAmount(InventoryRunSpace inventory, double value)
		{
			if (inventory == null || double.IsNaN(value))
				return;
			double previousValue;
			// A new key stores the value unsnapped; only later sums go through SnapToZero.
			if (primaryAmounts.TryGetValue(inventory, out previousValue))
				primaryAmounts[inventory] = DoubleExtensions.SnapToZero(previousValue + value, 1e-08);
			else
				primaryAmounts.Add(inventory, value);
			// Marks the color cache stale so the next GetColorLevels call rebuilds it.
			areColorLevelsDirty = true;
			// Tertiary receives +value here and −value from AddSecondaryAmount, so per inventory
			// it tracks primary minus secondary. Example: primary 8 and secondary 3 leave tertiary
			// 5.
			AddTertiaryAmount(inventory, value);
			// Each child's own AddPrimaryAmount updates that child's tertiary amount, which is why
			// AddTertiaryAmount does not recurse.
			foreach (StorageGroup group in childGroups)
				group.AddPrimaryAmount(inventory, value);
		}

		public double GetSecondaryAmount(InventoryRunSpace inventory)
		{
			if (inventory == null)
				return 0.0;
			double amount;
			secondaryAmounts.TryGetValue(inventory, out amount);
			return amount;
		}

		internal void AddSecondaryAmount(InventoryRunSpace inventory, double value)
		{
			if (inventory == null || double.IsNaN(value))
				return;
			double previousValue;
			if (secondaryAmounts.TryGetValue(inventory, out previousValue))
				secondaryAmounts[inventory] = DoubleExtensions.SnapToZero(previousValue + value, 1e-08);
			else
				secondaryAmounts.Add(inventory, value);
			// Subtracts the secondary delta from tertiary, keeping tertiary equal to primary minus
			// secondary.
			AddTertiaryAmount(inventory, -value);
			foreach (StorageGroup group in childGroups)
				group.AddSecondaryAmount(inventory, value);
		}

		public double GetTertiaryAmount(InventoryRunSpace inventory)
		{
			if (inventory == null)
				return 0.0;
			double amount;
			tertiaryAmounts.TryGetValue(inventory, out amount);
			return amount;
		}

		public double GetQuaternaryAmount(InventoryRunSpace inventory)
		{
			if (inventory == null)
				return 0.0;
			double amount;
			quaternaryAmounts.TryGetValue(inventory, out amount);
			return amount;
		}

		/// <summary>
		/// Quaternary amounts stand apart and feed neither tertiary nor the color cache.
		/// </summary>
		internal void AddQuaternaryAmount(InventoryRunSpace inventory, double value)
		{
			if (inventory == null || double.IsNaN(value))
				return;
			double previousValue;
			if (quaternaryAmounts.TryGetValue(inventory, out previousValue))
				quaternaryAmounts[inventory] = DoubleExtensions.SnapToZero(previousValue + value, 1e-08);
			else
				quaternaryAmounts.Add(inventory, value);
			foreach (StorageGroup group in childGroups)
				group.AddQuaternaryAmount(inventory, value);
		}

		/// <summary>
		/// Requires a non-null inventory, since its three factors are read directly. Each factor
		/// above 0 turns one available total, less the matching required amount, into a count of
		/// units. A factor of 0 or less removes that limit by yielding infinity, and
		/// availableAmount is the smallest of the three.
		/// </summary>
		public bool CanTake(InventoryRunSpace inventory, double value, out double availableAmount, double requiredA = 0, double requiredB = 0, double requiredC = 0)
		{
			// Example: AvailableA 100, requiredA 20, minimum level 4 give 20. A reorder point of 0
			// gives infinity. AvailableC 30 with maximum level 2 gives 15. availableAmount is then
			// 15, so a value of 15 passes and 16 fails.
			double availableByA = (inventory.GetMinimumLevel() > 0 ? (AvailableA - requiredA) / inventory.GetMinimumLevel() : double.PositiveInfinity);
			double availableByB = (inventory.GetReorderPoint() > 0 ? (AvailableB - requiredB) / inventory.GetReorderPoint() : double.PositiveInfinity);
			double availableByC = (inventory.GetMaximumLevel() > 0 ? (AvailableC - requiredC) / inventory.GetMaximumLevel() : double.PositiveInfinity);
			availableAmount = System.Math.Min(System.Math.Min(availableByA, availableByB), availableByC);

			// A value of 0 always passes, even when availableAmount is 0 or negative. Otherwise
			// availableAmount must be positive, and value must be below it or approximately equal
			// within the 1e-9 and 1e-12 tolerances. If all three factors are 0, availableAmount is
			// infinity and any value passes.
			return value == 0 || availableAmount > 0 && (value < availableAmount || DoubleExtensions.IsApproximatelyEqual(value, availableAmount, 1e-9, 1e-12));
		}

		public bool CanTakeUpTo(InventoryRunSpace inventory, double value, out double availableAmount)
		{
			// Limits by the tertiary amount, primary minus secondary, for this inventory. A null
			// or unseen inventory yields 0, so only a value of 0 passes.
			availableAmount = GetTertiaryAmount(inventory);

			return value == 0 || availableAmount > 0 && (value < availableAmount || DoubleExtensions.IsApproximatelyEqual(value, availableAmount, 1e-9, 1e-12));
		}

		/// <summary>
		/// Adds child to childGroups only after the exclusivity checks pass. The
		/// child inherits this group and every group and bin already exclusive to this group; a
		/// second path to the same group or bin fails here.
		/// </summary>
		internal bool AddChildGroup(StorageGroup child)
		{
			if (!child.AddExclusiveGroup(this))
				return false;
			foreach (StorageGroup group in exclusiveGroups)
			{
				if (!child.AddExclusiveGroup(group))
					return false;
			}
			foreach (StorageRunSpaceBase unit in exclusiveUnits)
			{
				if (!child.AddExclusiveUnit(unit))
					return false;
			}
			// The child enters childGroups only after every check passed, so propagation to it
			// starts only for an accepted link.
			childGroups.Add(child);
			return true;
		}

		/// <summary>
		/// Removal runs no checks. Each RemoveExclusive call on the child also recurses into the
		/// child's own childGroups.
		/// </summary>
		internal void RemoveChildGroup(StorageGroup child)
		{
			childGroups.Remove(child);
			child.RemoveExclusiveGroup(this);
			foreach (StorageGroup group in exclusiveGroups)
				child.RemoveExclusiveGroup(group);
			foreach (StorageRunSpaceBase unit in exclusiveUnits)
				child.RemoveExclusiveUnit(unit);
		}

		public ReadOnlyListView<StorageGroup> LinkedGroups
		{
			get { return linkedGroupsView; }
		}

		internal void LinkGroup(StorageGroup group)
		{
			// AddChildGroup rejects a group already seen in this group's exclusive set, which
			// covers both duplicate links and cycles. On failure nothing is added to linkedGroups,
			// to any total or to the parent's childGroups list.
			if (!group.AddChildGroup(this))
				return;
			// From here on, later deltas on group reach this through group.childGroups. The lines
			// below copy group's current state once.
			linkedGroups.Add(group);
			linkedGroupSet.Add(group);
			// Adding to this also forwards each delta to this group's childGroups, so outer groups
			// receive the linked group's totals as well.
			AddInflowA(group.InflowA);
			AddInflowB(group.InflowB);
			AddInflowC(group.InflowC);
			AddOutflowA(group.OutflowA);
			AddOutflowB(group.OutflowB);
			AddOutflowC(group.OutflowC);
			AddReservedA(group.ReservedA);
			AddReservedB(group.ReservedB);
			AddReservedC(group.ReservedC);
			// group.Contents already holds the items group received from its own links, so nested
			// items arrive through this one level.
			using (EntryQueue<ExecutionArgs>.EntryEnumerator entries = group.Contents.CreateEnumerator())
			{
				while (entries.MoveNext())
				{
					ExecutionArgs item = entries.Current.GetItem();
					PlaceItem(item);
					AddPrimaryAmount(item.MaterialType(), item.Quantity());
					AddSecondaryAmount(item.MaterialType(), item.ReservedQuantity());
					AddQuaternaryAmount(item.MaterialType(), item.IncomingQuantity());
				}
			}
			// Flows gathered by group, including those from its own links, are attached here and
			// forwarded outward by AttachFlow.
			using (ReadOnlyListView<StockReservation>.ListViewEnumerator flows = group.AttachedFlows.GetListEnumerator())
			{
				while (flows.MoveNext())
				{
					StockReservation flow = flows.CurrentItem;
					AttachFlow(flow);
				}
			}
		}

		internal void UnlinkGroup(StorageGroup group)
		{
			// Subtracting group's current values undoes the link exactly. Every change to group
			// after LinkGroup also reached this through childGroups, so the current values match
			// what this holds from group.
			group.RemoveChildGroup(this);
			linkedGroups.Remove(group);
			linkedGroupSet.Remove(group);
			AddInflowA(-group.InflowA);
			AddInflowB(-group.InflowB);
			AddInflowC(-group.InflowC);
			AddOutflowA(-group.OutflowA);
			AddOutflowB(-group.OutflowB);
			AddOutflowC(-group.OutflowC);
			AddReservedA(-group.ReservedA);
			AddReservedB(-group.ReservedB);
			AddReservedC(-group.ReservedC);
			using (EntryQueue<ExecutionArgs>.EntryEnumerator entries = group.Contents.CreateEnumerator())
			{
				while (entries.MoveNext())
				{
					ExecutionArgs item = entries.Current.GetItem();
					// RemoveItem indexes placedItems, so each item must have been placed here;
					// otherwise the dictionary throws KeyNotFoundException.
					RemoveItem(item);
					AddPrimaryAmount(item.MaterialType(), -item.Quantity());
					AddSecondaryAmount(item.MaterialType(), -item.ReservedQuantity());
					AddQuaternaryAmount(item.MaterialType(), -item.IncomingQuantity());
				}
			}
			using (ReadOnlyListView<StockReservation>.ListViewEnumerator flows = group.AttachedFlows.GetListEnumerator())
			{
				while (flows.MoveNext())
				{
					StockReservation flow = flows.CurrentItem;
					DetachFlow(flow);
				}
			}
		}

		internal bool IsLinkedGroup(StorageGroup group)
		{
			return linkedGroupSet.Contains(group);
		}

		public ReadOnlyListView<StorageRunSpaceBase> ChildUnits
		{
			get { return linkedUnitsView; }
		}

		internal void LinkUnit(StorageRunSpaceBase unit)
		{
			// When AddObserver returns false, nothing is recorded and no totals change.
			if (!unit.AddObserver(this))
				return;
			linkedUnits.Add(unit);
			linkedUnitSet.Add(unit);
			// Maps the unit's three levels to inflow, its committed amounts to outflow and its
			// pending amounts to reserved.
			AddInflowA(unit.FirstLevel().GetValue());
			AddInflowB(unit.SecondLevel().GetValue());
			AddInflowC(unit.ThirdLevel().GetValue());
			AddOutflowA(unit.FirstCommitted());
			AddOutflowB(unit.SecondCommitted());
			AddOutflowC(unit.ThirdCommitted());
			AddReservedA(unit.FirstPending());
			AddReservedB(unit.SecondPending());
			AddReservedC(unit.ThirdPending());
			// Items come from the unit's Quantities queue and flows from its Requests list,
			// mirroring what LinkGroup takes from a group.
			using (EntryQueue<ExecutionArgs>.EntryEnumerator entries = unit.Quantities().CreateEnumerator())
			{
				while (entries.MoveNext())
				{
					ExecutionArgs item = entries.Current.GetItem();
					PlaceItem(item);
					AddPrimaryAmount(item.MaterialType(), item.Quantity());
					AddSecondaryAmount(item.MaterialType(), item.ReservedQuantity());
					AddQuaternaryAmount(item.MaterialType(), item.IncomingQuantity());
				}
			}
			using (ReadOnlyListView<StockReservation>.ListViewEnumerator flows = unit.Requests().GetListEnumerator())
			{
				while (flows.MoveNext())
				{
					StockReservation flow = flows.CurrentItem;
					AttachFlow(flow);
				}
			}
		}

		internal void UnlinkUnit(StorageRunSpaceBase unit)
		{
			// Mirror of LinkUnit: the same values are subtracted, and the same placedItems rule
			// applies to RemoveItem.
			unit.RemoveObserver(this);
			linkedUnits.Remove(unit);
			linkedUnitSet.Remove(unit);
			AddInflowA(-unit.FirstLevel().GetValue());
			AddInflowB(-unit.SecondLevel().GetValue());
			AddInflowC(-unit.ThirdLevel().GetValue());
			AddOutflowA(-unit.FirstCommitted());
			AddOutflowB(-unit.SecondCommitted());
			AddOutflowC(-unit.ThirdCommitted());
			AddReservedA(-unit.FirstPending());
			AddReservedB(-unit.SecondPending());
			AddReservedC(-unit.ThirdPending());
			using (EntryQueue<ExecutionArgs>.EntryEnumerator entries = unit.Quantities().CreateEnumerator())
			{
				while (entries.MoveNext())
				{
					ExecutionArgs item = entries.Current.GetItem();
					RemoveItem(item);
					AddPrimaryAmount(item.MaterialType(), -item.Quantity());
					AddSecondaryAmount(item.MaterialType(), -item.ReservedQuantity());
					AddQuaternaryAmount(item.MaterialType(), -item.IncomingQuantity());
				}
			}
			using (ReadOnlyListView<StockReservation>.ListViewEnumerator flows = unit.Requests().GetListEnumerator())
			{
				while (flows.MoveNext())
				{
					StockReservation flow = flows.CurrentItem;
					DetachFlow(flow);
				}
			}
		}

		internal bool IsLinkedUnit(StorageRunSpaceBase unit)
		{
			return linkedUnitSet.Contains(unit);
		}

		public ReadOnlyListView<StorageGroup> ExclusiveGroups
		{
			get { return exclusiveGroupsView; }
		}

		internal bool AddExclusiveGroup(StorageGroup group)
		{
			// A group already in the set means a duplicate or circular path. This is reported with
			// both hierarchical names, and false stops the caller's linking.
			if (exclusiveGroupSet.Contains(group))
			{
				ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorStorageAreaDuplicateOrCircularStorageAreaReference(), group.HierarchicalName, HierarchicalName));
				return false;
			}
			exclusiveGroups.Add(group);
			exclusiveGroupSet.Add(group);
			// The new exclusive group is pushed to every group that contains this one, so an outer
			// group also rejects a second path to it.
			foreach (StorageGroup child in childGroups)
			{
				if (!child.AddExclusiveGroup(group))
					return false;
			}
			return true;
		}

		internal void RemoveExclusiveGroup(StorageGroup group)
		{
			// List.Remove drops only the first matching entry.
			exclusiveGroups.Remove(group);
			exclusiveGroupSet.Remove(group);
			foreach (StorageGroup child in childGroups)
				child.RemoveExclusiveGroup(group);
		}

		internal bool IsExclusiveGroup(StorageGroup group)
		{
			return exclusiveGroupSet.Contains(group);
		}

		public ReadOnlyListView<StorageRunSpaceBase> ExclusiveUnits
		{
			get { return exclusiveUnitsView; }
		}

		internal bool AddExclusiveUnit(StorageRunSpaceBase unit)
		{
			if (exclusiveUnitSet.Contains(unit))
			{
				// Same duplicate-or-circular check as AddExclusiveGroup, applied to bins and
				// reported with the bin's name.
				ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorStorageAreaDuplicateOrCircularStorageBinReference(), unit.HierarchicalName, HierarchicalName));
				return false;
			}
			exclusiveUnits.Add(unit);
			exclusiveUnitSet.Add(unit);
			foreach (StorageGroup child in childGroups)
			{
				if (!child.AddExclusiveUnit(unit))
					return false;
			}
			return true;
		}

		internal void RemoveExclusiveUnit(StorageRunSpaceBase unit)
		{
			exclusiveUnits.Remove(unit);
			exclusiveUnitSet.Remove(unit);
			foreach (StorageGroup child in childGroups)
				child.RemoveExclusiveUnit(unit);
		}

		internal bool IsExclusiveUnit(StorageRunSpaceBase unit)
		{
			return exclusiveUnitSet.Contains(unit);
		}

		internal void PlaceItem(ExecutionArgs item)
		{
			// Each placement takes its own pooled entry and timestamps it in Contents with the
			// current model hours. placedItems.Add throws ArgumentException if the item is already
			// placed in this group.
			QueueEntry<ExecutionArgs> entry = GetRunContext().executionArgsPopulation.Acquire(item);
			Contents.Insert(entry, GetModelContext().CurrentHours());
			placedItems.Add(item, entry);
			foreach (StorageGroup child in childGroups)
				child.PlaceItem(item);
		}

		internal void RemoveItem(ExecutionArgs item)
		{
			// The indexer throws KeyNotFoundException for an item not placed here. The entry is
			// taken out of Contents before it goes back to the pool.
			QueueEntry<ExecutionArgs> entry = placedItems[item];
			Contents.Remove(entry);
			GetRunContext().executionArgsPopulation.Release(entry);
			placedItems.Remove(item);
			foreach (StorageGroup child in childGroups)
				child.RemoveItem(item);
		}

		internal bool IsItemPlaced(ExecutionArgs item)
		{
			return placedItems.ContainsKey(item);
		}

		internal void AttachFlow(StockReservation flow)
		{
			// The list allows duplicates, and DetachFlow removes one occurrence per call.
			attachedFlows.Add(flow);
			foreach (StorageGroup child in childGroups)
				child.AttachFlow(flow);
		}

		internal void DetachFlow(StockReservation flow)
		{
			attachedFlows.Remove(flow);
			foreach (StorageGroup child in childGroups)
				child.DetachFlow(flow);
		}

		public List<(double, Color)> GetColorLevels()
		{
			// The list is rebuilt only after AddPrimaryAmount has set the dirty flag. Otherwise
			// the cached list is returned unchanged.
			if (areColorLevelsDirty)
			{
				colorLevels.Clear();
				using (EntryQueue<ExecutionArgs>.EntryEnumerator entries = Contents.CreateEnumerator())
				{
					while (entries.MoveNext())
					{
						ExecutionArgs item = entries.Current.GetItem();
						// Each queued item adds one pair in queue order. Example: quantity 5 with
						// minimum level 2 gives (10, its display color).
						colorLevels.Add((item.Quantity() * item.MaterialType().GetMinimumLevel(), item.MaterialType().DisplayColor));
					}
				}
				areColorLevelsDirty = false;
			}
			// The cached list itself is returned, so a caller holding it sees it cleared and
			// refilled on the next rebuild.
			return colorLevels;
		}

		public override void Clear(DisplayMode mode)
		{
			if (mode == DisplayMode.Mode1 || mode == DisplayMode.Mode2)
			{
				// Each childGroups[0] is a group that linked this one. Its UnlinkGroup(this) calls
				// RemoveChildGroup, which drops it from childGroups, so the loop shrinks the list
				// and ends. It also subtracts this group's totals from that group.
				while (childGroups.Count > 0)
					childGroups[0].UnlinkGroup(this);
			}
			// The nine scalar totals and Contents are not reset here. Initialize zeroes and drains
			// them on a first run.
			childGroups.Clear();
			linkedGroups.Clear();
			linkedUnits.Clear();
			exclusiveGroups.Clear();
			exclusiveUnits.Clear();
			linkedGroupSet.Clear();
			linkedUnitSet.Clear();
			exclusiveGroupSet.Clear();
			exclusiveUnitSet.Clear();
			primaryAmounts.Clear();
			secondaryAmounts.Clear();
			tertiaryAmounts.Clear();
			quaternaryAmounts.Clear();
			placedItems.Clear();
			attachedFlows.Clear();
			colorLevels.Clear();
			areColorLevelsDirty = false;

			base.Clear(mode);
		}

		/// <summary>
		/// Reached only through AddPrimaryAmount (+value) and AddSecondaryAmount (−value). It does
		/// not recurse, because those callers recurse and each child updates its own tertiary
		/// amount.
		/// </summary>
		private void AddTertiaryAmount(InventoryRunSpace inventory, double value)
		{
			if (inventory == null || double.IsNaN(value))
				return;
			double previousValue;
			if (tertiaryAmounts.TryGetValue(inventory, out previousValue))
			{
				tertiaryAmounts[inventory] = DoubleExtensions.SnapToZero(previousValue + value, 1e-08);
				return;
			}
			tertiaryAmounts.Add(inventory, value);
		}

		/// <summary>
		/// Queue of items placed in this group, including those brought in through linked groups
		/// and units.
		/// </summary>
		private readonly EntryQueue<ExecutionArgs> contents;

		private readonly ReadOnlyListView<StockReservation> attachedFlowsView;

		private readonly ReadOnlyListView<StorageGroup> linkedGroupsView;

		private readonly ReadOnlyListView<StorageRunSpaceBase> linkedUnitsView;

		private readonly ReadOnlyListView<StorageGroup> exclusiveGroupsView;

		private readonly ReadOnlyListView<StorageRunSpaceBase> exclusiveUnitsView;

		private readonly StorageAreaInstance storageArea;

		private double inflowA;

		private double inflowB;

		private double inflowC;

		private double outflowA;

		private double outflowB;

		private double outflowC;

		private double reservedA;

		private double reservedB;

		private double reservedC;

		/// <summary>
		/// Set by AddPrimaryAmount and cleared by GetColorLevels after a rebuild or by Clear.
		/// </summary>
		private bool areColorLevelsDirty;

		/// <summary>
		/// Groups that linked this one; every forwarded delta, item and flow goes to each of them.
		/// </summary>
		private readonly List<StorageGroup> childGroups = new List<StorageGroup>();

		/// <summary>
		/// Each list is paired with a HashSet over the same elements: the list keeps order for its
		/// view, and the set answers membership tests.
		/// </summary>
		private readonly List<StorageGroup> linkedGroups = new List<StorageGroup>();

		private readonly List<StorageRunSpaceBase> linkedUnits = new List<StorageRunSpaceBase>();

		/// <summary>
		/// Every group reachable through this group's links. AddExclusiveGroup uses it to refuse a
		/// second path to the same group.
		/// </summary>
		private readonly List<StorageGroup> exclusiveGroups = new List<StorageGroup>();

		private readonly List<StorageRunSpaceBase> exclusiveUnits = new List<StorageRunSpaceBase>();

		private readonly HashSet<StorageGroup> linkedGroupSet = new HashSet<StorageGroup>();

		private readonly HashSet<StorageRunSpaceBase> linkedUnitSet = new HashSet<StorageRunSpaceBase>();

		private readonly HashSet<StorageGroup> exclusiveGroupSet = new HashSet<StorageGroup>();

		private readonly HashSet<StorageRunSpaceBase> exclusiveUnitSet = new HashSet<StorageRunSpaceBase>();

		/// <summary>
		/// Per-inventory amounts, keyed by an item's MaterialType. Tertiary is kept as primary
		/// minus secondary.
		/// </summary>
		private readonly Dictionary<InventoryRunSpace, double> primaryAmounts = new Dictionary<InventoryRunSpace, double>();

		private readonly Dictionary<InventoryRunSpace, double> secondaryAmounts = new Dictionary<InventoryRunSpace, double>();

		private readonly Dictionary<InventoryRunSpace, double> tertiaryAmounts = new Dictionary<InventoryRunSpace, double>();

		private readonly Dictionary<InventoryRunSpace, double> quaternaryAmounts = new Dictionary<InventoryRunSpace, double>();

		/// <summary>
		/// Maps each placed item to its pooled queue entry so RemoveItem can find and release that
		/// entry.
		/// </summary>
		private readonly Dictionary<ExecutionArgs, QueueEntry<ExecutionArgs>> placedItems = new Dictionary<ExecutionArgs, QueueEntry<ExecutionArgs>>();

		private readonly List<(double, Color)> colorLevels = new List<(double, Color)>();

		private readonly List<StockReservation> attachedFlows = new List<StockReservation>();
	}
}
