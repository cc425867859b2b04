/*
 * Models one token's need for a quantity of a material at a site, optionally narrowed to a BOM
 * group, a BOM component and a lot. The check allocates from projected stock and caches whether
 * anything was allocated. Reserving rents a stock reservation for the excess over what the
 * inventory already holds for this key, and records usage and any demand order. Initialize binds
 * the inventory and the BOM ranges and subscribes to their change events, and Clear unbinds them
 * so the object can be reused. A pooled calendar event applies the backorder policy when the token
 * waits. Minimum and maximum changes on the ranges adjust demand and backorder state.
 */
using System;
using Allocation;
using AllocationModel;
using App.Inventory;
using Buffers;
using Constraints;
using Hosting;
using Localization;
using Dorvetec.Engine.Materials.Inventory;
using Dorvetec.DorvetecEnums;
using Storage;
using Textures;
using LogExpressions;

namespace Recording
{
    internal sealed class MaterialAvailabilityConstraint : ConstraintBase, IMaterialRequirement
    {
        /// <summary>
        /// Requested quantity, set by Initialize and the base of QuantityRemaining.
        /// </summary>
        private double _quantity;

        /// <summary>
        /// Reset to false by Initialize. When true, reserving resolves the order and cancelling
        /// undoes it, and UpdateDemandState does not raise the demand order again.
        /// </summary>
        private bool _notifiedNewDemandOrder;

        /// <summary>
        /// Set once the backorder policy event has run. It makes cancel call ProcessBackorder
        /// instead of CancelOrderAllocation, and lets UpdateDemandState backorder again.
        /// </summary>
        private bool _checkedAllowBackorderPolicy;

        /// <summary>
        /// Compared with QuantityRemaining so that only the difference is sent to RecordBackorder
        /// when the remaining quantity changes.
        /// </summary>
        private double _quantityBackordered;

        /// <summary>
        /// Built once with this constraint as its owner. It is exposed both as
        /// ProjectedStockAllocation and as the interface's StockAvailability.
        /// </summary>
        private readonly AllocationTracker _projectedStockAllocation;

        /// <summary>
        /// Null means not yet determined. CheckConstraintCore does allocation work only while this
        /// is null and otherwise returns the cached value.
        /// </summary>
        private bool? _stockAvailabilityCheckResult;

        private bool _canComplete;

        private int _listIndex;

        /// <summary>
        /// Kept as fields so that each subscription to the inventory and the ranges is added and
        /// removed with the same delegate.
        /// </summary>
        private readonly EventHandler<ReservationEventArgs> _reservationChangedHandler;
        private readonly EventHandler _bomMinChangedHandler;
        private readonly EventHandler _bomMaxChangedHandler;
        private readonly EventHandler _componentMinChangedHandler;
        private readonly EventHandler _componentMaxChangedHandler;
        /// <summary>
        /// Rented once from the clock's pool in the constructor and left inactive until
        /// NotifyWaitingForConstraintCore schedules it.
        /// </summary>
        private readonly CalendarEvent _backorderPolicyEvent;
        private InventoryTracker _owner;
        private BomGroupQuantityRange _alternativeBom;
        private ComponentQuantityRange _bomComponent;
        private ReservationKey _stockKey;
        private double _quantityAllocated;
        /// <summary>
        /// Scales QuantityRemaining. Initialize and Clear reset it to 1.
        /// </summary>
        private double _quantityRemainingMultiplier;
        private bool _isBackordered;
        private string _lotID = string.Empty;

        /// <summary>
        /// Handlers and the backorder event are created here, not in Initialize, so a pooled
        /// constraint keeps them across Clear and Initialize cycles.
        /// </summary>
        public MaterialAvailabilityConstraint(ConstraintManager constraintManager)
            : base(constraintManager, ConstraintType.Unspecified)
        {
            _reservationChangedHandler = OnReservationChanged;
            _projectedStockAllocation = new AllocationTracker(this);
            _bomMinChangedHandler = OnBomMinChanged;
            _bomMaxChangedHandler = OnBomMaxChanged;
            _componentMinChangedHandler = OnComponentMinChanged;
            _componentMaxChangedHandler = OnComponentMaxChanged;
            _backorderPolicyEvent = base.GetOwner().GetContext().Clock().Pool().Rent();
            _backorderPolicyEvent.SetActive(false);
            _backorderPolicyEvent.SetCallback(OnBackorderPolicyEvent);
        }

        public InventoryRunSpace ItemDescriptor
        {
            get
            {
                return this.GetInventory().MaterialSpace;
            }
        }
        public FixedObjectRunSpace OwnerObject
        {
            get
            {
                return this.GetInventory().ObjectSpace;
            }
        }
        public BillOfMaterialsGroupRunSpace ComponentItem
        {
            get
            {
                return AlternativeBom?.GetBomGroupRunSpace();
            }
        }
        public BillOfMaterialsRunSpace BomComponentItem
        {
            get
            {
                return BomComponent?.GetParentRunSpace();
            }
        }
        public string ComponentID
        {
            get
            {
                return BomComponent?.GetGroupName() ?? string.Empty;
            }
        }
        public string LotID
        {
            get
            {
                return _lotID;
            }
        }

        private void SetLotID(string lotID)
        {
            _lotID = lotID;
        }

        // IMaterialRequirement names the same values as its callers see them: the requiring token
        // and its object, the material and the site that stocks it, the BOM group and BOM, the
        // component id (name) and lot id (description), and the projected stock allocation.
        Definitions.TokenRunSpace2 IMaterialRequirement.Requirement => TokenRunSpace;

        ObjectRunSpace IMaterialRequirement.RequirementRunSpace => OwnerObjectRunSpace;

        InventoryRunSpace IMaterialRequirement.MaterialRunSpace => ItemDescriptor;

        FixedObjectRunSpace IMaterialRequirement.SiteObjectRunSpace => OwnerObject;

        BillOfMaterialsGroupRunSpace IMaterialRequirement.BillOfMaterialsGroupRunSpace => ComponentItem;

        BillOfMaterialsRunSpace IMaterialRequirement.BillOfMaterialsRunSpace => BomComponentItem;

        string IMaterialRequirement.RequirementName => ComponentID;

        string IMaterialRequirement.RequirementDescription => LotID;

        BomGroupQuantityRange IMaterialRequirement.AlternativeBOM => AlternativeBom;

        ComponentQuantityRange IMaterialRequirement.BOMComponent => BomComponent;

        AllocationTracker IMaterialRequirement.StockAvailability => _projectedStockAllocation;

        public BomGroupQuantityRange AlternativeBom
        {
            get
            {
                return _alternativeBom;
            }
            private set
            {
                // Moves the min and max subscriptions from the old range to the new one. Assigning
                // the current range again does nothing, so handlers are not added twice.
                if (value != _alternativeBom)
                {
                    _alternativeBom?.RemoveMinChanged(_bomMinChangedHandler);
                    _alternativeBom?.RemoveMaxChanged(_bomMaxChangedHandler);
                    _alternativeBom = value;
                    _alternativeBom?.AddMinChanged(_bomMinChangedHandler);
                    _alternativeBom?.AddMaxChanged(_bomMaxChangedHandler);
                }
            }
        }

        public ComponentQuantityRange BomComponent
        {
            get
            {
                return _bomComponent;
            }
            private set
            {
                // Same swap as AlternativeBom, using the component range's handlers.
                if (value != _bomComponent)
                {
                    _bomComponent?.RemoveMinChanged(_componentMinChangedHandler);
                    _bomComponent?.RemoveMaxChanged(_componentMaxChangedHandler);
                    _bomComponent = value;
                    _bomComponent?.AddMinChanged(_componentMinChangedHandler);
                    _bomComponent?.AddMaxChanged(_componentMaxChangedHandler);
                }
            }
        }

        protected override bool CheckConstraintCore()
        {
            if (TokenRunSpace.TraceFlag)
            {
                string startOfMessage = ResourceStrings.TraceConstraintLogicMaterialAvailabilityConstraintCheckingConstraint();
                string traceEntry = string.Format(startOfMessage,
                    OwnerObjectRunSpace.HierarchicalName,
                    Quantity,
                    ItemDescriptor?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
                    OwnerObject?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
                    BomComponentItem?.HierarchicalName ?? "<none>",
                    ComponentItem?.HierarchicalName ?? "<none>");
                TokenRunSpace.traceMethod(TokenRunSpace,
                                          ScopeKind.Scope0,
                                          traceEntry);
            }

            // Allocation is attempted only while no result is cached; later checks reuse the
            // stored answer.
            if (StockAvailabilityCheckResult == null)
            {
                // When the owner has an allocation group for this logic and row, the group
                // allocates all or nothing. This path does not set the result itself; if it stays
                // null, the method returns false.
                AllocationGroup repeatingPropertyForInstance = base.GetOwner().FindComponentGroup(LogicRunSpace, RepeatGroupRowIndex);
                if (repeatingPropertyForInstance != null)
                {
                    repeatingPropertyForInstance.TryAllocate(AllowPartialAllocationType.Never);
                }
                else
                {
                    // Without a group, QuantityRemaining is allocated from projected stock with no
                    // partial allocation, and any allocated amount counts as available. Example:
                    // Quantity 5, nothing allocated yet, multiplier 1 asks for 5. If 5 is
                    // allocated the result is true; if 0 is allocated it is false.
                    ProjectedStockAllocation.Allocate(AllocationRestrictionType.Unrestricted, AllowPartialAllocationType.Never, QuantityRemaining);
                    StockAvailabilityCheckResult = ProjectedStockAllocation.GetAllocated() > 0;
                }
            }

            if (StockAvailabilityCheckResult != true && TokenRunSpace.TraceFlag)
            {
                string startOfMessage = ResourceStrings.TraceConstraintLogicMaterialAvailabilityConstraintIsNotSatisfied();
                string traceEntry = string.Format(startOfMessage,
                    Quantity,
                    ItemDescriptor?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
                    OwnerObject?.HierarchicalName ?? "<none>",
                    !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
                    BomComponentItem?.HierarchicalName ?? "<none>",
                    ComponentItem?.HierarchicalName ?? "<none>");
                TokenRunSpace.traceMethod(TokenRunSpace,
                                          ScopeKind.Scope0,
                                          traceEntry);
            }

            // A result that is still null reads as not satisfied.
            return StockAvailabilityCheckResult.GetValueOrDefault();
        }

        protected override void ReserveConstraintCore()
        {
            // Usage already recorded under this stock key. The overall scope is always counted,
            // and the lot-filtered scope is added when this constraint uses that scope.
            double num = GetInventory().GetConstraintUsage(ConstraintScope.Overall, _stockKey);
            if (ConstraintScope == ConstraintScope.ObjectControlFilteredLotID)
            {
                num += GetInventory().GetConstraintUsage(ConstraintScope.ObjectControlFilteredLotID, _stockKey);
            }

            // Only the part of projected allocation plus recorded usage that exceeds what the
            // inventory holds for this key is reserved. Example: allocated 4, usage 3, held 5
            // gives 2 to reserve; held 8 gives 0, so nothing is rented.
            double num2 = Math.Max(ProjectedStockAllocation.GetAllocated() + num - GetInventory().GetQuantityByItem(_stockKey), 0.0);
            if (num2 > 0.0)
            {
                base.GetOwner().GetContext().GetStockReservationPool().Rent(GetInventory(),
                                                    TokenRunSpace,
                                                    OwnerObjectRunSpace,
                                                    ComponentItem,
                                                    BomComponentItem,
                                                    ComponentID,
                                                    LotID,
                                                    num2,
                                                    double.PositiveInfinity);
                // A larger QuantityAllocated lowers QuantityRemaining. While backordered, only the
                // gap between the new remaining quantity and QuantityBackordered is recorded.
                SetQuantityAllocated(QuantityAllocated + num2);
                if (IsBackordered && !DoubleExtensions.IsApproximatelyEqual(QuantityRemaining, QuantityBackordered, 1E-09, 0.000000000001))
                {
                    GetInventory().RecordBackorder(this,
                        OwnerObjectRunSpace,
                        QuantityRemaining - QuantityBackordered);
                }
            }

            // Reserving ends any backorder. The setter first withdraws the remaining quantity from
            // the backorder record if some is still outstanding.
            IsBackordered = false;

            // A demand order raised for this constraint is resolved, and its filled cost is
            // recorded with the amount just reserved, which is 0 when nothing was rented.
            if (NotifiedNewDemandOrder)
            {
                GetInventory().ResolveOrder(this);
                GetInventory().RecordFilledCost(this, num2);
            }

            // The full projected allocation is added as usage under this constraint's scope. Later
            // reservations on the same key read it back through GetConstraintUsage.
            GetInventory().AddConstraintUsage(ConstraintScope, _stockKey, ProjectedStockAllocation.GetAllocated());
        }

        protected override void CancelConstraintCore()
        {
            // Only a constraint that raised a demand order has order state to undo. The backorder
            // is dropped first; the order then becomes a processed backorder if the policy has
            // run, or has its allocation cancelled if not.
            if (NotifiedNewDemandOrder)
            {
                IsBackordered = false;
                if (!CheckedAllowBackorderPolicy)
                {
                    GetInventory().CancelOrderAllocation(this);
                }
                else
                {
                    GetInventory().ProcessBackorder(this);
                }
            }
        }

        protected override void NotifyWaitingForConstraintCore()
        {
            // When reservation requests count as demand, the backorder policy event is unscheduled
            // and then scheduled again through ScheduleNormalNow, so a wait restarts it rather
            // than adding a second occurrence.
            if (base.GetOwner().GetContext().TreatStockConstraintReservationRequestsAsDemand())
            {
                base.GetOwner().GetContext().Clock().Unschedule(_backorderPolicyEvent);
                base.GetOwner().GetContext().Clock().ScheduleNormalNow(_backorderPolicyEvent);
            }
        }

        protected override bool AlwaysIncludeLoggingConstraintItemDefault
        {
            get
            {
                // The constraint item is always included in logging when a BOM component range
                // supplies a parent BOM.
                return BomComponentItem != null;
            }
        }

        internal override void Clear()
        {
            // The inventory and both ranges are unbound through their setters, which removes every
            // event subscription before the base state is cleared.
            SetInventory(null);
            AlternativeBom = null;
            BomComponent = null;
            _stockKey = default;
            _quantityAllocated = 0d;
            _quantityRemainingMultiplier = 1d;
            _isBackordered = false;
            // Unscheduling the backorder event keeps it from firing on a constraint that has been
            // cleared for reuse.
            base.GetOwner().GetContext().Clock().Unschedule(_backorderPolicyEvent);
            base.Clear();
        }

        internal void Initialize(ConstraintLogicRunSpace constraintLogicRunSpace, ObjectRunSpace objectRunSpace, InventoryTracker inventory,
                        BomGroupQuantityRange alternativeBom, ComponentQuantityRange bomComponent, string lotID, double quantity,
                        ElementHandle<NumericExpression> loggingConstraintTypePropertyInstance,
                        ElementHandle<NumericExpression> loggingConstraintItemPropertyInstance,
                        ElementHandle<NumericExpression> loggingConstraintDescriptionPropertyInstance,
                        ElementHandle<EnumGridProperty> constraintScopePropertyInstance,
                        ElementHandle<NumericExpression> requestedItemConditionPropertyInstance,
                        int rowIndex)
        {
            // Base initialization runs first, and the steps below bind the material-specific state
            // on top of it.
            Initialize(constraintLogicRunSpace, objectRunSpace, loggingConstraintTypePropertyInstance,
              loggingConstraintItemPropertyInstance,
              loggingConstraintDescriptionPropertyInstance, constraintScopePropertyInstance,
              requestedItemConditionPropertyInstance,
              rowIndex);
            SetInventory(inventory);
            AlternativeBom = alternativeBom;
            BomComponent = bomComponent;
            SetLotID(lotID);
            SetQuantity(quantity);
            _quantityAllocated = 0.0;
            _quantityRemainingMultiplier = 1.0;
            QuantityBackordered = 0.0;
            NotifiedNewDemandOrder = false;
            CheckedAllowBackorderPolicy = false;

            SetConstraintLabel(ItemDescriptor?.HierarchicalName ?? string.Empty);
            SetDefaultLabel("Material Availability");
            // The label is built as group/BOM/component/material.lot@site, leaving out absent
            // parts. Example: group path G, BOM path B, component C1, material M, lot L7 and site
            // S give G/B/C1/M.L7@S; with no ranges, no lot and no site it is just M.
            SetItemLabel($"{((ComponentItem != null) ? (ComponentItem.GetDisplayPath() + "/") : "")}{((BomComponentItem != null) ? (BomComponentItem.GetDisplayPath() + "/") : "")}{(!string.IsNullOrWhiteSpace(ComponentID) ? ComponentID + "/" : "")}{ItemDescriptor?.GetDisplayPath()}{((!string.IsNullOrWhiteSpace(LotID)) ? ("." + LotID) : "")}{((OwnerObject != null) ? ("@" + ((ElementRunSpace) OwnerObject).GetDisplayPath()) : "")}");
            // The inventory is dereferenced here and in NotifyNewDemandOrder, so Initialize
            // requires a non-null inventory.
            SetDescriptionLabel(inventory.MaterialSpace?.GetDescriptionOrName() ?? string.Empty);
            // Identifies this requirement's reservations by object, inventory, BOM group, BOM,
            // component and lot. Reserve, usage and StockReservationExists all use this key, which
            // Clear resets to default.
            _stockKey = new ReservationKey(OwnerObjectRunSpace, _owner, ComponentItem, BomComponentItem, ComponentID, LotID);
            // A missing range counts as valid. A demand order is raised at once only when both
            // ranges accept the token and reservation requests count as demand.
            if ((AlternativeBom?.IsValid(TokenRunSpace, OwnerObjectRunSpace) ?? true) && (BomComponent?.IsValid(TokenRunSpace, OwnerObjectRunSpace, LotID, ComponentItem) ?? true) && base.GetOwner().GetContext().TreatStockConstraintReservationRequestsAsDemand())
            {
                GetInventory().NotifyNewDemandOrder(this);
            }
        }

        public ReservationKey StockKey
        {
            get { return _stockKey; }
        }

        public InventoryTracker GetInventory()
        {
            return _owner;
        }

        private void SetInventory(InventoryTracker owner)
        {
            if (owner != _owner)
            {
                if (_owner != null) _owner.NetStockChanged -= _reservationChangedHandler;
                _owner = owner;
                if (_owner != null) _owner.NetStockChanged += _reservationChangedHandler;
            }
        }

        /// <summary>
        /// True when the inventory counts at least one reservation under this constraint's key.
        /// </summary>
        public bool StockReservationExists()
        {
            return GetInventory().GetCountByItem(_stockKey) > 0;
        }

        public double Quantity
        {
            get { return _quantity; }
        }

        private void SetQuantity(double quantity)
        {
            _quantity = quantity;
        }

        public double QuantityAllocated
        {
            get { return _quantityAllocated; }
        }

        private void SetQuantityAllocated(double quantityAllocated)
        {
            double previous = _quantityAllocated;
            _quantityAllocated = quantityAllocated;
            // The change event fires only when the value moves beyond the tolerance, so rounding
            // noise raises no event.
            if (!DoubleExtensions.IsApproximatelyEqual(_quantityAllocated, previous, 1E-09, 0.000000000001))
            {
                QuantityAllocatedChanged?.Invoke(this, new QuantityEventArgs(previous, _quantityAllocated));
            }
        }

        public event EventHandler<QuantityEventArgs> QuantityAllocatedChanged;

        public double QuantityRemaining
        {
            // Quantity minus QuantityAllocated is passed through SnapToZero with a tolerance of
            // 1E-08, and an infinite allocation counts as 0 remaining. The result is then scaled
            // by the multiplier. Example: Quantity 10, allocated 4, multiplier 0.5 gives (10 − 4)
            // × 0.5 = 3.
            get { return ((!double.IsInfinity(QuantityAllocated)) ? DoubleExtensions.SnapToZero(Quantity - QuantityAllocated, 1E-08) : 0.0) * QuantityRemainingMultiplier; }
        }

        public double QuantityRemainingMultiplier
        {
            get { return _quantityRemainingMultiplier; }
            set
            {
                _quantityRemainingMultiplier = value;
                // A new multiplier changes QuantityRemaining, so a backordered constraint records
                // only the difference from QuantityBackordered.
                if (IsBackordered && !DoubleExtensions.IsApproximatelyEqual(QuantityRemaining, QuantityBackordered, 1E-09, 0.000000000001))
                {
                    GetInventory().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining - QuantityBackordered);
                }
            }
        }
        public bool NotifiedNewDemandOrder
        {
            get { return _notifiedNewDemandOrder; }
            set { _notifiedNewDemandOrder = value; }
        }
        public bool CheckedAllowBackorderPolicy
        {
            get { return _checkedAllowBackorderPolicy; }
            set { _checkedAllowBackorderPolicy = value; }
        }

        public bool IsBackordered
        {
            get { return _isBackordered; }
            set
            {
                // Leaving the backorder state withdraws the remaining quantity from the backorder
                // record, but only if it is positive. Entering the state records the remaining
                // quantity. Example: with 6 remaining, setting true records +6 and setting false
                // later records −6. QuantityBackordered is not changed here.
                if (value != _isBackordered)
                {
                    if (_isBackordered && QuantityRemaining > 0.0)
                    {
                        if (TokenRunSpace.TraceFlag)
                        {
                            string startOfMessage = ResourceStrings.TraceConstraintLogicMaterialAvailabilityConstraintRemovingBackorder();
                            string traceEntry = string.Format(startOfMessage,
                                OwnerObjectRunSpace.HierarchicalName,
                                QuantityRemaining,
                                ItemDescriptor?.HierarchicalName ?? "<none>",
                                !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
                                OwnerObject?.HierarchicalName ?? "<none>",
                                !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
                                BomComponentItem?.HierarchicalName ?? "<none>",
                                ComponentItem?.HierarchicalName ?? "<none>");
                            TokenRunSpace.traceMethod(TokenRunSpace,
                                                      ScopeKind.Scope0,
                                                      traceEntry);
                        }
                        GetInventory().RecordBackorder(this, OwnerObjectRunSpace, 0.0 - QuantityRemaining);
                    }
                    _isBackordered = value;
                    if (_isBackordered)
                    {
                        if (TokenRunSpace.TraceFlag)
                        {
                            string startOfMessage = ResourceStrings.TraceConstraintLogicMaterialAvailabilityConstraintBackordering();
                            string traceEntry = string.Format(startOfMessage,
                                OwnerObjectRunSpace.HierarchicalName,
                                QuantityRemaining,
                                ItemDescriptor?.HierarchicalName ?? "<none>",
                                !string.IsNullOrEmpty(LotID) ? LotID : "<unspecified>",
                                OwnerObject?.HierarchicalName ?? "<none>",
                                !string.IsNullOrEmpty(ComponentID) ? ComponentID : "<unspecified>",
                                BomComponentItem?.HierarchicalName ?? "<none>",
                                ComponentItem?.HierarchicalName ?? "<none>");
                            TokenRunSpace.traceMethod(TokenRunSpace,
                                                      ScopeKind.Scope0,
                                                      traceEntry);
                        }
                        GetInventory().RecordBackorder(this, OwnerObjectRunSpace, QuantityRemaining);
                    }
                }
            }
        }

        public double QuantityBackordered
        {
            get { return _quantityBackordered; }
            set { _quantityBackordered = value; }
        }

        public AllocationTracker ProjectedStockAllocation
        {
            get { return _projectedStockAllocation; }
        }

        public bool? StockAvailabilityCheckResult
        {
            get { return _stockAvailabilityCheckResult; }
            set { _stockAvailabilityCheckResult = value; }
        }

        public bool CanComplete
        {
            get { return _canComplete; }
            set { _canComplete = value; }
        }

        public int ListIndex
        {
            get { return _listIndex; }
            set { _listIndex = value; }
        }

        private void OnReservationChanged(object sender, ReservationEventArgs e)
        {
            if (!IsCompleted)
            {
                // A completed constraint ignores stock changes. Otherwise a shortage is reported
                // when the event's second amount exceeds its first.
                bool isShortage = e.SecondAmount() > e.FirstAmount();
                base.GetOwner().RaiseStateChanged(this, isShortage);
            }
        }

        private void OnBomMinChanged(object sender, EventArgs e)
        {
            if (!IsCompleted)
            {
                // A new minimum can make the ranges valid, so demand and backorder state are
                // evaluated again.
                UpdateDemandState();
            }
        }

        private void OnBomMaxChanged(object sender, EventArgs e)
        {
            if (!IsCompleted)
            {
                // A maximum change clears the backorder, withdrawing its remaining quantity
                // through the setter.
                IsBackordered = false;
            }
        }

        private void OnComponentMinChanged(object sender, EventArgs e)
        {
            if (!IsCompleted)
            {
                UpdateDemandState();
            }
        }

        private void OnComponentMaxChanged(object sender, EventArgs e)
        {
            if (!IsCompleted)
            {
                IsBackordered = false;
            }
        }

        private void OnBackorderPolicyEvent(CalendarEvent backorderPolicy)
        {
            if (!IsCompleted)
            {
                // Marks the policy as applied. The constraint becomes backordered exactly when it
                // has raised a demand order.
                CheckedAllowBackorderPolicy = true;
                IsBackordered = NotifiedNewDemandOrder;
            }
        }

        private void UpdateDemandState()
        {
            // Acts only while both ranges accept the token; a missing range counts as valid.
            if ((AlternativeBom?.IsValid(TokenRunSpace, OwnerObjectRunSpace) ?? true) && (BomComponent?.IsValid(TokenRunSpace, OwnerObjectRunSpace, LotID, ComponentItem) ?? true))
            {
                // The demand order is raised only while NotifiedNewDemandOrder is false.
                if (base.GetOwner().GetContext().TreatStockConstraintReservationRequestsAsDemand() && !NotifiedNewDemandOrder)
                {
                    GetInventory().NotifyNewDemandOrder(this);
                }

                // After the policy has run, a constraint that is not backordered is backordered
                // when reservation requests count as demand. A shortage state change is raised
                // whether or not it was backordered.
                if (CheckedAllowBackorderPolicy && !IsBackordered)
                {
                    IsBackordered = base.GetOwner().GetContext().TreatStockConstraintReservationRequestsAsDemand();
                    base.GetOwner().RaiseStateChanged(this, true);
                }
            }
        }
    }
}
