/*
 * Declares the design-time shape of the Storage element. The constructor registers a ranking rule,
 * a ranking expression tied to that rule, and a queue state that allows both insert and remove.
 * The overrides map the definition to StorageElement for instances and to StorageRunSpace for
 * runs. FindDefinition fetches the registered definition from the service container and builds a
 * fresh named instance from it.
 */
namespace Storage
{
	using System;
	using Bindings;
	using Constraints;
	using Definitions;
	using Localization;
	using LogExpressions;
	using ElementDefinition = Hosting.ElementDefinition;

	/// <summary>
	/// Definition class that represents Storage.
	/// </summary>
	internal class StorageDefinition : ElementDefinition
	{
		public StorageDefinition(ServiceContainer services) : base("Storage", services)
		{
			this.SetDescription(ResourceStrings.ElementDescriptionStorage);

			var rankingRuleProperty = new EnumProperty("RankingRule", typeof(Dorvetec.DorvetecEnums.QueueRanking))
			{
				DisplayName = ResourceStrings.StorageRankingRuleDisplayName(),
				Description = ResourceStrings.StorageRankingRuleDescription(),
				CategoryName = ResourceStrings.CategoryName_BasicLogic,
				DefaultString = Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut.ToString()
			};
			// Optional expression with a default of 0.0, bound to rankingRuleProperty both as its
			// parent and as its switch, with an Equal condition.
			var rankingExpressionProperty = new ExpressionProperty("RankingExpression")
			{
				DisplayName = ResourceStrings.StorageRankingExpressionDisplayName(),
				Description = ResourceStrings.StorageRankingExpressionDescription(),
				ParentProperty = rankingRuleProperty,
				DefaultString = "0.0",
				RequiredValue = false,
				SwitchProperty = rankingRuleProperty,
				SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
			};
			// The switch compares the rule's numeric value for equality with 1.0, the value set
			// here.
			rankingExpressionProperty.SetSwitchValue(1.0);
			
			this.GetRootPropertyGroup().Add(rankingRuleProperty);
			this.GetRootPropertyGroup().Add(rankingExpressionProperty);

			var queueState = new QueueStateDefinition<ObjectRunSpace>("Queue", Dorvetec.Containers.QueueStateType.StorageQueue) { Description = ResourceStrings.StorageQueueDescription() };
			queueState.CanInsert = true;
			queueState.CanRemove = true;
			this.GetStates().AppendState(queueState);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new StorageElement(this, name, Dorvetec.DorvetecEnums.ElementScope.Private);
		}

		public static StorageElement FindDefinition(string name, ServiceContainer services)
		{
			// Despite the name, nothing is looked up by name: the name only labels the new
			// instance, and the cast holds because CreateInstance above returns StorageElement.
			return (StorageElement)ElementDefinition.GetDefinition<StorageDefinition>(services).CreateInstance(name);
		}

		public override Type ElementType
		{
			get => typeof(StorageElement);
		}

		public override Type RunSpaceType
		{
			get => typeof(StorageRunSpace);
		}
	}
}
