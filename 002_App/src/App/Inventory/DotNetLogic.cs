/*
 * Defines two model elements, a constraint-logic element and a counter element. Each has a
 * definition class that declares the element's editable properties and an element class that holds
 * the bound values for one instance. Each definition constructor builds property descriptors and
 * links many of them to a switch property, so each appears only for certain values of another
 * property. It then adds them to the root property group. The element's
 * BindPropertyInstanceReferences reads those slots back in the same order, so the two orders must
 * stay in step. The counter definition also exposes four expression functions that cast the run
 * space to StockLevelTracker and query it by key.
 */
using App.Experiments;
using Bindings;
using Calendars;
using Constraints;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using Storage;
using System;
using System.Runtime.CompilerServices;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;
using ElementDefinition = Hosting.ElementDefinition;
using ListProperty = PropertyGrid.ListProperty;

namespace App.Inventory
{
    #region ConstraintLogicDefinition

    /// <summary>
    /// Represents the .NET implementation of the custom element ConstraintLogicDefinition.
    /// </summary>
    internal class ConstraintLogicDefinition : ElementDefinition
    {
        /// <summary>
        /// Builds the ConstraintLogic property layout: one repeating Constraints table whose rows
        /// carry 25 columns spread over three groups, followed by two owner properties outside the
        /// table. The order of the Add calls below fixes both the column positions inside each row
        /// and the slot order that ConstraintLogicElement binds.
        /// </summary>
        public ConstraintLogicDefinition(ServiceContainer services)
            : base("ConstraintLogic", services)
        {
            // The element description, like every display name and description below, comes from
            // localized resource strings rather than literals.
            this.SetDescription(ResourceStrings.ElementDescriptionConstraintLogic);

            // Each row of this repeating property is one constraint. The table is not marked
            // required, so an element with zero rows passes this definition.
            RepeatingPropertyDefinition columnsCategory =
                new RepeatingPropertyDefinition("Constraints", this)
                {
                    DisplayName = ResourceStrings.ConstraintLogicConstraintsDisplayName,
                    Description = ResourceStrings.ConstraintLogicConstraintsDescription,
                    CategoryName = ResourceStrings.CategoryName_BasicLogic,
                    RequiredValue = false
                };

            // Create these for later use.
            PropertyGroup inputControl_ResourceRow = new PropertyGroup()
            {
                Name = ResourceStrings.CategoryName_ResourceInformation,
                Description = ResourceStrings.CategoryName_ResourceInformation,
                InitiallyExpanded = true,
            };

            // The logging and ownership groups start collapsed while the resource group starts
            // expanded, so only the resource columns are open when the table is first shown.
            PropertyGroup logControl_AdditionalRow = new PropertyGroup()
            {
                Name = ResourceStrings.CategoryName_ConstraintLogging,
                Description = ResourceStrings.CategoryName_ConstraintLogging,
                InitiallyExpanded = false,
            };

            PropertyGroup ownershipControl_AdditionalRow = new PropertyGroup()
            {
                Name = ResourceStrings.CategoryName_Ownership,
                Description = ResourceStrings.CategoryName_Ownership,
                InitiallyExpanded = false,
            };

            // Columns are placed into these groups by copying the group's Name into their
            // CategoryName. If a group's resource string changes, its columns follow
            // automatically.
            columnsCategory.Definitions.AddGroup(inputControl_ResourceRow);
            columnsCategory.Definitions.AddGroup(logControl_AdditionalRow);
            columnsCategory.Definitions.AddGroup(ownershipControl_AdditionalRow);

            // Now define the columns.

            // Resource Controls
            EnumProperty constraintControl_ConstraintTypeColumnDefinition =
                new EnumProperty("ConstraintType", typeof(ConstraintType))
                {
                    DisplayName = ResourceStrings.ConstraintLogicConstraintTypeDisplayName,
                    Description = ResourceStrings.ConstraintLogicConstraintTypeDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = ConstraintType.Material.ToString()
                };

            // ConstraintType, declared just above with Material as its default, is the root switch
            // for most columns: each dependent column compares ConstraintType's numeric value with
            // its own switch values. This consumption column is one such dependant, and it in turn
            // switches the material, site, BOM, quantity and lot columns.
            EnumProperty inputControl_MaterialConsumptionColumnDefinition =
                new EnumProperty("MaterialConsumptionType", typeof(BOMActionRules))
                {
                    DisplayName = ResourceStrings.ConstraintLogicMaterialConsumptionTypeDisplayName,
                    Description = ResourceStrings.ConstraintLogicMaterialConsumptionTypeDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = BOMActionRules.Material.ToString()
                };
            // The array carries four flags with the third set to false, limiting which of the rule
            // values are offered in this column.
            inputControl_MaterialConsumptionColumnDefinition.SetVisibleValues(new bool[] { true, true, false, true });
            inputControl_MaterialConsumptionColumnDefinition.SwitchProperty = constraintControl_ConstraintTypeColumnDefinition;
            inputControl_MaterialConsumptionColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            // With NumericValueIsInList and a single switch value of 0, this column shows only
            // while ConstraintType's numeric value equals 0.
            inputControl_MaterialConsumptionColumnDefinition.SetSwitchValue(0d);

            ElementReferenceProperty constraintControl_MaterialName =
                new ElementReferenceProperty("MaterialName", typeof(InventoryElement2))
                {
                    DisplayName = ResourceStrings.ConstraintLogicMaterialNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicMaterialNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // The switch value here is given as an enum member name string rather than through
            // SetSwitchValue. The material name therefore shows only while the consumption column
            // holds Material.
            constraintControl_MaterialName.SwitchProperty = inputControl_MaterialConsumptionColumnDefinition;
            constraintControl_MaterialName.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_MaterialName.SwitchValues = BOMActionRules.Material.ToString();

            EnumProperty constraintControl_InventorySiteType =
                new EnumProperty("InventorySiteType", typeof(InventorySiteType))
                {
                    DisplayName = ResourceStrings.ConstraintLogicInventorySiteTypeDisplayName,
                    Description = ResourceStrings.ConstraintLogicInventorySiteTypeDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = InventorySiteType.None.ToString()
                };
            // Site type uses the same Material-only switch as MaterialName, and its own value in
            // turn drives the site-object column below.
            constraintControl_InventorySiteType.SwitchProperty = inputControl_MaterialConsumptionColumnDefinition;
            constraintControl_InventorySiteType.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_InventorySiteType.SwitchValues = BOMActionRules.Material.ToString();

            ObjectReferenceProperty constraintControl_InventorySiteObjectName =
                new ObjectReferenceProperty("InventorySiteObjectName")
                {
                    DisplayName = ResourceStrings.ConstraintLogicInventorySiteObjectNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicInventorySiteObjectNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // This is the deepest link in the chain. The site-object column needs site type at 3,
            // site type needs consumption at Material, and consumption needs ConstraintType at 0,
            // so all three tests must pass for it to appear.
            constraintControl_InventorySiteObjectName.SwitchProperty = constraintControl_InventorySiteType;
            constraintControl_InventorySiteObjectName.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_InventorySiteObjectName.SetSwitchValue(3d);

            ElementReferenceProperty constraintControl_BOMName =
                new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement))
                {
                    DisplayName = ResourceStrings.ConstraintLogicBOMNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicBOMNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // The BOM name needs consumption value 1, while BOMGroupName below needs 3. Because
            // the values differ, at most one of the two BOM selectors is visible for any
            // consumption value.
            constraintControl_BOMName.SwitchProperty = inputControl_MaterialConsumptionColumnDefinition;
            constraintControl_BOMName.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_BOMName.SetSwitchValue(1d);

            ElementReferenceProperty constraintControl_BOMGroupSelection =
                new ElementReferenceProperty("BOMGroupName", typeof(BillOfMaterialsGroupElement))
                {
                    DisplayName = ResourceStrings.ConstraintLogicBOMGroupNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicBOMGroupNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            constraintControl_BOMGroupSelection.SwitchProperty = inputControl_MaterialConsumptionColumnDefinition;
            constraintControl_BOMGroupSelection.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_BOMGroupSelection.SetSwitchValue(3d);

            // A new row consumes the quantity expression 1.0 unless the user edits it.
            ExpressionProperty constraintControl_MaterialQuantityColumnDefinition =
                new ExpressionProperty("MaterialQuantity")
                {
                    DisplayName = ResourceStrings.ConstraintLogicMaterialQuantityDisplayName,
                    Description = ResourceStrings.ConstraintLogicMaterialQuantityDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = "1.0"
                };
            constraintControl_MaterialQuantityColumnDefinition.SwitchProperty = inputControl_MaterialConsumptionColumnDefinition;
            // NotInList inverts the test: quantity is shown for every consumption value except 2,
            // and the lot ID column below uses the same rule.
            constraintControl_MaterialQuantityColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsNotInList;
            constraintControl_MaterialQuantityColumnDefinition.SetSwitchValue(2d);

            ExpressionProperty constraintControl_MaterialLotIDColumnDefinition =
                new ExpressionProperty("MaterialLotID")
                {
                    DisplayName = ResourceStrings.ConstraintLogicMaterialLotIDDisplayName,
                    Description = ResourceStrings.ConstraintLogicMaterialLotIDDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            constraintControl_MaterialLotIDColumnDefinition.SwitchProperty = inputControl_MaterialConsumptionColumnDefinition;
            constraintControl_MaterialLotIDColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsNotInList;
            constraintControl_MaterialLotIDColumnDefinition.SetSwitchValue(2d);

            // Default is SpecificObject. This column also starts a second branch, the resource
            // columns, alongside the material branch.
            EnumProperty constraintControl_ResourceType =
                new EnumProperty("ResourceType", typeof(ObjectSeizeType))
                {
                    DisplayName = ResourceStrings.ConstraintLogicResourceTypeDisplayName,
                    Description = ResourceStrings.ConstraintLogicResourceTypeDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = ObjectSeizeType.SpecificObject.ToString()
                };
            // ResourceType appears only when ConstraintType's numeric value is 1. It then drives
            // the name, list and selection-goal columns, while the count, units and filter columns
            // switch directly on ConstraintType with the same value 1.
            constraintControl_ResourceType.SwitchProperty = constraintControl_ConstraintTypeColumnDefinition;
            constraintControl_ResourceType.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_ResourceType.SetSwitchValue(1d);

            ObjectReferenceProperty constraintControl_ResourceName =
                new ObjectReferenceProperty("ResourceName")
                {
                    DisplayName = ResourceStrings.ConstraintLogicResourceNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicResourceNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty
                };
            // No SwitchNumericCondition is assigned here, only a switch property and a value.
            // ResourceName takes 0 and ResourceListName below takes 1, so the two selectors split
            // on ResourceType's value.
            constraintControl_ResourceName.SwitchProperty = constraintControl_ResourceType;
            constraintControl_ResourceName.SetSwitchValue(0d);
            constraintControl_ResourceName.RequiredValue = false;
            // Only this single-object reference sets FilterToResources; the list column below does
            // not.
            constraintControl_ResourceName.FilterToResources = true;

            ListProperty constraintControl_ResourceListName =
                new ListProperty("ResourceListName", ListType.Object)
                {
                    DisplayName = ResourceStrings.ConstraintLogicResourceListNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicResourceListNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                };
            constraintControl_ResourceListName.SwitchProperty = constraintControl_ResourceType;
            constraintControl_ResourceListName.SetSwitchValue(1d);
            constraintControl_ResourceListName.RequiredValue = false;

            // Defaults to Random; the switch below hides the goal only when ResourceType's value
            // is 2.
            EnumProperty constraintControl_ResourceSelectionGoal =
                new EnumProperty("ResourceSelectionGoal", typeof(SeizeSelectionGoal))
                {
                    DisplayName = ResourceStrings.ConstraintLogicResourceSelectionGoalDisplayName,
                    Description = ResourceStrings.ConstraintLogicResourceSelectionGoalDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = SeizeSelectionGoal.Random.ToString()
                };
            constraintControl_ResourceSelectionGoal.SwitchProperty = constraintControl_ResourceType;
            // Example: with ResourceType at 0 or 1 the goal is shown; at 2 it is hidden, and so is
            // the selection-value expression that depends on it.
            constraintControl_ResourceSelectionGoal.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsNotInList;
            constraintControl_ResourceSelectionGoal.SetSwitchValue(2d);

            // This expression sets ParentProperty instead of CategoryName, nesting it under the
            // selection goal. Its default text is Candidate.Object.Capacity.Remaining.
            // SupportForeignStates is set on it as on the units, filter and requested-item
            // expressions.
            ExpressionProperty constraintControl_ResourceSelectionExpressionColumnDefinition =
                new ExpressionProperty("ResourceSelectionValueExpression")
                {
                    DisplayName = ResourceStrings.ConstraintLogicResourceSelectionValueExpressionDisplayName,
                    Description = ResourceStrings.ConstraintLogicResourceSelectionValueExpressionDescription,
                    ParentProperty = constraintControl_ResourceSelectionGoal,
                    DefaultString = "Candidate.Object.Capacity.Remaining",
                    SupportForeignStates = true,
                    RequiredValue = false
                };
            // Infinity is disallowed here, as on the other condition and logging expressions that
            // call SetInfinityAllowed(false). The numeric count columns such as NumberOfResources
            // leave that setting untouched.
            constraintControl_ResourceSelectionExpressionColumnDefinition.SetInfinityAllowed(false);
            constraintControl_ResourceSelectionExpressionColumnDefinition.SwitchProperty = constraintControl_ResourceSelectionGoal;
            constraintControl_ResourceSelectionExpressionColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            // SwitchValues takes a comma-separated list. Here the names of SmallestValue and
            // LargestValue are joined with a comma, so the test passes when the goal holds either
            // one.
            constraintControl_ResourceSelectionExpressionColumnDefinition.SwitchValues =
                SeizeSelectionGoal.SmallestValue.ToString() + "," + SeizeSelectionGoal.LargestValue.ToString();

            // NumberOfResources, UnitsPerResource and ResourceSelectionCondition share the
            // ConstraintType value 1 switch with ResourceType, so setting a row to that value
            // brings in the whole resource branch. Both counts default to 1.
            ExpressionProperty constraintControl_NumberOfResourcesColumnDefinition =
                new ExpressionProperty("NumberOfResources")
                {
                    DisplayName = ResourceStrings.ConstraintLogicNumberOfResourcesDisplayName,
                    Description = ResourceStrings.ConstraintLogicNumberOfResourcesDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = "1"
                };
            constraintControl_NumberOfResourcesColumnDefinition.SwitchProperty = constraintControl_ConstraintTypeColumnDefinition;
            constraintControl_NumberOfResourcesColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_NumberOfResourcesColumnDefinition.SetSwitchValue(1d);

            ExpressionProperty constraintControl_UnitsPerResourceNameColumnDefinition =
                new ExpressionProperty("UnitsPerResource")
                {
                    DisplayName = ResourceStrings.ConstraintLogicUnitsPerResourceDisplayName,
                    Description = ResourceStrings.ConstraintLogicUnitsPerResourceDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = "1",
                    SupportForeignStates = true
                };
            constraintControl_UnitsPerResourceNameColumnDefinition.SwitchProperty = constraintControl_ConstraintTypeColumnDefinition;
            constraintControl_UnitsPerResourceNameColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_UnitsPerResourceNameColumnDefinition.SetSwitchValue(1d);

            // The selection condition defaults to empty and is not required.
            ExpressionProperty constraintControl_ResourceFilterNameColumnDefinition =
                new ExpressionProperty("ResourceSelectionCondition")
                {
                    DisplayName = ResourceStrings.ConstraintLogicResourceSelectionConditionDisplayName,
                    Description = ResourceStrings.ConstraintLogicResourceSelectionConditionDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = String.Empty,
                    SupportForeignStates = true,
                    RequiredValue = false
                };
            constraintControl_ResourceFilterNameColumnDefinition.SetInfinityAllowed(false);
            constraintControl_ResourceFilterNameColumnDefinition.SwitchProperty = constraintControl_ConstraintTypeColumnDefinition;
            constraintControl_ResourceFilterNameColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_ResourceFilterNameColumnDefinition.SetSwitchValue(1d);

            // ConditionExpression and MonitoringEventName form a third branch, shown only for
            // ConstraintType value 2. Material columns need 0 and resource columns need 1, so each
            // row exposes one branch at a time.
            ExpressionProperty constraintControl_AdditionalRow_ConditionExpressionColumnDefinition =
                new ExpressionProperty("ConditionExpression")
                {
                    DisplayName = ResourceStrings.ConstraintLogicConditionExpressionDisplayName,
                    Description = ResourceStrings.ConstraintLogicConditionExpressionDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            constraintControl_AdditionalRow_ConditionExpressionColumnDefinition.SetInfinityAllowed(false);
            constraintControl_AdditionalRow_ConditionExpressionColumnDefinition.SwitchProperty = constraintControl_ConstraintTypeColumnDefinition;
            constraintControl_AdditionalRow_ConditionExpressionColumnDefinition.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            constraintControl_AdditionalRow_ConditionExpressionColumnDefinition.SetSwitchValue(2d);

            // The switch property and condition are set inside the object initializer here.
            // SetSwitchValue must still follow as a separate statement because an initializer can
            // only assign members, not call methods.
            StringProperty constraintControl_MonitoringEventNameColumnDefinition =
                new StringProperty("MonitoringEventName")
                {
                    DisplayName = ResourceStrings.ConstraintLogicMonitoringEventNameDisplayName,
                    Description = ResourceStrings.ConstraintLogicMonitoringEventNameDescription,
                    CategoryName = inputControl_ResourceRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false,
                    SwitchProperty = constraintControl_ConstraintTypeColumnDefinition,
                    SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList
                };
            constraintControl_MonitoringEventNameColumnDefinition.SetSwitchValue(2d);

            // Additional Functional Controls
            ExpressionProperty logControl_ConstraintTypeDefinition =
                new ExpressionProperty("LoggingConstraintType")
                {
                    DisplayName = ResourceStrings.ConstraintLogicLoggingConstraintTypeDisplayName,
                    Description = ResourceStrings.ConstraintLogicLoggingConstraintTypeDescription,
                    CategoryName = logControl_AdditionalRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false,
                };
            // The three logging expressions have no switch, so they are present for every
            // constraint type and default to empty.
            logControl_ConstraintTypeDefinition.SetInfinityAllowed(false);

            ExpressionProperty logControl_ConstraintItemDefinition =
                new ExpressionProperty("LoggingConstraintItem")
                {
                    DisplayName = ResourceStrings.ConstraintLogicLoggingConstraintItemDisplayName,
                    Description = ResourceStrings.ConstraintLogicLoggingConstraintItemDescription,
                    CategoryName = logControl_AdditionalRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false,
                };
            logControl_ConstraintItemDefinition.SetInfinityAllowed(false);

            ExpressionProperty logControl_ConstraintDescriptionDefinition =
                new ExpressionProperty("LoggingConstraintDescription")
                {
                    DisplayName = ResourceStrings.ConstraintLogicLoggingConstraintDescriptionDisplayName,
                    Description = ResourceStrings.ConstraintLogicLoggingConstraintDescriptionDescription,
                    CategoryName = logControl_AdditionalRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false,
                };
            logControl_ConstraintDescriptionDefinition.SetInfinityAllowed(false);

            // ConstraintScope lands at position 22 by the Add order below, the column that
            // LoadOldDefaultValuesForLoadFrom fills for older files. New rows default to
            // StartOfProcessingState.
            EnumProperty ownershipControl_ConstraintScopeTypeDefinitionColumnDefinition =
                new EnumProperty("ConstraintScope", typeof(ConstraintScope))
                {
                    DisplayName = ResourceStrings.ConstraintLogicConstraintScopeDisplayName,
                    Description = ResourceStrings.ConstraintLogicConstraintScopeDescription,
                    CategoryName = ownershipControl_AdditionalRow.Name,
                    DefaultString = ConstraintScope.StartOfProcessingState.ToString()
                };

            ExpressionProperty ownershipControl_Requested_ItemColumnDefiniton =
                new ExpressionProperty("RequestedItemCondition")
                {
                    DisplayName = ResourceStrings.ConstraintLogicRequestedItemConditionDisplayName,
                    Description = ResourceStrings.ConstraintLogicRequestedItemConditionDescription,
                    CategoryName = ownershipControl_AdditionalRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false,
                    SupportForeignStates = true
                };
            // The requested-item condition appears only when ConstraintScope's numeric value is 1.
            ownershipControl_Requested_ItemColumnDefiniton.SetInfinityAllowed(false);
            ownershipControl_Requested_ItemColumnDefiniton.SwitchProperty = ownershipControl_ConstraintScopeTypeDefinitionColumnDefinition;
            ownershipControl_Requested_ItemColumnDefiniton.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            ownershipControl_Requested_ItemColumnDefiniton.SetSwitchValue(1d);

            // The skip condition has no switch and stays visible for every scope, empty by
            // default.
            ExpressionProperty ownershipControl_SkipConstraintWhen_ExpressionDefinition =
                new ExpressionProperty("SkipConstraintCondition")
                {
                    DisplayName = ResourceStrings.ConstraintLogicSkipConstraintConditionDisplayName,
                    Description = ResourceStrings.ConstraintLogicSkipConstraintConditionDescription,
                    CategoryName = ownershipControl_AdditionalRow.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };

            // Add the columns to their appropriate controls.
            columnsCategory.Definitions.Add(constraintControl_ConstraintTypeColumnDefinition);
            // The Add order fixes each column's position in a row, counting from 0 at
            // ConstraintType. Material columns take 1–8, resource columns 9–16, condition and
            // monitoring 17–18, logging 19–21 and ownership 22–24. Inserting or moving a column
            // shifts every later position, including the 22 used in
            // LoadOldDefaultValuesForLoadFrom.
            columnsCategory.Definitions.Add(inputControl_MaterialConsumptionColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_MaterialName);
            columnsCategory.Definitions.Add(constraintControl_InventorySiteType);
            columnsCategory.Definitions.Add(constraintControl_InventorySiteObjectName);
            columnsCategory.Definitions.Add(constraintControl_BOMName);
            columnsCategory.Definitions.Add(constraintControl_BOMGroupSelection);
            columnsCategory.Definitions.Add(constraintControl_MaterialQuantityColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_MaterialLotIDColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_ResourceType);
            columnsCategory.Definitions.Add(constraintControl_ResourceName);
            columnsCategory.Definitions.Add(constraintControl_ResourceListName);
            columnsCategory.Definitions.Add(constraintControl_ResourceSelectionGoal);
            columnsCategory.Definitions.Add(constraintControl_ResourceSelectionExpressionColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_NumberOfResourcesColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_UnitsPerResourceNameColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_ResourceFilterNameColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_AdditionalRow_ConditionExpressionColumnDefinition);
            columnsCategory.Definitions.Add(constraintControl_MonitoringEventNameColumnDefinition);

            // Logging columns follow the condition branch, taking positions 19 to 21.
            columnsCategory.Definitions.Add(logControl_ConstraintTypeDefinition);
            columnsCategory.Definitions.Add(logControl_ConstraintItemDefinition);
            columnsCategory.Definitions.Add(logControl_ConstraintDescriptionDefinition);

            // Ownership columns close the row: scope at 22, requested-item condition at 23, skip
            // condition at 24.
            columnsCategory.Definitions.Add(ownershipControl_ConstraintScopeTypeDefinitionColumnDefinition);
            columnsCategory.Definitions.Add(ownershipControl_Requested_ItemColumnDefiniton);
            columnsCategory.Definitions.Add(ownershipControl_SkipConstraintWhen_ExpressionDefinition);

            // Owner Category is custom
            EnumProperty constraintControl_OwnerTypeDefinition = 
                new EnumProperty("OwnerType", typeof(OwnerType))
                {
                    DisplayName = ResourceStrings.ConstraintLogicOwnerTypeDisplayName,
                    Description = ResourceStrings.ConstraintLogicOwnerTypeDescription,
                    CategoryName = ResourceStrings.CategoryName_Ownership,
                    DefaultString = OwnerType.Entity.ToString()
                };

            // OwnerType, declared above with Entity as default, goes on the root group rather than
            // into the table, so it holds one value per element. Its CategoryName reuses the
            // ownership resource string, the same text that names the ownership group inside the
            // table.
            ObjectReferenceProperty constraintControl_OwnerObjectNameDefinition =
                new ObjectReferenceProperty("OwnerObject")
                {
                    DisplayName = ResourceStrings.ConstraintLogicOwnerObjectDisplayName,
                    Description = ResourceStrings.ConstraintLogicOwnerObjectDescription,
                    CategoryName = ResourceStrings.CategoryName_Ownership,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // The owner object reference shows only when OwnerType's numeric value is 2. Like
            // ResourceName, it gets no explicit SwitchNumericCondition.
            constraintControl_OwnerObjectNameDefinition.SwitchProperty = constraintControl_OwnerTypeDefinition;
            constraintControl_OwnerObjectNameDefinition.SetSwitchValue(2d);

            // Add these properties to the element.
            this.GetRootPropertyGroup().Add(columnsCategory);
            // Root order is Constraints (added just above), then OwnerType, then OwnerObject.
            // ConstraintLogicElement.BindPropertyInstanceReferences casts the slots in exactly
            // this order, so changing one side means changing the other.
            this.GetRootPropertyGroup().Add(constraintControl_OwnerTypeDefinition);
            this.GetRootPropertyGroup().Add(constraintControl_OwnerObjectNameDefinition);
        }

        /// <summary>
        /// Creates a named element instance from the cached constraint logic definition.
        /// </summary>
        public static ConstraintLogicElement FindDefinition(
            string name,
            ServiceContainer services)
        {
            // Looks up the shared ConstraintLogicDefinition for these services through
            // GetCachedDefinition, then asks it for a new named instance. The cast holds because
            // CreateInstance below always returns a ConstraintLogicElement.
            return (ConstraintLogicElement)(GetCachedDefinition(typeof(ConstraintLogicDefinition), services).CreateInstance(name));
        }

        /// <summary>
        /// ElementType and RunSpaceType name the same two types that CreateInstance and
        /// ConstraintLogicElement.CreateElementRunSpace build.
        /// </summary>
        public override Type ElementType
        {
            get
            {
                return typeof(ConstraintLogicElement);
            }
        }

        public override Type RunSpaceType
        {
            get
            {
                return typeof(ConstraintLogicRunSpace);
            }
        }

        /// <summary>
        /// Every instance is created with private scope; the caller supplies only the name.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new ConstraintLogicElement(this, name, ElementScope.Private);
        }
    }

    #endregion


    #region ConstraintLogicElement

    /// <summary>
    /// Represents instances of .NET custom element ConstraintLogicDefinition.
    /// Custom element instances exist in the model.
    /// They can be thought of as abstract model building blocks.
    /// For example, Server is a model building block.
    /// </summary>
    internal class ConstraintLogicElement : ModelElement
    {
        /// <summary>
        /// These three fields are filled once per instance by BindPropertyInstanceReferences and
        /// read through the public getters. Until binding runs they are null.
        /// </summary>
        private RepeatGroup _Constraints;
        private EnumGridProperty _OwnerType;
        private CollectionArgument _OwnerObject;

        public ConstraintLogicElement(ConstraintLogicDefinition definition, string name, ElementScope scope)
            : base(definition, name, scope)
        {
        }

        // Current Value of the Properties in this Element.

        [SpecialName]
        public RepeatGroup GetDefinition()
        {
            // GetDefinition returns the Constraints table; LoadOldDefaultValuesForLoadFrom uses it
            // to reach the rows.
            return _Constraints;
        }

        /// <summary>
        /// The private setters are called only from BindPropertyInstanceReferences.
        /// </summary>
        [SpecialName]
        private void SetConstraints(RepeatGroup value)
        {
            _Constraints = value;
        }


        /// <summary>
        /// GetAttributes returns the OwnerType value bound from the second of this element's slots.
        /// </summary>
        [SpecialName]
        public EnumGridProperty GetAttributes()
        {
            return _OwnerType;
        }

        [SpecialName]
        private void SetOwnerType(EnumGridProperty value)
        {
            _OwnerType = value;
        }

        /// <summary>
        /// GetRules returns the OwnerObject reference bound from the third of this element's slots.
        /// </summary>
        [SpecialName]
        public CollectionArgument GetRules()
        {
            return _OwnerObject;
        }

        [SpecialName]
        private void SetOwnerObject(CollectionArgument value)
        {
            _OwnerObject = value;
        }

        protected override int BindPropertyInstanceReferences(int index)
        {
            // The base class consumes its own slots first and returns the next free index.
            // Example: if it returns 5, slots 5, 6 and 7 become Constraints, OwnerType and
            // OwnerObject, and 8 is returned for any further binding.
            index = base.BindPropertyInstanceReferences(index);
            // Each cast throws InvalidCastException if the slot holds a different type, which
            // happens when this order and the definition's Add order drift apart.
            this.SetConstraints((RepeatGroup)this.propertyGroup[index++]);
            this.SetOwnerType((EnumGridProperty)this.propertyGroup[index++]);
            this.SetOwnerObject((CollectionArgument)this.propertyGroup[index++]);

            return index;
        }

        #region Optional overrides to attach behavior to standard events.

        /// <summary>
        /// Creates the run-time counterpart for one model run, handing it the object context, the
        /// run and this element.
        /// </summary>
        public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace context, ModelRun modelRun)
        {
            return new ConstraintLogicRunSpace(context, modelRun, this);
        }

        public override int IconIndex
        {
            get
            {
                return 23;
            }
        }

        /// <summary>
        /// Rows from builds before 218 lacked a stored value for column 22. The last row is set to
        /// DuringEntireProcessingState so that older models keep their loaded behaviour.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext reader)
        {
            // UPGRADE 218
            if ((reader.GetFileVersion() < 218) && (GetDefinition().Rows.Count > 0))
            {
                // The row-count check keeps an empty table from indexing row -1. Only the last row
                // is changed: with three rows lastIndex is 2, so only row 2's scope is set, and
                // rows 0 and 1 keep what was loaded.
                int lastIndex = GetDefinition().Rows.Count - 1;
                // Column 22 is ConstraintScope under the definition's Add order. The value is
                // written as the enum member's name string, the same form the DefaultString
                // properties use.
                GetDefinition().Rows[lastIndex][22].StringValue = ConstraintScope.DuringEntireProcessingState.ToString();
            }

            // The base class's upgrade handling runs after this element's own adjustment.
            base.LoadOldDefaultValuesForLoadFrom(reader);
        }
        #endregion
    }

    #endregion
    #region CounterDefinition

    /// <summary>
    /// Represents the .NET implementation of the custom element CounterDefinition.
    /// </summary>
    internal class CounterDefinition : ElementDefinition
        {
        /// <summary>
        /// Builds six root properties in the order UnitType, CounterType, QueueStateName, NodeName,
        /// KeyExpression, ValueExpression. CounterElement binds its slots in this same order, so
        /// the two lists must change together.
        /// </summary>
        public CounterDefinition(ServiceContainer services)
            : base("Counter", services)
            {
            SetDescription(ResourceStrings.ElementDescriptionCounter);

            // UnitType comes first because ValueExpression is linked to it below; its default is
            // Entity.
            EnumProperty unitType =
                new EnumProperty("UnitType", typeof(UnitType))
                {
                DisplayName = ResourceStrings.CounterUnitTypeDisplayName(),
                Description = ResourceStrings.CounterUnitTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = UnitType.Entity.ToString()
                };
            GetRootPropertyGroup().Add(unitType);

            // CounterType defaults to CurrentCount and switches the queue-state and node
            // references below.
            EnumProperty counterType =
                new EnumProperty("CounterType", typeof(CounterType))
                {
                DisplayName = ResourceStrings.CounterCounterTypeDisplayName(),
                Description = ResourceStrings.CounterCounterTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = CounterType.CurrentCount.ToString()
                };
            GetRootPropertyGroup().Add(counterType);

            StateReferenceProperty state =
                new StateReferenceProperty("QueueStateName")
                {
                DisplayName = ResourceStrings.CounterQueueStateNameDisplayName(),
                Description = ResourceStrings.CounterQueueStateNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
                };
            // The reference is limited to queue states and shown only when CounterType's numeric
            // value is 0. The node reference below takes value 1, so each counter type shows at
            // most one of the two.
            state.SetReferenceType(StateReferenceType.QueueState);
            state.SwitchProperty = counterType;
            state.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            state.SetSwitchValue(0d);
            GetRootPropertyGroup().Add(state);

            NodePropertyDefinition node =
                new NodePropertyDefinition("NodeName")
                {
                DisplayName = ResourceStrings.CounterNodeNameDisplayName(),
                Description = ResourceStrings.CounterNodeNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
                };
            // Shown only for CounterType value 1, mirroring the queue-state reference's value 0.
            node.SwitchProperty = counterType;
            node.SwitchNumericCondition = SwitchNumericConditions.NumericValueIsInList;
            node.SetSwitchValue(1d);
            GetRootPropertyGroup().Add(node);

            // The key and value expressions have no switch and are shown for every counter type.
            // The key defaults to empty and the value to 1.
            ExpressionProperty counterKey =
                new ExpressionProperty("KeyExpression")
                {
                DisplayName = ResourceStrings.CounterKeyExpressionDisplayName(),
                Description = ResourceStrings.CounterKeyExpressionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
                };
            GetRootPropertyGroup().Add(counterKey);

            ExpressionProperty counterValue =
                new ExpressionProperty("ValueExpression")
                {
                DisplayName = ResourceStrings.CounterValueExpressionDisplayName(),
                Description = ResourceStrings.CounterValueExpressionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1",
                RequiredValue = false
                };
            // SetUnitTypeProperty connects this value expression to the UnitType property created
            // first. This is why unitType is kept in a local rather than added anonymously.
            counterValue.SetUnitTypeProperty(unitType);
            GetRootPropertyGroup().Add(counterValue);
            }

        /// <summary>
        /// CounterElement.CreateElementRunSpace builds this same StockLevelTracker type. The
        /// element functions below rely on that by casting their context to it.
        /// </summary>
        public override Type ElementType => typeof(CounterElement);

        public override Type RunSpaceType => typeof(StockLevelTracker);

        /// <summary>
        /// Counter instances are always created with private scope.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
            {
            return new CounterElement(this, name, ElementScope.Private);
            }

        /// <summary>
        /// Creates a named counter element instance from the cached counter definition.
        /// </summary>
        public static CounterElement FindDefinition(
            string name,
            ServiceContainer services)
            {
            // Fetches the cached CounterDefinition for these services and creates a named
            // instance. The cast holds because CreateInstance returns a CounterElement.
            return (CounterElement)GetCachedDefinition(typeof(CounterDefinition), services).CreateInstance(name);
            }

        /// <summary>
        /// Implements the CountForKey function.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("CountForKey", new string[] { "key" })]
        public static double CountForKey(ElementRunSpace context, ExecutionContext callingContext, ExpressionValue[] arguments)
            {
            // Registered under the name CountForKey with one argument named key. arguments[0] is
            // passed unchanged to the tracker, and the cast throws InvalidCastException if the
            // context is not a StockLevelTracker.
            return ((StockLevelTracker)context).GetQuantity(arguments[0]);
            }

        /// <summary>
        /// Implements the AverageCountForKey function.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("AverageCountForKey", new string[] { "key" }, IsStatisticFunction = true)]
        public static double AverageCountForKey(ElementRunSpace context, ExecutionContext callingContext, ExpressionValue[] arguments)
            {
            // Marked IsStatisticFunction, as are the minimum and maximum variants. The result
            // comes from the tracker's GetAverageQuantity for the given key.
            return ((StockLevelTracker)context).GetAverageQuantity(arguments[0]);
            }

        /// <summary>
        /// Implements the MinimumCountForKey function.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("MinimumCountForKey", new string[] { "key" }, IsStatisticFunction = true)]
        public static double MinimumCountForKey(ElementRunSpace context, ExecutionContext callingContext, ExpressionValue[] arguments)
            {
            // Same single-key pattern as CountForKey, answered by the tracker's
            // GetMinimumQuantity.
            return ((StockLevelTracker)context).GetMinimumQuantity(arguments[0]);
            }

        /// <summary>
        /// Implements the MaximumCountForKey function.
        /// </summary>
        [Dorvetec.Containers.ElementFunction("MaximumCountForKey", new string[] { "key" }, IsStatisticFunction = true)]
        public static double MaximumCountForKey(ElementRunSpace context, ExecutionContext callingContext, ExpressionValue[] arguments)
            {
            // Same single-key pattern, answered by the tracker's GetMaximumQuantity.
            return ((StockLevelTracker)context).GetMaximumQuantity(arguments[0]);
            }
        }
        #endregion

        #region CounterElement

        /// <summary>
        /// Represents instances of .NET custom element CounterDefinition.
        /// Custom element instances exist in the model.
        /// They can be thought of as abstract model building blocks.
        /// For example, Server is a model building block.
        /// </summary>
        internal class CounterElement : ModelElement
            {
            /// <summary>
            /// Each field holds one bound slot. Each getter returns one field: GetKeyExpression
            /// returns UnitTypeProperty, GetValueExpression returns CounterTypeProperty,
            /// GetUnitType returns KeyExpressionProperty and GetCounterType returns
            /// ValueExpressionProperty.
            /// </summary>
            private EnumGridProperty UnitTypeProperty;
            private EnumGridProperty CounterTypeProperty;
            /// <summary>
            /// The queue-state reference is bound as a ConnectionArgument and the node as an
            /// ItemSelectionValue; the casts in BindPropertyInstanceReferences depend on these
            /// types.
            /// </summary>
            private ConnectionArgument QueueStateNameProperty;
            private ItemSelectionValue NodeNameProperty;
            private NumericExpression KeyExpressionProperty;
            private NumericExpression ValueExpressionProperty;

            public CounterElement(CounterDefinition definition, string name, ElementScope scope)
                : base(definition, name, scope)
                {
                }

            protected override int BindPropertyInstanceReferences(
                int index)
                {
                // Six slots follow the base class's, in the order the definition constructor added
                // them. Example: if the base returns 0, slots 0 to 5 are read and 6 is returned; a
                // mismatched slot type makes its cast throw.
                index = base.BindPropertyInstanceReferences(index);
                SetUnitType((EnumGridProperty)propertyGroup[index++]);
                SetCounterType((EnumGridProperty)propertyGroup[index++]);
                SetQueueState((ConnectionArgument)propertyGroup[index++]);
                SetNode((ItemSelectionValue)propertyGroup[index++]);
                SetKeyExpression((NumericExpression)propertyGroup[index++]);
                SetValueExpression((NumericExpression)propertyGroup[index++]);
                return index;
                }

            /// <summary>
            /// Gets the current UnitType value.
            /// </summary>
            [SpecialName]
            public EnumGridProperty GetKeyExpression()
                {
                return UnitTypeProperty;
                }

            [SpecialName]
            private void SetUnitType(EnumGridProperty value)
                {
                UnitTypeProperty = value;
                }

            /// <summary>
            /// Gets the current CounterType value.
            /// </summary>
            [SpecialName]
            public EnumGridProperty GetValueExpression()
                {
                return CounterTypeProperty;
                }

            [SpecialName]
            private void SetCounterType(EnumGridProperty value)
                {
            CounterTypeProperty = value;
                }

            /// <summary>
            /// Gets the current QueueStateName value.
            /// </summary>
            [SpecialName]
            public ConnectionArgument GetQueueState()
                {
                return QueueStateNameProperty;
                }

            [SpecialName]
            private void SetQueueState(ConnectionArgument value)
                {
                QueueStateNameProperty = value;
                }

            /// <summary>
            /// Gets the current NodeName value.
            /// </summary>
            [SpecialName]
            public ItemSelectionValue GetNode()
                {
            return NodeNameProperty;
                }

            [SpecialName]
            private void SetNode(ItemSelectionValue value)
                {
                NodeNameProperty = value;
                }

            /// <summary>
            /// Gets the current KeyExpression value.
            /// </summary>
            [SpecialName]
            public NumericExpression GetUnitType()
                {
                return KeyExpressionProperty;
                }

            [SpecialName]
            private void SetKeyExpression(NumericExpression value)
                {
                KeyExpressionProperty = value;
                }

            /// <summary>
            /// Gets the current ValueExpression value.
            /// </summary>
            [SpecialName]
            public NumericExpression GetCounterType()
                {
                return ValueExpressionProperty;
                }

            [SpecialName]
            private void SetValueExpression(NumericExpression value)
                {
                ValueExpressionProperty = value;
                }

            /// <summary>
            /// Builds the StockLevelTracker that CounterDefinition.RunSpaceType names, passing this
            /// element so the tracker is tied to this counter's bound properties.
            /// </summary>
            public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace context, ModelRun modelRun)
                {
                return new StockLevelTracker(context, modelRun, this);
                }

            public override int IconIndex => 27;
        }

    #endregion

}
