/*
 * Defines the PathPlanner element. It has three properties: a plan-path condition defaulting to
 * True, a request ranking rule defaulting to first-in-first-out, and a ranking expression
 * defaulting to Entity.Priority. It also has one request queue state. PathPlannerInstance binds
 * the three properties by position in this order, and PathPlannerRunSpace reads the queue as state
 * 0, so any addition or reordering here must be matched in both places.
 */
namespace App.Inventory
{
	using System;
	using Bindings;
	using Constraints;
	using Localization;
	using LogExpressions;
	using Recording;
	using Resources2;
	using Dorvetec.DorvetecEnums;
	using Storage;
	using ElementDefinition = Hosting.ElementDefinition;
	internal class PathPlannerElement : ElementDefinition
	{
		public PathPlannerElement(ServiceContainer services) : base("PathPlanner", services)
		{
			this.SetDescription(ResourceStrings.ElementDescriptionPathPlanner);
			ExpressionProperty planPathCondition = new ExpressionProperty("PlanPathCondition") { DisplayName = ResourceStrings.PathPlannerPlanPathConditionDisplayName(), Description = ResourceStrings.PathPlannerPlanPathConditionDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "True" };
			GetRootPropertyGroup().Add(planPathCondition);
			EnumProperty requestRankingRule = new EnumProperty("RequestRankingRule", typeof(Dorvetec.DorvetecEnums.QueueRanking)) { DisplayName = ResourceStrings.PathPlannerRequestRankingRuleDisplayName(), Description = ResourceStrings.PathPlannerRequestRankingRuleDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = Dorvetec.DorvetecEnums.QueueRanking.FirstInFirstOut.ToString() };
			GetRootPropertyGroup().Add(requestRankingRule);
			// The ranking expression is a child of the rule and is switched on only when the
			// rule's numeric value is greater than 1. A rule value of 1 or below leaves it
			// inactive.
			ExpressionProperty requestRankingExpression = new ExpressionProperty("RequestRankingExpression") { DisplayName = ResourceStrings.PathPlannerRequestRankingExpressionDisplayName(), Description = ResourceStrings.PathPlannerRequestRankingExpressionDescription(), CategoryName = ResourceStrings.CategoryName_BasicLogic, DefaultString = "Entity.Priority", ParentProperty = requestRankingRule };
			requestRankingExpression.SwitchProperty = requestRankingRule;
			requestRankingExpression.SwitchNumericCondition = SwitchNumericConditions.GreaterThan;
			requestRankingExpression.SetSwitchValue(1d);
			GetRootPropertyGroup().Add(requestRankingExpression);
			// The queue is created with CanInsert and CanRemove set to false. Requests enter it
			// through PathPlannerRunSpace.EnqueueRequest.
			Definitions.QueueStateDefinition<EntityTransfer> requestQueue = new Definitions.QueueStateDefinition<EntityTransfer>("RequestQueue", Dorvetec.Containers.QueueStateType.PathPlannerRequestQueue) { Description = ResourceStrings.PathPlannerRequestQueueDescription() };
			requestQueue.CanInsert = false;
			requestQueue.CanRemove = false;
			GetStates().AppendState(requestQueue);
		}

		public override ObjectInstance CreateInstance(string name)
		{
			return new PathPlannerInstance(this, name, ElementScope.Private);
		}

		public static PathPlannerInstance FindDefinition(string name, ServiceContainer services)
		{
			// Looks up the definition by type through GetCachedDefinition and builds a new
			// instance named name from it. The cast holds because CreateInstance above returns a
			// PathPlannerInstance.
			return (PathPlannerInstance)ElementDefinition.GetCachedDefinition(typeof(PathPlannerElement), services).CreateInstance(name);
		}

		public override Type ElementType
		{
			get
			{
				return typeof(PathPlannerInstance);
			}
		}

		public override Type RunSpaceType
		{
			get
			{
				return typeof(PathPlannerRunSpace);
			}
		}
	}
}
