/*
 * Builds the property schema that a Release step exposes, with no run-time logic of its own. The
 * constructor creates the step-level owner settings, a repeating "ResourceReleases" entry with its
 * own nested properties in a basic and an advanced group, and step-level filter and flag
 * properties. Many properties are tied to an enum property through a switch property, a numeric
 * switch value and, where set, a numeric condition. CreateInstance is the only other member, and
 * it returns a new step instance built from a name and Context.
 */
using Bindings;
using Constraints;
using Hosting;
using ModelElements;
using Properties2;
using Resources2;
using Dorvetec;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using GalteZa;
using GalteZa.Extensions;
using GalteZa.Graphics;
using Storage;
using System;
using System.Xml.XPath;
using Definitions;
using LogExpressions;
using PropertyGrid;

namespace Steps
{
    /// <summary>
    /// Places this step definition under the "Common Steps" category.
    /// </summary>
    [StepCategory("Common Steps")]
    internal class ReleaseStep : Definitions.SingletonStepDefinition<ReleaseStep>
    {
        /// <summary>
        /// Passes "Release" as the name, with the service container, to the singleton base; the
        /// third argument is null. Every property below is built inside this constructor, so the
        /// schema is fixed once per definition object.
        /// </summary>
        public ReleaseStep(ServiceContainer services) : base("Release", services, null)
        {
            SetDescription(global::Localization.ResourceStrings.StepDescriptionRelease());
            // Selects what the OwnerObject reference points to. Its default is the Resource member
            // of OwnerType, stored as that member's name string.
            EnumProperty ownerType = new EnumProperty("OwnerType", typeof(OwnerType))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseOwnerTypeDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseOwnerTypeDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = OwnerType.Resource.ToString()
            };
            // Optional element reference, placed with ownerType under the advanced-options
            // category.
            ElementReferenceProperty ownerObjectProperty = new ElementReferenceProperty("OwnerObject")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseOwnerObjectDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseOwnerObjectDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // Ties ownerObject to ownerType's numeric value 2.0. No SwitchNumericCondition is set
            // here, so whatever default condition the property carries applies.
            ownerObjectProperty.SwitchProperty = ownerType;
            ownerObjectProperty.SetSwitchValue(2.0);
            ElementReferenceProperty ownerObject = ownerObjectProperty;
            // A repeating definition owned by this step, so the user can add several
            // resource-release entries. Each entry carries the nested properties added further
            // down, rather than the root group holding them.
            RepeatingPropertyDefinition resourceReleases = new RepeatingPropertyDefinition("ResourceReleases", this)
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseResourceReleasesDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseResourceReleasesDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };
            // The nested properties take their CategoryName from this group's Name when they are
            // constructed. That is why Name is assigned here, before any of those properties
            // exist; changing it afterwards would not update the strings they already copied.
            PropertyGroup resourceGroupDefinition = new PropertyGroup();
            resourceGroupDefinition.Name = global::Localization.ResourceStrings.ResourceGroupName();
            resourceGroupDefinition.Description = global::Localization.ResourceStrings.ResourceGroupName();
            // The basic resource group starts expanded, while the advanced group below starts
            // collapsed.
            resourceGroupDefinition.InitiallyExpanded = true;
            PropertyGroup resourceGroup = resourceGroupDefinition;
            PropertyGroup advancedGroupDefinition = new PropertyGroup();
            advancedGroupDefinition.Name = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
            advancedGroupDefinition.Description = global::Localization.ResourceStrings.CategoryName_AdvancedOptions;
            advancedGroupDefinition.InitiallyExpanded = false;
            PropertyGroup advancedGroup = advancedGroupDefinition;
            // Both groups are registered on the repeating definition's own Definitions, so they
            // apply inside each entry and not to the step's root group.
            resourceReleases.Definitions.AddGroup(resourceGroup);
            resourceReleases.Definitions.AddGroup(advancedGroup);
            // The value of this enum drives several switches below. Name uses 0.0, list uses 1.0,
            // and release order and selection condition use NotEqual 2.0. Its default is
            // ObjectSeizeType.Specific.
            EnumProperty resourceType = new EnumProperty("ResourceType", typeof(ObjectSeizeType))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseResourceTypeDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseResourceTypeDescription(),
                CategoryName = resourceGroup.Name,
                DefaultString = ObjectSeizeType.Specific.ToString()
            };
            // Optional reference to a single object, kept in the basic resource group.
            ObjectReferenceProperty resourceNameProperty = new ObjectReferenceProperty("ResourceName")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseResourceNameDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseResourceNameDescription(),
                CategoryName = resourceGroup.Name,
                DefaultString = string.Empty
            };
            // Matched when resourceType's numeric value is 0.0. This pairs with resourceListName's
            // 1.0, so a given resourceType value matches at most one of the two.
            resourceNameProperty.SwitchProperty = resourceType;
            resourceNameProperty.SetSwitchValue(0.0);
            resourceNameProperty.RequiredValue = false;
            // Restricts what the reference can point at, as the FilterToResources flag sets.
            resourceNameProperty.FilterToResources = true;
            ObjectReferenceProperty resourceName = resourceNameProperty;
            // Optional list of objects, the alternative to a single named resource.
            ListProperty resourceListNameProperty = new ListProperty("ResourceListName", ListType.Object)
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseResourceListNameDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseResourceListNameDescription(),
                CategoryName = resourceGroup.Name,
                DefaultString = string.Empty
            };
            // Matched when resourceType is 1.0. For example, value 0 matches resourceName and
            // value 1 matches this list.
            resourceListNameProperty.SwitchProperty = resourceType;
            resourceListNameProperty.SetSwitchValue(1.0);
            resourceListNameProperty.RequiredValue = false;
            ListProperty resourceListName = resourceListNameProperty;
            // Chooses how the released quantity is expressed. The default is
            // ReleaseQuantityType.ResourceCount.
            EnumProperty quantityType = new EnumProperty("QuantityType", typeof(ReleaseQuantityType))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseQuantityTypeDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseQuantityTypeDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = ReleaseQuantityType.ResourceCount.ToString()
            };
            // The expression defaults to "1", so an untouched entry releases a quantity of one.
            ExpressionProperty numberOfResourcesProperty = new ExpressionProperty("NumberOfResources")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseNumberOfResourcesDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseNumberOfResourcesDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = "1"
            };
            // Uses an explicit Equal condition on quantityType with value 1.0.
            numberOfResourcesProperty.SwitchProperty = quantityType;
            numberOfResourcesProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
            numberOfResourcesProperty.SetSwitchValue(1.0);
            ExpressionProperty numberOfResources = numberOfResourcesProperty;
            // Also defaults to "1". Unlike numberOfResources, it sets SupportForeignStates.
            ExpressionProperty unitsPerResourceProperty = new ExpressionProperty("UnitsPerResource")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseUnitsPerResourceDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseUnitsPerResourceDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = "1",
                SupportForeignStates = true
            };
            // Same switch as numberOfResources: quantityType Equal 1.0.
            unitsPerResourceProperty.SwitchProperty = quantityType;
            unitsPerResourceProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
            unitsPerResourceProperty.SetSwitchValue(1.0);
            ExpressionProperty unitsPerResource = unitsPerResourceProperty;
            // Orders which held resources are released first. The default is
            // ObjectReleaseOrder.MostRecentlyUsed.
            EnumProperty releaseOrderProperty = new EnumProperty("ReleaseOrder", typeof(ObjectReleaseOrder))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseReleaseOrderDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseReleaseOrderDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = ObjectReleaseOrder.MostRecentlyUsed.ToString()
            };
            // NotEqual 2.0 on resourceType. For example, resourceType 0 or 1 matches, while 2 does
            // not. The switch value is set before the condition here; the other properties set the
            // condition first and then the value.
            releaseOrderProperty.SwitchProperty = resourceType;
            releaseOrderProperty.SetSwitchValue(2.0);
            releaseOrderProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            EnumProperty releaseOrder = releaseOrderProperty;
            // Optional expression in the advanced group, with foreign-state support.
            ExpressionProperty selectionConditionProperty = new ExpressionProperty("SelectionCondition")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseSelectionConditionDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseSelectionConditionDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = string.Empty,
                SupportForeignStates = true,
                RequiredValue = false
            };
            // Infinity is turned off for this expression before its switch is configured.
            selectionConditionProperty.SetInfinityAllowed(false);
            // Shares releaseOrder's switch: resourceType NotEqual 2.0.
            selectionConditionProperty.SwitchProperty = resourceType;
            selectionConditionProperty.SetSwitchValue(2.0);
            selectionConditionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqual;
            ExpressionProperty selectionCondition = selectionConditionProperty;
            // Optional advanced expression with no switch, so it is not tied to resourceType or
            // quantityType.
            ExpressionProperty keepReservedCondition = new ExpressionProperty("KeepReservedCondition")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseKeepReservedConditionDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseKeepReservedConditionDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = string.Empty,
                SupportForeignStates = true,
                RequiredValue = false
            };
            // Optional expression whose value is treated as a time quantity through SetUnitType.
            ExpressionProperty reservationTimeoutProperty = new ExpressionProperty("ReservationTimeout")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseReservationTimeoutDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseReservationTimeoutDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = string.Empty,
                SupportForeignStates = true,
                RequiredValue = false
            };
            reservationTimeoutProperty.SetUnitType(NumericProperty.NumericPropertyUnitType.Time);
            ExpressionProperty reservationTimeout = reservationTimeoutProperty;
            // Reference limited by type to ProcessElement. Input arguments and return values are
            // both disallowed for the referenced process.
            ElementReferenceProperty onReleasedProcess = new ElementReferenceProperty("OnReleasedProcess", typeof(ProcessElement))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseOnReleasedProcessDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseOnReleasedProcessDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false,
                allowProcessInputArguments = false,
                allowProcessReturnValues = false
            };
            // Optional advanced expression. Unlike the other conditions in this entry, it does not
            // set SupportForeignStates.
            ExpressionProperty skipReleaseCondition = new ExpressionProperty("SkipReleaseCondition")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseSkipReleaseConditionDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseSkipReleaseConditionDescription(),
                CategoryName = advancedGroup.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // These twelve Add calls attach every nested property to the repeating entry, in the
            // order shown. A property built above but left out of this list would belong to no
            // group.
            resourceReleases.Definitions.Add(resourceType);
            resourceReleases.Definitions.Add(resourceName);
            resourceReleases.Definitions.Add(resourceListName);
            resourceReleases.Definitions.Add(quantityType);
            resourceReleases.Definitions.Add(numberOfResources);
            resourceReleases.Definitions.Add(unitsPerResource);
            resourceReleases.Definitions.Add(releaseOrder);
            resourceReleases.Definitions.Add(selectionCondition);
            resourceReleases.Definitions.Add(keepReservedCondition);
            resourceReleases.Definitions.Add(reservationTimeout);
            resourceReleases.Definitions.Add(onReleasedProcess);
            resourceReleases.Definitions.Add(skipReleaseCondition);
            // Step-level filter selector. Its default is the name of the enum's zero value,
            // default(ResourcesFilterType), which matches neither the token switch (1.0) nor the
            // task switch (2.0).
            EnumProperty filterType = new EnumProperty("SeizedResourcesFilterType", typeof(ResourcesFilterType))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseSeizedResourcesFilterTypeDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseSeizedResourcesFilterTypeDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = default(ResourcesFilterType).ToString()
            };
            // Nested under filterType through ParentProperty instead of a CategoryName.
            ExpressionProperty filterTokenProperty = new ExpressionProperty("SeizedResourcesFilterToken")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseSeizedResourcesFilterTokenDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseSeizedResourcesFilterTokenDescription(),
                ParentProperty = filterType,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // Matched when filterType equals 1.0.
            filterTokenProperty.SwitchProperty = filterType;
            filterTokenProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
            filterTokenProperty.SetSwitchValue(1.0);
            ExpressionProperty filterToken = filterTokenProperty;
            // A second child of filterType, paired with filterToken.
            ExpressionProperty filterTaskProperty = new ExpressionProperty("SeizedResourcesFilterTask")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseSeizedResourcesFilterTaskDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseSeizedResourcesFilterTaskDescription(),
                ParentProperty = filterType,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // Matched when filterType equals 2.0, so token and task never match the same
            // filterType value.
            filterTaskProperty.SwitchProperty = filterType;
            filterTaskProperty.SwitchNumericCondition = SwitchNumericConditions.Equal;
            filterTaskProperty.SetSwitchValue(2.0);
            ExpressionProperty filterTask = filterTaskProperty;
            // Boolean stored as the string "False" by default.
            BooleanPropertyDefinition useStrictListReferencing = new BooleanPropertyDefinition("UseStrictListReferencing")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseUseStrictListReferencingDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseUseStrictListReferencingDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "False"
            };
            // Defaults to "True", unlike the other boolean flag.
            BooleanPropertyDefinition immediatelyTryAllocate = new BooleanPropertyDefinition("ImmediatelyTryAllocate")
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseImmediatelyTryAllocateDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseImmediatelyTryAllocateDescription(),
                CategoryName = global::Localization.ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "True"
            };
            // Typed as the BooleanType enum rather than a BooleanPropertyDefinition, with "False"
            // as its default string. It sits under the "other" category.
            EnumProperty releaseOperationResourcesProperty = new EnumProperty("ReleaseOperationResources", typeof(BooleanType))
            {
                DisplayName = global::Localization.ResourceStrings.ReleaseReleaseOperationResourcesDisplayName(),
                Description = global::Localization.ResourceStrings.ReleaseReleaseOperationResourcesDescription(),
                CategoryName = global::Localization.ResourceStrings.OtherCategoryName(),
                DefaultString = "False"
            };
            // Uses the boolean overload of SetSwitchValue; no SwitchProperty is assigned to this
            // property.
            releaseOperationResourcesProperty.SetSwitchValue(true);
            EnumProperty releaseOperationResources = releaseOperationResourcesProperty;
            // Root-level properties are added in this order: owner settings, the repeating
            // releases, the filter trio, then the flags. releaseOperationResources is added before
            // immediatelyTryAllocate even though it was built after it.
            GetRootPropertyGroup().Add(ownerType);
            GetRootPropertyGroup().Add(ownerObject);
            GetRootPropertyGroup().Add(resourceReleases);
            GetRootPropertyGroup().Add(filterType);
            GetRootPropertyGroup().Add(filterToken);
            GetRootPropertyGroup().Add(filterTask);
            GetRootPropertyGroup().Add(useStrictListReferencing);
            GetRootPropertyGroup().Add(releaseOperationResources);
            GetRootPropertyGroup().Add(immediatelyTryAllocate);
        }

        /// <summary>
        /// Builds the object that represents one occurrence of this step, from the given name and
        /// this definition's Context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new SeizeStep(name, Context);
        }
    }
}
