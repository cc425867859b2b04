/*
 * Keeps typed references to the three PathPlanner properties, bound by position, and creates one
 * PathPlannerRunSpace per run. That run space reads the ranking rule and expression in Initialize,
 * and the condition in CanPlanPath.
 */
namespace App.Inventory
{
	using App.Experiments;
	using LogExpressions;
	using Dorvetec.DorvetecEnums;
	using Storage;
	internal class PathPlannerInstance : ModelElement
	{
		private NumericExpression _planPathCondition;
		private EnumGridProperty _requestRankingRule;
		private NumericExpression _requestRankingExpression;

		public PathPlannerInstance(PathPlannerElement definition, string name, ElementScope scope) : base(definition, name, scope)
		{
		}

		/// <summary>
		/// Binds the three slots right after the base class's slots, in the element's order:
		/// condition, rule, expression. For example, if the base returns 4, slots 4, 5 and 6 are
		/// bound and 7 is returned.
		/// </summary>
		protected override int BindPropertyInstanceReferences(int iProp)
		{
			iProp = base.BindPropertyInstanceReferences(iProp);
			this.SetPlanPathCondition((NumericExpression)propertyGroup[iProp++]);
			this.SetRequestRankingRule((EnumGridProperty)propertyGroup[iProp++]);
			this.SetRequestRankingExpression((NumericExpression)propertyGroup[iProp++]);
			return iProp;
		}

		public NumericExpression PlanPathCondition()
		{
			return _planPathCondition;
		}

		private void SetPlanPathCondition(NumericExpression value)
		{
			_planPathCondition = value;
		}

		public EnumGridProperty RequestRankingRule()
		{
			return _requestRankingRule;
		}

		private void SetRequestRankingRule(EnumGridProperty value)
		{
			_requestRankingRule = value;
		}

		public NumericExpression RequestRankingExpression()
		{
			return _requestRankingExpression;
		}

		private void SetRequestRankingExpression(NumericExpression value)
		{
			_requestRankingExpression = value;
		}

		public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
		{
			return new PathPlannerRunSpace(parent, run, this);
		}

		public override int IconIndex
		{
			get
			{
				return 26;
			}
		}
	}
}
