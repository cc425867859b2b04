/*
 * Defines the StorageBin model element: its editable starting capacities for volume, weight and
 * total, the three matching run-time state variables, and the expression functions that read a
 * running bin. Each function casts the run space to StorageRunSpaceBase and hands back one of its
 * figures, or a quant from its Quantities queue. The order in which the three capacity properties
 * are added must match the order StorageBinElement reads them back by index. Instances come from
 * CreateInstance, whose result type FindDefinition depends on.
 */
using Expressions2;
using Localization;
using Routing;
using Constraints;
using ComponentExtensions;
using App.Experiments;
using Properties2;
using Bindings;
using LogExpressions;
using ModelElements;
using Visuals;
using Calendars;
using Recording;
using App.Inventory;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using System.Collections.Generic;
using Allocation;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;

namespace Storage;

class StorageBinDefinition : ElementDefinition
{
  /// <summary>
  /// Registers the element under the name "StorageBin" and builds its property list and state list
  /// once per definition.
  /// </summary>
  public StorageBinDefinition(ServiceContainer services) : base("StorageBin", services)
  {
    SetDescription(ResourceStrings.ElementDescriptionStorageBin);
    ExpressionProperty volumeCapacityProperty = new ExpressionProperty("InitialVolumeCapacity");
    volumeCapacityProperty.DisplayName = ResourceStrings.StorageBinInitialVolumeCapacityDisplayName();
    volumeCapacityProperty.Description = ResourceStrings.StorageBinInitialVolumeCapacityDescription();
    volumeCapacityProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
    // Every capacity defaults to the string "Infinity", so a bin left unconfigured has no limit on
    // that measure.
    volumeCapacityProperty.DefaultString = "Infinity";
    volumeCapacityProperty.SetUnitType(NumericProperty.NumericPropertyUnitType.Volume);
    ExpressionProperty initialProperty1 = volumeCapacityProperty;
    ExpressionProperty weightCapacityProperty = new ExpressionProperty("InitialWeightCapacity");
    weightCapacityProperty.DisplayName = ResourceStrings.StorageBinInitialWeightCapacityDisplayName();
    weightCapacityProperty.Description = ResourceStrings.StorageBinInitialWeightCapacityDescription();
    weightCapacityProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
    weightCapacityProperty.DefaultString = "Infinity";
    weightCapacityProperty.SetUnitType(NumericProperty.NumericPropertyUnitType.Weight);
    ExpressionProperty initialProperty2 = weightCapacityProperty;
    ExpressionProperty totalCapacityProperty = new ExpressionProperty("InitialTotalCapacity");
    totalCapacityProperty.DisplayName = ResourceStrings.StorageBinInitialTotalCapacityDisplayName();
    totalCapacityProperty.Description = ResourceStrings.StorageBinInitialTotalCapacityDescription();
    totalCapacityProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
    totalCapacityProperty.DefaultString = "Infinity";
    totalCapacityProperty.SetUnitType(NumericProperty.NumericPropertyUnitType.Unspecified);
    ExpressionProperty initialProperty3 = totalCapacityProperty;
    // Volume, weight and total are added in this order;
    // StorageBinElement.BindPropertyInstanceReferences reads them back by position in the same
    // order, so reordering here would bind the wrong expression to each reference.
    GetRootPropertyGroup().Add(initialProperty1);
    GetRootPropertyGroup().Add(initialProperty2);
    GetRootPropertyGroup().Add(initialProperty3);
    // Each current-capacity state is a real number and carries the same unit type as its matching
    // initial property.
    StateVariableDefinition volumeState = new StateVariableDefinition("CurrentVolumeCapacity", false, false, NumericDataType.Real);
    volumeState.Description = ResourceStrings.StorageBinCurrentVolumeCapacityDescription();
    volumeState.SetUnitType(UnitType.Volume);
    StateVariableDefinition currentVolumeState = volumeState;
    StateVariableDefinition weightState = new StateVariableDefinition("CurrentWeightCapacity", false, false, NumericDataType.Real);
    weightState.Description = ResourceStrings.StorageBinCurrentWeightCapacityDescription();
    weightState.SetUnitType(UnitType.Weight);
    StateVariableDefinition currentWeightState = weightState;
    StateVariableDefinition totalState = new StateVariableDefinition("CurrentTotalCapacity", false, false, NumericDataType.Real);
    totalState.Description = ResourceStrings.StorageBinCurrentTotalCapacityDescription();
    totalState.SetUnitType(UnitType.Unspecified);
    StateVariableDefinition currentTotalState = totalState;
    // States are appended in the same volume, weight, total order as the properties.
    GetStates().AppendState(currentVolumeState);
    GetStates().AppendState(currentWeightState);
    GetStates().AppendState(currentTotalState);
  }

  public static StorageBinElement FindDefinition(string name, ServiceContainer services)
  {
    // Reuses the cached definition for this type and asks it for a new instance; the cast succeeds
    // because CreateInstance below always builds a StorageBinElement.
    return (StorageBinElement) ElementDefinition.GetCachedDefinition(typeof (StorageBinDefinition), services).CreateInstance(name);
  }

  /// <exclude />
  public override Type ElementType => typeof (StorageBinElement);

  /// <exclude />
  public override Type RunSpaceType => typeof (StorageRunSpaceBase);

  /// <exclude />
  public override ObjectInstance CreateInstance(string name) => (ObjectInstance) new StorageBinElement(this, name, ElementScope.Private);

  /// <summary>
  /// Each of the three "Available" functions returns the first, second or third figure from the run
  /// space's available counters, in the volume, weight, total order.
  /// </summary>
  [ElementFunction("CurrentVolumeCapacityAvailable")]
  public static double CurrentVolumeCapacityAvailable(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).FirstAvailable();

  [ElementFunction("CurrentWeightCapacityAvailable")]
  public static double CurrentWeightCapacityAvailable(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).SecondAvailable();

  [ElementFunction("CurrentTotalCapacityAvailable")]
  public static double CurrentTotalCapacityAvailable(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).ThirdAvailable();

  /// <summary>
  /// The "CurrentStock" functions return the committed counters from the run space in the same
  /// volume, weight, total order.
  /// </summary>
  [FunctionNamespace("CurrentStock", 53)]
  [ElementFunction("CurrentStock.Volume")]
  public static double CurrentStockVolume(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).FirstCommitted();

  [ElementFunction("CurrentStock.Weight")]
  public static double CurrentStockWeight(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).SecondCommitted();

  [ElementFunction("CurrentStock.CapacityUsage")]
  public static double CurrentStockCapacityUsage(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).ThirdCommitted();

  [ElementFunction("CurrentStock.QuantityInStock", new string[] {"material"})]
  public static double CurrentStockQuantityInStock(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    // If the argument is not an inventory run space the method passes null on, leaving that case
    // to GetInflow; otherwise the material itself is passed.
    return storage.GetInflow(!(args[0].GetElement() is InventoryRunSpace material) ? (InventoryRunSpace) null : material);
  }

  [ElementFunction("CurrentStock.QuantityReserved", new string[] {"material"})]
  public static double CurrentStockQuantityReserved(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    // Same material handling as QuantityInStock, but the value comes from GetOutflow.
    return storage.GetOutflow(!(args[0].GetElement() is InventoryRunSpace material) ? (InventoryRunSpace) null : material);
  }

  [ElementFunction("CurrentStock.QuantityAvailable", new string[] {"material"})]
  public static double CurrentStockQuantityAvailable(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    // Same material handling, with the value taken from GetReserved.
    return storage.GetReserved(!(args[0].GetElement() is InventoryRunSpace material) ? (InventoryRunSpace) null : material);
  }

  [FunctionNamespace("CurrentStock.Quants", 54)]
  [ElementFunction("CurrentStock.Quants.NumberItems")]
  public static double CurrentStockQuantsNumberItems(ElementRunSpace runSpace, ExecutionContext context) => (double) ((StorageRunSpaceBase) runSpace).Quantities().Count();

  [ElementFunction("CurrentStock.Quants.FirstItem", ElementReferenceReturnType = typeof (StockQuantDefinition))]
  public static ExpressionValue CurrentStockQuantsFirstItem(ElementRunSpace runSpace, ExecutionContext context)
  {
    // On an empty queue Head() yields null, so the null-conditional stops GetItem from being
    // called.
    ExecutionArgs quant = ((StorageRunSpaceBase) runSpace).Quantities().Head()?.GetItem();
    if (quant == null)
      return ExpressionValue.ElementValue;
    return (ExpressionValue) (ElementRunSpace) quant;
  }

  [ElementFunction("CurrentStock.Quants.LastItem", ElementReferenceReturnType = typeof (StockQuantDefinition))]
  public static ExpressionValue CurrentStockQuantsLastItem(ElementRunSpace runSpace, ExecutionContext context)
  {
    // Mirrors FirstItem but reads from the tail of the queue.
    ExecutionArgs quant = ((StorageRunSpaceBase) runSpace).Quantities().Tail()?.GetItem();
    if (quant == null)
      return ExpressionValue.ElementValue;
    return (ExpressionValue) (ElementRunSpace) quant;
  }

  [ElementFunction("CurrentStock.Quants.ItemAtIndex", new string[] {"index"}, ElementReferenceReturnType = typeof (StockQuantDefinition))]
  public static ExpressionValue CurrentStockQuantsItemAtIndex(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    // The index is 1-based and the cast truncates, so 2.7 becomes 2.
    int index = (int) args[0].GetNumber();
    // With 3 quants, index 4 or index 0 fails here; index 3 passes and reads GetAt(2).
    if (storage.Quantities().Count() < index || index < 1)
      throw new ReportFailedException(string.Format(ResourceStrings.ErrorRuntimeReferenceIndexOutOfRangeException(), (object) $"{storage.HierarchicalName}.CurrentStock.Quants.ItemAtIndex"));
    return (ExpressionValue) (ElementRunSpace) storage.Quantities().GetAt(index - 1).GetItem();
  }

  [ElementFunction("CurrentStock.Quants.IndexOfItem", new string[] {"quant"})]
  public static double CurrentStockQuantsIndexOfItem(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    ElementRunSpace element = args[0].GetElement();
    ExecutionArgs quant = element as ExecutionArgs;
    // Entries are matched by reference identity, and the found position is shifted by one to give
    // the 1-based index that ItemAtIndex accepts; an argument that is not an ExecutionArgs gives
    // 0.
    return quant != null ? (double) CollectionHelper.FindIndex<QueueEntry<ExecutionArgs>>((IEnumerable<QueueEntry<ExecutionArgs>>) storage.Quantities(), new Func<QueueEntry<ExecutionArgs>, bool>(entry => (object) entry.GetItem() == (object) quant)) + 1.0 : 0.0;
  }

  [ElementFunction("CurrentStock.Quants.Contains", new string[] {"quant"})]
  public static double CurrentStockQuantsContains(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    ExecutionArgs quant = args[0].GetElement() as ExecutionArgs;
    // Convert.ToInt32 turns the bool into 1 or 0; a non-ExecutionArgs argument gives 0.
    return quant != null ? (double) Convert.ToInt32(storage.ContainsToken(quant)) : 0.0;
  }

  /// <summary>
  /// The "IncomingStock" functions return the pending counters in the volume, weight, total order.
  /// </summary>
  [FunctionNamespace("IncomingStock", 53)]
  [ElementFunction("IncomingStock.Volume")]
  public static double IncomingStockVolume(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).FirstPending();

  [ElementFunction("IncomingStock.Weight")]
  public static double IncomingStockWeight(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).SecondPending();

  [ElementFunction("IncomingStock.CapacityUsage")]
  public static double IncomingStockCapacityUsage(ElementRunSpace runSpace, ExecutionContext context) => ((StorageRunSpaceBase) runSpace).ThirdPending();

  [ElementFunction("IncomingStock.Quantity", new string[] {"material"})]
  public static double IncomingStockQuantity(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
  {
    StorageRunSpaceBase storage = (StorageRunSpaceBase) runSpace;
    // Same material handling as the CurrentStock quantity functions, with the value taken from
    // GetPending.
    return storage.GetPending(!(args[0].GetElement() is InventoryRunSpace material) ? (InventoryRunSpace) null : material);
  }

  /// <exclude />
  protected override IEnumerable<ITableSource> BuildExpressionResultCollectionProviders()
  {
    // Exposes the quant queue as a result table named "CurrentStockQuants", listing quants as they
    // are when it is read.
    yield return (ITableSource) new FunctionItemProvider<ExecutionArgs>("CurrentStockQuants", ElementIconIndex.StockQuant, (Func<ElementRunSpace, EntryQueue<ExecutionArgs>>) (y => ((StorageRunSpaceBase) y).Quantities()));
    // Exposes the reservation list; the filter always returns true, so any run space of this
    // element qualifies, and each reservation is converted directly to an expression value.
    yield return (ITableSource) new ChoiceProvider<StockReservation>("CurrentStockReservations", ExpressionResultType.StorageStockReservationReference, (Func<ElementRunSpace, bool>) (y => true), (Func<ElementRunSpace, IReadOnlyList<StockReservation>>) (y => ((StorageRunSpaceBase) y).Requests()), (Func<StockReservation, ExpressionValue>) (y => (ExpressionValue) y));
  }
}
