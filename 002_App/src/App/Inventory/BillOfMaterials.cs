/*
 * Defines a queue block element and bill-of-materials tables, and the run-time objects that each
 * element creates for a model run. The queue block keeps batch parents in a ranked first queue and
 * queueing members in a second queue. It offers the parents in the first queue a release either at
 * once or through one deferred calendar event, and a hold counter suspends those scans. The
 * bill-of-materials elements turn their repeating tables into in-memory rows when a run
 * initializes: a list of components, or a group of alternative lists. Each element binds its
 * properties from the property group by position. The column order set in each definition class is
 * the order of the handle indices that the matching loader reads.
 */
using Allocation;
using AllocationModel;
using App.Experiments;
using Bindings;
using Calendars;
using Constraints;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using Resources2;
using Routing;
using Scheduling;
using Dorvetec.DorvetecEnums;
using Storage;
using System;
using System.Collections.Generic;
using Tables;
using Textures;
using Visuals;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;
using TokenRunSpace2 = Definitions.TokenRunSpace2;

namespace App.Inventory
{
    /// <summary>
    /// Design-time queue element with eleven bound properties: capacity, two ranking and sort-key
    /// pairs, process ranking, key and limit, a show-count flag, and entry and output action
    /// groups. At run time it is represented by a QueueBlockRunSpace.
    /// </summary>
    internal class QueueBlockElement :
       ModelElement
    {
        /// <summary>
        /// These fields are set only by BindPropertyInstanceReferences and stay null until it has
        /// run.
        /// </summary>
        private NumericExpression capacity;
        private EnumGridProperty processRanking;
        private NumericExpression processKey;
        private NumericExpression processLimit;
        private RepeatGroup outputAction;
        private EnumGridProperty ranking;
        private NumericExpression sortKey;
        private EnumGridProperty secondaryRanking;
        private NumericExpression secondarySortKey;
        private BoolExpression showCount;
        private RepeatGroup onEntryAction;

        public QueueBlockElement(
           BatchLogicDefinition definition,
           string name,
           ElementScope scope)
        : base(definition, name, scope)
        {
        }

        /// <summary>
        /// Reads this element's properties from propertyGroup, starting where the base class
        /// stopped, in a fixed order that must match the order of the property definitions. A slot
        /// holding another type makes the cast throw InvalidCastException. Returns the next unread
        /// index so a subclass can continue; for example, if the base returns 5, slots 5 to 15 are
        /// consumed and 16 is returned.
        /// </summary>
        protected override int BindPropertyInstanceReferences(
           int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            this.SetCapacity((NumericExpression) this.propertyGroup[index++]);
            this.SetProcessRanking((EnumGridProperty) this.propertyGroup[index++]);
            this.SetProcessKey((NumericExpression) this.propertyGroup[index++]);
            this.SetProcessLimit((NumericExpression) this.propertyGroup[index++]);
            this.SetOutputAction((RepeatGroup) this.propertyGroup[index++]);
            this.SetRanking((EnumGridProperty) this.propertyGroup[index++]);
            this.SetSortKey((NumericExpression) this.propertyGroup[index++]);
            this.SetSecondaryRanking((EnumGridProperty) this.propertyGroup[index++]);
            this.SetSecondarySortKey((NumericExpression) this.propertyGroup[index++]);
            this.SetShowCount((BoolExpression) this.propertyGroup[index++]);
            this.SetOnEntryAction((RepeatGroup) this.propertyGroup[index++]);
            return index;
        }

        public NumericExpression GetCapacity() => this.capacity;

        private void SetCapacity(NumericExpression value) => this.capacity = value;

        public EnumGridProperty GetProcessRanking() => this.processRanking;

        private void SetProcessRanking(EnumGridProperty value) => this.processRanking = value;

        public NumericExpression GetProcessKey() => this.processKey;

        private void SetProcessKey(NumericExpression value) => this.processKey = value;

        public NumericExpression GetProcessLimit() => this.processLimit;

        private void SetProcessLimit(NumericExpression value) => this.processLimit = value;

        public RepeatGroup GetOutputAction() => this.outputAction;

        private void SetOutputAction(RepeatGroup value) => this.outputAction = value;

        public EnumGridProperty GetRanking() => this.ranking;

        private void SetRanking(EnumGridProperty value) => this.ranking = value;

        public NumericExpression GetSortKey() => this.sortKey;

        private void SetSortKey(NumericExpression value) => this.sortKey = value;

        public EnumGridProperty GetSecondaryRanking() => this.secondaryRanking;

        private void SetSecondaryRanking(EnumGridProperty value) => this.secondaryRanking = value;

        public NumericExpression GetSecondarySortKey() => this.secondarySortKey;

        private void SetSecondarySortKey(NumericExpression value) => this.secondarySortKey = value;

        public BoolExpression GetShowCount() => this.showCount;

        private void SetShowCount(BoolExpression value) => this.showCount = value;

        public RepeatGroup GetOnEntryAction() => this.onEntryAction;

        private void SetOnEntryAction(RepeatGroup value) => this.onEntryAction = value;

        /// <summary>
        /// Each model run gets its own run space bound to this element.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(
           ObjectRunSpace parent,
           ModelRun run)
        {
            return new QueueBlockRunSpace(parent, run, this);
        }

        public override int IconIndex => 1;

        /// <summary>
        /// Runs while loading older files. For file versions below 189, ShowCount is forced to true
        /// before the base loader applies its own old defaults. Files of version 189 or later keep
        /// the value they stored.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(
           XmlReadContext context)
        {
            if (context.GetFileVersion() < 189)
            {
                this.GetShowCount().RawValue = BooleanType.True.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }
    }

    /// <summary>
    /// Run-time state of a queue block. The first queue holds BatchMatcher parents that are offered
    /// release in order, and the second holds QueueingMember items. While activeCount is above
    /// zero, ProcessQueue does nothing. checkEvent is one reusable calendar event that defers a
    /// scan of the first queue.
    /// </summary>
    internal class QueueBlockRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Number of BeginQueueHold calls not yet matched by EndQueueHold. It never goes below
        /// zero, because EndQueueHold ignores calls at zero.
        /// </summary>
        private int activeCount;

        /// <summary>
        /// Rented once from the run's event pool and reused. Whether it is scheduled tells
        /// RemoveQueueWatcher and ProcessQueue that a deferred scan is already pending.
        /// </summary>
        private readonly CalendarEvent checkEvent;

        public QueueBlockRunSpace(ObjectRunSpace parent, ModelRun run, ModelElement element)
            : base(parent, run, element)
        {
            this.checkEvent = run.GetEventPool().Rent();
            // Starts inactive, and its firings are routed to OnCheckEvent, which rescans the first
            // queue.
            this.checkEvent.SetActive(false);
            this.checkEvent.SetCallback(new TableRowHandler(this.OnCheckEvent));
        }

        /// <summary>
        /// When initializing, applies the element's chosen ranking to each queue, together with its
        /// sort key and a per-entry callback: CancelBatchMember for parents and LeaveQueueMember
        /// for members. The ranking enums are evaluated against this run space and its parent.
        /// Statistics are set up for both queues only when the statistics flag is set.
        /// </summary>
        public override void Initialize(bool initialize, bool statistics)
        {
            base.Initialize(initialize, statistics);
            if (initialize)
            {
                QueueBlockElement definition = (QueueBlockElement) this.ElementDefinition;
                this.GetFirstQueue().SetRankingWithCallback(
                    (QueueRanking) definition.GetRanking().GetEnumValue(this, this.ParentRunSpace),
                    definition.GetSortKey(),
                    CancelBatchMember);
                this.GetSecondQueue().SetRankingWithCallback(
                    (QueueRanking) definition.GetSecondaryRanking().GetEnumValue(this, this.ParentRunSpace),
                    definition.GetSecondarySortKey(),
                    LeaveQueueMember);
            }
            if (statistics)
            {
                this.GetFirstQueue().EnsureStatistics();
                this.GetSecondQueue().EnsureStatistics();
            }
        }

        /// <summary>
        /// Inserts a batch parent into the first queue, ranked at the current model time in hours.
        /// If the run context asks for batching to be tried late, the scan is handed to checkEvent,
        /// so several insertions at the same moment share one scan. Otherwise the first queue is
        /// scanned at once.
        /// </summary>
        internal void ForwardFirstQueueEntity(QueueEntry<BatchMatcher> entry)
        {
            this.GetFirstQueue().InsertItemWithRank(entry, this.GetModelContext().CurrentHours());
            if (this.GetRunContext().ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted())
            {
                this.RemoveQueueWatcher();
                return;
            }
            this.ProcessQueue();
        }

        /// <summary>
        /// Works like the overload above but inserts into the second queue. The follow-up scan,
        /// immediate or deferred, still walks only the first queue.
        /// </summary>
        internal void ForwardFirstQueueEntity(QueueEntry<QueueingMember> entry)
        {
            this.GetSecondQueue().InsertItemWithRank(entry, this.GetModelContext().CurrentHours());
            if (this.GetRunContext().ScheduleLateCurrentEventToTryBatchingWhenBatchQueueItemInserted())
            {
                this.RemoveQueueWatcher();
                return;
            }
            this.ProcessQueue();
        }

        /// <summary>
        /// Both accessors rely on the state run spaces being ordered first queue, then second
        /// queue; any other order makes the cast throw.
        /// </summary>
        public Definitions.QueueState<BatchMatcher> GetFirstQueue() => (Definitions.QueueState<BatchMatcher>) this.StateRunSpaces[0];

        public Definitions.QueueState<QueueingMember> GetSecondQueue() => (Definitions.QueueState<QueueingMember>) this.StateRunSpaces[1];

        /// <summary>
        /// Schedules a deferred scan at the current time unless one is already pending. Repeated
        /// calls before the event fires therefore lead to a single ProcessQueue call.
        /// </summary>
        internal void RemoveQueueWatcher()
        {
            if (!this.IsCheckScheduled())
                this.GetModelContext().ScheduleDeferredNow(this.checkEvent);
        }

        /// <summary>
        /// Enters a hold. Only the step from zero to one fires the release rules of every parent in
        /// the first queue; nested holds just raise the counter. Example: two calls leave the count
        /// at 2, and the rules were fired once.
        /// </summary>
        internal void BeginQueueHold()
        {
            this.SetActiveCount(this.GetActiveCount() + 1);
            if (this.GetActiveCount() != 1)
                return;
            using (EntryQueue<BatchMatcher>.EntryEnumerator entries = this.GetFirstQueue().GetItemQueue().CreateEnumerator())
            {
                while (entries.MoveNext())
                    entries.Current.GetItem().FireReleaseRules();
            }
        }

        /// <summary>
        /// Leaves a hold, and calls made at zero are ignored. Only when the count falls to zero are
        /// the release rules of every queued parent processed and a deferred scan requested,
        /// because ProcessQueue skipped its scans while the hold was active. Example: from 2, the
        /// first call leaves 1 and does nothing else; the second reaches 0 and triggers the
        /// processing.
        /// </summary>
        internal void EndQueueHold()
        {
            if (this.GetActiveCount() <= 0)
                return;
            this.SetActiveCount(this.GetActiveCount() - 1);
            if (this.GetActiveCount() != 0)
                return;
            using (EntryQueue<BatchMatcher>.EntryEnumerator entries = this.GetFirstQueue().GetItemQueue().CreateEnumerator())
            {
                while (entries.MoveNext())
                    entries.Current.GetItem().ProcessReleaseRules();
            }
            this.RemoveQueueWatcher();
        }

        public int GetActiveCount() => this.activeCount;

        private void SetActiveCount(int value) => this.activeCount = value;

        /// <summary>
        /// The pending check event is taken off the clock first, so no deferred scan stays
        /// scheduled after the clear.
        /// </summary>
        public override void Clear(DisplayMode mode)
        {
            this.GetRunContext().Clock().Unschedule(this.checkEvent);
            base.Clear(mode);
        }

        /// <summary>
        /// Walks the first queue from its head and offers each parent a release; it returns at once
        /// if the queue is empty or a hold is active. Each entry is stamped with a position through
        /// SetEntryTime before its attempt. The position advances only past parents that fail to
        /// release, so a released parent's number is reused by the next one. Example: A is
        /// released, B fails, then C comes up; A and B are stamped 1 and C is stamped 2.
        /// </summary>
        private void ProcessQueue()
        {
            if (this.GetFirstQueue().NumberInQueue == 0 || this.GetActiveCount() > 0)
                return;
            if (this.TraceFlag)
            {
                string message = string.Format(
                    ResourceStrings.TraceBatchLogicCheckingParentQueue(),
                    this.HierarchicalName,
                    this.GetFirstQueue().NumberInQueue.ToString());
                this.traceMethod((TokenRunSpace2) null, ScopeKind.Scope0, message);
            }
            QueueEntry<BatchMatcher> entry = this.GetFirstQueue().GetItemQueue().Head();
            int position = 1;
            while (entry != null)
            {
                entry.SetEntryTime(position);
                BatchMatcher parent = entry.GetItem();
                // The successor is read before TryRelease, so the walk does not depend on the
                // current entry's links after the release attempt.
                entry = entry.GetNext();
                if (this.TraceFlag)
                {
                    string message = string.Format(
                        ResourceStrings.TraceBatchLogicCheckingParent(),
                        this.HierarchicalName,
                        parent.CurrentLocation.HierarchicalName,
                        parent.MemberHandle().GetPosition().ToString(),
                        this.GetFirstQueue().NumberInQueue.ToString());
                    this.traceMethod((TokenRunSpace2) null, ScopeKind.Scope0, message);
                }
                bool keepGoing;
                // A failed release stops the walk only when keepGoing is false, the run context
                // does not demand full checks of parent queues, and the parent has no parent match
                // rule. Any other failure moves on to the next position.
                if (!parent.TryRelease(out keepGoing))
                {
                    if (!keepGoing && !this.GetRunContext().AlwaysDoFullChecksOfBatchLogicParentQueues() && !parent.HasParentMatchRule())
                        break;
                    position++;
                }
                // If a deferred check became scheduled during this step, the rest of the walk is
                // left to that event instead of continuing now.
                if (this.IsCheckScheduled())
                    return;
            }
        }

        /// <summary>
        /// Callback of checkEvent; runs the deferred scan of the first queue.
        /// </summary>
        private void OnCheckEvent(CalendarEvent calendarEvent)
        {
            this.ProcessQueue();
        }

        /// <summary>
        /// Per-entry callback passed to the first queue's ranking in Initialize; it cancels the
        /// batch parent held by the entry, and the context argument is not used.
        /// </summary>
        private static void CancelBatchMember(ExecutionContext context, QueueEntry<BatchMatcher> entry)
        {
            entry.GetItem().Cancel();
        }

        /// <summary>
        /// Per-entry callback passed to the second queue's ranking in Initialize; it makes the
        /// entry's member leave the queue, and the context argument is not used.
        /// </summary>
        private static void LeaveQueueMember(ExecutionContext context, QueueEntry<QueueingMember> entry)
        {
            entry.GetItem().LeaveQueue();
        }

        private bool IsCheckScheduled() => this.checkEvent.IsScheduled();
    }

    /// <summary>
    /// Declares the BillOfMaterials element type as one repeating Components property, where each
    /// row describes one component. The columns are split into a basic group shown expanded and a
    /// validity group shown collapsed. The order in which the ten columns are added is the order
    /// that BillOfMaterialsRunSpace.LoadComponents reads by index.
    /// </summary>
    internal sealed class BillOfMaterialsDefinition : ElementDefinition
    {
        public BillOfMaterialsDefinition(ServiceContainer services)
            : base("BillOfMaterials", services)
        {
            this.SetDescription(ResourceStrings.ElementDescriptionBillOfMaterials);
            RepeatingPropertyDefinition components =
            new RepeatingPropertyDefinition("Components", this)
            {
                DisplayName = ResourceStrings.BillOfMaterials_Components_DisplayName,
                Description = ResourceStrings.BillOfMaterials_Components_Description,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };
            PropertyGroup basicGroup = new PropertyGroup();
            basicGroup.Name = ResourceStrings.CategoryName_ComponentInformation;
            basicGroup.Description = ResourceStrings.CategoryName_ComponentInformation;
            basicGroup.InitiallyExpanded = true;
            PropertyGroup basic = basicGroup;
            components.Definitions.AddGroup(basic);
            PropertyGroup validityGroup = new PropertyGroup();
            validityGroup.Name = ResourceStrings.CategoryName_ValidityConstraints;
            validityGroup.Description = ResourceStrings.CategoryName_ValidityConstraints;
            validityGroup.InitiallyExpanded = false;
            PropertyGroup validity = validityGroup;
            components.Definitions.AddGroup(validity);
            PropertyDefinition componentId = new PropertyDefinition("ComponentID")
            {
                DisplayName = ResourceStrings.BillOfMaterials_ComponentID_DisplayName,
                Description = ResourceStrings.BillOfMaterials_ComponentID_Description,
                CategoryName = basic.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ElementReferenceProperty materialName = new ElementReferenceProperty("MaterialName", typeof(InventoryElement2))
            {
                DisplayName = ResourceStrings.BillOfMaterials_MaterialName_DisplayName,
                Description = ResourceStrings.BillOfMaterials_MaterialName_Description,
                CategoryName = basic.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            EnumProperty inventorySiteType = new EnumProperty("InventorySiteType", typeof(InventorySiteType))
            {
                DisplayName = ResourceStrings.BillOfMaterials_InventorySiteType_DisplayName,
                Description = ResourceStrings.BillOfMaterials_InventorySiteType_Description,
                CategoryName = basic.Name,
                DefaultString = default(InventorySiteType).ToString()
            };
            ObjectReferenceProperty siteObjectNameProperty = new ObjectReferenceProperty("SiteObjectName")
            {
                DisplayName = ResourceStrings.BillOfMaterials_SiteObjectName_DisplayName,
                Description = ResourceStrings.BillOfMaterials_SiteObjectName_Description,
                CategoryName = basic.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition) siteObjectNameProperty).SwitchProperty = (NumericProperty) inventorySiteType;
            // The site object column depends on the site type column: it is switched on only when
            // the site type's numeric value equals 3.
            siteObjectNameProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
            siteObjectNameProperty.SetSwitchValue(3.0);
            ObjectReferenceProperty siteObjectName = siteObjectNameProperty;
            // Quantity is real-valued and defaults to 1.0, both in the constructor argument and in
            // DefaultString.
            NumericProperty quantity = new NumericProperty("Quantity", NumericDataType.Real, "1.0")
            {
                DisplayName = ResourceStrings.BillOfMaterials_Quantity_DisplayName,
                Description = ResourceStrings.BillOfMaterials_Quantity_Description,
                CategoryName = basic.Name,
                DefaultString = "1.0"
            };
            EnumProperty quantityType = new EnumProperty("QuantityType", typeof(ComponentQuantityType))
            {
                DisplayName = ResourceStrings.BillOfMaterials_QuantityType_DisplayName,
                Description = ResourceStrings.BillOfMaterials_QuantityType_Description,
                CategoryName = basic.Name,
                DefaultString = default(ComponentQuantityType).ToString()
            };
            BooleanPropertyDefinition allowMixing = new BooleanPropertyDefinition("AllowMixing")
            {
                DisplayName = ResourceStrings.BillOfMaterials_AllowMixing_DisplayName,
                Description = ResourceStrings.BillOfMaterials_AllowMixing_Description,
                CategoryName = basic.Name,
                DefaultString = "False"
            };
            // Both validity dates are optional. When the run space's flag for a date is false, it
            // uses negative or positive infinity instead.
            DateTimePropertyDefinition validFromDate = new DateTimePropertyDefinition("ValidFromDate")
            {
                DisplayName = ResourceStrings.BillOfMaterials_ValidFromDate_DisplayName,
                Description = ResourceStrings.BillOfMaterials_ValidFromDate_Description,
                CategoryName = validity.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            DateTimePropertyDefinition validToDate = new DateTimePropertyDefinition("ValidToDate")
            {
                DisplayName = ResourceStrings.BillOfMaterials_ValidToDate_DisplayName,
                Description = ResourceStrings.BillOfMaterials_ValidToDate_Description,
                CategoryName = validity.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ExpressionProperty validityCondition = new ExpressionProperty("ValidityCondition")
            {
                DisplayName = ResourceStrings.BillOfMaterials_ValidityCondition_DisplayName,
                Description = ResourceStrings.BillOfMaterials_ValidityCondition_Description,
                CategoryName = validity.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The order of these Add calls fixes the run-time handle indices: ComponentID 0,
            // MaterialName 1, InventorySiteType 2, SiteObjectName 3, Quantity 4, QuantityType 5,
            // AllowMixing 6, ValidFromDate 7, ValidToDate 8, ValidityCondition 9.
            components.Definitions.Add(componentId);
            components.Definitions.Add((PropertyDefinition) materialName);
            components.Definitions.Add((PropertyDefinition) inventorySiteType);
            components.Definitions.Add((PropertyDefinition) siteObjectName);
            components.Definitions.Add((PropertyDefinition) quantity);
            components.Definitions.Add((PropertyDefinition) quantityType);
            components.Definitions.Add((PropertyDefinition) allowMixing);
            components.Definitions.Add((PropertyDefinition) validFromDate);
            components.Definitions.Add((PropertyDefinition) validToDate);
            components.Definitions.Add((PropertyDefinition) validityCondition);
            this.GetRootPropertyGroup().Add((PropertyDefinition) components);
        }

        /// <summary>
        /// Creates a named element from the cached definition for this service container. The cast
        /// holds because CreateInstance below always returns a BillOfMaterialsElement.
        /// </summary>
        public static BillOfMaterialsElement FindDefinition(string name, ServiceContainer services)
        {
            return (BillOfMaterialsElement) ElementDefinition.GetCachedDefinition(typeof(BillOfMaterialsDefinition), services).CreateInstance(name);
        }

        public override Type ElementType => typeof(BillOfMaterialsElement);

        public override Type RunSpaceType => typeof(BillOfMaterialsRunSpace);

        /// <summary>
        /// New instances are always created with private scope.
        /// </summary>
        public override ObjectInstance CreateInstance(string name) =>
            new BillOfMaterialsElement(this, name, ElementScope.Private);
    }

    /// <summary>
    /// Element for one bill of materials; its only bound property is the Components repeat group.
    /// </summary>
    internal sealed class BillOfMaterialsElement : ModelElement
    {
        private RepeatGroup elementSetting;

        public BillOfMaterialsElement(BillOfMaterialsDefinition definition, string name, ElementScope scope)
            : base(definition, name, scope)
        {
        }

        public RepeatGroup GetElementSetting() => this.elementSetting;

        private void SetElementSetting(RepeatGroup value) => this.elementSetting = value;

        /// <summary>
        /// Takes the single repeat group right after the base class's properties and returns the
        /// next index.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            this.SetElementSetting((RepeatGroup) this.propertyGroup[index++]);
            return index;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
        {
            return new BillOfMaterialsRunSpace(parent, run, this);
        }

        public override int IconIndex => 30;
    }

    /// <summary>
    /// Run-time form of a bill of materials. On initialization it resolves the Components table
    /// into ComponentQuantityRange rows. It also counts reservations per source, group and
    /// material.
    /// </summary>
    internal sealed class BillOfMaterialsRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Read-only view over components. It wraps the same list instance, which Clear and
        /// LoadComponents empty and refill rather than replace.
        /// </summary>
        public ReadOnlyListView<ComponentQuantityRange> ComponentRows;

        /// <summary>
        /// Built once, with no owning group, a validity window from negative to positive infinity,
        /// no validity condition, an empty handle and row -1, so it belongs to no row of any group
        /// table. Clear does not reset it.
        /// </summary>
        private readonly BomGroupQuantityRange rootGroup;

        private readonly BillOfMaterialsElement element;

        private readonly List<ComponentQuantityRange> components = new List<ComponentQuantityRange>();

        /// <summary>
        /// Reservation count per key of source object, group run space and material id. Keys whose
        /// count falls back to zero stay in the dictionary until Clear.
        /// </summary>
        private readonly Dictionary<ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string>, int> groupCounts =
            new Dictionary<ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string>, int>();

        public BillOfMaterialsRunSpace(ObjectRunSpace parent, ModelRun run, ModelElement element)
            : base(parent, run, element)
        {
            this.element = (BillOfMaterialsElement) element;
            this.ComponentRows = ReadOnlyListExtensions.AsReadOnly<ComponentQuantityRange>(this.components);
            this.rootGroup = new BomGroupQuantityRange(
                null,
                this,
                double.NegativeInfinity,
                double.PositiveInfinity,
                false,
                ElementHandle<NumericExpression>.Empty,
                -1);
        }

        public BomGroupQuantityRange GetRootGroup() => this.rootGroup;

        /// <summary>
        /// Adds one for the reservation's key; the first time a key is seen, its entry is created
        /// at 1.
        /// </summary>
        internal void IncrementGroupCount(StockReservation2 reservation)
        {
            ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string> key =
                new ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string>(
                    reservation.GetSource(),
                    reservation.BillOfMaterialsGroup,
                    reservation.GetMaterialId());
            int count;
            if (this.groupCounts.TryGetValue(key, out count))
            {
                this.groupCounts[key] = count + 1;
            }
            else
                this.groupCounts.Add(key, 1);
        }

        /// <summary>
        /// Subtracts one for the reservation's key. The dictionary indexer throws
        /// KeyNotFoundException if the key was never incremented, so each call must follow a
        /// matching IncrementGroupCount.
        /// </summary>
        internal void DecrementGroupCount(StockReservation2 reservation)
        {
            ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string> key =
                new ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string>(
                    reservation.GetSource(),
                    reservation.BillOfMaterialsGroup,
                    reservation.GetMaterialId());
            this.groupCounts[key] -= 1;
        }

        /// <summary>
        /// Returns true only when the key's count is positive. TryGetValue leaves count at 0 for a
        /// missing key, so both unknown keys and fully decremented keys give false.
        /// </summary>
        internal bool HasActiveGroup(ObjectRunSpace source, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, string materialId)
        {
            ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string> key =
                new ValueTuple<ObjectRunSpace, BillOfMaterialsGroupRunSpace, string>(
                    source,
                    billOfMaterialsGroupRunSpace,
                    materialId);
            int count;
            this.groupCounts.TryGetValue(key, out count);
            return count > 0;
        }

        /// <summary>
        /// Components are loaded only when initialize is set, and before the base initialization
        /// runs.
        /// </summary>
        public override void Initialize(bool initialize, bool statistics)
        {
            if (initialize)
                this.LoadComponents();
            base.Initialize(initialize, statistics);
        }

        /// <summary>
        /// Drops the loaded rows and reservation counts; the next Initialize with initialize set
        /// loads the rows again.
        /// </summary>
        public override void Clear(DisplayMode mode)
        {
            this.components.Clear();
            this.groupCounts.Clear();
            base.Clear(mode);
        }

        /// <summary>
        /// Resolves each row of the Components table in the context of this run space and its
        /// parent; handle indices 0 to 9 follow the column order of BillOfMaterialsDefinition. Rows
        /// whose material does not resolve to an inventory are skipped, but each stored range keeps
        /// its table row number. Example: three rows with row 1 unresolved give two entries,
        /// carrying rows 0 and 2.
        /// </summary>
        private void LoadComponents()
        {
            int rowCount = this.element.GetElementSetting().GetRowCount(this, this.ParentRunSpace, this);
            // Capacity is set to the row count, which is an upper bound because rows can be
            // skipped.
            this.components.Capacity = rowCount;
            for (int row = 0; row < rowCount; ++row)
            {
                // The row scope is disposed after each row, so the handles created from it are
                // used only inside this block.
                using (ResolutionScope scope = this.element.GetElementSetting().CreateRowScope(row, this, this.ParentRunSpace, this, StatisticsOption.Option0))
                {
                    ElementHandle<PropertyInstance> componentIdHandle = scope.CreateHandle<PropertyInstance>(0);
                    ElementHandle<ElementPropertyInstance> materialHandle = scope.CreateHandle<ElementPropertyInstance>(1);
                    ElementHandle<EnumGridProperty> siteTypeHandle = scope.CreateHandle<EnumGridProperty>(2);
                    ElementHandle<CollectionArgument> siteObjectHandle = scope.CreateHandle<CollectionArgument>(3);
                    ElementHandle<UnitizedNumericProperty> quantityHandle = scope.CreateHandle<UnitizedNumericProperty>(4);
                    ElementHandle<EnumGridProperty> quantityTypeHandle = scope.CreateHandle<EnumGridProperty>(5);
                    ElementHandle<BoolExpression> allowMixingHandle = scope.CreateHandle<BoolExpression>(6);
                    ElementHandle<RealExpression> validFromHandle = scope.CreateHandle<RealExpression>(7);
                    ElementHandle<RealExpression> validToHandle = scope.CreateHandle<RealExpression>(8);
                    ElementHandle<NumericExpression> validityHandle = scope.CreateHandle<NumericExpression>(9);
                    // These flags say whether each optional validity value is present for this
                    // row. Below, they decide whether a value is resolved or replaced by an
                    // infinite bound.
                    bool hasValidFrom = validFromHandle.ResolveFlag(this, this.ParentRunSpace, row);
                    bool hasValidTo = validToHandle.ResolveFlag(this, this.ParentRunSpace, row);
                    bool hasValidityCondition = validityHandle.ResolveFlag(this, this.ParentRunSpace, row);

                    // The component id is the resolved property value converted to text.
                    string componentId = componentIdHandle.Resolve(this, this.ParentRunSpace, row).ToString();
                    InventoryRunSpace inventory = ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(
                        this, materialHandle, row, false, false);
                    // The site type is read only for an inventory that reports itself enabled.
                    // Otherwise, including when the inventory is null, the enum's default value is
                    // used.
                    InventorySiteType siteType = inventory?.IsInventoryEnabled == true
                        ? (InventorySiteType) siteTypeHandle.ResolveEnum(this, this.ParentRunSpace, row)
                        : default(InventorySiteType);
                    FixedObjectRunSpace site;
                    // Each of the three named site types resolves a fixed object of the matching
                    // object kind, using the site type and site object handles. Any other value
                    // leaves site null.
                    switch (siteType)
                    {
                        case InventorySiteType.AssociatedObject:
                            site = ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(
                                this, ElementResolver.ObjectType.AssociatedObject, siteTypeHandle, siteObjectHandle, row, false, false);
                            break;
                        case InventorySiteType.ParentObject:
                            site = ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(
                                this, ElementResolver.ObjectType.ParentObject, siteTypeHandle, siteObjectHandle, row, false, false);
                            break;
                        case InventorySiteType.SpecificObject:
                            site = ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(
                                this, ElementResolver.ObjectType.SpecificObject, siteTypeHandle, siteObjectHandle, row, false, false);
                            break;
                        default:
                            site = null;
                            break;
                    }

                    // Quantity is taken as a plain number from the resolved unitized value.
                    double quantity = quantityHandle.Resolve(this, this.ParentRunSpace, row).GetNumber();
                    ComponentQuantityType quantityType = (ComponentQuantityType) quantityTypeHandle.ResolveEnum(this, this.ParentRunSpace, row);
                    // Mixing is allowed only when the boolean expression evaluates to a number
                    // above 0.0.
                    bool allowMixing = (double) allowMixingHandle.Resolve(this, this.ParentRunSpace, row) > 0.0;
                    // Missing dates give an open window on that side. Example: with only ValidTo
                    // set to 100, the range runs from negative infinity to 100.
                    double validFrom = hasValidFrom
                        ? validFromHandle.Resolve(this, this.ParentRunSpace, row).GetNumber()
                        : double.NegativeInfinity;
                    double validTo = hasValidTo
                        ? validToHandle.Resolve(this, this.ParentRunSpace, row).GetNumber()
                        : double.PositiveInfinity;
                    // The validity condition handle is passed on together with its presence flag
                    // instead of being evaluated here.
                    if (inventory != null)
                        this.components.Add(new ComponentQuantityRange(
                            this,
                            componentId,
                            inventory,
                            site,
                            quantity,
                            quantityType,
                            allowMixing,
                            validFrom,
                            validTo,
                            hasValidityCondition,
                            validityHandle,
                            row));
                }
            }
        }
    }

    /// <summary>
    /// Declares the BillOfMaterialsGroup element type as one repeating AlternativeBOMs property.
    /// Each row names a bill of materials and an optional validity window and condition.
    /// </summary>
    internal sealed class BillOfMaterialsGroupDefinition : ElementDefinition
    {
        public BillOfMaterialsGroupDefinition(ServiceContainer services)
            : base("BillOfMaterialsGroup", services)
        {
            this.SetDescription(ResourceStrings.ElementDescriptionBillOfMaterialsGroup);
            RepeatingPropertyDefinition alternatives =
            new RepeatingPropertyDefinition("AlternativeBOMs", this)
            {
                DisplayName = ResourceStrings.BillOfMaterialsGroup_AlternativeBOMs_DisplayName,
                Description = ResourceStrings.BillOfMaterialsGroup_AlternativeBOMs_Description,
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };
            PropertyGroup basicGroup = new PropertyGroup();
            basicGroup.Name = ResourceStrings.CategoryName_AlternativeBOMInformation;
            basicGroup.Description = ResourceStrings.CategoryName_AlternativeBOMInformation;
            basicGroup.InitiallyExpanded = true;
            PropertyGroup basic = basicGroup;
            alternatives.Definitions.AddGroup(basic);
            PropertyGroup validityGroup = new PropertyGroup();
            validityGroup.Name = ResourceStrings.CategoryName_ValidityConstraints;
            validityGroup.Description = ResourceStrings.CategoryName_ValidityConstraints;
            validityGroup.InitiallyExpanded = false;
            PropertyGroup validity = validityGroup;
            alternatives.Definitions.AddGroup(validity);
            ElementReferenceProperty bomName = new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement))
            {
                DisplayName = ResourceStrings.BillOfMaterialsGroup_BOMName_DisplayName,
                Description = ResourceStrings.BillOfMaterialsGroup_BOMName_Description,
                CategoryName = basic.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            DateTimePropertyDefinition validFromDate = new DateTimePropertyDefinition("ValidFromDate")
            {
                DisplayName = ResourceStrings.BillOfMaterialsGroup_ValidFromDate_DisplayName,
                Description = ResourceStrings.BillOfMaterialsGroup_ValidFromDate_Description,
                CategoryName = validity.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            DateTimePropertyDefinition validToDate = new DateTimePropertyDefinition("ValidToDate")
            {
                DisplayName = ResourceStrings.BillOfMaterialsGroup_ValidToDate_DisplayName,
                Description = ResourceStrings.BillOfMaterialsGroup_ValidToDate_Description,
                CategoryName = validity.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ExpressionProperty validityCondition = new ExpressionProperty("ValidityCondition")
            {
                DisplayName = ResourceStrings.BillOfMaterialsGroup_ValidityCondition_DisplayName,
                Description = ResourceStrings.BillOfMaterialsGroup_ValidityCondition_Description,
                CategoryName = validity.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The order of these Add calls fixes the run-time handle indices: BOMName 0,
            // ValidFromDate 1, ValidToDate 2, ValidityCondition 3.
            alternatives.Definitions.Add((PropertyDefinition) bomName);
            alternatives.Definitions.Add((PropertyDefinition) validFromDate);
            alternatives.Definitions.Add((PropertyDefinition) validToDate);
            alternatives.Definitions.Add((PropertyDefinition) validityCondition);
            this.GetRootPropertyGroup().Add((PropertyDefinition) alternatives);
        }

        /// <summary>
        /// Follows the same pattern as BillOfMaterialsDefinition.FindDefinition, creating a named
        /// private-scope element from the cached group definition.
        /// </summary>
        public static BillOfMaterialsGroupElement FindDefinition(string name, ServiceContainer services)
        {
            return (BillOfMaterialsGroupElement) ElementDefinition.GetCachedDefinition(typeof(BillOfMaterialsGroupDefinition), services).CreateInstance(name);
        }

        public override Type ElementType => typeof(BillOfMaterialsGroupElement);

        public override Type RunSpaceType => typeof(BillOfMaterialsGroupRunSpace);

        public override ObjectInstance CreateInstance(string name) =>
            new BillOfMaterialsGroupElement(this, name, ElementScope.Private);
    }

    internal sealed class BillOfMaterialsGroupElement : ModelElement
    {
        private RepeatGroup groupSetting;

        public BillOfMaterialsGroupElement(BillOfMaterialsGroupDefinition definition, string name, ElementScope scope)
            : base(definition, name, scope)
        {
        }

        public RepeatGroup GetGroupSetting() => this.groupSetting;

        private void SetGroupSetting(RepeatGroup value) => this.groupSetting = value;

        /// <summary>
        /// Binds the AlternativeBOMs repeat group directly after the base class's properties and
        /// returns the next index.
        /// </summary>
        protected override int BindPropertyInstanceReferences(int index)
        {
            index = base.BindPropertyInstanceReferences(index);
            this.SetGroupSetting((RepeatGroup) this.propertyGroup[index++]);
            return index;
        }

        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run)
        {
            return new BillOfMaterialsGroupRunSpace(parent, run, this);
        }

        public override int IconIndex => 31;
    }

    /// <summary>
    /// Run-time form of a group. On initialization, each AlternativeBOMs row becomes a
    /// BomGroupQuantityRange that points to this group and to the resolved BillOfMaterialsRunSpace.
    /// </summary>
    internal sealed class BillOfMaterialsGroupRunSpace : ElementRunSpace
    {
        /// <summary>
        /// Read-only view that wraps the alternatives list, which Clear empties and
        /// LoadAlternatives refills.
        /// </summary>
        public ReadOnlyListView<BomGroupQuantityRange> GroupRows;

        private readonly BillOfMaterialsGroupElement element;

        private readonly List<BomGroupQuantityRange> alternatives = new List<BomGroupQuantityRange>();

        public BillOfMaterialsGroupRunSpace(ObjectRunSpace parent, ModelRun run, ModelElement element)
            : base(parent, run, element)
        {
            this.element = (BillOfMaterialsGroupElement) element;
            this.GroupRows = ReadOnlyListExtensions.AsReadOnly<BomGroupQuantityRange>(this.alternatives);
        }

        /// <summary>
        /// Alternatives are loaded only when initialize is set, and before the base initialization
        /// runs.
        /// </summary>
        public override void Initialize(bool initialize, bool statistics)
        {
            if (initialize)
                this.LoadAlternatives();
            base.Initialize(initialize, statistics);
        }

        public override void Clear(DisplayMode mode)
        {
            this.alternatives.Clear();
            base.Clear(mode);
        }

        /// <summary>
        /// Loads the group table in the same way LoadComponents loads components. Missing dates
        /// become negative and positive infinity, and rows whose BOM name does not resolve to a
        /// bill of materials run space are skipped. Each kept range stores its original row number,
        /// so list positions and row numbers can differ.
        /// </summary>
        private void LoadAlternatives()
        {
            int rowCount = this.element.GetGroupSetting().GetRowCount(this, this.ParentRunSpace, this);
            this.alternatives.Capacity = rowCount;
            for (int row = 0; row < rowCount; ++row)
            {
                using (ResolutionScope scope = this.element.GetGroupSetting().CreateRowScope(row, this, this.ParentRunSpace, this, StatisticsOption.Option0))
                {
                    ElementHandle<ElementPropertyInstance> bomHandle = scope.CreateHandle<ElementPropertyInstance>(0);
                    ElementHandle<RealExpression> validFromHandle = scope.CreateHandle<RealExpression>(1);
                    ElementHandle<RealExpression> validToHandle = scope.CreateHandle<RealExpression>(2);
                    ElementHandle<NumericExpression> validityHandle = scope.CreateHandle<NumericExpression>(3);
                    bool hasValidFrom = validFromHandle.ResolveFlag(this, this.ParentRunSpace, row);
                    bool hasValidTo = validToHandle.ResolveFlag(this, this.ParentRunSpace, row);
                    bool hasValidityCondition = validityHandle.ResolveFlag(this, this.ParentRunSpace, row);
                    BillOfMaterialsRunSpace billOfMaterials = ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsRunSpace, ElementPropertyInstance>(
                        this, bomHandle, row, false, false);
                    double validFrom = hasValidFrom ? validFromHandle.Resolve(this, this.ParentRunSpace, row).GetNumber() : double.NegativeInfinity;
                    double validTo = hasValidTo ? validToHandle.Resolve(this, this.ParentRunSpace, row).GetNumber() : double.PositiveInfinity;
                    if (billOfMaterials != null)
                        this.alternatives.Add(new BomGroupQuantityRange(this, billOfMaterials, validFrom, validTo, hasValidityCondition, validityHandle, row));
                }
            }
        }
    }
}
