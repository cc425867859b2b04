/*
 * Runs one inventory element during a model run by wrapping an InventoryTracker that keeps the
 * stock figures. The constructor builds the tracker from three state run spaces that the base
 * class provides. Initialize with configure resolves the referenced inventory, site, timer and
 * policy, passes them to the tracker along with the element's rules, applies a starting quantity
 * change and registers with the inventory; initializeState then calls the tracker's Initialize.
 * GetReportedStatistics copies the tracker's figures into a statistics archive, Clear clears the
 * tracker's state, and ParentOverride takes the parent from the tracker.
 */
using Dorvetec.DorvetecEnums;

namespace App.Inventory
{
	internal class InventoryElementRunSpace : LogExpressions.ElementRunSpace
	{
		/// <summary>
		/// This runs after the base constructor, which must already have filled StateRunSpaces with
		/// at least three entries of the types the accessors cast to; otherwise the index or the
		/// cast throws. The tracker is created here and never replaced, so Statistics() is non-null
		/// for the life of the run space.
		/// </summary>
		public InventoryElementRunSpace(Storage.ObjectRunSpace parent, App.Experiments.ModelRun run, LogExpressions.ModelElement element) : base(parent, run, element)
		{
			this.SetStatistics(new Allocation.InventoryTracker(this, this.ElementContext(), this.RunContext(), this.ItemQueue()));
		}

		/// <summary>
		/// The two flags are independent, and both can be true in one call. When both are set,
		/// configuration runs first.
		/// </summary>
		public override void Initialize(bool configure, bool initializeState)
		{
			base.Initialize(configure, initializeState);
			if (configure)
			{
				InventoryElement definition = (InventoryElement)this.ElementDefinition;
				InventoryRunSpace inventory = Properties.ElementResolver.ResolveSpecificElement<InventoryRunSpace>((Calendars.ExecutionContext)this, definition.OrderSource(), false, false);
				// With no inventory the method returns at once. The tracker is left unconfigured
				// and unregistered, and its Initialize is not called even when initializeState is
				// true.
				if (inventory == null)
				{
					return;
				}
				Textures.FixedObjectRunSpace site = Properties.ElementResolver.ResolveSpecificElement<Textures.FixedObjectRunSpace>((Calendars.ExecutionContext)this, definition.CostModel(), false, false);
				if (site == null)
				{
					Properties.ErrorReporter.ReportErrorInContext((Calendars.ExecutionContext)this, string.Format(Localization.ResourceStrings.ErrorInventoryNullSiteObjectReferenceException(), (object)inventory.HierarchicalName, (object)"<none>"));
					return;
				}
				InventoryReviewPeriod reviewPeriod = (InventoryReviewPeriod)definition.ReviewPeriodRule().GetEnumValue((Calendars.ExecutionContext)this, this.ParentRunSpace);
				// A timer is looked up only for the Random review period; every other period
				// passes null.
				Storage.TimerElement2 timer = reviewPeriod == InventoryReviewPeriod.Random ? Properties.ElementResolver.ResolveSpecificElement<Storage.TimerElement2>((Calendars.ExecutionContext)this, definition.BackorderSource(), false, false) : null;
				// Continuous review gets ReplenishmentPolicyRef.Empty. Every other period builds a
				// reference from ItemSpec.
				Allocation.ReplenishmentPolicyRef policy = reviewPeriod != InventoryReviewPeriod.Continuous ? Allocation.ReplenishmentPolicyRef.Create((Calendars.ExecutionContext)this, definition.ItemSpec()) : Allocation.ReplenishmentPolicyRef.Empty;
				AllowBackorderPolicy backorderPolicy = (AllowBackorderPolicy)definition.BackorderPolicy().GetEnumValue((Calendars.ExecutionContext)this, this.ParentRunSpace);
				InventoryElement2 inventoryDefinition = (InventoryElement2)inventory.ElementDefinition;
				// The review-cycle flag comes from the inventory's own definition and is resolved
				// in the inventory's context and its parent run space, not in this element's. The
				// lot-size rule and the enums are resolved now. The other rules are passed as
				// unevaluated expressions or property references.
				this.Statistics().Configure(inventory, site, reviewPeriod, timer, policy, definition.LotSizeRule().ResolveBooleanValue((Calendars.ExecutionContext)this, this.ParentRunSpace), definition.QuantitySource(), (QueueRanking)definition.QueueRanking().GetEnumValue((Calendars.ExecutionContext)this, this.ParentRunSpace), definition.ReorderQuantityRule(), definition.SafetyStockRule(), definition.ReorderPointRule(), (Storage.NumericExpression)null, backorderPolicy, definition.ReturnRule(), definition.ExpediteSource(), definition.DemandRule(), definition.ReleaseSource(), inventoryDefinition.UseReviewCycle.ResolveBooleanValue((Calendars.ExecutionContext)inventory, inventory.ParentRunSpace));
				// ReviewPolicy is evaluated once, cast to double and applied with no token and
				// empty text fields. This call comes after Configure, so the change lands on a
				// configured tracker.
				this.Statistics().ApplyQuantityChange((Definitions.TokenRunSpace2)null, this.ParentRunSpace, (double)definition.ReviewPolicy().Evaluate((Calendars.ExecutionContext)this, this.ParentRunSpace), string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, false, true);
				// Registration is the last step, so the inventory only receives run spaces whose
				// tracker has been configured.
				inventory.RegisterRunSpace(this);
			}
			if (initializeState)
			{
				this.Statistics().Initialize();
			}
		}

		/// <summary>
		/// The three state run spaces sit at fixed slots 0, 1 and 2 of StateRunSpaces. The
		/// constructor hands them to the tracker, so it depends on this slot order.
		/// </summary>
		public Properties.DoubleState ElementContext()
		{
			return (Properties.DoubleState)this.StateRunSpaces[0];
		}

		public Properties.DoubleState RunContext()
		{
			return (Properties.DoubleState)this.StateRunSpaces[1];
		}

		public Definitions.QueueState<Recording.TokenStockAllocation> ItemQueue()
		{
			return (Definitions.QueueState<Recording.TokenStockAllocation>)this.StateRunSpaces[2];
		}

		public Allocation.InventoryTracker Statistics()
		{
			return this.statistics;
		}

		private void SetStatistics(Allocation.InventoryTracker value)
		{
			this.statistics = value;
		}

		/// <summary>
		/// Nothing is reported unless ShouldReportStatistics is true. When it is, the base
		/// statistics are always added, but the inventory statistics are added only when the
		/// tracker has a MaterialSpace.
		/// </summary>
		public override void GetReportedStatistics(Descriptors.IStatisticsArchive archive)
		{
			if (this.ShouldReportStatistics())
			{
				if (this.Statistics().MaterialSpace != null)
				{
					// On-hand figures are reported under the Content flow. Backorder, order and
					// fill figures further down use Demand, and cost uses Costs.
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityInStock, Schedules.SummaryStatisticNames.Average, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().AverageOnHandQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					// The Minimum label is paired here with MinimumOnHandQuantity, and the next
					// line pairs Maximum with MaximumOnHandQuantity.
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityInStock, Schedules.SummaryStatisticNames.Minimum, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().MinimumOnHandQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityInStock, Schedules.SummaryStatisticNames.Maximum, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().MaximumOnHandQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					// The received quantity is reported as QuantityProduced, and the withdrawn
					// quantity on the next line as QuantityConsumed.
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityProduced, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().TotalReceived(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityConsumed, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().TotalWithdrawn(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.TimeStockout, Schedules.SummaryStatisticNames.Occurrences, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, (double)this.Statistics().GetStockOutCount(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					// Stockout time and average stockout duration carry UnitType.Time. The
					// stockout count and percentage are unitless.
					archive.ReportStatistic(Schedules.ElementStatisticNames.TimeStockout, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetStockOutTime(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Time);
					archive.ReportStatistic(Schedules.ElementStatisticNames.TimeStockout, Schedules.SummaryStatisticNames.Percent, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetStockOutPercentage(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.TimeStockout, Schedules.SummaryStatisticNames.Average, Schedules.FlowStatisticNames.Content, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetAverageStockOutDuration(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Time);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityBackordered, Schedules.SummaryStatisticNames.Average, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().AverageBackorderedQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					// As with quantity in stock, the Minimum label takes
					// MinimumBackorderedQuantity and the Maximum label takes
					// MaximumBackorderedQuantity.
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityBackordered, Schedules.SummaryStatisticNames.Minimum, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().MinimumBackorderedQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityBackordered, Schedules.SummaryStatisticNames.Maximum, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().MaximumBackorderedQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.NumberOrders, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, (double)this.Statistics().GetOrderCount(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityDemanded, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetOrderQuantity(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.OrderFillRate, Schedules.SummaryStatisticNames.Percent, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetFillRate(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityFillRate, Schedules.SummaryStatisticNames.Percent, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetFillQuantityRate(), (string)null, Descriptors.StatisticsMode.Mode1, UnitType.Unspecified);
					// The mode is 0 when the remaining order count is zero or below and 1
					// otherwise; for example, 0 remaining gives 0 and 3 remaining gives 1. The
					// quantity line below reuses this mode, so the quantity is reported with its
					// count's mode even when the quantity itself is nonzero.
					Descriptors.StatisticsMode mode = (Descriptors.StatisticsMode)((this.Statistics().GetRemainingOrderCount() <= 0) ? 0 : 1);
					archive.ReportStatistic(Schedules.ElementStatisticNames.NumberBalked, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, (double)this.Statistics().GetRemainingOrderCount(), (string)null, mode, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityBalked, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetRemainingOrderQuantity(), (string)null, mode, UnitType.Unspecified);
					// The reneged pair takes its mode from the short order count by the same rule.
					mode = (Descriptors.StatisticsMode)((this.Statistics().GetShortOrderCount() <= 0) ? 0 : 1);
					archive.ReportStatistic(Schedules.ElementStatisticNames.NumberReneged, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, (double)this.Statistics().GetShortOrderCount(), (string)null, mode, UnitType.Unspecified);
					archive.ReportStatistic(Schedules.ElementStatisticNames.QuantityReneged, Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Demand, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().GetShortOrderQuantity(), (string)null, mode, UnitType.Unspecified);
					// The cost mode follows the same rule on TotalCost, so a cost of 0.0 or less
					// gives 0.
					mode = (Descriptors.StatisticsMode)((this.Statistics().TotalCost() <= 0.0) ? 0 : 1);
					// The statistic name depends on the run context: UsageCostCharged when
					// ReportMaterialConsumptionCostAsUsageCostCharged is true, and the literal
					// MaterialCostCharged otherwise.
					archive.ReportStatistic((string)(this.GetRunContext().ReportMaterialConsumptionCostAsUsageCostCharged() ? Schedules.ElementStatisticNames.UsageCostCharged : "MaterialCostCharged"), Schedules.SummaryStatisticNames.Total, Schedules.FlowStatisticNames.Costs, (Descriptors.IStatisticsSourceProvider)this, this.Statistics().TotalCost(), (string)null, mode, UnitType.Currency);
				}
				base.GetReportedStatistics(archive);
			}
		}

		/// <summary>
		/// The tracker's state is cleared before the base class clears, and the tracker object
		/// itself is kept for later use.
		/// </summary>
		public override void Clear(Localization.DisplayMode displayMode)
		{
			this.Statistics().ClearState();
			base.Clear(displayMode);
		}

		/// <summary>
		/// The parent reported for this run space is the tracker's ObjectSpace, not the parent
		/// passed to the constructor.
		/// </summary>
		public override Storage.ObjectRunSpace ParentOverride
		{
			get
			{
				return this.Statistics().ObjectSpace;
			}
		}

		/// <summary>
		/// This is assigned only by the constructor, through SetStatistics.
		/// </summary>
		private Allocation.InventoryTracker statistics;
	}
}
