/*
 * Defines the "Reserve" step: its constructor builds a tree of typed, editable properties, and
 * CreateInstance makes each runtime instance. Each property is either a top-level property or a
 * row property inside the Reservations repeating definition. The constructor declares every
 * property as a local, configures it, links dependent properties to a controlling switch property,
 * and only then adds the finished objects to their containers. The row properties copy the
 * top-level set under "Reservations"-prefixed names and are wired only to each other. No state is
 * kept on the step apart from what the base class stores from these calls.
 */
namespace App.Reservations {
    using Localization;
    using Storage;
    using ModelElements;
    using Properties2;
    using LogExpressions;
    using Constraints;
    using Definitions;
    using Bindings;
    using App.Inventory;

    /// <summary>
    /// The attribute files the step under the "Regular" category string; the class has no members
    /// of its own beyond the constructor and the instance factory.
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    class ReserveStep : SingletonStepDefinition<ReserveStep> {
        /// <summary>
        /// The base receives the step name "Reserve", the service container and null as its third
        /// argument; the rest of the constructor only adds properties to the definition that base
        /// call sets up.
        /// </summary>
        public ReserveStep(ServiceContainer services) : base("Reserve", services, null) {
            SetDescription(ResourceStrings.StepDescriptionReserve());
            // All properties are locals rather than fields, so after construction they are
            // reachable only through the property groups and the Reservations definitions they are
            // added to at the end.
            EnumProperty ownerType;
            ElementReferenceProperty ownerObject;
            EnumProperty reservationType;
            ObjectReferenceProperty resourceName;
            ExpressionProperty numberCapacityUnits;
            EnumProperty materialConsumptionType;
            ElementReferenceProperty materialName;
            EnumProperty inventorySiteType;
            ObjectReferenceProperty inventorySiteObjectName;
            ElementReferenceProperty bomName, bomGroupName;
            ExpressionProperty materialQuantity, materialLotId, reservationTimeout;
            RepeatingPropertyDefinition reservations;
            PropertyGroup basicLogicGroup, advancedOptionsGroup;
            EnumProperty rowReservationType;
            ObjectReferenceProperty rowResourceName;
            ExpressionProperty rowNumberCapacityUnits;
            EnumProperty rowMaterialConsumptionType;
            ElementReferenceProperty rowMaterialName;
            EnumProperty rowInventorySiteType;
            ObjectReferenceProperty rowInventorySiteObjectName;
            ElementReferenceProperty rowBomName, rowBomGroupName;
            ExpressionProperty rowMaterialQuantity, rowMaterialLotId, rowReservationTimeout;
            // ownerType is the switch for ownerObject and is filed under advanced options; its
            // default is the name of the AssociatedObject member, stored as a string.
            ownerType = new EnumProperty("OwnerType", typeof(Dorvetec.DorvetecEnums.OwnerType)) {
                DisplayName = ResourceStrings.ReserveOwnerTypeDisplayName(),
                Description = ResourceStrings.ReserveOwnerTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = Dorvetec.DorvetecEnums.OwnerType.AssociatedObject.ToString()
            };
            // ownerObject may be left empty: its default is an empty string and RequiredValue is
            // false.
            ownerObject = new ElementReferenceProperty("OwnerObject") {
                DisplayName = ResourceStrings.ReserveOwnerObjectDisplayName(),
                Description = ResourceStrings.ReserveOwnerObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "",
                RequiredValue = false
            };
            // Links ownerObject to ownerType with switch value 2 and no explicit numeric
            // condition, so the comparison used is whatever the property type defaults to.
            ownerObject.SwitchProperty = ownerType;
            ownerObject.SetSwitchValue(2D);
            // reservationType is the top-level switch for most of the basic-logic properties
            // below. Because a switch must already exist before a dependent property can point at
            // it, it is created before every property that reads it.
            reservationType = new EnumProperty("ReservationType", typeof(Dorvetec.DorvetecEnums.ReserveUnReserveReservationType)) {
                DisplayName = ResourceStrings.ReserveReservationTypeDisplayName(),
                Description = ResourceStrings.ReserveReservationTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.ResourceCapacity.ToString()
            };
            // One flag is given per position, and only the third is false, so the allowed-value
            // mask differs from the full enum in that single slot.
            reservationType.SetAllowedValues(new bool[] { true, true, false });
            // FilterToResources is set here and on the matching row property only; the other
            // object reference, inventorySiteObjectName, does not set it.
            resourceName = new ObjectReferenceProperty("ResourceName") {
                DisplayName = ResourceStrings.ReserveResourceNameDisplayName(),
                Description = ResourceStrings.ReserveResourceNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false,
                FilterToResources = true
            };
            // resourceName and numberCapacityUnits are both keyed to switch value 0 on
            // reservationType, with no explicit condition.
            resourceName.SwitchProperty = reservationType;
            resourceName.SetSwitchValue(0D);
            // The default expression is the string "1", written without a decimal point, unlike
            // materialQuantity's "1.0".
            numberCapacityUnits = new ExpressionProperty("NumberCapacityUnits") {
                DisplayName = ResourceStrings.ReserveNumberCapacityUnitsDisplayName(),
                Description = ResourceStrings.ReserveNumberCapacityUnitsDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1"
            };
            numberCapacityUnits.SwitchProperty = reservationType;
            numberCapacityUnits.SetSwitchValue(0D);
            // materialConsumptionType is itself controlled by reservationType and in turn acts as
            // the switch for materialName, inventorySiteType, bomName and bomGroupName, making a
            // two-level chain.
            materialConsumptionType = new EnumProperty("MaterialConsumptionType", typeof(Dorvetec.DorvetecEnums.BOMActionRules)) {
                DisplayName = ResourceStrings.ReserveMaterialConsumptionTypeDisplayName(),
                Description = ResourceStrings.ReserveMaterialConsumptionTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString()
            };
            // Four flags are given, one per position; only the third is false.
            materialConsumptionType.SetAllowedValues(new bool[] { true, true, false, true });
            // With Equal and value 1, a reservationType value of 1 satisfies this condition, while
            // 0 does not; materialQuantity's NotEqual-0 test below is satisfied by both 1 and any
            // other non-zero value.
            materialConsumptionType.SwitchProperty = reservationType;
            materialConsumptionType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            materialConsumptionType.SetSwitchValue(1D);
            // The reference is restricted to InventoryElement2 elements through the type argument,
            // while the owner reference above takes no element type.
            materialName = new ElementReferenceProperty("MaterialName", typeof(InventoryElement2)) {
                DisplayName = ResourceStrings.ReserveMaterialNameDisplayName(),
                Description = ResourceStrings.ReserveMaterialNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            // The switch value here is set as the enum member name string, whereas bomName and
            // bomGroupName use numeric SetSwitchValue calls against the same switch.
            materialName.SwitchProperty = materialConsumptionType;
            materialName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            materialName.SwitchValue = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();
            // inventorySiteType sits in the middle of the chain: it depends on
            // materialConsumptionType and controls inventorySiteObjectName.
            inventorySiteType = new EnumProperty("InventorySiteType", typeof(Dorvetec.DorvetecEnums.InventorySiteType)) {
                DisplayName = ResourceStrings.ReserveInventorySiteTypeDisplayName(),
                Description = ResourceStrings.ReserveInventorySiteTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.InventorySiteType.ParentObject.ToString()
            };
            // Uses the same condition and the same Material name value as materialName, so both
            // are tied to one outcome of the same comparison.
            inventorySiteType.SwitchProperty = materialConsumptionType;
            inventorySiteType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            inventorySiteType.SwitchValue = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();
            // Left optional with an empty default, so the object name may stay empty.
            inventorySiteObjectName = new ObjectReferenceProperty("InventorySiteObjectName") {
                DisplayName = ResourceStrings.ReserveInventorySiteObjectNameDisplayName(),
                Description = ResourceStrings.ReserveInventorySiteObjectNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            // Links to inventorySiteType with Equal and value 3, making this the third level below
            // reservationType.
            inventorySiteObjectName.SwitchProperty = inventorySiteType;
            inventorySiteObjectName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            inventorySiteObjectName.SetSwitchValue(3D);
            // bomName and bomGroupName each take their own element type and share the same switch,
            // distinguished only by switch value 1 versus 3.
            bomName = new ElementReferenceProperty("BOMName", typeof(BillOfMaterialsElement)) {
                DisplayName = ResourceStrings.ReserveBOMNameDisplayName(),
                Description = ResourceStrings.ReserveBOMNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            // Equal against 1 on materialConsumptionType; bomGroupName below uses 3, so for a
            // given switch value at most one of the two equality tests holds.
            bomName.SwitchProperty = materialConsumptionType;
            bomName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            bomName.SetSwitchValue(1D);
            // The reference is limited to BillOfMaterialsGroupElement.
            bomGroupName = new ElementReferenceProperty("BOMGroupName", typeof(BillOfMaterialsGroupElement)) {
                DisplayName = ResourceStrings.ReserveBOMGroupNameDisplayName(),
                Description = ResourceStrings.ReserveBOMGroupNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            // Equal against 3 on materialConsumptionType.
            bomGroupName.SwitchProperty = materialConsumptionType;
            bomGroupName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            bomGroupName.SetSwitchValue(3D);
            // The default "1.0" is an expression string, not a parsed number.
            materialQuantity = new ExpressionProperty("MaterialQuantity") {
                DisplayName = ResourceStrings.ReserveMaterialQuantityDisplayName(),
                Description = ResourceStrings.ReserveMaterialQuantityDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1.0"
            };
            // NotEqual against 0 on reservationType. Tracing a value of 0, this test fails while
            // resourceName's and numberCapacityUnits' switch value of 0 matches; tracing 1, this
            // test holds.
            materialQuantity.SwitchProperty = reservationType;
            materialQuantity.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            materialQuantity.SetSwitchValue(0D);
            // The property is named "MaterialLotID", while the local variable uses different
            // casing.
            materialLotId = new ExpressionProperty("MaterialLotID") {
                DisplayName = ResourceStrings.ReserveMaterialLotIDDisplayName(),
                Description = ResourceStrings.ReserveMaterialLotIDDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            materialLotId.SwitchProperty = reservationType;
            materialLotId.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            materialLotId.SetSwitchValue(0D);
            // No default string is given in the initializer; it and RequiredValue are assigned
            // after the unit type is set.
            reservationTimeout = new ExpressionProperty("ReservationTimeout") {
                DisplayName = ResourceStrings.ReserveReservationTimeoutDisplayName(),
                Description = ResourceStrings.ReserveReservationTimeoutDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };
            // Marks the expression as a time value; the same call is repeated for the row timeout.
            reservationTimeout.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            reservationTimeout.DefaultString = "";
            reservationTimeout.RequiredValue = false;
            // The repeating definition receives this step as its owner. Each row it holds gets the
            // twelve row definitions added further down.
            reservations = new RepeatingPropertyDefinition("Reservations", this) {
                DisplayName = ResourceStrings.ReserveReservationsDisplayName(),
                Description = ResourceStrings.ReserveReservationsDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };
            // basicLogicGroup uses the same resource string for Name and Description, and the
            // basic-logic properties carry that same string as CategoryName.
            basicLogicGroup = new PropertyGroup() {
                Name = ResourceStrings.CategoryName_BasicLogic,
                Description = ResourceStrings.CategoryName_BasicLogic,
                InitiallyExpanded = true
            };
            // advancedOptionsGroup starts collapsed, unlike the basic-logic group.
            advancedOptionsGroup = new PropertyGroup() {
                Name = ResourceStrings.CategoryName_AdvancedOptions,
                Description = ResourceStrings.CategoryName_AdvancedOptions,
                InitiallyExpanded = false
            };
            // Both groups are added to the row definitions before any row property is added. Every
            // row property carries the basic-logic category, so the advanced group receives no row
            // property in this constructor.
            reservations.Definitions.AddGroup(basicLogicGroup);
            reservations.Definitions.AddGroup(advancedOptionsGroup);
            // The row copy of reservationType reuses the same display strings and default but
            // takes a distinct "Reservations"-prefixed name, keeping it apart from the top-level
            // property.
            rowReservationType = new EnumProperty("ReservationsReservationType", typeof(Dorvetec.DorvetecEnums.ReserveUnReserveReservationType)) {
                DisplayName = ResourceStrings.ReserveReservationTypeDisplayName(),
                Description = ResourceStrings.ReserveReservationTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.ReserveUnReserveReservationType.ResourceCapacity.ToString()
            };
            // The same three-flag mask as the top-level reservationType, so rows and the top level
            // offer the same choices.
            rowReservationType.SetAllowedValues(new bool[] { true, true, false });
            rowResourceName = new ObjectReferenceProperty("ReservationsResourceName") {
                DisplayName = ResourceStrings.ReserveResourceNameDisplayName(),
                Description = ResourceStrings.ReserveResourceNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false,
                FilterToResources = true
            };
            // Each row property switches on its row counterpart, never on a top-level property, so
            // the top-level choices and the row choices are compared separately.
            rowResourceName.SwitchProperty = rowReservationType;
            rowResourceName.SetSwitchValue(0D);
            rowNumberCapacityUnits = new ExpressionProperty("ReservationsNumberCapacityUnits") {
                DisplayName = ResourceStrings.ReserveNumberCapacityUnitsDisplayName(),
                Description = ResourceStrings.ReserveNumberCapacityUnitsDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1"
            };
            rowNumberCapacityUnits.SwitchProperty = rowReservationType;
            rowNumberCapacityUnits.SetSwitchValue(0D);
            // The row consumption type repeats the top-level four-flag mask and Material default.
            rowMaterialConsumptionType = new EnumProperty("ReservationsMaterialConsumptionType", typeof(Dorvetec.DorvetecEnums.BOMActionRules)) {
                DisplayName = ResourceStrings.ReserveMaterialConsumptionTypeDisplayName(),
                Description = ResourceStrings.ReserveMaterialConsumptionTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString()
            };
            rowMaterialConsumptionType.SetAllowedValues(new bool[] { true, true, false, true });
            // Equal against 1 on rowReservationType, mirroring the top-level wiring, so the row
            // chain runs rowReservationType, then rowMaterialConsumptionType, then its dependents.
            rowMaterialConsumptionType.SwitchProperty = rowReservationType;
            rowMaterialConsumptionType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowMaterialConsumptionType.SetSwitchValue(1D);
            // Limited to InventoryElement2, as at the top level.
            rowMaterialName = new ElementReferenceProperty("ReservationsMaterialName", typeof(InventoryElement2)) {
                DisplayName = ResourceStrings.ReserveMaterialNameDisplayName(),
                Description = ResourceStrings.ReserveMaterialNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            rowMaterialName.SwitchProperty = rowMaterialConsumptionType;
            rowMaterialName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            // Uses the Material name string as its switch value, like the top-level materialName.
            rowMaterialName.SwitchValue = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();
            rowInventorySiteType = new EnumProperty("ReservationsInventorySiteType", typeof(Dorvetec.DorvetecEnums.InventorySiteType)) {
                DisplayName = ResourceStrings.ReserveInventorySiteTypeDisplayName(),
                Description = ResourceStrings.ReserveInventorySiteTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.InventorySiteType.ParentObject.ToString()
            };
            rowInventorySiteType.SwitchProperty = rowMaterialConsumptionType;
            rowInventorySiteType.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowInventorySiteType.SwitchValue = Dorvetec.DorvetecEnums.BOMActionRules.Material.ToString();
            // Optional, with an empty default.
            rowInventorySiteObjectName = new ObjectReferenceProperty("ReservationsInventorySiteObjectName") {
                DisplayName = ResourceStrings.ReserveInventorySiteObjectNameDisplayName(),
                Description = ResourceStrings.ReserveInventorySiteObjectNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            // Equal against 3 on rowInventorySiteType, the third level of the row chain.
            rowInventorySiteObjectName.SwitchProperty = rowInventorySiteType;
            rowInventorySiteObjectName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowInventorySiteObjectName.SetSwitchValue(3D);
            rowBomName = new ElementReferenceProperty("ReservationsBOMName", typeof(BillOfMaterialsElement)) {
                DisplayName = ResourceStrings.ReserveBOMNameDisplayName(),
                Description = ResourceStrings.ReserveBOMNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            rowBomName.SwitchProperty = rowMaterialConsumptionType;
            rowBomName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowBomName.SetSwitchValue(1D);
            rowBomGroupName = new ElementReferenceProperty("ReservationsBOMGroupName", typeof(BillOfMaterialsGroupElement)) {
                DisplayName = ResourceStrings.ReserveBOMGroupNameDisplayName(),
                Description = ResourceStrings.ReserveBOMGroupNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            rowBomGroupName.SwitchProperty = rowMaterialConsumptionType;
            rowBomGroupName.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.Equal;
            rowBomGroupName.SetSwitchValue(3D);
            // The default "1.0" matches the top-level quantity.
            rowMaterialQuantity = new ExpressionProperty("ReservationsMaterialQuantity") {
                DisplayName = ResourceStrings.ReserveMaterialQuantityDisplayName(),
                Description = ResourceStrings.ReserveMaterialQuantityDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "1.0"
            };
            // NotEqual against 0 on rowReservationType, the opposite test to the one
            // rowResourceName and rowNumberCapacityUnits are keyed to.
            rowMaterialQuantity.SwitchProperty = rowReservationType;
            rowMaterialQuantity.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            rowMaterialQuantity.SetSwitchValue(0D);
            rowMaterialLotId = new ExpressionProperty("ReservationsMaterialLotID") {
                DisplayName = ResourceStrings.ReserveMaterialLotIDDisplayName(),
                Description = ResourceStrings.ReserveMaterialLotIDDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "",
                RequiredValue = false
            };
            rowMaterialLotId.SwitchProperty = rowReservationType;
            rowMaterialLotId.SwitchNumericCondition = Dorvetec.DorvetecEnums.SwitchNumericConditions.NotEqual;
            rowMaterialLotId.SetSwitchValue(0D);
            // As at the top level, the default and RequiredValue are assigned after SetUnitType.
            rowReservationTimeout = new ExpressionProperty("ReservationsReservationTimeout") {
                DisplayName = ResourceStrings.ReserveReservationTimeoutDisplayName(),
                Description = ResourceStrings.ReserveReservationTimeoutDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };
            rowReservationTimeout.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            rowReservationTimeout.DefaultString = "";
            rowReservationTimeout.RequiredValue = false;
            // Row properties are added only after all their switch links are set. They are added
            // in the same order as the top-level set, with each switch added before the properties
            // that depend on it.
            reservations.Definitions.Add(rowReservationType);
            reservations.Definitions.Add(rowResourceName);
            reservations.Definitions.Add(rowNumberCapacityUnits);
            reservations.Definitions.Add(rowMaterialConsumptionType);
            reservations.Definitions.Add(rowMaterialName);
            reservations.Definitions.Add(rowInventorySiteType);
            reservations.Definitions.Add(rowInventorySiteObjectName);
            reservations.Definitions.Add(rowBomName);
            reservations.Definitions.Add(rowBomGroupName);
            reservations.Definitions.Add(rowMaterialQuantity);
            reservations.Definitions.Add(rowMaterialLotId);
            reservations.Definitions.Add(rowReservationTimeout);
            // The top-level properties go into the root group after they are fully configured;
            // each GetRootPropertyGroup call is repeated rather than cached in a local.
            GetRootPropertyGroup().Add(ownerType);
            GetRootPropertyGroup().Add(ownerObject);
            GetRootPropertyGroup().Add(reservationType);
            GetRootPropertyGroup().Add(resourceName);
            GetRootPropertyGroup().Add(numberCapacityUnits);
            GetRootPropertyGroup().Add(materialConsumptionType);
            GetRootPropertyGroup().Add(materialName);
            GetRootPropertyGroup().Add(inventorySiteType);
            GetRootPropertyGroup().Add(inventorySiteObjectName);
            GetRootPropertyGroup().Add(bomName);
            GetRootPropertyGroup().Add(bomGroupName);
            GetRootPropertyGroup().Add(materialQuantity);
            GetRootPropertyGroup().Add(materialLotId);
            GetRootPropertyGroup().Add(reservationTimeout);
            // The repeating definition is added last, after its row definitions are complete.
            GetRootPropertyGroup().Add(reservations);
        }
        /// <summary>
        /// Each instance is a ReserveUnReserveStep, built from the given name and the base class's
        /// Context rather than the services passed to the constructor.
        /// </summary>
        public override ObjectInstance CreateInstance(string name) => new ReserveUnReserveStep(name, Context);
    }
}
