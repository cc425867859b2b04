/*
 * Declares the TallyStatistic element. The constructor adds seven properties covering unit type,
 * value classification, observation logging, confidence level and a stopping condition, and the
 * overrides map it to the shared StatisticElement and StatisticRunSpace types. Static element
 * functions marked as statistic functions expose the run space's minimum, maximum, observation
 * count, average, last value and half-width. Each does so by casting the run space it is given to
 * StatisticRunSpace.
 */
namespace Storage
{
	using System;
	using Bindings;
	using Calendars;
	using Constraints;
	using Localization;
	using LogExpressions;
	using Properties2;
	using ElementDefinition = Hosting.ElementDefinition;

	/// <summary>
	/// Definition class that represents TallyStatistic.
	/// </summary>
	internal class TallyStatisticDefinition : ElementDefinition
	{
		public TallyStatisticDefinition(ServiceContainer services) : base("TallyStatistic", services)
		{
			this.SetDescription(ResourceStrings.ElementDescriptionTallyStatistic);

			var unitTypeProperty = new EnumProperty("UnitType", typeof(Dorvetec.DorvetecEnums.UnitType))
			{
				DisplayName = ResourceStrings.TallyStatisticUnitTypeDisplayName(),
				Description = ResourceStrings.TallyStatisticUnitTypeDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = Dorvetec.DorvetecEnums.UnitType.None.ToString()
			};
			// DataSource, Category and DataItem are optional text properties with empty defaults,
			// grouped under value classification.
			var dataSourceProperty = new PropertyDefinition("DataSource")
			{
				DisplayName = ResourceStrings.TallyStatisticDataSourceDisplayName(),
				Description = ResourceStrings.TallyStatisticDataSourceDescription(),
				CategoryName = ResourceStrings.CategoryName_ValueClassification,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			var categoryProperty = new PropertyDefinition("Category")
			{
				DisplayName = ResourceStrings.TallyStatisticCategoryDisplayName(),
				Description = ResourceStrings.TallyStatisticCategoryDescription(),
				CategoryName = ResourceStrings.CategoryName_ValueClassification,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			var dataItemProperty = new PropertyDefinition("DataItem")
			{
				DisplayName = ResourceStrings.TallyStatisticDataItemDisplayName(),
				Description = ResourceStrings.TallyStatisticDataItemDescription(),
				CategoryName = ResourceStrings.CategoryName_ValueClassification,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// Observation logging stays off unless the user turns it on, since the default is
			// bool.FalseString.
			var logObservationsProperty = new BooleanPropertyDefinition("LogObservations")
			{
				DisplayName = ResourceStrings.TallyStatisticLogObservationsDisplayName(),
				Description = ResourceStrings.TallyStatisticLogObservationsDescription(),
				CategoryName = ResourceStrings.CategoryName_ValueClassification,
				DefaultString = bool.FalseString
			};
			var confidenceLevelProperty = new EnumProperty("ConfidenceLevel", typeof(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType))
			{
				DisplayName = ResourceStrings.TallyStatisticConfidenceLevelDisplayName(),
				Description = ResourceStrings.TallyStatisticConfidenceLevelDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.Default.ToString()
			};
			// Six display labels are supplied for the confidence level values; the last, Default,
			// matches the DefaultString set above.
			confidenceLevelProperty.SetValueDisplayNames(new string[] { "None", "90%", "95%", "98%", "99%", "Default" });
			// Optional expression with an empty default, so a statistic has no stopping condition
			// unless one is entered.
			var stoppingConditionProperty = new ExpressionProperty("StoppingCondition")
			{
				DisplayName = ResourceStrings.TallyStatisticStoppingConditionDisplayName(),
				Description = ResourceStrings.TallyStatisticStoppingConditionDescription(),
				CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};

			// The seven properties are added in this sequence; code that binds by position, as
			// StorageElement.BindPropertyInstanceReferences does for its own group, depends on
			// such a sequence staying stable.
			this.GetRootPropertyGroup().Add(unitTypeProperty);
			this.GetRootPropertyGroup().Add(dataSourceProperty);
			this.GetRootPropertyGroup().Add(categoryProperty);
			this.GetRootPropertyGroup().Add(dataItemProperty);
			this.GetRootPropertyGroup().Add(logObservationsProperty);
			this.GetRootPropertyGroup().Add(confidenceLevelProperty);
			this.GetRootPropertyGroup().Add(stoppingConditionProperty);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// Returns the general StatisticElement rather than a tally-specific type, matching
			// ElementType below.
			return new StatisticElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		/// <summary>
		/// Builds a new named instance from the registered definition; no lookup by name takes
		/// place.
		/// </summary>
		public static StatisticElement FindDefinition(string name, ServiceContainer services)
		{
			return (StatisticElement)ElementDefinition.GetDefinition<TallyStatisticDefinition>(services).CreateInstance(name);
		}

		public override Type ElementType
		{
			get => typeof(StatisticElement);
		}

		public override Type RunSpaceType
		{
			get => typeof(StatisticRunSpace);
		}

		/// <summary>
		/// Each function receives the element's run space and casts it to StatisticRunSpace, so a
		/// run space of another type raises InvalidCastException.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Minimum", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetMinimum(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).Minimum;
		}

		[Dorvetec.Containers.ElementFunction("Maximum", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetMaximum(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).Maximum;
		}

		/// <summary>
		/// Unlike the other functions, this one omits HasDynamicUnits; it returns ObservationCount
		/// rather than a value in the statistic's units.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("NumberObservations", IsStatisticFunction = true)]
		public static double GetNumberObservations(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).ObservationCount;
		}

		[Dorvetec.Containers.ElementFunction("Average", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetAverage(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).Average;
		}

		[Dorvetec.Containers.ElementFunction("LastRecordedValue", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetLastRecordedValue(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).LastObservation;
		}

		/// <summary>
		/// HalfWidth comes straight from the run space; the confidence level property above is not
		/// consulted here.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("HalfWidth", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetHalfWidth(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).HalfWidth;
		}
	}
}
