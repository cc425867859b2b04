/*
 * Defines the storage area element type: its definition, the expression functions read during a
 * run, and the model instance that holds a storage area's settings. The constructor builds one
 * repeating group of child locations. In each entry a location-type value is the switch for two
 * reference properties: a storage area reference tied to switch value 0 and a storage bin
 * reference tied to switch value 1. Loading maps older property names onto these entries. The
 * static functions each cast the run space to StorageGroup and read its totals, per-material
 * amounts or stock quant queue. StorageAreaInstance binds the repeating group and creates a
 * StorageGroup for each run.
 */
using Localization;
using Expressions2;
using Allocation;
using App.Experiments;
using LogExpressions;
using Constraints;
using ModelElements;
using Properties2;
using AllocationModel;
using Bindings;
using Calendars;
using Recording;
using Routing;
using Storage;
using Visuals;
using Xml;
using ComponentExtensions;
using DataTable2;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using System;
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;
using RepeatGroup = Tables.RepeatGroup;

namespace App.Inventory;

/// <summary>
/// Element definition registered under the name "StorageArea"; its instances are
/// StorageAreaInstance and its run spaces are StorageGroup.
/// </summary>
internal class StorageAreaElement : ElementDefinition
{
	public StorageAreaElement(ServiceContainer services) : base("StorageArea", services)
	{
		SetDescription(ResourceStrings.ElementDescriptionStorageArea);
		// Repeating property holding any number of child locations; RequiredValue is false, so an
		// area with no child locations is accepted.
		RepeatingPropertyDefinition childLocations = new RepeatingPropertyDefinition("ChildStorageLocations", this)
		{
			DisplayName = ResourceStrings.StorageAreaChildStorageLocationsDisplayName(),
			Description = ResourceStrings.StorageAreaChildStorageLocationsDescription(),
			CategoryName = ResourceStrings.CategoryName_BasicLogic,
			RequiredValue = false
		};
		// The group is filled before being assigned to locationGroup, and the three entry
		// properties take its Name as their CategoryName so they show under it.
		PropertyGroup newGroup = new PropertyGroup();
		newGroup.Name = ResourceStrings.CategoryName_ChildStorageLocation;
		newGroup.Description = ResourceStrings.CategoryName_ChildStorageLocation;
		newGroup.InitiallyExpanded = true;
		PropertyGroup locationGroup = newGroup;
		childLocations.Definitions.AddGroup(locationGroup);
		// The location type defaults to the enum's default member, stored as its string name, and
		// it acts as the switch for both reference properties below.
		EnumProperty locationTypeProperty = new EnumProperty("ChildStorageLocationType", typeof(DorvetecEnums.StorageLocationType))
		{
			DisplayName = ResourceStrings.StorageAreaChildStorageLocationTypeDisplayName(),
			Description = ResourceStrings.StorageAreaChildStorageLocationTypeDescription(),
			CategoryName = locationGroup.Name,
			DefaultString = default(DorvetecEnums.StorageLocationType).ToString()
		};
		// Reference to another storage area as a child location; an empty default with
		// RequiredValue false lets an entry leave it unset.
		ElementReferenceProperty newAreaName = new ElementReferenceProperty("ChildStorageAreaName", typeof(StorageAreaInstance))
		{
			DisplayName = ResourceStrings.StorageAreaChildStorageAreaNameDisplayName(),
			Description = ResourceStrings.StorageAreaChildStorageAreaNameDescription(),
			CategoryName = locationGroup.Name,
			DefaultString = string.Empty,
			RequiredValue = false
		};
		((PropertyDefinition)newAreaName).SwitchProperty = (NumericProperty)(object)locationTypeProperty;
		// The area reference is tied to location type value 0 under the enum's default switch
		// condition.
		newAreaName.SwitchNumericCondition = default(DorvetecEnums.SwitchNumericConditions);
		newAreaName.SetSwitchValue(0.0);
		ElementReferenceProperty areaNameProperty = newAreaName;
		ElementReferenceProperty newBinName = new ElementReferenceProperty("ChildStorageBinName", typeof(StorageBinElement))
		{
			DisplayName = ResourceStrings.StorageAreaChildStorageBinNameDisplayName(),
			Description = ResourceStrings.StorageAreaChildStorageBinNameDescription(),
			CategoryName = locationGroup.Name,
			DefaultString = string.Empty,
			RequiredValue = false
		};
		((PropertyDefinition)newBinName).SwitchProperty = (NumericProperty)(object)locationTypeProperty;
		// The bin reference uses the same switch and condition but value 1, so the location type
		// picks which of the two references applies.
		newBinName.SwitchNumericCondition = default(DorvetecEnums.SwitchNumericConditions);
		newBinName.SetSwitchValue(1.0);
		ElementReferenceProperty binNameProperty = newBinName;
		// The switch property and both references go into the repeating group's definitions, so
		// each child-location entry carries all three.
		childLocations.Definitions.Add((PropertyDefinition)locationTypeProperty);
		childLocations.Definitions.Add((PropertyDefinition)areaNameProperty);
		childLocations.Definitions.Add((PropertyDefinition)binNameProperty);
		// The repeating group is the only property this constructor adds to the root group;
		// StorageAreaInstance.BindPropertyInstanceReferences reads the entry right after the base
		// bindings as that group.
		GetRootPropertyGroup().Add((PropertyDefinition)childLocations);
	}

	/// <summary>
	/// Fetches the cached StorageAreaElement definition for these services and calls CreateInstance
	/// on it, so each call returns a newly built instance with the given name, not an existing one.
	/// </summary>
	public static StorageAreaInstance FindDefinition(string name, ServiceContainer services)
	{
		return (StorageAreaInstance)ElementDefinition.GetCachedDefinition(typeof(StorageAreaElement), services).CreateInstance(name);
	}

	public override Type ElementType => typeof(StorageAreaInstance);

	public override Type RunSpaceType => typeof(StorageGroup);

	public override ObjectInstance CreateInstance(string element_name)
	{
		// Instances created here always get Private scope.
		return new StorageAreaInstance(this, element_name, DorvetecEnums.ElementScope.Private);
	}

	/// <summary>
	/// Files older than version 254 used other names for the child-location properties, each with
	/// or without the "ChildStorageLocations." prefix. For example,
	/// "ChildStorageLocations.StorageAreaName" in a version 253 file resolves to
	/// ChildStorageAreaName inside the repeating group. All other names, and every name in version
	/// 254 or later files, go to the base lookup.
	/// </summary>
	public override PropertyDefinition GetPropertyForLoad(string property_name, XmlReadContext version)
	{
		if (version.GetFileVersion() < 254)
		{
			if (StringExtensions.IsSameIgnoreCaseAlt(property_name, "StorageLocationType") || StringExtensions.IsSameIgnoreCaseAlt(property_name, "ChildStorageLocations.StorageLocationType"))
			{
				return ((RepeatingPropertyDefinition)(object)GetRootPropertyGroup().FindProperty("ChildStorageLocations", FactoryFlag.Flag0)).Definitions.FindProperty("ChildStorageLocationType", FactoryFlag.Flag0);
			}
			if (StringExtensions.IsSameIgnoreCaseAlt(property_name, "StorageAreaName") || StringExtensions.IsSameIgnoreCaseAlt(property_name, "ChildStorageLocations.StorageAreaName"))
			{
				return ((RepeatingPropertyDefinition)(object)GetRootPropertyGroup().FindProperty("ChildStorageLocations", FactoryFlag.Flag0)).Definitions.FindProperty("ChildStorageAreaName", FactoryFlag.Flag0);
			}
			if (StringExtensions.IsSameIgnoreCaseAlt(property_name, "StorageBinName") || StringExtensions.IsSameIgnoreCaseAlt(property_name, "ChildStorageLocations.StorageBinName"))
			{
				return ((RepeatingPropertyDefinition)(object)GetRootPropertyGroup().FindProperty("ChildStorageLocations", FactoryFlag.Flag0)).Definitions.FindProperty("ChildStorageBinName", FactoryFlag.Flag0);
			}
		}
		return base.GetPropertyForLoad(property_name, version);
	}

	/// <summary>
	/// The three capacity functions read InflowA, InflowB and InflowC off the StorageGroup, for
	/// volume, weight and total.
	/// </summary>
	[ElementFunction("CurrentVolumeCapacity")]
	public static double GetCurrentVolumeCapacity(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).InflowA;
	}

	[ElementFunction("CurrentWeightCapacity")]
	public static double GetCurrentWeightCapacity(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).InflowB;
	}

	[ElementFunction("CurrentTotalCapacity")]
	public static double GetCurrentTotalCapacity(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).InflowC;
	}

	/// <summary>
	/// Available capacity follows the same A/B/C order, reading AvailableA, AvailableB and
	/// AvailableC.
	/// </summary>
	[ElementFunction("CurrentVolumeCapacityAvailable")]
	public static double GetCurrentVolumeCapacityAvailable(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).AvailableA;
	}

	[ElementFunction("CurrentWeightCapacityAvailable")]
	public static double GetCurrentWeightCapacityAvailable(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).AvailableB;
	}

	[ElementFunction("CurrentTotalCapacityAvailable")]
	public static double GetCurrentTotalCapacityAvailable(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).AvailableC;
	}

	/// <summary>
	/// Current stock totals read OutflowA, OutflowB and OutflowC, for volume, weight and capacity
	/// usage.
	/// </summary>
	[FunctionNamespace("CurrentStock", 53)]
	[ElementFunction("CurrentStock.Volume")]
	public static double GetCurrentStockVolume(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).OutflowA;
	}

	[ElementFunction("CurrentStock.Weight")]
	public static double GetCurrentStockWeight(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).OutflowB;
	}

	[ElementFunction("CurrentStock.CapacityUsage")]
	public static double GetCurrentStockCapacityUsage(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).OutflowC;
	}

	/// <summary>
	/// The per-material functions cast the argument with as, so a non-inventory argument passes
	/// null to the StorageGroup. In stock, reserved and available read the primary, secondary and
	/// tertiary amounts.
	/// </summary>
	[ElementFunction("CurrentStock.QuantityInStock", new string[] { "material" })]
	public static double GetQuantityInStock(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		InventoryRunSpace material = args[0].GetElement() as InventoryRunSpace;
		return storage.GetPrimaryAmount(material);
	}

	[ElementFunction("CurrentStock.QuantityReserved", new string[] { "material" })]
	public static double GetQuantityReserved(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		InventoryRunSpace material = args[0].GetElement() as InventoryRunSpace;
		return storage.GetSecondaryAmount(material);
	}

	[ElementFunction("CurrentStock.QuantityAvailable", new string[] { "material" })]
	public static double GetQuantityAvailable(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		InventoryRunSpace material = args[0].GetElement() as InventoryRunSpace;
		return storage.GetTertiaryAmount(material);
	}

	[FunctionNamespace("CurrentStock.Quants", 54)]
	[ElementFunction("CurrentStock.Quants.NumberItems")]
	public static double GetStockQuantCount(ElementRunSpace element, ExecutionContext context)
	{
		// Counts the entries in the stock quant queue by enumerating it.
		return ((StorageGroup)(object)element).Contents.Count();
	}

	[ElementFunction("CurrentStock.Quants.FirstItem", ElementReferenceReturnType = typeof(StockQuantDefinition))]
	public static ExpressionValue GetFirstStockQuant(ElementRunSpace element, ExecutionContext context)
	{
		// For an empty queue Head() yields null, and the function returns
		// ExpressionValue.ElementValue instead of a quant.
		ExecutionArgs quant = ((StorageGroup)(object)element).Contents.Head()?.GetItem();
		if (quant == null)
		{
			return ExpressionValue.ElementValue;
		}
		return (ExpressionValue)(ElementRunSpace)quant;
	}

	[ElementFunction("CurrentStock.Quants.LastItem", ElementReferenceReturnType = typeof(StockQuantDefinition))]
	public static ExpressionValue GetLastStockQuant(ElementRunSpace element, ExecutionContext context)
	{
		// Same handling as FirstItem, but from the queue's tail.
		ExecutionArgs quant = ((StorageGroup)(object)element).Contents.Tail()?.GetItem();
		if (quant == null)
		{
			return ExpressionValue.ElementValue;
		}
		return (ExpressionValue)(ElementRunSpace)quant;
	}

	[ElementFunction("CurrentStock.Quants.ItemAtIndex", new string[] { "index" }, ElementReferenceReturnType = typeof(StockQuantDefinition))]
	public static ExpressionValue GetStockQuantAtIndex(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		// The index is 1-based and truncated by the int cast, so 2.9 becomes 2. With three quants,
		// index 3 reads GetAt(2), while 0 or 4 throws ReportFailedException naming this area and
		// function.
		int index = (int)args[0].GetNumber();
		if (storage.Contents.Count() < index || index < 1)
		{
			throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), storage.HierarchicalName + ".CurrentStock.Quants.ItemAtIndex"));
		}
		return (ExpressionValue)storage.Contents.GetAt(index - 1).GetItem();
	}

	[ElementFunction("CurrentStock.Quants.IndexOfItem", new string[] { "quant" })]
	public static double GetIndexOfStockQuant(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		ElementRunSpace item = args[0].GetElement();
		if (item is ExecutionArgs quant)
		{
			// Matches quants by reference and turns FindIndex's zero-based result into a 1-based
			// position. An argument that is not a quant returns 0.
			return CollectionHelper.FindIndex<QueueEntry<ExecutionArgs>>((IEnumerable<QueueEntry<ExecutionArgs>>)storage.Contents, (Func<QueueEntry<ExecutionArgs>, bool>)((QueueEntry<ExecutionArgs> entry) => entry.GetItem() == quant)) + 1.0;
		}
		return 0.0;
	}

	[ElementFunction("CurrentStock.Quants.Contains", new string[] { "quant" })]
	public static double ContainsStockQuant(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		if (args[0].GetElement() is ExecutionArgs quant)
		{
			// The bool from IsItemPlaced becomes 1 or 0, and a non-quant argument gives 0.
			return Convert.ToInt32(storage.IsItemPlaced(quant));
		}
		return 0.0;
	}

	/// <summary>
	/// Incoming stock totals read ReservedA, ReservedB and ReservedC, with the same volume, weight
	/// and usage order as current stock.
	/// </summary>
	[FunctionNamespace("IncomingStock", 53)]
	[ElementFunction("IncomingStock.Volume")]
	public static double GetIncomingStockVolume(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).ReservedA;
	}

	[ElementFunction("IncomingStock.Weight")]
	public static double GetIncomingStockWeight(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).ReservedB;
	}

	[ElementFunction("IncomingStock.CapacityUsage")]
	public static double GetIncomingStockCapacityUsage(ElementRunSpace element, ExecutionContext context)
	{
		return ((StorageGroup)(object)element).ReservedC;
	}

	[ElementFunction("IncomingStock.Quantity", new string[] { "material" })]
	public static double GetIncomingStockQuantity(ElementRunSpace element, ExecutionContext context, ExpressionValue[] args)
	{
		StorageGroup storage = (StorageGroup)(object)element;
		InventoryRunSpace material = args[0].GetElement() as InventoryRunSpace;
		// Incoming quantity per material reads the quaternary amount, the fourth per-material
		// figure after stock, reserved and available.
		return storage.GetQuaternaryAmount(material);
	}

	/// <summary>
	/// Exposes two lists to expression result tables: the stock quant queue and the StorageGroup's
	/// AttachedFlows as stock reservations. The reservation list is offered for every run space,
	/// since its predicate always returns true.
	/// </summary>
	protected override IEnumerable<ITableSource> BuildExpressionResultCollectionProviders()
	{
		yield return (ITableSource)(object)new FunctionItemProvider<ExecutionArgs>("CurrentStockQuants", ElementIconIndex.StockQuant, (Func<ElementRunSpace, EntryQueue<ExecutionArgs>>)((ElementRunSpace runSpace) => ((StorageGroup)runSpace).Contents));
		yield return (ITableSource)(object)new ChoiceProvider<StockReservation>("CurrentStockReservations", ExpressionResultType.StorageStockReservationReference, (Func<ElementRunSpace, bool>)((ElementRunSpace runSpace) => true), (Func<ElementRunSpace, IReadOnlyList<StockReservation>>)((ElementRunSpace runSpace) => ((StorageGroup)runSpace).AttachedFlows), (Func<StockReservation, ExpressionValue>)((StockReservation reservation) => (ExpressionValue)reservation));
	}
}
internal class StorageAreaInstance : ModelElement
{
	/// <summary>
	/// The child-locations repeating group, set during property binding; it stays null until
	/// BindPropertyInstanceReferences has run.
	/// </summary>
	private Tables.RepeatGroup instanceReference;

	public StorageAreaInstance(StorageAreaElement definition, string name, DorvetecEnums.ElementScope scope)
		: base(definition, name, scope)
	{
	}

	public Tables.RepeatGroup GetInstanceReference()
	{
		return instanceReference;
	}

	private void SetInstanceReference(Tables.RepeatGroup value)
	{
		instanceReference = value;
	}

	/// <summary>
	/// The base class binds its own properties first and returns the next free slot. This class
	/// takes that slot as its repeating group and returns the count plus one, so any later binding
	/// starts after it.
	/// </summary>
	protected override int BindPropertyInstanceReferences(int num_bindings)
	{
		num_bindings = base.BindPropertyInstanceReferences(num_bindings);
		SetInstanceReference((RepeatGroup)(object)propertyGroup[num_bindings++]);
		return num_bindings;
	}

	/// <summary>
	/// Each run builds a new StorageGroup for this instance, with the run's owner and shared
	/// ModelRun bag.
	/// </summary>
	public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace runSpaceOwner, ModelRun sharedBag)
	{
		return new StorageGroup(runSpaceOwner, sharedBag, this);
	}

	public override int IconIndex => 29;
}
