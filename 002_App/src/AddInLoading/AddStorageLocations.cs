/*
 * Defines the AddStorageLocations step and its run-time instance, which attach storage areas and
 * bins to parent storage areas. The definition builds a repeating property group. Each row names a
 * parent area, a child type, a child area or bin, and a skip condition. At run time the instance
 * walks the rows in order and reads each row's values through a row scope by column position. It
 * then passes the child to the parent's LinkGroup or LinkUnit. Rows that are skipped or do not
 * resolve are passed over without an error, and the token always leaves through the primary exit.
 */
using System;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Resources2;
using Constraints;
using Localization;
using ModelElements;
using Properties2;
using LogExpressions;
using Storage;
using App.Inventory;
using Bindings;
using Tables;
using AllocationModel;
using Descriptors;
using Properties;

namespace AddInLoading
{
	#region AddStorageLocationsStep
	/// <summary>
	/// Singleton definition of the step. It holds only property metadata, and each placed step gets
	/// its own AddStorageLocationsInstance from CreateInstance.
	/// </summary>
	[StepCategory("Regular")]
	internal class AddStorageLocationsStep : Definitions.SingletonStepDefinition<AddStorageLocationsStep>
    {
        /// <summary>
        /// No exit tuple is passed to the base, and the instance only ever leaves through
        /// PrimaryExit.
        /// </summary>
        public AddStorageLocationsStep(ServiceContainer services) : base("AddStorageLocations", services, default(ValueTuple<string, string, string>?))
        {
            SetDescription(ResourceStrings.StepDescriptionAddStorageLocations());
            
            // Each row of this repeating group describes one parent/child link. The group is
            // optional, so a step with zero rows does nothing but exit.
            var grpAssignments = new RepeatingPropertyDefinition("StorageLocationAdditions", this)
            {
                DisplayName = ResourceStrings.AddStorageLocationsStorageLocationAdditionsDisplayName(),
                Description = ResourceStrings.AddStorageLocationsStorageLocationAdditionsDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                RequiredValue = false
            };
            
			// Two display groups sit inside the repeating group. The basic one starts expanded and
			// the advanced one starts collapsed, and each row property picks its group through
			// CategoryName.
			var groupPropertyDefinition = new PropertyGroup() { Name = ResourceStrings.CategoryName_StorageLocationAddition, Description = ResourceStrings.CategoryName_StorageLocationAddition, InitiallyExpanded = true };
			grpAssignments.Definitions.AddGroup(groupPropertyDefinition);

			var groupPropertyDefinition1 = new PropertyGroup() { Name = ResourceStrings.CategoryName_AdvancedOptions, Description = ResourceStrings.CategoryName_AdvancedOptions, InitiallyExpanded = false };
			grpAssignments.Definitions.AddGroup(groupPropertyDefinition1);
            
            var parentStorageAreaProp = new ElementReferenceProperty("ParentStorageAreaName", typeof(StorageAreaInstance))
            {
                DisplayName = ResourceStrings.AddStorageLocationsParentStorageAreaNameDisplayName(),
                Description = ResourceStrings.AddStorageLocationsParentStorageAreaNameDescription(),
                CategoryName = groupPropertyDefinition.Name,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            
			// The child type defaults to Area. It is also the switch property that decides which
			// of the two child reference fields applies.
			var childStorageLocationTypeProp = new EnumProperty("ChildStorageLocationType", typeof(StorageLocationType)) 
            {
                DisplayName = ResourceStrings.AddStorageLocationsChildStorageLocationTypeDisplayName(), 
                Description = ResourceStrings.AddStorageLocationsChildStorageLocationTypeDescription(), 
				CategoryName = groupPropertyDefinition.Name,
				DefaultString = StorageLocationType.Area.ToString() 
            };

            var childStorageAreaNameProp = new ElementReferenceProperty("ChildStorageAreaName", typeof(StorageAreaInstance))
				{
					DisplayName = ResourceStrings.AddStorageLocationsChildStorageAreaNameDisplayName(),
					Description = ResourceStrings.AddStorageLocationsChildStorageAreaNameDescription(),
					CategoryName = groupPropertyDefinition.Name,
					DefaultString = string.Empty,
					RequiredValue = false
				};
            
			((PropertyDefinition)childStorageAreaNameProp).SwitchProperty = (NumericProperty)childStorageLocationTypeProp;
			// The child area field is tied to the child type through an EqualTo condition with
			// switch value 0 on the next line.
			childStorageAreaNameProp.SwitchNumericCondition = SwitchNumericConditions.EqualTo;
			childStorageAreaNameProp.SetSwitchValue(0d);

			var childStorageBinNameProp = new ElementReferenceProperty("ChildStorageBinName", typeof(StorageBinElement))
				{
				DisplayName = ResourceStrings.AddStorageLocationsChildStorageBinNameDisplayName(),
				Description = ResourceStrings.AddStorageLocationsChildStorageBinNameDescription(),
				CategoryName = groupPropertyDefinition.Name,
				DefaultString = string.Empty,
				RequiredValue = false
				};
            
			((PropertyDefinition)childStorageBinNameProp).SwitchProperty = (NumericProperty)childStorageLocationTypeProp;
			childStorageBinNameProp.SwitchNumericCondition = SwitchNumericConditions.EqualTo;
			// The bin field uses the same switch property but switch value 1, so the two child
			// fields are keyed to different type values.
			childStorageBinNameProp.SetSwitchValue(1d);

			// This expression is placed in the advanced group and is blank by default. At run time
			// any positive result skips the whole row.
			var skipAssignmentConditionProp = new ExpressionProperty("SkipStorageLocationAdditionCondition")
				{ 
				DisplayName = ResourceStrings.AddStorageLocationsSkipStorageLocationAdditionConditionDisplayName(), 
				Description = ResourceStrings.AddStorageLocationsSkipStorageLocationAdditionConditionDescription(), 
				CategoryName = groupPropertyDefinition1.Name,
                DefaultString = string.Empty,
				RequiredValue = false
				};

            // Execute reads the row columns by position: 0 is the parent, 1 the type, 2 the child
            // area, 3 the bin and 4 the skip condition. This Add order must therefore stay in step
            // with the CreateHandle indices.
            grpAssignments.Definitions.Add(parentStorageAreaProp);
            grpAssignments.Definitions.Add(childStorageLocationTypeProp);
            grpAssignments.Definitions.Add(childStorageAreaNameProp);
            grpAssignments.Definitions.Add(childStorageBinNameProp);
            grpAssignments.Definitions.Add(skipAssignmentConditionProp);
            GetRootPropertyGroup().Add(grpAssignments);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new AddStorageLocationsInstance(name, Context);
        }
    }
	#endregion

	#region AddStorageLocationsInstance
	internal class AddStorageLocationsInstance : Definitions.SeededDefinitionBase<AddStorageLocationsStep>
    {
        /// <summary>
        /// Assigned in BindToPropertyInstances and returned by GetStorageLocationsProperty. Execute
        /// reads the group only through that getter.
        /// </summary>
        private RepeatGroup assignmentsGroupProperty;

        public AddStorageLocationsInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // The lookup name must match the name given to the RepeatingPropertyDefinition in the
            // step's constructor. This is a direct cast, so a match of another type throws instead
            // of yielding null.
            assignmentsGroupProperty = (RepeatGroup)(object)propertyGroup.Find(pd => pd.Name == "StorageLocationAdditions", FactoryFlag.Flag0);
            base.BindToPropertyInstances();
        }

        public RepeatGroup GetStorageLocationsProperty()
        {
            return assignmentsGroupProperty;
        }
        
        /// <summary>
        /// Processes every row independently, in row order. A row that is skipped or does not
        /// resolve never stops the rows after it.
        /// </summary>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            // The row count is taken once, before the loop. For example, with three rows, i runs
            // through 0, 1 and 2.
            for (int count = GetStorageLocationsProperty().GetRowCount(token, token.ParentRunSpace, (ElementRunSpace)null), i = 0; i < count; i++)
            {
                // The row scope is disposed at the end of each iteration, including when the
                // iteration ends early through continue.
                using (ResolutionScope counterpartContext = GetStorageLocationsProperty().CreateRowScope(i, token, token.ParentRunSpace, (ElementRunSpace)null, StatisticsOption.Option0)) 
                {
                    ElementHandle<NumericExpression> skipAssignmentConditionProperty = counterpartContext.CreateHandle<NumericExpression>(4);
                    // The skip condition counts as true for any value above zero. With three rows
                    // where row 1 evaluates to 1 and the others to 0, only rows 0 and 2 create
                    // links.
                    if ((double)skipAssignmentConditionProperty.Resolve(token, token.ParentRunSpace, i) > 0d)
                    {
                        continue;
                    }

                    ElementHandle<ElementPropertyInstance> parentStorageAreaNameProperty = counterpartContext.CreateHandle<ElementPropertyInstance>(0);
                    Expressions2.ExpressionValue parentStorageAreaValue = parentStorageAreaNameProperty.Resolve(token, token.ParentRunSpace, i);

                    // The 'as' cast makes a parent that is blank, and one that is not a
                    // StorageGroup, behave the same way: the row is skipped.
                    var parentStorageArea = (object)parentStorageAreaValue.GetElement() as StorageGroup;
                    if(parentStorageArea == null)
                    {
                        continue;
                    }

                    ElementHandle<EnumGridProperty> childStorageLocationTypeProperty = counterpartContext.CreateHandle<EnumGridProperty>(1);
                    // Only the Area value takes this branch. Every other child type value falls
                    // through to the bin handling below.
                    if((StorageLocationType)(object)childStorageLocationTypeProperty.ResolveEnum(token, token.ParentRunSpace, i) == StorageLocationType.Area)
                    {
                        ElementHandle<ElementPropertyInstance> childStorageAreaNameProperty = counterpartContext.CreateHandle<ElementPropertyInstance>(2);
                        // The child area is resolved from column 2 and must be a StorageGroup. A
                        // null result skips the row.
                        var childStorageArea = ElementResolver.ResolveSpecificElementByProperty<StorageGroup, ElementPropertyInstance>(token, childStorageAreaNameProperty, i, false, false);
                        if(childStorageArea == null)
                        {
                            continue;
                        }

						// The trace text is only built when tracing is on, so formatting costs
						// nothing otherwise.
						if (token.TraceFlag)
						{
							var traceInfo = string.Format(ResourceStrings.TraceAddStorageLocationsStepAddingChildStorageArea(), childStorageArea.HierarchicalName, parentStorageArea.HierarchicalName);
							token.traceMethod(token, ScopeKind.Scope0, traceInfo);
						}

						// continue keeps the bin handling below from running for an area row.
						parentStorageArea.LinkGroup(childStorageArea);
                        continue;
                    }

                    ElementHandle<ElementPropertyInstance> childStorageBinNameProperty = counterpartContext.CreateHandle<ElementPropertyInstance>(3);
                    // The bin is resolved from column 3 as a StorageRunSpaceBase. A null result
                    // skips the row.
                    var childStorageBin = ElementResolver.ResolveSpecificElementByProperty<StorageRunSpaceBase, ElementPropertyInstance>(token, childStorageBinNameProperty, i, false, false);
                    if(childStorageBin == null)
                    {
                        continue;
                    }

					if (token.TraceFlag)
					{
                        var traceInfo = string.Format(ResourceStrings.TraceAddStorageLocationsStepAddingChildStorageBin(), childStorageBin.HierarchicalName, parentStorageArea.HierarchicalName);
						token.traceMethod(token, ScopeKind.Scope0, traceInfo);
					}

					// The parent here is the same StorageGroup resolved at the top of the row.
					parentStorageArea.LinkUnit(childStorageBin);
				}
			}

			// Reached after all rows, even when there are none or every row was skipped.
			PrimaryExit.Execute(token, false);
        }
    }
	#endregion
}
