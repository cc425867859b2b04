/*
 * Places reservations for an owner object on the current token: either capacity units on a
 * resource, or material quantities drawn from inventory, a bill of materials or a
 * bill-of-materials group. The public Execute first resolves the owner. It then runs the step's
 * own properties as one reservation at index -1, followed by each row of the Reservations repeat
 * group, and always leaves through PrimaryExit. Each reservation goes through a chain of private
 * overloads: dispatch by reservation type, then the capacity path or the material path, then the
 * final overload that rents stock for one material. The groupChildTypeNames set is instance state
 * that this chain clears and fills while walking components. GetPropertyForLoad maps property
 * names from older saved files onto the current properties.
 */
using System;
using System.Collections.Generic;
using Allocation;
using AllocationModel;
using App.Inventory;
using ComponentExtensions;
using Constraints;
using Definitions;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using Scheduling;
using Dorvetec;
using DorvetecEnums = Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using Textures;
using Xml;

namespace App.Reservations
{
    /// <summary>
    /// The step's own properties and each Reservations row describe the same fields in the same
    /// order, so the same private Execute chain serves both.
    /// </summary>
    internal class ReserveUnReserveStep : SeededDefinitionBase<ReserveStep>
    {
        #region PropertyDefinitions

        public EnumGridProperty ReservationType { get; private set; }
        public CollectionArgument ResourceName { get; private set; }
        public NumericExpression NumberCapacityUnits { get; private set; }
        public EnumGridProperty OwnerType { get; private set; }
        public ElementPropertyInstance OwnerObject { get; private set; }
        public EnumGridProperty MaterialConsumptionType { get; private set; }
        public ElementPropertyInstance MaterialName { get; private set; }
        public EnumGridProperty InventorySiteType { get; private set; }
        public CollectionArgument InventorySiteObjectName { get; private set; }
        public ElementPropertyInstance BomName { get; private set; }
        public ElementPropertyInstance BomGroupName { get; private set; }
        public NumericExpression MaterialQuantity { get; private set; }
        public NumericExpression MaterialLotId { get; private set; }
        public NumericExpression ReservationTimeout { get; private set; }
        /// <summary>
        /// Row cells are read by position: 0 reservation type, 1 resource, 2 capacity units, 3
        /// consumption type, 4 material, 5 site type, 6 site object, 7 BOM, 8 BOM group, 9
        /// quantity, 10 lot ID, 11 timeout. GetPropertyForLoad relies on cells 6, 9 and 10.
        /// </summary>
        public RepeatGroup Reservations { get; private set; }

        #endregion PropertyDefinitions

        /// <summary>
        /// Scratch set of group names for components already reserved while walking one bill of
        /// materials. It is cleared before each walk, so names from an earlier row or BOM never
        /// suppress later ones.
        /// </summary>
        private readonly HashSet<string> groupChildTypeNames = new HashSet<string>();

        public ReserveUnReserveStep(string name, ServiceContainer services)
            : base(name, services)
        {
        }

        /// <summary>
        /// Looks up each property instance by its stored name, which does not always match the C#
        /// property name (for example "BOMName", "MaterialLotID"). The cast means a property of a
        /// different type would throw here.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            ReservationType = (EnumGridProperty)propertyGroup.Find(p => p.Name == "ReservationType", FactoryFlag.Flag0);
            ResourceName = (CollectionArgument)propertyGroup.Find(p => p.Name == "ResourceName", FactoryFlag.Flag0);
            NumberCapacityUnits = (NumericExpression)propertyGroup.Find(p => p.Name == "NumberCapacityUnits", FactoryFlag.Flag0);
            OwnerType = (EnumGridProperty)propertyGroup.Find(p => p.Name == "OwnerType", FactoryFlag.Flag0);
            OwnerObject = (ElementPropertyInstance)propertyGroup.Find(p => p.Name == "OwnerObject", FactoryFlag.Flag0);
            MaterialConsumptionType = (EnumGridProperty)propertyGroup.Find(p => p.Name == "MaterialConsumptionType", FactoryFlag.Flag0);
            MaterialName = (ElementPropertyInstance)propertyGroup.Find(p => p.Name == "MaterialName", FactoryFlag.Flag0);
            InventorySiteType = (EnumGridProperty)propertyGroup.Find(p => p.Name == "InventorySiteType", FactoryFlag.Flag0);
            InventorySiteObjectName = (CollectionArgument)propertyGroup.Find(p => p.Name == "InventorySiteObjectName", FactoryFlag.Flag0);
            BomName = (ElementPropertyInstance)propertyGroup.Find(p => p.Name == "BOMName", FactoryFlag.Flag0);
            BomGroupName = (ElementPropertyInstance)propertyGroup.Find(p => p.Name == "BOMGroupName", FactoryFlag.Flag0);
            MaterialQuantity = (NumericExpression)propertyGroup.Find(p => p.Name == "MaterialQuantity", FactoryFlag.Flag0);
            MaterialLotId = (NumericExpression)propertyGroup.Find(p => p.Name == "MaterialLotID", FactoryFlag.Flag0);
            ReservationTimeout = (NumericExpression)propertyGroup.Find(p => p.Name == "ReservationTimeout", FactoryFlag.Flag0);
            Reservations = (RepeatGroup)propertyGroup.Find(p => p.Name == "Reservations", FactoryFlag.Flag0);

            // The base binding runs only after this class's properties have been assigned.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Every reservation is attempted independently; a missing resource, a non-positive amount
        /// or a negative timeout in one reservation does not stop the later rows or change the exit
        /// taken.
        /// </summary>
        public override void Execute(TokenRunSpace2 token)
        {
            // The owner is the object that will hold every reservation this step makes for the
            // token.
            ObjectRunSpace owner = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>(token, this.OwnerType, this.OwnerObject, false, false);
            // Without an owner, no reservation, including any row, is evaluated, and the token
            // simply continues through the primary exit.
            if (owner == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }

            // The top-level properties are wrapped in handles and passed with index -1, which
            // marks them as the step's own values rather than a repeat-group row.
            Execute(
                token,
                owner,
                new ElementHandle<EnumGridProperty>(this.ReservationType),
                new ElementHandle<CollectionArgument>(this.ResourceName),
                new ElementHandle<NumericExpression>(this.NumberCapacityUnits),
                new ElementHandle<EnumGridProperty>(this.MaterialConsumptionType),
                new ElementHandle<ElementPropertyInstance>(this.MaterialName),
                new ElementHandle<EnumGridProperty>(this.InventorySiteType),
                new ElementHandle<CollectionArgument>(this.InventorySiteObjectName),
                new ElementHandle<ElementPropertyInstance>(this.BomName),
                new ElementHandle<ElementPropertyInstance>(this.BomGroupName),
                new ElementHandle<NumericExpression>(this.MaterialQuantity),
                new ElementHandle<NumericExpression>(this.MaterialLotId),
                new ElementHandle<NumericExpression>(this.ReservationTimeout),
                -1,
                groupChildTypeNames);

            // The row count is resolved per token against the parent run space, so it can differ
            // from token to token.
            int reservationCount = Reservations.GetRowCount(token, token.ParentRunSpace, null);

            for (int rowIndex = 0; rowIndex < reservationCount; rowIndex++)
            {
                // Each row gets its own scope, disposed after its reservation is made; the handles
                // are created from the column positions listed on Reservations.
                using (ResolutionScope row = Reservations.CreateRowScope(rowIndex, token, token.ParentRunSpace, null, StatisticsOption.Option0))
                {
                    Execute(
                        token,
                        owner,
                        row.CreateHandle<EnumGridProperty>(0),
                        row.CreateHandle<CollectionArgument>(1),
                        row.CreateHandle<NumericExpression>(2),
                        row.CreateHandle<EnumGridProperty>(3),
                        row.CreateHandle<ElementPropertyInstance>(4),
                        row.CreateHandle<EnumGridProperty>(5),
                        row.CreateHandle<CollectionArgument>(6),
                        row.CreateHandle<ElementPropertyInstance>(7),
                        row.CreateHandle<ElementPropertyInstance>(8),
                        row.CreateHandle<NumericExpression>(9),
                        row.CreateHandle<NumericExpression>(10),
                        row.CreateHandle<NumericExpression>(11),
                        rowIndex,
                        groupChildTypeNames);
                }
            }

            // Reached after the top-level reservation and all rows have been processed, whatever
            // each of them did.
            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// Files with a version below 209 used older property names, matched here without regard to
        /// case. Newer files and unmatched names fall through to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string propName, XmlReadContext context)
        {
            if (context.GetFileVersion() < 209)
            {
                // The old top-level names map onto the renamed material properties.
                if (StringExtensions.IsSameIgnoreCaseAlt(propName, "SiteObjectName"))
                {
                    return this.InventorySiteObjectName;
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(propName, "Quantity"))
                {
                    return this.MaterialQuantity;
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(propName, "LotID"))
                {
                    return this.MaterialLotId;
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(propName, "ReservationsSiteObjectName"))
                {
                    // The old row-level names refer to the last row present in the repeat group at
                    // the moment the name is read, so the value lands in that row's cell.
                    int index = Reservations.Rows.Count - 1;
                    return Reservations.Rows[index][6];
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(propName, "ReservationsQuantity"))
                {
                    int index = Reservations.Rows.Count - 1;
                    return Reservations.Rows[index][9];
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(propName, "ReservationsLotID"))
                {
                    int index = Reservations.Rows.Count - 1;
                    return Reservations.Rows[index][10];
                }
            }

            return base.GetPropertyForLoad(propName, context);
        }

        /// <summary>
        /// Dispatches one reservation, either the top-level one (index -1) or one repeat-group row.
        /// Reservation types other than the three handled here make no reservation.
        /// </summary>
        private static void Execute(TokenRunSpace2 token, ObjectRunSpace owner, ElementHandle<EnumGridProperty> reservationTypePropertyInstance, ElementHandle<CollectionArgument> resourceNamePropertyInstance, ElementHandle<NumericExpression> numberCapacityUnitsPropertyInstance, ElementHandle<EnumGridProperty> materialConsumptionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance, ElementHandle<CollectionArgument> inventorySiteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> materialQuantityPropertyInstance, ElementHandle<NumericExpression> materialLotIDPropertyInstance, ElementHandle<NumericExpression> reservationTimeoutPropertyInstance, int index, HashSet<string> groupChildTypeNames)
        {
            // The type is resolved per token and per row index, so different rows of the same step
            // can reserve different kinds of things.
            DorvetecEnums.ReserveUnReserveReservationType reservationType = (DorvetecEnums.ReserveUnReserveReservationType)reservationTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, index);
            switch (reservationType)
            {
                case DorvetecEnums.ReserveUnReserveReservationType.SimulationResourceCapacityUnits:
                    Execute(token, owner, resourceNamePropertyInstance, numberCapacityUnitsPropertyInstance, reservationTimeoutPropertyInstance, index);
                    break;
                case DorvetecEnums.ReserveUnReserveReservationType.SimulationMaterial:
                // Specified-site inventory shares the material path; that path treats it as a
                // selected bill of materials.
                case DorvetecEnums.ReserveUnReserveReservationType.InventoryOfSpecifiedSiteObject:
                    Execute(token, owner, reservationType, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, reservationTimeoutPropertyInstance, index, groupChildTypeNames);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Capacity path: reserves whole capacity units of one resource for the owner. Nothing is
        /// reserved if the resource cannot be resolved.
        /// </summary>
        private static void Execute(TokenRunSpace2 token, ObjectRunSpace owner, ElementHandle<CollectionArgument> resourceNamePropertyInstance, ElementHandle<NumericExpression> numberCapacityUnitsPropertyInstance, ElementHandle<NumericExpression> reservationTimeoutPropertyInstance, int index)
        {
            ObjectRunSpace resourceRunSpace = ElementResolver.ResolveObjectByProperty<ObjectRunSpace, CollectionArgument>(token, resourceNamePropertyInstance, index, false);
            if (resourceRunSpace == null)
            {
                return;
            }
            // Fractional amounts are rounded down, so 2.7 becomes 2 units, 0.4 becomes 0 and is
            // skipped, and -1.5 becomes -2.
            double count = Math.Floor((double)numberCapacityUnitsPropertyInstance.Resolve(token, token.ParentRunSpace, index));
            // A non-positive count is only written to the trace when tracing is on; otherwise it
            // is skipped silently.
            if (count <= 0.0)
            {
                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.ReserveStepNumberCapacityUnitsIsNotPositiveNumber(), owner.HierarchicalName, count, resourceRunSpace.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                return;
            }
            // When ResolveFlag is false for the timeout, the reservation never times out
            // (PositiveInfinity).
            double timeout = reservationTimeoutPropertyInstance.ResolveFlag(token, token.ParentRunSpace, index) ? reservationTimeoutPropertyInstance.Resolve(token, token.ParentRunSpace, index).GetNumber() : double.PositiveInfinity;
            // A negative timeout is reported as a property error, shown in display time units, and
            // this reservation is not made.
            if (timeout < 0.0)
            {
                ErrorReporter.ReportPropertyError(token, reservationTimeoutPropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorNegativeValueException(), ((LogExpressions.ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(timeout, DorvetecEnums.UnitType.Time).ToString(), string.Concat(((LogExpressions.ElementRunSpace)token).GetRunContext().GetDisplayUnitName(DorvetecEnums.UnitType.Time), " "), reservationTimeoutPropertyInstance.GetTarget().GetHierarchicalName()));
                return;
            }
            // The reservation is recorded on the resource's state with the floored count, the
            // timeout and the owner.
            resourceRunSpace.ResourceState().AddReservation(count, timeout, owner, token, ListReference2.Empty);
        }

        /// <summary>
        /// Material path: works out which materials, bills of materials or group to use, resolves
        /// the inventory site, quantity, lot ID and timeout once, then reserves each selected
        /// material through the final overload.
        /// </summary>
        private static void Execute(TokenRunSpace2 token, ObjectRunSpace owner, DorvetecEnums.ReserveUnReserveReservationType reservationType, ElementHandle<EnumGridProperty> consumptionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance, ElementHandle<CollectionArgument> siteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> quantityPropertyInstance, ElementHandle<NumericExpression> lotIDPropertyInstance, ElementHandle<NumericExpression> reservationTimeoutPropertyInstance, int index, HashSet<string> groupChildTypeNames)
        {
            // Specified-site inventory always behaves as a selected bill of materials, whatever
            // the consumption-type property holds.
            DorvetecEnums.BOMActionRules materialSearchType = reservationType == DorvetecEnums.ReserveUnReserveReservationType.InventoryOfSpecifiedSiteObject ? DorvetecEnums.BOMActionRules.ConsumeSelectedBillOfMaterials : (DorvetecEnums.BOMActionRules)consumptionTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, index);
            // ConsumeOnlyIfAvailable makes no reservation on this path.
            if (materialSearchType == DorvetecEnums.BOMActionRules.ConsumeOnlyIfAvailable)
            {
                return;
            }
            // Because && binds tighter than ||, the material is resolved when the material name
            // has a target and either the rule is ConsumeSelectedMaterial or the rule is
            // ConsumeSelectedBillOfMaterials with no BOM group target or a false BOM-name flag.
            InventoryRunSpace materialRunSpace = (materialSearchType == DorvetecEnums.BOMActionRules.ConsumeSelectedMaterial || materialSearchType == DorvetecEnums.BOMActionRules.ConsumeSelectedBillOfMaterials && (!bomGroupNamePropertyInstance.HasTarget() || !bomNamePropertyInstance.ResolveFlag(token, token.ParentRunSpace, index))) && materialNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(token, materialNamePropertyInstance, index, false, false) : null;
            // A bill of materials is resolved only for the selected-bill rule; the group is
            // resolved only for the group rule, so at most one of them is non-null.
            BillOfMaterialsRunSpace billOfMaterialsRunSpace = materialSearchType == DorvetecEnums.BOMActionRules.ConsumeSelectedBillOfMaterials && bomNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsRunSpace, ElementPropertyInstance>(token, bomNamePropertyInstance, index, false, false) : null;
            BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = materialSearchType == DorvetecEnums.BOMActionRules.ConsumeBillOfMaterialsGroup && bomGroupNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsGroupRunSpace, ElementPropertyInstance>(token, bomGroupNamePropertyInstance, index, false, false) : null;
            // With no site-type target, the type is None and the site stays null, so each
            // material's inventory is looked up without a site object.
            DorvetecEnums.InventorySiteType inventorySiteType = inventorySiteTypePropertyInstance.HasTarget() ? (DorvetecEnums.InventorySiteType)inventorySiteTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, index) : DorvetecEnums.InventorySiteType.None;
            // Associated, parent and specified site types each map to the matching resolver object
            // type; any other value leaves the site null.
            FixedObjectRunSpace siteObjectRunSpace = inventorySiteType == DorvetecEnums.InventorySiteType.AssociatedObject ? ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(token, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, index, false, false) : inventorySiteType == DorvetecEnums.InventorySiteType.ParentObject ? ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(token, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, index, false, false) : inventorySiteType == DorvetecEnums.InventorySiteType.SpecifiedObject ? ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(token, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, index, false, false) : null;
            // Quantity and lot ID are resolved once and shared by every component reserved below;
            // the lot ID is used in its string form.
            double quantity = (double)quantityPropertyInstance.Resolve(token, token.ParentRunSpace, index);
            string lotID = lotIDPropertyInstance.Resolve(token, token.ParentRunSpace, index).ToString();
            double timeout = reservationTimeoutPropertyInstance.ResolveFlag(token, token.ParentRunSpace, index) ? reservationTimeoutPropertyInstance.Resolve(token, token.ParentRunSpace, index).GetNumber() : double.PositiveInfinity;
            // Unlike the capacity path, the error is reported but execution continues, and the
            // same timeout value is passed on to the reservations below.
            if (timeout < 0.0)
            {
                ErrorReporter.ReportPropertyError(token, reservationTimeoutPropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorNegativeValueException(), ((LogExpressions.ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(timeout, DorvetecEnums.UnitType.Time).ToString(), string.Concat(((LogExpressions.ElementRunSpace)token).GetRunContext().GetDisplayUnitName(DorvetecEnums.UnitType.Time), " "), reservationTimeoutPropertyInstance.GetTarget().GetHierarchicalName()));
            }
            switch (materialSearchType)
            {
                // Reserves the chosen material at the resolved site with no BOM or group attached;
                // a null material makes the final overload do nothing.
                case DorvetecEnums.BOMActionRules.ConsumeSelectedMaterial:
                    Execute(token, owner, materialRunSpace, siteObjectRunSpace, null, null, string.Empty, lotID, quantity, timeout);
                    break;
                case DorvetecEnums.BOMActionRules.ConsumeSelectedBillOfMaterials:
                    // Both the bill's components and the material's return queue can be reserved
                    // in the same call when both were resolved.
                    if (billOfMaterialsRunSpace != null)
                    {
                        // Group names from an earlier row or bill must not suppress components of
                        // this bill.
                        groupChildTypeNames.Clear();
                        ReadOnlyListView<ComponentQuantityRange>.ListViewEnumerator components = billOfMaterialsRunSpace.ComponentRows.GetListEnumerator();
                        try
                        {
                            while (components.MoveNext())
                            {
                                ComponentQuantityRange component = components.CurrentItem;
                                // Components without a group are always considered. Among
                                // components sharing a group, only the first one that passes
                                // IsValid is reserved, and later members of that group are
                                // skipped.
                                if (string.IsNullOrEmpty(component.GetGroupName()) || !groupChildTypeNames.Contains(component.GetGroupName()))
                                {
                                    // The validity check receives the owner and lot ID but no
                                    // group, since this bill was chosen directly.
                                    if (component.IsValid(token, owner, lotID, null))
                                    {
                                        // Each component uses its own site. A fixed per-parent
                                        // quantity is scaled, so base 3 with quantity 4 reserves
                                        // 12; otherwise the base quantity is used unchanged.
                                        Execute(token, owner, component.GetAnchorRunSpace(), component.SiteSpace, null, billOfMaterialsRunSpace, component.GetGroupName(), lotID, component.GetQuantityType() == DorvetecEnums.ComponentQuantityType.FixedQuantityPerParent ? component.GetBaseQuantity() * quantity : component.GetBaseQuantity(), timeout);
                                        // Recorded only after a valid component is reserved, so a
                                        // group whose earlier members failed IsValid can still be
                                        // satisfied by a later member.
                                        groupChildTypeNames.Add(component.GetGroupName());
                                    }
                                }
                            }
                        }
                        finally
                        {
                            // The enumerator is disposed even if a reservation throws.
                            components.Dispose();
                        }
                    }
                    if (materialRunSpace != null)
                    {
                        // Each return-queue entry pairs a material with a factor that is
                        // multiplied by the step quantity: a factor of 0.5 with quantity 4
                        // reserves 2. Entries use the step's resolved site, not a component site.
                        for (int childIndex = 0; childIndex < materialRunSpace.ReturnQueue.Count; childIndex++)
                        {
                            Execute(token, owner, materialRunSpace.ReturnQueue[childIndex].Item1, siteObjectRunSpace, null, null, string.Empty, lotID, materialRunSpace.ReturnQueue[childIndex].Item2 * quantity, timeout);
                        }
                    }
                    break;
                // Only the first group row that passes IsValid for the owner is used; its
                // component set is walked like a selected bill.
                case DorvetecEnums.BOMActionRules.ConsumeBillOfMaterialsGroup:
                    if (billOfMaterialsGroupRunSpace != null)
                    {
                        ReadOnlyListView<BomGroupQuantityRange>.ListViewEnumerator groupItems = billOfMaterialsGroupRunSpace.GroupRows.GetListEnumerator();
                        try
                        {
                            while (groupItems.MoveNext())
                            {
                                BomGroupQuantityRange billOfMaterialsUsageGroupItem = groupItems.CurrentItem;
                                if (billOfMaterialsUsageGroupItem.IsValid(token, owner))
                                {
                                    // Cleared per group row so group names from other rows or
                                    // bills cannot block its components.
                                    groupChildTypeNames.Clear();
                                    ReadOnlyListView<ComponentQuantityRange>.ListViewEnumerator components = billOfMaterialsUsageGroupItem.ComponentSpace.ComponentRows.GetListEnumerator();
                                    try
                                    {
                                        while (components.MoveNext())
                                        {
                                            ComponentQuantityRange component = components.CurrentItem;
                                            if (string.IsNullOrEmpty(component.GetGroupName()) || !groupChildTypeNames.Contains(component.GetGroupName()))
                                            {
                                                // Here the validity check also receives the BOM
                                                // group.
                                                if (component.IsValid(token, owner, lotID, billOfMaterialsGroupRunSpace))
                                                {
                                                    // The group and the row's component set are attached
                                                    // to each reservation; the quantity rule matches the
                                                    // selected-bill case.
                                                    Execute(token, owner, component.GetAnchorRunSpace(), component.SiteSpace, billOfMaterialsGroupRunSpace, billOfMaterialsUsageGroupItem.ComponentSpace, component.GetGroupName(), lotID, component.GetQuantityType() == DorvetecEnums.ComponentQuantityType.FixedQuantityPerParent ? component.GetBaseQuantity() * quantity : component.GetBaseQuantity(), timeout);
                                                    groupChildTypeNames.Add(component.GetGroupName());
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        components.Dispose();
                                    }
                                    // Leaves the group-row loop after the first valid row, so
                                    // later rows are never reserved even if valid.
                                    break;
                                }
                            }
                        }
                        finally
                        {
                            // The group-row enumerator is disposed whether or not a valid row was
                            // found.
                            groupItems.Dispose();
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reserves one quantity of one material for the owner in the inventory found at the given
        /// site, carrying the group, bill and lot ID along with the reservation.
        /// </summary>
        private static void Execute(TokenRunSpace2 token, ObjectRunSpace owner, InventoryRunSpace materialRunSpace, FixedObjectRunSpace siteObjectRunSpace, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string groupName, string lotID, double quantity, double timeout)
        {
            if (quantity <= 0.0)
            {
                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.ReserveStepQuantityIsNotPositiveNumber(), owner.HierarchicalName, quantity, materialRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(lotID) ? "<unspecified>" : lotID, siteObjectRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(groupName) ? "<unspecified>" : groupName, billOfMaterialsRunSpace?.HierarchicalName ?? "<none>", billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>");
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                return;
            }
            // A null material or no inventory at the site means nothing is reserved and no backlog
            // is recorded.
            InventoryTracker inventoryTracker = materialRunSpace?.GetInventoryFor(token, siteObjectRunSpace);
            if (inventoryTracker != null)
            {
                ((LogExpressions.ElementRunSpace)token).GetRunContext().GetStockReservationPool().Rent(inventoryTracker, token, owner, billOfMaterialsGroupRunSpace, billOfMaterialsRunSpace, groupName, lotID, quantity, timeout);
                // The inbound backlog (order demand) is only recorded when reservation requests count as demand.
                if (((LogExpressions.ElementRunSpace)token).GetRunContext().TreatStockConstraintReservationRequestsAsDemand())
                {
                    // The recorded backlog equals the quantity just rented.
                    inventoryTracker.RecordInboundBacklog(quantity);
                }
            }
        }
    }
}
