/*
 * Declares the "Produce" step's configurable properties and creates a ProduceElement for each
 * named instance. The constructor builds top-level properties for owner selection and production
 * type. Material, inventory site, BOM, BOM group and quantity properties depend on the production
 * type through switch conditions. Lot, delay, order-received condition and on-produced process
 * follow. A repeating "Materials" property carries a parallel set of prefixed sub-properties plus
 * a skip condition, and two further flags close the set. No alternate exit is requested, unlike
 * steps that pass an exit tuple to the base constructor.
 */
using Definitions;
using LogExpressions;
namespace Steps
{
    using System;

    using Dorvetec;
    using Dorvetec.DorvetecEnums;

    using Dorvetec.Containers;

    using AddInLoading;
    using App.Inventory;
    using Bindings;
    using Constraints;
    using Hosting;
    using ModelElements;
    using Properties2;
    using Resources2;
    using Storage;

    using static Localization.ResourceStrings;

    /// <summary>
    /// Registered in the "Regular" category and associated there with ConsumeStep.
    /// </summary>
    [StepCategory("Regular", typeof(ConsumeStep))]
    internal class ProduceStep : Definitions.SingletonStepDefinition<ProduceStep>
    {
        /// <summary>
        /// The null nullable tuple means no extra exit is defined for this step.
        /// </summary>
        public ProduceStep(ServiceContainer esv) : base("Produce", esv, default((string, string, string)?))
        {
            // Set the step description.
            SetDescription(StepDescriptionProduce());

            // The properties of the Produce step are as follows.
            EnumProperty ex = new EnumProperty("OwnerType", typeof(OwnerType)) { DisplayName = ProduceOwnerTypeDisplayName(), Description = ProduceOwnerTypeDescription(), CategoryName = CategoryName_AdvancedOptions };
            // ParentObject is the default owner, so OwnerObject only matters once OwnerType is
            // changed.
            ex.DefaultString = OwnerType.ParentObject.ToString();
            ElementReferenceProperty en = new ElementReferenceProperty("OwnerObject") { DisplayName = ProduceOwnerObjectDisplayName(), Description = ProduceOwnerObjectDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = String.Empty, RequiredValue = false };
            // OwnerObject depends on OwnerType and applies at switch value 2.0.
            en.SwitchProperty = ex;
            en.SetSwitchValue(2.0d);

            EnumProperty ej = new EnumProperty("ProductionType", typeof(BOMActionRules));
            ej.DisplayName = ProduceProductionTypeDisplayName();
            ej.Description = ProduceProductionTypeDescription();
            ej.CategoryName = CategoryName_BasicLogic;
            ej.DefaultString = BOMActionRules.Material.ToString();
            // Four visibility flags for the BOMActionRules values; only the third entry is hidden.
            ej.SetVisibleValues(new bool[] { true, true, false, true });
            ElementReferenceProperty et = new ElementReferenceProperty("MaterialName", typeof(InventoryElement2)) { DisplayName = ProduceMaterialNameDisplayName(), Description = ProduceMaterialNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            // MaterialName applies only while ProductionType equals Material; this condition is
            // given as the enum name string rather than a number.
            et.SwitchProperty = ej;
            et.SwitchNumericCondition = SwitchNumericConditions.Equal;
            et.SwitchValue = BOMActionRules.Material.ToString();
            // The site type shares the Material condition and defaults to Global, so
            // SiteObjectName is unused by default.
            EnumProperty ez = new EnumProperty("InventorySiteType", typeof(InventorySiteType)) { DisplayName = ProduceInventorySiteTypeDisplayName(), Description = ProduceInventorySiteTypeDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = InventorySiteType.Global.ToString() };
            ez.SwitchProperty = ej;
            ez.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ez.SwitchValue = BOMActionRules.Material.ToString();
            ObjectReferenceProperty ef = new ObjectReferenceProperty("SiteObjectName") { DisplayName = ProduceSiteObjectNameDisplayName(), Description = ProduceSiteObjectNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            // SiteObjectName depends on InventorySiteType, not directly on ProductionType, and
            // applies at switch value 3.0. It is therefore reachable only when both switches line
            // up.
            ef.SwitchProperty = ez;
            ef.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ef.SetSwitchValue(3.0d);
            ElementReferenceProperty ge = new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement)) { DisplayName = ProduceBOMNameDisplayName(), Description = ProduceBOMNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            // BOMName and BOMGroupName depend on ProductionType at switch values 1.0 and 3.0
            // respectively.
            ge.SwitchProperty = ej;
            ge.SwitchNumericCondition = SwitchNumericConditions.Equal;
            ge.SetSwitchValue(1.0d);
            ElementReferenceProperty fj = new ElementReferenceProperty("BOMGroupName", typeof(BillOfMaterialsGroupElement)) { DisplayName = ProduceBOMGroupNameDisplayName(), Description = ProduceBOMGroupNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            fj.SwitchProperty = ej;
            fj.SwitchNumericCondition = SwitchNumericConditions.Equal;
            fj.SetSwitchValue(3.0d);
            ExpressionProperty ey = new ExpressionProperty("Quantity") { DisplayName = ProduceQuantityDisplayName(), Description = ProduceQuantityDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = "1.0" };
            // Quantity uses NotEqual, so it applies for every production type except the one at
            // switch value 2.0.
            ey.SwitchProperty = ej;
            ey.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ey.SetSwitchValue(2.0d);
            // LotID has no switch and always applies; it may stay empty because it is not
            // required.
            ExpressionProperty dj = new ExpressionProperty("LotID") { DisplayName = ProduceLotIDDisplayName(), Description = ProduceLotIDDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            ExpressionProperty fb = new ExpressionProperty("ProductionDelayTime") { DisplayName = ProduceProductionDelayTimeDisplayName(), Description = ProduceProductionDelayTimeDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = "0.0" };
            // The delay is entered as a time value, may not be infinite and defaults to zero.
            fb.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            fb.SetInfinityAllowed(false);
            fb.SetIconVisible(true);
            // Defaults to "True", so production is recorded as an order received unless this is
            // overridden.
            ExpressionProperty fq = new ExpressionProperty("RecordAsOrderReceivedCondition") { DisplayName = ProduceRecordAsOrderReceivedConditionDisplayName(), Description = ProduceRecordAsOrderReceivedConditionDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = "True", RequiredValue = false };
            // The process reference disallows process return values.
            ElementReferenceProperty pp = new ElementReferenceProperty("OnProducedProcess", typeof(ProcessElement)) { DisplayName = ProduceOnProducedProcessDisplayName(), Description = ProduceOnProducedProcessDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = String.Empty, RequiredValue = false, allowProcessReturnValues = false };

            // The repeating property owns its own definitions collection with a basic group shown
            // expanded and an advanced group shown collapsed.
            RepeatingPropertyDefinition ep = new RepeatingPropertyDefinition("Materials", this) { DisplayName = ProduceMaterialsDisplayName(), Description = ProduceMaterialsDescription(), CategoryName = CategoryName_BasicLogic, RequiredValue = false };
            // The group names double as their descriptions.
            PropertyGroup cs = new PropertyGroup { Name = CategoryName_BasicLogic, Description = CategoryName_BasicLogic, InitiallyExpanded = true };
            PropertyGroup cp = new PropertyGroup { Name = CategoryName_AdvancedOptions, Description = CategoryName_AdvancedOptions, InitiallyExpanded = false };
            ep.Definitions.AddGroup(cs);
            ep.Definitions.AddGroup(cp);

            // Each sub-property mirrors a top-level one under a "Materials" prefix. The switches
            // point at the repeating set's own properties (mej, mez), not at the top-level ones.
            EnumProperty mej = new EnumProperty("MaterialsProductionType", typeof(BOMActionRules));
            mej.DisplayName = ProduceProductionTypeDisplayName();
            mej.Description = ProduceProductionTypeDescription();
            mej.CategoryName = CategoryName_BasicLogic;
            mej.DefaultString = BOMActionRules.Material.ToString();
            // Same visibility flags as the top-level production type, hiding the third value.
            mej.SetVisibleValues(new bool[] { true, true, false, true });
            ElementReferenceProperty met = new ElementReferenceProperty("MaterialsMaterialName", typeof(InventoryElement2)) { DisplayName = ProduceMaterialNameDisplayName(), Description = ProduceMaterialNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            met.SwitchProperty = mej;
            met.SwitchNumericCondition = SwitchNumericConditions.Equal;
            met.SwitchValue = BOMActionRules.Material.ToString();
            EnumProperty mez = new EnumProperty("MaterialsInventorySiteType", typeof(InventorySiteType)) { DisplayName = ProduceInventorySiteTypeDisplayName(), Description = ProduceInventorySiteTypeDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = InventorySiteType.Global.ToString() };
            mez.SwitchProperty = mej;
            mez.SwitchNumericCondition = SwitchNumericConditions.Equal;
            mez.SwitchValue = BOMActionRules.Material.ToString();
            ObjectReferenceProperty mef = new ObjectReferenceProperty("MaterialsSiteObjectName") { DisplayName = ProduceSiteObjectNameDisplayName(), Description = ProduceSiteObjectNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            mef.SwitchProperty = mez;
            mef.SwitchNumericCondition = SwitchNumericConditions.Equal;
            // As at the top level, the site object depends on the site type at switch value 3.0.
            mef.SetSwitchValue(3.0d);
            ElementReferenceProperty mge = new ElementReferenceProperty("MaterialsBOMName", typeof(BillOfMaterialsElement)) { DisplayName = ProduceBOMNameDisplayName(), Description = ProduceBOMNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            mge.SwitchProperty = mej;
            mge.SwitchNumericCondition = SwitchNumericConditions.Equal;
            mge.SetSwitchValue(1.0d);
            ElementReferenceProperty mfj = new ElementReferenceProperty("MaterialsBOMGroupName", typeof(BillOfMaterialsGroupElement)) { DisplayName = ProduceBOMGroupNameDisplayName(), Description = ProduceBOMGroupNameDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            mfj.SwitchProperty = mej;
            mfj.SwitchNumericCondition = SwitchNumericConditions.Equal;
            mfj.SetSwitchValue(3.0d);
            ExpressionProperty mey = new ExpressionProperty("MaterialsQuantity") { DisplayName = ProduceQuantityDisplayName(), Description = ProduceQuantityDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = "1.0" };
            mey.SwitchProperty = mej;
            mey.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            // Quantity again applies for every production type except the one at switch value 2.0.
            mey.SetSwitchValue(2.0d);
            ExpressionProperty mdj = new ExpressionProperty("MaterialsLotID") { DisplayName = ProduceLotIDDisplayName(), Description = ProduceLotIDDescription(), CategoryName = CategoryName_BasicLogic, DefaultString = String.Empty, RequiredValue = false };
            ExpressionProperty mfb = new ExpressionProperty("MaterialsProductionDelayTime") { DisplayName = ProduceProductionDelayTimeDisplayName(), Description = ProduceProductionDelayTimeDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = "0.0" };
            mfb.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            mfb.SetInfinityAllowed(false);
            mfb.SetIconVisible(true);
            // Same display name as the top-level condition, but a separate description resource.
            ExpressionProperty mfq = new ExpressionProperty("MaterialsRecordAsOrderReceivedCondition") { DisplayName = ProduceRecordAsOrderReceivedConditionDisplayName(), Description = ProduceMaterialsRecordAsOrderReceivedConditionDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = "True", RequiredValue = false };
            ElementReferenceProperty mpp = new ElementReferenceProperty("MaterialsOnProducedProcess", typeof(ProcessElement)) { DisplayName = ProduceOnProducedProcessDisplayName(), Description = ProduceMaterialsOnProducedProcessDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = String.Empty, RequiredValue = false, allowProcessReturnValues = false };
            // The skip condition exists only in the repeating set. It is empty and optional by
            // default.
            ExpressionProperty msk = new ExpressionProperty("MaterialsSkipProductionCondition") { DisplayName = ProduceSkipProductionConditionDisplayName(), Description = ProduceSkipProductionConditionDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = String.Empty, RequiredValue = false };
            // Only properties added to ep.Definitions belong to each Materials entry; none of them
            // appears in the root group.
            ep.Definitions.Add(mej);
            ep.Definitions.Add(met);
            ep.Definitions.Add(mez);
            ep.Definitions.Add(mef);
            ep.Definitions.Add(mge);
            ep.Definitions.Add(mfj);
            ep.Definitions.Add(mey);
            ep.Definitions.Add(mdj);
            ep.Definitions.Add(mfb);
            ep.Definitions.Add(mfq);
            ep.Definitions.Add(mpp);
            ep.Definitions.Add(msk);

            // Defaults to "True".
            BooleanPropertyDefinition ic = new BooleanPropertyDefinition("ImmediatelyTryAllocate") { DisplayName = ProduceImmediatelyTryAllocateDisplayName(), Description = ProduceImmediatelyTryAllocateDescription(), CategoryName = CategoryName_AdvancedOptions, DefaultString = "True" };
            // Enum-backed flag defaulting to "False", placed in the category returned by
            // OtherCategoryName() rather than the basic or advanced ones.
            EnumProperty ij = new EnumProperty("ProduceOperationMaterials", typeof(BooleanType)) { DisplayName = ProduceProduceOperationMaterialsDisplayName(), Description = ProduceProduceOperationMaterialsDescription(), CategoryName = OtherCategoryName(), DefaultString = "False" };
            ij.SetIconVisible(true);

            // Every top-level property, including the dependents whose switches refer to ex, ej
            // and ez, is added to the root group. The repeating Materials property comes after the
            // single-value ones.
            GetRootPropertyGroup().Add(ex);
            GetRootPropertyGroup().Add(en);
            GetRootPropertyGroup().Add(ej);
            GetRootPropertyGroup().Add(et);
            GetRootPropertyGroup().Add(ez);
            GetRootPropertyGroup().Add(ef);
            GetRootPropertyGroup().Add(ge);
            GetRootPropertyGroup().Add(fj);
            GetRootPropertyGroup().Add(ey);
            GetRootPropertyGroup().Add(dj);
            GetRootPropertyGroup().Add(fb);
            GetRootPropertyGroup().Add(fq);
            GetRootPropertyGroup().Add(pp);
            GetRootPropertyGroup().Add(ep);
            GetRootPropertyGroup().Add(ic);
            GetRootPropertyGroup().Add(ij);
        }

        /// <summary>
        /// Each named instance gets a ProduceElement sharing this definition's Context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new ProduceElement(name, Context);
        }
    }
}
