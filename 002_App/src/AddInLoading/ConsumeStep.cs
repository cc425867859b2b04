/*
 * Defines the "Consume" step. Its constructor builds every property definition a user edits for
 * the step and registers them on the step's root property group, and at run time CreateInstance
 * hands each use of the step to a new MaterialConsumption object. The properties form three sets:
 * fields for a single material, a repeating "Materials" list that holds its own copies of most of
 * those fields, and a few step-wide flags. Many fields are linked to a selector property through
 * SwitchProperty plus a switch value and numeric condition, so which fields apply depends on the
 * chosen owner type, consumption type or site type. All linking is done on local variables first,
 * and the root group receives the definitions only at the end.
 */
namespace AddInLoading
{
    /// <summary>
    /// Registered under the "Regular" step category; the base is a singleton step definition keyed
    /// on this type, and it receives the step name "Consume" together with the service container.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    class ConsumeStep : Definitions.SingletonStepDefinition<ConsumeStep>
    {
        /// <summary>
        /// The container y is only forwarded to the base. Every property below is a local that is
        /// created, configured in an object initializer and then linked. None is kept in a field,
        /// so afterwards each one can be reached only through the root property group or, for
        /// nested ones, through the Materials definition.
        /// </summary>
        public ConsumeStep(Constraints.ServiceContainer y) : base("Consume", y)
        {
            // The step description, like every display name, description and category name below,
            // comes from the localized resource strings rather than literal text.
            SetDescription(global::Localization.ResourceStrings.StepDescriptionConsume());
            // Declare the PropertyDefinition objects.
            Storage.EnumProperty bk;
            // OwnerType selector in Advanced Options. DefaultString holds text, so the default is
            // the enum member's name produced by ToString, not its numeric value.
            bk = new(
            "OwnerType",
            typeof(Dorvetec.DorvetecEnums.OwnerType))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeOwnerTypeDisplayName, Description=global::Localization.ResourceStrings.ConsumeOwnerTypeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=Dorvetec.DorvetecEnums.OwnerType.Object.ToString()
            }
            ;
            Storage.EnumProperty aa;
            // aa is a second reference to the same EnumProperty object as bk, not a copy. It is
            // used both as OwnerObject's switch and in the root group, so both places see the one
            // definition.
            aa = bk;
            LogExpressions.ElementReferenceProperty ab;
            // OwnerObject is optional with an empty default. It is switched by OwnerType with
            // switch value 2, and no numeric condition is set here, so it uses whatever condition
            // the property starts with.
            ab = new(
            "OwnerObject")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeOwnerObjectDisplayName, Description=global::Localization.ResourceStrings.ConsumeOwnerObjectDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=string.Empty, RequiredValue=false
            }
            ;
            ((Properties2.PropertyDefinition)ab).SwitchProperty = aa;
            ab.SetSwitchValue(2);
            Storage.EnumProperty ac;
            // ConsumptionType is the main selector for the single-material fields, defaulting to
            // RefBOM. MaterialName, InventorySiteType, BOMName, BOMGroupName and Quantity all
            // point their SwitchProperty at it.
            ac = new(
            "ConsumptionType",
            typeof(Dorvetec.DorvetecEnums.BOMActionRules))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeConsumptionTypeDisplayName, Description=global::Localization.ResourceStrings.ConsumeConsumptionTypeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=Dorvetec.DorvetecEnums.BOMActionRules.RefBOM.ToString()
            }
            ;
            // The visibility flags are positional over the enum's members. This array hides the
            // third member from the selectable choices and leaves the other three visible.
            ac.SetVisibleValues(new bool[] { true, true, false, true });
            LogExpressions.ElementReferenceProperty ad;
            // MaterialName gives its switch value as RefBOM's name string with the Equal
            // condition, rather than through a numeric SetSwitchValue call. InventorySiteType
            // below is tied to ConsumptionType the same way.
            ad = new(
            "MaterialName",
            typeof(App.Inventory.InventoryElement2))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeMaterialNameDisplayName,Description=global::Localization.ResourceStrings.ConsumeMaterialNameDescription,CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic,DefaultString=string.Empty,RequiredValue=false,SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal,SwitchValue=Dorvetec.DorvetecEnums.BOMActionRules.RefBOM.ToString()
            }
            ;
            ((Properties2.PropertyDefinition)ad).SwitchProperty = ac;
            Storage.EnumProperty ae;
            ae = new(
            "InventorySiteType",
            typeof(Dorvetec.DorvetecEnums.InventorySiteType))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeInventorySiteTypeDisplayName, Description=global::Localization.ResourceStrings.ConsumeInventorySiteTypeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=Dorvetec.DorvetecEnums.InventorySiteType.DefaultProcessSite.ToString(), SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal, SwitchValue=Dorvetec.DorvetecEnums.BOMActionRules.RefBOM.ToString()
            }
            ;
            ((Properties2.PropertyDefinition)ae).SwitchProperty = ac;
            // SiteObjectName is switched by InventorySiteType (ae), not by ConsumptionType. This
            // forms a two-level chain: ConsumptionType governs the site type field, which in turn
            // governs this site object field.
            ModelElements.ObjectReferenceProperty af;
            af = new(
            "SiteObjectName")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeSiteObjectNameDisplayName, Description=global::Localization.ResourceStrings.ConsumeSiteObjectNameDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=string.Empty, RequiredValue=false, SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
            }
            ;
            ((Properties2.PropertyDefinition)af).SwitchProperty = ae;
            af.SetSwitchValue(3);
            // BOMName and BOMGroupName both compare ConsumptionType with Equal, but against 1 and
            // 3. Any single selection can therefore match at most one of them.
            LogExpressions.ElementReferenceProperty ag;
            ag = new(
            "BOMName",
            typeof(App.Inventory.BillOfMaterialsElement))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeBOMNameDisplayName,Description=global::Localization.ResourceStrings.ConsumeBOMNameDescription,CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic,DefaultString=string.Empty,RequiredValue=false,SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
            }
            ;
            ((Properties2.PropertyDefinition)ag).SwitchProperty = ac;
            ag.SetSwitchValue(1);
            LogExpressions.ElementReferenceProperty ah;
            ah = new(
            "BOMGroupName",
            typeof(App.Inventory.BillOfMaterialsGroupElement))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeBOMGroupNameDisplayName,Description=global::Localization.ResourceStrings.ConsumeBOMGroupNameDescription,CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic,DefaultString=string.Empty,RequiredValue=false,SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
            }
            ;
            ((Properties2.PropertyDefinition)ah).SwitchProperty = ac;
            ah.SetSwitchValue(3);
            // Quantity is an expression with the text default "1.0". Unlike its neighbours, it
            // uses NotEqual against 2, so it applies to every consumption type except the one with
            // value 2.
            Storage.ExpressionProperty ai;
            ai = new(
            "Quantity")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeQuantityDisplayName, Description=global::Localization.ResourceStrings.ConsumeQuantityDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString="1.0"
            }
            ;
            ((Properties2.PropertyDefinition)ai).SwitchProperty = ac;
            ai.SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            ((Properties2.PropertyDefinition)ai).SetSwitchValue(2);
            // LotID gets no switch property, so its applicability does not depend on any selector.
            Storage.ExpressionProperty aj;
            aj = new(
            "LotID")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeLotIDDisplayName, Description=global::Localization.ResourceStrings.ConsumeLotIDDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=string.Empty, RequiredValue=false
            }
            ;
            // RecordMaterialCost uses the BooleanType enum rather than a boolean property, with a
            // default of True under Advanced Options.
            Storage.EnumProperty ak;
            ak = new(
            "RecordMaterialCost",
            typeof(Dorvetec.DorvetecEnums.BooleanType))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeRecordMaterialCostDisplayName, Description=global::Localization.ResourceStrings.ConsumeRecordMaterialCostDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=Dorvetec.DorvetecEnums.BooleanType.True.ToString()
            }
            ;
            // OnConsumedProcess references a ProcessElement, with process return values not
            // allowed, and is optional.
            LogExpressions.ElementReferenceProperty al;
            al = new(
            "OnConsumedProcess",
            typeof(Definitions.ProcessElement))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeOnConsumedProcessDisplayName, Description=global::Localization.ResourceStrings.ConsumeOnConsumedProcessDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=string.Empty, RequiredValue=false, allowProcessReturnValues=false
            }
            ;
            ModelElements.RepeatingPropertyDefinition am;
            // Materials is a repeating definition that receives this step as an argument. Each
            // entry in the list carries the nested definitions added below instead of the
            // top-level fields.
            am = new(
            "Materials", this)
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeMaterialsDisplayName, Description=global::Localization.ResourceStrings.ConsumeMaterialsDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, RequiredValue=false
            }
            ;
            Properties2.PropertyGroup an;
            // The nested definitions get their own groups. Basic Logic starts expanded and
            // Advanced Options starts collapsed, matching the CategoryName each nested property
            // uses.
            an = new (){ Name= global::Localization.ResourceStrings.CategoryName_BasicLogic, Description=global::Localization.ResourceStrings.CategoryName_BasicLogic, InitiallyExpanded=true,  };
            Properties2.PropertyGroup ao;
            ao = new (){ Name= global::Localization.ResourceStrings.CategoryName_AdvancedOptions, Description=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, InitiallyExpanded=false,  };
            am.Definitions.AddGroup(an);
            am.Definitions.AddGroup(ao);
            // The nested copies use their own selectors, ap and ar, and never refer to ac or ae.
            // Each list entry's fields are therefore governed by that entry's own consumption type
            // and site type, with the same values and conditions as the top-level fields.
            Storage.EnumProperty ap;
            ap = new(
            "MaterialsConsumptionType",
            typeof(Dorvetec.DorvetecEnums.BOMActionRules))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeConsumptionTypeDisplayName, Description=global::Localization.ResourceStrings.ConsumeConsumptionTypeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=Dorvetec.DorvetecEnums.BOMActionRules.RefBOM.ToString()
            }
            ;
            // Same positional flags as for ConsumptionType, so the nested selector offers the same
            // three choices.
            ap.SetVisibleValues(new bool[] { true, true, false, true });
            LogExpressions.ElementReferenceProperty aq;
            aq = new(
            "MaterialsMaterialName",
            typeof(App.Inventory.InventoryElement2))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeMaterialNameDisplayName,Description=global::Localization.ResourceStrings.ConsumeMaterialNameDescription,CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic,DefaultString=string.Empty,RequiredValue=false,SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal,SwitchValue=Dorvetec.DorvetecEnums.BOMActionRules.RefBOM.ToString()
            }
            ;
            ((Properties2.PropertyDefinition)aq).SwitchProperty = ap;
            Storage.EnumProperty ar;
            ar = new(
            "MaterialsInventorySiteType",
            typeof(Dorvetec.DorvetecEnums.InventorySiteType))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeInventorySiteTypeDisplayName, Description=global::Localization.ResourceStrings.ConsumeInventorySiteTypeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=Dorvetec.DorvetecEnums.InventorySiteType.DefaultProcessSite.ToString(), SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal, SwitchValue=Dorvetec.DorvetecEnums.BOMActionRules.RefBOM.ToString()
            }
            ;
            ((Properties2.PropertyDefinition)ar).SwitchProperty = ap;
            ModelElements.ObjectReferenceProperty @as;
            @as = new(
            "MaterialsSiteObjectName")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeSiteObjectNameDisplayName, Description=global::Localization.ResourceStrings.ConsumeSiteObjectNameDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=string.Empty, RequiredValue=false, SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
            }
            ;
            ((Properties2.PropertyDefinition)@as).SwitchProperty = ar;
            @as.SetSwitchValue(3);
            LogExpressions.ElementReferenceProperty at;
            at = new(
            "MaterialsBOMName",
            typeof(App.Inventory.BillOfMaterialsElement))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeBOMNameDisplayName,Description=global::Localization.ResourceStrings.ConsumeBOMNameDescription,CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic,DefaultString=string.Empty,RequiredValue=false,SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
            }
            ;
            ((Properties2.PropertyDefinition)at).SwitchProperty = ap;
            at.SetSwitchValue(1);
            LogExpressions.ElementReferenceProperty au;
            au = new(
            "MaterialsBOMGroupName",
            typeof(App.Inventory.BillOfMaterialsGroupElement))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeBOMGroupNameDisplayName,Description=global::Localization.ResourceStrings.ConsumeBOMGroupNameDescription,CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic,DefaultString=string.Empty,RequiredValue=false,SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal
            }
            ;
            ((Properties2.PropertyDefinition)au).SwitchProperty = ap;
            au.SetSwitchValue(3);
            // Mirrors Quantity, applying to every nested consumption type except value 2, with the
            // default "1.0".
            Storage.ExpressionProperty av;
            av = new(
            "MaterialsQuantity")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeQuantityDisplayName, Description=global::Localization.ResourceStrings.ConsumeQuantityDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString="1.0"
            }
            ;
            ((Properties2.PropertyDefinition)av).SwitchProperty = ap;
            av.SwitchNumericCondition=Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            ((Properties2.PropertyDefinition)av).SetSwitchValue(2);
            Storage.ExpressionProperty aw;
            aw = new(
            "MaterialsLotID")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeLotIDDisplayName, Description=global::Localization.ResourceStrings.ConsumeLotIDDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString=string.Empty, RequiredValue=false
            }
            ;
            // The display name is shared with the top-level field, but the description comes from
            // a Materials-specific resource string, as it does for MaterialsOnConsumedProcess.
            Storage.EnumProperty ax;
            ax = new(
            "MaterialsRecordMaterialCost",
            typeof(Dorvetec.DorvetecEnums.BooleanType))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeRecordMaterialCostDisplayName, Description=global::Localization.ResourceStrings.ConsumeMaterialsRecordMaterialCostDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=Dorvetec.DorvetecEnums.BooleanType.True.ToString()
            }
            ;
            LogExpressions.ElementReferenceProperty ay;
            ay = new(
            "MaterialsOnConsumedProcess",
            typeof(Definitions.ProcessElement))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeOnConsumedProcessDisplayName, Description=global::Localization.ResourceStrings.ConsumeMaterialsOnConsumedProcessDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=string.Empty, RequiredValue=false, allowProcessReturnValues=false
            }
            ;
            // This skip condition exists only inside the Materials list and has no top-level
            // counterpart. It is an optional expression with an empty default.
            Storage.ExpressionProperty az;
            az = new(
            "MaterialsSkipConsumptionCondition")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeSkipConsumptionConditionDisplayName, Description=global::Localization.ResourceStrings.ConsumeSkipConsumptionConditionDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString=string.Empty, RequiredValue=false
            }
            ;
            // All eleven nested definitions go into the repeating definition's own collection, not
            // the root group. They become part of the step only through am.
            am.Definitions.Add((Properties2.PropertyDefinition)ap);
            am.Definitions.Add((Properties2.PropertyDefinition)aq);
            am.Definitions.Add((Properties2.PropertyDefinition)ar);
            am.Definitions.Add((Properties2.PropertyDefinition)@as);
            am.Definitions.Add((Properties2.PropertyDefinition)at);
            am.Definitions.Add((Properties2.PropertyDefinition)au);
            am.Definitions.Add((Properties2.PropertyDefinition)av);
            am.Definitions.Add((Properties2.PropertyDefinition)aw);
            am.Definitions.Add((Properties2.PropertyDefinition)ax);
            am.Definitions.Add((Properties2.PropertyDefinition)ay);
            am.Definitions.Add((Properties2.PropertyDefinition)az);
            // MustSimultaneouslyConsume is a true boolean property with the text default "False",
            // placed in Basic Logic.
            Storage.BooleanPropertyDefinition ba;
            ba = new(
            "MustSimultaneouslyConsume")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeMustSimultaneouslyConsumeDisplayName, Description=global::Localization.ResourceStrings.ConsumeMustSimultaneouslyConsumeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_BasicLogic, DefaultString="False"
            }
            ;
            // ImmediatelyTryConsume has the text default "True" and sits in Advanced Options.
            Storage.BooleanPropertyDefinition bb;
            bb = new(
            "ImmediatelyTryConsume")
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeImmediatelyTryConsumeDisplayName, Description=global::Localization.ResourceStrings.ConsumeImmediatelyTryConsumeDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptions, DefaultString="True"
            }
            ;
            // ConsumeOperationMaterials is filed under the deprecated-properties category of
            // Advanced Options, with a default of False.
            Storage.EnumProperty bc;
            bc = new(
            "ConsumeOperationMaterials",
            typeof(Dorvetec.DorvetecEnums.BooleanType))
            {
                DisplayName=global::Localization.ResourceStrings.ConsumeConsumeOperationMaterialsDisplayName, Description=global::Localization.ResourceStrings.ConsumeConsumeOperationMaterialsDescription, CategoryName=global::Localization.ResourceStrings.CategoryName_AdvancedOptionsDeprecatedProperties, DefaultString=Dorvetec.DorvetecEnums.BooleanType.False.ToString()
            }
            ;
            ((Properties2.PropertyDefinition)bc).SetSwitchValue(true);
            // Sixteen definitions are registered here: aa through am, then ba, bb and bc. bk is
            // not added separately because it is the same object as aa, and the Materials fields
            // arrive only inside am.
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)aa);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ab);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ac);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ad);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ae);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)af);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ag);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ah);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ai);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)aj);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ak);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)al);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)am);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)ba);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)bb);
            GetRootPropertyGroup().Add((Properties2.PropertyDefinition)bc);
        }
        /// <summary>
        /// y is passed through unchanged to the new MaterialConsumption together with the Context
        /// supplied by the base. Every call builds a new instance even though the definition itself
        /// is a singleton.
        /// </summary>
        public override Bindings.ObjectInstance CreateInstance(string y)
        {
            return new MaterialConsumption(y, Context);
        }
    }
}
