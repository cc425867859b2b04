/*
 * Builds, holds and checks the constraints that must all hold before a constrained object can go
 * on. There are three kinds: material availability, resource availability and condition
 * expressions. They come from the rows of constraint logic elements and from an optional grid of
 * material rows. InitializeConstraints stores the token as the object context and turns each row
 * into constraints through AddConstraint and its per-kind builders. Each builder reuses pooled
 * instances and files the result as event scope or request scope. CheckAllConstraintLogic checks
 * the event-scope constraints, and CheckLocationConstraints checks the request-scope ones,
 * filtered and cached per requesting object. Each check first resets the scope counters and
 * tracker usage, and ClearAll empties the lists and counters for reuse while keeping the instance
 * pools.
 */
using System;
using System.Collections.Generic;
using Allocation;
using AllocationModel;
using App.Experiments;
using App.Inventory;
using Calendars;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using PeriodicStatistics;
using Properties;
using Properties2;
using PropertyGrid;
using Recording;
using Resources2;
using Routing;
using Scheduling;
using Storage;
using Tables;
using Textures;
using DataTable2;
using Definitions;
using ConstraintScope = Dorvetec.DorvetecEnums.ConstraintScope;
using ConstraintType = Dorvetec.DorvetecEnums.ConstraintType;
using BOMActionRules = Dorvetec.DorvetecEnums.BOMActionRules;
using InventorySiteType = Dorvetec.DorvetecEnums.InventorySiteType;
using ComponentQuantityType = Dorvetec.DorvetecEnums.ComponentQuantityType;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Constraints
{
    internal sealed class ConstraintManager
    {
        /// <summary>
        /// Run context that supplies the token run space, allocation group and seize request pools,
        /// plus the profiler and the logging and trace flags read during checks.
        /// </summary>
        private readonly ModelRun modelRun;
        /// <summary>
        /// Set by InitializeConstraints before any constraint is built and set to null by ClearAll.
        /// The material grid rows, the trace output, component group creation and the seize request
        /// all read it, so it must be set before those paths run.
        /// </summary>
        private Definitions.TokenRunSpace2 objectContext;
        /// <summary>
        /// Views are made once in the constructor over the live lists, so they show later adds and
        /// ClearAll without being rebuilt.
        /// </summary>
        private readonly ReadOnlyListView<ConstraintBase> allConstraintsView;
        private readonly ReadOnlyListView<ConstraintBase> eventConstraintsView;
        private readonly ReadOnlyListView<ConstraintBase> requestConstraintsView;
        /// <summary>
        /// Subscriber list for constraint state changes. The add and remove methods update it
        /// without locks, and ClearAll drops it, so subscribers must register again after reuse.
        /// </summary>
        private EventHandler<ConstraintStateEventArgs> stateChanged;
        /// <summary>
        /// Rented on the first resource row and shared by every resource constraint until ClearAll
        /// disposes it. Each resource constraint takes one entry of its RequestView.
        /// </summary>
        private SeizeRequest seizeRequest;
        /// <summary>
        /// Counts how many pool entries are in use for the current build. ClearAll sets it back to
        /// zero so the next build calls Initialize again on the same instances, starting at index
        /// 0.
        /// </summary>
        private int materialConstraintCount;
        private int resourceConstraintCount;
        private int expressionConstraintCount;
        /// <summary>
        /// Pools grow only. Instances stay here across ClearAll and are handed out again in index
        /// order.
        /// </summary>
        private readonly List<MaterialAvailabilityConstraint> materialConstraintPool = new List<MaterialAvailabilityConstraint>();
        private readonly List<ResourceAvailabilityConstraint> resourceConstraintPool = new List<ResourceAvailabilityConstraint>();
        private readonly List<ExpressionConstraint> expressionConstraintPool = new List<ExpressionConstraint>();
        /// <summary>
        /// Every built constraint is in this list and also in exactly one of the two lists below.
        /// eventConstraints holds AtEvent scope and requestConstraints holds any other scope.
        /// </summary>
        private readonly List<ConstraintBase> allConstraints = new List<ConstraintBase>();
        private readonly List<ConstraintBase> eventConstraints = new List<ConstraintBase>();
        private readonly List<ConstraintBase> requestConstraints = new List<ConstraintBase>();
        /// <summary>
        /// A set, so a tracker shared by several material constraints is stored once and reset once
        /// per scope in ResetScope.
        /// </summary>
        private readonly HashSet<InventoryTracker> inventoryTrackers = new HashSet<InventoryTracker>();
        /// <summary>
        /// Per-site counters for each scope, updated by AddScopeCount and read by GetScopeCount.
        /// ResetScope clears the matching one.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, int> eventScopeCounts = new Dictionary<ObjectRunSpace, int>();
        private readonly Dictionary<ObjectRunSpace, int> requestScopeCounts = new Dictionary<ObjectRunSpace, int>();
        /// <summary>
        /// Per requesting object, the request constraints that apply to it. The list is filled on
        /// the first lookup for that object and reused until ClearAll.
        /// </summary>
        private readonly Dictionary<ObjectRunSpace, List<ConstraintBase>> requestConstraintsByObject = new Dictionary<ObjectRunSpace, List<ConstraintBase>>();
        /// <summary>
        /// Emptied lists from ClearAll, popped again by GetRequestConstraints to avoid new
        /// allocations.
        /// </summary>
        private readonly Stack<List<ConstraintBase>> constraintListPool = new Stack<List<ConstraintBase>>();
        /// <summary>
        /// Keyed by logic run space and row index so FindComponentGroup can return the group a BOM
        /// row built. Groups go back to the allocation group pool in ClearAll.
        /// </summary>
        private readonly Dictionary<(ConstraintLogicRunSpace, int), AllocationGroup> componentGroups = new Dictionary<(ConstraintLogicRunSpace, int), AllocationGroup>();

        /// <summary>
        /// Wraps the three working lists once. Constraints are added later by
        /// InitializeConstraints, not here.
        /// </summary>
        public ConstraintManager(ModelRun modelRun)
        {
            this.modelRun = modelRun;
            allConstraintsView = ReadOnlyListExtensions.AsReadOnly<ConstraintBase>(allConstraints);
            eventConstraintsView = ReadOnlyListExtensions.AsReadOnly<ConstraintBase>(eventConstraints);
            requestConstraintsView = ReadOnlyListExtensions.AsReadOnly<ConstraintBase>(requestConstraints);
        }

        /// <summary>
        /// Resolves column 0 of each row of the logic repeat group to a constraint logic run space
        /// and skips rows that resolve to null. It returns null when no logic resolved and the
        /// material grid is null or has no rows. Otherwise it gets a manager from the run context's
        /// constraint pool and passes the resolved list on, which is null when the group had no
        /// rows.
        /// </summary>
        internal static ConstraintManager CreateConstraintManager(Definitions.TokenRunSpace2 token, ObjectRunSpace constrainedObject, RepeatGroup constraintLogicRepeatGroup, RepeatGroup materialAvailabilityConstraintsRepeatingPropertyInstance = null)
        {
            List<ConstraintLogicRunSpace> newConstraintLogicRunSpaces = null;
            int cnt = constraintLogicRepeatGroup.GetRowCount(token, token.ParentRunSpace, (ElementRunSpace)null);
            if (cnt > 0)
            {
                newConstraintLogicRunSpaces = new List<ConstraintLogicRunSpace>();
                for (int i = 0; i < cnt; i++)
                {
                    // The row scope is disposed after each row. Only the resolved run space is
                    // kept, not the handle.
                    using (ResolutionScope rowScope = constraintLogicRepeatGroup.CreateRowScope(i, token, token.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
                    {
                        ElementHandle<ElementPropertyInstance> constraintLogicHandle = rowScope.CreateHandle<ElementPropertyInstance>(0);
                        ConstraintLogicRunSpace newConstraintLogicRunSpace = ElementResolver.ResolveSpecificElementByProperty<ConstraintLogicRunSpace, ElementPropertyInstance>(token, constraintLogicHandle, i, false, false);
                        if (newConstraintLogicRunSpace != null)
                        {
                            newConstraintLogicRunSpaces.Add(newConstraintLogicRunSpace);
                        }
                    }
                }
            }
            // Both sources empty means there is nothing to constrain. Callers must handle the null
            // result and not expect an empty manager.
            if (newConstraintLogicRunSpaces == null || newConstraintLogicRunSpaces.Count == 0)
            {
                if (materialAvailabilityConstraintsRepeatingPropertyInstance == null || materialAvailabilityConstraintsRepeatingPropertyInstance.GetRowCount(token, token.ParentRunSpace, (ElementRunSpace)null) == 0)
                {
                    return null;
                }
            }
            return ((ElementRunSpace)token).GetRunContext().GetConstraintPool().Acquire(token, constrainedObject, newConstraintLogicRunSpaces, materialAvailabilityConstraintsRepeatingPropertyInstance);
        }

        public ModelRun GetContext()
        {
            return modelRun;
        }

        /// <summary>
        /// The object context is set first because the later steps and everything they call read
        /// GetObjectContext(). For each logic run space, a temporary pooled context built on
        /// constrainedObject resolves the logic element's object from its attributes and rules.
        /// That resolved object, not constrainedObject, is what AddConstraintsFromLogic builds
        /// constraints for. The material grid rows are then added against the object context.
        /// </summary>
        internal void InitializeConstraints(Definitions.TokenRunSpace2 token, ObjectRunSpace constrainedObject, List<ConstraintLogicRunSpace> constraintLogicRunSpaces, RepeatGroup materialAvailabilityConstraintsRepeatingPropertyInstance)
        {
            SetObjectContext(token);
            if (constraintLogicRunSpaces != null)
            {
                for (int i = 0; i < constraintLogicRunSpaces.Count; i++)
                {
                    // The pooled run space is only needed to resolve the logic object, and the
                    // using block returns it before the next logic element.
                    using (PooledRunSpace context = GetContext().GetTokenRunSpacePool().Acquire(constrainedObject, (ElementRunSpace)constrainedObject.CurrentLocationParent, constraintLogicRunSpaces[i].ParentRunSpace, GetObjectContext().tableRowReferences))
                    {
                        ConstraintLogicElement constraintLogicElement = (ConstraintLogicElement)constraintLogicRunSpaces[i].ElementDefinition;
                        ObjectRunSpace constraintLogicObject = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>(context, constraintLogicElement.GetAttributes(), (PropertyInstance)constraintLogicElement.GetRules(), false, false);
                        AddConstraintsFromLogic(constraintLogicRunSpaces[i], constraintLogicObject);
                    }
                }
            }
            if (materialAvailabilityConstraintsRepeatingPropertyInstance != null)
            {
                // This grid is read with the stored object context as both context and parent, not
                // with a per-logic context.
                int count = materialAvailabilityConstraintsRepeatingPropertyInstance.GetRowCount(GetObjectContext(), GetObjectContext().ParentRunSpace, (ElementRunSpace)null);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        using (ResolutionScope materialSourcingLogicContext = materialAvailabilityConstraintsRepeatingPropertyInstance.CreateRowScope(i, GetObjectContext(), GetObjectContext().ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
                        {
                            // This grid uses a fixed column layout: 0 consumption type, 1
                            // material, 2 site type, 3 site object, 4 quantity, 5 lot ID.
                            // Reordering the grid would misread these handles.
                            ElementHandle<EnumGridProperty> materialConsumptionTypePropertyInstance = materialSourcingLogicContext.CreateHandle<EnumGridProperty>(0);
                            ElementHandle<ElementPropertyInstance> materialNamePropertyInstance = materialSourcingLogicContext.CreateHandle<ElementPropertyInstance>(1);
                            ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance = materialSourcingLogicContext.CreateHandle<EnumGridProperty>(2);
                            ElementHandle<CollectionArgument> inventorySiteObjectNamePropertyInstance = materialSourcingLogicContext.CreateHandle<CollectionArgument>(3);
                            ElementHandle<NumericExpression> materialQuantityPropertyInstance = materialSourcingLogicContext.CreateHandle<NumericExpression>(4);
                            ElementHandle<NumericExpression> materialLotIDPropertyInstance = materialSourcingLogicContext.CreateHandle<NumericExpression>(5);
                            // No logic run space exists here, so null is passed and
                            // AddMaterialConstraint falls back to the object context to find
                            // inventory. BOM, BOM group, logging, scope and requested-item columns
                            // are not in this grid and go in as Empty handles, with -1 as the run
                            // index.
                            AddMaterialConstraints(GetObjectContext(), (ConstraintLogicRunSpace)null, constrainedObject, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<ElementPropertyInstance>.Empty, materialQuantityPropertyInstance, materialLotIDPropertyInstance, ElementHandle<NumericExpression>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<NumericExpression>.Empty, -1);
                        }
                    }
                }
            }
        }

        public Definitions.TokenRunSpace2 GetObjectContext()
        {
            return objectContext;
        }

        private void SetObjectContext(Definitions.TokenRunSpace2 token)
        {
            objectContext = token;
        }

        public ReadOnlyListView<ConstraintBase> GetAllConstraints()
        {
            return allConstraintsView;
        }

        public ReadOnlyListView<ConstraintBase> GetLocalConstraints()
        {
            return eventConstraintsView;
        }

        public ReadOnlyListView<ConstraintBase> GetSharedConstraints()
        {
            return requestConstraintsView;
        }

        /// <summary>
        /// Checks only event-scope constraints. It clears event-scope tracker usage and counts and
        /// the stock results of event-scope material constraints first, so nothing from an earlier
        /// check carries over. It returns true when the list is empty or every constraint passes.
        /// The loop stops at the first failure unless constraint logging and trace are both on; in
        /// that case every constraint is still evaluated so each one can log, and the result stays
        /// false.
        /// </summary>
        internal bool CheckAllConstraintLogic()
        {
            // The profiler scope is null when the run has no expression observer. The finally
            // block disposes it even if a constraint throws.
            ProfilerHost.ProfilerScope? eventTrace = GetContext().ExpressionObserverAccessor()?.BeginScope("Check Constraint Logic");
            try
            {
                ResetScope(ConstraintScope.AtEvent);
                ClearStockAvailability(null);
                bool success = true;
                foreach (ConstraintBase run in eventConstraints)
                {
                    if (!run.EvaluateConstraint())
                    {
                        success = false;
                        // Example: with logging on and trace off, a failure at the 2nd of 5
                        // constraints stops the loop there. With both on, all 5 are evaluated.
                        if (!GetContext().IsConstraintLogEnabled())
                        {
                            break;
                        }
                        if (!GetContext().IsTraceEnabled())
                        {
                            break;
                        }
                    }
                }
                return success;
            }
            finally
            {
                eventTrace?.Dispose();
            }
        }

        /// <summary>
        /// Checks the request-scope constraints that apply to requestingObject. When there are no
        /// event constraints, both scopes are reset. Otherwise only request scope is reset, so
        /// event-scope usage left by an earlier CheckAllConstraintLogic stays in place. The
        /// filtered list is fetched or built before stock results are cleared, because the clear
        /// only finds lists already cached for that object. Early exit and the return value follow
        /// the same rules as CheckAllConstraintLogic.
        /// </summary>
        internal bool CheckLocationConstraints(ObjectRunSpace requestingObject, ColumnValue requestedItem)
        {
            ProfilerHost.ProfilerScope? eventTrace = GetContext().ExpressionObserverAccessor()?.BeginScope("Check Constraint Logic");
            try
            {
                if (eventConstraints.Count == 0)
                {
                    ResetAllScopes();
                }
                else
                {
                    ResetScope(ConstraintScope.AtRequest);
                }
                // The cached list for an object was filtered with the requestedItem of the first
                // lookup for that object. Later calls with another item reuse it until ClearAll.
                List<ConstraintBase> constraintRuns = GetRequestConstraints(requestingObject, requestedItem);
                ClearStockAvailability(requestingObject);
                bool success = true;
                foreach (ConstraintBase constraintRun in constraintRuns)
                {
                    if (!constraintRun.EvaluateConstraint())
                    {
                        success = false;
                        if (!GetContext().IsConstraintLogEnabled())
                        {
                            break;
                        }
                        if (!GetContext().IsTraceEnabled())
                        {
                            break;
                        }
                    }
                }
                return success;
            }
            finally
            {
                eventTrace?.Dispose();
            }
        }

        /// <summary>
        /// The null-conditional call also skips building the event args when nobody is subscribed.
        /// </summary>
        internal void RaiseStateChanged(ConstraintBase run, bool isNowTrue)
        {
            stateChanged?.Invoke(this, new ConstraintStateEventArgs(run, isNowTrue));
        }

        /// <summary>
        /// Adds a handler without a lock. It combines against the value it read and publishes the
        /// result only if the field still holds that value. If another thread changed the field in
        /// between, it retries with the newer value, so no concurrent add or remove is lost.
        /// </summary>
        public void AddStateChangedHandler(EventHandler<ConstraintStateEventArgs> value)
        {
            EventHandler<ConstraintStateEventArgs> handler = stateChanged;
            EventHandler<ConstraintStateEventArgs> assumed;
            do
            {
                assumed = handler;
                EventHandler<ConstraintStateEventArgs> combined = (EventHandler<ConstraintStateEventArgs>)Delegate.Combine(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref stateChanged, combined, assumed);
            }
            while (handler != assumed);
        }

        /// <summary>
        /// Same retry loop as AddStateChangedHandler. Removing a handler that is not in the list
        /// leaves it unchanged, and removing the last one leaves the field null.
        /// </summary>
        public void RemoveStateChangedHandler(EventHandler<ConstraintStateEventArgs> value)
        {
            EventHandler<ConstraintStateEventArgs> handler = stateChanged;
            EventHandler<ConstraintStateEventArgs> assumed;
            do
            {
                assumed = handler;
                EventHandler<ConstraintStateEventArgs> removed = (EventHandler<ConstraintStateEventArgs>)Delegate.Remove(assumed, value);
                handler = System.Threading.Interlocked.CompareExchange(ref stateChanged, removed, assumed);
            }
            while (handler != assumed);
        }

        /// <summary>
        /// Rents a group from the run's allocation group pool and registers it under (logic run
        /// space, row index). Dictionary.Add throws if that row already has a group before
        /// ClearAll. ClearAll returns the group to the pool.
        /// </summary>
        internal AllocationGroup CreateComponentGroup(ConstraintLogicRunSpace constraintLogicRunSpace, int runIndex, Definitions.TokenRunSpace2 token, ObjectRunSpace parentObject, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string lotID)
        {
            AllocationGroup bomGroupRun = GetContext().GetAllocationGroupPool().Rent(token, parentObject, billOfMaterialsGroupRunSpace, lotID);
            componentGroups.Add((constraintLogicRunSpace, runIndex), bomGroupRun);
            return bomGroupRun;
        }

        /// <summary>
        /// Returns null when the row built no group, for example when it had no BOM or the row was
        /// skipped.
        /// </summary>
        internal AllocationGroup FindComponentGroup(ConstraintLogicRunSpace constraintLogicRunSpace, int runIndex)
        {
            AllocationGroup bomGroupRun;
            componentGroups.TryGetValue((constraintLogicRunSpace, runIndex), out bomGroupRun);
            return bomGroupRun;
        }

        /// <summary>
        /// AtEvent selects the event counters and any other scope selects the request counters.
        /// Example: adding 3 and then 2 for the same site under AtEvent leaves 5. A missing site
        /// starts at the increment.
        /// </summary>
        internal void AddScopeCount(ConstraintScope constraintScope, ObjectRunSpace siteObject, int increment)
        {
            Dictionary<ObjectRunSpace, int> dictionary = constraintScope == ConstraintScope.AtEvent ? eventScopeCounts : requestScopeCounts;
            int checkedQuantity;
            if (dictionary.TryGetValue(siteObject, out checkedQuantity))
            {
                dictionary[siteObject] = checkedQuantity + increment;
                return;
            }
            dictionary.Add(siteObject, increment);
        }

        /// <summary>
        /// TryGetValue leaves the out value at 0 when the site is missing, so sites never counted
        /// read as 0.
        /// </summary>
        internal int GetScopeCount(ConstraintScope constraintScope, ObjectRunSpace siteObject)
        {
            int checkedQuantity;
            (constraintScope == ConstraintScope.AtEvent ? eventScopeCounts : requestScopeCounts).TryGetValue(siteObject, out checkedQuantity);
            return checkedQuantity;
        }

        /// <summary>
        /// Resets both scopes and then calls Reserve on every event constraint, followed by the
        /// request constraints that apply to siteObject. The request list may be built and cached
        /// here for siteObject, using requestedItem.
        /// </summary>
        internal void RefreshConstraints(ObjectRunSpace siteObject, ColumnValue requestedItem)
        {
            ResetAllScopes();
            foreach (ConstraintBase run in eventConstraints)
            {
                run.Reserve();
            }
            foreach (ConstraintBase constraintRun in GetRequestConstraints(siteObject, requestedItem))
            {
                constraintRun.Reserve();
            }
        }

        /// <summary>
        /// Calls Cancel on every built constraint of both scopes. The lists and pools are left as
        /// they are.
        /// </summary>
        internal void ResetAllConstraints()
        {
            foreach (ConstraintBase run in allConstraints)
            {
                run.Cancel();
            }
        }

        /// <summary>
        /// Calls NotifyWaiting on every built constraint of both scopes, in build order.
        /// </summary>
        internal void UpdateAllConstraints()
        {
            foreach (ConstraintBase run in allConstraints)
            {
                run.NotifyWaiting();
            }
        }

        /// <summary>
        /// Each constraint's Clear runs before the lists are emptied, while it can still be
        /// reached. The instances stay in their pools and the counters return to zero, so the next
        /// InitializeConstraints reuses them from index 0. The seize request is disposed and set to
        /// null, so the next resource row rents a new one. Component groups go back to their pool,
        /// and the object context and subscribers are dropped.
        /// </summary>
        internal void ClearAll()
        {
            foreach (ConstraintBase run in allConstraints)
            {
                run.Clear();
            }
            allConstraints.Clear();
            eventConstraints.Clear();
            requestConstraints.Clear();
            // Each cached list is emptied before it is pushed, because GetRequestConstraints adds
            // to a popped list without clearing it.
            foreach (List<ConstraintBase> list in requestConstraintsByObject.Values)
            {
                list.Clear();
                constraintListPool.Push(list);
            }
            requestConstraintsByObject.Clear();
            materialConstraintCount = 0;
            resourceConstraintCount = 0;
            expressionConstraintCount = 0;
            inventoryTrackers.Clear();
            seizeRequest?.Dispose();
            seizeRequest = null;
            foreach (AllocationGroup bomGroupRun in componentGroups.Values)
            {
                GetContext().GetAllocationGroupPool().Return(bomGroupRun);
            }
            componentGroups.Clear();
            SetObjectContext(null);
            stateChanged = null;
        }

        /// <summary>
        /// Builds a pooled context from constrainedObject, its current location parent, the logic's
        /// parent run space and the object context's table row references. It then reads each row
        /// of the logic definition grid by fixed column index, 0 to 24, and passes the row index as
        /// runIndex. That index is also part of the component group key.
        /// </summary>
        private void AddConstraintsFromLogic(ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace constrainedObject)
        {
            using (PooledRunSpace context = GetContext().GetTokenRunSpacePool().Acquire(constrainedObject, (ElementRunSpace)constrainedObject.CurrentLocationParent, constraintLogicRunSpace.ParentRunSpace, GetObjectContext().tableRowReferences))
            {
                ConstraintLogicElement constraintLogicElement = (ConstraintLogicElement)constraintLogicRunSpace.ElementDefinition;
                // The row count is read once before the loop. Rows are handled in grid order, so
                // constraints are built and later evaluated in that order.
                for (int count = constraintLogicElement.GetDefinition().GetRowCount(context, context.ParentRunSpace, constraintLogicRunSpace), i = 0; i < count; i++)
                {
                    using (ResolutionScope rowScope = constraintLogicElement.GetDefinition().CreateRowScope(i, context, context.ParentRunSpace, constraintLogicRunSpace, StatisticsOption.Option0))
                    {
                        ElementHandle<EnumGridProperty> constraintTypePropertyInstance = rowScope.CreateHandle<EnumGridProperty>(0);
                        ElementHandle<EnumGridProperty> materialConsumptionTypePropertyInstance = rowScope.CreateHandle<EnumGridProperty>(1);
                        ElementHandle<ElementPropertyInstance> materialNamePropertyInstance = rowScope.CreateHandle<ElementPropertyInstance>(2);
                        ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance = rowScope.CreateHandle<EnumGridProperty>(3);
                        ElementHandle<CollectionArgument> inventorySiteObjectNamePropertyInstance = rowScope.CreateHandle<CollectionArgument>(4);
                        ElementHandle<ElementPropertyInstance> bomNamePropertyInstance = rowScope.CreateHandle<ElementPropertyInstance>(5);
                        ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance = rowScope.CreateHandle<ElementPropertyInstance>(6);
                        ElementHandle<NumericExpression> materialQuantityPropertyInstance = rowScope.CreateHandle<NumericExpression>(7);
                        ElementHandle<NumericExpression> materialLotIDPropertyInstance = rowScope.CreateHandle<NumericExpression>(8);
                        ElementHandle<EnumGridProperty> resourceTypePropertyInstance = rowScope.CreateHandle<EnumGridProperty>(9);
                        ElementHandle<CollectionArgument> resourceNamePropertyInstance = rowScope.CreateHandle<CollectionArgument>(10);
                        ElementHandle<CollectionReference> resourceListNamePropertyInstance = rowScope.CreateHandle<CollectionReference>(11);
                        ElementHandle<EnumGridProperty> resourceSelectionGoalPropertyInstance = rowScope.CreateHandle<EnumGridProperty>(12);
                        ElementHandle<NumericExpression> resourceSelectionValueExpressionPropertyInstance = rowScope.CreateHandle<NumericExpression>(13);
                        ElementHandle<NumericExpression> numberOfResourcesPropertyInstance = rowScope.CreateHandle<NumericExpression>(14);
                        ElementHandle<NumericExpression> unitsPerResourcePropertyInstance = rowScope.CreateHandle<NumericExpression>(15);
                        ElementHandle<NumericExpression> resourceSelectionConditionPropertyInstance = rowScope.CreateHandle<NumericExpression>(16);
                        ElementHandle<NumericExpression> conditionExpressionPropertyInstance = rowScope.CreateHandle<NumericExpression>(17);
                        ElementHandle<LogExpressions.EventDefinition> monitoringEventNamePropertyInstance = rowScope.CreateHandle<LogExpressions.EventDefinition>(18);
                        ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance = rowScope.CreateHandle<NumericExpression>(19);
                        ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance = rowScope.CreateHandle<NumericExpression>(20);
                        ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance = rowScope.CreateHandle<NumericExpression>(21);
                        ElementHandle<EnumGridProperty> constraintScopePropertyInstance = rowScope.CreateHandle<EnumGridProperty>(22);
                        ElementHandle<NumericExpression> requestedItemConditionPropertyInstance = rowScope.CreateHandle<NumericExpression>(23);
                        ElementHandle<NumericExpression> skipConstraintConditionPropertyInstance = rowScope.CreateHandle<NumericExpression>(24);
                        AddConstraint(context, constraintLogicRunSpace, constrainedObject, constraintTypePropertyInstance, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, resourceTypePropertyInstance, resourceNamePropertyInstance, resourceListNamePropertyInstance, resourceSelectionGoalPropertyInstance, resourceSelectionValueExpressionPropertyInstance, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, resourceSelectionConditionPropertyInstance, conditionExpressionPropertyInstance, monitoringEventNamePropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, skipConstraintConditionPropertyInstance, i);
                    }
                }
            }
        }

        /// <summary>
        /// Handles one logic row. A skip condition that has a target and resolves above 0 drops the
        /// row entirely. Example: 0 or -1 keeps the row and 1 skips it. Otherwise the constraint
        /// type picks the builder. A type outside Material, Resource and Condition builds nothing.
        /// The resource builder gets no context and works through the shared seize request.
        /// </summary>
        private void AddConstraint(ExecutionContext context, ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace constrainedObject, ElementHandle<EnumGridProperty> constraintTypePropertyInstance, ElementHandle<EnumGridProperty> materialConsumptionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance, ElementHandle<CollectionArgument> inventorySiteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> materialQuantityPropertyInstance, ElementHandle<NumericExpression> materialLotIDPropertyInstance, ElementHandle<EnumGridProperty> resourceTypePropertyInstance, ElementHandle<CollectionArgument> resourceNamePropertyInstance, ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance, ElementHandle<EnumGridProperty> resourceSelectionGoalPropertyInstance, ElementHandle<NumericExpression> resourceSelectionValueExpressionPropertyInstance, ElementHandle<NumericExpression> numberOfResourcesPropertyInstance, ElementHandle<NumericExpression> unitsPerResourcePropertyInstance, ElementHandle<NumericExpression> resourceSelectionConditionPropertyInstance, ElementHandle<NumericExpression> conditionExpressionPropertyInstance, ElementHandle<LogExpressions.EventDefinition> monitoringEventNamePropertyInstance, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, ElementHandle<NumericExpression> skipConstraintConditionPropertyInstance, int runIndex)
        {
            if (skipConstraintConditionPropertyInstance.HasTarget() && (double)skipConstraintConditionPropertyInstance.Resolve(context, context.ParentObjectRunSpace, runIndex) > 0d)
            {
                return;
            }
            switch ((ConstraintType)constraintTypePropertyInstance.ResolveEnum(context, context.ParentObjectRunSpace, runIndex))
            {
                case ConstraintType.Material:
                    AddMaterialConstraints(context, constraintLogicRunSpace, constrainedObject, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                    return;
                case ConstraintType.Resource:
                    AddResourceConstraint(constraintLogicRunSpace, constrainedObject, resourceTypePropertyInstance, resourceNamePropertyInstance, resourceListNamePropertyInstance, resourceSelectionGoalPropertyInstance, resourceSelectionValueExpressionPropertyInstance, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, resourceSelectionConditionPropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                    return;
                case ConstraintType.Condition:
                    AddExpressionConstraint(context, constraintLogicRunSpace, constrainedObject, conditionExpressionPropertyInstance, monitoringEventNamePropertyInstance, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Turns one material row into zero or more material constraints, depending on the
        /// consumption type. None builds nothing. SpecificMaterial builds one constraint for the
        /// named material. MaterialFromBOM builds one per BOM component, plus one per ReturnQueue
        /// entry of the named material. MaterialsFromBOMGroup builds one per component of every BOM
        /// in the group. Quantity, lot ID and site are resolved once per row and shared by every
        /// constraint the row builds.
        /// </summary>
        private void AddMaterialConstraints(ExecutionContext context, ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace constrainedObject, ElementHandle<EnumGridProperty> consumptionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance, ElementHandle<CollectionArgument> siteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> quantityPropertyInstance, ElementHandle<NumericExpression> lotIDPropertyInstance, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int runIndex)
        {
            BOMActionRules consumptionType = (BOMActionRules)consumptionTypePropertyInstance.ResolveEnum(context, context.ParentObjectRunSpace, runIndex);
            if (consumptionType == BOMActionRules.None)
            {
                return;
            }
            // && binds tighter than ||, so the material is resolved for SpecificMaterial, or for
            // MaterialFromBOM when the BOM group handle has no target or the BOM handle's flag
            // resolves false. In both cases the material handle must also have a target, or the
            // material is null.
            InventoryRunSpace material = (consumptionType == BOMActionRules.SpecificMaterial || consumptionType == BOMActionRules.MaterialFromBOM && (!bomGroupNamePropertyInstance.HasTarget() || !bomNamePropertyInstance.ResolveFlag(context, context.ParentObjectRunSpace, runIndex))) && materialNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(context, materialNamePropertyInstance, runIndex, false, false) : null;
            // Only MaterialFromBOM resolves a BOM and only MaterialsFromBOMGroup resolves a BOM
            // group. For the other types these stay null.
            BillOfMaterialsRunSpace billOfMaterialsRunSpace = consumptionType == BOMActionRules.MaterialFromBOM && bomNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsRunSpace, ElementPropertyInstance>(context, bomNamePropertyInstance, runIndex, false, false) : null;
            BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = consumptionType == BOMActionRules.MaterialsFromBOMGroup && bomGroupNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsGroupRunSpace, ElementPropertyInstance>(context, bomGroupNamePropertyInstance, runIndex, false, false) : null;
            // With no site type handle target, the enum's default value is used. That value
            // reaches the switch below like any other, and a value outside the three listed cases
            // gives a null site.
            InventorySiteType inventorySiteType = inventorySiteTypePropertyInstance.HasTarget() ? (InventorySiteType)inventorySiteTypePropertyInstance.ResolveEnum(context, context.ParentObjectRunSpace, runIndex) : default(InventorySiteType);
            FixedObjectRunSpace siteObject;
            switch (inventorySiteType)
            {
                case InventorySiteType.AssociatedObject:
                    siteObject = ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(context, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, runIndex, false, false);
                    break;
                case InventorySiteType.ParentObject:
                    siteObject = ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(context, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, runIndex, false, false);
                    break;
                case InventorySiteType.SpecificObject:
                    siteObject = ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(context, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, runIndex, false, false);
                    break;
                default:
                    siteObject = null;
                    break;
            }
            // A missing quantity becomes 0. AddMaterialConstraint drops quantities at or below 0,
            // so SpecificMaterial then builds nothing. BOM components whose quantity is not per
            // owner run still use their own base quantity.
            double materialQuantity = quantityPropertyInstance.HasTarget() ? (double)quantityPropertyInstance.Resolve(context, context.ParentObjectRunSpace, runIndex) : 0d;
            string lotID;
            if (!lotIDPropertyInstance.HasTarget())
            {
                lotID = string.Empty;
            }
            else
            {
                // The lot ID is the text form of whatever the expression resolves to. A missing
                // handle gives an empty lot ID.
                lotID = lotIDPropertyInstance.Resolve(context, context.ParentObjectRunSpace, runIndex).ToString();
            }
            switch (consumptionType)
            {
                case BOMActionRules.SpecificMaterial:
                    // No BOM range or component is passed, so this constraint belongs to no
                    // allocation unit.
                    AddMaterialConstraint(context, constraintLogicRunSpace, constrainedObject, material, siteObject, (BomGroupQuantityRange)null, (ComponentQuantityRange)null, lotID, materialQuantity, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                    return;
                // Both parts of this case can run for one row. A resolved BOM adds a component
                // group with one unit for its root group. A resolved material adds constraints for
                // its ReturnQueue entries.
                case BOMActionRules.MaterialFromBOM:
                    if (billOfMaterialsRunSpace != null)
                    {
                        // The component group is keyed by logic element and runIndex, so this
                        // row's group can be found again with FindComponentGroup. Dictionary.Add
                        // throws if the same row already has a group before ClearAll runs.
                        AllocationUnit bomInputsRun = CreateComponentGroup(constraintLogicRunSpace, runIndex, GetObjectContext(), constrainedObject, (BillOfMaterialsGroupRunSpace)null, lotID).AddUnit(billOfMaterialsRunSpace.GetRootGroup());
                        using (ReadOnlyListView<ComponentQuantityRange>.ListViewEnumerator components = billOfMaterialsRunSpace.ComponentRows.GetListEnumerator())
                        {
                            while (components.MoveNext())
                            {
                                ComponentQuantityRange component = components.CurrentItem;
                                // A per-owner-run component multiplies its base quantity by the
                                // row quantity, and other components use the base quantity alone.
                                // Example: base 2 and row quantity 5 give 10 per owner run, or 2
                                // otherwise. The component's own anchor material and site replace
                                // the row's site.
                                MaterialAvailabilityConstraint run = AddMaterialConstraint(context, constraintLogicRunSpace, constrainedObject, component.GetAnchorRunSpace(), component.SiteSpace, (BomGroupQuantityRange)null, component, lotID, component.GetQuantityType() == ComponentQuantityType.PerOwnerObjectRun ? component.GetBaseQuantity() * materialQuantity : component.GetBaseQuantity(), loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                                // Only constraints that were actually built join the unit. A zero
                                // quantity or missing inventory returns null and leaves the unit
                                // without that requirement.
                                if (run != null)
                                {
                                    bomInputsRun.AddRequirement(run);
                                }
                            }
                        }
                    }
                    if (material == null)
                    {
                        return;
                    }
                    // Each ReturnQueue entry names a material and a factor, and the constraint is
                    // built for that entry's material, not the row's material. Example: factor 0.5
                    // with row quantity 4 gives 2. All entries use the row's site.
                    for (int i = 0; i < material.ReturnQueue.Count; i++)
                    {
                        AddMaterialConstraint(context, constraintLogicRunSpace, constrainedObject, material.ReturnQueue[i].Item1, siteObject, (BomGroupQuantityRange)null, (ComponentQuantityRange)null, lotID, material.ReturnQueue[i].Item2 * materialQuantity, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                    }
                    return;
                case BOMActionRules.MaterialsFromBOMGroup:
                    // An unresolved group builds nothing, and no component group is registered for
                    // the row.
                    if (billOfMaterialsGroupRunSpace == null)
                    {
                        return;
                    }
                    // One component group for the whole row, with one unit per group row. Each
                    // unit collects the constraints of that BOM's components, and the BOM range is
                    // passed to each constraint.
                    AllocationGroup bomGroupRun = CreateComponentGroup(constraintLogicRunSpace, runIndex, GetObjectContext(), constrainedObject, billOfMaterialsGroupRunSpace, lotID);
                    using (ReadOnlyListView<BomGroupQuantityRange>.ListViewEnumerator groups = billOfMaterialsGroupRunSpace.GroupRows.GetListEnumerator())
                    {
                        while (groups.MoveNext())
                        {
                            BomGroupQuantityRange bomRange = groups.CurrentItem;
                            AllocationUnit bomInputsRun = bomGroupRun.AddUnit(bomRange);
                            using (ReadOnlyListView<ComponentQuantityRange>.ListViewEnumerator components = bomRange.ComponentSpace.ComponentRows.GetListEnumerator())
                            {
                                while (components.MoveNext())
                                {
                                    ComponentQuantityRange component = components.CurrentItem;
                                    MaterialAvailabilityConstraint run = AddMaterialConstraint(context, constraintLogicRunSpace, constrainedObject, component.GetAnchorRunSpace(), component.SiteSpace, bomRange, component, lotID, component.GetQuantityType() == ComponentQuantityType.PerOwnerObjectRun ? component.GetBaseQuantity() * materialQuantity : component.GetBaseQuantity(), loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                                    if (run != null)
                                    {
                                        bomInputsRun.AddRequirement(run);
                                    }
                                }
                            }
                        }
                    }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Builds and files one material constraint, or returns null when it builds none. A
        /// quantity at or below 0 returns null and, when trace is on, writes why, with placeholders
        /// for missing names. A null material, or no inventory for the material at the site, also
        /// returns null without recording anything. Scope is read from the constraint after
        /// Initialize, because Initialize receives the scope handle and sets ConstraintScope.
        /// </summary>
        private MaterialAvailabilityConstraint AddMaterialConstraint(ExecutionContext tokenRunSpaceContext, ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace ownerObjectRunSpace, InventoryRunSpace material, FixedObjectRunSpace siteObject, BomGroupQuantityRange bomGroupRange, ComponentQuantityRange component, string lotID, double quantity, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int runIndex)
        {
            if (quantity <= 0d)
            {
                if (GetObjectContext().TraceFlag)
                {
                    // Placeholders stand in for a missing material, site, lot, group name,
                    // component parent or BOM group, so the message formats even for rows from the
                    // material grid, which carry no BOM data.
                    string message = string.Format(ResourceStrings.MaterialConstraintSkippedTrace(), new object[]
                    {
                        ownerObjectRunSpace.HierarchicalName,
                        quantity,
                        material?.HierarchicalName ?? "<none>",
                        !string.IsNullOrEmpty(lotID) ? lotID : "<unspecified>",
                        siteObject?.HierarchicalName ?? "<none>",
                        !string.IsNullOrEmpty(component?.GetGroupName()) ? component.GetGroupName() : "<unspecified>",
                        component?.GetParentRunSpace()?.HierarchicalName ?? "<none>",
                        bomGroupRange?.GetBomGroupRunSpace()?.HierarchicalName ?? "<none>"
                    });
                    GetObjectContext().traceMethod(GetObjectContext(), ScopeKind.Scope0, message);
                }
                return null;
            }
            InventoryTracker inventoryTracker;
            if (material == null)
            {
                inventoryTracker = null;
            }
            else
            {
                // The logic run space is the lookup context when present. Rows from the material
                // grid have none and use the passed context instead.
                ExecutionContext inventoryContext = constraintLogicRunSpace;
                inventoryTracker = material.GetInventoryFor(inventoryContext ?? tokenRunSpaceContext, siteObject);
            }
            if (inventoryTracker != null)
            {
                inventoryTrackers.Add(inventoryTracker);
                MaterialAvailabilityConstraint materialCheckRun;
                // Reuses the pooled instance at the current count when one exists and appends a
                // new one otherwise. Example: after ClearAll with 3 pooled, the first 3
                // constraints reuse them and the 4th is new.
                if (materialConstraintCount < materialConstraintPool.Count)
                {
                    materialCheckRun = materialConstraintPool[materialConstraintCount];
                }
                else
                {
                    materialCheckRun = new MaterialAvailabilityConstraint(this);
                    materialConstraintPool.Add(materialCheckRun);
                }
                materialConstraintCount++;
                materialCheckRun.Initialize(constraintLogicRunSpace, ownerObjectRunSpace, inventoryTracker, bomGroupRange, component, lotID, quantity, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
                allConstraints.Add(materialCheckRun);
                if (materialCheckRun.ConstraintScope == ConstraintScope.AtEvent)
                {
                    eventConstraints.Add(materialCheckRun);
                }
                else
                {
                    requestConstraints.Add(materialCheckRun);
                }
                return materialCheckRun;
            }
            return null;
        }

        /// <summary>
        /// Resource rows go through one seize request shared by the manager. It is rented on the
        /// first row with the object context and that row's constrained object, and later rows
        /// reuse it as it is. If TrySeizeWithProperties returns false, no constraint is built and
        /// the counter is not advanced. Only type, name, list, count, units, goal, value and
        /// condition are passed, and every other option is Empty.
        /// </summary>
        private void AddResourceConstraint(ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace constrainedObject, ElementHandle<EnumGridProperty> resourceTypePropertyInstance, ElementHandle<CollectionArgument> resourceNamePropertyInstance, ElementHandle<PropertyGrid.CollectionReference> resourceListNamePropertyInstance, ElementHandle<EnumGridProperty> selectionGoalPropertyInstance, ElementHandle<NumericExpression> selectionValueExpressionPropertyInstance, ElementHandle<NumericExpression> numberOfResourcesPropertyInstance, ElementHandle<NumericExpression> unitsPerResourcePropertyInstance, ElementHandle<NumericExpression> selectionConditionPropertyInstance, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int runIndex)
        {
            seizeRequest = seizeRequest ?? GetContext().GetSeizeRequestPool().Rent(GetObjectContext(), constrainedObject, (EnumGridProperty)null, (NumericExpression)null, (NumericExpression)null, false);
            if (!seizeRequest.TrySeizeWithProperties(constraintLogicRunSpace, resourceTypePropertyInstance, resourceNamePropertyInstance, resourceListNamePropertyInstance, ElementHandle<EnumGridProperty>.Empty, numberOfResourcesPropertyInstance, unitsPerResourcePropertyInstance, selectionGoalPropertyInstance, selectionValueExpressionPropertyInstance, selectionConditionPropertyInstance, ElementHandle<NumericExpression>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<ItemSelectionValue>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<EnumGridProperty>.Empty, ElementHandle<NumericExpression>.Empty, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<NumericExpression>.Empty, runIndex, false))
            {
                return;
            }
            ResourceAvailabilityConstraint resourceCheckRun;
            if (resourceConstraintCount < resourceConstraintPool.Count)
            {
                resourceCheckRun = resourceConstraintPool[resourceConstraintCount];
            }
            else
            {
                resourceCheckRun = new ResourceAvailabilityConstraint(this);
                resourceConstraintPool.Add(resourceCheckRun);
            }
            resourceConstraintCount++;
            // The entry at the active count minus one is taken as the one this row's call added,
            // so each constraint is tied to its own entry in the shared request.
            resourceCheckRun.Initialize(constraintLogicRunSpace, constrainedObject, seizeRequest.RequestView[seizeRequest.GetActiveCount() - 1], loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
            allConstraints.Add(resourceCheckRun);
            if (resourceCheckRun.ConstraintScope == ConstraintScope.AtEvent)
            {
                eventConstraints.Add(resourceCheckRun);
                return;
            }
            requestConstraints.Add(resourceCheckRun);
        }

        /// <summary>
        /// Builds a condition constraint only when the expression handle has a target and its text
        /// resolves to a non-empty string. Otherwise the row adds nothing. Both the text and the
        /// handle are passed to Initialize. The monitored event is resolved from the row's event
        /// handle. Pool reuse and scope filing follow the same pattern as the other builders.
        /// </summary>
        private void AddExpressionConstraint(ExecutionContext context, ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace constrainedObject, ElementHandle<NumericExpression> conditionExpressionPropertyInstance, ElementHandle<LogExpressions.EventDefinition> monitoringEventNamePropertyInstance, ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance, ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance, ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance, ElementHandle<EnumGridProperty> constraintScopePropertyInstance, ElementHandle<NumericExpression> requestedItemConditionPropertyInstance, int runIndex)
        {
            string conditionExpressionString = conditionExpressionPropertyInstance.HasTarget() ? conditionExpressionPropertyInstance.ResolveText(context, context.ParentObjectRunSpace, runIndex, true, false) : string.Empty;
            if (string.IsNullOrEmpty(conditionExpressionString))
            {
                return;
            }
            EventSource monitoredEvent = ElementResolver.ResolveEventByProperty(context, monitoringEventNamePropertyInstance, runIndex);
            ExpressionConstraint conditionCheckRun;
            if (expressionConstraintCount < expressionConstraintPool.Count)
            {
                conditionCheckRun = expressionConstraintPool[expressionConstraintCount];
            }
            else
            {
                conditionCheckRun = new ExpressionConstraint(this);
                expressionConstraintPool.Add(conditionCheckRun);
            }
            expressionConstraintCount++;
            conditionCheckRun.Initialize(constraintLogicRunSpace, constrainedObject, conditionExpressionString, conditionExpressionPropertyInstance, monitoredEvent, loggingConstraintTypePropertyInstance, loggingConstraintItemPropertyInstance, loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance, requestedItemConditionPropertyInstance, runIndex);
            allConstraints.Add(conditionCheckRun);
            if (conditionCheckRun.ConstraintScope == ConstraintScope.AtEvent)
            {
                eventConstraints.Add(conditionCheckRun);
                return;
            }
            requestConstraints.Add(conditionCheckRun);
        }

        /// <summary>
        /// Returns the cached list for parentObject, or builds one from the request constraints
        /// whose IsBlocked returns true for this object and item. The new list comes from the
        /// recycled stack when possible. It is cached under the object alone, and constraints added
        /// after caching are not included until ClearAll empties the cache.
        /// </summary>
        private List<ConstraintBase> GetRequestConstraints(ObjectRunSpace parentObject, ColumnValue requestedItem)
        {
            List<ConstraintBase> list;
            if (requestConstraintsByObject.TryGetValue(parentObject, out list))
            {
                return list;
            }
            list = constraintListPool.Count > 0 ? constraintListPool.Pop() : new List<ConstraintBase>();
            foreach (ConstraintBase run in requestConstraints)
            {
                if (run.IsBlocked(parentObject, requestedItem))
                {
                    list.Add(run);
                }
            }
            // Add cannot throw here, because the TryGetValue above showed the key is missing.
            requestConstraintsByObject.Add(parentObject, list);
            return list;
        }

        /// <summary>
        /// Event scope is cleared before request scope. Each call clears tracker usage and the
        /// matching counter table.
        /// </summary>
        private void ResetAllScopes()
        {
            ResetScope(ConstraintScope.AtEvent);
            ResetScope(ConstraintScope.AtRequest);
        }

        /// <summary>
        /// Every tracked inventory drops its usage for this scope, then the scope's counter table
        /// is cleared. A scope other than AtEvent or AtRequest clears tracker usage only.
        /// </summary>
        private void ResetScope(ConstraintScope constraintScope)
        {
            foreach (InventoryTracker inventoryTracker in inventoryTrackers)
            {
                inventoryTracker.ClearConstraintUsage(constraintScope);
            }
            switch (constraintScope)
            {
                case ConstraintScope.AtEvent:
                    eventScopeCounts.Clear();
                    return;
                case ConstraintScope.AtRequest:
                    requestScopeCounts.Clear();
                    return;
            }
        }

        /// <summary>
        /// A null requestingObject resets the stock results of the event-scope material
        /// constraints. Otherwise it resets those in the cached request list for that object, and
        /// does nothing if none is cached yet. Only constraints that implement IMaterialRequirement
        /// are touched. Each one has its last check result set to null and its availability reset.
        /// </summary>
        private void ClearStockAvailability(ObjectRunSpace requestingObject)
        {
            if (requestingObject == null)
            {
                foreach (ConstraintBase run in eventConstraints)
                {
                    IMaterialRequirement materialRun = run as IMaterialRequirement;
                    if (materialRun != null)
                    {
                        materialRun.StockAvailabilityCheckResult = null;
                        materialRun.StockAvailability.Reset();
                    }
                }
            }
            else
            {
                List<ConstraintBase> list;
                if (requestConstraintsByObject.TryGetValue(requestingObject, out list))
                {
                    foreach (ConstraintBase run in list)
                    {
                        IMaterialRequirement materialRun = run as IMaterialRequirement;
                        if (materialRun != null)
                        {
                            materialRun.StockAvailabilityCheckResult = null;
                            materialRun.StockAvailability.Reset();
                        }
                    }
                }
            }
        }
    }
}
