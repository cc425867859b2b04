/*
 * Defines the Inventory element type: its constructor builds the editable properties, the rules
 * that tie dependent properties to the review-period, ranking-rule and backorder-policy choices,
 * and the state definitions for stock, on-order quantity and the allocation queue. The definition
 * pairs the design-time InventoryElement with InventoryElementRunSpace as its run-time
 * counterpart. Every static element function casts its context to that run space and reads one
 * figure from its Statistics() object. Functions whose source returns a nullable value turn a
 * missing value into NaN, and owner-based queries return zero when the argument is not an object
 * run space. A single collection provider exposes the run space's current allocations as stock
 * reservations.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;
using AllocationModel;
using Allocation;
using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Recording;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;

namespace App.Inventory
{
    //================================================================================
    // Definition class
    //================================================================================

    internal class InventoryDefinition : ElementDefinition
    {
        /// <summary>
        /// Site object references are limited to the Fixed object type.
        /// </summary>
        private const ValidObjectType SiteObjectType = ValidObjectType.Fixed;
        /// <summary>
        /// Defaults are written into the enum properties as member names via ToString, so renaming
        /// one of these enum members changes the stored default string.
        /// </summary>
        private const InventoryReviewPeriod DefaultReviewPeriod = InventoryReviewPeriod.Continuous;
        private const QueueRanking DefaultQueueRanking = QueueRanking.FirstInFirstOut;
        /// <summary>
        /// The four backorder policies are referred to by name: BackorderAllowed is the default,
        /// and subsets of the four are joined with commas into the SwitchValues lists that decide
        /// which backorder-related properties apply.
        /// </summary>
        private const AllowBackorderPolicy BackorderAllowed = AllowBackorderPolicy.AllowBackordersFIFO;
        private const AllowBackorderPolicy BackorderNotAllowed = AllowBackorderPolicy.DisallowBackorders;
        private const AllowBackorderPolicy BackorderWithBalkCondition = AllowBackorderPolicy.BufferStockPolicy;
        private const AllowBackorderPolicy BackorderWithBalkConditionOnPartial = AllowBackorderPolicy.BufferStockPolicyWithProbability;
        /// <summary>
        /// Numeric switch comparisons: the review timer uses Equal against the review period, the
        /// replenishment-related properties use NotEqual, and the ranking expression uses
        /// GreaterThan against the ranking rule.
        /// </summary>
        private const SwitchNumericConditions ReviewTimerCondition = SwitchNumericConditions.Equal;
        private const SwitchNumericConditions ReviewEnabledCondition = SwitchNumericConditions.NotEqual;
        private const SwitchNumericConditions RankingExpressionCondition = SwitchNumericConditions.GreaterThan;
        /// <summary>
        /// Attached to the UsageCostCharged function so its result is tagged as a currency amount.
        /// </summary>
        private const UnitType CostUnitType = UnitType.Currency;

        #region Element Definition

        /// <summary>
        /// Dependent properties hold references to the same reviewPeriod, allocationRankingRule and
        /// allowBackorderPolicy instances that are later added to the root group, so replacing one
        /// of those variables with a new object would cut the link between a switch and its
        /// dependents.
        /// </summary>
        public InventoryDefinition(ServiceContainer data)
            : base("Inventory", data)
        {
            // The element description comes from the localized resource strings, as do every
            // display name and description below.
            SetDescription(ResourceStrings.ElementDescriptionInventory);

            #region Element Type Properties

            // Optional reference (RequiredValue false) to an InventoryElement2 with an empty
            // default string.
            var materialName = new ElementReferenceProperty("MaterialName", typeof(InventoryElement2))
            {
                DisplayName = ResourceStrings.InventoryMaterialNameDisplayName(),
                Description = ResourceStrings.InventoryMaterialNameDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration,
                DefaultString = String.Empty,
                RequiredValue = false
            };

            // Optional reference to a site object of SiteObjectType, also with an empty default.
            var siteObjectName = new ObjectReferenceProperty("SiteObjectName", SiteObjectType)
            {
                DisplayName = ResourceStrings.InventorySiteObjectNameDisplayName(),
                Description = ResourceStrings.InventorySiteObjectNameDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration,
                DefaultString = String.Empty,
                RequiredValue = false
            };

            // The starting quantity is an expression rather than a fixed number, with the text 0.0
            // as its default.
            var initialQuantity = new ExpressionProperty("InitialQuantity")
            {
                DisplayName = ResourceStrings.InventoryInitialQuantityDisplayName(),
                Description = ResourceStrings.InventoryInitialQuantityDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration,
                DefaultString = "0.0"
            };

            var reviewPeriod = new EnumProperty("ReviewPeriod", typeof(InventoryReviewPeriod))
            {
                DisplayName = ResourceStrings.InventoryReviewPeriodDisplayName(),
                Description = ResourceStrings.InventoryReviewPeriodDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration
            };
            // The default is set after the initializer by converting DefaultReviewPeriod to its
            // member name, Continuous.
            reviewPeriod.DefaultString = DefaultReviewPeriod.ToString();

            var reviewTimerName = new ElementReferenceProperty("ReviewTimerName", typeof(TimerElement))
            {
                DisplayName = ResourceStrings.InventoryReviewTimerNameDisplayName(),
                Description = ResourceStrings.InventoryReviewTimerNameDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration,
                DefaultString = String.Empty,
                RequiredValue = false
            };
            // The review timer's switch condition holds only when the review period's numeric
            // value equals 2.0; for any other choice it fails.
            reviewTimerName.SwitchProperty = reviewPeriod;
            reviewTimerName.SwitchNumericCondition = ReviewTimerCondition;
            reviewTimerName.SetSwitchValue(2.0);

            var replenishmentPolicy = new ReplenishmentPolicyDefinition("ReplenishmentPolicy")
            {
                DisplayName = ResourceStrings.InventoryReplenishmentPolicyDisplayName(),
                Description = ResourceStrings.InventoryReplenishmentPolicyDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration
            };
            // The replenishment policy, the review-logging flag and the replenishment-order
            // process share one switch: their condition holds whenever the review period's numeric
            // value is not 0.0.
            replenishmentPolicy.SwitchProperty = reviewPeriod;
            replenishmentPolicy.SwitchNumericCondition = ReviewEnabledCondition;
            replenishmentPolicy.SetSwitchValue(0.0);

            var logInventoryReviews = new BooleanPropertyDefinition("LogInventoryReviews")
            {
                DisplayName = ResourceStrings.InventoryLogInventoryReviewsDisplayName(),
                Description = ResourceStrings.InventoryLogInventoryReviewsDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration,
                DefaultString = "False"
            };
            // Same NotEqual 0.0 test as the replenishment policy, so both settings follow the same
            // review-period choices.
            logInventoryReviews.SwitchProperty = reviewPeriod;
            logInventoryReviews.SwitchNumericCondition = ReviewEnabledCondition;
            logInventoryReviews.SetSwitchValue(0.0);

            var onReplenishmentOrderProcess = new ElementReferenceProperty("OnReplenishmentOrderProcess", typeof(ProcessElement))
            {
                DisplayName = ResourceStrings.InventoryOnReplenishmentOrderProcessDisplayName(),
                Description = ResourceStrings.InventoryOnReplenishmentOrderProcessDescription(),
                CategoryName = ResourceStrings.CategoryName_Configuration,
                DefaultString = String.Empty,
                RequiredValue = false
            };
            onReplenishmentOrderProcess.SwitchProperty = reviewPeriod;
            onReplenishmentOrderProcess.SwitchNumericCondition = ReviewEnabledCondition;
            onReplenishmentOrderProcess.SetSwitchValue(0.0);
            // Process return values are turned off for this process reference; the same flag is
            // cleared on the two backorder process references below.
            onReplenishmentOrderProcess.allowProcessReturnValues = false;

            var allocationRankingRule = new EnumProperty("AllocationRankingRule", typeof(QueueRanking))
            {
                DisplayName = ResourceStrings.InventoryAllocationRankingRuleDisplayName(),
                Description = ResourceStrings.InventoryAllocationRankingRuleDescription(),
                CategoryName = ResourceStrings.CategoryName_Allocation
            };
            // Ranking defaults to the FirstInFirstOut member name.
            allocationRankingRule.DefaultString = DefaultQueueRanking.ToString();

            var allocationRankingExpression = new ExpressionProperty("AllocationRankingExpression")
            {
                DisplayName = ResourceStrings.InventoryAllocationRankingExpressionDisplayName(),
                Description = ResourceStrings.InventoryAllocationRankingExpressionDescription(),
                CategoryName = ResourceStrings.CategoryName_Allocation,
                DefaultString = "0.0",
                ParentProperty = allocationRankingRule
            };
            // ParentProperty nests the expression under the ranking rule, and the switch needs the
            // rule's numeric value to be greater than 1.0: values 0.0 and 1.0 fail the test, 2.0
            // passes.
            allocationRankingExpression.SwitchProperty = allocationRankingRule;
            allocationRankingExpression.SwitchNumericCondition = RankingExpressionCondition;
            allocationRankingExpression.SetSwitchValue(1.0);

            // Both allocation conditions are optional expressions whose default is an empty string
            // rather than 0.0.
            var assumeInfiniteAvailabilityCondition = new ExpressionProperty("AssumeInfiniteAvailabilityCondition")
            {
                DisplayName = ResourceStrings.InventoryAssumeInfiniteAvailabilityConditionDisplayName(),
                Description = ResourceStrings.InventoryAssumeInfiniteAvailabilityConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_Allocation,
                DefaultString = String.Empty,
                RequiredValue = false
            };

            var allowPartialAllocationCondition = new ExpressionProperty("AllowPartialAllocationCondition")
            {
                DisplayName = ResourceStrings.InventoryAllowPartialAllocationConditionDisplayName(),
                Description = ResourceStrings.InventoryAllowPartialAllocationConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_Allocation,
                DefaultString = String.Empty,
                RequiredValue = false
            };

            var allowBackorderPolicy = new EnumProperty("AllowBackorderPolicy", typeof(AllowBackorderPolicy))
            {
                DisplayName = ResourceStrings.InventoryAllowBackorderPolicyDisplayName(),
                Description = ResourceStrings.InventoryAllowBackorderPolicyDescription(),
                CategoryName = ResourceStrings.CategoryName_Allocation
            };
            // Backorders default to AllowBackordersFIFO.
            allowBackorderPolicy.DefaultString = BackorderAllowed.ToString();

            // No category is set; ParentProperty places this expression under the backorder policy
            // instead.
            var balkConditionOrProbability = new ExpressionProperty("BalkConditionOrProbability")
            {
                DisplayName = ResourceStrings.InventoryBalkConditionOrProbabilityDisplayName(),
                Description = ResourceStrings.InventoryBalkConditionOrProbabilityDescription(),
                ParentProperty = allowBackorderPolicy,
                DefaultString = "0.0"
            };
            balkConditionOrProbability.SwitchProperty = allowBackorderPolicy;
            // The list holds two member names, so this property applies only for BufferStockPolicy
            // or BufferStockPolicyWithProbability.
            balkConditionOrProbability.SwitchValues = BackorderWithBalkCondition.ToString() + "," + BackorderWithBalkConditionOnPartial.ToString();

            var onBalkedAtBackorderProcess = new ElementReferenceProperty("OnBalkedAtBackorderProcess", typeof(ProcessElement))
            {
                DisplayName = ResourceStrings.InventoryOnBalkedAtBackorderProcessDisplayName(),
                Description = ResourceStrings.InventoryOnBalkedAtBackorderProcessDescription(),
                ParentProperty = allowBackorderPolicy,
                DefaultString = String.Empty,
                RequiredValue = false
            };
            onBalkedAtBackorderProcess.SwitchProperty = allowBackorderPolicy;
            // The balked-order process applies for DisallowBackorders and both buffer stock
            // policies, but not for AllowBackordersFIFO.
            onBalkedAtBackorderProcess.SwitchValues = BackorderNotAllowed.ToString() + "," + BackorderWithBalkCondition.ToString() + "," + BackorderWithBalkConditionOnPartial.ToString();
            onBalkedAtBackorderProcess.allowProcessReturnValues = false;

            var backorderMaxWaitTime = new ExpressionProperty("BackorderMaxWaitTime")
            {
                DisplayName = ResourceStrings.InventoryBackorderMaxWaitTimeDisplayName(),
                Description = ResourceStrings.InventoryBackorderMaxWaitTimeDescription(),
                ParentProperty = allowBackorderPolicy
            };
            // The maximum wait is typed as a time value, and its default is the expression
            // Infinity.
            backorderMaxWaitTime.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            backorderMaxWaitTime.DefaultString = "Infinity";
            backorderMaxWaitTime.SwitchProperty = allowBackorderPolicy;
            // Maximum wait and the reneged-order process below apply for AllowBackordersFIFO and
            // both buffer stock policies, but not for DisallowBackorders.
            backorderMaxWaitTime.SwitchValues = BackorderAllowed.ToString() + "," + BackorderWithBalkCondition.ToString() + "," + BackorderWithBalkConditionOnPartial.ToString();

            var onRenegedBackorderProcess = new ElementReferenceProperty("OnRenegedBackorderProcess", typeof(ProcessElement))
            {
                DisplayName = ResourceStrings.InventoryOnRenegedBackorderProcessDisplayName(),
                Description = ResourceStrings.InventoryOnRenegedBackorderProcessDescription(),
                ParentProperty = allowBackorderPolicy,
                DefaultString = String.Empty,
                RequiredValue = false
            };
            onRenegedBackorderProcess.SwitchProperty = allowBackorderPolicy;
            onRenegedBackorderProcess.SwitchValues = BackorderAllowed.ToString() + "," + BackorderWithBalkCondition.ToString() + "," + BackorderWithBalkConditionOnPartial.ToString();
            onRenegedBackorderProcess.allowProcessReturnValues = false;

            // Properties are appended to the root group in this sequence, so each switch property
            // (reviewPeriod, allocationRankingRule, allowBackorderPolicy) comes ahead of the
            // properties that depend on it.
            GetRootPropertyGroup().Add(materialName);
            GetRootPropertyGroup().Add(siteObjectName);
            GetRootPropertyGroup().Add(initialQuantity);
            GetRootPropertyGroup().Add(reviewPeriod);
            GetRootPropertyGroup().Add(reviewTimerName);
            GetRootPropertyGroup().Add(replenishmentPolicy);
            GetRootPropertyGroup().Add(logInventoryReviews);
            GetRootPropertyGroup().Add(onReplenishmentOrderProcess);
            GetRootPropertyGroup().Add(allocationRankingRule);
            GetRootPropertyGroup().Add(allocationRankingExpression);
            GetRootPropertyGroup().Add(assumeInfiniteAvailabilityCondition);
            GetRootPropertyGroup().Add(allowPartialAllocationCondition);
            GetRootPropertyGroup().Add(allowBackorderPolicy);
            GetRootPropertyGroup().Add(balkConditionOrProbability);
            GetRootPropertyGroup().Add(onBalkedAtBackorderProcess);
            GetRootPropertyGroup().Add(backorderMaxWaitTime);
            GetRootPropertyGroup().Add(onRenegedBackorderProcess);

            #endregion

            #region Statistics

            // Declares the numeric states QuantityInStock and QuantityOnOrder, each created with
            // both boolean flags false.
            var quantityInStock = new StateVariableDefinition("QuantityInStock", false, false)
            {
                Description = ResourceStrings.InventoryQuantityInStockDescription()
            };
            var quantityOnOrder = new StateVariableDefinition("QuantityOnOrder", false, false)
            {
                Description = ResourceStrings.InventoryQuantityOnOrderDescription()
            };
            // The allocation queue holds TokenStockAllocation entries and is typed as a material
            // allocation queue; CanRemove is set to true after construction.
            var allocationQueue = new QueueStateDefinition<TokenStockAllocation>("AllocationQueue", QueueStateType.MaterialAllocationQueue)
            {
                Description = ResourceStrings.InventoryAllocationQueueDescription()
            };
            allocationQueue.CanRemove = true;

            // States are appended after all properties, in the order of these three calls.
            GetStates().AppendState(quantityInStock);
            GetStates().AppendState(quantityOnOrder);
            GetStates().AppendState(allocationQueue);

            #endregion
        }

        #region Element Creation
        /// <summary>
        /// Fetches the cached InventoryDefinition for the given service container and asks it for a
        /// named instance; the cast relies on CreateInstance returning an InventoryElement, as the
        /// override below does.
        /// </summary>
        public static InventoryElement FindDefinition(String name, ServiceContainer data)
        {
            return (InventoryElement)GetCachedDefinition(typeof(InventoryDefinition), data).CreateInstance(name);
        }
        #endregion

        public override Type ElementType
        {
            get { return typeof(InventoryElement); }
        }

        /// <summary>
        /// Every element function below casts its ElementRunSpace argument to this type, so a
        /// context of any other run-space type raises InvalidCastException.
        /// </summary>
        public override Type RunSpaceType
        {
            get { return typeof(InventoryElementRunSpace); }
        }

        public override ObjectInstance CreateInstance(String name)
        {
            // New instances are always created with private scope.
            return new InventoryElement(this, name, ElementScope.Private);
        }

        #endregion

        #region Element Functions
        /// <summary>
        /// The on-hand figures report the average, minimum and maximum quantity in stock, each
        /// computed inside the statistics object.
        /// </summary>
        [ElementFunction("AverageQuantityInStock", IsStatisticFunction = true)]
        public static Double GetAverageQuantityInStock(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().AverageOnHandQuantity();
        }

        [ElementFunction("MinimumQuantityInStock", IsStatisticFunction = true)]
        public static Double GetMinimumQuantityInStock(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().MinimumOnHandQuantity();
        }

        [ElementFunction("MaximumQuantityInStock", IsStatisticFunction = true)]
        public static Double GetMaximumQuantityInStock(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().MaximumOnHandQuantity();
        }

        /// <summary>
        /// Consumed maps to TotalWithdrawn and produced maps to TotalReceived.
        /// </summary>
        [ElementFunction("QuantityConsumed", IsStatisticFunction = true)]
        public static Double GetQuantityConsumed(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().TotalWithdrawn();
        }

        [ElementFunction("QuantityProduced", IsStatisticFunction = true)]
        public static Double GetQuantityProduced(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().TotalReceived();
        }

        /// <summary>
        /// Unlike the functions above, QuantityReserved is not flagged as a statistic function; it
        /// returns TotalRequested.
        /// </summary>
        [ElementFunction("QuantityReserved")]
        public static Double GetQuantityReserved(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().TotalRequested();
        }

        [ElementFunction("QuantityReservedTo", new String[] { "owner" })]
        public static Double GetQuantityReservedTo(ElementRunSpace context, ExecutionContext modelContext, ExpressionValue[] owner)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // The single owner argument is resolved as an element; anything that is not an
            // ObjectRunSpace, including a null element, returns 0.0 without calling the statistics
            // lookup.
            var ownerObject = owner[0].GetElement() as ObjectRunSpace;
            if (ownerObject == null)
                return 0.0;
            return thisRunSpace.Statistics().GetQuantityByOwner(ownerObject);
        }

        /// <summary>
        /// The Pegged namespace attribute sits on the first Pegged.* function.
        /// </summary>
        [FunctionNamespace(@"Pegged", 48)]
        [ElementFunction("Pegged.QuantityInStock", new String[] { "lotID" })]
        public static Double GetPeggedQuantityInStock(ElementRunSpace context, ExecutionContext modelContext, ExpressionValue[] lotID)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // A null lot string becomes the empty string before the lookup, so a missing lot ID
            // queries the empty lot.
            return thisRunSpace.Statistics().GetQuantityByLot(lotID[0].GetString() ?? String.Empty);
        }

        [ElementFunction("Pegged.QuantityReserved", new String[] { "lotID" })]
        public static Double GetPeggedQuantityReserved(ElementRunSpace context, ExecutionContext modelContext, ExpressionValue[] lotID)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // Looks up by component rather than by lot, with the same null-to-empty rule.
            return thisRunSpace.Statistics().GetQuantityByComponent(lotID[0].GetString() ?? String.Empty);
        }

        [ElementFunction("Pegged.QuantityReservedTo", new String[] { "owner", "lotID" })]
        public static Double GetPeggedQuantityReservedTo(ElementRunSpace context, ExecutionContext modelContext, ExpressionValue[] arguments)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // Arguments arrive in declared order: arguments[0] is the owner and arguments[1] the
            // lot ID; a non-object owner returns 0.0 before the lot ID is read.
            var ownerObject = arguments[0].GetElement() as ObjectRunSpace;
            if (ownerObject == null)
                return 0.0;
            return thisRunSpace.Statistics().GetQuantityByOwnerAndLot(ownerObject, arguments[1].GetString() ?? String.Empty);
        }

        /// <summary>
        /// The current backorder total is unflagged, while its average, minimum and maximum below
        /// are statistic functions.
        /// </summary>
        [ElementFunction("QuantityBackordered")]
        public static Double GetQuantityBackordered(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().TotalBackorderedQuantity();
        }

        [ElementFunction("AverageQuantityBackordered", IsStatisticFunction = true)]
        public static Double GetAverageQuantityBackordered(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().AverageBackorderedQuantity();
        }

        [ElementFunction("MinimumQuantityBackordered", IsStatisticFunction = true)]
        public static Double GetMinimumQuantityBackordered(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().MinimumBackorderedQuantity();
        }

        [ElementFunction("MaximumQuantityBackordered", IsStatisticFunction = true)]
        public static Double GetMaximumQuantityBackordered(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().MaximumBackorderedQuantity();
        }

        /// <summary>
        /// The Demand namespace attribute sits on the first Demand.* function; orders and
        /// quantities demanded come from the order count and order quantity.
        /// </summary>
        [FunctionNamespace(@"Demand", 45)]
        [ElementFunction("Demand.NumberOrders", IsStatisticFunction = true)]
        public static Double GetNumberOrders(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetOrderCount();
        }

        [ElementFunction("Demand.QuantityDemanded", IsStatisticFunction = true)]
        public static Double GetQuantityDemanded(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetOrderQuantity();
        }

        [ElementFunction("Demand.NumberBalked", IsStatisticFunction = true)]
        public static Double GetNumberBalked(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // Balked counts and quantities map to the short-order figures.
            return thisRunSpace.Statistics().GetShortOrderCount();
        }

        [ElementFunction("Demand.QuantityBalked", IsStatisticFunction = true)]
        public static Double GetQuantityBalked(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetShortOrderQuantity();
        }

        [ElementFunction("Demand.NumberReneged", IsStatisticFunction = true)]
        public static Double GetNumberReneged(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // Reneged counts and quantities map to the remaining-order figures.
            return thisRunSpace.Statistics().GetRemainingOrderCount();
        }

        [ElementFunction("Demand.QuantityReneged", IsStatisticFunction = true)]
        public static Double GetQuantityReneged(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetRemainingOrderQuantity();
        }

        /// <summary>
        /// Fill rates are computed inside the statistics object: orders via GetFillRate, quantities
        /// via GetFillQuantityRate.
        /// </summary>
        [ElementFunction("Demand.OrderFillRate", IsStatisticFunction = true)]
        public static Double GetOrderFillRate(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetFillRate();
        }

        [ElementFunction("Demand.QuantityFillRate", IsStatisticFunction = true)]
        public static Double GetQuantityFillRate(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetFillQuantityRate();
        }

        /// <summary>
        /// Stockout functions return total time, percentage of time, number of occurrences and
        /// average duration straight from the statistics object.
        /// </summary>
        [FunctionNamespace(@"Stockout", 45)]
        [ElementFunction("Stockout.TotalTime", IsStatisticFunction = true)]
        public static Double GetStockoutTotalTime(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetStockOutTime();
        }

        [ElementFunction("Stockout.PercentTime", IsStatisticFunction = true)]
        public static Double GetStockoutPercentTime(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetStockOutPercentage();
        }

        [ElementFunction("Stockout.NumberOccurrences", IsStatisticFunction = true)]
        public static Double GetStockoutOccurrences(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetStockOutCount();
        }

        [ElementFunction("Stockout.AverageTime", IsStatisticFunction = true)]
        public static Double GetStockoutAverageTime(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GetAverageStockOutDuration();
        }

        /// <summary>
        /// CostUnitType tags the result with currency units.
        /// </summary>
        [ElementFunction("UsageCostCharged", IsStatisticFunction = true, UnitType = CostUnitType)]
        public static Double GetUsageCostCharged(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().TotalCost();
        }

        [ElementFunction("InventoryPosition")]
        public static Double GetInventoryPosition(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // InventoryPosition returns a non-nullable value directly, unlike the flow and zone
            // functions below.
            return thisRunSpace.Statistics().InventoryPosition();
        }

        [ElementFunction("QualifiedSpikeDemand")]
        public static Double GetQualifiedSpikeDemand(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // These statistics return nullable values; when none is available the ?? operator
            // yields NaN, so callers see NaN rather than zero.
            return thisRunSpace.Statistics().QualifiedSpikeDemand() ?? Double.NaN;
        }

        [ElementFunction("NetFlowPosition")]
        public static Double GetNetFlowPosition(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().NetFlowPosition() ?? Double.NaN;
        }

        [ElementFunction("RedZoneSize")]
        public static Double GetRedZoneSize(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            // Red, yellow and green zone sizes follow the same null-to-NaN rule.
            return thisRunSpace.Statistics().RedZoneSize() ?? Double.NaN;
        }

        [ElementFunction("YellowZoneSize")]
        public static Double GetYellowZoneSize(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().YellowZoneSize() ?? Double.NaN;
        }

        [ElementFunction("GreenZoneSize")]
        public static Double GetGreenZoneSize(ElementRunSpace context, ExecutionContext modelContext)
        {
            var thisRunSpace = (InventoryElementRunSpace)context;
            return thisRunSpace.Statistics().GreenZoneSize() ?? Double.NaN;
        }

        #endregion // Element Functions

        #region selected state collection definitions

        /// <summary>
        /// Defines ExpressionResultCollectionProviders for the element.
        /// </summary>
        /// <returns>Enumerable collection of ExpressionResultCollectionProviders</returns>
        protected override IEnumerable<ITableSource> BuildExpressionResultCollectionProviders()
        {
            // Yields one provider named CurrentStockReservations: its filter accepts every state,
            // its items are the run space's Statistics().Allocations(), and each StockReservation2
            // becomes an ExpressionValue through an explicit conversion. The state is cast to
            // InventoryElementRunSpace, so it must be of that run-space type.
            yield return new ChoiceProvider<StockReservation2>("CurrentStockReservations", ExpressionResultType.InventoryStockReservationReference,
                (state) => true, (state) => ((InventoryElementRunSpace)state).Statistics().Allocations(),
                s => (ExpressionValue)s);
        }

        #endregion
    }
}
