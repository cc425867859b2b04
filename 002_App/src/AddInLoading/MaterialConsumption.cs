/*
 * Defines a step that, when run for a token, collects material consumption requests into a pooled
 * allocation batch and then commits it, processes it or hands it back to the pool. Execute
 * resolves the owning object and feeds AddConsumptionRequests from up to three sources in order:
 * the step's own top-level properties, each row of the Materials repeat group, and, when
 * requested, the active operation of a traveling entity. AddConsumptionRequests turns a
 * consumption type into a material option, resolves material, bill of materials, group, site,
 * quantity and lot, and passes each line to AddStockRequest, which drops non-positive quantities
 * and adds the rest to the batch. Every getter returns a field filled by BindToPropertyInstances,
 * so that binding must happen before Execute. The load hooks map older property names and defaults
 * by file version.
 */
namespace AddInLoading
{
    /// <summary>
    /// A consume step definition whose property instances are cached in private fields, one per
    /// named property of its property group.
    /// </summary>
    class MaterialConsumption : Definitions.SeededDefinitionBase<ConsumeStep>
    {
        public MaterialConsumption(string name, Constraints.ServiceContainer services) : base(name, services)
        {
        }

        /// <summary>
        /// Looks up each property by its exact stored name and caches it in the matching field. The
        /// names must match the property group exactly, including spellings such as "BOMName" and
        /// "LotID" that differ from the setter names. The cast through object throws if a found
        /// property has a different type; a property that is not found leaves its field null.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.SetOwnerType((Storage.EnumGridProperty)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "OwnerType", AllocationModel.FactoryFlag.Flag0));
            this.SetOwnerObject((LogExpressions.ElementPropertyInstance)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "OwnerObject", AllocationModel.FactoryFlag.Flag0));
            this.SetConsumptionType((Storage.EnumGridProperty)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "ConsumptionType", AllocationModel.FactoryFlag.Flag0));
            this.SetMaterialName((LogExpressions.ElementPropertyInstance)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "MaterialName", AllocationModel.FactoryFlag.Flag0));
            this.SetInventorySiteType((Storage.EnumGridProperty)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "InventorySiteType", AllocationModel.FactoryFlag.Flag0));
            this.SetSiteObjectName((ModelElements.CollectionArgument)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "SiteObjectName", AllocationModel.FactoryFlag.Flag0));
            this.SetBomName((LogExpressions.ElementPropertyInstance)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "BOMName", AllocationModel.FactoryFlag.Flag0));
            this.SetBomGroupName((LogExpressions.ElementPropertyInstance)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "BOMGroupName", AllocationModel.FactoryFlag.Flag0));
            this.SetQuantity((Storage.NumericExpression)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "Quantity", AllocationModel.FactoryFlag.Flag0));
            this.SetLotId((Storage.NumericExpression)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "LotID", AllocationModel.FactoryFlag.Flag0));
            this.SetRecordMaterialCost((Storage.EnumGridProperty)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "RecordMaterialCost", AllocationModel.FactoryFlag.Flag0));
            this.SetOnConsumedProcess((LogExpressions.ElementPropertyInstance)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "OnConsumedProcess", AllocationModel.FactoryFlag.Flag0));
            this.SetMaterials((Tables.RepeatGroup)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "Materials", AllocationModel.FactoryFlag.Flag0));
            this.SetMustSimultaneouslyConsume((Storage.BoolExpression)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "MustSimultaneouslyConsume", AllocationModel.FactoryFlag.Flag0));
            this.SetImmediatelyTryConsume((Storage.BoolExpression)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "ImmediatelyTryConsume", AllocationModel.FactoryFlag.Flag0));
            this.SetConsumeOperationMaterials((Storage.EnumGridProperty)(object)propertyGroup.Find((Properties2.PropertyInstance property) => property.Name == "ConsumeOperationMaterials", AllocationModel.FactoryFlag.Flag0));
            // All fields are assigned before the base implementation runs.
            base.BindToPropertyInstances();
        }

        /// <summary>
        /// Set only by BindToPropertyInstances; the setters are private, so code outside the class
        /// can read these properties but cannot rebind them.
        /// </summary>
        Storage.EnumGridProperty ownerType;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetOwnerType() { return this.ownerType; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetOwnerType(Storage.EnumGridProperty value) { this.ownerType = value; }

        LogExpressions.ElementPropertyInstance ownerObject;
        [System.Runtime.CompilerServices.SpecialName]
        public LogExpressions.ElementPropertyInstance GetOwnerObject() { return this.ownerObject; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetOwnerObject(LogExpressions.ElementPropertyInstance value) { this.ownerObject = value; }

        Storage.EnumGridProperty consumptionType;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetConsumptionType() { return this.consumptionType; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetConsumptionType(Storage.EnumGridProperty value) { this.consumptionType = value; }

        LogExpressions.ElementPropertyInstance materialName;
        [System.Runtime.CompilerServices.SpecialName]
        public LogExpressions.ElementPropertyInstance GetMaterialName() { return this.materialName; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetMaterialName(LogExpressions.ElementPropertyInstance value) { this.materialName = value; }

        Storage.EnumGridProperty inventorySiteType;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetInventorySiteType() { return this.inventorySiteType; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetInventorySiteType(Storage.EnumGridProperty value) { this.inventorySiteType = value; }

        ModelElements.CollectionArgument siteObjectName;
        [System.Runtime.CompilerServices.SpecialName]
        public ModelElements.CollectionArgument GetSiteObjectName() { return this.siteObjectName; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetSiteObjectName(ModelElements.CollectionArgument value) { this.siteObjectName = value; }

        LogExpressions.ElementPropertyInstance bomName;
        [System.Runtime.CompilerServices.SpecialName]
        public LogExpressions.ElementPropertyInstance GetBomName() { return this.bomName; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetBomName(LogExpressions.ElementPropertyInstance value) { this.bomName = value; }

        LogExpressions.ElementPropertyInstance bomGroupName;
        [System.Runtime.CompilerServices.SpecialName]
        public LogExpressions.ElementPropertyInstance GetBomGroupName() { return this.bomGroupName; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetBomGroupName(LogExpressions.ElementPropertyInstance value) { this.bomGroupName = value; }

        Storage.NumericExpression quantity;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.NumericExpression GetQuantity() { return this.quantity; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetQuantity(Storage.NumericExpression value) { this.quantity = value; }

        Storage.NumericExpression lotId;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.NumericExpression GetLotId() { return this.lotId; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetLotId(Storage.NumericExpression value) { this.lotId = value; }

        Storage.EnumGridProperty recordMaterialCost;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetRecordMaterialCost() { return this.recordMaterialCost; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetRecordMaterialCost(Storage.EnumGridProperty value) { this.recordMaterialCost = value; }

        LogExpressions.ElementPropertyInstance onConsumedProcess;
        [System.Runtime.CompilerServices.SpecialName]
        public LogExpressions.ElementPropertyInstance GetOnConsumedProcess() { return this.onConsumedProcess; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetOnConsumedProcess(LogExpressions.ElementPropertyInstance value) { this.onConsumedProcess = value; }

        /// <summary>
        /// Each row of this repeat group is read positionally in Execute: columns 0 to 9 follow the
        /// same order as the top-level properties from ConsumptionType to OnConsumedProcess, and
        /// column 10 is a per-row skip condition.
        /// </summary>
        Tables.RepeatGroup materials;
        [System.Runtime.CompilerServices.SpecialName]
        public Tables.RepeatGroup GetMaterials() { return this.materials; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetMaterials(Tables.RepeatGroup value) { this.materials = value; }

        Storage.BoolExpression mustSimultaneouslyConsume;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.BoolExpression GetMustSimultaneouslyConsume() { return this.mustSimultaneouslyConsume; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetMustSimultaneouslyConsume(Storage.BoolExpression value) { this.mustSimultaneouslyConsume = value; }

        Storage.BoolExpression immediatelyTryConsume;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.BoolExpression GetImmediatelyTryConsume() { return this.immediatelyTryConsume; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetImmediatelyTryConsume(Storage.BoolExpression value) { this.immediatelyTryConsume = value; }

        Storage.EnumGridProperty consumeOperationMaterials;
        [System.Runtime.CompilerServices.SpecialName]
        public Storage.EnumGridProperty GetConsumeOperationMaterials() { return this.consumeOperationMaterials; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetConsumeOperationMaterials(Storage.EnumGridProperty value) { this.consumeOperationMaterials = value; }

        /// <summary>
        /// The summary is the raw, unevaluated text of the MaterialName property, not a resolved
        /// material.
        /// </summary>
        public override string GetSummary()
        {
            return this.GetMaterialName().RawValue;
        }

        /// <summary>
        /// Builds one allocation batch per execution and decides how the token leaves the step. The
        /// token exits through PrimaryExit here only when there is no owner or no request was
        /// added; when items were added, this method commits or processes the batch and does not
        /// call PrimaryExit itself.
        /// </summary>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The owner is resolved from the OwnerType and OwnerObject pair; with no owner there
            // is nothing to consume for, so the token exits at once.
            Storage.ObjectRunSpace owner = global::Properties.ElementResolver.ResolveElementFromPropertyValue<Storage.ObjectRunSpace>((Calendars.ExecutionContext)token, this.GetOwnerType(), (Properties2.PropertyInstance)this.GetOwnerObject(), false, false);
            if (owner == null)
            {
                PrimaryExit.Execute(token, false);
            }
            else
            {
                // The batch is taken from the run context's pool and tied to this token and owner.
                // MustSimultaneouslyConsume is evaluated once here, so every request added below
                // shares the same setting.
                global::Allocation.AllocationBatch request = ((LogExpressions.ElementRunSpace)token).GetRunContext().GetAllocationBatchPool().Acquire(token, owner, this.GetMustSimultaneouslyConsume().ResolveBooleanValue(token, token.ParentRunSpace));
                // Top-level properties: an Empty skip condition means this line is never skipped,
                // and row -1 marks it as not belonging to any Materials row.
                AddConsumptionRequests(token, owner, request, new AllocationModel.ElementHandle<Storage.EnumGridProperty>(this.GetConsumptionType()), new AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>(this.GetMaterialName()), new AllocationModel.ElementHandle<Storage.EnumGridProperty>(this.GetInventorySiteType()), new AllocationModel.ElementHandle<ModelElements.CollectionArgument>(this.GetSiteObjectName()), new AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>(this.GetBomName()), new AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>(this.GetBomGroupName()), new AllocationModel.ElementHandle<Storage.NumericExpression>(this.GetQuantity()), new AllocationModel.ElementHandle<Storage.NumericExpression>(this.GetLotId()), new AllocationModel.ElementHandle<Storage.EnumGridProperty>(this.GetRecordMaterialCost()), new AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>(this.GetOnConsumedProcess()), AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, -1);
                // The row count is evaluated once before the loop, so the loop covers the rows
                // that existed at the start of execution.
                for (int count = this.GetMaterials().GetRowCount((Calendars.ExecutionContext)token, token.ParentRunSpace, (LogExpressions.ElementRunSpace)null), row = 0; row < count; row++)
                {
                    // The scope resolves cells of one row; it is disposed after that row's request
                    // is added, so handles created from it must not outlive the using block.
                    using (AllocationModel.ResolutionScope scope = this.GetMaterials().CreateRowScope(row, (Calendars.ExecutionContext)token, token.ParentRunSpace, (LogExpressions.ElementRunSpace)null, global::Descriptors.StatisticsOption.Option0))
                    {
                        // Column indices 0 to 10 line up with the parameters of
                        // AddConsumptionRequests, with column 10 as the skip condition. The real
                        // row index is passed so per-row expressions resolve against that row.
                        AddConsumptionRequests(token, owner, request, scope.CreateHandle<Storage.EnumGridProperty>(0), scope.CreateHandle<LogExpressions.ElementPropertyInstance>(1), scope.CreateHandle<Storage.EnumGridProperty>(2), scope.CreateHandle<ModelElements.CollectionArgument>(3), scope.CreateHandle<LogExpressions.ElementPropertyInstance>(4), scope.CreateHandle<LogExpressions.ElementPropertyInstance>(5), scope.CreateHandle<Storage.NumericExpression>(6), scope.CreateHandle<Storage.NumericExpression>(7), scope.CreateHandle<Storage.EnumGridProperty>(8), scope.CreateHandle<LogExpressions.ElementPropertyInstance>(9), scope.CreateHandle<Storage.NumericExpression>(10), row);
                    }
                }

                // Operation materials are added when the top-level consumption type is
                // ConsumeOperationMaterials or when the ConsumeOperationMaterials property
                // evaluates above zero. The first case is needed because AddConsumptionRequests
                // maps ConsumeOperationMaterials to no option and adds nothing for it.
                if ((Dorvetec.DorvetecEnums.BOMActionRules)this.GetConsumptionType().GetEnumValue((Calendars.ExecutionContext)token, token.ParentRunSpace) == Dorvetec.DorvetecEnums.BOMActionRules.ConsumeOperationMaterials || (double)this.GetConsumeOperationMaterials().Evaluate(token, token.ParentRunSpace) > 0d)
                {
                    Nodes.TravelingEntity entity = owner as Nodes.TravelingEntity;
                    // Only a traveling entity whose traveler state has an active segment above
                    // zero is treated as performing an operation; any other owner gets a property
                    // error on ConsumeOperationMaterials instead of requests.
                    if (entity == null || entity.GetTravelerState() == null || entity.GetTravelerState().GetActiveSegment() <= 0)
                    {
                        global::Properties.ErrorReporter.ReportPropertyError((Calendars.ExecutionContext)token, (Properties2.PropertyInstance)this.GetConsumeOperationMaterials(), string.Format(Localization.ResourceStrings.ErrorEntityNotPerformingOperationActivity(), (object)owner.HierarchicalName));
                    }
                    else
                    {
                        // The activity definition is read from the active segment of the
                        // entity's list. It supplies the consumption type, material and quantity.
                        Visuals.BatchActivityElement activity = (Visuals.BatchActivityElement)(object)entity.GetTravelerState().GetSegment(entity.GetTravelerState().GetActiveSegment()).GetDefinition().ElementDefinition;
                        // Only the activity's consumption type, material name and quantity come
                        // from the operation. Site, BOM, lot, callback and skip condition are
                        // Empty, so the site defaults to Local and the lot is empty, while
                        // RecordMaterialCost is still taken from this step.
                        AddConsumptionRequests(token, owner, request, new AllocationModel.ElementHandle<Storage.EnumGridProperty>(activity.GetMaterialConsumptionType()), new AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>(activity.GetConsumedMaterialName()), AllocationModel.ElementHandle<Storage.EnumGridProperty>.Empty, AllocationModel.ElementHandle<ModelElements.CollectionArgument>.Empty, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, new AllocationModel.ElementHandle<Storage.NumericExpression>(activity.GetConsumedMaterialQuantity()), AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, new AllocationModel.ElementHandle<Storage.EnumGridProperty>(this.GetRecordMaterialCost()), AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance>.Empty, AllocationModel.ElementHandle<Storage.NumericExpression>.Empty, -1);
                    }
                }

                // If no source added an item, the unused batch goes back to the pool before the
                // token exits, so an empty batch is never kept.
                if (request.ItemCount() == 0)
                {
                    ((LogExpressions.ElementRunSpace)token).GetRunContext().GetAllocationBatchPool().Return(request);
                    PrimaryExit.Execute(token, false);
                }
                else if (this.GetImmediatelyTryConsume().ResolveBooleanValue(token, token.ParentRunSpace) || ((LogExpressions.ElementRunSpace)token).GetRunContext().AlwaysTryImmediatelyConsumeMaterial())
                {
                    // A successful commit clears the batch's scheduled event. If the commit fails
                    // and the batch is cancelled, its items are processed; if it fails without
                    // being cancelled, nothing more is done here.
                    if (request.Commit(true))
                    {
                        request.ClearScheduledEvent();
                    }
                    else if (request.IsCancelled())
                    {
                        request.ProcessItems();
                    }
                }
                else
                {
                    // Without immediate consumption, the batch's items are processed directly.
                    request.ProcessItems();
                }
            }
        }

        /// <summary>
        /// Redirects property names from older files to the current properties before falling back
        /// to the base lookup. The version checks are independent, so a file older than 42 can
        /// match either block.
        /// </summary>
        public override Properties2.PropertyInstance GetPropertyForLoad(string name, Xml.XmlReadContext context)
        {
            // Files before version 42 stored the owner under "Owner", which now loads into
            // OwnerType. The name comparison ignores case.
            if (context.GetFileVersion() < 42 && global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "Owner"))
            {
                return this.GetOwnerType();
            }
            // Files before version 137 used cost-accrual names that now map to RecordMaterialCost.
            if (context.GetFileVersion() < 137)
            {
                if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "AccrueMaterialCosts"))
                {
                    return this.GetRecordMaterialCost();
                }
                if (global::ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(name, "MaterialsAccrueMaterialCosts"))
                {
                    // The per-row value is written to cell 4 of the last Materials row, the row
                    // that exists at the moment this name is read during loading.
                    int lastRow = this.GetMaterials().Rows.Count - 1;
                    return this.GetMaterials().Rows[lastRow][4];
                }
            }
            return base.GetPropertyForLoad(name, context);
        }

        /// <summary>
        /// Applies defaults that differ for older files, before the base handles its own defaults.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(Xml.XmlReadContext context)
        {
            if (context.GetFileVersion() < 93)
            {
                // Files before version 93 default the consumption type to ConsumeBOM, stored as
                // the enum member's name.
                this.GetConsumptionType().RawValue = Dorvetec.DorvetecEnums.BOMActionRules.ConsumeBOM.ToString();
            }
            if (context.GetFileVersion() < 235)
            {
                // Files before version 235 default ImmediatelyTryConsume to the string "False", so
                // older models do not try immediate consumption unless the run context forces it.
                this.GetImmediatelyTryConsume().RawValue = "False";
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// Adds the requests for one source: the top-level properties, one Materials row or an
        /// operation. Each handle may be Empty, and every value is resolved with the given row so
        /// row-scoped expressions evaluate correctly. Nothing is added when the skip condition is
        /// above zero or the consumption type maps to None.
        /// </summary>
        private static void AddConsumptionRequests(Definitions.TokenRunSpace2 token, Storage.ObjectRunSpace owner, global::Allocation.AllocationBatch request, AllocationModel.ElementHandle<Storage.EnumGridProperty> consumptionTypePropertyInstance, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> materialNamePropertyInstance, AllocationModel.ElementHandle<Storage.EnumGridProperty> inventorySiteTypePropertyInstance, AllocationModel.ElementHandle<ModelElements.CollectionArgument> siteObjectNamePropertyInstance, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> bomNamePropertyInstance, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> bomGroupNamePropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> quantityPropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> lotIDPropertyInstance, AllocationModel.ElementHandle<Storage.EnumGridProperty> recordMaterialCostPropertyInstance, AllocationModel.ElementHandle<LogExpressions.ElementPropertyInstance> onConsumedProcessPropertyInstance, AllocationModel.ElementHandle<Storage.NumericExpression> skipConsumptionConditionPropertyInstance, int row)
        {
            // The skip condition is checked only when the handle has a target; the top-level and
            // operation calls pass Empty, so only Materials rows can be skipped.
            if (skipConsumptionConditionPropertyInstance.HasTarget() && (double)skipConsumptionConditionPropertyInstance.Resolve((Calendars.ExecutionContext)token, token.ParentRunSpace, row) > 0d)
            {
                return;
            }
            Dorvetec.DorvetecEnums.MaterialOptions materialOption;
            // The resolved type can be either a BOMActionRules value or a MaterialOptions value;
            // the exact runtime type of the enum decides which mapping applies.
            System.Enum consumptionType = consumptionTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, row);
            // BOMActionRules is translated: ConsumeMaterial to Specific, ConsumeBOM to BOM,
            // ConsumeBOMGroup to BOMGroup, and any other member, ConsumeOperationMaterials
            // included, to None.
            if (consumptionType.GetType() == typeof(Dorvetec.DorvetecEnums.BOMActionRules))
            {
                switch ((Dorvetec.DorvetecEnums.BOMActionRules)consumptionType)
                {
                    case Dorvetec.DorvetecEnums.BOMActionRules.ConsumeMaterial:
                        materialOption = Dorvetec.DorvetecEnums.MaterialOptions.Specific;
                        break;
                    case Dorvetec.DorvetecEnums.BOMActionRules.ConsumeBOM:
                        materialOption = Dorvetec.DorvetecEnums.MaterialOptions.BOM;
                        break;
                    case Dorvetec.DorvetecEnums.BOMActionRules.ConsumeBOMGroup:
                        materialOption = Dorvetec.DorvetecEnums.MaterialOptions.BOMGroup;
                        break;
                    default:
                        materialOption = Dorvetec.DorvetecEnums.MaterialOptions.None;
                        break;
                }
            }
            else
            {
                // Any other enum type is cast straight to MaterialOptions.
                materialOption = (Dorvetec.DorvetecEnums.MaterialOptions)consumptionType;
            }
            if (materialOption == Dorvetec.DorvetecEnums.MaterialOptions.None)
            {
                return;
            }
            // A single material is resolved only when the material name handle has a target and
            // the option is Specific, or the option is BOM and either the BOM group name handle is
            // Empty or the flag resolved from the BOM name handle is false. Otherwise material
            // stays null, which later stops both a Specific request and the BOM return-queue loop.
            App.Inventory.InventoryRunSpace material = (materialOption == Dorvetec.DorvetecEnums.MaterialOptions.Specific || materialOption == Dorvetec.DorvetecEnums.MaterialOptions.BOM && (!bomGroupNamePropertyInstance.HasTarget() || !bomNamePropertyInstance.ResolveFlag(token, token.ParentRunSpace, row))) && materialNamePropertyInstance.HasTarget() ? global::Properties.ElementResolver.ResolveSpecificElementByProperty<App.Inventory.InventoryRunSpace, LogExpressions.ElementPropertyInstance>((Calendars.ExecutionContext)token, materialNamePropertyInstance, row, false, false) : null;
            // The bill of materials is resolved only for the BOM option with a BOM name handle;
            // for a bill of materials group, only for the BOMGroup option with a group name
            // handle.
            App.Inventory.BillOfMaterialsRunSpace billOfMaterials = materialOption == Dorvetec.DorvetecEnums.MaterialOptions.BOM && bomNamePropertyInstance.HasTarget() ? global::Properties.ElementResolver.ResolveSpecificElementByProperty<App.Inventory.BillOfMaterialsRunSpace, LogExpressions.ElementPropertyInstance>((Calendars.ExecutionContext)token, bomNamePropertyInstance, row, false, false) : null;
            App.Inventory.BillOfMaterialsGroupRunSpace billOfMaterialsGroup = materialOption == Dorvetec.DorvetecEnums.MaterialOptions.BOMGroup && bomGroupNamePropertyInstance.HasTarget() ? global::Properties.ElementResolver.ResolveSpecificElementByProperty<App.Inventory.BillOfMaterialsGroupRunSpace, LogExpressions.ElementPropertyInstance>((Calendars.ExecutionContext)token, bomGroupNamePropertyInstance, row, false, false) : null;
            // With no site type handle, as for operation materials, the site type is Local.
            Dorvetec.DorvetecEnums.InventorySiteType siteType = inventorySiteTypePropertyInstance.HasTarget() ? (Dorvetec.DorvetecEnums.InventorySiteType)inventorySiteTypePropertyInstance.ResolveEnum(token, token.ParentRunSpace, row) : Dorvetec.DorvetecEnums.InventorySiteType.Local;
            // Associated, parent and specific site types each resolve a fixed object through the
            // same resolver with the matching object type; Local and any other type leave site
            // null.
            Textures.FixedObjectRunSpace site = siteType == Dorvetec.DorvetecEnums.InventorySiteType.AssociatedObject ? global::Properties.ElementResolver.ResolveElementWithSourceIndex<Textures.FixedObjectRunSpace, ModelElements.CollectionArgument>((Calendars.ExecutionContext)token, global::Properties.ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false) : siteType == Dorvetec.DorvetecEnums.InventorySiteType.ParentObject ? global::Properties.ElementResolver.ResolveElementWithSourceIndex<Textures.FixedObjectRunSpace, ModelElements.CollectionArgument>((Calendars.ExecutionContext)token, global::Properties.ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false) : siteType == Dorvetec.DorvetecEnums.InventorySiteType.SpecificObject ? global::Properties.ElementResolver.ResolveElementWithSourceIndex<Textures.FixedObjectRunSpace, ModelElements.CollectionArgument>((Calendars.ExecutionContext)token, global::Properties.ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, row, false, false) : null;
            // A missing quantity handle gives 0, which AddStockRequest rejects, so a Specific
            // request without a quantity adds nothing. BOM components with fixed quantities do not
            // depend on this value.
            double quantity = quantityPropertyInstance.HasTarget() ? (double)quantityPropertyInstance.Resolve((Calendars.ExecutionContext)token, token.ParentRunSpace, row) : 0d;
            // The lot is the text form of the resolved numeric value, or an empty string when
            // there is no lot handle.
            string lotId = !lotIDPropertyInstance.HasTarget() ? string.Empty : lotIDPropertyInstance.Resolve((Calendars.ExecutionContext)token, token.ParentRunSpace, row).ToString();
            // Cost recording is on when the resolved value is above zero.
            bool recordMaterialCost = (double)recordMaterialCostPropertyInstance.Resolve((Calendars.ExecutionContext)token, token.ParentRunSpace, row) > 0d;
            // The callback is kept both as its property instance and as the resolved step
            // sequence, and both are passed on to every item.
            LogExpressions.ElementPropertyInstance onConsumedProcess = onConsumedProcessPropertyInstance.HasTarget() ? (LogExpressions.ElementPropertyInstance)onConsumedProcessPropertyInstance.ResolveTargetAt(token, token.ParentRunSpace, row) : null;
            Definitions.StepSequence onConsumedSequence = onConsumedProcessPropertyInstance.HasTarget() ? global::Properties.ElementResolver.ResolveSpecificElementByProperty<Definitions.StepSequence, LogExpressions.ElementPropertyInstance>((Calendars.ExecutionContext)token, onConsumedProcessPropertyInstance, row, false, false) : null;

            switch (materialOption)
            {
                case Dorvetec.DorvetecEnums.MaterialOptions.Specific:
                    // A Specific request uses the resolved site and no BOM group or component.
                    AddStockRequest(token, owner, request, material, site, null, null, lotId, quantity, recordMaterialCost, onConsumedProcess, onConsumedSequence, row);
                    break;
                case Dorvetec.DorvetecEnums.MaterialOptions.BOM:
                    if (billOfMaterials != null)
                    {
                        // A bill of materials becomes a group batch with no group element and a
                        // single unit built from its root group; each component's allocation
                        // becomes a requirement of that unit.
                        global::Allocation.AllocationUnit unit = request.CreateGroupBatch(row, token, owner, null, lotId).AddUnit(billOfMaterials.GetRootGroup());
                        using (Scheduling.ReadOnlyListView<global::Allocation.ComponentQuantityRange>.ListViewEnumerator components = billOfMaterials.ComponentRows.GetListEnumerator())
                        {
                            while (components.MoveNext())
                            {
                                global::Allocation.ComponentQuantityRange component = components.CurrentItem;
                                // Components use their own material and site. Percentage
                                // components scale their base quantity by the step quantity, so a
                                // base of 0.25 with quantity 8 requests 2, while other components
                                // request their base quantity unchanged.
                                Recording.TokenStockAllocation allocation = AddStockRequest(token, owner, request, component.GetAnchorRunSpace(), component.SiteSpace, billOfMaterials.GetRootGroup(), component, lotId, component.GetQuantityType() == Dorvetec.DorvetecEnums.ComponentQuantityType.Percentage ? component.GetBaseQuantity() * quantity : component.GetBaseQuantity(), recordMaterialCost, onConsumedProcess, onConsumedSequence, row);
                                if (allocation != null)
                                {
                                    // Items AddStockRequest rejects come back null and are left
                                    // out of the unit.
                                    unit.AddRequirement((global::Allocation.IMaterialRequirement)allocation);
                                }
                            }
                        }
                    }
                    // For BOM with a resolved material, each entry of its return queue adds a
                    // request for the entry's material at the step's site, with quantity equal to
                    // the entry's factor times the step quantity: a factor of 3 with quantity 2
                    // requests 6.
                    if (material != null)
                    {
                        for (int index = 0; index < material.ReturnQueue.Count; index++)
                        {
                            AddStockRequest(token, owner, request, material.ReturnQueue[index].Item1, site, null, null, lotId, material.ReturnQueue[index].Item2 * quantity, recordMaterialCost, onConsumedProcess, onConsumedSequence, row);
                        }
                    }
                    break;
                case Dorvetec.DorvetecEnums.MaterialOptions.BOMGroup:
                    if (billOfMaterialsGroup != null)
                    {
                        // A bill of materials group becomes one group batch, and each group row
                        // becomes its own unit holding the allocations of that row's components.
                        global::Allocation.AllocationGroup group = request.CreateGroupBatch(row, token, owner, billOfMaterialsGroup, lotId);
                        using (Scheduling.ReadOnlyListView<global::Allocation.BomGroupQuantityRange>.ListViewEnumerator groupRows = billOfMaterialsGroup.GroupRows.GetListEnumerator())
                        {
                            while (groupRows.MoveNext())
                            {
                                global::Allocation.BomGroupQuantityRange groupRow = groupRows.CurrentItem;
                                global::Allocation.AllocationUnit unit = group.AddUnit(groupRow);
                                using (Scheduling.ReadOnlyListView<global::Allocation.ComponentQuantityRange>.ListViewEnumerator components = groupRow.ComponentSpace.ComponentRows.GetListEnumerator())
                                {
                                    while (components.MoveNext())
                                    {
                                        global::Allocation.ComponentQuantityRange component = components.CurrentItem;
                                        // Same quantity rule as for a single bill of materials,
                                        // but the group row, not the root group, is recorded as
                                        // the item's BOM group.
                                        Recording.TokenStockAllocation allocation = AddStockRequest(token, owner, request, component.GetAnchorRunSpace(), component.SiteSpace, groupRow, component, lotId, component.GetQuantityType() == Dorvetec.DorvetecEnums.ComponentQuantityType.Percentage ? component.GetBaseQuantity() * quantity : component.GetBaseQuantity(), recordMaterialCost, onConsumedProcess, onConsumedSequence, row);
                                        if (allocation != null)
                                        {
                                            unit.AddRequirement((global::Allocation.IMaterialRequirement)allocation);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Adds one stock item to the batch and returns its allocation, or null when nothing was
        /// added.
        /// </summary>
        private static Recording.TokenStockAllocation AddStockRequest(Definitions.TokenRunSpace2 tokenRunSpace, Storage.ObjectRunSpace ownerObjectRunSpace, global::Allocation.AllocationBatch stockConsumptionRequest, App.Inventory.InventoryRunSpace material, Textures.FixedObjectRunSpace site, global::Allocation.BomGroupQuantityRange bomGroup, global::Allocation.ComponentQuantityRange component, string lotID, double quantity, bool recordMaterialCost, LogExpressions.ElementPropertyInstance onConsumedProcess, Definitions.StepSequence onConsumedSequence, int row)
        {
            // Zero or negative quantities are never added. When tracing is on, the trace message
            // uses placeholders for missing material, lot, site, component group, component parent
            // and BOM group.
            if (quantity <= 0d)
            {
                if (tokenRunSpace.TraceFlag)
                {
                    tokenRunSpace.traceMethod(tokenRunSpace, Localization.ScopeKind.Scope0, string.Format(Localization.ResourceStrings.TraceConsumeStepQuantityIsNotPositiveNumber(), (object)ownerObjectRunSpace.HierarchicalName, (object)quantity, (object)((material != null ? material.HierarchicalName : null) ?? "<none>"), (object)(string.IsNullOrEmpty(lotID) ? "<unspecified>" : lotID), (object)((site != null ? site.HierarchicalName : null) ?? "<none>"), (object)(string.IsNullOrEmpty(component?.GetGroupName()) ? "<unspecified>" : component?.GetGroupName()), (object)(component?.GetParentRunSpace()?.HierarchicalName ?? "<none>"), (object)(bomGroup?.GetBomGroupRunSpace()?.HierarchicalName ?? "<none>")));
                }
                return null;
            }
            // The inventory tracker is looked up for the material at the given site; a null
            // material or a null tracker means no item is added and null is returned.
            global::Allocation.InventoryTracker tracker = material?.GetInventoryFor((Calendars.ExecutionContext)tokenRunSpace, site);
            return tracker != null ? stockConsumptionRequest.AddItem(tracker, bomGroup, component, lotID, quantity, recordMaterialCost, onConsumedProcess, onConsumedSequence, row) : (Recording.TokenStockAllocation)null;
        }
    }
}
