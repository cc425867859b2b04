/*
 * Defines the PeriodicStatistic element. It references one statistic element of a chosen kind,
 * describes a pattern of time periods, and exposes functions that read the current period and
 * per-period snapshot values. StatisticElementType switches which of three reference properties is
 * active, and AnchorDateType switches the anchor date property. PeriodLengths is a repeating table
 * in which each row holds a period count, a length and three time offsets. Both created instances
 * and run spaces use StatisticElement, and the functions read their values through
 * StatisticRunSpace.
 */
namespace App.Inventory
{
	using System;
	using Bindings;
	using Calendars;
	using Constraints;
	using Expressions2;
	using Localization;
	using LogExpressions;
	using ModelElements;
	using Properties2;
	using Dorvetec.DorvetecEnums;
	using Storage;
	using ElementDefinition = Hosting.ElementDefinition;
	internal class PeriodicStatisticElement : ElementDefinition
	{
		public PeriodicStatisticElement(ServiceContainer services) : base("PeriodicStatistic", services)
		{
			this.SetDescription(ResourceStrings.ElementDescriptionPeriodicStatistic);
			// Defaults to OutputStatistic. The three reference properties below use switch values
			// 0, 1 and 2 against this property's numeric value, so only the one matching the
			// selected type is active.
			EnumProperty statisticElementType = new EnumProperty("StatisticElementType", typeof(Dorvetec.DorvetecEnums.StatisticElementType)) { DisplayName = ResourceStrings.PeriodicStatisticStatisticElementTypeDisplayName(), Description = ResourceStrings.PeriodicStatisticStatisticElementTypeDescription(), CategoryName = ResourceStrings.CategoryName_StatisticElement, DefaultString = Dorvetec.DorvetecEnums.StatisticElementType.OutputStatistic.ToString() };
			// Accepts only OutputStatisticInstance elements. It is optional and defaults to empty,
			// as are the state and tally references.
			ElementReferenceProperty outputStatisticName = new ElementReferenceProperty("OutputStatisticName", typeof(OutputStatisticInstance)) { DisplayName = ResourceStrings.PeriodicStatisticOutputStatisticNameDisplayName(), Description = ResourceStrings.PeriodicStatisticOutputStatisticNameDescription(), CategoryName = ResourceStrings.CategoryName_StatisticElement, DefaultString = string.Empty, RequiredValue = false };
			outputStatisticName.SwitchProperty = statisticElementType;
			outputStatisticName.SetSwitchValue(0d);
			ElementReferenceProperty stateStatisticName = new ElementReferenceProperty("StateStatisticName", typeof(StateStatisticInstance)) { DisplayName = ResourceStrings.PeriodicStatisticStateStatisticNameDisplayName(), Description = ResourceStrings.PeriodicStatisticStateStatisticNameDescription(), CategoryName = ResourceStrings.CategoryName_StatisticElement, DefaultString = string.Empty, RequiredValue = false };
			stateStatisticName.SwitchProperty = statisticElementType;
			stateStatisticName.SetSwitchValue(1d);
			// The global:: qualifier makes the type resolve from the root namespace to
			// Storage.StatisticElement, rather than to any other StatisticElement in scope.
			ElementReferenceProperty tallyStatisticName = new ElementReferenceProperty("TallyStatisticName", typeof(global::Storage.StatisticElement)) { DisplayName = ResourceStrings.PeriodicStatisticTallyStatisticNameDisplayName(), Description = ResourceStrings.PeriodicStatisticTallyStatisticNameDescription(), CategoryName = ResourceStrings.CategoryName_StatisticElement, DefaultString = string.Empty, RequiredValue = false };
			tallyStatisticName.SwitchProperty = statisticElementType;
			tallyStatisticName.SetSwitchValue(2d);
			// With the default anchor type the anchor date time stays inactive; it switches on
			// only at value 1.
			EnumProperty anchorDateType = new EnumProperty("AnchorDateType", typeof(Dorvetec.DorvetecEnums.AnchorDateType)) { DisplayName = ResourceStrings.PeriodicStatisticAnchorDateTypeDisplayName(), Description = ResourceStrings.PeriodicStatisticAnchorDateTypeDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, DefaultString = Dorvetec.DorvetecEnums.AnchorDateType.Default.ToString() };
			DateTimePropertyDefinition anchorDateTime = new DateTimePropertyDefinition("AnchorDateTime") { DisplayName = ResourceStrings.PeriodicStatisticAnchorDateTimeDisplayName(), Description = ResourceStrings.PeriodicStatisticAnchorDateTimeDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, DefaultString = "1/1/2008 12:00:00 AM" };
			anchorDateTime.SwitchProperty = anchorDateType;
			anchorDateTime.SetSwitchValue(1d);
			// Each row of this repeating property is split into two groups: the period pattern,
			// which starts expanded, and the time offsets, which start collapsed.
			RepeatingPropertyDefinition periodLengths = new RepeatingPropertyDefinition("PeriodLengths", this) { DisplayName = ResourceStrings.PeriodicStatisticPeriodLengthsDisplayName(), Description = ResourceStrings.PeriodicStatisticPeriodLengthsDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, RequiredValue = false };
			PropertyGroup totalDurationGroup = new PropertyGroup();
			totalDurationGroup.Name = ResourceStrings.CategoryName_TimePeriodPattern;
			totalDurationGroup.Description = ResourceStrings.CategoryName_TimePeriodPattern;
			totalDurationGroup.InitiallyExpanded = true;
			PropertyGroup offsetsGroup = new PropertyGroup();
			offsetsGroup.Name = ResourceStrings.CategoryName_TimeOffsets;
			offsetsGroup.Description = ResourceStrings.CategoryName_TimeOffsets;
			offsetsGroup.InitiallyExpanded = false;
			periodLengths.Definitions.AddGroup(totalDurationGroup);
			periodLengths.Definitions.AddGroup(offsetsGroup);
			// The number of periods is an integer that defaults to 1 and may be left blank.
			NumericProperty numberOfPeriods = new NumericProperty("NumberOfPeriods", Dorvetec.DorvetecEnums.NumericDataType.Integer) { DisplayName = ResourceStrings.PeriodicStatisticNumberOfPeriodsDisplayName(), Description = ResourceStrings.PeriodicStatisticNumberOfPeriodsDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, DefaultString = "1", RequiredValue = false };
			// The period length is a real time value that defaults to 1.0 in unit subtype 0.
			// Infinity is not allowed, and the value is optional.
			NumericProperty periodLength = new NumericProperty("PeriodLength", Dorvetec.DorvetecEnums.NumericDataType.Real) { DisplayName = ResourceStrings.PeriodicStatisticPeriodLengthDisplayName(), Description = ResourceStrings.PeriodicStatisticPeriodLengthDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, DefaultString = "1.0" };
			periodLength.SetInfinityAllowed(false);
			periodLength.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			periodLength.SetDefaultUnitSubType(0);
			periodLength.RequiredValue = false;
			// The three offsets share the period length's time-unit setup, defaulting to 0.0 with
			// infinity disallowed, but belong to the offsets group.
			NumericProperty timeOffsetBefore = new NumericProperty("TimeOffsetBefore", Dorvetec.DorvetecEnums.NumericDataType.Real) { DisplayName = ResourceStrings.PeriodicStatisticTimeOffsetBeforeDisplayName(), Description = ResourceStrings.PeriodicStatisticTimeOffsetBeforeDescription(), CategoryName = ResourceStrings.CategoryName_TimeOffsets, DefaultString = "0.0" };
			timeOffsetBefore.SetInfinityAllowed(false);
			timeOffsetBefore.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			timeOffsetBefore.SetDefaultUnitSubType(0);
			timeOffsetBefore.RequiredValue = false;
			NumericProperty timeOffsetBetween = new NumericProperty("TimeOffsetBetween", Dorvetec.DorvetecEnums.NumericDataType.Real) { DisplayName = ResourceStrings.PeriodicStatisticTimeOffsetBetweenDisplayName(), Description = ResourceStrings.PeriodicStatisticTimeOffsetBetweenDescription(), CategoryName = ResourceStrings.CategoryName_TimeOffsets, DefaultString = "0.0" };
			timeOffsetBetween.SetInfinityAllowed(false);
			timeOffsetBetween.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			timeOffsetBetween.SetDefaultUnitSubType(0);
			timeOffsetBetween.RequiredValue = false;
			NumericProperty timeOffsetAfter = new NumericProperty("TimeOffsetAfter", Dorvetec.DorvetecEnums.NumericDataType.Real) { DisplayName = ResourceStrings.PeriodicStatisticTimeOffsetAfterDisplayName(), Description = ResourceStrings.PeriodicStatisticTimeOffsetAfterDescription(), CategoryName = ResourceStrings.CategoryName_TimeOffsets, DefaultString = "0.0" };
			timeOffsetAfter.SetInfinityAllowed(false);
			timeOffsetAfter.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			timeOffsetAfter.SetDefaultUnitSubType(0);
			timeOffsetAfter.RequiredValue = false;
			// Column order in each row: count, length, then the before, between and after offsets.
			periodLengths.Definitions.Add(numberOfPeriods);
			periodLengths.Definitions.Add(periodLength);
			periodLengths.Definitions.Add(timeOffsetBefore);
			periodLengths.Definitions.Add(timeOffsetBetween);
			periodLengths.Definitions.Add(timeOffsetAfter);
			// Repeating the pattern defaults to True, the period name prefix to Period, and raw
			// statistics logging to False.
			BooleanPropertyDefinition repeatingPeriodPattern = new BooleanPropertyDefinition("RepeatingPeriodPattern") { DisplayName = ResourceStrings.PeriodicStatisticRepeatingPeriodPatternDisplayName(), Description = ResourceStrings.PeriodicStatisticRepeatingPeriodPatternDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, DefaultString = "True" };
			PropertyDefinition periodNamePrefix = new PropertyDefinition("PeriodNamePrefix") { DisplayName = ResourceStrings.PeriodicStatisticPeriodNamePrefixDisplayName(), Description = ResourceStrings.PeriodicStatisticPeriodNamePrefixDescription(), CategoryName = ResourceStrings.CategoryName_TimePeriodPattern, DefaultString = "Period", RequiredValue = false };
			BooleanPropertyDefinition logRawStatistics = new BooleanPropertyDefinition("LogRawStatistics") { DisplayName = ResourceStrings.PeriodicStatisticLogRawStatisticsDisplayName(), Description = ResourceStrings.PeriodicStatisticLogRawStatisticsDescription(), CategoryName = ResourceStrings.CategoryName_ReportingAndLogging, DefaultString = "False" };
			// These ten adds fix the property positions that the bound instance reads by index.
			GetRootPropertyGroup().Add(statisticElementType);
			GetRootPropertyGroup().Add(outputStatisticName);
			GetRootPropertyGroup().Add(stateStatisticName);
			GetRootPropertyGroup().Add(tallyStatisticName);
			GetRootPropertyGroup().Add(anchorDateType);
			GetRootPropertyGroup().Add(anchorDateTime);
			GetRootPropertyGroup().Add(periodLengths);
			GetRootPropertyGroup().Add(repeatingPeriodPattern);
			GetRootPropertyGroup().Add(periodNamePrefix);
			GetRootPropertyGroup().Add(logRawStatistics);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			// Each instance gets private scope; the same type is also reported as both ElementType
			// and RunSpaceType.
			return new StatisticElement(this, name, ElementScope.Private);
		}

		public static StatisticElement FindDefinition(string name, ServiceContainer services)
		{
			// Builds a new instance named name from the definition that GetDefinition returns for
			// these services.
			return (StatisticElement)ElementDefinition.GetDefinition<PeriodicStatisticElement>(services).CreateInstance(name);
		}

		public override Type ElementType
		{
			get
			{
				return typeof(StatisticElement);
			}
		}

		public override Type RunSpaceType
		{
			get
			{
				return typeof(StatisticElement);
			}
		}

		/// <summary>
		/// Returns the current observation label wrapped as a string value; the result type hint
		/// tells expressions to treat it as text.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("PeriodName", ExpressionResultTypeHint = Dorvetec.ExpressionResultType.String)]
		public static ExpressionValue GetPeriodName(ElementRunSpace runSpace, ExecutionContext context)
		{
			return new ExpressionValue(((StatisticRunSpace)runSpace).GetObservationLabel());
		}

		/// <summary>
		/// The period number is the run space's observation count, so it advances with each
		/// recorded observation.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("PeriodNumber")]
		public static double GetPeriodNumber(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetObservationCount();
		}

		/// <summary>
		/// The start of the current period is taken as the time of the last observation.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("PeriodStartTime")]
		public static double GetPeriodStartTime(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetLastObservationTime();
		}

		/// <summary>
		/// The end of the current period is taken as the collector's end time.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("PeriodEndTime")]
		public static double GetPeriodEndTime(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetCollectorEndTime();
		}

		[Dorvetec.Containers.ElementFunction("Average", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetAverage(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetMinimumValue();
		}

		[Dorvetec.Containers.ElementFunction("Minimum", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetMinimum(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetMaximumValue();
		}

		[Dorvetec.Containers.ElementFunction("Maximum", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetMaximum(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetTotalValue();
		}

		/// <summary>
		/// Returns a plain count, so unlike the value functions it carries no dynamic-units flag.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("NumberObservations", IsStatisticFunction = true)]
		public static double GetNumberObservations(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetCountValue();
		}

		[Dorvetec.Containers.ElementFunction("ValueChange", IsStatisticFunction = true, HasDynamicUnits = true)]
		public static double GetValueChange(ElementRunSpace runSpace, ExecutionContext context)
		{
			return ((StatisticRunSpace)runSpace).GetSumValue();
		}

		/// <summary>
		/// Takes one periodNumber argument and returns the snapshot average for that period. Like
		/// the other Overall functions, it is a statistic without a dynamic-units flag.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("OverallAverage", new string[] { "periodNumber" }, IsStatisticFunction = true)]
		public static double GetOverallAverage(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
		{
			StatisticRunSpace e = (StatisticRunSpace)runSpace;
			// The int cast truncates toward zero, so 2.9 selects period 2 and -0.5 selects 0.
			// Range checking is left to the Snapshot method.
			int arg0 = (int)args[0].GetNumber();
			return e.SnapshotAverage(arg0);
		}

		/// <summary>
		/// Same pattern as OverallAverage, returning the snapshot minimum for the truncated period
		/// number.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("OverallMinimum", new string[] { "periodNumber" }, IsStatisticFunction = true)]
		public static double GetOverallMinimum(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
		{
			StatisticRunSpace e = (StatisticRunSpace)runSpace;
			int arg0 = (int)args[0].GetNumber();
			return e.SnapshotMinimum(arg0);
		}

		/// <summary>
		/// Returns the snapshot maximum for the period number after the same int truncation.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("OverallMaximum", new string[] { "periodNumber" }, IsStatisticFunction = true)]
		public static double GetOverallMaximum(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
		{
			StatisticRunSpace e = (StatisticRunSpace)runSpace;
			int arg0 = (int)args[0].GetNumber();
			return e.SnapshotMaximum(arg0);
		}

		/// <summary>
		/// Returns the snapshot observation count for the given period number.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("OverallNumberObservations", new string[] { "periodNumber" }, IsStatisticFunction = true)]
		public static double GetOverallNumberObservations(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
		{
			StatisticRunSpace e = (StatisticRunSpace)runSpace;
			int arg0 = (int)args[0].GetNumber();
			return e.SnapshotCount(arg0);
		}

		/// <summary>
		/// The total value change for a period comes from the snapshot sum.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("OverallTotalValueChange", new string[] { "periodNumber" }, IsStatisticFunction = true)]
		public static double GetOverallTotalValueChange(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
		{
			StatisticRunSpace e = (StatisticRunSpace)runSpace;
			int arg0 = (int)args[0].GetNumber();
			return e.SnapshotSum(arg0);
		}

		/// <summary>
		/// The average value change for a period comes from the snapshot mean, a separate call from
		/// SnapshotAverage used by OverallAverage.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("OverallAverageValueChange", new string[] { "periodNumber" }, IsStatisticFunction = true)]
		public static double GetOverallAverageValueChange(ElementRunSpace runSpace, ExecutionContext context, ExpressionValue[] args)
		{
			StatisticRunSpace e = (StatisticRunSpace)runSpace;
			int arg0 = (int)args[0].GetNumber();
			return e.SnapshotMean(arg0);
		}
	}
}
