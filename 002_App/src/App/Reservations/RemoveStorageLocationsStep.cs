/*
 * Defines a step that removes storage locations, described through a repeating
 * StorageLocationRemovals property. Each row names a parent storage area and a child location type
 * that defaults to StorageArea. It also holds a child storage area or a child storage bin, tied to
 * that type, and a skip condition. The step passes null for the extra exit argument and leaves the
 * inherited exit unchanged. CreateInstance hands out StorageLocationRemovalStep objects.
 */
using App.Inventory;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Properties2;
using Resources2;
using Storage;
using DorvetecEnums = Dorvetec.DorvetecEnums;

namespace App.Reservations
{
    /// <summary>
    /// Step for removing one or more storage locations from the system 
    /// </summary>
    [Dorvetec.Containers.StepCategory("Regular")]
    internal class RemoveStorageLocationsStep : Definitions.SingletonStepDefinition<RemoveStorageLocationsStep>
    {
        /// <summary>
        /// Constructor for the Remove Storage Locations Step
        /// </summary>
        public RemoveStorageLocationsStep(ServiceContainer context)
            : base("RemoveStorageLocations", context, null)
        {
            // Step Options 
            this.SetDescription(ResourceStrings.StepDescriptionRemoveStorageLocations());


            //////////////////
            // Properties In Order  
            //////////////////   

            // Setup the categories for the row based properties              
            RepeatingPropertyDefinition tableProperty = new RepeatingPropertyDefinition("StorageLocationRemovals", this);
            // The row table is optional and sits in the basic logic category of the root group.
            tableProperty.DisplayName = ResourceStrings.RemoveStorageLocationsStorageLocationRemovalsDisplayName();
            tableProperty.Description = ResourceStrings.RemoveStorageLocationsStorageLocationRemovalsDescription();
            tableProperty.CategoryName = ResourceStrings.CategoryName_BasicLogic;
            tableProperty.RequiredValue = false;
            // Two row groups are registered: general columns start expanded and advanced options
            // start collapsed, and each column below joins one through CategoryName.
            string rowBasedCommonCategoryNameGeneral = ResourceStrings.CategoryName_StorageLocationRemoval;
            tableProperty.Definitions.AddGroup(new PropertyGroup()
            {
                Name = rowBasedCommonCategoryNameGeneral,
                Description = rowBasedCommonCategoryNameGeneral,
                InitiallyExpanded = true
            });
            string rowBasedCommonCategoryNameOperations = ResourceStrings.CategoryName_AdvancedOptions;
            tableProperty.Definitions.AddGroup(new PropertyGroup()
            {
                Name = rowBasedCommonCategoryNameOperations,
                Description = rowBasedCommonCategoryNameOperations,
                InitiallyExpanded = false
            });

            // (1) Parent Storage Area Object Property
            ElementReferenceProperty stringProperty1 = new ElementReferenceProperty("ParentStorageAreaName", typeof(StorageAreaInstance));
            // The parent area column has no switch, so every row has it; it is typed to
            // StorageAreaInstance.
            stringProperty1.DisplayName = ResourceStrings.RemoveStorageLocationsParentStorageAreaNameDisplayName();
            stringProperty1.Description = ResourceStrings.RemoveStorageLocationsParentStorageAreaNameDescription();
            stringProperty1.CategoryName = rowBasedCommonCategoryNameGeneral;
            stringProperty1.DefaultString = string.Empty;
            stringProperty1.RequiredValue = false;
            // (1) Child storage location type
            EnumProperty enumProperty = new EnumProperty("ChildStorageLocationType", typeof(DorvetecEnums.StorageLocationType));
            // This enum is the switch for the child columns: the child storage area is tied to
            // value 0 and the child storage bin to value 1.
            enumProperty.DisplayName = ResourceStrings.RemoveStorageLocationsChildStorageLocationTypeDisplayName();
            enumProperty.Description = ResourceStrings.RemoveStorageLocationsChildStorageLocationTypeDescription();
            enumProperty.CategoryName = rowBasedCommonCategoryNameGeneral;
            enumProperty.DefaultString = DorvetecEnums.StorageLocationType.StorageArea.ToString();
            // (2) Child Storage Area Object Property
            ElementReferenceProperty stringProperty2 = new ElementReferenceProperty("ChildStorageAreaName", typeof(StorageAreaInstance));
            stringProperty2.DisplayName = ResourceStrings.RemoveStorageLocationsChildStorageAreaNameDisplayName();
            stringProperty2.Description = ResourceStrings.RemoveStorageLocationsChildStorageAreaNameDescription();
            stringProperty2.CategoryName = rowBasedCommonCategoryNameGeneral;
            stringProperty2.DefaultString = string.Empty;
            stringProperty2.RequiredValue = false;
            ((PropertyDefinition)stringProperty2).SwitchProperty = enumProperty;
            stringProperty2.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            stringProperty2.SetSwitchValue(0d);            
            
            // (2) Child storage bin name
            ElementReferenceProperty stringProperty3 = new ElementReferenceProperty("ChildStorageBinName", typeof(StorageBinElement));
            // Unlike the two area columns, the child bin reference is typed to StorageBinElement.
            stringProperty3.DisplayName = ResourceStrings.RemoveStorageLocationsChildStorageBinNameDisplayName();
            stringProperty3.Description = ResourceStrings.RemoveStorageLocationsChildStorageBinNameDescription();
            stringProperty3.CategoryName = rowBasedCommonCategoryNameGeneral;
            stringProperty3.DefaultString = string.Empty;
            stringProperty3.RequiredValue = false;
            ((PropertyDefinition)stringProperty3).SwitchProperty = enumProperty;
            stringProperty3.SwitchNumericCondition = DorvetecEnums.SwitchNumericConditions.Equal;
            stringProperty3.SetSwitchValue(1d);    

            // (2) Skip storage location condition
            ExpressionProperty integerProperty = new ExpressionProperty("SkipStorageLocationRemovalCondition");
            // The skip condition has no switch, so it applies to every row whatever the child
            // type.
            integerProperty.DisplayName = ResourceStrings.RemoveStorageLocationsSkipStorageLocationRemovalConditionDisplayName();
            integerProperty.Description = ResourceStrings.RemoveStorageLocationsSkipStorageLocationRemovalConditionDescription();
            integerProperty.CategoryName = rowBasedCommonCategoryNameOperations;
            integerProperty.DefaultString = string.Empty;
            integerProperty.RequiredValue = false;

            //////////////////
            // Add them in order as defined above  
            //////////////////     
            tableProperty.Definitions.Add((PropertyDefinition)stringProperty1);
            tableProperty.Definitions.Add((PropertyDefinition)enumProperty);
            tableProperty.Definitions.Add((PropertyDefinition)stringProperty2);
            tableProperty.Definitions.Add((PropertyDefinition)stringProperty3);
            tableProperty.Definitions.Add((PropertyDefinition)integerProperty);
            // Only the row table is added to the root group; this step defines no state-reference
            // properties.
            this.GetRootPropertyGroup().Add((PropertyDefinition)tableProperty);

        } // Constructor 

        // 6 ) Create an instance of this step 
        public override ObjectInstance CreateInstance(string name)
        {
            // Returns a StorageLocationRemovalStep built with the given name and this definition's
            // Context.
            return new StorageLocationRemovalStep(name, Context);
        } // Create Instance 

    } // Remove Storage Locations Step 
} // Namespace
