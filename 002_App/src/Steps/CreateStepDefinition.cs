/*
 * Defines the Create step and runs it. The definition's constructor builds the properties the user
 * edits: a CreateType selector whose value switches the other properties on or off, plus an entity
 * type, a count, a stock-requirement table, a state to save the result in and a token wait action.
 * CreateInstance hands out a CreateStepInstance. Its BindToPropertyInstances looks those same
 * properties up by name, and the load overrides map older property names onto them. Execute then
 * branches on the create type: one path creates or copies objects, the other only spawns tokens.
 * Both paths finish by sending the current token out the primary exit, and they send new tokens
 * out the alternate exit only when it is connected.
 */
using System;
using System.Diagnostics;
using AllocationModel;
using App.Inventory;
using Bindings;
using ComponentExtensions;
using Constraints;
using DataTable2;
using Descriptors;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Schedules;
using Storage;
using Textures;
using Xml;
using Dorvetec.DorvetecEnums;
using Definitions;
using LogExpressions;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Steps
{
    [Dorvetec.Containers.StepCategory("Common Steps", typeof(DestroyStepDefinition))]
    internal class CreateStepDefinition : Definitions.SingletonStepDefinition<CreateStepDefinition>
    {
        /// <summary>
        /// The base receives one extra exit named "Created", and the default exit connector is
        /// renamed "Original" below, so the step ends up with two named exits.
        /// </summary>
        public CreateStepDefinition(ServiceContainer library) : base("Create", library, ("Created", ResourceStrings.CreateCreatedExitDisplayName(), ResourceStrings.CreateCreatedExitDescription()))
        {
            SetDescription(ResourceStrings.StepDescriptionCreate());
            GetExitConnector().Name = "Original";
            GetExitConnector().DisplayName = ResourceStrings.CreateOriginalExitDisplayName();
            GetExitConnector().Description = ResourceStrings.CreateOriginalExitDescription();
            // CreateType is the switch property for most of the properties below and defaults to
            // NewObject. Its name must stay "CreateType", because BindToPropertyInstances finds it
            // by that string.
            EnumProperty NewObjectTypeProperty = new EnumProperty("CreateType", typeof(CreateType))
            {
                DisplayName = ResourceStrings.CreateCreateTypeDisplayName(),
                Description = ResourceStrings.CreateCreateTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = CreateType.NewObject.ToString()
            };


            // Create new object type properties
            ElementReferenceProperty FragmentProperty =
                new ElementReferenceProperty("OriginalEntityObject")
                {
                    DisplayName = ResourceStrings.CreateOriginalEntityObjectDisplayName(),
                    Description = ResourceStrings.CreateOriginalEntityObjectDescription(),
                    CategoryName = ResourceStrings.CategoryName_BasicLogic,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // Ties the fragment reference to the CreateType selector, so it applies only when the
            // selection matches switch value 3 under the default switch condition.
            FragmentProperty.SwitchProperty = NewObjectTypeProperty;
            FragmentProperty.SetSwitchValue(3);


            // EntityType is optional because the copy modes can fall back to the owner of the
            // source object's display path when it resolves to nothing.
            DynamicObjectReferenceProperty EntityTypeProperty =
                     new DynamicObjectReferenceProperty("EntityType")
                     {
                         DisplayName = ResourceStrings.CreateEntityTypeDisplayName(),
                         Description = ResourceStrings.CreateEntityTypeDescription(),
                         CategoryName = ResourceStrings.CategoryName_BasicLogic,
                         DefaultString = string.Empty,
                         RequiredValue = false,
                         UseDefaultEntity = false
                     };
            EntityTypeProperty.SwitchProperty = NewObjectTypeProperty;
            // NotEqualTo with value 4 offers EntityType for every CreateType selection except the
            // one matching 4.
            EntityTypeProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqualTo;
            EntityTypeProperty.SetSwitchValue(4);

            ObjectReferenceProperty TokenAssociatedObject =
                new ObjectReferenceProperty("TokenAssociatedObject")
                {
                    DisplayName = ResourceStrings.CreateTokenAssociatedObjectDisplayName(),
                    Description = ResourceStrings.CreateTokenAssociatedObjectDescription(),
                    CategoryName = ResourceStrings.CategoryName_BasicLogic,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // The associated and context objects are switched on the same value 4 that hides
            // EntityType, so only one of the two groups applies for a given selection.
            TokenAssociatedObject.SwitchProperty = NewObjectTypeProperty;
            TokenAssociatedObject.SetSwitchValue(4);

            // The context object is optional; DoCreateWithStockRequirements falls back to the
            // token's DataSourceParent when this resolves to null.
            ObjectReferenceProperty TokenContextObject =
                new ObjectReferenceProperty("TokenContextObject")
                {
                    DisplayName = ResourceStrings.CreateTokenContextObjectDisplayName(),
                    Description = ResourceStrings.CreateTokenContextObjectDescription(),
                    CategoryName = ResourceStrings.CategoryName_BasicLogic,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            TokenContextObject.SwitchProperty = NewObjectTypeProperty;
            TokenContextObject.SetSwitchValue(4);


            // NumberToCreate is evaluated on each run and floored to an int, so the default "1"
            // creates exactly one object or token.
            ExpressionProperty NumberToCreateProperty =
                new ExpressionProperty("NumberToCreate")
                {
                    DisplayName = ResourceStrings.CreateNumberToCreateDisplayName(),
                    Description = ResourceStrings.CreateNumberToCreateDescription(),
                    CategoryName = ResourceStrings.CategoryName_BasicLogic,
                    DefaultString = "1"
                };

            // The stock-requirement table is read at run time only on the NewObject path, and only
            // for created elements that are TravelingEntity instances.
            RepeatingPropertyDefinition stockRequirementsTable =
                new RepeatingPropertyDefinition("StockRequirements", this)
                {
                    DisplayName = ResourceStrings.CreateStockRequirementsDisplayName(),
                    Description = ResourceStrings.CreateStockRequirementsDescription(),
                    CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                    RequiredValue = false
                };
            stockRequirementsTable.SwitchProperty = NewObjectTypeProperty;
            // EqualTo with value 0 makes the table apply to a single CreateType selection, unlike
            // the NotEqualTo switches elsewhere.
            stockRequirementsTable.SwitchNumericCondition = SwitchNumericConditions.EqualTo;
            stockRequirementsTable.SetSwitchValue(0);

            // The first group starts expanded and holds the ID, material and quantity columns; the
            // second starts collapsed and holds only the skip condition.
            PropertyGroup fixedInformationTableGroup =
                new PropertyGroup
                {
                    Name = ResourceStrings.CategoryName_StockRequirement,
                    Description = ResourceStrings.CategoryName_StockRequirement,
                    InitiallyExpanded = true
                };
            stockRequirementsTable.Definitions.AddGroup(fixedInformationTableGroup);

            PropertyGroup additionalTableGroup =
                new PropertyGroup
                {
                    Name = ResourceStrings.CategoryName_AdvancedOptions,
                    Description = ResourceStrings.CategoryName_AdvancedOptions,
                    InitiallyExpanded = false
                };
            stockRequirementsTable.Definitions.AddGroup(additionalTableGroup);

            ExpressionProperty stockRequirementIDColumn =
                new ExpressionProperty("StockRequirementIDNumber")
                {
                    DisplayName = ResourceStrings.CreateStockRequirementIDNumberDisplayName(),
                    Description = ResourceStrings.CreateStockRequirementIDNumberDescription(),
                    CategoryName = fixedInformationTableGroup.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // The ID is later floored and cast to int, so an infinite value is rejected here.
            stockRequirementIDColumn.SetInfinityAllowed(false);

            // The material column accepts only InventoryElement2 elements. At run time it is
            // resolved as an InventoryRunSpace, and rows whose material does not resolve are
            // skipped silently.
            ElementReferenceProperty stockRequirementMaterialColumn =
                new ElementReferenceProperty("StockRequirementMaterialName", typeof(InventoryElement2))
                {
                    DisplayName = ResourceStrings.CreateStockRequirementMaterialNameDisplayName(),
                    Description = ResourceStrings.CreateStockRequirementMaterialNameDescription(),
                    CategoryName = fixedInformationTableGroup.Name,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };

            // Rows whose quantity evaluates to NaN or to a value not above zero are traced and
            // skipped rather than added.
            ExpressionProperty stockRequirementQuantityColumn =
                new ExpressionProperty("StockRequirementQuantity")
                {
                    DisplayName = ResourceStrings.CreateStockRequirementQuantityDisplayName(),
                    Description = ResourceStrings.CreateStockRequirementQuantityDescription(),
                    CategoryName = fixedInformationTableGroup.Name,
                    DefaultString = "1.0"
                };

            // Any row whose skip condition evaluates above zero is skipped before its other
            // columns are read.
            ExpressionProperty skipStockRequirementCondition =
               new ExpressionProperty("SkipStockRequirementCondition")
               {
                   DisplayName = ResourceStrings.CreateSkipStockRequirementConditionDisplayName(),
                   Description = ResourceStrings.CreateSkipStockRequirementConditionDescription(),
                   CategoryName = additionalTableGroup.Name,
                   DefaultString = string.Empty,
                   RequiredValue = false
               };

            // The order of these four Add calls fixes the column indexes 0 to 3 that
            // SetStockRequirementBillOfMaterialTable passes to CreateHandle. Reordering them would
            // make that method read the wrong column for each value.
            stockRequirementsTable.Definitions.Add(stockRequirementIDColumn);
            stockRequirementsTable.Definitions.Add(stockRequirementMaterialColumn);
            stockRequirementsTable.Definitions.Add(stockRequirementQuantityColumn);
            stockRequirementsTable.Definitions.Add(skipStockRequirementCondition);


            StateReferenceProperty saveCreatedReferenceSelectionProperty =
                new StateReferenceProperty("SaveCreatedEntityReference")
                {
                    DisplayName = ResourceStrings.CreateSaveCreatedEntityReferenceDisplayName(),
                    Description = ResourceStrings.CreateSaveCreatedEntityReferenceDescription(),
                    CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                    DefaultString = string.Empty,
                    RequiredValue = false
                };
            // The property must be an assignable object-reference state, because the instance
            // writes the created element into it.
            saveCreatedReferenceSelectionProperty.SetReferenceType(StateReferenceType.ObjectReference);
            saveCreatedReferenceSelectionProperty.SetIsAssignable(true);

            saveCreatedReferenceSelectionProperty.SwitchProperty = NewObjectTypeProperty;
            // It is hidden for the same switch value 4 as EntityType; that selection's path
            // creates tokens only, so there is no object to save.
            saveCreatedReferenceSelectionProperty.SwitchNumericCondition = SwitchNumericConditions.NotEqualTo;
            saveCreatedReferenceSelectionProperty.SetSwitchValue(4);


            // The wait action decides how each spawned token is sent through the alternate exit;
            // both creating paths read it once per run.
            EnumProperty tokenWaitActionProperty =
                new EnumProperty("TokenWaitAction", typeof(CreateTokenWaitAction))
                {
                    DisplayName = ResourceStrings.CreateTokenWaitActionDisplayName(),
                    Description = ResourceStrings.CreateTokenWaitActionDescription(),
                    CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                    DefaultString = SearchTokenWaitAction.TransferTokenToCreatedObject.ToString()
                };

            // Add properties to the property collection
            GetRootPropertyGroup().Add(NewObjectTypeProperty);
            // The names of every property added to the root group are the keys used by the
            // instance's name lookups and by its legacy name map.
            GetRootPropertyGroup().Add(FragmentProperty);
            GetRootPropertyGroup().Add(EntityTypeProperty);
            GetRootPropertyGroup().Add(TokenAssociatedObject);
            GetRootPropertyGroup().Add(TokenContextObject);
            GetRootPropertyGroup().Add(NumberToCreateProperty);
            GetRootPropertyGroup().Add(stockRequirementsTable);
            GetRootPropertyGroup().Add(saveCreatedReferenceSelectionProperty);
            GetRootPropertyGroup().Add(tokenWaitActionProperty);
        }
        #region IStepDefinition Overrides

        public override ObjectInstance CreateInstance(string identifier)
        {
            // Each call builds a new instance that shares the definition's Context as its service
            // container.
            return new CreateStepInstance(identifier, Context);
        }

        #endregion
    }

    /// <summary>
    /// Create step implementation.
    /// </summary>
    internal class CreateStepInstance : Definitions.SeededDefinitionBase<CreateStepDefinition>
    {
        #region Constructors

        /// <summary>
        /// Create new entity step constructor
        /// </summary>
        public CreateStepInstance(string identifier, ServiceContainer store) : base(identifier, store)
        {

        }
        #endregion
        #region IStep Overrides

        /// <summary>
        /// All of these handles are set only by BindToPropertyInstances. They stay null until it
        /// runs, so Execute and the upgrade code depend on binding happening first.
        /// </summary>
        public EnumGridProperty CreateTypeProperty
        {
            get; private set;
        }

        public LogExpressions.ElementPropertyInstance OriginalEntityObjectProperty
        {
            get; private set;
        }

        public EntityProperty EntityTypeProperty
        {
            get; private set;
        }

        public CollectionArgument TokenAssociatedObjectProperty
        {
            get; private set;
        }

        public CollectionArgument TokenContextObjectProperty
        {
            get; private set;
        }

        public NumericExpression NumberToCreateProperty
        {
            get; private set;
        }

        public Tables.RepeatGroup StockRequirementsProperty
        {
            get; private set;
        }

        public ConnectionArgument SaveCreatedEntityReferenceProperty
        {
            get; private set;
        }

        public EnumGridProperty TokenWaitActionProperty
        {
            get; private set;
        }

        protected override void BindToPropertyInstances()
        {
            // Each lookup matches a name given in the definition's constructor. The cast goes
            // through object, so a property of another kind throws InvalidCastException at bind
            // time instead of later.
            CreateTypeProperty = (EnumGridProperty)(object)propertyGroup.Find(property => property.Name == "CreateType", FactoryFlag.Flag0);
            OriginalEntityObjectProperty = (ElementPropertyInstance)(object)propertyGroup.Find(property => property.Name == "OriginalEntityObject", FactoryFlag.Flag0);
            EntityTypeProperty = (EntityProperty)(object)propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0);
            TokenAssociatedObjectProperty = (CollectionArgument)(object)propertyGroup.Find(property => property.Name == "TokenAssociatedObject", FactoryFlag.Flag0);
            TokenContextObjectProperty = (CollectionArgument)(object)propertyGroup.Find(property => property.Name == "TokenContextObject", FactoryFlag.Flag0);
            NumberToCreateProperty = (NumericExpression)(object)propertyGroup.Find(property => property.Name == "NumberToCreate", FactoryFlag.Flag0);
            StockRequirementsProperty = (RepeatGroup)(object)propertyGroup.Find(property => property.Name == "StockRequirements", FactoryFlag.Flag0);
            SaveCreatedEntityReferenceProperty = (ConnectionArgument)(object)propertyGroup.Find(property => property.Name == "SaveCreatedEntityReference", FactoryFlag.Flag0);
            TokenWaitActionProperty = (EnumGridProperty)(object)propertyGroup.Find(property => property.Name == "TokenWaitAction", FactoryFlag.Flag0);

            // The base binding runs only after every handle above has been assigned.
            base.BindToPropertyInstances();
        }

        public override void DoVersionUpgrade(XmlReadContext drw)
        {
            // Files older than version 33 get their EntityType cleared when CreateType holds a
            // literal value other than NewObject. A CreateType given as a reference is not
            // compared, and the NEWOBJECT match ignores case.
            if (drw.GetFileVersion() < 33)
            {
                try
                {
                    if (!CreateTypeProperty.IsAReference() && !string.Equals(CreateTypeProperty.StringValue, "NEWOBJECT", StringComparison.OrdinalIgnoreCase))
                    {
                        EntityTypeProperty.StringValue = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this upgrade is traced and swallowed, so the base upgrade
                    // below still runs.
                    Trace.TraceError("Exception doing version upgrade for create step. Message " + ex.Message + ", Stack trace: " + ex.StackTrace);
                }
            }

            base.DoVersionUpgrade(drw);
        }

        public override PropertyInstance GetPropertyForLoad(string name, XmlReadContext drw)
        {
            // Maps property names from older files onto current handles. For example, a version
            // 150 file naming "NumberOfObjects" loads into NumberToCreate, while its
            // "ObjectInstanceName" passes to the base because 150 is not below 102.
            if (drw.GetFileVersion() < 102)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "ObjectInstanceName"))
                {
                    return EntityTypeProperty;
                }
            }
            if (drw.GetFileVersion() < 191)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "SourceEntityObject"))
                {
                    return OriginalEntityObjectProperty;
                }
                if (StringExtensions.IsSameIgnoreCaseAlt(name, "NumberOfObjects"))
                {
                    return NumberToCreateProperty;
                }
            }

            // Names not matched above, and all names in files at version 191 or later, are
            // resolved by the base.
            return base.GetPropertyForLoad(name, drw);
        }

        public override void Execute(Definitions.TokenRunSpace2 ec)
        {
            // CreateType is evaluated per token in the parent run space, so it can vary between
            // runs when it is a reference.
            CreateType createType = (CreateType)CreateTypeProperty.GetEnumValue(ec, ec.ParentRunSpace);

            switch (createType)
            {
                // The four object-creating modes share one method, which reads createType again to
                // choose the source of the copy.
                case CreateType.NewObject:
                case CreateType.ToParentObject:
                case CreateType.ToAssociatedObject:
                case CreateType.UsingFragment:
                    DoCreateChildObject(ec, createType);
                    break;
                case CreateType.ContextStockRequirements:
                    DoCreateWithStockRequirements(ec);
                    break;
            }
        }

        /// <summary>
        /// Resolves a source object for the copy modes and the type to create. It validates the
        /// count and works out facility, location and table references, then creates the objects
        /// one by one, spawning a token for each when the alternate exit is connected.
        /// </summary>
        private void DoCreateChildObject(Definitions.TokenRunSpace2 ec, CreateType createType)
        {
            PopulationAgent sourceObject = null;

            if (createType != CreateType.NewObject)
            {
                if (createType == CreateType.ToParentObject)  // Get the parent object
                {
                    sourceObject = ElementResolver.ResolveElement<PopulationAgent>(ec, ElementResolver.ObjectType.ParentObject, CreateTypeProperty, false, false);
                }
                else if (createType == CreateType.ToAssociatedObject)  // Use the token's associated object
                {
                    sourceObject = ElementResolver.ResolveElement<PopulationAgent>(ec, ElementResolver.ObjectType.AssociatedObject, CreateTypeProperty, false, false);
                }
                else if (createType == CreateType.UsingFragment)  // Use object from a reference
                {
                    sourceObject = ElementResolver.ResolveSpecificElement<PopulationAgent>(ec, OriginalEntityObjectProperty, false, false);
                }

                // In a copy mode with no resolvable source, nothing is created and the current
                // token leaves by the primary exit.
                if (sourceObject == null)
                {
                    // Just exit if we don't have an object to create.
                    if (ec.TraceFlag)
                    {
                        ec.traceMethod(ec, ScopeKind.Scope0, ResourceStrings.TraceCreateStepOriginalEntityObjectToCopyIsNotSpecified());
                    }

                    PrimaryExit.Execute(ec, false);
                    return;
                }
            }

            // Get the object type to create
            PopulationAgent newObject = ElementResolver.ResolveSpecificElement<PopulationAgent>(ec, EntityTypeProperty, true, false);
            // If EntityType resolves to a population member, the owner of its display path is used
            // as the thing to create from.
            if (newObject != null && newObject.IsAgentPopulationMember)
            {
                newObject = newObject.GetDisplayPath().Owner();
            }

            if (newObject == null)
            {
                // When no type was given in a copy mode, the source object's display-path owner
                // becomes the thing to create from.
                if (createType != CreateType.NewObject && sourceObject != null)
                {
                    newObject = sourceObject.GetDisplayPath().Owner();
                }
            }

            if (newObject == null)
            {
                if (ec.TraceFlag)
                {
                    ec.traceMethod(ec, ScopeKind.Scope0, ResourceStrings.TraceCreateStepEntityTypeIsNotSpecified());
                }

                PrimaryExit.Execute(ec, false);
                return;
            }
            // The count is floored: 2.7 creates 2 objects. Both 0.4 and -0.5 floor below 1, so
            // they are traced and the token leaves by the primary exit with nothing created.
            int numberToCreate = (int)Math.Floor((double)NumberToCreateProperty.Evaluate(ec, ec.ParentRunSpace));
            if (numberToCreate < 1)
            {
                if (ec.TraceFlag)
                {
                    var traceString = string.Format(ResourceStrings.TraceCreateStepNumberObjectsToCreateIsNotPositiveQuantity(), numberToCreate.ToString(), newObject.HierarchicalName);
                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                }

                PrimaryExit.Execute(ec, false);
                return;
            }

            ObjectRunSpace newObjectFacility = null;
            LocationData newObjectLocation = LocationData.Origin;
            RunSpaceTableCache newObjectParentProcess = null;

            // New objects go into the parent's own facility when it has a facility view; otherwise
            // they go into the parent's current facility.
            if (createType == CreateType.NewObject)
            {
                if (ec.ParentRunSpace.HasFacilityView())
                {
                    newObjectFacility = ec.ParentRunSpace;
                }
                else
                {
                    // Newly created objects should be in the same facility as their parent except when the parent
                    // is in the base model and the base model parent is being created inside a facility processes object.
                    newObjectFacility = ec.ParentRunSpace.CurrentFacilityRunSpace;
                    ObjectRunSpace baseModelParentObject = ec.ParentRunSpace.ObjectUsedAsMyLogicalLocation;

                    // The logical-location object's position is used only when that object is in
                    // the same facility; otherwise the location stays at LocationData.Origin.
                    if (baseModelParentObject.CurrentFacilityRunSpace == newObjectFacility)
                    {
                        newObjectLocation = baseModelParentObject.Location;
                    }
                }

                // The current token's table row references are preferred when present and
                // non-empty; otherwise the new object's own references are used.
                if (ec.tableRowReferences != null && !ec.tableRowReferences.IsEmpty())
                {
                    newObjectParentProcess = ec.tableRowReferences;
                }
                else
                {
                    newObjectParentProcess = newObject.tableRowReferences;
                }
            }
            else
            {
                // Copy modes take facility, location and table references from the source. The
                // source is non-null here because of the early return above.
                if (sourceObject != null)
                {
                    newObjectFacility = sourceObject.CurrentFacilityRunSpace;
                    newObjectLocation = sourceObject.Location;
                    newObjectParentProcess = sourceObject.tableRowReferences;
                }
            }

            // The wait action is evaluated once before the loop, so every object created in this
            // run uses the same action.
            CreateTokenWaitAction tokenWaitAction = (CreateTokenWaitAction)TokenWaitActionProperty.GetEnumValue(ec, ec.ParentRunSpace);
            if (ec.TraceFlag)
            {
                if (createType == CreateType.NewObject)
                {
                    var traceString = string.Format(ResourceStrings.TraceCreateStepCreatingNewObjects(), numberToCreate.ToString(), newObject.HierarchicalName);
                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                }
                else
                {
                    var traceString = string.Format(ResourceStrings.TraceCreateStepCreatingCopyObjects(), numberToCreate.ToString(), newObject.HierarchicalName, sourceObject?.HierarchicalName ?? string.Empty);
                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                }
            }

            for (int i = 0; i < numberToCreate; ++i)
            {
                // Create the new object
                var newElement = newObject.GetDisplayPath().CreateObject(ec, newObjectFacility, newObjectLocation, newObjectParentProcess, Dorvetec.ObjectCreationReason.CreateStep);

                if (createType != CreateType.NewObject && sourceObject != null)
                {
                    // Only copy modes copy state from the source; a NewObject creation keeps
                    // whatever CreateObject gave it.
                    newElement.CopyFrom(sourceObject);
                }
                TravelingEntity tokenSendingElement;

                // Stock requirements are applied only on the NewObject path, and only when the
                // created element is a TravelingEntity.
                if (createType == CreateType.NewObject)
                {
                    tokenSendingElement = newElement as TravelingEntity;
                    if (tokenSendingElement != null)
                    {
                        SetStockRequirementBillOfMaterialTable(ec, tokenSendingElement);
                    }
                }

                // The state is written only on the last iteration, so it ends up holding the final
                // object. With a count of 3, the assignment happens at i == 2, and only if the
                // state binding resolved.
                if (i == numberToCreate - 1)
                {
                    // Only save the newly created object to the state if we are on the last one created.
                    VariableBinding saveCreatedReferenceResults = ElementResolver.ResolveStateOfType(ec, SaveCreatedEntityReferenceProperty, ElementResolver.StateValueDataType.ObjectOrElementReference);
                    if (saveCreatedReferenceResults.GetStatus() == VariableBinding.ValueStatus.Resolved)
                    {
                        if (ec.TraceFlag)
                        {
                            ec.traceMethod(ec, ScopeKind.Scope0, ResourceStrings.TraceCreateStepSavingCreatedEntityReference());
                        }

                        StateAssignmentHelper.AssignStateVariable(ec, new ElementHandle<ConnectionArgument>(SaveCreatedEntityReferenceProperty), saveCreatedReferenceResults, (ExpressionValue)(ElementRunSpace)newElement);
                    }
                }

                // With the alternate exit unconnected, objects are still created, but no token is
                // spawned for them.
                if (AlternateExit.IsConnected())
                {
                    // The spawned token's associated object is the new element. The remaining
                    // arguments carry over the current token's parent override, pending transfer,
                    // allocation and table row references.
                    var token = ec.GetOwner().SpawnToken(ec, this, newElement, ec.ParentOverride, ec.GetPendingTransfer(), ec.Allocation, ec.tableRowReferences);
                    switch (tokenWaitAction)
                    {
                        case CreateTokenWaitAction.TransferTokenToCreatedObject:
                            {
                                if (ec.TraceFlag)
                                {
                                    var traceString = string.Format(ResourceStrings.TraceCreateStepSchedulingExecutionOfNewToken(), token.HierarchicalName, newElement.HierarchicalName);
                                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                                }

                                // The new token is sent at once, and the current token carries on
                                // with the loop independently.
                                AlternateExit.Execute(token);
                            }
                            break;
                        case CreateTokenWaitAction.TokenWaitsForCreatedObject:
                            {
                                // When a run context exists but is inactive, the new token is not
                                // sent; otherwise it is sent with the second argument set to true.
                                if (((ElementRunSpace)ec).GetRunContext() != null && ((ElementRunSpace)ec).GetRunContext().IsActive() == false)
                                {
                                    // Do nothing; the wait step wasn't waiting for us with this token.
                                }
                                else
                                {
                                    AlternateExit.Execute(token, true);
                                }
                            }
                            break;
                        case CreateTokenWaitAction.TokenWaitsForNotifiedObject:
                            {
                                // The current token registers the new token as a waiter before
                                // sending it, under the same null-or-active check as the case
                                // above but reversed.
                                if (((ElementRunSpace)ec).GetRunContext() == null || ((ElementRunSpace)ec).GetRunContext().IsActive())
                                {
                                    ec.AddWaiter(token, null);
                                    AlternateExit.Execute(token, true);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            // After all objects are created, the current token always leaves by the primary exit.
            PrimaryExit.Execute(ec, false);
        }

        /// <summary>
        /// Reads every row of the stock-requirement table for this token and entity. Each row that
        /// is not skipped and has a resolvable material and a positive quantity adds one
        /// required-material entry to the entity's requirements object.
        /// </summary>
        private void SetStockRequirementBillOfMaterialTable(Definitions.TokenRunSpace2 ec, TravelingEntity sendingElement)
        {
            int totalRows = StockRequirementsProperty.GetRowCount(ec, ec.ParentRunSpace, null);
            for (int rowIndex = 0; rowIndex < totalRows; ++rowIndex)
            {
                using (ResolutionScope runTableRow = StockRequirementsProperty.CreateRowScope(rowIndex, ec, ec.ParentRunSpace, null, StatisticsOption.Option0))
                {
                    // The skip condition is column 3 and is checked first, so a skipped row never
                    // resolves its ID, material or quantity.
                    ElementHandle<NumericExpression> skipConditionColumn = runTableRow.CreateHandle<NumericExpression>(3);
                    if ((double)skipConditionColumn.Resolve(ec, ec.ParentRunSpace, rowIndex) > 0)
                    {
                        continue;
                    }

                    int requirementID;
                    {
                        // The ID column is floored to an int, so an entry of 2.9 becomes
                        // requirement ID 2.
                        ElementHandle<UnitizedNumericProperty> stockRequirementIDProperty = runTableRow.CreateHandle<UnitizedNumericProperty>(0);
                        var idDblResult = Math.Floor((double)stockRequirementIDProperty.Resolve(ec, ec.ParentRunSpace, rowIndex));
                        requirementID = (int)idDblResult;
                    }

                    InventoryRunSpace requiredMaterial = ElementResolver.ResolveSpecificElementByProperty<InventoryRunSpace, ElementPropertyInstance>(ec, runTableRow.CreateHandle<ElementPropertyInstance>(1), rowIndex, false, false);
                    ElementHandle<NumericExpression> requiredQuantity = runTableRow.CreateHandle<NumericExpression>(2);
                    double requiredQuantityResult = (double)requiredQuantity.Resolve(ec, ec.ParentRunSpace, rowIndex);
                    // The quantity is evaluated before this check, but rows with no resolvable
                    // material are dropped without any trace message.
                    if (requiredMaterial == null)
                    {
                        continue;
                    }

                    // NaN is tested explicitly because the <= comparison alone is false for NaN.
                    if (double.IsNaN(requiredQuantityResult) || requiredQuantityResult <= 0.0)
                    {
                        if (ec.TraceFlag)
                        {
                            var traceString = string.Format(ResourceStrings.TraceCreateStepStockRequirementQuantityIsNotPositive(),
                                sendingElement.HierarchicalName,
                                requirementID,
                                requiredQuantityResult,
                                requiredMaterial.HierarchicalName);

                            ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                        }
                        continue;
                    }

                    if (ec.TraceFlag)
                    {
                        var traceString = string.Format(ResourceStrings.TraceCreateStepAddingStockRequirement(),
                            sendingElement.HierarchicalName,
                            requirementID,
                            requiredQuantityResult,
                            requiredMaterial.HierarchicalName);

                        ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                    }
                    // The requirements object is created lazily on the first valid row. An entity
                    // with no valid rows gets none, and later valid rows add to the same object.
                    if (sendingElement.ElementSlot == null)
                    {
                        sendingElement.ElementSlot = ((ElementRunSpace)sendingElement).GetRunContext().StockFactory().CreateRequirements(sendingElement);
                    }
                    // Each valid row adds one entry; for example, a row with ID 1, a resolved
                    // material and quantity 2.5 adds requirement 1 for 2.5 of that material.
                    sendingElement.ElementSlot.AddRequiredMaterial(requirementID, requiredMaterial, requiredQuantityResult);
                }
            }
        }

        /// <summary>
        /// Create new tokens with an associated object and a context object.
        /// </summary>
        private void DoCreateWithStockRequirements(Definitions.TokenRunSpace2 ec)
        {
            // The associated object falls back to the token's ParentOverride when the property
            // resolves to nothing.
            ObjectRunSpace associatedObject = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(ec, TokenAssociatedObjectProperty, false, false);
            if (associatedObject == null)
            {
                associatedObject = ec.ParentOverride;
            }

            // The context object falls back to the token's DataSourceParent when the property
            // resolves to nothing.
            ObjectRunSpace contextObject = ElementResolver.ResolveSpecificElement<ObjectRunSpace>(ec, TokenContextObjectProperty, false, false);
            if (contextObject == null)
            {
                contextObject = ec.DataSourceParent;
            }

            // The count is floored as in DoCreateChildObject, so 3.9 spawns 3 tokens, and anything
            // below 1 spawns none.
            int numberToCreate = (int)Math.Floor((double)NumberToCreateProperty.Evaluate(ec, ec.ParentRunSpace));
            if (numberToCreate < 1)
            {
                if (ec.TraceFlag)
                {
                    var traceString = string.Format(ResourceStrings.TraceCreateStepNumberTokensToCreateIsNotPositiveQuantity(), numberToCreate.ToString(), associatedObject?.HierarchicalName);
                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                }

                PrimaryExit.Execute(ec, false);
                return;
            }

            // Because this path only spawns tokens, an unconnected alternate exit means nothing is
            // done apart from tracing and leaving by the primary exit.
            if (!AlternateExit.IsConnected())
            {
                if (ec.TraceFlag)
                {
                    var traceString = string.Format(ResourceStrings.TraceCreateStepUnconnectedCreatedExitPoint(), numberToCreate.ToString(), associatedObject?.HierarchicalName);
                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                }

                PrimaryExit.Execute(ec, false);
                return;
            }

            CreateTokenWaitAction tokenWaitAction = (CreateTokenWaitAction)TokenWaitActionProperty.GetEnumValue(ec, ec.ParentRunSpace);

            if (ec.TraceFlag)
            {
                var traceString = string.Format(ResourceStrings.TraceCreateStepCreatingNewTokens(), numberToCreate.ToString(), associatedObject?.HierarchicalName);
                ec.traceMethod(ec, ScopeKind.Scope0, traceString);
            }

            for (int i = 0; i < numberToCreate; ++i)
            {
                // No object is created here. Each new token is given the resolved associated and
                // context objects, while the rest is carried over from the current token.
                var newToken = ec.GetOwner().SpawnToken(ec, this, associatedObject, contextObject, ec.GetPendingTransfer(), ec.Allocation, ec.tableRowReferences);

                if (ec.TraceFlag)
                {
                    var traceString = string.Format(ResourceStrings.TraceCreateStepCreatedToken(), newToken.HierarchicalName, associatedObject?.HierarchicalName);
                    ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                }

                // Each new token is handled by the same three wait actions as in
                // DoCreateChildObject.
                switch (tokenWaitAction)
                {
                    case CreateTokenWaitAction.TransferTokenToCreatedObject:
                        {
                            if (ec.TraceFlag)
                            {
                                var traceString = string.Format(ResourceStrings.TraceCreateStepSchedulingExecutionOfNewToken(), newToken.HierarchicalName, associatedObject?.HierarchicalName);
                                ec.traceMethod(ec, ScopeKind.Scope0, traceString);
                            }

                            AlternateExit.Execute(newToken);
                        }
                        break;
                    case CreateTokenWaitAction.TokenWaitsForCreatedObject:
                        {
                            if (((ElementRunSpace)ec).GetRunContext() != null && ((ElementRunSpace)ec).GetRunContext().IsActive() == false)
                            {
                                // Do nothing; the wait step wasn't waiting for us with this token.
                            }
                            else
                            {
                                AlternateExit.Execute(newToken, true);
                            }
                        }
                        break;
                    case CreateTokenWaitAction.TokenWaitsForNotifiedObject:
                        {
                            if (((ElementRunSpace)ec).GetRunContext() == null || ((ElementRunSpace)ec).GetRunContext().IsActive())
                            {
                                ec.AddWaiter(newToken, null);
                                AlternateExit.Execute(newToken, true);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            // After all tokens are spawned, the current token leaves by the primary exit.
            PrimaryExit.Execute(ec, false);
        }

        #endregion
    }
}
