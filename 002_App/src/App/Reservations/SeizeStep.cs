/*
 * Defines the property schema for a step named "Seize". The constructor builds each property
 * definition and links conditional properties to the enum or expression property they depend on.
 * It then places each one either at the root property group or inside one of two repeating
 * collections. Per-resource settings sit in the ResourceSeizes collection, which is split into an
 * expanded group and a collapsed group. Settings that apply to the whole step go at the root.
 * Every switch target is registered at the same level as the property that depends on it.
 * CreateInstance builds the runtime object for a named step from this definition.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;
using System;
using Dorvetec.Containers;


namespace App.Reservations
{
	[Dorvetec.Containers.StepCategory("Common Steps", typeof(Steps.MoveStepDefinition))]
	class SeizeStep : Definitions.SingletonStepDefinition<SeizeStep>
	{
		/// <summary>
		/// All property construction happens here, so a new property must be created, configured
		/// and added within this constructor to become part of the step.
		/// </summary>
		public SeizeStep(Constraints.ServiceContainer services)
		  : base("Seize", services, null)
		{
			SetDescription(global::Localization.ResourceStrings.StepDescriptionSeize());
			// Decides which owner the step seizes for, and controls OwnerObject below. Its default
			// string is the enum name produced by OwnerType.Object.ToString().
			Storage.EnumProperty ownerTypeDefinition = new Storage.EnumProperty("OwnerType", typeof(Dorvetec.DorvetecEnums.OwnerType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeOwnerTypeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeOwnerTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions
			};
			// DefaultString holds the enum name, not its numeric value.
			Dorvetec.DorvetecEnums.OwnerType defaultOwnerType = Dorvetec.DorvetecEnums.OwnerType.Object;
			ownerTypeDefinition.DefaultString = defaultOwnerType.ToString();
            // Each of these aliases refers to the same object as its definition variable, so
            // configuration made through either name affects the registered property.
            Storage.EnumProperty ownerType = ownerTypeDefinition;
			LogExpressions.ElementReferenceProperty ownerObjectDefinition = new LogExpressions.ElementReferenceProperty("OwnerObject")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeOwnerObjectDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeOwnerObjectDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// OwnerObject applies only when OwnerType matches switch value 2.0 under the default
			// comparison. RequiredValue is false, so leaving it empty is accepted.
			ownerObjectDefinition.SwitchProperty = ownerType;
			ownerObjectDefinition.SetSwitchValue(2.0);
			LogExpressions.ElementReferenceProperty ownerObject = ownerObjectDefinition;
			// Each row of this repeating collection describes one resource to seize. Passing this
			// ties the collection to the Seize step definition.
			ModelElements.RepeatingPropertyDefinition resourceSeizes = new ModelElements.RepeatingPropertyDefinition("ResourceSeizes", this)
			{
				DisplayName = global::Localization.ResourceStrings.SeizeResourceSeizesDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeResourceSeizesDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			// Rows are split into two groups. The resource-information group starts expanded and
			// the advanced group starts collapsed. The Description of each group reuses its Name
			// string.
			Properties2.PropertyGroup basicGroupDefinition = new Properties2.PropertyGroup();
			basicGroupDefinition.Name = global::Localization.ResourceStrings.CategoryName_ResourceInformation;
			basicGroupDefinition.Description = global::Localization.ResourceStrings.CategoryName_ResourceInformation;
			basicGroupDefinition.InitiallyExpanded = true;
			Properties2.PropertyGroup basicGroup = basicGroupDefinition;
			Properties2.PropertyGroup advancedGroupDefinition = new Properties2.PropertyGroup();
			advancedGroupDefinition.Name = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroupDefinition.Description = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
			advancedGroupDefinition.InitiallyExpanded = false;
			Properties2.PropertyGroup advancedGroup = advancedGroupDefinition;
			// Both groups must be added before the properties that refer to them through
			// CategoryName are shown.
			resourceSeizes.Definitions.AddGroup(basicGroup);
			resourceSeizes.Definitions.AddGroup(advancedGroup);
			// Chooses how the resource is identified. ResourceName, ResourceListName and
			// SelectionGoal below all switch on this value.
			Storage.EnumProperty resourceTypeDefinition = new Storage.EnumProperty("ResourceType", typeof(Dorvetec.DorvetecEnums.ObjectSeizeType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeResourceTypeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeResourceTypeDescription(),
				CategoryName = basicGroup.Name
			};
			Dorvetec.DorvetecEnums.ObjectSeizeType defaultResourceType = Dorvetec.DorvetecEnums.ObjectSeizeType.Resource;
			resourceTypeDefinition.DefaultString = defaultResourceType.ToString();
		    Storage.EnumProperty resourceType = resourceTypeDefinition;
			ModelElements.ObjectReferenceProperty resourceNameDefinition = new ModelElements.ObjectReferenceProperty("ResourceName")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeResourceNameDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeResourceNameDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = string.Empty
			};
			// ResourceName is used only when ResourceType matches switch value 0.0. It is further
			// limited to resource objects by FilterToResources.
			resourceNameDefinition.SwitchProperty = resourceType;
			resourceNameDefinition.SetSwitchValue(0.0);
			resourceNameDefinition.RequiredValue = false;
			resourceNameDefinition.FilterToResources = true;
			ModelElements.ObjectReferenceProperty resourceName = resourceNameDefinition;
			PropertyGrid.ListProperty resourceListNameDefinition = new PropertyGrid.ListProperty("ResourceListName", Dorvetec.ListType.Object)
			{
				DisplayName = global::Localization.ResourceStrings.SeizeResourceListNameDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeResourceListNameDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = string.Empty
			};
			// ResourceListName is the alternative to ResourceName and is selected by switch value
			// 1.0 of the same ResourceType property.
			resourceListNameDefinition.SwitchProperty = resourceType;
			resourceListNameDefinition.SetSwitchValue(1.0);
			resourceListNameDefinition.RequiredValue = false;
			PropertyGrid.ListProperty resourceListName = resourceListNameDefinition;
			// Its default string is the name CapacityUnits, taken from the ReleaseQuantityType
			// enum.
			Storage.EnumProperty quantityTypeDefinition = new Storage.EnumProperty("QuantityType", typeof(Dorvetec.DorvetecEnums.SeizeQuantityType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeQuantityTypeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeQuantityTypeDescription(),
				CategoryName = advancedGroup.Name
			};
			Dorvetec.DorvetecEnums.ReleaseQuantityType defaultQuantityType = Dorvetec.DorvetecEnums.ReleaseQuantityType.CapacityUnits;
			quantityTypeDefinition.DefaultString = defaultQuantityType.ToString();
            Storage.EnumProperty quantityType = quantityTypeDefinition;
			// The default text "1" means one resource is seized per row unless the user changes
			// it. UnitsPerResource below uses the same default.
			Storage.ExpressionProperty numberOfResources = new Storage.ExpressionProperty("NumberOfResources")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeNumberOfResourcesDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeNumberOfResourcesDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = "1"
			};
			Storage.ExpressionProperty unitsPerResource = new Storage.ExpressionProperty("UnitsPerResource")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeUnitsPerResourceDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeUnitsPerResourceDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = "1",
				SupportForeignStates = true
			};
			// SelectionGoal starts at First. It has two dependants, SelectionValueExpression and
			// RandomNumberStream, which switch on it.
			Storage.EnumProperty selectionGoalDefinition = new Storage.EnumProperty("SelectionGoal", typeof(Dorvetec.DorvetecEnums.SeizeSelectionGoal))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSelectionGoalDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSelectionGoalDescription(),
				CategoryName = basicGroup.Name
			};
			Dorvetec.DorvetecEnums.SeizeSelectionGoal goal = Dorvetec.DorvetecEnums.SeizeSelectionGoal.First;
			selectionGoalDefinition.DefaultString = goal.ToString();
			// This condition is the reverse of OwnerObject's. SelectionGoal applies whenever
			// ResourceType is anything other than switch value 2.0.
			selectionGoalDefinition.SwitchProperty = resourceType;
			selectionGoalDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
			selectionGoalDefinition.SetSwitchValue(2.0);
			Storage.EnumProperty selectionGoal = selectionGoalDefinition;
			// Has no CategoryName of its own. It is nested through ParentProperty under
			// SelectionGoal, and its default expression reads the candidate's remaining capacity.
			Storage.ExpressionProperty selectionValueExpressionDefinition = new Storage.ExpressionProperty("SelectionValueExpression")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSelectionValueExpressionDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSelectionValueExpressionDescription(),
				DefaultString = "Candidate.Object.Capacity.Remaining",
				ParentProperty = selectionGoal,
				SupportForeignStates = true,
				RequiredValue = false
			};
			// Infinity is rejected for this expression, as it is for SelectionCondition and
			// ResourceEfficiency below.
			selectionValueExpressionDefinition.SetInfinityAllowed(false);
			selectionValueExpressionDefinition.SwitchProperty = selectionGoal;
			selectionValueExpressionDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			// The local variable goal is reused to build a list of enum names. After this sequence
			// SwitchValue is "LargestValue,SmallestValue", so the expression applies when
			// SelectionGoal equals either of the two names.
			goal = Dorvetec.DorvetecEnums.SeizeSelectionGoal.LargestValue;
			Storage.ExpressionProperty selectionValueTarget = selectionValueExpressionDefinition;
			string largestValue = goal.ToString();
			string separator = ",";
			goal = Dorvetec.DorvetecEnums.SeizeSelectionGoal.SmallestValue;
			selectionValueTarget.SwitchValue = largestValue + separator + goal.ToString();
			Storage.ExpressionProperty selectionValueExpression = selectionValueExpressionDefinition;
			// An optional expression with an empty default. It is kept in the collapsed advanced
			// group.
			Storage.ExpressionProperty selectionConditionDefinition = new Storage.ExpressionProperty("SelectionCondition")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSelectionConditionDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSelectionConditionDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				SupportForeignStates = true,
				RequiredValue = false
			};
			selectionConditionDefinition.SetInfinityAllowed(false);
			Storage.ExpressionProperty selectionCondition = selectionConditionDefinition;
			Storage.ExpressionProperty resourceEfficiencyDefinition = new Storage.ExpressionProperty("ResourceEfficiency")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeResourceEfficiencyDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeResourceEfficiencyDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				SupportForeignStates = true,
				RequiredValue = false
			};
			resourceEfficiencyDefinition.SetInfinityAllowed(false);
			Storage.ExpressionProperty resourceEfficiency = resourceEfficiencyDefinition;
			// Defaults to the NoMove name. Both DestinationNode and MovePriority are nested under
			// this property and switch on it.
			Storage.EnumProperty requestMove = new Storage.EnumProperty("RequestMove", typeof(Dorvetec.DorvetecEnums.SeizeRequestVisitType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeRequestMoveDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeRequestMoveDescription(),
				CategoryName = basicGroup.Name,
				DefaultString = Dorvetec.DorvetecEnums.SeizeRequestVisitType.NoMove.ToString()
			};
			Definitions.NodePropertyDefinition destinationNodeDefinition = new Definitions.NodePropertyDefinition("DestinationNode")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeDestinationNodeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeDestinationNodeDescription(),
				DefaultString = string.Empty,
				ParentProperty = requestMove
			};
			// DestinationNode applies only when RequestMove matches switch value 1.0.
			destinationNodeDefinition.SwitchProperty = requestMove;
			destinationNodeDefinition.SetSwitchValue(1.0);
			destinationNodeDefinition.RequiredValue = false;
			Definitions.NodePropertyDefinition destinationNode = destinationNodeDefinition;
			Storage.ExpressionProperty movePriorityDefinition = new Storage.ExpressionProperty("MovePriority")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeMovePriorityDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeMovePriorityDescription(),
				DefaultString = string.Empty,
				ParentProperty = requestMove
			};
			// MovePriority uses NotEqual against 0.0, so it applies for every RequestMove value
			// except the one at 0.0. Its range is therefore wider than DestinationNode's.
			movePriorityDefinition.SwitchProperty = requestMove;
			movePriorityDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
			movePriorityDefinition.SetSwitchValue(0.0);
			movePriorityDefinition.RequiredValue = false;
			Storage.ExpressionProperty movePriority = movePriorityDefinition;
			// RecordResourceCost uses the BooleanType enum rather than a boolean property, and
			// defaults to True. PerUseCostAccrualMethod depends on it.
			Storage.EnumProperty recordResourceCost = new Storage.EnumProperty("RecordResourceCost", typeof(Dorvetec.DorvetecEnums.BooleanType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeRecordResourceCostDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeRecordResourceCostDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = Dorvetec.DorvetecEnums.BooleanType.True.ToString()
			};
			Storage.EnumProperty perUseCostAccrualMethodDefinition = new Storage.EnumProperty("PerUseCostAccrualMethod", typeof(Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod))
			{
				DisplayName = global::Localization.ResourceStrings.SeizePerUseCostAccrualMethodDisplayName(),
				Description = global::Localization.ResourceStrings.SeizePerUseCostAccrualMethodDescription(),
				DefaultString = Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.OnceAtStart.ToString(),
				ParentProperty = recordResourceCost
			};
			// The accrual method applies only when RecordResourceCost equals switch value 1.0. Its
			// default is OnceAtStart.
			perUseCostAccrualMethodDefinition.SwitchProperty = recordResourceCost;
			perUseCostAccrualMethodDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			perUseCostAccrualMethodDefinition.SetSwitchValue(1.0);
			Storage.EnumProperty perUseCostAccrualMethod = perUseCostAccrualMethodDefinition;
			Storage.ExpressionProperty randomNumberStreamDefinition = new Storage.ExpressionProperty("RandomNumberStream")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeRandomNumberStreamDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeRandomNumberStreamDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = "0"
			};
			// The random stream applies only when SelectionGoal equals switch value 5.0. Its
			// default is stream "0".
			randomNumberStreamDefinition.SwitchProperty = selectionGoal;
			randomNumberStreamDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			randomNumberStreamDefinition.SetSwitchValue(5.0);
			Storage.ExpressionProperty randomNumberStream = randomNumberStreamDefinition;
			// Both process references below accept only ProcessElement targets, configured without
			// input arguments or return values. Both are optional.
			LogExpressions.ElementReferenceProperty onSeizedProcess = new LogExpressions.ElementReferenceProperty("OnSeizedProcess", typeof(Definitions.ProcessElement))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeOnSeizedProcessDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeOnSeizedProcessDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				allowProcessInputArguments = false,
				allowProcessReturnValues = false
			};
			LogExpressions.ElementReferenceProperty onCapacityChangedProcess = new LogExpressions.ElementReferenceProperty("OnCapacityChangedProcess", typeof(Definitions.ProcessElement))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeOnCapacityChangedProcessDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeOnCapacityChangedProcessDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false,
				allowProcessInputArguments = false,
				allowProcessReturnValues = false
			};
			// An optional expression with no default text.
			Storage.ExpressionProperty skipSeizeCondition = new Storage.ExpressionProperty("SkipSeizeCondition")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSkipSeizeConditionDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSkipSeizeConditionDescription(),
				CategoryName = advancedGroup.Name,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// Every row of ResourceSeizes carries exactly the properties added here. A property
			// built above but left out of this list would not be part of a row. The switch targets
			// resourceType, selectionGoal, requestMove and recordResourceCost are all in this same
			// list.
			resourceSeizes.Definitions.Add(resourceType);
			resourceSeizes.Definitions.Add(resourceName);
			resourceSeizes.Definitions.Add(resourceListName);
			resourceSeizes.Definitions.Add(quantityType);
			resourceSeizes.Definitions.Add(numberOfResources);
			resourceSeizes.Definitions.Add(unitsPerResource);
			resourceSeizes.Definitions.Add(selectionGoal);
			resourceSeizes.Definitions.Add(selectionValueExpression);
			resourceSeizes.Definitions.Add(selectionCondition);
			resourceSeizes.Definitions.Add(resourceEfficiency);
			resourceSeizes.Definitions.Add(requestMove);
			resourceSeizes.Definitions.Add(destinationNode);
			resourceSeizes.Definitions.Add(movePriority);
			resourceSeizes.Definitions.Add(recordResourceCost);
			resourceSeizes.Definitions.Add(perUseCostAccrualMethod);
			resourceSeizes.Definitions.Add(randomNumberStream);
			resourceSeizes.Definitions.Add(onSeizedProcess);
			resourceSeizes.Definitions.Add(onCapacityChangedProcess);
			resourceSeizes.Definitions.Add(skipSeizeCondition);
			// The properties from here on apply to the whole step and are added at the root, not
			// per row.
			Storage.BooleanPropertyDefinition mustSimultaneouslySeize = new Storage.BooleanPropertyDefinition("MustSimultaneouslySeize")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeMustSimultaneouslySeizeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeMustSimultaneouslySeizeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = Dorvetec.DorvetecEnums.BooleanType.False.ToString()
			};
			// Defaults to None. The two filter expressions below depend on it.
			Storage.EnumProperty seizedResourcesFilterType = new Storage.EnumProperty("SeizedResourcesFilterType", typeof(Dorvetec.DorvetecEnums.ResourcesFilterType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSeizedResourcesFilterTypeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSeizedResourcesFilterTypeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.ResourcesFilterType.None.ToString()
			};
			Storage.ExpressionProperty filterTokenDefinition = new Storage.ExpressionProperty("SeizedResourcesFilterToken")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSeizedResourcesFilterTokenDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSeizedResourcesFilterTokenDescription(),
				ParentProperty = seizedResourcesFilterType,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			// SeizedResourcesFilterToken applies when the filter type equals 1.0, and
			// SeizedResourcesFilterTask applies when it equals 2.0. Because each uses an Equal
			// comparison, at most one of the two applies at a time.
			filterTokenDefinition.SwitchProperty = seizedResourcesFilterType;
			filterTokenDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			filterTokenDefinition.SetSwitchValue(1.0);
			Storage.ExpressionProperty seizedResourcesFilterToken = filterTokenDefinition;
			Storage.ExpressionProperty filterTaskDefinition = new Storage.ExpressionProperty("SeizedResourcesFilterTask")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSeizedResourcesFilterTaskDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSeizedResourcesFilterTaskDescription(),
				ParentProperty = seizedResourcesFilterType,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			filterTaskDefinition.SwitchProperty = seizedResourcesFilterType;
			filterTaskDefinition.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
			filterTaskDefinition.SetSwitchValue(2.0);
			Storage.ExpressionProperty seizedResourcesFilterTask = filterTaskDefinition;
			Storage.BooleanPropertyDefinition useStrictListReferencing = new Storage.BooleanPropertyDefinition("UseStrictListReferencing")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeUseStrictListReferencingDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeUseStrictListReferencingDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.BooleanType.False.ToString()
			};
			// A second repeating collection whose rows each hold a single reference to a
			// ConstraintLogicElement.
			ModelElements.RepeatingPropertyDefinition seizeConstraintLogic = new ModelElements.RepeatingPropertyDefinition("SeizeConstraintLogic", this)
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSeizeConstraintLogicDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSeizeConstraintLogicDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				RequiredValue = false
			};
			LogExpressions.ElementReferenceProperty constraintLogicName = new LogExpressions.ElementReferenceProperty("ConstraintLogicName", typeof(App.Inventory.ConstraintLogicElement))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeConstraintLogicNameDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeConstraintLogicNameDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_ConstraintLogic,
				DefaultString = string.Empty,
				RequiredValue = false
			};
			seizeConstraintLogic.Definitions.Add(constraintLogicName);
			// Defaults to True.
			Storage.BooleanPropertyDefinition immediatelyTrySeize = new Storage.BooleanPropertyDefinition("ImmediatelyTrySeize")
			{
				DisplayName = global::Localization.ResourceStrings.SeizeImmediatelyTrySeizeDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeImmediatelyTrySeizeDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = Dorvetec.DorvetecEnums.BooleanType.True.ToString()
			};
			// Placed in the deprecated-properties category with a default of False.
			Storage.EnumProperty seizeOperationResourcesDefinition = new Storage.EnumProperty("SeizeOperationResources", typeof(Dorvetec.DorvetecEnums.BooleanType))
			{
				DisplayName = global::Localization.ResourceStrings.SeizeSeizeOperationResourcesDisplayName(),
				Description = global::Localization.ResourceStrings.SeizeSeizeOperationResourcesDescription(),
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptionsDeprecatedProperties,
				DefaultString = Dorvetec.DorvetecEnums.BooleanType.False.ToString()
			};
			seizeOperationResourcesDefinition.SetSwitchValue(true);
			Storage.EnumProperty seizeOperationResources = seizeOperationResourcesDefinition;
			// Root registration includes ownerType and seizedResourcesFilterType, the switch
			// targets of the root-level conditional properties.
			GetRootPropertyGroup().Add(ownerType);
			GetRootPropertyGroup().Add(ownerObject);
			GetRootPropertyGroup().Add(resourceSeizes);
			GetRootPropertyGroup().Add(mustSimultaneouslySeize);
			GetRootPropertyGroup().Add(seizedResourcesFilterType);
			GetRootPropertyGroup().Add(seizedResourcesFilterToken);
			GetRootPropertyGroup().Add(seizedResourcesFilterTask);
			GetRootPropertyGroup().Add(useStrictListReferencing);
			GetRootPropertyGroup().Add(seizeConstraintLogic);
			GetRootPropertyGroup().Add(immediatelyTrySeize);
			GetRootPropertyGroup().Add(seizeOperationResources);
		}

		public override Bindings.ObjectInstance CreateInstance(string name)
		{
			// Each call returns a new SeizeStep2 built from the given name and this definition's
			// Context.
			return new SeizeStep2(name, Context);
		}
	}
}
