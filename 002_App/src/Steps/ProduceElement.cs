/*
 * Runs a production step: a token resolves an owner object, inventory is produced for that owner,
 * and the token then leaves through the primary exit. Execute runs Produce first for the step's
 * own properties, then once for each row of the Materials repeat group, and then, when asked, once
 * for the owner's active operation activity. Produce converts a production type into a material, a
 * BOM or a BOM group, resolves the site, quantity, lot, delay and on-produced process, and passes
 * each resulting material and quantity to ProduceMaterial, which applies the movement to an
 * inventory tracker. The property fields are filled in BindToPropertyInstances, and Execute reads
 * them, so binding has to happen first. The override methods near the end adjust property names
 * and defaults when older file versions are loaded.
 */
using System;
using System.Collections.Generic;
using Dorvetec;
using Allocation;
using AllocationModel;
using App.Inventory;
using Constraints;
using ComponentExtensions;
using Descriptors;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Tables;
using Textures;
using Visuals;
using Xml;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace Steps
{
    internal class ProduceElement : Definitions.SeededDefinitionBase<ProduceStep>
    {
        /// <summary>
        /// Holds the component group names already produced within the current BOM. Every Produce
        /// call made by this step instance receives this one set. It is cleared at the start of
        /// each BOM's component loop, so a named group produces at most once per BOM.
        /// </summary>
        private readonly HashSet<string> instanceTracker = new HashSet<string>();

        public ProduceElement(string name, ServiceContainer container) : base(name, container)
        {
        }

        public EnumGridProperty OwnerType { get; private set; }

        public ElementPropertyInstance OwnerObject { get; private set; }

        public EnumGridProperty ProductionType { get; private set; }

        public ElementPropertyInstance MaterialName { get; private set; }

        public EnumGridProperty InventorySiteType { get; private set; }

        public CollectionArgument SiteObjectName { get; private set; }

        public ElementPropertyInstance BOMName { get; private set; }

        public ElementPropertyInstance BOMGroupName { get; private set; }

        public NumericExpression Quantity { get; private set; }

        public NumericExpression LotID { get; private set; }

        public NumericExpression ProductionDelayTime { get; private set; }

        public NumericExpression RecordAsOrderReceivedCondition { get; private set; }

        public ElementPropertyInstance OnProducedProcess { get; private set; }

        public RepeatGroup Materials { get; private set; }

        public BoolExpression ImmediatelyTryAllocate { get; private set; }

        public EnumGridProperty ProduceOperationMaterials { get; private set; }

        /// <summary>
        /// Each property is looked up by name in propertyGroup and then cast explicitly, so a
        /// property found with a different type throws InvalidCastException. The base binding runs
        /// only after all of these fields are set.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            OwnerType = (EnumGridProperty)propertyGroup.Find(property => property.Name == "OwnerType", FactoryFlag.Flag0);
            OwnerObject = (ElementPropertyInstance)propertyGroup.Find(property => property.Name == "OwnerObject", FactoryFlag.Flag0);
            ProductionType = (EnumGridProperty)propertyGroup.Find(property => property.Name == "ProductionType", FactoryFlag.Flag0);
            MaterialName = (ElementPropertyInstance)propertyGroup.Find(property => property.Name == "MaterialName", FactoryFlag.Flag0);
            InventorySiteType = (EnumGridProperty)propertyGroup.Find(property => property.Name == "InventorySiteType", FactoryFlag.Flag0);
            SiteObjectName = (CollectionArgument)propertyGroup.Find(property => property.Name == "SiteObjectName", FactoryFlag.Flag0);
            BOMName = (ElementPropertyInstance)propertyGroup.Find(property => property.Name == "BOMName", FactoryFlag.Flag0);
            BOMGroupName = (ElementPropertyInstance)propertyGroup.Find(property => property.Name == "BOMGroupName", FactoryFlag.Flag0);
            Quantity = (NumericExpression)propertyGroup.Find(property => property.Name == "Quantity", FactoryFlag.Flag0);
            LotID = (NumericExpression)propertyGroup.Find(property => property.Name == "LotID", FactoryFlag.Flag0);
            ProductionDelayTime = (NumericExpression)propertyGroup.Find(property => property.Name == "ProductionDelayTime", FactoryFlag.Flag0);
            RecordAsOrderReceivedCondition = (NumericExpression)propertyGroup.Find(property => property.Name == "RecordAsOrderReceivedCondition", FactoryFlag.Flag0);
            OnProducedProcess = (ElementPropertyInstance)propertyGroup.Find(property => property.Name == "OnProducedProcess", FactoryFlag.Flag0);
            Materials = (RepeatGroup)propertyGroup.Find(property => property.Name == "Materials", FactoryFlag.Flag0);
            ProduceOperationMaterials = (EnumGridProperty)propertyGroup.Find(property => property.Name == "ProduceOperationMaterials", FactoryFlag.Flag0);
            ImmediatelyTryAllocate = (BoolExpression)propertyGroup.Find(property => property.Name == "ImmediatelyTryAllocate", FactoryFlag.Flag0);

            base.BindToPropertyInstances();
        }

        public override string GetSummary()
        {
            // The summary is the raw, unevaluated text of MaterialName, and no other property
            // appears in it.
            return MaterialName.RawValue;
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // Uses the owner type and the owner object property to find the object that does the
            // producing. That object is passed to every Produce call below.
            ObjectRunSpace ownerObjectRunSpace = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>(token, OwnerType, OwnerObject, false, false);

            // When no owner resolves, nothing is produced and the token continues straight through
            // the primary exit.
            if (ownerObjectRunSpace == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }

            // Allocation is tried immediately when either the step's expression is true or the run
            // context asks for it on every production. The value is computed once and used for
            // every Produce call in this execution.
            bool immediatelyTryAllocate = ImmediatelyTryAllocate.ResolveBooleanValue(token, token.ParentRunSpace) || ((ElementRunSpace)token).GetRunContext().AlwaysTryImmediatelyAllocateMaterial();

            // The first production uses the step's own properties. It has no skip condition (an
            // empty handle), and it passes index -1 because these properties do not belong to a
            // repeat-group row.
            Produce(token, ownerObjectRunSpace, new ElementHandle<EnumGridProperty>(ProductionType), new ElementHandle<ElementPropertyInstance>(MaterialName), new ElementHandle<EnumGridProperty>(InventorySiteType), new ElementHandle<CollectionArgument>(SiteObjectName),
                new ElementHandle<ElementPropertyInstance>(BOMName), new ElementHandle<ElementPropertyInstance>(BOMGroupName), new ElementHandle<NumericExpression>(Quantity), new ElementHandle<NumericExpression>(LotID),
                new ElementHandle<NumericExpression>(ProductionDelayTime), new ElementHandle<NumericExpression>(RecordAsOrderReceivedCondition), new ElementHandle<ElementPropertyInstance>(OnProducedProcess), ElementHandle<NumericExpression>.Empty, -1, immediatelyTryAllocate, instanceTracker);

            // Each row of Materials produces for the same owner and uses the same
            // immediate-allocation choice as the main production.
            int count = Materials.GetRowCount(token, token.ParentRunSpace, (ElementRunSpace)null);

            for (int i = 0; i < count; i++)
            {
                // The row scope is disposed after each row, so handles created from it are only
                // used inside this block.
                using (ResolutionScope row = Materials.CreateRowScope(i, token, token.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0))
                {
                    // Columns 0 to 10 line up in order with the same parameters as the step
                    // properties in the first call. Column 11 is the skip condition, which only
                    // rows have, and the row index i is passed so each handle resolves against its
                    // own row.
                    Produce(token, ownerObjectRunSpace, row.CreateHandle<EnumGridProperty>(0), row.CreateHandle<ElementPropertyInstance>(1), row.CreateHandle<EnumGridProperty>(2),
                        row.CreateHandle<CollectionArgument>(3), row.CreateHandle<ElementPropertyInstance>(4), row.CreateHandle<ElementPropertyInstance>(5),
                        row.CreateHandle<NumericExpression>(6), row.CreateHandle<NumericExpression>(7), row.CreateHandle<NumericExpression>(8), row.CreateHandle<NumericExpression>(9),
                        row.CreateHandle<ElementPropertyInstance>(10), row.CreateHandle<NumericExpression>(11), i, immediatelyTryAllocate, instanceTracker);
                }
            }

            // A third production happens when ProductionType is FromOperationActivity or when
            // ProduceOperationMaterials evaluates above zero. Produce maps FromOperationActivity
            // to Undefined, so in that case the first Produce call above returned without
            // producing anything.
            if ((DorvetecEnums.BOMActionRules)ProductionType.GetEnumValue(token, token.ParentRunSpace) == DorvetecEnums.BOMActionRules.FromOperationActivity || (double)ProduceOperationMaterials.Evaluate(token, token.ParentRunSpace) > 0d)
            {
                // The as cast gives null when the owner is not a TravelingEntity, and the check
                // below then reports an error.
                TravelingEntity ownerEntity = ownerObjectRunSpace as TravelingEntity;

                // An error is reported when the owner is not a traveling entity, has no traveler
                // state, or has an active segment of zero or less. After the report the code goes
                // on to the primary exit without producing.
                if (ownerEntity == null || ownerEntity.GetTravelerState() == null || ownerEntity.GetTravelerState().GetActiveSegment() <= 0)
                {
                    ErrorReporter.ReportPropertyError(token, ProduceOperationMaterials, string.Format(ResourceStrings.ErrorEntityNotPerformingOperationActivity(), ownerObjectRunSpace.HierarchicalName));
                }
                else
                {
                    // The activity at the active segment is taken as the one in progress, and its
                    // definition is assumed to be a BatchActivityElement. A different type throws
                    // an InvalidCastException.
                    BatchActivityElement activity = (BatchActivityElement)ownerEntity.GetTravelerState().GetSegment(ownerEntity.GetTravelerState().GetActiveSegment()).GetDefinition().ElementDefinition;

                    // Production type, material name and quantity come from the activity, and the
                    // delay comes from this step. Site, BOM, BOM group, lot, record condition,
                    // process and skip condition are empty. Produce therefore uses the Global site
                    // type (which gives a null site), an empty lot, no order recording and no
                    // on-produced process.
                    Produce(token, ownerObjectRunSpace, new ElementHandle<EnumGridProperty>(activity.GetMaterialProductionType()), new ElementHandle<ElementPropertyInstance>(activity.GetProducedMaterialName()),
                        ElementHandle<EnumGridProperty>.Empty, ElementHandle<CollectionArgument>.Empty, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<ElementPropertyInstance>.Empty,
                        new ElementHandle<NumericExpression>(activity.GetProducedMaterialQuantity()), ElementHandle<NumericExpression>.Empty, new ElementHandle<NumericExpression>(ProductionDelayTime),
                        ElementHandle<NumericExpression>.Empty, ElementHandle<ElementPropertyInstance>.Empty, ElementHandle<NumericExpression>.Empty, -1, immediatelyTryAllocate, instanceTracker);
                }
            }

            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// When the file version is below 42, a property named Owner (in any letter case) is loaded
        /// into OwnerType. All other names, and all newer files, use the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string propertyName, XmlReadContext context)
        {
            if (context.GetFileVersion() < 42 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "Owner"))
            {
                return OwnerType;
            }
            else
            {
                return base.GetPropertyForLoad(propertyName, context);
            }
        }

        /// <summary>
        /// These defaults apply according to the file version. A file of version 50, for example,
        /// gets both defaults, while a file of version 100 gets only ImmediatelyTryAllocate set to
        /// False. Base defaults load after them.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() < 93)
            {
                ProductionType.RawValue = DorvetecEnums.BOMActionRules.FromAssociatedBOM.ToString();
            }

            if (context.GetFileVersion() < 235)
            {
                ImmediatelyTryAllocate.RawValue = "False";
            }

            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// Any handle may be empty, which HasTarget reports. The index is -1 for step-level
        /// properties or the repeat-group row number, and it is passed to every resolve so row
        /// values are read from the right row.
        /// </summary>
        private static void Produce(Definitions.TokenRunSpace2 tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, ElementHandle<EnumGridProperty> productionTypePropertyInstance, ElementHandle<ElementPropertyInstance> materialNamePropertyInstance, ElementHandle<EnumGridProperty> inventorySiteTypePropertyInstance,
            ElementHandle<CollectionArgument> siteObjectNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomNamePropertyInstance, ElementHandle<ElementPropertyInstance> bomGroupNamePropertyInstance, ElementHandle<NumericExpression> quantityPropertyInstance, ElementHandle<NumericExpression> lotIDPropertyInstance,
            ElementHandle<NumericExpression> productionDelayTimePropertyInstance, ElementHandle<NumericExpression> recordAsOrderReceivedConditionPropertyInstance, ElementHandle<ElementPropertyInstance> onProducedProcessPropertyInstance,
            ElementHandle<NumericExpression> skipProductionConditionPropertyInstance, int index, bool immediatelyTryAllocate, HashSet<string> instanceTracker)
        {
            // Production is skipped only when a skip condition exists and evaluates above zero. An
            // empty handle never skips.
            if (skipProductionConditionPropertyInstance.HasTarget() && (double)skipProductionConditionPropertyInstance.Resolve(tokenRunSpace, tokenRunSpace.ParentRunSpace, index) > 0d)
            {
                return;
            }

            // The resolved value can be either a BOMActionRules or a MaterialOptions enum, and the
            // next statement handles both.
            Enum productionTypeValue = productionTypePropertyInstance.ResolveEnum(tokenRunSpace, tokenRunSpace.ParentRunSpace, index);

            // BOMActionRules values are translated, for example FromAssociatedBOM becomes BOM. Any
            // value not listed, including FromOperationActivity, becomes Undefined. Values of any
            // other enum type are cast directly to MaterialOptions.
            DorvetecEnums.MaterialOptions productionType = productionTypeValue.GetType() == typeof(DorvetecEnums.BOMActionRules) ? (DorvetecEnums.BOMActionRules)productionTypeValue switch
            {
                DorvetecEnums.BOMActionRules.FromProductionStep => DorvetecEnums.MaterialOptions.Material,
                DorvetecEnums.BOMActionRules.FromAssociatedBOM => DorvetecEnums.MaterialOptions.BOM,
                DorvetecEnums.BOMActionRules.FromBOMGroup => DorvetecEnums.MaterialOptions.BOMGroup,
                _ => DorvetecEnums.MaterialOptions.Undefined,
            } : (DorvetecEnums.MaterialOptions)productionTypeValue;

            // An Undefined type ends this production silently, with no error or trace.
            if (productionType == DorvetecEnums.MaterialOptions.Undefined)
            {
                return;
            }

            // A material is resolved for the Material type. It is also resolved for the BOM type
            // when the BOM group handle has no target or the BOM name handle's flag resolves
            // false. In every case the material name handle must have a target, and otherwise the
            // material is null. For BOM, this material drives the ReturnQueue loop further down.
            InventoryRunSpace materialDefinition = (productionType == DorvetecEnums.MaterialOptions.Material || (productionType == DorvetecEnums.MaterialOptions.BOM && (!bomGroupNamePropertyInstance.HasTarget() || !bomNamePropertyInstance.ResolveFlag(tokenRunSpace, tokenRunSpace.ParentRunSpace, index))))
                && materialNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(tokenRunSpace, materialNamePropertyInstance, index, false, false) : null;

            // The BOM is resolved only for the BOM type with a BOM name target, and the BOM group
            // only for the BOMGroup type with a group name target. Otherwise each stays null, and
            // its branch below produces nothing.
            BillOfMaterialsRunSpace bomDefinitionInstance = productionType == DorvetecEnums.MaterialOptions.BOM && bomNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsRunSpace, ElementPropertyInstance>(tokenRunSpace, bomNamePropertyInstance, index, false, false) : null;

            BillOfMaterialsGroupRunSpace bomGroupDefinition = productionType == DorvetecEnums.MaterialOptions.BOMGroup && bomGroupNamePropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<BillOfMaterialsGroupRunSpace, ElementPropertyInstance>(tokenRunSpace, bomGroupNamePropertyInstance, index, false, false) : null;

            // With no site type target the site type defaults to Global. Global is not a case in
            // the switch below, so the material site becomes null.
            DorvetecEnums.InventorySiteType siteType = inventorySiteTypePropertyInstance.HasTarget() ? (DorvetecEnums.InventorySiteType)inventorySiteTypePropertyInstance.ResolveEnum(tokenRunSpace, tokenRunSpace.ParentRunSpace, index) : DorvetecEnums.InventorySiteType.Global;

            // Only associated, parent and specific objects resolve a site, each through the site
            // object name argument for the current row. BOM components ignore this site and use
            // their own SiteSpace instead.
            FixedObjectRunSpace materialSite = siteType switch
            {
                DorvetecEnums.InventorySiteType.AssociatedObject => ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(tokenRunSpace, ElementResolver.ObjectType.AssociatedObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, index, false, false),
                DorvetecEnums.InventorySiteType.ParentObject => ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(tokenRunSpace, ElementResolver.ObjectType.ParentObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, index, false, false),
                DorvetecEnums.InventorySiteType.SpecificObject => ElementResolver.ResolveElementWithSourceIndex<FixedObjectRunSpace, CollectionArgument>(tokenRunSpace, ElementResolver.ObjectType.SpecificObject, inventorySiteTypePropertyInstance, siteObjectNamePropertyInstance, index, false, false),
                _ => null,
            };

            // A missing quantity counts as 0. For example, a Material production then does
            // nothing, because ProduceMaterial skips quantities of 0 or less. A fixed-quantity BOM
            // component of 3 still produces 3, since it is not multiplied.
            double productionAmount = quantityPropertyInstance.HasTarget() ? (double)quantityPropertyInstance.Resolve(tokenRunSpace, tokenRunSpace.ParentRunSpace, index) : 0d;

            // The lot ID is the string form of the resolved value, or an empty string when there
            // is no lot property.
            string lotID = lotIDPropertyInstance.HasTarget() ? lotIDPropertyInstance.Resolve(tokenRunSpace, tokenRunSpace.ParentRunSpace, index).ToString() : string.Empty;

            // The delay is resolved without a HasTarget check. Every caller in this file supplies
            // a delay handle, either ProductionDelayTime or row column 8.
            double productionDelayTime = (double)productionDelayTimePropertyInstance.Resolve(tokenRunSpace, tokenRunSpace.ParentRunSpace, index);

            // The report shows the delay scaled to display time units, the unit name and the
            // property's hierarchical name. After the report, the value is still passed on
            // unchanged.
            if (productionDelayTime < 0d)
            {
                double convertedDelayTime = ((ElementRunSpace)tokenRunSpace).GetRunContext().ScaleToDisplayUnits(productionDelayTime, DorvetecEnums.UnitType.Time);
                ErrorReporter.ReportPropertyError(tokenRunSpace, productionDelayTimePropertyInstance.GetTarget(), string.Format(ResourceStrings.ErrorNegativeValueException(),
                    convertedDelayTime.ToString(), ((ElementRunSpace)tokenRunSpace).GetRunContext().GetDisplayUnitName(DorvetecEnums.UnitType.Time) + " ", productionDelayTimePropertyInstance.GetTarget().GetHierarchicalName()));
            }

            // Receipt is recorded as an order only when the condition exists and evaluates above
            // zero.
            bool recordAllocation = recordAsOrderReceivedConditionPropertyInstance.HasTarget() && (double)recordAsOrderReceivedConditionPropertyInstance.Resolve(tokenRunSpace, tokenRunSpace.ParentRunSpace, index) > 0d;

            // The process property, its step sequence and its named target variables are resolved
            // once here. Every ProduceMaterial call below shares them.
            ElementPropertyInstance onProducedProcess = onProducedProcessPropertyInstance.HasTarget() ? (ElementPropertyInstance)onProducedProcessPropertyInstance.ResolveTargetAt(tokenRunSpace, tokenRunSpace.ParentRunSpace, index) : null;

            StepSequence onProducedProcessLogicInstance = onProducedProcessPropertyInstance.HasTarget() ? ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>(tokenRunSpace, onProducedProcessPropertyInstance, index, false, false) : null;

            NamedTarget[] onProducedProcessLogicInstanceVariables = onProducedProcess != null ? onProducedProcess.GetNamedTargets(tokenRunSpace, tokenRunSpace.ParentRunSpace) : null;

            switch (productionType)
            {
                case DorvetecEnums.MaterialOptions.Material:
                    // A single material is produced at the site from the site type. It has no BOM,
                    // no BOM group and an empty component ID.
                    ProduceMaterial(tokenRunSpace, ownerObjectRunSpace, materialDefinition, materialSite, null, null, string.Empty, lotID, productionAmount, productionDelayTime, recordAllocation, onProducedProcessLogicInstance, onProducedProcessLogicInstanceVariables, immediatelyTryAllocate);
                    break;
                case DorvetecEnums.MaterialOptions.BOM:
                    if (bomDefinitionInstance != null)
                    {
                        // Clearing the set stops group names from an earlier BOM or an earlier row
                        // from blocking components of this BOM.
                        instanceTracker.Clear();
                        using (var fromToMappings = bomDefinitionInstance.ComponentRows.GetListEnumerator())
                        {
                            while (fromToMappings.MoveNext())
                            {
                                ComponentQuantityRange fromToMapping = fromToMappings.CurrentItem;
                                // Rows without a group name are always considered, while a named
                                // group produces only its first valid row. For rows A, B and C all
                                // in group G, where A is invalid, A is skipped without recording
                                // G, B produces and records G, and C is skipped.
                                if (string.IsNullOrEmpty(fromToMapping.GetGroupName()) || !instanceTracker.Contains(fromToMapping.GetGroupName()))
                                {
                                    if (fromToMapping.IsValid(tokenRunSpace, ownerObjectRunSpace, lotID, null))
                                    {
                                        // A ValuePerProduction component multiplies its base
                                        // quantity by the production amount, so a base of 2 with
                                        // an amount of 5 produces 10. Any other quantity type uses
                                        // the base quantity alone.
                                        ProduceMaterial(tokenRunSpace, ownerObjectRunSpace, fromToMapping.GetAnchorRunSpace(), fromToMapping.SiteSpace, null, bomDefinitionInstance, fromToMapping.GetGroupName(), lotID,
                                            fromToMapping.GetQuantityType() == DorvetecEnums.ComponentQuantityType.ValuePerProduction ? fromToMapping.GetBaseQuantity() * productionAmount : fromToMapping.GetBaseQuantity(),
                                            productionDelayTime, recordAllocation, onProducedProcessLogicInstance, onProducedProcessLogicInstanceVariables, immediatelyTryAllocate);
                                        // Only rows that passed IsValid and were produced add
                                        // their group name. An empty name is added too, but the
                                        // IsNullOrEmpty test means it never blocks anything.
                                        instanceTracker.Add(fromToMapping.GetGroupName());
                                    }
                                }
                            }
                        }
                    }
                    // In the BOM case, a resolved material also produces each ReturnQueue entry at
                    // the material site, scaled by the amount. For example, Item2 of 0.5 with an
                    // amount of 4 produces 2.
                    if (materialDefinition != null)
                    {
                        for (int i = 0; i < materialDefinition.ReturnQueue.Count; i++)
                        {
                            ProduceMaterial(tokenRunSpace, ownerObjectRunSpace, materialDefinition.ReturnQueue[i].Item1, materialSite, null, null, string.Empty, lotID,
                                materialDefinition.ReturnQueue[i].Item2 * productionAmount,
                                productionDelayTime, recordAllocation, onProducedProcessLogicInstance, onProducedProcessLogicInstanceVariables, immediatelyTryAllocate);
                        }
                    }

                    break;
                case DorvetecEnums.MaterialOptions.BOMGroup:
                    if (bomGroupDefinition != null)
                    {
                        using (var bomDefinitions = bomGroupDefinition.GroupRows.GetListEnumerator())
                        {
                            while (bomDefinitions.MoveNext())
                            {
                                BomGroupQuantityRange bomDefinition = bomDefinitions.CurrentItem;
                                // The group's BOMs are checked in order, and only the first one
                                // that is valid for the owner produces anything.
                                if (bomDefinition.IsValid(tokenRunSpace, ownerObjectRunSpace))
                                {
                                    instanceTracker.Clear();
                                    using (var fromToMappings = bomDefinition.ComponentSpace.ComponentRows.GetListEnumerator())
                                    {
                                        while (fromToMappings.MoveNext())
                                        {
                                            ComponentQuantityRange fromToMapping = fromToMappings.CurrentItem;
                                            if (string.IsNullOrEmpty(fromToMapping.GetGroupName()) || !instanceTracker.Contains(fromToMapping.GetGroupName()))
                                            {
                                                // Here the BOM group is passed to IsValid, while the
                                                // plain BOM case passes null.
                                                if (fromToMapping.IsValid(tokenRunSpace, ownerObjectRunSpace, lotID, bomGroupDefinition))
                                                {
                                                    // Each component is recorded against both the group
                                                    // and the BOM that was selected from it.
                                                    ProduceMaterial(tokenRunSpace, ownerObjectRunSpace, fromToMapping.GetAnchorRunSpace(), fromToMapping.SiteSpace, bomGroupDefinition, bomDefinition.ComponentSpace, fromToMapping.GetGroupName(), lotID,
                                                        fromToMapping.GetQuantityType() == DorvetecEnums.ComponentQuantityType.ValuePerProduction ? fromToMapping.GetBaseQuantity() * productionAmount : fromToMapping.GetBaseQuantity(),
                                                        productionDelayTime, recordAllocation, onProducedProcessLogicInstance, onProducedProcessLogicInstanceVariables, immediatelyTryAllocate);
                                                    instanceTracker.Add(fromToMapping.GetGroupName());
                                                }
                                            }
                                        }
                                    }
                                    // Returning here ends Produce after the first valid BOM, so
                                    // later BOMs in the group are never checked.
                                    return;
                                }
                            }
                        }
                    }
                    // Reached only when there is no group or no BOM in it is valid, and in that
                    // case nothing is produced.
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This is the single point where inventory actually changes. Every path through Produce
        /// ends here once for each material and quantity.
        /// </summary>
        private static void ProduceMaterial(Definitions.TokenRunSpace2 tokenRunSpace, ObjectRunSpace ownerObjectRunSpace, InventoryRunSpace material, FixedObjectRunSpace site, BillOfMaterialsGroupRunSpace bomGroup, BillOfMaterialsRunSpace bom, string componentID, string lotID, double quantity, double productionDelayTime, bool recordAllocation, Definitions.StepSequence onProducedProcess, NamedTarget[] onProducedProcessVariables, bool immediatelyTryAllocate)
        {
            // A quantity of 0 or less produces nothing. A trace line is written only when tracing
            // is on, and it uses placeholder text for a missing material, lot, site, component,
            // BOM or group.
            if (quantity <= 0d)
            {
                if (tokenRunSpace.TraceFlag)
                {
                    tokenRunSpace.traceMethod(tokenRunSpace, ScopeKind.Scope0,
                        string.Format(ResourceStrings.ProduceStepQuantityIsNotPositiveNumber(),
                            ownerObjectRunSpace.HierarchicalName,
                            quantity,
                            material?.HierarchicalName ?? "<none>",
                            string.IsNullOrEmpty(lotID) ? "<unspecified>" : lotID,
                            site?.HierarchicalName ?? "<none>",
                            string.IsNullOrEmpty(componentID) ? "<unspecified>" : componentID,
                            bom?.HierarchicalName ?? "<none>",
                            bomGroup?.HierarchicalName ?? "<none>")
                    );
                }
                return;
            }

            // A null material yields a null tracker, so production stops quietly. The site may
            // also be null, for example with the Global site type.
            InventoryTracker inventory = material?.GetInventoryFor(tokenRunSpace, site);

            if (inventory == null)
            {
                return;
            }
            // The tracker receives the full context: owner, BOM group and BOM, component, lot,
            // quantity, delay, whether to record an order, the on-produced process with its
            // variables, and whether to try allocation immediately.
            inventory.ApplyMovement(tokenRunSpace, ownerObjectRunSpace, bomGroup, bom, componentID, lotID, quantity, productionDelayTime, recordAllocation, onProducedProcess, onProducedProcessVariables, immediatelyTryAllocate);
        }
    }
}
