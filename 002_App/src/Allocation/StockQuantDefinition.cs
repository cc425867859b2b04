using System;
using App.Experiments;
using App.Inventory;
using Calendars;
using Constraints;
using Dorvetec.Containers;
using Expressions2;
using Localization;
using LogExpressions;
using Bindings;
using Storage;
using ElementDefinition = Hosting.ElementDefinition;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace Allocation
{
	/// <summary>
	/// Element definition of a stock quant: one lot of a material held in a storage bin. Quants are
	/// not placed by the modeller; a storage bin creates them at run time through the run's
	/// <see cref="StockFactory"/>, and expressions reach them through CurrentStock.Quants and a
	/// stock reservation's StockQuant.
	/// </summary>
	internal class StockQuantDefinition : ElementDefinition
	{
		public StockQuantDefinition(ServiceContainer services) : base("StockQuant", services)
		{
			SetDescription(ResourceStrings.StockQuantDescription());
		}

		/// <summary>
		/// Creates a quant element from the cached definition of the given services, so every quant
		/// element belongs to the same definition.
		/// </summary>
		public static StockQuantElement FindDefinition(string name, ServiceContainer services)
		{
			return (StockQuantElement)ElementDefinition.GetCachedDefinition(typeof(StockQuantDefinition), services).CreateInstance(name);
		}

		public override Type ElementType => typeof(StockQuantElement);

		public override Type RunSpaceType => typeof(ExecutionArgs);

		public override ObjectInstance CreateInstance(string name)
		{
			return new StockQuantElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		[ElementFunction("IDNumber")]
		public static double IDNumber(ElementRunSpace runSpace, ExecutionContext context) => ((ExecutionArgs)runSpace).Identifier();

		[ElementFunction("Material", ElementReferenceReturnType = typeof(InventoryDefinition))]
		public static ExpressionValue Material(ElementRunSpace runSpace, ExecutionContext context)
		{
			InventoryRunSpace material = ((ExecutionArgs)runSpace).MaterialType();
			if (material == null)
				return ExpressionValue.ElementValue;
			return (ExpressionValue)(ElementRunSpace)material;
		}

		[ElementFunction("StorageBin", ElementReferenceReturnType = typeof(StorageBinDefinition))]
		public static ExpressionValue StorageBin(ElementRunSpace runSpace, ExecutionContext context)
		{
			StorageRunSpaceBase storageBin = ((ExecutionArgs)runSpace).StorageBin();
			if (storageBin == null)
				return ExpressionValue.ElementValue;
			return (ExpressionValue)(ElementRunSpace)storageBin;
		}

		[ElementFunction("QuantityInStock")]
		public static double QuantityInStock(ElementRunSpace runSpace, ExecutionContext context) => ((ExecutionArgs)runSpace).Quantity();

		[ElementFunction("QuantityReserved")]
		public static double QuantityReserved(ElementRunSpace runSpace, ExecutionContext context) => ((ExecutionArgs)runSpace).ReservedQuantity();

		[ElementFunction("QuantityAvailable")]
		public static double QuantityAvailable(ElementRunSpace runSpace, ExecutionContext context) => ((ExecutionArgs)runSpace).AvailableQuantity();

		[ElementFunction("IncomingQuantity")]
		public static double IncomingQuantity(ElementRunSpace runSpace, ExecutionContext context) => ((ExecutionArgs)runSpace).IncomingQuantity();
	}

	/// <summary>
	/// The element that the quants of one run share; it carries the definition's states and events
	/// to every quant run space.
	/// </summary>
	internal class StockQuantElement : ModelElement
	{
		public StockQuantElement(StockQuantDefinition definition, string name, Dorvetec.DorvetecEnums.ElementScope scope)
			: base(definition, name, scope)
		{
		}

		/// <summary>
		/// Quants are made by the run's stock factory for a given storage bin and material, so this
		/// builds a free quant that the factory then places.
		/// </summary>
		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run) => new ExecutionArgs(parent, run, this);

		public override int IconIndex => (int)Dorvetec.ElementIconIndex.StockQuant;
	}
}
