/*
 * Each cost center keeps its own cost and cost rate in its first state run space and pushes every
 * change up the cost center hierarchy as a difference. OnCostChanged takes the current values
 * minus the last propagated ones, adds that difference to each ancestor through
 * UpdateCostStateAndRate, then marks the current values as propagated. The parent is resolved
 * lazily, first from the definition's parent property and otherwise from the parent run space, and
 * Clear drops the cached parent. Initialize checks for a parent cycle and then adds the initial
 * cost and rate.
 */
using System;
using System.Collections.Generic;
using App.Collections;
using App.Experiments;
using Bindings;
using Buffers;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using Properties;
using Schedules;
using Dorvetec.DorvetecEnums;
using ErrorReporter = Properties.ErrorReporter;

namespace Storage
{
	internal class CostCenter : ElementRunSpace, ICostCenter
	{
		public CostValues Cost => (CostValues)this.StateRunSpaces[0];

		public CostCenter(ObjectRunSpace owner, ModelRun run, ModelElement element)
			: base(owner, run, element)
		{
			this.definition = (this.ElementDefinition as CostCenterElement);
			this.Cost.AddSubscription(new RuleVisitor(this.OnCostChanged), null);
		}

		protected override void ResetState(StateInstance state)
		{
			if (state == this.Cost)
			{
				// This flag makes OnCostChanged skip propagation while the base reset changes the
				// cost state, so a reset is not passed up to the ancestors.
				this.isResettingCost = true;
				base.ResetState(state);
				this.isResettingCost = false;
			}
			else
			{
				base.ResetState(state);
			}
		}

		private void OnCostChanged(StateInstance state)
		{
			if (!this.isResettingCost)
			{
				double previousCost = this.Cost.GetLastPropagatedCost();
				double previousCostRate = this.Cost.GetLastPropagatedCostRate();
				// If 10 was last propagated and the cost is now 15, costDelta is 5 and each
				// ancestor gains 5. MarkPropagated then records 15, so the next change sends only
				// the new difference.
				double costDelta = this.Cost.GetCost() - previousCost;
				double costRateDelta = this.Cost.GetCostRate() - previousCostRate;
				CostCenterEnumerator ancestors = CostCenterExtensions.EnumerateAncestors(this).CreateEnumerator();
				try
				{
					while (ancestors.MoveToParent())
					{
						ancestors.GetCurrentCostCenter().UpdateCostStateAndRate(costDelta, costRateDelta);
					}
				}
				finally
				{
					ancestors.Dispose();
				}
				this.Cost.MarkPropagated();
			}
		}

		private void CheckForParentCycle()
		{
			HashSet<ICostCenter> visited = new HashSet<ICostCenter>();
			// The visited set stops the walk at a loop that does not pass through this center. The
			// walk also stops at the first null parent.
			for (ICostCenter parent = this.ParentCostCenter; parent != null && visited.Add(parent); parent = parent.ParentCostCenter)
			{
				if (parent == this)
				{
					ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorCostCenterElementCircularReferenceInCostCenterHierarchyDetected(), this.GetRunContext().SiteObjectsRunSpace().HierarchicalName, this.HierarchicalName));
					break;
				}
			}
		}

		public ICostCenter ParentCostCenter
		{
			get
			{
				if (this.parentCostCenter == null)
				{
					this.parentCostCenter = ElementResolver.ResolveCostCenter(this, this.definition.GetParentCostCenterProperty());
					if (this.parentCostCenter == null)
					{
						// With no resolved parent cost center, the parent run space is used
						// instead.
						this.parentCostCenter = this.ParentRunSpace;
					}
				}
				return this.parentCostCenter;
			}
		}

		public void UpdateCostStateAndRate(double costDelta, double costRateDelta)
		{
			// The cost is summed as is. The summed rate passes through SnapToZero with a tolerance
			// of 1E-08.
			this.Cost.SetCostAndRate(this.Cost.GetCost() + costDelta, DoubleExtensions.SnapToZero(this.Cost.GetCostRate() + costRateDelta, 1E-08));
		}

		public double GetEffectiveCostRate()
		{
			return this.Cost.GetCostRate();
		}

		public override void Initialize(bool initialize, bool reinitializing)
		{
			// These values are read before base.Initialize and written back after it, so the
			// initial amounts are added on top of them. For example, a held cost of 3 and an
			// initial cost of 2 give 5.
			double cost = this.Cost.GetCost();
			double costRate = this.Cost.GetCostRate();
			base.Initialize(initialize, reinitializing);
			if (initialize)
			{
				this.CheckForParentCycle();
				this.Cost.SetCostAndRate(cost, costRate);
				double initialCost = (double)this.definition.GetInitialCostProperty().Evaluate(this, this.ParentRunSpace);
				double initialCostRate = (double)this.definition.GetInitialCostRateProperty().Evaluate(this, this.ParentRunSpace);
				// Initial amounts are applied and propagated only when at least one of them is
				// nonzero.
				if (initialCost != 0.0 || initialCostRate != 0.0)
				{
					this.Cost.InitializeCostAndRate(cost + initialCost, costRate + initialCostRate);
					this.OnCostChanged(this.Cost);
				}
			}
		}

		public override void Clear(DisplayMode mode)
		{
			this.parentCostCenter = null;
			base.Clear(mode);
		}

		public override void GetReportedStatistics(IStatisticsArchive archive)
		{
			if (this.ShouldReportStatistics())
			{
				string objectName = this.definition.GetDataSourceProperty().GetExpressionText(this, this.ParentRunSpace);
				// An empty expression text falls back to a default. Any other text has quotes,
				// spaces and tabs trimmed from both ends.
				objectName = (string.IsNullOrEmpty(objectName) ? this.Name : objectName.Trim(new char[]
				{
					'"',
					' ',
					'\t'
				}));
				string categoryName = this.definition.GetCategoryProperty().GetExpressionText(this, this.ParentRunSpace);
				categoryName = (string.IsNullOrEmpty(categoryName) ? FlowStatisticNames.Costs : categoryName.Trim(new char[]
				{
					'"',
					' ',
					'\t'
				}));
				string dataItemName = this.definition.GetDataItemProperty().GetExpressionText(this, this.ParentRunSpace);
				dataItemName = (string.IsNullOrEmpty(dataItemName) ? ElementStatisticNames.TotalCost : dataItemName.Trim(new char[]
				{
					'"',
					' ',
					'\t'
				}));
				// The statistic mode is Mode1 only when the total cost is nonzero.
				StatisticsMode mode = (this.Cost.GetCost() != 0.0) ? StatisticsMode.Mode1 : StatisticsMode.Mode0;
				archive.ReportStatistic(dataItemName, SummaryStatisticNames.Total, categoryName, this, this.Cost.GetCost(), objectName, mode, UnitType.COST);
				base.GetReportedStatistics(archive);
			}
		}

		private readonly CostCenterElement definition;

		private ICostCenter parentCostCenter;

		private bool isResettingCost;
	}
}
