/*
 * Runs one inventory element during a model run, using a single InventoryTracker built from the
 * first three state slots. Initialize with initializeProperties either configures that tracker
 * from the design properties and loads starting quantities, or, when IsInventoryEnabled is true,
 * configures it with only a few settings. In that second case, per-location
 * InventoryElementRunSpace objects register through RegisterRunSpace, and GetInventoryFor returns
 * their trackers instead. Initialize also caches the three stock levels and the display color, and
 * records (other inventory, offset) pairs from the replenishment table. GetReportedStatistics
 * reads totals from the shared tracker. Clear resets the tracker, the registrations and the pair
 * list for the next run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Dorvetec.DorvetecEnums;
using Allocation;
using AllocationModel;
using App.Experiments;
using Calendars;
using Definitions;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Recording;
using Scheduling;
using Schedules;
using Storage;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using ErrorReporter = Properties.ErrorReporter;

namespace App.Inventory
{
    /// <summary>
    /// Object that represents runtime aspect of inventory element.
    /// </summary>
    internal class InventoryRunSpace : ElementRunSpace
    {
        /// <summary>
        /// The same definition passed to the base, cast once here so its properties can be read
        /// without repeated casts.
        /// </summary>
        private readonly InventoryElement2 _designInstance;
        /// <summary>
        /// Filled only by Initialize from rows of the replenishment table, emptied by Clear, and
        /// exposed read-only through ReturnQueue.
        /// </summary>
        private readonly List<(InventoryRunSpace inventoryInstanceOther, double offset)> _backorderedTransfersRun = new List<(InventoryRunSpace inventoryInstanceOther, double offset)>();
        private readonly ReadOnlyListView<(InventoryRunSpace inventoryInstanceOther, double offset)> _backorderedTransfersView;
        /// <summary>
        /// Keyed by the object run space of each registered location instance. RegisterRunSpace
        /// allows at most one instance per key.
        /// </summary>
        private readonly Dictionary<FixedObjectRunSpace, InventoryElementRunSpace> inventoryInstances = new Dictionary<FixedObjectRunSpace, InventoryElementRunSpace>();

        public InventoryRunSpace(ObjectRunSpace objectRunSpace, ModelRun modelRun, ModelElement definition)
           : base(objectRunSpace, modelRun, definition)
        {
            _designInstance = (InventoryElement2)definition;
            // StateRunSpaces must already hold a DoubleState at slots 0 and 1 and a queue state at
            // slot 2, or the getter casts throw here. The tracker is created once per run space
            // and reused across runs, with its state reset by Clear.
            InventoryLogic = new InventoryTracker(this, GetFirstStatePoint(), GetSecondStatePoint(), GetStatePointSource());
            _backorderedTransfersView = ReadOnlyListExtensions.AsReadOnly(_backorderedTransfersRun);
        }

        /// <summary>
        /// The two flags are independent: properties configure the tracker and caches, and state
        /// resets the tracker's counters. A call with both flags does configuration first, so the
        /// reset sees the configured tracker.
        /// </summary>
        public override void Initialize(bool initializeProperties, bool initializeState)
        {
            base.Initialize(initializeProperties, initializeState);
            if (initializeProperties)
            {
                int rowCount;
                // False means a single shared tracker for the element, configured from every
                // design property.
                if (!IsInventoryEnabled)
                {
                    InventoryReviewPeriod reviewPeriod = (InventoryReviewPeriod)_designInstance.ReviewPeriod.GetEnumValue(this, ParentRunSpace);
                    // A review timer is resolved only for the Periodic review period; otherwise
                    // the tracker gets null.
                    TimerElement2 reviewTimer = reviewPeriod == InventoryReviewPeriod.Periodic ? ElementResolver.ResolveSpecificElement<TimerElement2>(this, _designInstance.ReplenishmentSource, false, false) : null;
                    // Any review period other than the enum's default value gets a policy built
                    // from ShipmentSource; the default value gets ReplenishmentPolicyRef.Empty.
                    ReplenishmentPolicyRef replenishmentPolicy = reviewPeriod != default(InventoryReviewPeriod) ? ReplenishmentPolicyRef.Create(this, _designInstance.ShipmentSource) : ReplenishmentPolicyRef.Empty;
                    AllowBackorderPolicy backorderPolicy = (AllowBackorderPolicy)_designInstance.AllowBackorderPolicy.GetEnumValue(this, ParentRunSpace);
                    InventoryLogic.Configure(this, null, reviewPeriod, reviewTimer, replenishmentPolicy, _designInstance.AllowBackorder.ResolveBooleanValue(this, ParentRunSpace), _designInstance.QueueNode, (QueueRanking)_designInstance.QueueRanking.GetEnumValue(this, ParentRunSpace), _designInstance.LeadTime, _designInstance.ReorderQuantity, _designInstance.ReviewCycle, _designInstance.ArrivalRate, backorderPolicy, _designInstance.PurchaseCost, _designInstance.ReplenishmentDestination, _designInstance.HoldingCost, _designInstance.ReportingSink, _designInstance.UseReviewCycle.ResolveBooleanValue(this, ParentRunSpace));
                    // The initial on-hand value enters as an ordinary quantity change with empty
                    // text fields and zero.
                    InventoryLogic.ApplyQuantityChange(null, ParentRunSpace, (double)_designInstance.InitialOnHand.Evaluate(this, ParentRunSpace), string.Empty, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, false, true);
                    // Each table row adds one more quantity change. Column 0 gives the amount, and
                    // column 1's result is cast to string and passed as the lot id. With zero
                    // rows, only the initial on-hand value is loaded.
                    rowCount = _designInstance.InitialInventoryTable.GetRowCount(this, ParentRunSpace, this);
                    for (int row = 0; row < rowCount; row++)
                    {
                        using (ResolutionScope scope = _designInstance.InitialInventoryTable.CreateRowScope(row, this, ParentRunSpace, this, StatisticsOption.Option0))
                        {
                            double quantity = (double)scope.CreateHandle<NumericExpression>(0).Resolve(this, ParentRunSpace, row);
                            string lotId = (string)scope.CreateHandle<NumericExpression>(1).Resolve(this, ParentRunSpace, row);
                            InventoryLogic.ApplyQuantityChange(null, ParentRunSpace, quantity, lotId, string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, false, true);
                        }
                    }
                }
                else
                {
                    // With per-location inventories, the shared tracker gets default or null
                    // settings except ReorderQuantity, ReviewCycle and ArrivalRate, and no
                    // starting quantity is applied to it.
                    InventoryLogic.Configure(this, null, default(InventoryReviewPeriod), null, ReplenishmentPolicyRef.Empty, false, null, default(QueueRanking), null, _designInstance.ReorderQuantity, _designInstance.ReviewCycle, _designInstance.ArrivalRate, default(AllowBackorderPolicy), null, null, null, null, false);
                }
                // Each getter evaluates its property only while its cache field is null. These
                // calls fill the caches and report NaN or negative values at configuration time.
                _minimumLevel = GetMinimumLevel();
                _reorderPoint = GetReorderPoint();
                _maximumLevel = GetMaximumLevel();
                DisplayColor = _designInstance.InitialOrderRule.GetColor(this, ParentRunSpace);
                rowCount = _designInstance.ReplenishmentTable.GetRowCount(this, ParentRunSpace, this);
                for (int row = 0; row < rowCount; row++)
                {
                    using (ResolutionScope scope = _designInstance.ReplenishmentTable.CreateRowScope(row, this, ParentRunSpace, this, StatisticsOption.Option0))
                    {
                        // Rows whose element does not resolve to an InventoryRunSpace are skipped
                        // without an error. Only resolved rows read their offset from column 1.
                        InventoryRunSpace inventoryInstanceOther = ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(this, scope.CreateHandle<ElementPropertyInstance>(0), row, false, false);
                        if (inventoryInstanceOther != null)
                        {
                            double offset = (double)scope.CreateHandle<UnitizedNumericProperty>(1).Resolve(this, ParentRunSpace, row);
                            _backorderedTransfersRun.Add((inventoryInstanceOther, offset));
                        }
                    }
                }
            }
            if (initializeState)
            {
                InventoryLogic.Initialize();
            }
        }

        /// <summary>
        /// Slot 0 of the state list; the constructor passes it to the tracker as its first state.
        /// </summary>
        public DoubleState GetFirstStatePoint()
        {
            return (DoubleState)StateRunSpaces[0];
        }

        /// <summary>
        /// Slot 1 of the state list, passed to the tracker as its second state.
        /// </summary>
        public DoubleState GetSecondStatePoint()
        {
            return (DoubleState)StateRunSpaces[1];
        }

        /// <summary>
        /// Slot 2 of the state list, passed to the tracker as its queue.
        /// </summary>
        public QueueState<TokenStockAllocation> GetStatePointSource()
        {
            return (QueueState<TokenStockAllocation>)StateRunSpaces[2];
        }

        /// <summary>
        /// Null means not yet resolved. Clear sets it back to null, so each run resolves it again.
        /// </summary>
        bool? _isInventoryEnabled;
        
        /// <summary>
        /// Resolved from ReviewEnabled on first read, then reused until Clear. Initialize,
        /// GetInventoryFor and RegisterRunSpace all branch on it.
        /// </summary>
        public bool IsInventoryEnabled 
        { 
            get 
            {
                if (_isInventoryEnabled == null)
                {
                    _isInventoryEnabled = ((InventoryElement2)ElementDefinition).ReviewEnabled.ResolveBooleanValue(this, ParentRunSpace);
                }
                return _isInventoryEnabled.Value;    
            }
        }
        public InventoryTracker InventoryLogic { get; private set; }
        public InventoryTracker GetInventoryFor(ExecutionContext runSpaceContext, FixedObjectRunSpace objectRunSpace)
        {
            if (!IsInventoryEnabled)
            {
                return InventoryLogic;
            }
            var inventoryInstance = FindRunSpace(objectRunSpace);
            if (inventoryInstance == null)
            {
                ErrorReporter.ReportErrorInContext(runSpaceContext, string.Format(ResourceStrings.ErrorMaterialUndefinedInventoryException(), HierarchicalName, objectRunSpace?.HierarchicalName ?? "<none>"));
            }
            else
            {
                return inventoryInstance.Statistics();
            }
            return null;
        }
        /// <summary>
        /// A null key returns null before the dictionary lookup, which would otherwise throw
        /// ArgumentNullException.
        /// </summary>
        internal InventoryElementRunSpace FindRunSpace(FixedObjectRunSpace objectRunSpace)
        {
            if (objectRunSpace == null)
            {
                return null;
            }
            if (inventoryInstances.TryGetValue(objectRunSpace, out var inventoryInstance))
            {
                return inventoryInstance;
            }
            return null;
        }
        /// <summary>
        /// An instance whose tracker has no object space is ignored silently. If inventory is not
        /// enabled, an error is reported and nothing is stored. A second instance for the same
        /// object space reports both names and leaves the first registration in place.
        /// </summary>
        internal void RegisterRunSpace(InventoryElementRunSpace instance)
        {
            if (instance.Statistics().ObjectSpace != null)
            {
                if (!IsInventoryEnabled)
                {
                    ErrorReporter.ReportErrorInContext(instance, string.Format(ResourceStrings.ErrorMaterialNotLocationBasedInventoryException(), HierarchicalName, instance.Statistics().ObjectSpace.HierarchicalName));
                    return;
                }
                if (inventoryInstances.TryGetValue(instance.Statistics().ObjectSpace, out var existingInventoryNode))
                {
                    ErrorReporter.ReportErrorInContext(instance, string.Format(ResourceStrings.ErrorMaterialDuplicateInventoryException(), HierarchicalName, instance.Statistics().ObjectSpace.HierarchicalName, instance.HierarchicalName, existingInventoryNode.HierarchicalName));
                    return;
                }
                inventoryInstances.Add(instance.Statistics().ObjectSpace, instance);
            }
        }

        /// <summary>
        /// Read-only access to the (other inventory, offset) pairs collected in Initialize.
        /// </summary>
        public ReadOnlyListView<(InventoryRunSpace inventoryInstanceOther, double offset)> ReturnQueue { get { return _backorderedTransfersView; } }

        double? _minimumLevel;
        /// <summary>
        /// The value is evaluated once and cached even when invalid. For example, -1 reports one
        /// error and is then returned by every later call without another report.
        /// </summary>
        public double GetMinimumLevel()
        {
            if (_minimumLevel == null)
            {
                _minimumLevel = (double)_designInstance.MinimumLevel.Evaluate(this, ParentRunSpace);
                if (Double.IsNaN(_minimumLevel.Value) || _minimumLevel.Value < 0.0)
                {
                    ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorPropertyValueNegativeOrNotANumberException(), _minimumLevel.Value, _designInstance.MinimumLevel.GetDisplayName()));
                }
            }
            return _minimumLevel.Value;
        }
        double? _reorderPoint;
        /// <summary>
        /// Same lazy evaluation and NaN or negative check as GetMinimumLevel, applied to
        /// ReorderPoint.
        /// </summary>
        public double GetReorderPoint()
        {
            if (_reorderPoint == null)
            {
                _reorderPoint = (double)_designInstance.ReorderPoint.Evaluate(this, ParentRunSpace);
                if (Double.IsNaN(_reorderPoint.Value) || _reorderPoint.Value < 0.0)
                {
                    ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorPropertyValueNegativeOrNotANumberException(), _reorderPoint.Value, _designInstance.ReorderPoint.GetDisplayName()));
                }
            }
            return _reorderPoint.Value;
        }
        double? _maximumLevel;
        /// <summary>
        /// Same lazy evaluation and NaN or negative check as GetMinimumLevel, applied to
        /// MaximumLevel.
        /// </summary>
        public double GetMaximumLevel()
        {
            if (_maximumLevel == null)
            {
                _maximumLevel = (double)_designInstance.MaximumLevel.Evaluate(this, ParentRunSpace);
                if (Double.IsNaN(_maximumLevel.Value) || _maximumLevel.Value < 0.0)
                {
                    ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorPropertyValueNegativeOrNotANumberException(), _maximumLevel.Value, _designInstance.MaximumLevel.GetDisplayName()));
                }
            }
            return _maximumLevel.Value;
        }
        public System.Drawing.Color DisplayColor { get; private set; }
        /// <summary>
        /// All values come from the shared tracker, grouped as stock content, stockout time and
        /// demand, followed by cost. Nothing, including the base statistics, is reported when
        /// ShouldReportStatistics is false.
        /// </summary>
        public override void GetReportedStatistics(IStatisticsArchive statistics)
        {
            if (ShouldReportStatistics())
            {
                statistics.ReportStatistic(ElementStatisticNames.QuantityInStock, SummaryStatisticNames.Average, FlowStatisticNames.Content, this, InventoryLogic.AverageOnHandQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityInStock, SummaryStatisticNames.Minimum, FlowStatisticNames.Content, this, InventoryLogic.MinimumOnHandQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityInStock, SummaryStatisticNames.Maximum, FlowStatisticNames.Content, this, InventoryLogic.MaximumOnHandQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityProduced, SummaryStatisticNames.Total, FlowStatisticNames.Content, this, InventoryLogic.TotalReceived(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityConsumed, SummaryStatisticNames.Total, FlowStatisticNames.Content, this, InventoryLogic.TotalWithdrawn(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.TimeStockout, SummaryStatisticNames.Occurrences, FlowStatisticNames.Content, this, (double)InventoryLogic.GetStockOutCount(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.TimeStockout, SummaryStatisticNames.Total, FlowStatisticNames.Content, this, InventoryLogic.GetStockOutTime(), null, StatisticsMode.Mode1, UnitType.Time);
                statistics.ReportStatistic(ElementStatisticNames.TimeStockout, SummaryStatisticNames.Percent, FlowStatisticNames.Content, this, InventoryLogic.GetStockOutPercentage(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.TimeStockout, SummaryStatisticNames.Average, FlowStatisticNames.Content, this, InventoryLogic.GetAverageStockOutDuration(), null, StatisticsMode.Mode1, UnitType.Time);

                statistics.ReportStatistic(ElementStatisticNames.QuantityBackordered, SummaryStatisticNames.Average, FlowStatisticNames.Demand, this, InventoryLogic.AverageBackorderedQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityBackordered, SummaryStatisticNames.Minimum, FlowStatisticNames.Demand, this, InventoryLogic.MinimumBackorderedQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityBackordered, SummaryStatisticNames.Maximum, FlowStatisticNames.Demand, this, InventoryLogic.MaximumBackorderedQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.NumberOrders, SummaryStatisticNames.Total, FlowStatisticNames.Demand, this, (double)InventoryLogic.GetOrderCount(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityDemanded, SummaryStatisticNames.Total, FlowStatisticNames.Demand, this, InventoryLogic.GetOrderQuantity(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.OrderFillRate, SummaryStatisticNames.Percent, FlowStatisticNames.Demand, this, InventoryLogic.GetFillRate(), null, StatisticsMode.Mode1, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityFillRate, SummaryStatisticNames.Percent, FlowStatisticNames.Demand, this, InventoryLogic.GetFillQuantityRate(), null, StatisticsMode.Mode1, UnitType.Unspecified);

                // Counts that are zero are reported with the default mode instead of Mode1. For
                // example, zero remaining orders reports both the count and the quantity with the
                // default mode.
                StatisticsMode reportMode = InventoryLogic.GetRemainingOrderCount() > 0 ? StatisticsMode.Mode1 : default(StatisticsMode);
                statistics.ReportStatistic(ElementStatisticNames.NumberBalked, SummaryStatisticNames.Total, FlowStatisticNames.Demand, this, (double)InventoryLogic.GetRemainingOrderCount(), null, reportMode, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityBalked, SummaryStatisticNames.Total, FlowStatisticNames.Demand, this, InventoryLogic.GetRemainingOrderQuantity(), null, reportMode, UnitType.Unspecified);
                reportMode = InventoryLogic.GetShortOrderCount() > 0 ? StatisticsMode.Mode1 : default(StatisticsMode);
                statistics.ReportStatistic(ElementStatisticNames.NumberReneged, SummaryStatisticNames.Total, FlowStatisticNames.Demand, this, (double)InventoryLogic.GetShortOrderCount(), null, reportMode, UnitType.Unspecified);
                statistics.ReportStatistic(ElementStatisticNames.QuantityReneged, SummaryStatisticNames.Total, FlowStatisticNames.Demand, this, InventoryLogic.GetShortOrderQuantity(), null, reportMode, UnitType.Unspecified);
                // Cost uses Mode1 only when the total is positive. The statistic name depends on a
                // run-context setting.
                reportMode = InventoryLogic.TotalCost() > 0.0 ? StatisticsMode.Mode1 : default(StatisticsMode);
                statistics.ReportStatistic(GetRunContext().ReportMaterialConsumptionCostAsUsageCostCharged() ? ElementStatisticNames.UsageCostCharged : "MaterialCostCharged", SummaryStatisticNames.Total, FlowStatisticNames.Costs, this, InventoryLogic.TotalCost(), null, reportMode, UnitType.Currency);
                
                base.GetReportedStatistics(statistics);
            }
        }

        /// <summary>
        /// Resetting the enabled flag makes the next run resolve ReviewEnabled again. The cached
        /// stock levels and DisplayColor are not reset here.
        /// </summary>
        public override void Clear(DisplayMode iState)
        {
            _isInventoryEnabled = null;
            InventoryLogic.ClearState();
            inventoryInstances.Clear();
            _backorderedTransfersRun.Clear();
            base.Clear(iState);
        }
    }
}
