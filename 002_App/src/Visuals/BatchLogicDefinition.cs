/*
 * Defines the "BatchLogic" element type: its constructor builds the properties that control how
 * members and parents are matched and ranked and when a batch may be released early, then declares
 * a parent queue state and a member queue state. Instances are QueueBlockElement objects with
 * QueueBlockRunSpace run-time state. Many properties apply only for a given value of a switch
 * property, and the batch quantity and matching settings appear twice: once as single properties
 * and once inside the repeating BatchQuantities list.
 */
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using System;
using Storage;
using ModelElements;
using Properties2;
using Definitions;

namespace Visuals
{
	class BatchLogicDefinition : global::Hosting.ElementDefinition
	{
		/// <summary>
		/// Only the eleven definitions added to the root group near the end become top-level
		/// properties; the sub-properties of the two repeating definitions belong to those
		/// definitions only.
		/// </summary>
		public BatchLogicDefinition(global::Constraints.ServiceContainer host) : base("BatchLogic", host)
		{
			this.SetDescription(global::Localization.ResourceStrings.ElementDescriptionBatchLogic);
			// Single batch quantity, default 1.
			var ScheduledBatchQuantity = new ExpressionProperty("BatchQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_BatchQuantity_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_BatchQuantity_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1"
			};
			// Switch source for both match expressions: the member match expression applies at
			// switch value 0, the parent match expression at 2, and neither at other values.
			var matchingRuleProperty = new EnumProperty("MatchingRule", (Type)typeof(MatchingRule))
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MatchingRule_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MatchingRule_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = MatchingRule.Ordered.ToString()
			};
			// Not required, with both its parent and its switch set to the matching rule.
			var memberMatchExpression = new ExpressionProperty("MemberMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MemberMatchExpression_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MemberMatchExpression_Description,
				ParentProperty = matchingRuleProperty,
				DefaultString = "0.0",
				RequiredValue = false,
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((PropertyDefinition)memberMatchExpression).SwitchProperty = matchingRuleProperty;
			((PropertyDefinition)memberMatchExpression).SetSwitchValue(0d);
			// Applies at switch value 2 of the matching rule; not required, default 0.0.
			var parentMatchExpression = new ExpressionProperty("ParentMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ParentMatchExpression_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ParentMatchExpression_Description,
				ParentProperty = matchingRuleProperty,
				DefaultString = "0.0",
				RequiredValue = false
			};
			((PropertyDefinition)parentMatchExpression).SwitchProperty = matchingRuleProperty;
			((PropertyDefinition)parentMatchExpression).SetSwitchValue(2d);
			// Optional repeating list whose entries each carry their own quantity, matching rule
			// and two match expressions, mirroring the single properties above.
			var BatchQuantitiesPP = new RepeatingPropertyDefinition("BatchQuantities", this)
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_BatchQuantities_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_BatchQuantities_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				RequiredValue = false
			};
			// Same display text and default of 1 as the single BatchQuantity property.
			var batchQuantitiesBatchQuantity = new ExpressionProperty("BatchQuantitiesBatchQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_BatchQuantity_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_BatchQuantity_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = "1"
			};
			// Drives each list entry's match expressions with the same switch values as the single
			// matching rule, 0 for member and 2 for parent.
			var BatchQuantitiesMatchingRuleAP = new EnumProperty("BatchQuantitiesMatchingRule", (Type)typeof(MatchingRule))
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MatchingRule_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MatchingRule_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
				DefaultString = MatchingRule.Ordered.ToString()
			};
			var batchQuantitiesMemberMatchExpression = new ExpressionProperty("BatchQuantitiesMemberMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MemberMatchExpression_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MemberMatchExpression_Description,
				ParentProperty = BatchQuantitiesMatchingRuleAP,
				DefaultString = "0.0",
				RequiredValue = false,
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((PropertyDefinition)batchQuantitiesMemberMatchExpression).SwitchProperty = BatchQuantitiesMatchingRuleAP;
			((PropertyDefinition)batchQuantitiesMemberMatchExpression).SetSwitchValue(0d);
			var batchQuantitiesParentMatchExpression = new ExpressionProperty("BatchQuantitiesParentMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ParentMatchExpression_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ParentMatchExpression_Description,
				ParentProperty = BatchQuantitiesMatchingRuleAP,
				DefaultString = "0.0",
				RequiredValue = false
			};
			((PropertyDefinition)batchQuantitiesParentMatchExpression).SwitchProperty = BatchQuantitiesMatchingRuleAP;
			((PropertyDefinition)batchQuantitiesParentMatchExpression).SetSwitchValue(2d);
			// These four go into the repeating definition's own Definitions, not into the root
			// group.
			BatchQuantitiesPP.Definitions.Add(batchQuantitiesBatchQuantity);
			BatchQuantitiesPP.Definitions.Add(BatchQuantitiesMatchingRuleAP);
			BatchQuantitiesPP.Definitions.Add(batchQuantitiesMemberMatchExpression);
			BatchQuantitiesPP.Definitions.Add(batchQuantitiesParentMatchExpression);

			// Ranking of parents; the ranking expression applies only at switch value 1 and
			// defaults to "Entity.Priority".
			var MultipleBatchingPropertyType = new EnumProperty("ParentRankingRule", (Type)typeof(QueueRanking))
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ParentRankingRule_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ParentRankingRule_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = QueueRanking.FirstInFirstOut.ToString()
			};
			var parentRankingExpression = new ExpressionProperty("ParentRankingExpression")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ParentRankingExpression_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ParentRankingExpression_Description,
				ParentProperty = MultipleBatchingPropertyType,
				DefaultString = "Entity.Priority",
				SwitchNumericCondition = SwitchNumericConditions.Priority
			};
			((PropertyDefinition)parentRankingExpression).SwitchProperty = MultipleBatchingPropertyType;
			((PropertyDefinition)parentRankingExpression).SetSwitchValue(1d);
			// Same arrangement as the parent ranking, applied to members.
			var MemberRankingRulePropertyType = new EnumProperty("MemberRankingRule", (Type)typeof(QueueRanking))
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MemberRankingRule_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MemberRankingRule_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = QueueRanking.FirstInFirstOut.ToString()
			};
			var memberRankingExpression = new ExpressionProperty("MemberRankingExpression")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MemberRankingExpression_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MemberRankingExpression_Description,
				ParentProperty = MemberRankingRulePropertyType,
				DefaultString = "Entity.Priority",
				SwitchNumericCondition = SwitchNumericConditions.Priority
			};
			((PropertyDefinition)memberRankingExpression).SwitchProperty = MemberRankingRulePropertyType;
			((PropertyDefinition)memberRankingExpression).SetSwitchValue(1d);

			// Boolean stored with the default string "False".
			var MustSimultaneouslyBatchPropertyType = new BooleanPropertyDefinition("MustSimultaneouslyBatch")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_MustSimultaneouslyBatch_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_MustSimultaneouslyBatch_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				DefaultString = "False"
			};
			// Optional repeating list; each entry describes one early-release trigger.
			var ReleaseBatchEarlyTriggersPP = new RepeatingPropertyDefinition("ReleaseBatchEarlyTriggers", this)
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyTriggers_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyTriggers_Description,
				CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
				RequiredValue = false
			};

			// The trigger properties use this group's Name as their category; the group is added
			// to the repeating definition and set to start expanded.
			var ReleaseBatchEarlyTriggersRGEleType = new PropertyGroup
			{
				Name = global::Localization.ResourceStrings.CategoryName_ReleaseBatchEarlyTrigger,
				Description = global::Localization.ResourceStrings.CategoryName_ReleaseBatchEarlyTrigger
			};
			ReleaseBatchEarlyTriggersRGEleType.InitiallyExpanded = true;
			ReleaseBatchEarlyTriggersPP.Definitions.AddGroup(ReleaseBatchEarlyTriggersRGEleType);

			// Switch source for the trigger inputs: the wait duration applies at switch value 0
			// and the triggering event name at 1.
			var ReleaseBatchEarlyTriggerType = new EnumProperty("ReleaseBatchEarlyTriggerType", (Type)typeof(Dorvetec.DorvetecEnums.ReleaseBatchEarlyTriggerType))
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyTriggerType_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyTriggerType_Description,
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = Dorvetec.DorvetecEnums.RenegeTriggerType.NA.ToString()
			};
			// Time-valued wait with default 0.0.
			var ReleaseBatchEarlyTriggerWaitDuration = new ExpressionProperty("ReleaseBatchEarlyWaitDuration")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyWaitDuration_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyWaitDuration_Description,
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = "0.0",
				SwitchNumericCondition = default(SwitchNumericConditions)
			};
			ReleaseBatchEarlyTriggerWaitDuration.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			ReleaseBatchEarlyTriggerWaitDuration.SetDefaultUnitSubType(0);
			((PropertyDefinition)ReleaseBatchEarlyTriggerWaitDuration).SwitchProperty = ReleaseBatchEarlyTriggerType;
			((PropertyDefinition)ReleaseBatchEarlyTriggerWaitDuration).SetSwitchValue(0d);
			// Its switch property is set in the initializer rather than through a later cast;
			// optional and empty by default.
			var ReleaseBatchEarlyTriggeringEventName = new global::LogExpressions.StringProperty("ReleaseBatchEarlyTriggeringEventName")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyTriggeringEventName_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyTriggeringEventName_Description,
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = "",
				RequiredValue = false,
				SwitchProperty = ReleaseBatchEarlyTriggerType,
				SwitchNumericCondition = default(SwitchNumericConditions)
			};
			ReleaseBatchEarlyTriggeringEventName.SetSwitchValue(1d);
			// Switch source for the condition or probability expression.
			var ReleaseBatchEarlyDecisionType = new EnumProperty("ReleaseBatchEarlyDecisionType", (Type)typeof(Dorvetec.DorvetecEnums.ReleaseBatchEarlyDecisionType))
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyDecisionType_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyDecisionType_Description,
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = Dorvetec.DorvetecEnums.ReleaseBatchEarlyDecisionType.None.ToString()

			};
			// Applies at switch value 0 of the decision type, with default 0.0.
			var releaseBatchEarlyConditionOrProbability = new ExpressionProperty("ReleaseBatchEarlyConditionOrProbability")
			{
				DisplayName = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyConditionOrProbability_DisplayName,
				Description = global::Localization.ResourceStrings.BatchLogic_ReleaseBatchEarlyConditionOrProbability_Description,
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = "0.0",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((PropertyDefinition)releaseBatchEarlyConditionOrProbability).SwitchProperty = ReleaseBatchEarlyDecisionType;
			((PropertyDefinition)releaseBatchEarlyConditionOrProbability).SetSwitchValue(0d);
			// All five trigger properties live inside the repeating definition; none are added to
			// the root group.
			ReleaseBatchEarlyTriggersPP.Definitions.Add(ReleaseBatchEarlyTriggerType);
			ReleaseBatchEarlyTriggersPP.Definitions.Add(ReleaseBatchEarlyTriggerWaitDuration);
			ReleaseBatchEarlyTriggersPP.Definitions.Add(ReleaseBatchEarlyTriggeringEventName);
			ReleaseBatchEarlyTriggersPP.Definitions.Add(ReleaseBatchEarlyDecisionType);
			ReleaseBatchEarlyTriggersPP.Definitions.Add(releaseBatchEarlyConditionOrProbability);

			GetRootPropertyGroup().Add(ScheduledBatchQuantity);
			GetRootPropertyGroup().Add(matchingRuleProperty);
			GetRootPropertyGroup().Add(memberMatchExpression);
			GetRootPropertyGroup().Add(parentMatchExpression);
			GetRootPropertyGroup().Add(BatchQuantitiesPP);
			GetRootPropertyGroup().Add(MultipleBatchingPropertyType);
			GetRootPropertyGroup().Add(parentRankingExpression);
			GetRootPropertyGroup().Add(MemberRankingRulePropertyType);
			GetRootPropertyGroup().Add(memberRankingExpression);
			GetRootPropertyGroup().Add(MustSimultaneouslyBatchPropertyType);
			GetRootPropertyGroup().Add(ReleaseBatchEarlyTriggersPP);

			// A parent queue of BatchMatcher items and a member queue of QueueingMember items are
			// both marked removable and appended to the element's states in that order.
			QueueStateDefinition<BatchMatcher> ParentQueueStateInformation = new QueueStateDefinition<BatchMatcher>("ParentQueue", Dorvetec.Containers.QueueStateType.BatchLogicParentQueue)
			{
				Description = global::Localization.ResourceStrings.BatchLogic_ParentQueue_Description
			};
			ParentQueueStateInformation.CanRemove = true;
			QueueStateDefinition<QueueingMember> MemberQueueStateInformation = new QueueStateDefinition<QueueingMember>("MemberQueue", Dorvetec.Containers.QueueStateType.BatchLogicMemberQueue)
			{
				Description = global::Localization.ResourceStrings.BatchLogic_MemberQueue_Description
			};
			MemberQueueStateInformation.CanRemove = true;
			GetStates().AppendState(ParentQueueStateInformation);
			GetStates().AppendState(MemberQueueStateInformation);
		}
		public override global::Bindings.ObjectInstance CreateInstance(string eventName)
		{
			// Instances are QueueBlockElement objects, created with private scope.
			return new global::App.Inventory.QueueBlockElement(this, eventName, ElementScope.Private);
		}

		public static global::App.Inventory.QueueBlockElement FindDefinition(string eventName, global::Constraints.ServiceContainer host)
		{
			// Gets the definition through GetDefinition<BatchLogicDefinition> and creates a new
			// element named eventName; the cast matches what CreateInstance returns.
			return (global::App.Inventory.QueueBlockElement)GetDefinition<BatchLogicDefinition>(host).CreateInstance(eventName);
		}

		public override System.Type ElementType => typeof(global::App.Inventory.QueueBlockElement);
		public override System.Type RunSpaceType => typeof(global::App.Inventory.QueueBlockRunSpace);
	}
}
