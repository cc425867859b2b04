/*
 * Defines the station element type: the constructor builds its editable properties, its run-time
 * states and its events, and the rest links the definition to its element and run-space types and
 * exposes station values to expressions. The properties are added to the root group in a fixed
 * order, and StationElement.BindPropertyInstanceReferences reads them back by position, so the two
 * lists must change together. Each instance is a StationElement, and each run space it creates is
 * a Station2. Every function below gets its value from the run space cast to Station2, either
 * directly or by calling another function here. StateForBinding and GetPropertyForLoad map older
 * names to current states and properties during binding and loading.
 */
namespace Definitions
{
	class StationDefinition : Hosting.ElementDefinition
	{
		/// <summary>
		/// Used as the name of the contents state appended in the constructor, so code outside this
		/// class can refer to that state by the same string.
		/// </summary>
		public const string ContentsQueueName = "Contents";
		/// <summary>
		/// Builds the definition in three passes: properties, then states, then events. The order
		/// of the root group Add calls sets the index layout that StationElement reads, and the
		/// order of AppendState sets the state positions that StateForBinding relies on.
		/// </summary>
		public StationDefinition(Constraints.ServiceContainer services) : base("Station", services)
		{
			// Common properties
			this.SetDescription(global::Localization.ResourceStrings.ElementDescriptionStation);

			// Station-specific properties
			Storage.ExpressionProperty initialCapacity = new Storage.ExpressionProperty("InitialCapacity") { DisplayName = global::Localization.ResourceStrings.StationInitialCapacityDisplayName(), Description = global::Localization.ResourceStrings.StationInitialCapacityDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_ProcessLogic, DefaultString = "Infinity" };
			// Entry ranking rule, defaulting to FirstInFirstOut. The ranking expression that
			// follows is attached to it as child and switch.
			Storage.EnumProperty entryRankingRule = new Storage.EnumProperty("EntryRankingRule", typeof(Dorvetec.DorvetecEnums.QueueRanking)) { DisplayName = global::Localization.ResourceStrings.StationEntryRankingRuleDisplayName(), Description = global::Localization.ResourceStrings.StationEntryRankingRuleDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_ProcessLogic, DefaultString = Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut.ToString() };
			Storage.ExpressionProperty entryRankingExpression = new Storage.ExpressionProperty("EntryRankingExpression") { DisplayName = global::Localization.ResourceStrings.StationEntryRankingExpressionDisplayName(), Description = global::Localization.ResourceStrings.StationEntryRankingExpressionDescription(), ParentProperty = entryRankingRule, DefaultString = "Entity.Priority" };
			// The expression's switch condition is "entryRankingRule numeric value greater than
			// 1". It is built from three settings: the switch property, the comparison, and the
			// value passed to SetSwitchValue.
			entryRankingExpression.SwitchProperty = entryRankingRule;
			entryRankingExpression.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.GreaterThan;
			entryRankingExpression.SetSwitchValue(1d);
			// Entry dynamic selection rule, with no default string. Older files that name it
			// DynamicSelectionRule are mapped to it in GetPropertyForLoad.
			Properties.SelectionRuleProperty entryDynamicSelectionRule = new Properties.SelectionRuleProperty("EntryDynamicSelectionRule") { DisplayName = global::Localization.ResourceStrings.StationEntryDynamicSelectionRuleDisplayName(), Description = global::Localization.ResourceStrings.StationEntryDynamicSelectionRuleDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_ProcessLogic };
			// Balking type, defaulting to Never. Two children below hang off it, each with a
			// different switch test.
			Storage.EnumProperty balkEnteringDecisionType = new Storage.EnumProperty("BalkEnteringDecisionType", typeof(Dorvetec.DorvetecEnums.BalkEnteringDecisionType)) { DisplayName = global::Localization.ResourceStrings.StationBalkEnteringDecisionTypeDisplayName(), Description = global::Localization.ResourceStrings.StationBalkEnteringDecisionTypeDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString = Dorvetec.DorvetecEnums.BalkEnteringDecisionType.Never.ToString() };
			Storage.ExpressionProperty balkConditionOrProbability = new Storage.ExpressionProperty("BalkConditionOrProbability") { DisplayName = global::Localization.ResourceStrings.StationBalkConditionOrProbabilityDisplayName(), Description = global::Localization.ResourceStrings.StationBalkConditionOrProbabilityDescription(), ParentProperty = balkEnteringDecisionType, DefaultString = "0.0" };
			// The balk condition or probability expression is switched by "balk type greater than
			// 1", and its default string is "0.0".
			balkConditionOrProbability.SwitchProperty = balkEnteringDecisionType;
			balkConditionOrProbability.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.GreaterThan;
			balkConditionOrProbability.SetSwitchValue(1d);
			LogExpressions.ElementReferenceProperty onBalkedEnteringProcess = new LogExpressions.ElementReferenceProperty("OnBalkedEnteringProcess", typeof(ProcessElement)) { DisplayName = global::Localization.ResourceStrings.StationOnBalkedEnteringProcessDisplayName(), Description = global::Localization.ResourceStrings.StationOnBalkedEnteringProcessDescription(), ParentProperty = balkEnteringDecisionType, DefaultString = string.Empty, RequiredValue = false };
			// This uses a looser test than the expression above: "balk type not equal to 0". For
			// example, a balk type value of 1 switches this process reference in, while the
			// condition expression stays off because 1 is not greater than 1.
			onBalkedEnteringProcess.SwitchProperty = balkEnteringDecisionType;
			onBalkedEnteringProcess.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
			onBalkedEnteringProcess.SetSwitchValue(0d);
			// The referenced process may not take input arguments or return values. The same two
			// flags are set in the object initializer for onRenegedProcess further down.
			onBalkedEnteringProcess.allowProcessInputArguments = false;
			onBalkedEnteringProcess.allowProcessReturnValues = false;
			// Redirect location type, defaulting to None.
			// StationElement.LoadOldDefaultValuesForLoadFrom overrides this default for older
			// files.
			Storage.EnumProperty redirectLocationType = new Storage.EnumProperty("RedirectLocationType", typeof(Dorvetec.DorvetecEnums.StationRedirectLocationType)) { DisplayName = global::Localization.ResourceStrings.StationRedirectLocationTypeDisplayName(), Description = global::Localization.ResourceStrings.StationRedirectLocationTypeDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString = Dorvetec.DorvetecEnums.StationRedirectLocationType.None.ToString() };
			LogExpressions.ElementReferenceProperty redirectStationName = new LogExpressions.ElementReferenceProperty("RedirectStationName", typeof(StationElement)) { DisplayName = global::Localization.ResourceStrings.StationRedirectStationNameDisplayName(), Description = global::Localization.ResourceStrings.StationRedirectStationNameDescription(), ParentProperty = redirectLocationType, DefaultString = string.Empty, RequiredValue = false };
			// The station name is switched by "redirect type equals 1", and the external node name
			// below by "redirect type equals 2". No single value can equal both, so at most one of
			// the two is switched in at a time.
			redirectStationName.SwitchProperty = redirectLocationType;
			redirectStationName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			redirectStationName.SetSwitchValue(1d);
			// The switch property and comparison are set in the initializer, and only the switch
			// value is set separately on the next line.
			ModelElements.ExternalNodeProperty redirectExternalNodeName = new ModelElements.ExternalNodeProperty("RedirectExternalNodeName") { DisplayName = global::Localization.ResourceStrings.StationRedirectExternalNodeNameDisplayName(), Description = global::Localization.ResourceStrings.StationRedirectExternalNodeNameDescription(), ParentProperty = redirectLocationType, DefaultString = string.Empty, RequiredValue = false, SwitchProperty = redirectLocationType, SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal };
			redirectExternalNodeName.SetSwitchValue(2d);
			// Contents ranking follows the same pattern as entry ranking: the same enum and
			// default, and an expression defaulting to "Entity.Priority" that is switched by "rule
			// value greater than 1".
			Storage.EnumProperty contentsRankingRule = new Storage.EnumProperty("ContentsRankingRule", typeof(Dorvetec.DorvetecEnums.QueueRanking)) { DisplayName = global::Localization.ResourceStrings.StationContentsRankingRuleDisplayName(), Description = global::Localization.ResourceStrings.StationContentsRankingRuleDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString = Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut.ToString() };
			Storage.ExpressionProperty contentsRankingExpression = new Storage.ExpressionProperty("ContentsRankingExpression") { DisplayName = global::Localization.ResourceStrings.StationContentsRankingExpressionDisplayName(), Description = global::Localization.ResourceStrings.StationContentsRankingExpressionDescription(), ParentProperty = contentsRankingRule, DefaultString = "Entity.Priority" };
			contentsRankingExpression.SwitchProperty = contentsRankingRule;
			contentsRankingExpression.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.GreaterThan;
			contentsRankingExpression.SetSwitchValue(1d);
			// A repeating property that is owned by this definition, which is passed as this. Each
			// repeated row carries the seven renege properties added below, in their Add order.
			ModelElements.RepeatingPropertyDefinition renegeTriggers = new ModelElements.RepeatingPropertyDefinition("RenegeTriggers", this) { DisplayName = global::Localization.ResourceStrings.StationRenegeTriggersDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeTriggersDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions, RequiredValue = false };
			// Two sub-groups for each renege row: basic, which starts expanded, and advanced,
			// which starts collapsed. The renege properties join a group by copying its Name into
			// CategoryName.
			Properties2.PropertyGroup basicGroup = new Properties2.PropertyGroup();
			basicGroup.Name = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			basicGroup.Description = global::Localization.ResourceStrings.CategoryName_BasicLogic;
			basicGroup.InitiallyExpanded = true;
			Properties2.PropertyGroup advancedGroup = new Properties2.PropertyGroup();
			advancedGroup.Name = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroup.Description = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroup.InitiallyExpanded = false;
			// The groups are registered before the properties that name them are added to the same
			// definition list.
			renegeTriggers.Definitions.AddGroup(basicGroup);
			renegeTriggers.Definitions.AddGroup(advancedGroup);
			// The trigger type defaults to OnWaitDuration. It switches the next two properties,
			// which are mutually exclusive.
			Storage.EnumProperty renegeTriggerType = new Storage.EnumProperty("RenegeTriggerType", typeof(Dorvetec.DorvetecEnums.RenegeTriggerType)) { DisplayName = global::Localization.ResourceStrings.StationRenegeTriggerTypeDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeTriggerTypeDescription(), CategoryName = basicGroup.Name, DefaultString = Dorvetec.DorvetecEnums.RenegeTriggerType.OnWaitDuration.ToString() };
			Storage.ExpressionProperty renegeWaitDuration = new Storage.ExpressionProperty("RenegeWaitDuration") { DisplayName = global::Localization.ResourceStrings.StationRenegeWaitDurationDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeWaitDurationDescription(), CategoryName = basicGroup.Name, DefaultString = "0.0" };
			// The wait duration is a time value. SetDefaultUnitSubType(0) picks its default time
			// sub-unit.
			renegeWaitDuration.SetUnitType(ModelElements.NumericProperty.NumericPropertyUnitType.Time);
			renegeWaitDuration.SetDefaultUnitSubType(0);
			// The wait duration applies when the trigger type equals 0, and the event name below
			// applies when it equals 1. A trigger therefore uses a duration or an event name, not
			// both.
			renegeWaitDuration.SwitchProperty = renegeTriggerType;
			renegeWaitDuration.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			renegeWaitDuration.SetSwitchValue(0d);
			LogExpressions.StringProperty renegeTriggeringEventName = new LogExpressions.StringProperty("RenegeTriggeringEventName") { DisplayName = global::Localization.ResourceStrings.StationRenegeTriggeringEventNameDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeTriggeringEventNameDescription(), CategoryName = basicGroup.Name, DefaultString = string.Empty, RequiredValue = false, SwitchProperty = renegeTriggerType, SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal };
			renegeTriggeringEventName.SetSwitchValue(1d);
			// The renege decision type defaults to Always. The condition or probability below is
			// switched in for any decision type value other than 0.
			Storage.EnumProperty renegeDecisionType = new Storage.EnumProperty("RenegeDecisionType", typeof(Dorvetec.DorvetecEnums.RenegeDecisionType)) { DisplayName = global::Localization.ResourceStrings.StationRenegeDecisionTypeDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeDecisionTypeDescription(), CategoryName = basicGroup.Name, DefaultString = Dorvetec.DorvetecEnums.RenegeDecisionType.Always.ToString() };
			Storage.ExpressionProperty renegeConditionOrProbability = new Storage.ExpressionProperty("RenegeConditionOrProbability") { DisplayName = global::Localization.ResourceStrings.StationRenegeConditionOrProbabilityDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeConditionOrProbabilityDescription(), ParentProperty = renegeDecisionType, DefaultString = "0.0" };
			renegeConditionOrProbability.SwitchProperty = renegeDecisionType;
			renegeConditionOrProbability.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
			renegeConditionOrProbability.SetSwitchValue(0d);
			// The reneged process has no switch property, so it is not tied to the trigger or
			// decision type within a row.
			LogExpressions.ElementReferenceProperty onRenegedProcess = new LogExpressions.ElementReferenceProperty("OnRenegedProcess", typeof(ProcessElement)) { DisplayName = global::Localization.ResourceStrings.StationOnRenegedProcessDisplayName(), Description = global::Localization.ResourceStrings.StationOnRenegedProcessDescription(), CategoryName = basicGroup.Name, DefaultString = string.Empty, RequiredValue = false, allowProcessInputArguments = false, allowProcessReturnValues = false };
			// The start boundary is the only renege property in the advanced group, and it
			// defaults to WhenEnteringContents.
			Storage.EnumProperty renegeTriggerStartBoundary = new Storage.EnumProperty("RenegeTriggerStartBoundary", typeof(Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary)) { DisplayName = global::Localization.ResourceStrings.StationRenegeTriggerStartBoundaryDisplayName(), Description = global::Localization.ResourceStrings.StationRenegeTriggerStartBoundaryDescription(), CategoryName = advancedGroup.Name, DefaultString = Dorvetec.DorvetecEnums.RenegeTriggerStartBoundary.WhenEnteringContents.ToString() };
			// These Add calls fix the column order of each renege row: type, duration, event name,
			// decision, condition, process, start boundary.
			renegeTriggers.Definitions.Add(renegeTriggerType);
			renegeTriggers.Definitions.Add(renegeWaitDuration);
			renegeTriggers.Definitions.Add(renegeTriggeringEventName);
			renegeTriggers.Definitions.Add(renegeDecisionType);
			renegeTriggers.Definitions.Add(renegeConditionOrProbability);
			renegeTriggers.Definitions.Add(onRenegedProcess);
			renegeTriggers.Definitions.Add(renegeTriggerStartBoundary);
			// Financial properties: an optional cost-center reference followed by two currency
			// expressions, each defaulting to "0.0".
			LogExpressions.ElementReferenceProperty parentCostCenter = new LogExpressions.ElementReferenceProperty("ParentCostCenter", typeof(Storage.CostCenterElement)) { DisplayName = global::Localization.ResourceStrings.StationParentCostCenterDisplayName(), Description = global::Localization.ResourceStrings.StationParentCostCenterDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_Financials, DefaultString = string.Empty, RequiredValue = false };
			Storage.ExpressionProperty costPerUse = new Storage.ExpressionProperty("CostPerUse") { DisplayName = global::Localization.ResourceStrings.StationCostPerUseDisplayName(), Description = global::Localization.ResourceStrings.StationCostPerUseDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_Financials, DefaultString = "0.0" };
			// CostPerUse is a currency amount, while HoldingCostRate below is currency per time
			// unit.
			costPerUse.SetUnitType(ModelElements.NumericProperty.NumericPropertyUnitType.Currency);
			Storage.ExpressionProperty holdingCostRate = new Storage.ExpressionProperty("HoldingCostRate") { DisplayName = global::Localization.ResourceStrings.StationHoldingCostRateDisplayName(), Description = global::Localization.ResourceStrings.StationHoldingCostRateDescription(), CategoryName = global::Localization.ResourceStrings.CategoryName_Financials, DefaultString = "0.0" };
			holdingCostRate.SetUnitType(ModelElements.NumericProperty.NumericPropertyUnitType.CurrencyPerTimeUnit);
			// Sixteen root properties are added here, from initialCapacity to holdingCostRate.
			// StationElement.BindPropertyInstanceReferences casts the same sixteen entries by
			// position in this order, so inserting, removing or reordering one here without the
			// matching change there makes it read the wrong entry.
			GetRootPropertyGroup().Add(initialCapacity);
			GetRootPropertyGroup().Add(entryRankingRule);
			GetRootPropertyGroup().Add(entryRankingExpression);
			GetRootPropertyGroup().Add(entryDynamicSelectionRule);
			GetRootPropertyGroup().Add(balkEnteringDecisionType);
			GetRootPropertyGroup().Add(balkConditionOrProbability);
			GetRootPropertyGroup().Add(onBalkedEnteringProcess);
			GetRootPropertyGroup().Add(redirectLocationType);
			GetRootPropertyGroup().Add(redirectStationName);
			GetRootPropertyGroup().Add(redirectExternalNodeName);
			GetRootPropertyGroup().Add(contentsRankingRule);
			GetRootPropertyGroup().Add(contentsRankingExpression);
			GetRootPropertyGroup().Add(renegeTriggers);
			GetRootPropertyGroup().Add(parentCostCenter);
			GetRootPropertyGroup().Add(costPerUse);
			GetRootPropertyGroup().Add(holdingCostRate);

			// Run-time states come next: a transfer-in counter, the contents queue, the entry
			// queue, the current capacity and a cost rate.
			Bindings.StateVariableDefinition transferInState = new Bindings.StateVariableDefinition("TransferInState", true, false, Dorvetec.DorvetecEnums.NumericDataType.Integer) { Description = global::Localization.ResourceStrings.StationTransferInStateDescription() };
			// The contents state is a volume/weight state named by ContentsQueueName, with the
			// StationContentsQueue queue type.
			App.Collections.VolumeWeightState contents = new App.Collections.VolumeWeightState(ContentsQueueName, Dorvetec.Containers.QueueStateType.StationContentsQueue) { Description = global::Localization.ResourceStrings.StationContentsQueueDescription() };
			// The entry queue is typed on StationAvailabilityTracker, and CanRemove is enabled for
			// it on the next line.
			QueueStateDefinition<App.Experiments.StationAvailabilityTracker> entryQueue = new QueueStateDefinition<App.Experiments.StationAvailabilityTracker>("EntryQueue", Dorvetec.Containers.QueueStateType.StationEntryQueue) { Description = global::Localization.ResourceStrings.StationEntryQueueDescription() };
			entryQueue.CanRemove = true;
			Bindings.StateVariableDefinition currentCapacity = new Bindings.StateVariableDefinition("CurrentCapacity", false, false, Dorvetec.DorvetecEnums.NumericDataType.Integer) { Description = global::Localization.ResourceStrings.StationCurrentCapacityDescription() };
			// The cost state uses currency units and relabels its first parameter, index 0.
			// AutoResetWhenStatisticsCleared makes it reset whenever statistics are cleared.
			Storage.RateObject cost = new Storage.RateObject("Cost", true, false) { Description = global::Localization.ResourceStrings.StationCostStateDescription() };
			cost.SetUnitType(Dorvetec.DorvetecEnums.UnitType.Currency);
			cost.RenameParameter(0, global::Localization.ResourceStrings.StationCostRateParameterDescription());
			cost.AutoResetWhenStatisticsCleared = true;
			// StateForBinding fetches index 1 directly, so this append order determines which
			// state the older names resolve to.
			GetStates().AppendState(transferInState);
			GetStates().AppendState(contents);
			GetStates().AppendState(entryQueue);
			GetStates().AppendState(currentCapacity);
			GetStates().AppendState(cost);

			// Three events are declared: Entered, Exited and CapacityChanged. Each is built with
			// the same false flag and registered in that order.
			Recording.EventDefinition entered = new Recording.EventDefinition("Entered", false) { Description = global::Localization.ResourceStrings.StationEnteredDescription() };
			Recording.EventDefinition exited = new Recording.EventDefinition("Exited", false) { Description = global::Localization.ResourceStrings.StationExitedDescription() };
			Recording.EventDefinition capacityChanged = new Recording.EventDefinition("CapacityChanged", false) { Description = global::Localization.ResourceStrings.StationCapacityChangedDescription() };
			GetEvents().AddEvent(entered);
			GetEvents().AddEvent(exited);
			GetEvents().AddEvent(capacityChanged);
		}

		/// <summary>
		/// Each call builds a new StationElement with the given name, always with Private scope.
		/// This keeps it consistent with ElementType.
		/// </summary>
		public override Bindings.ObjectInstance CreateInstance(string name)
		{
			return new StationElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		/// <summary>
		/// Gets the cached StationDefinition for these services and creates a new named instance
		/// from it. The cast throws InvalidCastException if the cached definition's CreateInstance
		/// returns anything other than a StationElement.
		/// </summary>
		public static StationElement FindDefinition(string name, Constraints.ServiceContainer services)
		{
			return (StationElement)Hosting.ElementDefinition.GetCachedDefinition(typeof(StationDefinition), services).CreateInstance(name);
		}

		//-----------------

		public override System.Type ElementType
		{
			get
			{
				// Must agree with the type that CreateInstance builds.
				return typeof(StationElement);
			}
		}

		public override System.Type RunSpaceType
		{
			get
			{
				// Must agree with StationElement.CreateElementRunSpace, which builds a Station2.
				// The functions below depend on this when they cast their run space.
				return typeof(Station2);
			}
		}

		//-----------------------
		// Statistics/Results

		public override Bindings.StateVariableDefinition StateForBinding(string name)
		{
			// For states that were previously in the Core but have been moved to the elements, map the old Core names to the new names
			if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "InProcess"))
			{
				// The older name "InProcess" resolves to whatever state sits at index 1 of the
				// state list.
				return GetStates().GetStateAt(1);
			}
			// "MemberQueue" resolves to the same index 1 state as "InProcess", so both old names
			// bind to one state.
			if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "MemberQueue"))
			{
				return GetStates().GetStateAt(1);
			}
			// Any other name goes to the base lookup.
			return base.StateForBinding(name);
		}

        //-----------------------
        // BackwardCompatibility

        public override Properties2.PropertyDefinition GetPropertyForLoad(string name, Xml.XmlReadContext context)
		{
			// The rename only applies to files whose version is below 133. For example, a version
			// 132 file that names DynamicSelectionRule gets EntryDynamicSelectionRule, while a
			// version 133 file with that name falls through to the base lookup.
			if (context.GetFileVersion() < 133 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "DynamicSelectionRule"))
			{
				return GetRootPropertyGroup().FindProperty("EntryDynamicSelectionRule", global::AllocationModel.FactoryFlag.Flag0);
			}
			// Files whose version is below 142 that name RedirectStation are given
			// RedirectStationName. The version check comes before the name comparison in the
			// condition.
			if (context.GetFileVersion() < 142 && ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "RedirectStation"))
			{
				return GetRootPropertyGroup().FindProperty("RedirectStationName", global::AllocationModel.FactoryFlag.Flag0);
			}
			return base.GetPropertyForLoad(name, context);

		}

		//-----------------
		// Functions

		/// <summary>
		/// Returns the number balked during the replication.
		/// </summary>
		/// <returns>A number of entities.</returns>
		[Dorvetec.Containers.ElementFunction("NumberBalked", IsStatisticFunction = true)]
		public static double NumberBalked(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).TransferredIn();
		}

		/// <summary>
		/// Returns the number of entities that have entered the station.
		/// </summary>
		/// <returns>A number of entities.</returns>
		[Dorvetec.Containers.ElementFunction("NumberEntered", IsStatisticFunction = true)]
		public static double NumberEntered(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Marked IsStatisticFunction in its attribute, like NumberBalked, NumberExited,
			// NumberReneged and the capacity average, minimum and maximum functions.
			return ((Station2)runSpace).Entered();
		}

		/// <summary>
		/// Returns the number of entities that have exited the station.
		/// </summary>
		/// <returns>A number of entities.</returns>
		[Dorvetec.Containers.ElementFunction("NumberExited", IsStatisticFunction = true)]
		public static double NumberExited(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).Exited();
		}

		/// <summary>
		/// Returns the number of entities that have reneged the station.
		/// </summary>
		/// <returns>A number of entities.</returns>
		[Dorvetec.Containers.ElementFunction("NumberReneged", IsStatisticFunction = true)]
		public static double NumberReneged(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).Reneged();
		}

		/// <summary>
		/// Returns the number of entities that have departed the station but are still transferring.
		/// </summary>
		/// <returns>A number of entities.</returns>
		[Dorvetec.Containers.ElementFunction("NumberTransferringOut")]
		public static double NumberTransferringOut(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).GetDisplayPath();
		}

		/// <summary>
		/// Indicates the current capacity allocated to the element.
		/// </summary>
		[Dorvetec.Containers.FunctionNamespace("Capacity", 42)]
		[Dorvetec.Containers.ElementFunction("Capacity")]
		public static double Capacity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// The current capacity is read through the run space's capacity resource rather than
			// from the run space itself. The function is also registered under the "Capacity"
			// namespace that the dotted Capacity functions below share.
			return ((Station2)runSpace).CapacityResource().Operations();
		}

		/// <summary>
		/// Returns the initial capacity value during the replication.
		/// </summary>
		/// <returns>The initial capacity value.</returns>
		[Dorvetec.Containers.ElementFunction("Capacity.Initial")]
		public static double CapacityInitial(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Capacity.Initial, .Previous and .Remaining each read one value from Station2, and
			// none of them is marked as a statistic function.
			return ((Station2)runSpace).InitialCapacity();
		}

		/// <summary>
		/// Returns the capacity value prior to the last event that changed the capacity during the replication.
		/// </summary>
		/// <returns>The last capacity value.</returns>
		[Dorvetec.Containers.ElementFunction("Capacity.Previous")]
		public static double CapacityPrevious(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).PreviousCapacity();
		}

		/// <summary>
		/// Returns the remaining capacity during the replication.
		/// </summary>
		/// <returns>The remaining capacity value.</returns>
		[Dorvetec.Containers.ElementFunction("Capacity.Remaining")]
		public static double CapacityRemaining(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).AvailableCapacity();
		}

		/// <summary>
		/// Returns the time-weighted average capacity during the replication.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Capacity.Average", IsStatisticFunction = true)]
		public static double CapacityAverage(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Average, minimum and maximum capacity are marked IsStatisticFunction and read from
			// the Station2 run space.
			return ((Station2)runSpace).TimeAverageCapacity();
		}

		/// <summary>
		/// Returns the minimum capacity during the replication.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Capacity.Minimum", IsStatisticFunction = true)]
		public static double CapacityMinimum(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).LowestCapacity();
		}

		/// <summary>
		/// Returns the maximum capacity during the replication.
		/// </summary>
		[Dorvetec.Containers.ElementFunction("Capacity.Maximum", IsStatisticFunction = true)]
		public static double CapacityMaximum(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			return ((Station2)runSpace).HighestCapacity();
		}

		/// <summary>
		/// <deprecated>Use Capacity.Remaining instead.</deprecated>
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("RemainingCapacity")]
		public static double RemainingCapacity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// The deprecated alias delegates to its replacement, so both names always return the
			// same value. Changing CapacityRemaining changes this one too.
			return CapacityRemaining(runSpace, context);
		}

		/// <summary>
		/// <deprecated>Use Capacity.Previous instead.</deprecated>
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("LastCapacity")]
		public static double LastCapacity(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Same delegation for the older LastCapacity name, which returns exactly what
			// CapacityPrevious returns.
			return CapacityPrevious(runSpace, context);
		}

		[Dorvetec.Containers.DeprecatedElementFunction("AverageInProcess")]
		public static double AverageInProcess(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Reads the average-waiting statistic from the Station2 entry queue.
			return ((Station2)runSpace).EntryQueue().AverageNumberWaitingStatistic();
		}

		[Dorvetec.Containers.DeprecatedElementFunction("MaximumInProcess")]
		public static double MaximumInProcess(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Reads the maximum-waiting statistic from the same entry queue.
			return ((Station2)runSpace).EntryQueue().MaximumNumberWaitingStatistic();
		}

		/// <summary>
		/// <deprecated>Use NumberEntered instead.</deprecated>
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberArrivals")]
		public static double NumberArrivals(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Older name that delegates to NumberEntered.
			return NumberEntered(runSpace, context);
		}

		/// <summary>
		/// <deprecated>Use NumberExited instead.</deprecated>
		/// </summary>
		[Dorvetec.Containers.DeprecatedElementFunction("NumberDepartures")]
		public static double NumberDepartures(LogExpressions.ElementRunSpace runSpace, Calendars.ExecutionContext context)
		{
			// Older name that delegates to NumberExited.
			return NumberExited(runSpace, context);
		}
	}
}
