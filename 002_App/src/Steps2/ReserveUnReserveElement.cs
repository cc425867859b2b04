/*
 * Releases reservations that an owner object holds, either on resource capacity or on material
 * inventory. Execute resolves the owner once. It then runs UnReserve for the step's own single set
 * of properties, and again for each row of the Reservations repeat group. UnReserve routes each
 * request by reservation type to UnReserveCapacity or UnReserveMaterial. UnReserveMaterial expands
 * a request into one or more material quantities, and UnReserveMaterialQuantity applies each one
 * to an inventory tracker. The property fields are set only by BindToPropertyInstances, which must
 * run before Execute or any getter gives a non-null value.
 */
using Tables;
namespace Steps2
{
    using Allocation;
    using AllocationModel;
    using App.Inventory;
    using ComponentExtensions;
    using Constraints;
    using DataTable2;
    using Definitions;
    using Descriptors;
    using Localization;
    using LogExpressions;
    using ModelElements;
    using Properties;
    using Properties2;
    using Scheduling;
    using Storage;
    using Textures;
    using Xml;

    /// <summary>
    /// Step instance whose property references are bound once by name and then read through the
    /// public getters during execution and file loading.
    /// </summary>
    internal class ReserveUnReserveElement : SeededDefinitionBase<UnReserveStep>
    {
        /// <summary>
        /// These fields hold the single top-level reservation request. Each stays null until
        /// BindToPropertyInstances finds a property with the matching name.
        /// </summary>
        private EnumGridProperty ownerType;
        private ElementPropertyInstance ownerObject;
        private EnumGridProperty reservationType;
        private CollectionArgument resourceName;
        private NumericExpression numberCapacityUnits;
        private EnumGridProperty materialConsumptionType;
        private ElementPropertyInstance materialName;
        private EnumGridProperty inventorySiteType;
        private CollectionArgument inventorySiteObjectName;
        private ElementPropertyInstance bomName;
        private ElementPropertyInstance bomGroupName;
        private NumericExpression materialQuantity;
        private NumericExpression materialLotId;
        /// <summary>
        /// Additional reservation requests, one per row. Columns 0 to 10 follow the same order as
        /// the single-request fields from reservationType to materialLotId, and Execute and
        /// GetPropertyForLoad rely on that order.
        /// </summary>
        private Tables.RepeatGroup reservations;

        public ReserveUnReserveElement(string name, ServiceContainer services)
            : base(name, services)
        {
        }

        /// <summary>
        /// Looks up every property in the group by its exact name and keeps it in its field, so
        /// later code does not search again.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            // The casts are hard casts. A property found under one of these names with a different
            // type throws InvalidCastException, while a name that is not found leaves the field
            // null.
            this.SetOwnerType((EnumGridProperty)propertyGroup.Find(property => property.Name == "OwnerType", FactoryFlag.Flag0));
            this.SetOwnerObject((ElementPropertyInstance)propertyGroup.Find(property => property.Name == "OwnerObject", FactoryFlag.Flag0));
            this.SetReservationType((EnumGridProperty)propertyGroup.Find(property => property.Name == "ReservationType", FactoryFlag.Flag0));
            this.SetResourceName((CollectionArgument)propertyGroup.Find(property => property.Name == "ResourceName", FactoryFlag.Flag0));
            this.SetNumberCapacityUnits((NumericExpression)propertyGroup.Find(property => property.Name == "NumberCapacityUnits", FactoryFlag.Flag0));
            this.SetMaterialConsumptionType((EnumGridProperty)propertyGroup.Find(property => property.Name == "MaterialConsumptionType", FactoryFlag.Flag0));
            this.SetMaterialName((ElementPropertyInstance)propertyGroup.Find(property => property.Name == "MaterialName", FactoryFlag.Flag0));
            this.SetInventorySiteType((EnumGridProperty)propertyGroup.Find(property => property.Name == "InventorySiteType", FactoryFlag.Flag0));
            this.SetInventorySiteObjectName((CollectionArgument)propertyGroup.Find(property => property.Name == "InventorySiteObjectName", FactoryFlag.Flag0));
            this.SetBomName((ElementPropertyInstance)propertyGroup.Find(property => property.Name == "BOMName", FactoryFlag.Flag0));
            this.SetBomGroupName((ElementPropertyInstance)propertyGroup.Find(property => property.Name == "BOMGroupName", FactoryFlag.Flag0));
            this.SetMaterialQuantity((NumericExpression)propertyGroup.Find(property => property.Name == "MaterialQuantity", FactoryFlag.Flag0));
            this.SetMaterialLotId((NumericExpression)propertyGroup.Find(property => property.Name == "MaterialLotID", FactoryFlag.Flag0));
            this.SetReservations((RepeatGroup)propertyGroup.Find(property => property.Name == "Reservations", FactoryFlag.Flag0));
            // The base binding runs only after every field is assigned.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// The getters return whatever binding stored, which is null before binding.
        /// </summary>
        public EnumGridProperty GetOwnerType()
        {
            return this.ownerType;
        }

        /// <summary>
        /// The setters are private, so only binding in this class changes the fields.
        /// </summary>
        private void SetOwnerType(EnumGridProperty value)
        {
            this.ownerType = value;
        }

        public ElementPropertyInstance GetOwnerObject()
        {
            return this.ownerObject;
        }

        private void SetOwnerObject(ElementPropertyInstance value)
        {
            this.ownerObject = value;
        }

        public EnumGridProperty GetReservationType()
        {
            return this.reservationType;
        }

        private void SetReservationType(EnumGridProperty value)
        {
            this.reservationType = value;
        }

        public CollectionArgument GetResourceName()
        {
            return this.resourceName;
        }

        private void SetResourceName(CollectionArgument value)
        {
            this.resourceName = value;
        }

        public NumericExpression GetNumberCapacityUnits()
        {
            return this.numberCapacityUnits;
        }

        private void SetNumberCapacityUnits(NumericExpression value)
        {
            this.numberCapacityUnits = value;
        }

        public EnumGridProperty GetMaterialConsumptionType()
        {
            return this.materialConsumptionType;
        }

        private void SetMaterialConsumptionType(EnumGridProperty value)
        {
            this.materialConsumptionType = value;
        }

        public ElementPropertyInstance GetMaterialName()
        {
            return this.materialName;
        }

        private void SetMaterialName(ElementPropertyInstance value)
        {
            this.materialName = value;
        }

        public EnumGridProperty GetInventorySiteType()
        {
            return this.inventorySiteType;
        }

        private void SetInventorySiteType(EnumGridProperty value)
        {
            this.inventorySiteType = value;
        }

        public CollectionArgument GetInventorySiteObjectName()
        {
            return this.inventorySiteObjectName;
        }

        private void SetInventorySiteObjectName(CollectionArgument value)
        {
            this.inventorySiteObjectName = value;
        }

        public ElementPropertyInstance GetBomName()
        {
            return this.bomName;
        }

        private void SetBomName(ElementPropertyInstance value)
        {
            this.bomName = value;
        }

        public ElementPropertyInstance GetBomGroupName()
        {
            return this.bomGroupName;
        }

        private void SetBomGroupName(ElementPropertyInstance value)
        {
            this.bomGroupName = value;
        }

        public NumericExpression GetMaterialQuantity()
        {
            return this.materialQuantity;
        }

        private void SetMaterialQuantity(NumericExpression value)
        {
            this.materialQuantity = value;
        }

        public NumericExpression GetMaterialLotId()
        {
            return this.materialLotId;
        }

        private void SetMaterialLotId(NumericExpression value)
        {
            this.materialLotId = value;
        }

        public Tables.RepeatGroup GetReservations()
        {
            return this.reservations;
        }

        private void SetReservations(Tables.RepeatGroup value)
        {
            this.reservations = value;
        }

        /// <summary>
        /// Releases the top-level request first and then each repeat-group row in order. It always
        /// leaves through the primary exit.
        /// </summary>
        public override void Execute(TokenRunSpace2 token)
        {
            // A null result means no owner could be resolved, so there is nothing to release.
            ObjectRunSpace owner = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>(token, this.GetOwnerType(), this.GetOwnerObject(), false, false);

            if (owner == null)
            {
                // Without an owner no reservation is touched and the token continues immediately.
                PrimaryExit.Execute(token, false);
                return;
            }

            // The step's own properties are wrapped in handles so that they share a code path with
            // the row handles. Row -1 marks this as the non-row request.
            UnReserve(token, owner, new ElementHandle<EnumGridProperty>(this.GetReservationType()), new ElementHandle<CollectionArgument>(this.GetResourceName()), new ElementHandle<NumericExpression>(this.GetNumberCapacityUnits()), new ElementHandle<EnumGridProperty>(this.GetMaterialConsumptionType()), new ElementHandle<ElementPropertyInstance>(this.GetMaterialName()), new ElementHandle<EnumGridProperty>(this.GetInventorySiteType()), new ElementHandle<CollectionArgument>(this.GetInventorySiteObjectName()), new ElementHandle<ElementPropertyInstance>(this.GetBomName()), new ElementHandle<ElementPropertyInstance>(this.GetBomGroupName()), new ElementHandle<NumericExpression>(this.GetMaterialQuantity()), new ElementHandle<NumericExpression>(this.GetMaterialLotId()), -1);
            // The row count is read once before the loop, so rows are processed by index from 0 to
            // the count minus 1.
            int rowCount = this.GetReservations().GetRowCount(token, token.ParentRunSpace, null);

            for (int row = 0; row < rowCount; row++)
            {
                // Each row gets its own resolution scope, which is disposed before the next row is
                // processed.
                using (ResolutionScope scope = this.GetReservations().CreateRowScope(row, token, token.ParentRunSpace, null, StatisticsOption.Option0))
                {
                    // Handle indices 0 to 10 follow the column order of the Reservations group,
                    // matching the parameter order of UnReserve. For example, column 6 supplies
                    // the inventory site object name.
                    UnReserve(token, owner, scope.CreateHandle<EnumGridProperty>(0), scope.CreateHandle<CollectionArgument>(1), scope.CreateHandle<NumericExpression>(2), scope.CreateHandle<EnumGridProperty>(3), scope.CreateHandle<ElementPropertyInstance>(4), scope.CreateHandle<EnumGridProperty>(5), scope.CreateHandle<CollectionArgument>(6), scope.CreateHandle<ElementPropertyInstance>(7), scope.CreateHandle<ElementPropertyInstance>(8), scope.CreateHandle<NumericExpression>(9), scope.CreateHandle<NumericExpression>(10), row);
                }
            }

            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// Maps property names from files whose version is below 209 onto the current properties.
        /// Other names, and files of version 209 or later, go to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext context)
        {
            if (context.GetFileVersion() < 209)
            {
                // For example, an old "SiteObjectName" value is loaded into
                // InventorySiteObjectName, and "Quantity" is loaded into MaterialQuantity.
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "SiteObjectName"))
                {
                    return this.GetInventorySiteObjectName();
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(name, "Quantity"))
                {
                    return this.GetMaterialQuantity();
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(name, "LotID"))
                {
                    return this.GetMaterialLotId();
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(name, "ReservationsSiteObjectName"))
                {
                    // Old repeat-group values go into the last existing row of Reservations, so
                    // each value fills the row most recently added during loading. Columns 6, 9
                    // and 10 are the site object name, quantity and lot ID.
                    int lastRow = this.GetReservations().Rows.Count - 1;
                    return this.GetReservations().Rows[lastRow][6];
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(name, "ReservationsQuantity"))
                {
                    int lastRow = this.GetReservations().Rows.Count - 1;
                    return this.GetReservations().Rows[lastRow][9];
                }
                else if (StringExtensions.IsSameIgnoreCaseAlt(name, "ReservationsLotID"))
                {
                    int lastRow = this.GetReservations().Rows.Count - 1;
                    return this.GetReservations().Rows[lastRow][10];
                }
            }

            return base.GetPropertyForLoad(name, context);
        }

        /// <summary>
        /// Resolves the reservation type for this row and dispatches on it. Any type other than
        /// Generic, Material or Lot matches no case, so nothing is released.
        /// </summary>
        private static void UnReserve(TokenRunSpace2 token, ObjectRunSpace owner, ElementHandle<EnumGridProperty> reservationTypePropertyInstance, ElementHandle<CollectionArgument> resourceNamePropertyInstance, ElementHandle<NumericExpression> numberCapacityUnitsPropertyInstance, ElementHandle<EnumGridProperty> materialConsumptionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance, ElementHandle<CollectionArgument> inventorySiteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> materialQuantityPropertyInstance, ElementHandle<NumericExpression> materialLotIDPropertyInstance, int row)
        {
            Dorvetec.DorvetecEnums.ReserveUnReserveReservationType reservationType = (Dorvetec.DorvetecEnums.ReserveUnReserveReservationType)reservationTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, row);

            switch (reservationType)
            {
                case Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.Generic:
                    UnReserveCapacity(token, owner, resourceNamePropertyInstance, numberCapacityUnitsPropertyInstance, row);
                    break;
                case Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.Material:
                // Material and Lot share one path, and UnReserveMaterial tells them apart through
                // the reservationType it is given.
                case Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.Lot:
                    UnReserveMaterial(token, owner, reservationType, materialConsumptionTypePropertyInstance, materialNamePropertyInstance, inventorySiteTypePropertyInstance, inventorySiteObjectNamePropertyInstance, bomNamePropertyInstance, bomGroupNamePropertyInstance, materialQuantityPropertyInstance, materialLotIDPropertyInstance, row);
                    break;
            }
        }

        /// <summary>
        /// Releases a whole number of capacity units that the owner holds on one resource. It
        /// returns silently when the resource does not resolve.
        /// </summary>
        private static void UnReserveCapacity(TokenRunSpace2 token, ObjectRunSpace owner, ElementHandle<CollectionArgument> resourceNamePropertyInstance, ElementHandle<NumericExpression> numberCapacityUnitsPropertyInstance, int row)
        {
            ObjectRunSpace resource = ElementResolver.ResolveObjectByProperty<ObjectRunSpace, CollectionArgument>(token, resourceNamePropertyInstance, row, true);

            if (resource == null)
            {
                return;
            }

            // When the resolved resource is a population parent, the release goes to the first
            // agent in its display path that has a reserved amount above zero for this owner.
            if (resource.IsAgentPopulationStaticParent)
            {
                using (ReadOnlyListView<PopulationAgent>.ListViewEnumerator agents = ((PopulationAgent)resource).GetDisplayPath().Agents.GetListEnumerator())
                {
                    while (agents.MoveNext())
                    {
                        PopulationAgent agent = agents.CurrentItem;

                        if (agent.ResourceState().GetReservedAmount(owner) > 0)
                        {
                            resource = agent;
                            // Only the first matching agent is used, even if later agents also
                            // hold reservations for the owner.
                            break;
                        }
                    }
                }

                // If no agent matched, resource is still the parent. A trace message names the
                // owner and the parent, and nothing is released.
                if (resource.IsAgentPopulationStaticParent)
                {
                    string message = string.Format(ResourceStrings.TraceUnReserveStepReservedResourceNotFound(), owner.HierarchicalName, resource.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                    return;
                }
            }

            // The unit count is rounded down. For example, 2.7 becomes 2, and 0.4 becomes 0, which
            // the check below then rejects.
            double units = System.Math.Floor((double)numberCapacityUnitsPropertyInstance.Resolve(token, token.ParentRunSpace, row));

            // Zero or negative unit counts release nothing. They produce a trace message only when
            // tracing is on.
            if (units <= 0)
            {
                if (token.TraceFlag)
                {
                    string message = string.Format(ResourceStrings.TraceUnReserveStepNumberCapacityUnitsIsNotPositiveNumber(), owner.HierarchicalName, units, resource.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

                return;
            }

            // Releases the floored units that the owner holds on the chosen resource or agent.
            resource.ResourceState().ReleaseReservedAmount(owner, units, token, true, true, false);
        }

        /// <summary>
        /// Turns a material or lot request into one or more material quantities, chosen by the
        /// consumption rule, and passes each one to UnReserveMaterialQuantity.
        /// </summary>
        private static void UnReserveMaterial(TokenRunSpace2 token, ObjectRunSpace owner, Dorvetec.DorvetecEnums.ReserveUnReserveReservationType reservationType, ElementHandle<EnumGridProperty> consumptionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance, ElementHandle<CollectionArgument> siteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> quantityPropertyInstance, ElementHandle<NumericExpression> lotIDPropertyInstance, int row)
        {
            // Lot requests always use the BOM rule and ignore the consumption type property.
            // Material requests resolve that property for this row.
            Dorvetec.DorvetecEnums.BOMActionRules consumptionType = reservationType == Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.Lot ? Dorvetec.DorvetecEnums.BOMActionRules.BOM : (Dorvetec.DorvetecEnums.BOMActionRules)consumptionTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, row);

            if (consumptionType == Dorvetec.DorvetecEnums.BOMActionRules.None)
            {
                // The None rule releases nothing.
                return;
            }

            // The material is resolved only when the material name handle has a target. The rule
            // must also be SpecificMaterial, or BOM with either no BOM group target or ResolveFlag
            // on the BOM name returning false. In all other cases materialRunSpace is null.
            InventoryRunSpace materialRunSpace = (consumptionType == Dorvetec.DorvetecEnums.BOMActionRules.SpecificMaterial || consumptionType == Dorvetec.DorvetecEnums.BOMActionRules.BOM && (!bomGroupNamePropertyInstance.HasTarget() || !bomNamePropertyInstance.ResolveFlag(token, token.ParentRunSpace, row))) && materialNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(token, materialNamePropertyInstance, row, false, false) : null;
            // The BOM is resolved only under the BOM rule, and the BOM group only under the
            // BOMGroup rule, each only when its handle has a target.
            BillOfMaterialsRunSpace billOfMaterialsRunSpace = consumptionType == Dorvetec.DorvetecEnums.BOMActionRules.BOM && bomNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsRunSpace, ElementPropertyInstance>(token, bomNamePropertyInstance, row, false, false) : null;
            BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace = consumptionType == Dorvetec.DorvetecEnums.BOMActionRules.BOMGroup && bomGroupNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsGroupRunSpace, ElementPropertyInstance>(token, bomGroupNamePropertyInstance, row, false, false) : null;
            // Without a site type target the site type is None. Only AssociatedObject,
            // ParentObject and SpecificObject resolve a site object, each with its matching
            // ObjectType; any other site type leaves the site null.
            Dorvetec.DorvetecEnums.InventorySiteType siteType = inventorySiteTypePropertyInstance.HasTarget() ? (Dorvetec.DorvetecEnums.InventorySiteType)inventorySiteTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, row) : Dorvetec.DorvetecEnums.InventorySiteType.None;
            FixedObjectRunSpace siteObjectRunSpace = siteType == Dorvetec.DorvetecEnums.InventorySiteType.AssociatedObject ? ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(token, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false) : siteType == Dorvetec.DorvetecEnums.InventorySiteType.ParentObject ? ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(token, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false) : siteType == Dorvetec.DorvetecEnums.InventorySiteType.SpecificObject ? ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(token, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false) : null;
            // The quantity and lot ID are resolved once here and shared by every component
            // released below.
            double quantity = (double)quantityPropertyInstance.Resolve(token, token.ParentRunSpace, row);
            string lotId = lotIDPropertyInstance.Resolve(token, token.ParentRunSpace, row).ToString();

            switch (consumptionType)
            {
                case Dorvetec.DorvetecEnums.BOMActionRules.SpecificMaterial:
                    // A specific material is released with no BOM, no BOM group and an empty group
                    // name.
                    UnReserveMaterialQuantity(token, owner, materialRunSpace, siteObjectRunSpace, null, null, string.Empty, lotId, quantity);
                    break;
                case Dorvetec.DorvetecEnums.BOMActionRules.BOM:
                    // Under the BOM rule both the BOM's components and the material's ReturnQueue
                    // entries can be released in the same call, if both resolved.
                    if (billOfMaterialsRunSpace != null)
                    {
                        using (ReadOnlyListView<ComponentQuantityRange>.ListViewEnumerator components = billOfMaterialsRunSpace.ComponentRows.GetListEnumerator())
                        {
                            while (components.MoveNext())
                            {
                                ComponentQuantityRange component = components.CurrentItem;
                                // Each component uses its own anchor material, site and group
                                // name. A PerBillUnit component scales its base quantity by the
                                // requested quantity; for example, a base of 2 with a quantity of
                                // 5 gives 10. Any other quantity type uses the base quantity
                                // unchanged, 2 in this example.
                                UnReserveMaterialQuantity(token, owner, component.GetAnchorRunSpace(), component.SiteSpace, null, billOfMaterialsRunSpace, component.GetGroupName(), lotId, component.GetQuantityType() == Dorvetec.DorvetecEnums.ComponentQuantityType.PerBillUnit ? component.GetBaseQuantity() * quantity : component.GetBaseQuantity());
                            }
                        }
                    }

                    if (materialRunSpace != null)
                    {
                        for (int index = 0; index < materialRunSpace.ReturnQueue.Count; index++)
                        {
                            // Each ReturnQueue entry pairs a material with a factor, and the
                            // factor is multiplied by the requested quantity. These releases use
                            // the resolved site, not a component site.
                            UnReserveMaterialQuantity(token, owner, materialRunSpace.ReturnQueue[index].Item1, siteObjectRunSpace, null, null, string.Empty, lotId, materialRunSpace.ReturnQueue[index].Item2 * quantity);
                        }
                    }

                    break;
                case Dorvetec.DorvetecEnums.BOMActionRules.BOMGroup:
                    // Under the BOMGroup rule, every component of every group row is released,
                    // keyed by the BOM group and by the row's component BOM.
                    if (billOfMaterialsGroupRunSpace != null)
                    {
                        using (ReadOnlyListView<BomGroupQuantityRange>.ListViewEnumerator groups = billOfMaterialsGroupRunSpace.GroupRows.GetListEnumerator())
                        {
                            while (groups.MoveNext())
                            {
                                BomGroupQuantityRange group = groups.CurrentItem;

                                using (ReadOnlyListView<ComponentQuantityRange>.ListViewEnumerator components = group.ComponentSpace.ComponentRows.GetListEnumerator())
                                {
                                    while (components.MoveNext())
                                    {
                                        ComponentQuantityRange component = components.CurrentItem;
                                        // The component quantity follows the same PerBillUnit rule
                                        // as the BOM case above.
                                        UnReserveMaterialQuantity(token, owner, component.GetAnchorRunSpace(), component.SiteSpace, billOfMaterialsGroupRunSpace, group.ComponentSpace, component.GetGroupName(), lotId, component.GetQuantityType() == Dorvetec.DorvetecEnums.ComponentQuantityType.PerBillUnit ? component.GetBaseQuantity() * quantity : component.GetBaseQuantity());
                                    }
                                }
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Consumes up to the given quantity of the owner's allocations on one material at one
        /// site. The reservation key matches on owner, tracker, BOM group, BOM, group name and lot
        /// ID.
        /// </summary>
        private static void UnReserveMaterialQuantity(TokenRunSpace2 token, ObjectRunSpace owner, InventoryRunSpace materialRunSpace, FixedObjectRunSpace siteObjectRunSpace, BillOfMaterialsGroupRunSpace billOfMaterialsGroupRunSpace, BillOfMaterialsRunSpace billOfMaterialsRunSpace, string groupName, string lotId, double quantity)
        {
            // Zero or negative quantities are never applied. They are only traced, and only when
            // tracing is on.
            if (quantity <= 0)
            {
                if (token.TraceFlag)
                {
                    string format = ResourceStrings.TraceUnReserveStepQuantityIsNotPositiveNumber();
                    object[] arguments = { owner.HierarchicalName, quantity, materialRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(lotId) ? "<unspecified>" : lotId, siteObjectRunSpace?.HierarchicalName ?? "<none>", string.IsNullOrEmpty(groupName) ? "<unspecified>" : groupName, billOfMaterialsRunSpace?.HierarchicalName ?? "<none>", billOfMaterialsGroupRunSpace?.HierarchicalName ?? "<none>" };
                    string message = string.Format(format, arguments);
                    token.traceMethod(token, ScopeKind.Scope0, message);
                }

                return;
            }

            // With no material there is no tracker, and the null-conditional calls make the
            // release do nothing.
            InventoryTracker tracker = materialRunSpace?.GetInventoryFor(token, siteObjectRunSpace);
            tracker?.ConsumeAllocations(token, new ReservationKey(owner, tracker, billOfMaterialsGroupRunSpace, billOfMaterialsRunSpace, groupName, lotId), quantity);
        }
    }
}
