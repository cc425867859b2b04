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
	/// <summary>
	/// Property sheet for batch forming. Its instances are QueueBlockElement, not a type declared
	/// here, and it adds a parent queue and a member queue as states.
	/// </summary>
	class BatchLogicDefinition : global::Hosting.ElementDefinition
	{
		public BatchLogicDefinition(global::Constraints.ServiceContainer host) : base("BatchLogic", host)
		{
			this.SetDescription(global::Localization.ResourceStrings.ElementDescriptionBatchLogic());
			var ScheduledBatchQuantity = new ExpressionProperty("BatchQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.CA(),
				Description = global::Localization.ResourceStrings.bz(),
				CategoryName = global::Localization.ResourceStrings.cs(),
				DefaultString = "1"
			};
			var matchingRuleProperty = new EnumProperty("MatchingRule", (Type)typeof(MatchingRule))
			{
				DisplayName = global::Localization.ResourceStrings.CB(),
				Description = global::Localization.ResourceStrings.Ca(),
				CategoryName = global::Localization.ResourceStrings.cs(),
				DefaultString = MatchingRule.Ordered.ToString()
			};
			var memberMatchExpression = new ExpressionProperty("MemberMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.CC(),
				Description = global::Localization.ResourceStrings.Cb(),
				ParentProperty = matchingRuleProperty,
				DefaultString = "0.0",
				RequiredValue = false,
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((PropertyDefinition)memberMatchExpression).SwitchProperty = matchingRuleProperty;
			((PropertyDefinition)memberMatchExpression).SetSwitchValue(0d);
			var parentMatchExpression = new ExpressionProperty("ParentMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.Cg(),
				Description = global::Localization.ResourceStrings.CG(),
				ParentProperty = matchingRuleProperty,
				DefaultString = "0.0",
				RequiredValue = false
			};
			((PropertyDefinition)parentMatchExpression).SwitchProperty = matchingRuleProperty;
			((PropertyDefinition)parentMatchExpression).SetSwitchValue(2d);
			// A repeating group that uses the same four fields as the single-quantity properties
			// above, with prefixed names.
			var BatchQuantitiesPP = new RepeatingPropertyDefinition("BatchQuantities", this)
			{
				DisplayName = global::Localization.ResourceStrings.bZ(),
				Description = global::Localization.ResourceStrings.by(),
				CategoryName = global::Localization.ResourceStrings.cs(),
				RequiredValue = false
			};
			var batchQuantitiesBatchQuantity = new ExpressionProperty("BatchQuantitiesBatchQuantity")
			{
				DisplayName = global::Localization.ResourceStrings.CA(),
				Description = global::Localization.ResourceStrings.bz(),
				CategoryName = global::Localization.ResourceStrings.cs(),
				DefaultString = "1"
			};
			var BatchQuantitiesMatchingRuleAP = new EnumProperty("BatchQuantitiesMatchingRule", (Type)typeof(MatchingRule))
			{
				DisplayName = global::Localization.ResourceStrings.CB(),
				Description = global::Localization.ResourceStrings.Ca(),
				CategoryName = global::Localization.ResourceStrings.cs(),
				DefaultString = MatchingRule.Ordered.ToString()
			};
			var batchQuantitiesMemberMatchExpression = new ExpressionProperty("BatchQuantitiesMemberMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.CC(),
				Description = global::Localization.ResourceStrings.Cb(),
				ParentProperty = BatchQuantitiesMatchingRuleAP,
				DefaultString = "0.0",
				RequiredValue = false,
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((PropertyDefinition)batchQuantitiesMemberMatchExpression).SwitchProperty = BatchQuantitiesMatchingRuleAP;
			((PropertyDefinition)batchQuantitiesMemberMatchExpression).SetSwitchValue(0d);
			var batchQuantitiesParentMatchExpression = new ExpressionProperty("BatchQuantitiesParentMatchExpression")
			{
				DisplayName = global::Localization.ResourceStrings.Cg(),
				Description = global::Localization.ResourceStrings.CG(),
				ParentProperty = BatchQuantitiesMatchingRuleAP,
				DefaultString = "0.0",
				RequiredValue = false
			};
			((PropertyDefinition)batchQuantitiesParentMatchExpression).SwitchProperty = BatchQuantitiesMatchingRuleAP;
			((PropertyDefinition)batchQuantitiesParentMatchExpression).SetSwitchValue(2d);
			BatchQuantitiesPP.Definitions.Add(batchQuantitiesBatchQuantity);
			BatchQuantitiesPP.Definitions.Add(BatchQuantitiesMatchingRuleAP);
			BatchQuantitiesPP.Definitions.Add(batchQuantitiesMemberMatchExpression);
			BatchQuantitiesPP.Definitions.Add(batchQuantitiesParentMatchExpression);

			var MultipleBatchingPropertyType = new EnumProperty("ParentRankingRule", (Type)typeof(QueueRanking))
			{
				DisplayName = global::Localization.ResourceStrings.CJ(),
				Description = global::Localization.ResourceStrings.Ci(),
				CategoryName = global::Localization.ResourceStrings.cP(),
				DefaultString = QueueRanking.FIFO.ToString()
			};
			var parentRankingExpression = new ExpressionProperty("ParentRankingExpression")
			{
				DisplayName = global::Localization.ResourceStrings.CI(),
				Description = global::Localization.ResourceStrings.Ch(),
				ParentProperty = MultipleBatchingPropertyType,
				DefaultString = "Entity.Priority",
				SwitchNumericCondition = SwitchNumericConditions.Priority
			};
			((PropertyDefinition)parentRankingExpression).SwitchProperty = MultipleBatchingPropertyType;
			((PropertyDefinition)parentRankingExpression).SetSwitchValue(1d);
			var MemberRankingRulePropertyType = new EnumProperty("MemberRankingRule", (Type)typeof(QueueRanking))
			{
				DisplayName = global::Localization.ResourceStrings.Ce(),
				Description = global::Localization.ResourceStrings.ibh(),
				CategoryName = global::Localization.ResourceStrings.cP(),
				DefaultString = QueueRanking.FIFO.ToString()
			};
			var memberRankingExpression = new ExpressionProperty("MemberRankingExpression")
			{
				DisplayName = global::Localization.ResourceStrings.Cd(),
				Description = global::Localization.ResourceStrings.CD(),
				ParentProperty = MemberRankingRulePropertyType,
				DefaultString = "Entity.Priority",
				SwitchNumericCondition = SwitchNumericConditions.Priority
			};
			((PropertyDefinition)memberRankingExpression).SwitchProperty = MemberRankingRulePropertyType;
			((PropertyDefinition)memberRankingExpression).SetSwitchValue(1d);

			var MustSimultaneouslyBatchPropertyType = new BooleanPropertyDefinition("MustSimultaneouslyBatch")
			{
				DisplayName = global::Localization.ResourceStrings.Cf(),
				Description = global::Localization.ResourceStrings.CF(),
				CategoryName = global::Localization.ResourceStrings.cP(),
				DefaultString = "False"
			};
			var ReleaseBatchEarlyTriggersPP = new RepeatingPropertyDefinition("ReleaseBatchEarlyTriggers", this)
			{
				DisplayName = global::Localization.ResourceStrings.CN(),
				Description = global::Localization.ResourceStrings.Cm(),
				CategoryName = global::Localization.ResourceStrings.cP(),
				RequiredValue = false
			};

			var ReleaseBatchEarlyTriggersRGEleType = new PropertyGroup
			{
				Name = global::Localization.ResourceStrings.DQ(),
				Description = global::Localization.ResourceStrings.DQ()
			};
			ReleaseBatchEarlyTriggersRGEleType.InitiallyExpanded = true;
			ReleaseBatchEarlyTriggersPP.Definitions.A(ReleaseBatchEarlyTriggersRGEleType);

			// The default is taken from RenegeTriggerType.NA's name, not from this property's own
			// enum.
			var ReleaseBatchEarlyTriggerType = new EnumProperty("ReleaseBatchEarlyTriggerType", (Type)typeof(Dorvetec.DorvetecEnums.ReleaseBatchEarlyTriggerType))
			{
				DisplayName = global::Localization.ResourceStrings.CO(),
				Description = global::Localization.ResourceStrings.Cn(),
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = Dorvetec.DorvetecEnums.RenegeTriggerType.NA.ToString()
			};
			var ReleaseBatchEarlyTriggerWaitDuration = new ExpressionProperty("ReleaseBatchEarlyWaitDuration")
			{
				DisplayName = global::Localization.ResourceStrings.CP(),
				Description = global::Localization.ResourceStrings.Co(),
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = "0.0",
				SwitchNumericCondition = default(SwitchNumericConditions)
			};
			ReleaseBatchEarlyTriggerWaitDuration.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
			// The wait duration applies at trigger value 0. The event name applies at value 1.
			ReleaseBatchEarlyTriggerWaitDuration.SetDefaultUnitSubType(0);
			((PropertyDefinition)ReleaseBatchEarlyTriggerWaitDuration).SwitchProperty = ReleaseBatchEarlyTriggerType;
			((PropertyDefinition)ReleaseBatchEarlyTriggerWaitDuration).SetSwitchValue(0d);
			var ReleaseBatchEarlyTriggeringEventName = new global::LogExpressions.StringProperty("ReleaseBatchEarlyTriggeringEventName")
			{
				DisplayName = global::Localization.ResourceStrings.CM(),
				Description = global::Localization.ResourceStrings.Cl(),
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = "",
				RequiredValue = false,
				ejg = ReleaseBatchEarlyTriggerType,
				SwitchNumericCondition = default(SwitchNumericConditions)
			};
			ReleaseBatchEarlyTriggeringEventName.SetSwitchValue(1d);
			var ReleaseBatchEarlyDecisionType = new EnumProperty("ReleaseBatchEarlyDecisionType", (Type)typeof(Dorvetec.DorvetecEnums.ReleaseBatchEarlyDecisionType))
			{
				DisplayName = global::Localization.ResourceStrings.CL(),
				Description = global::Localization.ResourceStrings.Ck(),
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = Dorvetec.DorvetecEnums.ReleaseBatchEarlyDecisionType.None.ToString()

			};
			var releaseBatchEarlyConditionOrProbability = new ExpressionProperty("ReleaseBatchEarlyConditionOrProbability")
			{
				DisplayName = global::Localization.ResourceStrings.CK(),
				Description = global::Localization.ResourceStrings.Cj(),
				CategoryName = ReleaseBatchEarlyTriggersRGEleType.Name,
				DefaultString = "0.0",
				SwitchNumericCondition = SwitchNumericConditions.NA
			};
			((PropertyDefinition)releaseBatchEarlyConditionOrProbability).SwitchProperty = ReleaseBatchEarlyDecisionType;
			((PropertyDefinition)releaseBatchEarlyConditionOrProbability).SetSwitchValue(0d);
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

			QueueStateDefinition<BatchMatcher> ParentQueueStateInformation = new QueueStateDefinition<BatchMatcher>("ParentQueue", Dorvetec.Containers.QueueStateType.BatchLogicParentQueue)
			{
				Description = global::Localization.ResourceStrings.CH()
			};
			// Both queue states are marked removable.
			ParentQueueStateInformation.CanRemove = true;
			QueueStateDefinition<QueueingMember> MemberQueueStateInformation = new QueueStateDefinition<QueueingMember>("MemberQueue", Dorvetec.Containers.QueueStateType.BatchLogicMemberQueue)
			{
				Description = global::Localization.ResourceStrings.Cc()
			};
			MemberQueueStateInformation.CanRemove = true;
			GetStates().b(ParentQueueStateInformation);
			GetStates().b(MemberQueueStateInformation);
		}
		public override global::Bindings.ObjectInstance CreateInstance(string eventName)
		{
			return new global::App.Inventory.QueueBlockElement(this, eventName, ElementScope.Private);
		}

		public static global::App.Inventory.QueueBlockElement FindDefinition(string eventName, global::Constraints.ServiceContainer host)
		{
			return (global::App.Inventory.QueueBlockElement)GetDefinition<BatchLogicDefinition>(host).CreateInstance(eventName);
		}

		public override System.Type ElementType => typeof(global::App.Inventory.QueueBlockElement);
		public override System.Type RunSpaceType => typeof(global::App.Inventory.QueueBlockRunSpace);
	}
}
