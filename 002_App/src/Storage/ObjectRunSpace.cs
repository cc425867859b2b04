/*
 * Builds and drives the run-time state of one placed model object: the constructor creates run
 * spaces for the definition's elements, nodes, child objects, processes, tables and input
 * parameters. Clear, Initialize, Activate, statistics reporting and the interface-process triggers
 * then walk that tree depth first. Cost changes are pushed as deltas to every ancestor cost
 * center. Seize and release calls keep per-object SeizeRecord lists in step with the resource's
 * ResourceCapacity. The object's size is driven by an optional numeric size-index state. Element,
 * link, network, size and location additions are routed down the tree to the object whose
 * definition owns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AddInLoading;
using AllocationModel;
using App.Collections;
using App.Experiments;
using App.Inventory;
using Bindings;
using Buffers;
using Definitions;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using PeriodicStatistics;
using Properties;
using Properties2;
using PropertyGrid;
using Routing;
using Scheduling;
using Schedules;
using Support;
using Tables;
using Textures;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ErrorReporter = Properties.ErrorReporter;

namespace Storage
{
    /// <summary>
    /// An independently placed object within a Facility, such as a Node or Resource.
    /// </summary>
    internal class ObjectRunSpace : ElementRunSpace, ITokenRunContext, ICostCenter, IEquatable<ObjectRunSpace>
    {
        /// <summary>
        /// Tokens currently held by this object. Each token's Priority doubles as its index in this
        /// list, which AddToken and RemoveToken keep in step so removal costs constant time.
        /// </summary>
        readonly List<TokenRunSpace2> tokenList = new List<TokenRunSpace2>(4);

        /// <summary>
        /// The queue items associated with this object.
        /// </summary>
        protected readonly List<QueueItemLink> QueueItemList = new List<QueueItemLink>(4);

        /// <summary>
        /// The set of agents attached to this object.
        /// </summary>
        public readonly HashSet<PopulationAgent> AttachedTokens = new HashSet<PopulationAgent>();

        /// <summary>
        /// Seizures this object holds on resources, in seize order. ReleaseUnits walks it forwards
        /// or backwards to pick which seizure gives up units first. Clear empties it for every mode
        /// except Mode3.
        /// </summary>
        readonly List<SeizeRecord> seizeRecords = new List<SeizeRecord>(4);

        /// <summary>
        /// Read-only views over the private lists, created once in the constructor. Callers see
        /// later additions and removals without being able to change the lists themselves.
        /// </summary>
        public readonly ReadOnlyListView<TokenRunSpace2> Tokens;
        public readonly ReadOnlyListView<QueueItemLink> QueueItems;
        public readonly ReadOnlyListView<SeizeRecord> ActiveSeizures;

        /// <summary>
        /// Every child array stays null when the definition has no entries of that kind, so all
        /// later loops over them check for null first.
        /// </summary>
        public ObjectRunSpace(ObjectRunSpace parent, ModelRun run, IExportContext2 element) : base(parent, run, element)
        {
            // Takes the next number from the run context's id sequence. Because SetOrdinal also
            // seeds the hash code, this must run before the instance is placed in any hashed
            // collection.
            this.SetOrdinal(base.GetRunContext().FirstIdSequence().Next());
            this.Tokens = ReadOnlyListExtensions.AsReadOnly(this.tokenList);
            this.QueueItems = ReadOnlyListExtensions.AsReadOnly(this.QueueItemList);
            this.ActiveSeizures = ReadOnlyListExtensions.AsReadOnly(this.seizeRecords);
            // The cast is not checked; the element's definition is expected to be an
            // ObjectDefinition.
            var objectDefinition = element.definition as ObjectDefinition;
            var elements = objectDefinition.Elements;
            var processes = objectDefinition.Processes;
            var childObjects = objectDefinition.ModelObjects;
            var nodes = objectDefinition.FacilityNodes;
            // Only the slot array is sized here; its entries are left null for other code to fill.
            if (objectDefinition.transferPointsList().Count > 0)
                this.NodeSlots = new TransferNode[objectDefinition.transferPointsList().Count];
            // Run spaces are created in definition order: elements, then nodes, then child
            // objects, then processes. An index into any of these arrays therefore matches the
            // position of its element in the definition's list.
            if (elements.Count > 0)
            {
                this.ElementRunSpaces = new ElementRunSpace[elements.Count];
                int index = 0;
                foreach (ModelElement modelElement in elements)
                    this.ElementRunSpaces[index++] = modelElement.CreateElementRunSpace(this, run);
            }
            if (nodes.Count > 0)
            {
                this.NodeRunSpaces = new TransferNode[nodes.Count];
                int index = 0;
                foreach (FacilityNode node in nodes)
                    this.NodeRunSpaces[index++] = (TransferNode)node.CreateElementRunSpace(this, run);
            }
            if (childObjects.Count > 0)
            {
                this.ChildObjects = new ObjectRunSpace[childObjects.Count];
                int index = 0;
                foreach (IExportContext2 child in childObjects)
                    this.ChildObjects[index++] = (ObjectRunSpace)child.CreateElementRunSpace(this, run);
            }
            if (processes.Count > 0)
            {
                this.ProcessRunSpaces = new StepSequence[processes.Count];
                int index = 0;
                foreach (ProcessElement process in processes)
                {
                    // A slot is still taken for a process that is null or in use, so positions in
                    // ProcessRunSpaces keep matching the definition's process list. Consumers must
                    // skip null entries, as ForEachChild and GetReportedStatistics do.
                    if (process != null && !process.IsInUse())
                        this.ProcessRunSpaces[index++] = (StepSequence)process.CreateElementRunSpace(this, run);
                    else
                        this.ProcessRunSpaces[index++] = null;
                }
                // The interface-process lookups resolve run spaces through this object, so this
                // runs only after ProcessRunSpaces is filled, and only when the definition has at
                // least one process.
                this.CacheInterfaceProcessRunSpaces();
            }
            // One table run space per bound table, made by the table's change tracker for this
            // object. Initialize later replays the table rows and may restore kept values into
            // these.
            if (objectDefinition.GetScheduleHelper().Count > 0)
            {
                this.Behaviors = new RunSpaceCollection[objectDefinition.GetScheduleHelper().Count];
                int index = 0;
                foreach (BoundTable table in objectDefinition.GetScheduleHelper())
                    this.Behaviors[index++] = table.GetChangeTracker().CreateRunSpace(this, run);
            }
            // One accumulator per input parameter returned by the index helper, in the same order.
            if (objectDefinition.GetIndexHelper().Count > 0)
            {
                this.Bindings = new SampleAccumulator[objectDefinition.GetIndexHelper().Count];
                int index = 0;
                foreach (InputParameter parameter in objectDefinition.GetIndexHelper())
                    this.Bindings[index++] = parameter.CreateSampleAccumulator();
            }
            // Only objects whose definition enables resource logic get a ResourceCapacity. Every
            // ResourceState() caller that may meet a plain object must handle null.
            if (objectDefinition.ResourceLogic)
                this.resourceCapacity = new ResourceCapacity(this);
            // Subscribes last, after all children exist. Any change to the cost state then pushes
            // its delta to the ancestors through OnCostChanged.
            this.Cost.AddSubscription(new RuleVisitor(this.OnCostChanged), default(StateInstance.NotificationScope?));
        }

        /// <summary>
        /// The ordinal may be changed later, but the hash code is fixed by the first non-zero value
        /// given to SetOrdinal.
        /// </summary>
        int ordinal;
        [System.Runtime.CompilerServices.SpecialName]
        public int GetOrdinal()
        { return this.ordinal; }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOrdinal(int y)
        {
            this.ordinal = y;
            // A zero ordinal leaves the seed unset, so the next non-zero ordinal still seeds it.
            // Once seeded, later SetOrdinal calls do not change GetHashCode.
            if (this.hashSeed == 0)
                this.hashSeed = y;
        }

        /// <summary>
        /// Kept apart from the ordinal so the hash code does not change when the ordinal is
        /// reassigned while the instance sits in a HashSet or dictionary key.
        /// </summary>
        int hashSeed;

        /// <inheritdoc />
        public override int GetHashCode() => this.hashSeed.GetHashCode();

        /// <inheritdoc />
        public override bool Equals(object y) => this == y;

        /// <inheritdoc />
        public bool Equals(ObjectRunSpace y) => this == y;

        /// <summary>
        /// The child facility elements of this object or null if there are none.
        /// </summary>
        public ElementRunSpace[] ElementRunSpaces;

        /// <summary>
        /// The process run spaces of this object or null if there are none.
        /// </summary>
        public StepSequence[] ProcessRunSpaces;

        /// <summary>
        /// The node run spaces of this object or null if there are none.
        /// </summary>
        public TransferNode[] NodeRunSpaces;

        /// <summary>
        /// The child objects of this object or null if there are none.
        /// </summary>
        public ObjectRunSpace[] ChildObjects;

        /// <summary>
        /// The table run spaces of this object or null if there are none.
        /// </summary>
        public RunSpaceCollection[] Behaviors;

        /// <summary>
        /// The node slots of this object or null if there are none.
        /// </summary>
        public TransferNode[] NodeSlots;

        /// <summary>
        /// The sample accumulators of this object's input parameters or null if there are none.
        /// </summary>
        public SampleAccumulator[] Bindings;

        /// <summary>
        /// The child objects of this object that are links.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public IEnumerable<LinkElement2> GetChildLinks() => this.ChildObjects?.OfType<LinkElement2>() ?? Enumerable.Empty<LinkElement2>();
        /// <summary>
        /// Set only while ResetState resets the Cost state, so OnCostChanged ignores the
        /// notification that the reset raises.
        /// </summary>
        bool resettingCost;
        /// <summary>
        /// Lazily resolved by ParentCostCenter. Clear sets it back to null for every mode except
        /// Mode3, so resolution happens again on the next run.
        /// </summary>
        protected ICostCenter CachedParentCostCenter;
        [System.Runtime.CompilerServices.SpecialName]
        public NetworkRunSpace GetGlobalNetwork() => this.FindNetworkRunSpace();
        [System.Runtime.CompilerServices.SpecialName]
        NetworkRunSpace FindNetworkRunSpace()
        {
            int attachedNetworkCount = this.ElementRunSpaces.Where(child => child is NetworkRunSpace && child.Name == NetworkDefinition.GlobalScope).Count();
            return attachedNetworkCount > 0 ? (NetworkRunSpace)this.ElementRunSpaces[0] : null;
        }
        /// <summary>
        /// The size state of this object.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public BoxSizeValue GetSizeState() => (BoxSizeValue)this.StateRunSpaces[1];
        /// <summary>
        /// The state accessors read fixed positions in the base class's StateRunSpaces: 1 is the
        /// size, 2 the allocation queue, 3 the current capacity and 4 the cost. The allocation
        /// queue uses 'as' and yields null on a type mismatch; the others use casts and throw.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public QueueState<ResourceAvailabilityChecker> GetAllocationQueue() => this.StateRunSpaces[2] as QueueState<ResourceAvailabilityChecker>;
        [System.Runtime.CompilerServices.SpecialName]
        public IntegerCell GetCurrentCapacityState() => (IntegerCell)this.StateRunSpaces[3];
        /// <summary>
        /// Represents the <see cref="CostValues"/> instance that tracks cost statistics for this object.
        /// </summary>
        public CostValues Cost => (CostValues)this.StateRunSpaces[4];
        /// <summary>
        /// The capacity-changed event is the first entry of the base's event run spaces.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public EventSource GetCapacityChangedEvent() => this.EventRunSpaces[0];

        /// <summary>
        /// Only a reset of the Cost state is wrapped. The flag stops OnCostChanged from pushing the
        /// reset's jump in cost up to the ancestors; any other state is reset directly.
        /// </summary>
        protected override void ResetState(StateInstance y)
        {
            if (y == this.Cost)
            {
                this.resettingCost = true;
                base.ResetState(y);
                this.resettingCost = false;
            }
            else
                base.ResetState(y);
        }

        /// <summary>
        /// The display name resolved from the object's display name expression, or the default display name.
        /// </summary>
        public override string DisplayName
        {
            // Evaluates the definition's display-name expression inside run-context scopes, plus
            // an expression-observer scope when an observer is present.
            get
            {
                using (NestingCounter.CounterScope scope = base.GetRunContext().GetAllRunSpaces())
                {
                    using (NestingCounter.CounterScope nestedScope = base.GetRunContext().RootRunSpaceAccessor().CreateScope())
                    {
                        // The observer accessor may return null. A null resource in a using
                        // statement is allowed, so the scope is simply skipped then.
                        using (base.GetRunContext().ExpressionObserverAccessor()?.BeginScope(string.Concat("Resolve Display Name (", this.ElementDefinition.InstanceName, ")"), this.ElementDefinition))
                        {
                            try
                            {
                                NumericExpression expression = (this.ElementDefinition as IExportContext2).GetDisplayNameProperty();
                                // The expression is evaluated only when HasValueFor reports 1.
                                // Otherwise the code falls through to the default display name.
                                if (expression.HasValueFor(this, this.ParentRunSpace) == 1)
                                {
                                    ExpressionValue value = (ExpressionValue)expression.Evaluate(this, this.ParentRunSpace);
                                    // A non-string result, such as a number, is not converted; it
                                    // also falls back to the base display name.
                                    if (value.ResultType == Dorvetec.ExpressionResultType.String)
                                        return value.GetString();
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing expression does not propagate. It is reported as a
                                // runtime warning naming this object's hierarchical name and the
                                // exception message, and the default name is returned.
                                base.GetRunContext().runtimeWarningHandler(this, new RuntimeWarning("Object_FailedDisplayNameResolution"), null, ResourceStrings.WarningObjectFailedDisplayNameHeading(), string.Format(ResourceStrings.WarningObjectFailedDisplayNameContent(), this.HierarchicalName, ex.Message), null);
                            }
                        }
                    }
                }
                // Reached when no value is defined, the value is not a string, or evaluation
                // threw.
                return base.DisplayName;
            }
        }

        /// <summary>
        /// Pushes only the change since the last propagation. For example, if the last propagated
        /// cost was 100 and the cost is now 130, each ancestor gets +30, and a rate change from 2
        /// to 5 adds +3 to each ancestor's rate.
        /// </summary>
        void OnCostChanged(StateInstance y)
        {
            if (this.resettingCost)
                return;
            // These last-propagated values are advanced by MarkPropagated at the end, so a
            // repeated notification without a real change pushes zero deltas.
            var aa = this.Cost.GetLastPropagatedCost();
            var ab = this.Cost.GetLastPropagatedCostRate();
            var ac = this.Cost.GetCost() - aa;
            var ad = this.Cost.GetCostRate() - ab;
            // MoveToParent advances before each read, so the first cost center updated is the
            // parent; this object's own cost is not updated again here.
            using (CostCenterEnumerator ancestors = CostCenterExtensions.EnumerateAncestors(this).CreateEnumerator())
            {
                while (ancestors.MoveToParent())
                    ancestors.GetCurrentCostCenter().UpdateCostStateAndRate(ac, ad);
            }
            // Must follow the ancestor loop. Marking earlier would make the next notification
            // compute its delta from the wrong base.
            this.Cost.MarkPropagated();
        }


        /// <summary>
        /// By default the parent cost center is the facility this object sits in; subclasses may
        /// choose another.
        /// </summary>
        protected virtual ICostCenter DefaultParentCostCenter => this.CurrentFacilityRunSpace;
        /// <summary>
        /// Resolved once and then cached. The root gets no parent cost center and stays null. A
        /// non-root object uses the definition's parent-cost-center property, or the default when
        /// that resolves to null.
        /// </summary>
        public ICostCenter ParentCostCenter
        { 
            get 
            {
                // A null cache means either the first call or the root. For the root, the
                // resolution below is skipped every time, so null is returned.
                if (this.CachedParentCostCenter == null)
                {
                    // Records whether the default was used. The flag lives in stateFlags, which
                    // Clear resets together with the cache.
                    if (!base.IsRoot())
                    {
                        this.CachedParentCostCenter = ElementResolver.ResolveCostCenter(this, (this.ElementDefinition as IExportContext2).GetParentCostCenterProperty());
                        // Once a cache exists and RefreshesCostCenter is set, the default is read
                        // again on every call, so a changed facility is picked up.
                        this.SetUsesDefaultCostCenter(this.CachedParentCostCenter == null);
                        if (this.UsesDefaultCostCenter())
                            this.CachedParentCostCenter = this.DefaultParentCostCenter;
                    }
                }
                else if (this.RefreshesCostCenter())
                    this.CachedParentCostCenter = this.DefaultParentCostCenter;
                // May be null for the root.
                return this.CachedParentCostCenter;
            }
        }

        /// <summary>
        /// Updates the internal cost state and cost rate at the time of the method call. The update is based on the 
        /// current cost rate from the start of the method, and the cost rate update passed in.
        /// </summary>
        /// <param name="costDelta">A value to add to the current value of cost</param>
        /// <param name="costRateDeltaPerSec">A value to be added to the current value of the cost rate</param>
        public void UpdateCostStateAndRate(double costDelta, double costRateDeltaPerSec)
        { this.Cost.SetCostAndRate(this.Cost.GetCost() + costDelta, DoubleExtensions.SnapToZero(this.Cost.GetCostRate() + costRateDeltaPerSec, 1e-08)); }
        /// <summary>
        /// The effective cost rate at the current time.
        /// </summary>
        public virtual double GetEffectiveCostRate() => this.Cost.GetCostRate();
        /// <summary>
        /// Simulation time in hours, set by Initialize when its first argument is true.
        /// </summary>
        double creationTime;
        [System.Runtime.CompilerServices.SpecialName]
        public double CreationTime() => this.creationTime;
        /// <summary>
        /// Plain objects report run initialization as their creation reason; subclasses may report
        /// another.
        /// </summary>
        public virtual Dorvetec.ObjectCreationReason CreationReason => Dorvetec.ObjectCreationReason.RunInitialization;


        /// <summary>
        /// Clears the object and its children based upon the reason specified.
        /// </summary>
        public override void Clear(DisplayMode y)
        {
            // The four named modes reuse the static delegates declared at the bottom instead of
            // allocating a closure per call. Any other mode builds a closure that passes the mode
            // on.
            switch (y)
            {
                case DisplayMode.Mode0:
                    this.ForEachChild(clearMode0);
                    break;
                case DisplayMode.Mode1:
                    this.ForEachChild(clearMode1);
                    break;
                case DisplayMode.Mode2:
                    this.ForEachChild(clearMode2);
                    break;
                case DisplayMode.Mode3:
                    this.ForEachChild(clearMode3);
                    break;
                default:
                    this.ForEachChild(it => it.Clear(y));
                    break;
            }
            // Table run spaces also get HandleReset with the same mode; null table slots are
            // skipped.
            if (this.Behaviors != null)
                foreach (var ab3 in this.Behaviors)
                    ab3?.HandleReset(y);
            // Mode3 clears the children and tables but keeps this object's per-run state: flags,
            // seizures, pending transfers, the cached cost center, the size-index subscription,
            // attached agents, the initialized status and the handlers of the initialized and
            // seized events.
            if (y != DisplayMode.Mode3)
            {
                this.ClearStateFlags();
                this.seizeRecords.Clear();
                this.pendingTransfers = null;
                this.CachedParentCostCenter = null;
                this.ResetSizeIndex();
                this.AttachedTokens.Clear();
                this.isInitialized = false;
                this.initialized = null;
                this.seized = null;
            }
            // The base class is cleared last, after children and local state.
            base.Clear(y);
        }
        /// <summary>
        /// Calls ClearParent on every direct child reached by ForEachChild, then repeats the whole
        /// walk in each child object, so the entire subtree is visited.
        /// </summary>
        internal void ResetRecursively()
        {
            this.ForEachChild(clearParent);
            if (this.ChildObjects != null)
                foreach (var ab3 in this.ChildObjects)
                    ab3.ResetRecursively();
        }
        /// <summary>
        /// Appends the token and stores its index in Priority. For example, with two tokens already
        /// held, the new one gets Priority 2.
        /// </summary>
        internal void AddToken(TokenRunSpace2 y)
        {
            y.Priority = this.tokenList.Count;
            this.tokenList.Add(y);
        }
        /// <summary>
        /// Swap-remove. The last token moves into the removed token's slot and takes over its
        /// Priority, then the list shrinks. For example, removing Priority 0 from [A,B,C] gives
        /// [C,B], with C's Priority set to 0. The order of tokens is not kept.
        /// </summary>
        internal void RemoveToken(TokenRunSpace2 y)
        {
            if (y.Priority < this.tokenList.Count - 1)
            {
                this.tokenList[y.Priority] = this.tokenList[this.tokenList.Count - 1];
                this.tokenList[y.Priority].Priority = y.Priority;
            }
            // When the removed token was already last, the swap is skipped and only this removal
            // runs.
            this.tokenList.RemoveAt(this.tokenList.Count - 1);
        }
        internal void AddQueueItem(QueueItemLink y)
        {
            // The stored index lets RemoveQueueItem remove the item in constant time by swapping
            // in the last item.
            y.AssociatedObjectQueueItemListIndex = this.QueueItemList.Count;
            this.QueueItemList.Add(y);
            // This records the cost reading at entry; RemoveQueueItem turns it into the cost
            // accrued while the item was here.
            y.CostValue = this.Cost.GetCost();
        }
        /// <summary>
        /// Reverses AddQueueItem. The item is taken from the list by swap-remove using its stored
        /// index, and its CostValue becomes the cost accrued while it was associated.
        /// </summary>
        internal void RemoveQueueItem(QueueItemLink y)
        {
            // The last item is removed directly. A negative stored index skips list removal but
            // still updates CostValue below.
            if (y.AssociatedObjectQueueItemListIndex == this.QueueItemList.Count - 1)
            {
                this.QueueItemList.RemoveAt(y.AssociatedObjectQueueItemListIndex);
            }
            else if (y.AssociatedObjectQueueItemListIndex >= 0)
            {
                // Moves the last item into the vacated slot and updates its stored index. For
                // example, removing index 0 from [A,B,C] leaves [C,B], with C's index set to 0.
                var aa = this.QueueItemList[this.QueueItemList.Count - 1];
                aa.AssociatedObjectQueueItemListIndex = y.AssociatedObjectQueueItemListIndex;
                this.QueueItemList.RemoveAt(this.QueueItemList.Count - 1);
                this.QueueItemList[aa.AssociatedObjectQueueItemListIndex] = aa;
            }
            // For example, if the cost read 40 at AddQueueItem and reads 55 now, CostValue becomes
            // 15.
            y.CostValue = this.Cost.GetCost() - y.CostValue;
        }
        /// <summary>
        /// Indicates if there are any queue items at a location with the specified queue state type.
        /// </summary>
        public bool HasQueueItemInState(Dorvetec.Containers.QueueStateType y)
        {
            // Linear scan over all queue items. It returns on the first match and returns false
            // for an empty list.
            foreach (var ac in this.QueueItemList)
                if (ac.ParentQueueStateType == y)
                    return true;
            return false;
        }

        /// <summary>
        /// Reports the cost and resource statistics of this object and of its children.
        /// </summary>
        public override void GetReportedStatistics(IStatisticsArchive y)
        {
            // Nothing is reported, including the children and base statistics, when the base says
            // not to report or when this is an agent population's static parent.
            if (base.ShouldReportStatistics() && !this.IsAgentPopulationStaticParent)
            {
                // A zero total cost is reported with Mode0 and any other value with Mode1. The
                // same rule, using > 0, is applied to each resource figure below.
                var mode = this.Cost.GetCost() == 0 ? StatisticsMode.Mode0 : StatisticsMode.Mode1;
                y.ReportStatistic(ElementStatisticNames.TotalCost, SummaryStatisticNames.Total, FlowStatisticNames.Costs, this, this.Cost.GetCost(), ObjectLabels.ObjectLabel, mode, Dorvetec.DorvetecEnums.UnitType.Currency);

                // Resource statistics are added only for objects with resource logic. The
                // utilization and capacity rows share one mode, chosen by whether any units were
                // ever allocated.
                if (this.ResourceState() is ResourceCapacity bE)
                {
                    mode = bE.TotalAllocatedAmount() > 0 ? StatisticsMode.Mode1 : StatisticsMode.Mode0;
                    var ab = FlowStatisticNames.Capacity;
                    var ac = ObjectLabels.ResourceLabel;
                    var ad = ElementStatisticNames.UnitsUtilized;
                    y.ReportStatistic(ad, SummaryStatisticNames.Average, ab, this, bE.AverageUtilized(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    y.ReportStatistic(ad, SummaryStatisticNames.Minimum, ab, this, bE.LowestUtilized(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    y.ReportStatistic(ad, SummaryStatisticNames.Maximum, ab, this, bE.HighestUtilized(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    ad = ElementStatisticNames.ScheduledUtilization;
                    y.ReportStatistic(ad, SummaryStatisticNames.Percent, ab, this, bE.UtilizationPercent(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    ad = ElementStatisticNames.UnitsAllocated;
                    y.ReportStatistic(ad, SummaryStatisticNames.Total, ab, this, bE.TotalAllocatedAmount(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    ad = ElementStatisticNames.UnitsScheduled;
                    y.ReportStatistic(ad, SummaryStatisticNames.Average, ab, this, bE.AverageCapacity(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    y.ReportStatistic(ad, SummaryStatisticNames.Minimum, ab, this, bE.LowestCapacity(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    y.ReportStatistic(ad, SummaryStatisticNames.Maximum, ab, this, bE.HighestCapacity(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Unspecified);
                    // The two cost rows switch to the Costs category and each picks its own mode
                    // from its own accumulated value.
                    ab = FlowStatisticNames.Costs;
                    mode = bE.AccumulatedCost() > 0 ? StatisticsMode.Mode1 : StatisticsMode.Mode0;
                    ad = ElementStatisticNames.IdleCost;
                    y.ReportStatistic(ad, SummaryStatisticNames.Total, ab, this, bE.AccumulatedCost(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Currency);
                    mode = bE.AccumulatedAllocationCost() > 0 ? StatisticsMode.Mode1 : StatisticsMode.Mode0;
                    ad = ElementStatisticNames.UsageCostCharged;
                    y.ReportStatistic(ad, SummaryStatisticNames.Total, ab, this, bE.AccumulatedAllocationCost(), ac, mode, Dorvetec.DorvetecEnums.UnitType.Currency);
                }
                // Children report after this object, in the order elements, processes, nodes,
                // child objects. Only the process array may hold null entries, so only it is
                // null-checked per entry.
                if (this.ElementRunSpaces != null)
                    foreach (var statCat in this.ElementRunSpaces)
                        statCat.GetReportedStatistics(y);

                if (this.ProcessRunSpaces != null)
                    foreach (var y4 in this.ProcessRunSpaces)
                        y4?.GetReportedStatistics(y);

                if (this.NodeRunSpaces != null)
                    foreach (var y3 in this.NodeRunSpaces)
                        y3.GetReportedStatistics(y);

                if (this.ChildObjects != null)
                    foreach (var y2 in this.ChildObjects)
                        y2.GetReportedStatistics(y);

                // Base statistics come last, after all children.
                base.GetReportedStatistics(y);
            }
        }

        /// <inheritdoc />
        public override bool ReportStateStatistics(StateInstance q) => (object)q != this.GetAllocationQueue();

        /// <inheritdoc />
        public override ObjectRunSpace GetStatisticsDataSourceIntelligentObject() => this;

        /// <summary>
        /// Resets all state flags.
        /// </summary>
        protected void ClearStateFlags() => this.stateFlags = StateFlags.None;
        /// <summary>
        /// Bit set holding the four boolean settings exposed by the Is/Set and
        /// UsesDefault/Refreshes accessors below. ClearStateFlags resets all of them at once.
        /// </summary>
        StateFlags stateFlags;
        /// <summary>
        /// True only when every bit of the argument is set.
        /// </summary>
        bool HasFlag(StateFlags y) => (this.stateFlags & y) == y;
        /// <summary>
        /// Sets or clears the given bits without touching the others.
        /// </summary>
        void SetFlag(StateFlags y, bool aa) { if (aa) this.stateFlags |= y; else this.stateFlags &= ~y; }
        /// <summary>
        /// Each member is a single distinct bit, so the flags can be combined freely.
        /// </summary>
        [Flags] protected enum StateFlags { None = 0b0, LogResourceUsage = 0b1, UsesDefaultCostCenter = 0b10, RefreshesCostCenter = 0b100, ReportsStatistics = 0b1000, }
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsLogResourceUsage() => this.HasFlag(StateFlags.LogResourceUsage);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetLogResourceUsage(bool y) => this.SetFlag(StateFlags.LogResourceUsage, y);
        [System.Runtime.CompilerServices.SpecialName]
        public bool UsesDefaultCostCenter() => this.HasFlag(StateFlags.UsesDefaultCostCenter);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetUsesDefaultCostCenter(bool y) => this.SetFlag(StateFlags.UsesDefaultCostCenter, y);
        [System.Runtime.CompilerServices.SpecialName]
        public bool RefreshesCostCenter() => this.HasFlag(StateFlags.RefreshesCostCenter);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetRefreshesCostCenter(bool y) => this.SetFlag(StateFlags.RefreshesCostCenter, y);
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsReportingStatistics() => this.HasFlag(StateFlags.ReportsStatistics);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetReportingStatistics(bool y) => this.SetFlag(StateFlags.ReportsStatistics, y);

        /// <summary>
        /// Handlers for agent attachment. The add and remove methods below update this field
        /// without a lock.
        /// </summary>
        EventHandler<TokenEventArgs> agentAttached;
        /// <summary>
        /// Event that occurs when an agent is attached to this object.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AddAgentAttachedHandler(EventHandler<TokenEventArgs> y)
        {
            // Lock-free update. Read the current delegate, build the combined one, and publish it
            // with CompareExchange only if the field still holds what was read. If another thread
            // changed it in between, retry from the new value so neither change is lost.
            var aa = this.agentAttached;
            EventHandler<TokenEventArgs> ab;
            do
            {
                ab = aa;
                var ac = (EventHandler<TokenEventArgs>)Delegate.Combine(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.agentAttached, ac, ab);
            }
            while (aa != ab);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveAgentAttachedHandler(EventHandler<TokenEventArgs> y)
        {
            var aa = this.agentAttached;
            EventHandler<TokenEventArgs> ab;
            do
            {
                ab = aa;
                var ac = (EventHandler<TokenEventArgs>)Delegate.Remove(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.agentAttached, ac, ab);
            }
            while (aa != ab);
        }
        /// <summary>
        /// The field is read once through '?.', so a concurrent removal cannot null it between the
        /// check and the call.
        /// </summary>
        void RaiseAgentAttached(PopulationAgent y) => this.agentAttached?.Invoke(this, new TokenEventArgs(y));
        /// <summary>
        /// Adds an agent to this object's set of attached agents.
        /// </summary>
        public void AttachToken(PopulationAgent y)
        {
            // Adding an agent already in the set leaves the set unchanged, but the flag is still
            // set and the event still fires.
            this.AttachedTokens.Add(y);
            // Turns on resource-usage logging for the agent; DetachToken turns it off.
            y.SetLogResourceUsage(true);
            this.RaiseAgentAttached(y);
        }

        /// <summary>
        /// Detachment handlers, updated with the same compare-and-swap retry loop as agentAttached.
        /// </summary>
        EventHandler<TokenEventArgs> agentDetached;
        /// <summary>
        /// Event that occurs when an agent is detached from this object.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AddAgentDetachedHandler(EventHandler<TokenEventArgs> y)
        {
            var aa = this.agentDetached;
            EventHandler<TokenEventArgs> ab;
            do
            {
                ab = aa;
                var ac = (EventHandler<TokenEventArgs>)Delegate.Combine(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.agentDetached, ac, ab);
            }
            while (aa != ab);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveAgentDetachedHandler(EventHandler<TokenEventArgs> y)
        {
            var aa = this.agentDetached;
            EventHandler<TokenEventArgs> ab;
            do
            {
                ab = aa;
                var ac = (EventHandler<TokenEventArgs>)Delegate.Remove(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.agentDetached, ac, ab);
            }
            while (aa != ab);
        }

        /// <summary>
        /// Raised even when the agent was not attached, since the result of the set removal is not
        /// checked.
        /// </summary>
        void RaiseAgentDetached(PopulationAgent y) => this.agentDetached?.Invoke(this, new TokenEventArgs(y));
        /// <summary>
        /// Removes an agent from this object's set of attached agents.
        /// </summary>
        public void DetachToken(PopulationAgent y)
        {
            // Removing an agent that is not in the set does nothing to the set.
            this.AttachedTokens.Remove(y);
            y.SetLogResourceUsage(false);
            this.RaiseAgentDetached(y);
        }

        /// <summary>
        /// Run spaces of the five interface processes, found once by
        /// CacheInterfaceProcessRunSpaces. A field stays null when the definition has no such
        /// process or its run space is not a StepSequence.
        /// </summary>
        StepSequence onRunInitializedProcess, onCreatedProcess, onDestroyingProcess, onRunWarmUpEndingProcess, onRunEndingProcess;
        protected virtual void CacheInterfaceProcessRunSpaces()
        {
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            var y = runTimeRootContainerElement.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunInitialized);
            // The '?.' keeps the field null when the definition returns no process for this kind.
            this.onRunInitializedProcess = ((ModelElement)y)?.FindRunSpace(this) as StepSequence;
            var aa = runTimeRootContainerElement.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnCreated);
            this.onCreatedProcess = ((ModelElement)aa)?.FindRunSpace(this) as StepSequence;
            var ab = runTimeRootContainerElement.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnDestroying);
            this.onDestroyingProcess = ((ModelElement)ab)?.FindRunSpace(this) as StepSequence;
            var ac = runTimeRootContainerElement.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunWarmUpEnding);
            this.onRunWarmUpEndingProcess = ((ModelElement)ac)?.FindRunSpace(this) as StepSequence;
            var ad = runTimeRootContainerElement.GetInterfaceProcess(Dorvetec.Containers.ObjectInterfaceProcess.OnRunEnding);
            this.onRunEndingProcess = ((ModelElement)ad)?.FindRunSpace(this) as StepSequence;
        }

        internal void RunOnRunInitializedProcess()
        {
            // Each Run method executes its process for this object only when the cached run space
            // exists and ResolvesToAlternate returns true; otherwise it does nothing.
            if ((this.onRunInitializedProcess != null) && this.onRunInitializedProcess.ResolvesToAlternate())
                this.onRunInitializedProcess.ExecuteEntity(this, null, null, null, null, default(ColumnValue), false, false);
        }
        internal void RunOnCreatedProcess()
        {
            if ((this.onCreatedProcess != null) && this.onCreatedProcess.ResolvesToAlternate())
                this.onCreatedProcess.ExecuteEntity(this, null, null, null, null, default(ColumnValue), false, false);
        }
        internal void RunOnDestroyingProcess()
        {
            if ((this.onDestroyingProcess != null) && this.onDestroyingProcess.ResolvesToAlternate())
                this.onDestroyingProcess.ExecuteEntity(this, null, null, null, null, default(ColumnValue), false, false);
        }
        internal void RunOnRunWarmUpEndingProcess()
        {
            if ((this.onRunWarmUpEndingProcess != null) && this.onRunWarmUpEndingProcess.ResolvesToAlternate())
                this.onRunWarmUpEndingProcess.ExecuteEntity(this, null, null, null, null, default(ColumnValue), false, false);
        }
        internal void RunOnRunEndingProcess()
        {
            // Also skipped when the model context dispatches in Deferred mode.
            if ((this.onRunEndingProcess != null) && this.onRunEndingProcess.ResolvesToAlternate() && this.GetModelContext().GetDispatchMode() != Constraints.Calendar.DispatchMode.Deferred)
            {
                // Unlike the other interface processes, this call passes true as the seventh
                // argument.
                this.onRunEndingProcess.ExecuteEntity(this, null, null, null, null, default(ColumnValue), true, false);
                // Tokens still held by the process after execution mean it did not finish at once.
                // Such a delay is reported as an error.
                if (this.onRunEndingProcess.TokenCount() > 0)
                {
                    // Follows the first token's chain of waiters, always taking the first waiter,
                    // down to the token that waits on no one. That token's name, trace name and
                    // owner go into the error message.
                    var y = this.onRunEndingProcess.FirstToken();
                    while (y.Waiters.Count > 0)
                        y = y.Waiters[0].RunSpace;
                    ErrorReporter.ReportErrorInContext(this, string.Format(ResourceStrings.ErrorOnRunEndingProcessDelayedTokenDetected(), this.onRunEndingProcess.HierarchicalName, y.Name, y.traceInfo.TraceName, y.GetOwner().HierarchicalName));
                }
            }
        }

        /// <summary>
        /// Depth-first pre-order walk. This object runs first, then its nodes, then its child
        /// objects, each of which repeats the walk. The walk stops at any level once ShouldContinue
        /// returns false.
        /// </summary>
        internal virtual void InitiateAllOnRunInitializedProcesses()
        {
            if (base.GetRunContext().ShouldContinue() == false)
                return;
            this.RunOnRunInitializedProcess();
            if (this.NodeRunSpaces != null)
                for (var i = 0; i < this.NodeRunSpaces.Length; i++)
                    this.NodeRunSpaces[i].InitiateAllOnRunInitializedProcesses();
            if (this.ChildObjects != null)
                for (var i = 0; i < this.ChildObjects.Length; i++)
                    this.ChildObjects[i].InitiateAllOnRunInitializedProcesses();
        }

        /// <summary>
        /// Runs no process of its own in this base class; it only passes the call down through the
        /// child objects. Nodes are not visited.
        /// </summary>
        internal virtual void InitiateAllOnCreatedProcesses()
        {
            if (this.ChildObjects != null)
                for (var i = 0; i < this.ChildObjects.Length; i++)
                    this.ChildObjects[i].InitiateAllOnCreatedProcesses();
        }

        /// <summary>
        /// Same walk and stop rule as InitiateAllOnRunInitializedProcesses, for the warm-up-ending
        /// process.
        /// </summary>
        internal virtual void InitiateAllOnRunWarmUpEndingProcesses()
        {
            if (base.GetRunContext().ShouldContinue() == false)
                return;
            this.RunOnRunWarmUpEndingProcess();
            if (this.NodeRunSpaces != null)
                for (var i = 0; i < this.NodeRunSpaces.Length; i++)
                    this.NodeRunSpaces[i].InitiateAllOnRunWarmUpEndingProcesses();
            if (this.ChildObjects != null)
                for (var i = 0; i < this.ChildObjects.Length; i++)
                    this.ChildObjects[i].InitiateAllOnRunWarmUpEndingProcesses();
        }

        /// <summary>
        /// Same walk for the run-ending process. Each object's own check for undelivered tokens
        /// happens before its nodes and children run.
        /// </summary>
        internal virtual void InitiateAllOnRunEndingProcesses()
        {
            if (base.GetRunContext().ShouldContinue() == false)
                return;
            this.RunOnRunEndingProcess();
            if (this.NodeRunSpaces != null)
                for (var i = 0; i < this.NodeRunSpaces.Length; i++)
                    this.NodeRunSpaces[i].InitiateAllOnRunEndingProcesses();
            if (this.ChildObjects != null)
                for (var i = 0; i < this.ChildObjects.Length; i++)
                    this.ChildObjects[i].InitiateAllOnRunEndingProcesses();
        }

        /// <summary>
        /// True after ResolveSizeIndex found a size-index state; reset by ResetSizeIndex.
        /// </summary>
        bool sizeIndexAssigned;
        /// <summary>
        /// Links the object's size to the numeric state named by the definition's
        /// current-size-index property, so later changes to that state resize the object.
        /// </summary>
        protected void ResolveSizeIndex()
        {
            var element = this.ElementDefinition as IExportContext2;
            // A property with no state yields null. The object then keeps its fixed size and
            // sizeIndexAssigned stays false.
            StateInstance weight = (StateInstance)element.GetCurrentSizeIndexProperty().ResolveValue(this, this.ParentRunSpace, null);
            if (weight != null)
            {
                // With zero or one size entry there is nothing to switch between. No subscription
                // is made, but sizeIndexAssigned is still set below.
                if (element.GetSizeList().Count > 1)
                {
                    // Using the object's own size state as the index is reported as an error, as
                    // is a non-numeric state. Neither check stops the subscription that follows.
                    if ((object)weight == this.GetSizeState())
                        element.GetCurrentSizeIndexProperty().ReportError(ResourceStrings.ErrorUsingSizeStateAsSizeIndex(), null, this, null);

                    if (weight.ExpressionType != Dorvetec.ExpressionResultType.Number)
                        element.GetCurrentSizeIndexProperty().ReportError(ResourceStrings.ErrorUsingNonNumericStateAsSizeIndex(), null, this, null);
                    // Uses the single cached visitor from GetSizeIndexVisitor, so ResetSizeIndex
                    // can later remove the same subscription.
                    weight.AddSubscription(this.GetSizeIndexVisitor(), default(StateInstance.NotificationScope?));
                    // Applies the current index at once instead of waiting for the first change.
                    this.OnSizeIndexChanged(weight);
                }
                this.sizeIndexAssigned = true;
            }
        }
        /// <summary>
        /// Undoes ResolveSizeIndex. It resolves the same state again and removes the subscription
        /// made with the shared visitor.
        /// </summary>
        protected void ResetSizeIndex()
        {
            var element = this.ElementDefinition as IExportContext2;
            if (element.GetSizeList().Count > 1)
            {
                StateInstance currentEntitySizeWeight = null;
                try
                {
                    // A runtime exception while resolving is swallowed, so a reset during Clear
                    // cannot fail because the index expression no longer resolves.
                    currentEntitySizeWeight = (StateInstance)element.GetCurrentSizeIndexProperty().ResolveValue(this, this.ParentRunSpace, null);
                }
                catch (GalteZa.DorvetecRuntimeException) { }
                if (currentEntitySizeWeight != null)
                    currentEntitySizeWeight.RemoveSubscription(this.GetSizeIndexVisitor(), default(StateInstance.NotificationScope?));
            }
            // Cleared even when no subscription was found.
            this.sizeIndexAssigned = false;
        }
        /// <summary>
        /// The base is initialized first and resource capacity commands run next, both for any pair
        /// of flags. Per-run setup follows only when the first flag is true, then the children,
        /// then restoring kept table values when debugging is allowed.
        /// </summary>
        public override void Initialize(bool y, bool aa)
        {
            base.Initialize(y, aa);
            if (this.resourceCapacity != null)
                this.resourceCapacity.ProcessCapacityCommands(y, aa);
            if (y)
            {
                // Recorded in hours from the model context and exposed through CreationTime().
                this.creationTime = this.GetModelContext().CurrentHours();
                var element = this.ElementDefinition as IExportContext2;
                // Both initial cost expressions are evaluated in the parent's context and cast to
                // double.
                var rate = (double)element.GetInitialCostRateProperty().Evaluate(this, this.ParentRunSpace);
                var value = (double)element.GetInitialCostProperty().Evaluate(this, this.ParentRunSpace);
                // A zero rate and zero cost leave the cost state untouched and push nothing to the
                // ancestors.
                if (rate != 0 || value != 0)
                {
                    this.Cost.InitializeCostAndRate(rate, value);
                    // Called directly so the initial cost reaches the ancestors at once, without
                    // waiting for a later change notification.
                    this.OnCostChanged(this.Cost);
                }
                // Runs after the cost setup and before the schedule rows are processed.
                this.ResolveSizeIndex();
                {
                    var dsv = this.ElementDefinition.definition as ObjectDefinition;
                    // Each bound table processes its rows for this object.
                    if (dsv.GetScheduleHelper().Count > 0)
                        foreach (var t in dsv.GetScheduleHelper())
                            t.ProcessRows(this);
                }
                // A resource that logs usage reports its state to the run context once it is
                // initialized.
                if (this.resourceCapacity != null && this.IsLogResourceUsage())
                    base.GetRunContext().OnResourceStateChanged(this);
            }
            // Both-true and run-only-false cases use the shared static delegates. The remaining
            // pairs use a closure that passes both flags on unchanged.
            if (y && aa)
                this.ForEachChild(initializeRun);
            else if (aa)
                this.ForEachChild(initializeNoRun);
            else
                this.ForEachChild(it => it.Initialize(y, aa));
            // Kept values are restored only when debugging is allowed, and after the children are
            // initialized, so they land on top of the freshly initialized table state.
            if (base.GetRunContext().IsDebuggingAllowed() && this.Behaviors != null)
            {
                for (int i = 0; i < this.Behaviors.Length; i++)
                {
                    RunSpaceCollection jp = this.Behaviors[i];
                    if (jp != null)
                    {
                        BoundTable table = jp.GetHost().GetTable();
                        // Whether a table keeps values depends on the replication index from the
                        // run context.
                        if (table.ShouldKeepValues(base.GetRunContext().ReplicationIndex()))
                        {
                            // The filter decides row by row which values to restore: every row
                            // when the model's table is editable, rows marked Always, and rows
                            // marked OnRunRestart only from the second replication on, that is,
                            // when ReplicationIndex() > 1.
                            table.GetChangeTracker().ApplyValues(jp, row =>
                            {
                                if (table.IsModelEditable())
                                    return true;
                                var option = table.GetModel().GetKeepValuesOption(row);
                                return option == Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.Always
                                    || option == Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.OnRunRestart && base.GetRunContext().ReplicationIndex() > 1;
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Runs the whole start-up sequence for this object in order: initialize itself and its
        /// subtree, mark it initialized and notify listeners, run the created processes, run the
        /// run-initialized processes, then AfterInitialize.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void Activate() { this.Initialize(true, true); this.RaiseInitialized(); this.InitiateAllOnCreatedProcesses(); this.InitiateAllOnRunInitializedProcesses(); this.AfterInitialize(); }
        /// <summary>
        /// Repeats the resource-state notification and then recurses into every child through
        /// ForEachChild.
        /// </summary>
        public override void AfterInitialize()
        {
            if (this.resourceCapacity != null && this.IsLogResourceUsage())
                base.GetRunContext().OnResourceStateChanged(this);
            this.ForEachChild(it => it.AfterInitialize());
        }

        /// <summary>
        /// Handlers called by RaiseInitialized; added and removed with the same compare-and-swap
        /// loop as the agent events.
        /// </summary>
        EventHandler initialized;
        [System.Runtime.CompilerServices.SpecialName]
        public void AddInitializedHandler(EventHandler y)
        {
            EventHandler aa = this.initialized;
            EventHandler ab;
            do
            {
                ab = aa;
                EventHandler ac = (EventHandler)Delegate.Combine(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.initialized, ac, ab);
            }
            while (aa != ab);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveInitializedHandler(EventHandler y)
        {
            EventHandler aa = this.initialized;
            EventHandler ab;
            do
            {
                ab = aa;
                EventHandler ac = (EventHandler)Delegate.Remove(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.initialized, ac, ab);
            }
            while (aa != ab);
        }
        /// <summary>
        /// Sets the flag before invoking handlers, so a handler that reads IsInitialized() already
        /// sees true.
        /// </summary>
        internal void RaiseInitialized() {
            this.isInitialized = true;
            this.initialized?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Set by RaiseInitialized and cleared by Clear for every mode except Mode3.
        /// </summary>
        bool isInitialized;

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsInitialized() => this.isInitialized;

        /// <summary>
        /// Visits direct children in this order: elements, processes, nodes, child objects, then
        /// every run space inside each table run space. Null process, child-object and table slots
        /// are skipped; element and node entries are used without checks.
        /// </summary>
        private void ForEachChild(Action<ElementRunSpace> y)
        {
            if (this.ElementRunSpaces != null)
                foreach (var it in this.ElementRunSpaces)
                    y(it);
            if (this.ProcessRunSpaces != null)
                foreach (var it in this.ProcessRunSpaces)
                    if (it!=null)
                        y(it);
            if (this.NodeRunSpaces != null)
                foreach (var it in this.NodeRunSpaces)
                    y(it);
            if (this.ChildObjects != null)
                foreach (var it in this.ChildObjects)
                    if (it != null)
                        y(it);
            if (this.Behaviors != null)
                foreach (var it in this.Behaviors)
                    if (it != null)
                        it.ForEachRunSpace(y);
        }

        /// <summary>
        /// Records that this object seized ab units of resource aa on behalf of token y (or ad when
        /// given). It charges per-use cost, updates the resource's allocated amount and
        /// reservations, runs the allocated and on-seized processes, logs, raises seized and may
        /// prompt other resources to allocate.
        /// </summary>
        public void SeizeUnits(TokenRunSpace2 y, ObjectRunSpace aa, int ab, double ac, TokenRunSpace2 ad, TaskNode ae, StepSequence af, bool ag, Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod ah, ListReference2 ai, TransferNode aj, StepSequence ak)
        {
            // ad takes precedence over y as the token whose data goes into the seize record. y is
            // still used for tracing and for the process arguments.
            var token = ad ?? y;
            // When the token has table row references, they are merged into a new cache that
            // belongs to the seize record. This keeps the token's references apart from what the
            // record stores.
            var tokenCost = token.GetTableRowReferences() != null ? new RunSpaceTableCache(base.GetRunContext(), null) : null;
            tokenCost?.MergeFrom(token.GetTableRowReferences());
            // Records come from a pool owned by the run context. ReleaseUnits returns each one
            // once its units reach zero. When ae is null, the token's pending transfer is stored
            // instead.
            var seizeConsumptionMetaData = base.GetRunContext().GetSeizeRecordPool().Rent(this, aa, token, ae ?? token.GetPendingTransfer(), ab, ac, ag, ah, ai, aj, tokenCost, ak);
            this.seizeRecords.Add(seizeConsumptionMetaData);
            // The same record is added both here and to the resource's allocated items, and
            // ReleaseUnits removes it from both.
            aa.ResourceState().AddAllocatedItem(seizeConsumptionMetaData);
            // Traces when the acting token has TraceFlag set, or, when there is no token, when
            // this object has it set.
            if (y != null && y.TraceFlag == true || y == null && this.TraceFlag == true)
            {
                string format = ResourceStrings.ObjectSeizedResourceCapacity();
                string traceString = System.String.Format(format, this.HierarchicalName, ab, aa.HierarchicalName);
                traceMethod(y, ScopeKind.Scope0, traceString);
            }

            // Per-use cost is rate times units. For example, a per-use cost of 2.5 and ab = 4
            // gives 10. OnSeize charges it now; OnEntityTransfer defers it to
            // FlushPendingTransfers, and only for TravelingEntity requestors; OnRelease is charged
            // in ReleaseUnits.
            if (ag)
            {
                double assignedRate = aa.ResourceState().GetPerUseCost(seizeConsumptionMetaData.GetRequestTag());
                if (ah == Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.OnSeize)
                    aa.ResourceState().ApplyAllocationCost(this, assignedRate * ab);
                else if (ah == Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.OnEntityTransfer && this is TravelingEntity requestor)
                {
                    requestor.AddPendingTransfer(aa, assignedRate * ab);
                }
            }


            // Allocation is raised before the processes run, so they see the resource's new
            // allocated amount.
            aa.ResourceState().AllocateAmount(ab);

            // Releases the same number of units from this object's reservation on the resource.
            aa.ResourceState().ReleaseReservedAmount(this, ab, y, false, false, true);

            // Taken before the processes run. The Stage1 check at the end uses this value, not one
            // read after the processes.
            var allocationResult = base.GetRunContext().GetSeizeStatus(this, ai, aa, this.CurrentLocationParent);


            // A run setting picks the order of the resource's capacity-allocated process and the
            // caller's on-seized process. Whichever runs first, both receive the same token data.
            if (!base.GetRunContext().RunResourceOnCapacityAllocatedProcessAfterSeizeStepOnSeizedProcess())
            {
                aa.ResourceState().OnCapacityAllocatedProcess()?.ExecuteEntity(this, aa, y?.GetPendingTransfer(), y?.Allocation, y?.GetTableRowReferences(), default(ColumnValue), false, false);

                // In compatibility mode the first two arguments of the on-seized process are
                // swapped, so the resource comes first and this object second.
                af?.ExecuteEntity(base.GetRunContext().OnSeizedProcessCompatibilityMode() ? aa : this, base.GetRunContext().OnSeizedProcessCompatibilityMode() ? this : aa, y?.GetPendingTransfer(), y?.Allocation, y?.GetTableRowReferences(), default(ColumnValue), false, false);
            }
            else
            {
                af?.ExecuteEntity(base.GetRunContext().OnSeizedProcessCompatibilityMode() ? aa : this, base.GetRunContext().OnSeizedProcessCompatibilityMode() ? this : aa, y?.GetPendingTransfer(), y?.Allocation, y?.GetTableRowReferences(), default(ColumnValue), false, false);

                aa.ResourceState().OnCapacityAllocatedProcess()?.ExecuteEntity(this, aa, y?.GetPendingTransfer(), y?.Allocation, y?.GetTableRowReferences(), default(ColumnValue), false, false);
            }

            // Logging is governed by the resource's flag, not by this object's.
            if (aa.IsLogResourceUsage())
            {
                ListReference2 policy = ListReference2.Empty;
                ElementRunSpace contextElement = null;
                // Destination details are used, and then cleared, only when they name this
                // resource as owner. Otherwise the seize is logged with an empty policy and no
                // context element.
                if (this.RecentDestinationDetails != null && this.RecentDestinationDetails.GetOwner() == aa)
                {
                    policy = this.RecentDestinationDetails.GetPolicy();
                    contextElement = this.RecentDestinationDetails.GetElement();
                    this.RecentDestinationDetails = null;
                }
                ((ElementRunSpace)aa).GetRunContext().OnResourceSeized(aa, this, y.GetPendingTransfer()?.InstanceId ?? 0, ab, ai, policy, contextElement);
            }
            // Raised after the seize is fully booked, with the pooled record in the event
            // arguments.
            this.seized?.Invoke(this, new SeizeRecordEventArgs(seizeConsumptionMetaData));

            // On a Stage1 status with a non-empty list, every other resource named in the list is
            // asked to schedule an allocation. The seized resource itself and null entries are
            // skipped.
            if (allocationResult == FactoryStage.Stage1 && !ai.IsEmpty())
            {
                using (var columns = ai.EnumerateColumnInfos(this, ai.GetValue()).GetEnumerator())
                {
                    while (columns.MoveNext())
                    {
                        var processor = columns.Current.GetValue();
                        if (processor != null && processor != aa)
                            processor.ResourceState().ScheduleAllocation();
                    }
                }
            }
        }

        /// <summary>
        /// Handlers for seizes; added and removed with the same compare-and-swap loop as the other
        /// events.
        /// </summary>
        EventHandler<SeizeRecordEventArgs> seized;
        [System.Runtime.CompilerServices.SpecialName]
        public void AddSeizedHandler(EventHandler<SeizeRecordEventArgs> y)
        {
            EventHandler<SeizeRecordEventArgs> aa = this.seized;
            EventHandler<SeizeRecordEventArgs> ab;
            do
            {
                ab = aa;
                EventHandler<SeizeRecordEventArgs> ac = (EventHandler<SeizeRecordEventArgs>)Delegate.Combine(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.seized, ac, ab);
            }
            while (aa != ab);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveSeizedHandler(EventHandler<SeizeRecordEventArgs> y)
        {
            EventHandler<SeizeRecordEventArgs> aa = this.seized;
            EventHandler<SeizeRecordEventArgs> ab;
            do
            {
                ab = aa;
                EventHandler<SeizeRecordEventArgs> ac = (EventHandler<SeizeRecordEventArgs>)Delegate.Remove(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.seized, ac, ab);
            }
            while (aa != ab);
        }

        /// <summary>
        /// Releases the specified number of units of a resource held by this object.
        /// </summary>
        /// <param name="y">The resource to release.</param>
        /// <param name="ab">The number of units to release.</param>
        public void ReleaseUnits(ObjectRunSpace y, int ab, ListReference2 ac) => this.ReleaseUnits(null, y, ab, null, default(Dorvetec.DorvetecEnums.ObjectReleaseOrder), null, ac, false, double.NaN, true);

        /// <summary>
        /// Releases the specified number of units of a resource held by this object and returns the number released.
        /// </summary>
        /// <param name="releaseLocation">The resource to release.</param>
        /// <param name="de">The number of units to release.</param>
        /// <param name="releaseOrderType">This determines which seizures are released first.</param>
        public double ReleaseUnits(TokenRunSpace2 aa, ObjectRunSpace releaseLocation, int de, ResourceRequirement ac, Dorvetec.DorvetecEnums.ObjectReleaseOrder releaseOrderType, StepSequence ae, ListReference2 af, bool ag, double releasedCost, bool ai)
        {
            // Two passes: the first takes units from matching seizures and totals the units and
            // OnRelease cost; the second removes the seizures left with zero units.
            int ab, am;
            var requestedProcessorAmount = de;
            int totalAmountRemoved = 0;
            double totalCostAccrued = 0.0;
            // Only seizures on releaseLocation that match the requirement give up units. With no
            // requirement (ac null), every seizure on the resource matches.
            for (am = 0; am < this.seizeRecords.Count; am++)
            {
                // FirstSeized walks the list from oldest to newest; any other order walks it from
                // newest to oldest.
                SeizeRecord processConsumptionMetaData = this.seizeRecords[(releaseOrderType == Dorvetec.DorvetecEnums.ObjectReleaseOrder.FirstSeized ? am : this.seizeRecords.Count - 1 - am)];
                if (processConsumptionMetaData.GetOrigin() == releaseLocation)
                {
                    if (ac == null || ac.IsMatch(processConsumptionMetaData, false))
                    {
                        // Takes as many units as are still wanted, up to what the seizure holds.
                        // For example, releasing 5 from seizures holding 3 and 4 (FirstSeized)
                        // takes 3 from the first, then 2 from the second, leaving it with 2.
                        ab = System.Math.Min(requestedProcessorAmount, processConsumptionMetaData.GetSequence());
                        processConsumptionMetaData.SetSequence(processConsumptionMetaData.GetSequence() - ab);
                        totalAmountRemoved += ab;

                        // Per-use cost is charged here only for held seizures whose accrual method
                        // is OnRelease. OnSeize and OnEntityTransfer costs were already handled in
                        // SeizeUnits.
                        if (processConsumptionMetaData.IsHeld() && processConsumptionMetaData.GetAccrualMethod() == Dorvetec.DorvetecEnums.SeizePerUseCostAccrualMethod.OnRelease)
                        {
                            double assignedRate = releaseLocation.ResourceState().GetPerUseCost(processConsumptionMetaData.GetRequestTag());
                            totalCostAccrued += assignedRate * ab;
                        }

                        // Stops once the request is met. If the matching seizures hold fewer units
                        // than requested, the loop ends with a smaller total and that total is
                        // returned.
                        requestedProcessorAmount -= ab;
                        if (requestedProcessorAmount == 0)
                            break;
                    }
                }
            }

            // Uses the same trace rule as SeizeUnits: the token's TraceFlag, or this object's when
            // there is no token.
            if (aa != null && aa.TraceFlag == true || aa == null && this.TraceFlag == true)
            {
                string format = ResourceStrings.ObjectReleasedResourceCapacity();
                string traceString = System.String.Format(format, this.HierarchicalName, totalAmountRemoved.ToString(), releaseLocation.HierarchicalName);
                traceMethod(aa, ScopeKind.Scope0, traceString);
            }

            // Called even when the accrued total is zero, that is, when no held OnRelease seizure
            // was touched.
            releaseLocation.ResourceState().ApplyAllocationCost(this, totalCostAccrued);

            // The negative amount lowers the resource's allocated units by exactly the number
            // taken above.
            releaseLocation.ResourceState().AllocateAmount(-totalAmountRemoved);

            // The index advances only when a record is kept, because removing one shifts the next
            // record into the current slot.
            am = 0;
            while (am < this.seizeRecords.Count)
            {
                SeizeRecord current = this.seizeRecords[am];
                if (current.GetSequence() == 0)
                {
                    // A spent record leaves this object's list and the resource's allocated items,
                    // then goes back to the pool for reuse by later SeizeUnits calls.
                    this.seizeRecords.Remove(current);
                    releaseLocation.ResourceState().RemoveAllocatedItem(current);
                    base.GetRunContext().GetSeizeRecordPool().Return(current);
                }
                else
                    am++;
            }
            
            // When ag is set, the released units are turned into a reservation on the resource,
            // together with releasedCost, this object, the token and the list.
            if (ag)
                releaseLocation.ResourceState().AddReservation(totalAmountRemoved, releasedCost, this, aa, af);

            // The run setting decides whether the resource's reservation-cancelled process runs
            // before or after the caller's process. The same choice of order is made in
            // SeizeUnits.
            if (!base.GetRunContext().RunResourceOnCapacityReleasedProcessAfterReleaseStepOnReleasedProcess())
            {
                releaseLocation.ResourceState().OnReservationCancelledProcess()?.ExecuteEntity(this, releaseLocation, aa?.GetPendingTransfer(), aa?.Allocation, aa?.GetTableRowReferences(), default(ColumnValue), false, false);

                ae?.ExecuteEntity(base.GetRunContext().OnReleasedProcessCompatibilityMode() ? releaseLocation : this, base.GetRunContext().OnReleasedProcessCompatibilityMode() ? this : releaseLocation, aa?.GetPendingTransfer(), aa?.Allocation, aa?.GetTableRowReferences(), default(ColumnValue), false, false);
            }
            else
            {
                ae?.ExecuteEntity(base.GetRunContext().OnReleasedProcessCompatibilityMode() ? releaseLocation : this, base.GetRunContext().OnReleasedProcessCompatibilityMode() ? this : releaseLocation, aa?.GetPendingTransfer(), aa?.Allocation, aa?.GetTableRowReferences(), default(ColumnValue), false, false);

                releaseLocation.ResourceState().OnReservationCancelledProcess()?.ExecuteEntity(this, releaseLocation, aa?.GetPendingTransfer(), aa?.Allocation, aa?.GetTableRowReferences(), default(ColumnValue), false, false);
            }
            // Logging is governed by the resource's flag and reports the number of units actually
            // released.
            if (releaseLocation.IsLogResourceUsage())
                ((ElementRunSpace)releaseLocation).GetRunContext().OnResourceReleased(releaseLocation, this, totalAmountRemoved, af);
            // When ai is true the resource allocates its freed capacity at once; otherwise
            // allocation is only scheduled.
            if (ai)
                releaseLocation.ResourceState().AllocateCapacity();
            else
                releaseLocation.ResourceState().ScheduleAllocation();
            // The int total is widened to double.
            return totalAmountRemoved;
        }

        /// <summary>
        /// Can be overridden by derived classes that need to do some additional processing when the owner changes.
        /// </summary>
        protected virtual void OnOwnerChanged(ObjectRunSpace y)
        { }

        /// <summary>
        /// The resource capacity logic of this object, or null if the object has no resource logic.
        /// </summary>
        ResourceCapacity resourceCapacity;
        /// <summary>
        /// Null for objects whose definition has no resource logic.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public ResourceCapacity ResourceState() => this.resourceCapacity;

        /// <summary>
        /// Can be overridden by derived classes that need to do some additional processing when the resource has
        /// been assigned its initial capacity.
        /// </summary>
        public virtual void OnResourceInitialCapacityAssigned(double oldCapacity) { }

        /// <summary>
        /// Can be overridden by derived classes that need to do some additional processing when the resource capacity has changed
        /// during simulation execution.
        /// </summary>
        public virtual void OnResourceCapacityChanged(double previousCapacity) { }


        /// <summary>
        /// Can be overridden by derived classes that need to do some additional processing when the resource capacity allocated has changed
        /// during simulation execution.
        /// </summary>
        public virtual void OnResourceCapacityAllocatedChanged(double previousAllocatedCapacity) { }

        /// <summary>
        /// Can be overridden by derived classes that need to do some additional processing when the resource capacity utilized has changed
        /// during simulation execution.
        /// </summary>
        public virtual void OnResourceCapacityUtilizedChanged(double previousCapacityUtilized) { }

        /// <summary>
        /// Gets the "Log Resource Usage" setting of this object, taking the owning object's setting into account.
        /// </summary>
        public virtual bool GetLogResourceUsageSetting()
        {
            // Inherits from the parent. A parent that is a resource with logging off turns logging
            // off here too. Otherwise (no parent, self-parent, root parent, non-resource parent,
            // or parent logging on) this object's own property decides.
            if (this.ParentRunSpace == null 
                || this.ParentRunSpace == this 
                || ((ElementRunSpace)this.ParentRunSpace).IsRoot() 
                || this.ParentRunSpace.ResourceState() == null 
                || this.ParentRunSpace.GetLogResourceUsageSetting())
            {
                // With a parent, the property is resolved as a boolean in the parent's context. A
                // missing property counts as false.
                if (this.ParentRunSpace != null)
                    return (this.ElementDefinition as IExportContext2).GetLogResourceUsageProperty()?.ResolveBooleanValue(null, this.ParentRunSpace) ?? false;
                // Without a parent there is no context, so only a constant true value counts.
                return (this.ElementDefinition as IExportContext2).GetLogResourceUsageProperty()?.HasTrueValue() ?? false;
            }
            return false;
        }
        /// <summary>
        /// Caches the computed setting in the LogResourceUsage flag read by IsLogResourceUsage().
        /// </summary>
        internal void UpdateLogResourceUsage() => this.SetLogResourceUsage(this.GetLogResourceUsageSetting());

        /// <summary>
        /// Queues a per-use cost charged with the OnEntityTransfer method. The list is created on
        /// first use and dropped by Clear.
        /// </summary>
        internal void AddPendingTransfer(ObjectRunSpace y, double aa)
        {
            if (this.pendingTransfers == null)
                this.pendingTransfers = new List<ResourceTransfer>();
            this.pendingTransfers.Add(new ResourceTransfer(this, y, aa));
        }
        /// <summary>
        /// Charges each queued cost to its target resource on behalf of its source, then empties
        /// the list so nothing is charged twice. The list object is kept for later transfers.
        /// </summary>
        internal void FlushPendingTransfers()
        {
            if (this.pendingTransfers != null)
            {
                for (var i = 0; i < this.pendingTransfers.Count; i++)
                {
                    var requestor = this.pendingTransfers[i].Source();
                    var processor = this.pendingTransfers[i].Target();
                    var cost = this.pendingTransfers[i].Amount();
                    processor.ResourceState().ApplyAllocationCost(requestor, cost);
                }
                this.pendingTransfers.Clear();
            }
        }
        /// <summary>
        /// The base class stores nothing: the getter always returns null and the setter ignores its
        /// value. SeizeUnits therefore only finds details on subclasses that override this.
        /// </summary>
        internal virtual DestinationDetails RecentDestinationDetails { get => null; set { } }

        /// <summary>
        /// Null until AddPendingTransfer first runs and again after Clear.
        /// </summary>
        List<ResourceTransfer> pendingTransfers;

        /// <summary>
        /// The location of the object in the reference coordinate system of the design.
        /// </summary>
        public virtual LocationData Location
        {
            // The root sits at the origin. An object that is its own logical location reads
            // LocationCore, which a subclass must override. Otherwise the location of the object
            // used as the logical location is returned, which may follow a chain of such objects.
            get
            {
                if (base.IsRoot())
                    return LocationData.Origin;
                else if (this.ObjectUsedAsMyLogicalLocation == this)
                    return this.LocationCore;
                else
                    return this.ObjectUsedAsMyLogicalLocation.Location;
            }
        }

        /// <summary>
        /// Sets the object's location. Not supported by this base class.
        /// </summary>
        public virtual void SetLocation(LocationData y, LocationMode aa) => throw new NotSupportedException();
        /// <summary>
        /// The location of the object. Not supported by this base class.
        /// </summary>
        protected virtual LocationData LocationCore => throw new NotSupportedException();

        /// <summary>
        /// The distance between this object and the specified parameter, or NaN
        /// if the object is not contained within the same facility object as this one.
        /// </summary>
        /// <param name="y">The destination object.</param>
        public double GetDistanceToObject(ObjectRunSpace y)
        {
            // Null, or objects whose logical locations are in different facilities, give NaN
            // instead of a distance.
            if (y == null)
                return Double.NaN;

            if (this.ObjectUsedAsMyLogicalLocation.CurrentFacilityRunSpace != y.ObjectUsedAsMyLogicalLocation.CurrentFacilityRunSpace)
                return Double.NaN;
            // Straight-line distance, the length of the difference between the two locations.
            return this.GetDistanceToLocation(y.Location);
        }

        /// <summary>
        /// Returns the distance between this object's location and the location argument.
        /// </summary>
        /// <param name="y">A location specified in world coordinates.</param>
        public double GetDistanceToLocation(LocationData y) => (this.Location - y).Magnitude();
        /// <summary>
        /// Returns the distance from this object to a node, or returns NaN if these locations
        /// are in different facilities.
        /// </summary>
        public virtual double GetShortestPathDistanceToNode(TransferNode y)
        {
            // The base class uses the straight-line distance to the node; subclasses may override
            // it with a path distance.
            if (y == null)
                return Double.NaN;
            else
                return this.GetDistanceToObject(y);
        }

        /// <summary>
        /// Get the runspace for the logical location representing this element.
        /// </summary>
        public virtual ObjectRunSpace ObjectUsedAsMyLogicalLocation => this;
        /// <summary>
        /// Get the runspace of the object that is the current location parent.
        /// </summary>
        public virtual ObjectRunSpace CurrentLocationParent => this.ParentRunSpace;
        /// <summary>
        /// Get the runspace of the current parent object.
        /// </summary>
        public virtual ObjectRunSpace CurrentParentObjectRunSpace => this.ParentRunSpace;
        /// <summary>
        /// Get the runspace of the current facility.
        /// </summary>
        public virtual ObjectRunSpace CurrentFacilityRunSpace => this.ParentRunSpace;
        /// <summary>
        /// True if supports Facility view; otherwise false.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool HasFacilityView() => (this.ElementDefinition.definition as ObjectDefinition).SupportsFacilityView;
        /// <summary>
        /// Specific ordering for creation, clone, intialization, etc.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public int GetObjectLevel() => (this.ElementDefinition.definition as ObjectDefinition).GetNestingLevel();

        /// <summary>
        /// Called when an entity enters a Station.
        /// </summary>
        internal virtual void NotifyEntityEnteredStation(TravelingEntity y, Station2 aa) { }

        /// <summary>
        /// Called when an entity exits a Station.
        /// </summary>
        internal virtual void NotifyEntityExitedStation(TravelingEntity y, Station2 aa) { }

        /// <summary>
        /// Called when an entity is transferred back into the current Station.
        /// </summary>
        internal virtual void NotifyEntityTransferredBackIntoCurrentStation(TravelingEntity y, Station2 aa) { }

        /// <summary>
        /// Indicates whether this object has movement characteristics.
        /// </summary>
        public virtual bool HasMovementCharacteristics { get { return false; } }

        /// <summary>
        /// The current number of movement suspensions of the object.
        /// </summary>
        public virtual int CurrentNumberMovementSuspensions { get { return 0; } }

        /// <summary>
        /// Suspends the object.
        /// </summary>
        public virtual void SuspendMovement() { }

        /// <summary>
        /// Resumes the object.
        /// </summary>
        public virtual void ResumeMovement() { }

        /// <summary>
        /// Created once on demand so that subscription and unsubscription use the same instance.
        /// </summary>
        RuleVisitor sizeIndexVisitor;
        [System.Runtime.CompilerServices.SpecialName]
        RuleVisitor GetSizeIndexVisitor()
        {
            if (this.sizeIndexVisitor == null)
                this.sizeIndexVisitor = new RuleVisitor(this.OnSizeIndexChanged);
            return this.sizeIndexVisitor;
        }

        /// <summary>
        /// Subclasses return false to ignore size-index changes; the base always handles them.
        /// </summary>
        protected virtual bool HandleCurrentSizeIndexChanged() => true;

        /// <summary>
        /// Applies the size entry chosen by the index state to the size state, then raises
        /// sizeChanged. The event fires even when no entry could be chosen.
        /// </summary>
        void OnSizeIndexChanged(StateInstance y)
        {
            if (!this.HandleCurrentSizeIndexChanged())
                return;
            PlacedValue aa = PlacedValue.Empty;
            if (this.TryGetPlacedValue(y, out aa))
                this.GetSizeState().SetSize(aa.Y, aa.X, aa.Z);
            // Raised whether or not the size was updated.
            this.sizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Maps a numeric state value to an entry of the definition's size list. Non-numeric values
        /// and an empty list give false and an empty value.
        /// </summary>
        bool TryGetPlacedValue(StateInstance y, out PlacedValue aa)
        {
            if (y.ExpressionValue.ResultType == Dorvetec.ExpressionResultType.Number)
            {
                // The cast truncates toward zero, so 2.7 picks entry 2 and -0.5 becomes 0.
                var ab = (int)y.ExpressionValue.GetNumber();
                var ac = (this.ElementDefinition as IExportContext2).GetSizeList();
                // Clamps into range. With three entries, 5 becomes 2 and -3 becomes 0. With an
                // empty list the result is 0, which the next check rejects.
                ab = System.Math.Max(0, System.Math.Min(ab, ac.Count - 1));
                if (ab >= 0 && ab < ac.Count)
                {
                    aa = ac[ab];
                    return true;
                }
            }
            aa = PlacedValue.Empty;
            return false;
        }


        /// <summary>
        /// Handlers for size changes; added and removed with the same compare-and-swap loop as the
        /// other events.
        /// </summary>
        EventHandler sizeChanged;
        /// <summary>
        /// Event that occurs when the object's current size index has changed.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AddSizeChangedHandler(EventHandler y)
        {
            EventHandler aa = this.sizeChanged;
            EventHandler ab;
            do
            {
                ab = aa;
                EventHandler ac = (EventHandler)Delegate.Combine(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.sizeChanged, ac, ab);
            }
            while (aa != ab);
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveSizeChangedHandler(EventHandler y)
        {
            EventHandler aa = this.sizeChanged;
            EventHandler ab;
            do
            {
                ab = aa;
                EventHandler ac = (EventHandler)Delegate.Remove(ab, y);
                aa = System.Threading.Interlocked.CompareExchange(ref this.sizeChanged, ac, ab);
            }
            while (aa != ab);
        }

        /// <summary>
        /// Reports whether ResolveSizeIndex found a size-index state.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsSizeIndexAssigned() => this.sizeIndexAssigned;

        /// <summary>
        /// The length of the object's physical size.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public double SizeLength() => this.GetSize(GetSizeState(), SizeKind.Length);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSizeLength(double y) => this.GetSizeState().SetLength(y);

        [System.Runtime.CompilerServices.SpecialName]
        public double SizeHeight() => this.GetSize(GetSizeState(), SizeKind.Height);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSizeHeight(double y) => this.GetSizeState().SetWidth(y);

        [System.Runtime.CompilerServices.SpecialName]
        public double SizeWidth() => this.GetSize(GetSizeState(), SizeKind.Width);
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSizeWidth(double y) => this.GetSizeState().SetHeight(y);
        internal enum SizeKind { Length, Height, Width, }

        /// <summary>
        /// The size of the object along the specified dimension.
        /// </summary>
        internal virtual double GetSize(BoxSizeValue y, SizeKind aa) =>
            aa switch
            {
                SizeKind.Length => y.Length(),
                SizeKind.Height => y.Width(),
                SizeKind.Width => y.Height(),
                _ => throw new ArgumentException()
            };
        /// <summary>
        /// The base size never changes over time, so its rate is zero; subclasses with growing or
        /// shrinking sizes may override this.
        /// </summary>
        internal virtual double GetSizeRateOfChange(BoxSizeValue y, SizeKind aa) => 0;
        internal virtual double GetSizeVolume(BoxSizeValue y) => y.Volume();
        /// <summary>
        /// Empty hooks that subclasses can override to react before and after a size change.
        /// </summary>
        internal virtual void NotifySizeChanging(double y, double aa, double ab) { }

        internal virtual void NotifySizeChanged(BoxSizeValue y) { }

        /// <summary>
        /// The 'Orientation' shown in the Properties window.
        /// </summary>
        public virtual double OrientationYaw
        {
            // Takes the orientation from the current size entry when the size-index state resolves
            // to one; otherwise it uses the definition's Yaw.
            get
            {
                var element = this.ElementDefinition as IExportContext2;
                StateInstance yawEpsFromCurrentState = (StateInstance)element.GetCurrentSizeIndexProperty().ResolveValue(this, this.ParentRunSpace, null);
                if (yawEpsFromCurrentState != null)
                {
                    PlacedValue orientationForSizeWhenApplicable = PlacedValue.Empty;
                    if (this.TryGetPlacedValue(yawEpsFromCurrentState, out orientationForSizeWhenApplicable))
                        return orientationForSizeWhenApplicable.Value;
                }
                return element.Yaw;
            }
        }

        /// <summary>
        /// Plain objects do not roll.
        /// </summary>
        public virtual double OrientationRoll => 0;
        /// <summary>
        /// Gets the current orientation of this object.
        /// </summary>
        public virtual Direction3D OrientationDirection => Direction3D.FromAngles(this.OrientationYaw, 0);
        
        public override ObjectRunSpace AssociatedObjectRunSpace => this;

        public override ObjectRunSpace ContextObjectRunSpace => this;

        public override ModelElement MyElementInstance => this.ElementDefinition;

        /// <summary>
        /// An object is not a token, so the token run context reports no token for it.
        /// </summary>
        TokenRunSpace2 ITokenRunContext.TokenRunSpace => null;

        ObjectRunSpace ITokenRunContext.AssociatedObjectRunSpace => this;

        /// <summary>
        /// Called when an element instance was added within the component runtime structure.
        /// </summary>
        public void AddElementInstance(ModelElement y)
        {
            // If the added element belongs directly to this object's definition, a run space is
            // added here. Otherwise the call goes to every direct node and child object, and each
            // of them applies the same test further down.
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            if (y.Parent == runTimeRootContainerElement)
            {
                y.AddNewRunSpace(this);
            }
            else
            {
                foreach (var it in this.EnumerateDescendants())
                    it.AddElementInstance(y);
            }
        }

        /// <summary>
        /// Called when an element instance was removed within the component runtime structure.
        /// </summary>
        public void RemoveElementInstance(ModelElement y)
        {
            // Mirrors AddElementInstance: the owning object removes the run space and all others
            // pass the call down.
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            if (y.Parent == runTimeRootContainerElement)
            {
                y.RemoveExistingRunSpace(this);
            }
            else
            {
                foreach (var it in this.EnumerateDescendants())
                    it.RemoveElementInstance(y);
            }
        }

        /// <summary>
        /// Called when a link was added within the component runtime structure.
        /// </summary>
        public void AddLink(RouteLink y)
        {
            // The owner initializes the new link's run space as if for a run; other objects pass
            // the call down.
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            if (y.Parent == runTimeRootContainerElement)
                ((((ModelElement)y).FindRunSpace(this) as LinkElement2)).Initialize(true, true);
            else
                foreach (var it in this.EnumerateDescendants())
                    it.AddLink(y);
        }

        /// <summary>
        /// Called when a network was added within the component runtime structure.
        /// </summary>
        public void AddNetwork(NetworkElement y)
        {
            // The owner recomputes all shortest paths of the new network's run space; other
            // objects pass the call down.
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            if (y.Parent == runTimeRootContainerElement)
                (y.FindRunSpace(this) as NetworkRunSpace).UpdatePaths(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType.All, true);
            else
                foreach (var it in this.EnumerateDescendants())
                    it.AddNetwork(y);
        }

        /// <summary>
        /// Adds a link to the networks that contain it and updates their paths.
        /// </summary>
        public void UpdateNetworkPaths(RouteLink y)
        {
            // Works only on networks in this object's own definition; nothing is passed to
            // descendants.
            var dsv = this.ElementDefinition.definition as ObjectDefinition;
            var me = (((ModelElement)y).FindRunSpace(this) as LinkElement2);
            // Returns quietly when the link has no run space in this object.
            if (me == null)
                return;
            // Picks each network whose links-type expression, evaluated for this link in that
            // network's context, gives 1. The link is added to those networks and all their paths
            // are recomputed.
            foreach (NetworkRunSpace f2 in dsv.Connectors.Where(n => n.LinksType().Evaluate(null, (ObjectRunSpace)me, null, n.FindRunSpace(this)).GetNumber() == 1).Select(it => it.FindRunSpace(this)).Cast<NetworkRunSpace>())
            {
                f2.AddLink(me);
                f2.UpdatePaths(Dorvetec.DorvetecEnums.NetworkShortestPathsUpdateType.All, true);
            }
        }

        /// <summary>
        /// Called when an object was added within the component runtime structure; assigns its size.
        /// </summary>
        public void AssignSize(IExportContext2 y)
        {
            // The owner copies the definition's Depth, Width and Height into the new object's size
            // state; other objects pass the call down.
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            if (y.Parent == runTimeRootContainerElement)
                (((ModelElement)y).FindRunSpace(this) as ObjectRunSpace).GetSizeState().SetSize(y.Size.Depth, y.Size.Width, y.Size.Height);
            else
                foreach (var it in this.EnumerateDescendants())
                    it.AssignSize(y);
        }

        /// <summary>
        /// Called when a fixed object was added within the component runtime structure; assigns its location.
        /// </summary>
        internal void AssignLocation(FixedObjectInstance y)
        {
            // The owner applies the definition's location with Assign mode, but only when that run
            // space allows location changes at run time.
            var runTimeRootContainerElement = this.ElementDefinition.definition as ObjectDefinition;
            if ((y.Parent == runTimeRootContainerElement))
            {
                var c = (((ModelElement)y).FindRunSpace(this) as FixedObjectRunSpace);
                if (c.SupportsRuntimeLocationAssignment)
                {
                    c.SetLocation((LocationData)y.Location, LocationMode.Assign);
                }
            }
            else
                foreach (var it in this.EnumerateDescendants())
                    it.AssignLocation(y);
        }

        /// <summary>
        /// Iterator for all contained node and child object runspaces.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public IEnumerable<ObjectRunSpace> EnumerateDescendants()
        {
            // Lazy and one level deep: direct nodes first, then non-null child objects. Deeper
            // levels are reached because the Add/Remove/Assign methods call themselves on each
            // result.
            if (this.NodeRunSpaces != null)
                foreach (var node in this.NodeRunSpaces)
                    yield return node;
            if (this.ChildObjects != null)
                foreach (var child in this.ChildObjects)
                    if (child != null)
                        yield return child;
        }

        /// <summary>
        /// Supplies the data object that RuntimeData() reads back through GetElementData().
        /// </summary>
        protected override GalteZa.IElementData CreateElementData() => new ElementRuntimeData(this);

        [System.Runtime.CompilerServices.SpecialName]
        public GalteZa.IIntelligentObjectRuntimeData RuntimeData() => base.GetElementData() as GalteZa.IIntelligentObjectRuntimeData;
        /// <summary>
        /// Shared delegates let Clear, ResetRecursively and Initialize walk the children without
        /// allocating a closure for the common arguments.
        /// </summary>
        static readonly Action<ElementRunSpace> clearMode0 = it => it.Clear(DisplayMode.Mode0);
        static readonly Action<ElementRunSpace> clearMode1 = it => it.Clear(DisplayMode.Mode1);
        static readonly Action<ElementRunSpace> clearMode2 = it => it.Clear(DisplayMode.Mode2);
        static readonly Action<ElementRunSpace> clearMode3 = it => it.Clear(DisplayMode.Mode3);
        static readonly Action<ElementRunSpace> clearParent = it => it.ClearParent();
        static readonly Action<ElementRunSpace> initializeRun = it => it.Initialize(true, true);
        static readonly Action<ElementRunSpace> initializeNoRun = it => it.Initialize(false, true);
        /// <summary>
        /// The EventArgs used when an agent is attached to or detached from the object.
        /// </summary>
        public class TokenEventArgs : EventArgs
        {
            /// <summary>
            /// The agent being attached or detached, read by handlers through GetToken().
            /// </summary>
            PopulationAgent agent;
            public TokenEventArgs(PopulationAgent y) { this.agent = y; }
            [System.Runtime.CompilerServices.SpecialName]
            public PopulationAgent GetToken() => this.agent;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        public class DestinationDetails { ObjectRunSpace owner; ElementRunSpace element; [System.Runtime.CompilerServices.SpecialName] public ListReference2 GetPolicy() => this.policy; [System.Runtime.CompilerServices.SpecialName] public void SetPolicy(ListReference2 y) => this.policy = y; [System.Runtime.CompilerServices.SpecialName] public ObjectRunSpace GetOwner() => this.owner; [System.Runtime.CompilerServices.SpecialName] public void SetOwner(ObjectRunSpace y) => this.owner = y; [System.Runtime.CompilerServices.SpecialName] public ElementRunSpace GetElement() => this.element; [System.Runtime.CompilerServices.SpecialName] public void SetElement(ElementRunSpace y) => this.element = y; ListReference2 policy = ListReference2.Empty; }

        /// <summary>
        /// Represents how a location is applied to an object.
        /// </summary>
        public enum LocationMode { Preserve, Assign, }
    }
}
