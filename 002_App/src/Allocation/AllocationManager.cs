using System.Collections.Generic;
using App.Experiments;
using App.Inventory;
using Constraints;

namespace Allocation
{
	/// <summary>
	/// Keeps the inventories of one run, each material at each site, so that stock can be
	/// allocated across sites: a request names a material and finds every inventory of it. Material
	/// names are looked up in the application context the run was made in.
	/// </summary>
	internal sealed class AllocationManager
	{
		private readonly ModelRun modelRun;

		private readonly ServiceContainer services;

		private readonly Dictionary<InventoryRunSpace, List<InventoryTracker>> inventories = new Dictionary<InventoryRunSpace, List<InventoryTracker>>();

		public AllocationManager(ModelRun modelRun, ServiceContainer services)
		{
			this.modelRun = modelRun;
			this.services = services;
		}

		/// <summary>
		/// Adds an inventory to the run's list of its material; adding it again does nothing.
		/// </summary>
		internal void Register(InventoryTracker inventory)
		{
			if (inventory?.MaterialSpace == null)
			{
				return;
			}
			if (!inventories.TryGetValue(inventory.MaterialSpace, out List<InventoryTracker> list))
			{
				list = new List<InventoryTracker>();
				inventories.Add(inventory.MaterialSpace, list);
			}
			if (!list.Contains(inventory))
			{
				list.Add(inventory);
			}
		}

		internal void Unregister(InventoryTracker inventory)
		{
			if (inventory?.MaterialSpace != null && inventories.TryGetValue(inventory.MaterialSpace, out List<InventoryTracker> list))
			{
				list.Remove(inventory);
			}
		}

		/// <summary>
		/// The inventories of the material, in the order they were registered; empty if there are
		/// none.
		/// </summary>
		internal IReadOnlyList<InventoryTracker> GetInventories(InventoryRunSpace material)
		{
			if (material != null && inventories.TryGetValue(material, out List<InventoryTracker> list))
			{
				return list;
			}
			return System.Array.Empty<InventoryTracker>();
		}

		/// <summary>
		/// Quantity on hand of the material over all its sites. For example, 4 at one site and 6 at
		/// another gives 10.
		/// </summary>
		internal double GetOnHandQuantity(InventoryRunSpace material)
		{
			double total = 0d;
			foreach (InventoryTracker inventory in GetInventories(material))
			{
				total += inventory.OnHandQuantity();
			}
			return total;
		}

		/// <summary>
		/// The material element of the given name, as the run's application context defines it.
		/// </summary>
		internal InventoryElement2 FindMaterial(string name)
		{
			return MaterialDefinition.FindDefinition(name, services);
		}

		/// <summary>
		/// Forgets every inventory when the run ends.
		/// </summary>
		internal void Clear()
		{
			inventories.Clear();
		}

		/// <summary>
		/// The run whose inventories are kept.
		/// </summary>
		internal ModelRun GetModelRun()
		{
			return modelRun;
		}
	}
}
