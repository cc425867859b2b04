/*
 * Defines the OutputStatistic element type, which reports the value of a user expression as a
 * statistic. The constructor adds five properties to the root property group in a fixed order:
 * unit type, expression, data source, category and data item. OutputStatisticInstance later reads
 * them back by that position, so reordering or inserting a property here shifts every binding
 * after it. At design time the type maps to OutputStatisticInstance and during a run to
 * OutputStatisticRunSpace. The Value function evaluates the expression on that run space at the
 * moment it is called.
 */
namespace App.Inventory
{
	using System;
	using Bindings;
	using Calendars;
	using Constraints;
	using Localization;
	using LogExpressions;
	using Properties2;
	using Dorvetec.DorvetecEnums;
	using Storage;
	using ElementDefinition = Hosting.ElementDefinition;
	internal class OutputStatisticElement : ElementDefinition
	{
		public OutputStatisticElement(ServiceContainer services) : base("OutputStatistic", services)
		{
			this.SetDescription(ResourceStrings.ElementDescriptionOutputStatistic);
			// The unit type defaults to Unspecified. It is read again by
			// OutputStatisticRunSpace.Initialize, which reports it with the value and returns it
			// through DynamicUnits.
			EnumProperty unitType = new EnumProperty("UnitType", typeof(Dorvetec.DorvetecEnums.UnitType)) { DisplayName = ResourceStrings.OutputStatisticUnitTypeDisplayName(), Description = ResourceStrings.OutputStatisticUnitTypeDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = Dorvetec.DorvetecEnums.UnitType.Unspecified.ToString() };
			// The expression is optional and defaults to an empty string. It is handed the unit
			// type property on the next line, so the two stay linked.
			ExpressionProperty expression = new ExpressionProperty("Expression") { DisplayName = ResourceStrings.OutputStatisticExpressionDisplayName(), Description = ResourceStrings.OutputStatisticExpressionDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = string.Empty, RequiredValue = false };
			expression.SetUnitTypeProperty(unitType);
			// Data source, category and data item sit in the reporting group and all default to
			// empty. When any of them is blank after trimming, the run space substitutes the
			// element name, a user-specified category or a default output-value item name.
			PropertyDefinition dataSource = new PropertyDefinition("DataSource") { DisplayName = ResourceStrings.OutputStatisticDataSourceDisplayName(), Description = ResourceStrings.OutputStatisticDataSourceDescription(), CategoryName = ResourceStrings.CategoryName_ReportingAndLogging, DefaultString = string.Empty, RequiredValue = false };
			PropertyDefinition category = new PropertyDefinition("Category") { DisplayName = ResourceStrings.OutputStatisticCategoryDisplayName(), Description = ResourceStrings.OutputStatisticCategoryDescription(), CategoryName = ResourceStrings.CategoryName_ReportingAndLogging, DefaultString = string.Empty, RequiredValue = false };
			PropertyDefinition dataItem = new PropertyDefinition("DataItem") { DisplayName = ResourceStrings.OutputStatisticDataItemDisplayName(), Description = ResourceStrings.OutputStatisticDataItemDescription(), CategoryName = ResourceStrings.CategoryName_ReportingAndLogging, DefaultString = string.Empty, RequiredValue = false };
			// These five adds fix the property positions that
			// OutputStatisticInstance.BindPropertyInstanceReferences relies on.
			GetRootPropertyGroup().Add(unitType);
			GetRootPropertyGroup().Add(expression);
			GetRootPropertyGroup().Add(dataSource);
			GetRootPropertyGroup().Add(category);
			GetRootPropertyGroup().Add(dataItem);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new OutputStatisticInstance(this, name, ElementScope.Private);
		}

		public static OutputStatisticInstance FindDefinition(string name, ServiceContainer services)
		{
			// Builds a new instance named name from the definition that GetDefinition returns for
			// these services. The cast holds because CreateInstance above always returns an
			// OutputStatisticInstance.
			return (OutputStatisticInstance)ElementDefinition.GetDefinition<OutputStatisticElement>(services).CreateInstance(name);
		}

		public override Type ElementType
		{
			get
			{
				return typeof(OutputStatisticInstance);
			}
		}

		public override Type RunSpaceType
		{
			get
			{
				return typeof(OutputStatisticRunSpace);
			}
		}

		/// <summary>
		/// The function is flagged as a statistic with dynamic units; its units come from the run
		/// space's DynamicUnits. The cast assumes the call is made on a run space of this element
		/// type.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Value", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetValue(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((OutputStatisticRunSpace)runSpace).EvaluateExpression();
		}
	}
}
