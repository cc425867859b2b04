/*
 * Defines two process steps, StartTasks and Stipulate, each as a singleton definition with a
 * matching per-instance runtime class. Each definition constructor declares the step's properties,
 * and many of them are tied to an enum switch property with SwitchProperty plus SetSwitchValue or
 * SwitchValues. Each runtime instance finds its property instances by name and evaluates them
 * against the token in Execute. StartTasks resolves a task sequence and a target object, acquires
 * a TaskSequenceInstance from the run context's pool, builds it and starts it. Stipulate evaluates
 * only the inputs that apply to the chosen stipulation type and registers one of four kinds of
 * dependency or requirement with the run context. It skips the registration when a needed name is
 * blank.
 */
namespace TaskSteps
{
    using AddInLoading;
    using AllocationModel;
    using App.Inventory;
    using Bindings;
    using Constraints;
    using Definitions;
    using Expressions2;
    using Localization;
    using LogExpressions;
    using ModelElements;
    using Properties;
    using Properties2;
    using PropertyGrid;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using Storage;
    using System;
    using ElementRunSpace = LogExpressions.ElementRunSpace;

    /// <summary>
    /// Singleton definition of the "StartTasks" step. It declares five properties, and
    /// StartTasksInstance binds each of them by name.
    /// </summary>
    internal class StartTasksStep : SingletonStepDefinition<StartTasksStep>
    {
        public StartTasksStep(ServiceContainer services) : base("StartTasks", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionStartTasks());
            // The task sequence reference is optional and defaults to empty. If it does not
            // resolve at run time, Execute lets the token pass without starting anything.
            ElementReferenceProperty taskSequenceNameProperty = new ElementReferenceProperty("TaskSequenceName", typeof(TaskSequenceElement))
            {
                DisplayName = ResourceStrings.StartTasksTaskSequenceNameDisplayName(),
                Description = ResourceStrings.StartTasksTaskSequenceNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // ObjectType chooses how the target object is resolved, together with the Object
            // reference below. Its default is Entity.
            EnumProperty objectTypeProperty = new EnumProperty("ObjectType", typeof(Dorvetec.DorvetecEnums.StartTasksObjectType))
            {
                DisplayName = ResourceStrings.StartTasksObjectTypeDisplayName(),
                Description = ResourceStrings.StartTasksObjectTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = Dorvetec.DorvetecEnums.StartTasksObjectType.Entity.ToString()
            };
            ElementReferenceProperty objectReference = new ElementReferenceProperty("Object")
            {
                DisplayName = ResourceStrings.StartTasksObjectDisplayName(),
                Description = ResourceStrings.StartTasksObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions
            };
            ((PropertyDefinition)objectReference).SwitchProperty = objectTypeProperty;
            // Object is linked to ObjectType as its switch property, with one numeric switch value
            // rather than the SwitchValues name list used elsewhere.
            objectReference.SetSwitchValue(2.0);
            objectReference.DefaultString = string.Empty;
            objectReference.RequiredValue = false;
            ElementReferenceProperty objectProperty = objectReference;
            // The stream number is an expression with a default of "0". Execute floors the result
            // to an integer and reports negative values.
            ExpressionProperty randomNumberStreamProperty = new ExpressionProperty("RandomNumberStream")
            {
                DisplayName = ResourceStrings.StartTasksRandomNumberStreamDisplayName(),
                Description = ResourceStrings.StartTasksRandomNumberStreamDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "0"
            };
            // TokenWaitAction defaults to Continue, so by default the token leaves the step as
            // soon as the tasks are started.
            EnumProperty tokenWaitActionProperty = new EnumProperty("TokenWaitAction", typeof(Dorvetec.DorvetecEnums.StartTasksTokenWaitAction))
            {
                DisplayName = ResourceStrings.StartTasksTokenWaitActionDisplayName(),
                Description = ResourceStrings.StartTasksTokenWaitActionDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = Dorvetec.DorvetecEnums.StartTasksTokenWaitAction.Continue.ToString()
            };
            // The instance finds each property by its name, so binding does not depend on the
            // order of these Add calls.
            GetRootPropertyGroup().Add(taskSequenceNameProperty);
            GetRootPropertyGroup().Add(objectTypeProperty);
            GetRootPropertyGroup().Add(objectProperty);
            GetRootPropertyGroup().Add(randomNumberStreamProperty);
            GetRootPropertyGroup().Add(tokenWaitActionProperty);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new StartTasksInstance(name, Context);
        }
    }

    /// <summary>
    /// Runtime instance of StartTasks. It caches its five property instances at construction and
    /// reads them on every Execute.
    /// </summary>
    internal class StartTasksInstance : SeededDefinitionBase<StartTasksStep>
    {
        private readonly ElementPropertyInstance taskSequenceNameProperty;

        private readonly EnumGridProperty objectTypeProperty;

        private readonly ElementPropertyInstance objectProperty;

        private readonly NumericExpression randomNumberStreamProperty;

        private readonly EnumGridProperty tokenWaitActionProperty;

        public StartTasksInstance(string name, ServiceContainer services) : base(name, services)
        {
            // Each `as` cast leaves its field null if the property found under that name has a
            // different instance type.
            this.taskSequenceNameProperty = propertyGroup.Find(property => property.Name == "TaskSequenceName", FactoryFlag.Flag0) as ElementPropertyInstance;
            this.objectTypeProperty = propertyGroup.Find(property => property.Name == "ObjectType", FactoryFlag.Flag0) as EnumGridProperty;
            this.objectProperty = propertyGroup.Find(property => property.Name == "Object", FactoryFlag.Flag0) as ElementPropertyInstance;
            this.randomNumberStreamProperty = propertyGroup.Find(property => property.Name == "RandomNumberStream", FactoryFlag.Flag0) as NumericExpression;
            this.tokenWaitActionProperty = propertyGroup.Find(property => property.Name == "TokenWaitAction", FactoryFlag.Flag0) as EnumGridProperty;
        }

        public ElementPropertyInstance TaskSequenceNameProperty()
        {
            return this.taskSequenceNameProperty;
        }

        public EnumGridProperty ObjectTypeProperty()
        {
            return this.objectTypeProperty;
        }

        public ElementPropertyInstance ObjectProperty()
        {
            return this.objectProperty;
        }

        public NumericExpression RandomNumberStreamProperty()
        {
            return this.randomNumberStreamProperty;
        }

        public EnumGridProperty TokenWaitActionProperty()
        {
            return this.tokenWaitActionProperty;
        }

        public override void Execute(TokenRunSpace2 token)
        {
            // The task sequence and the target object are resolved separately. The target is found
            // through the ObjectType and Object pair.
            IModelScope scope = ElementResolver.ResolveSpecificElement<IModelScope>(token, this.TaskSequenceNameProperty(), false, false);
            ObjectRunSpace target = ElementResolver.ResolveElementFromPropertyValue<ObjectRunSpace>(token, this.ObjectTypeProperty(), this.ObjectProperty(), false, false);
            // If either side fails to resolve, the token leaves at once and no task sequence
            // instance is acquired.
            bool missing = scope is null || target is null;
            if (missing)
            {
                PrimaryExit.Execute(token, false);
            }
            else
            {
                // Math.Floor rounds toward negative infinity. For example, 2.7 becomes stream 2,
                // while -0.5 becomes -1 and so reaches the negative-stream error below.
                int stream = (int)Math.Floor((double)this.RandomNumberStreamProperty().Evaluate(token, token.ParentRunSpace));
                bool negativeStream = stream < 0;
                if (negativeStream)
                {
                    ErrorReporter.ReportPropertyError(token, this.RandomNumberStreamProperty(), string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), stream.ToString()));
                }

                // The pool hands out a task sequence instance for this token, scope, target and
                // stream.
                TaskSequenceInstance sequenceInstance = scope.GetRunContext().GetTaskSequenceInstancePool().Acquire(token, scope, target, stream);
                // The sequence is built before StartTasks is called, and the wait action is
                // evaluated per token just before it is needed.
                sequenceInstance.BuildTaskSequence();
                Dorvetec.DorvetecEnums.StartTasksTokenWaitAction waitAction = (Dorvetec.DorvetecEnums.StartTasksTokenWaitAction)this.TokenWaitActionProperty().GetEnumValue(token, token.ParentRunSpace);
                sequenceInstance.StartTasks(waitAction);
                // Any wait action other than Block completes the token here. With Block the token stays
                // in the step, and something outside this method must release it.
                bool blocks = waitAction == Dorvetec.DorvetecEnums.StartTasksTokenWaitAction.Block;
                if (!blocks)
                {
                    PrimaryExit.Execute(token, false);
                }
            }
        }
    }

    /// <summary>
    /// Singleton definition of the "Stipulate" step. StipulationType is the switch for most of the
    /// other properties, so each property is tied to the stipulation types that use it.
    /// </summary>
    internal class StipulateStep : SingletonStepDefinition<StipulateStep>
    {
        public StipulateStep(ServiceContainer services) : base("Stipulate", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionStipulate());
            // Defaults to EntityHolds. The value chosen here decides which of the other properties
            // StipulateInstance.Execute evaluates.
            EnumProperty stipulationTypeProperty = new EnumProperty("StipulationType", typeof(Dorvetec.DorvetecEnums.StipulationType))
            {
                DisplayName = ResourceStrings.StipulateStipulationTypeDisplayName(),
                Description = ResourceStrings.StipulateStipulationTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = Dorvetec.DorvetecEnums.StipulationType.EntityHolds.ToString()
            };
            // Entity is evaluated for every stipulation type, and Execute casts the result to a
            // string name.
            ExpressionProperty entityProperty = new ExpressionProperty("Entity")
            {
                DisplayName = ResourceStrings.StipulateCandidateEntityDisplayName(),
                Description = ResourceStrings.StipulateCandidateEntityDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            NodeListPropertyDefinition nodeListProperty = new NodeListPropertyDefinition("NodeList")
            {
                DisplayName = ResourceStrings.StipulateNodeListDisplayName(),
                Description = ResourceStrings.StipulateNodeListDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            nodeListProperty.SwitchProperty = stipulationTypeProperty;
            // SwitchValues is a comma-separated list of enum names built by interpolation.
            // NodeList applies to EntityPaths and EntityHolds, which are the same types for which
            // Execute resolves the node list.
            nodeListProperty.SwitchValues = $"{Dorvetec.DorvetecEnums.StipulationType.EntityPaths},{Dorvetec.DorvetecEnums.StipulationType.EntityHolds}";
            ExpressionProperty resourceOrListProperty = new ExpressionProperty("ResourceOrList")
            {
                DisplayName = ResourceStrings.StipulateResourceOrListDisplayName(),
                Description = ResourceStrings.StipulateResourceOrListDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)resourceOrListProperty).SwitchProperty = stipulationTypeProperty;
            ((PropertyDefinition)resourceOrListProperty).SetSwitchValue(2.0);
            // EntityToFollow and PriorUsageCount share the switch values EntityHolds and
            // ResourceHolds. Execute evaluates both of them only for those two types.
            ExpressionProperty entityToFollowProperty = new ExpressionProperty("EntityToFollow")
            {
                DisplayName = ResourceStrings.StipulateEntityToFollowDisplayName(),
                Description = ResourceStrings.StipulateEntityToFollowDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)entityToFollowProperty).SwitchProperty = stipulationTypeProperty;
            entityToFollowProperty.SwitchValues = $"{Dorvetec.DorvetecEnums.StipulationType.EntityHolds},{Dorvetec.DorvetecEnums.StipulationType.ResourceHolds}";
            // PriorUsageCount has no DefaultString or RequiredValue set here. Execute floors it
            // and skips the stipulation when the result is below 1.
            ExpressionProperty priorUsageCountProperty = new ExpressionProperty("PriorUsageCount")
            {
                DisplayName = ResourceStrings.StipulatePriorUsageCountDisplayName(),
                Description = ResourceStrings.StipulatePriorUsageCountDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic
            };
            ((PropertyDefinition)priorUsageCountProperty).SwitchProperty = stipulationTypeProperty;
            priorUsageCountProperty.SwitchValues = $"{Dorvetec.DorvetecEnums.StipulationType.EntityHolds},{Dorvetec.DorvetecEnums.StipulationType.ResourceHolds}";
            NodePropertyDefinition requiredNodeProperty = new NodePropertyDefinition("RequiredNode")
            {
                DisplayName = ResourceStrings.StipulateRequiredNodeDisplayName(),
                Description = ResourceStrings.StipulateRequiredNodeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)requiredNodeProperty).SwitchProperty = stipulationTypeProperty;
            // RequiredNode, ResourceOrList, ResourceList and RequiredResource are each linked to
            // the switch with a single numeric switch value instead of a name list.
            requiredNodeProperty.SetSwitchValue(1.0);
            ListProperty resourceListProperty = new ListProperty("ResourceList", ListType.Object)
            {
                DisplayName = ResourceStrings.StipulateResourceListDisplayName(),
                Description = ResourceStrings.StipulateResourceListDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)resourceListProperty).SwitchProperty = stipulationTypeProperty;
            resourceListProperty.SetSwitchValue(3.0);
            ObjectReferenceProperty requiredResourceProperty = new ObjectReferenceProperty("RequiredResource")
            {
                DisplayName = ResourceStrings.StipulateRequiredResourceDisplayName(),
                Description = ResourceStrings.StipulateRequiredResourceDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // FilterToResources limits this object reference to resources, and it is set before
            // the switch link.
            requiredResourceProperty.FilterToResources = true;
            ((PropertyDefinition)requiredResourceProperty).SwitchProperty = stipulationTypeProperty;
            requiredResourceProperty.SetSwitchValue(3.0);
            ElementReferenceProperty routingGroupProperty = new ElementReferenceProperty("RoutingGroup", typeof(RoutingGroupDefinition))
            {
                DisplayName = ResourceStrings.StipulateRoutingGroupDisplayName(),
                Description = ResourceStrings.StipulateRoutingGroupDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)routingGroupProperty).SwitchProperty = stipulationTypeProperty;
            // RoutingGroup applies to the same two types as NodeList. Execute resolves it only for
            // those types and uses an empty name when it does not resolve.
            routingGroupProperty.SwitchValues = $"{Dorvetec.DorvetecEnums.StipulationType.EntityPaths},{Dorvetec.DorvetecEnums.StipulationType.EntityHolds}";
            ObjectReferenceProperty seizeLocationProperty = new ObjectReferenceProperty("SeizeLocation")
            {
                DisplayName = ResourceStrings.StipulateSeizeLocationDisplayName(),
                Description = ResourceStrings.StipulateSeizeLocationDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)seizeLocationProperty).SwitchProperty = stipulationTypeProperty;
            // SeizeLocation applies to ResourceHolds and ResourcePathsAdjust. This matches the
            // types for which Execute resolves it.
            seizeLocationProperty.SwitchValues = $"{Dorvetec.DorvetecEnums.StipulationType.ResourceHolds},{Dorvetec.DorvetecEnums.StipulationType.ResourcePathsAdjust}";
            // Lookups in StipulateInstance go by name, so this Add order is not needed for
            // binding.
            GetRootPropertyGroup().Add(stipulationTypeProperty);
            GetRootPropertyGroup().Add(entityProperty);
            GetRootPropertyGroup().Add(nodeListProperty);
            GetRootPropertyGroup().Add(resourceOrListProperty);
            GetRootPropertyGroup().Add(entityToFollowProperty);
            GetRootPropertyGroup().Add(priorUsageCountProperty);
            GetRootPropertyGroup().Add(requiredNodeProperty);
            GetRootPropertyGroup().Add(resourceListProperty);
            GetRootPropertyGroup().Add(requiredResourceProperty);
            GetRootPropertyGroup().Add(routingGroupProperty);
            GetRootPropertyGroup().Add(seizeLocationProperty);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new StipulateInstance(name, Context);
        }
    }

    /// <summary>
    /// Runtime instance of Stipulate. Execute turns the evaluated properties into one call on the
    /// run context, chosen by stipulation type.
    /// </summary>
    internal class StipulateInstance : SeededDefinitionBase<StipulateStep>
    {
        /// <summary>
        /// These fields are not readonly because they are assigned in BindToPropertyInstances
        /// rather than in the constructor.
        /// </summary>
        private EnumGridProperty stipulationTypeProperty;

        private NumericExpression entityProperty;

        private NodeListPropertyInstance nodeListProperty;

        private NumericExpression resourceOrListProperty;

        private ElementPropertyInstance routingGroupProperty;

        private CollectionArgument seizeLocationProperty;

        private NumericExpression entityToFollowProperty;

        private NumericExpression priorUsageCountProperty;

        private ItemSelectionValue requiredNodeProperty;

        private PropertyGrid.CollectionReference resourceListProperty;

        private CollectionArgument requiredResourceProperty;

        public StipulateInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        /// <summary>
        /// Binds every property instance by name, each through an `as` cast that gives null on a
        /// type mismatch. The base binding runs afterwards.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            this.stipulationTypeProperty = propertyGroup.Find(property => property.Name == "StipulationType", FactoryFlag.Flag0) as EnumGridProperty;
            this.entityProperty = propertyGroup.Find(property => property.Name == "Entity", FactoryFlag.Flag0) as NumericExpression;
            this.nodeListProperty = propertyGroup.Find(property => property.Name == "NodeList", FactoryFlag.Flag0) as NodeListPropertyInstance;
            this.resourceOrListProperty = propertyGroup.Find(property => property.Name == "ResourceOrList", FactoryFlag.Flag0) as NumericExpression;
            this.routingGroupProperty = propertyGroup.Find(property => property.Name == "RoutingGroup", FactoryFlag.Flag0) as ElementPropertyInstance;
            this.seizeLocationProperty = propertyGroup.Find(property => property.Name == "SeizeLocation", FactoryFlag.Flag0) as CollectionArgument;
            this.entityToFollowProperty = propertyGroup.Find(property => property.Name == "EntityToFollow", FactoryFlag.Flag0) as NumericExpression;
            this.priorUsageCountProperty = propertyGroup.Find(property => property.Name == "PriorUsageCount", FactoryFlag.Flag0) as NumericExpression;
            this.requiredNodeProperty = propertyGroup.Find(property => property.Name == "RequiredNode", FactoryFlag.Flag0) as ItemSelectionValue;
            this.resourceListProperty = propertyGroup.Find(property => property.Name == "ResourceList", FactoryFlag.Flag0) as CollectionReference;
            this.requiredResourceProperty = propertyGroup.Find(property => property.Name == "RequiredResource", FactoryFlag.Flag0) as CollectionArgument;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty StipulationTypeProperty()
        {
            return this.stipulationTypeProperty;
        }

        public NumericExpression EntityProperty()
        {
            return this.entityProperty;
        }

        public NodeListPropertyInstance NodeListProperty()
        {
            return this.nodeListProperty;
        }

        public NumericExpression ResourceOrListProperty()
        {
            return this.resourceOrListProperty;
        }

        public ElementPropertyInstance RoutingGroupProperty()
        {
            return this.routingGroupProperty;
        }

        public CollectionArgument SeizeLocationProperty()
        {
            return this.seizeLocationProperty;
        }

        public NumericExpression EntityToFollowProperty()
        {
            return this.entityToFollowProperty;
        }

        public NumericExpression PriorUsageCountProperty()
        {
            return this.priorUsageCountProperty;
        }

        public ItemSelectionValue RequiredNodeProperty()
        {
            return this.requiredNodeProperty;
        }

        public PropertyGrid.CollectionReference ResourceListProperty()
        {
            return this.resourceListProperty;
        }

        public CollectionArgument RequiredResourceProperty()
        {
            return this.requiredResourceProperty;
        }

        public override void Execute(TokenRunSpace2 token)
        {
            // The entity name is evaluated for every stipulation type, before the type itself is
            // read.
            string entityName = (string)this.entityProperty.Evaluate(token, token.ParentRunSpace);
            Dorvetec.DorvetecEnums.StipulationType stipulationType = (Dorvetec.DorvetecEnums.StipulationType)this.stipulationTypeProperty.GetEnumValue(token, token.ParentRunSpace);
            // Inputs that the chosen type does not use keep these defaults: a null node list name,
            // 0 for prior usage, a null entity to follow, and empty routing-group and
            // seize-location names.
            string nodeListName = null;
            if (stipulationType is Dorvetec.DorvetecEnums.StipulationType.EntityHolds or Dorvetec.DorvetecEnums.StipulationType.EntityPaths)
            {
                ListReference2 nodeList = ElementResolver.ResolveListInRunSpace(token, this.nodeListProperty, token.ParentRunSpace, ListType.Node);
                nodeListName = nodeList.GetInstanceName();
            }

            int priorUsageCount = 0;
            string entityToFollowName = null;
            // The prior usage count is floored. For example, 1.9 gives 1, which is accepted, while
            // 0.9 gives 0, which causes the stipulation to be skipped.
            if (stipulationType is Dorvetec.DorvetecEnums.StipulationType.EntityHolds or Dorvetec.DorvetecEnums.StipulationType.ResourceHolds)
            {
                priorUsageCount = (int)Math.Floor((double)this.priorUsageCountProperty.Evaluate(token, token.ParentRunSpace));
                entityToFollowName = (string)this.entityToFollowProperty.Evaluate(token, token.ParentRunSpace);
            }

            string routingGroupName = string.Empty;
            if (stipulationType is Dorvetec.DorvetecEnums.StipulationType.EntityPaths or Dorvetec.DorvetecEnums.StipulationType.EntityHolds)
            {
                // The null-conditional and null-coalescing operators turn an unresolved routing
                // group into an empty string, not null. The empty name is then passed along as it
                // is.
                routingGroupName = ElementResolver.ResolveSpecificElementInRunSpace<ElementRunSpace>(token, this.RoutingGroupProperty(), token.ParentRunSpace, false, true)?.HierarchicalName ?? string.Empty;
            }

            string seizeLocationName = string.Empty;
            if (stipulationType is Dorvetec.DorvetecEnums.StipulationType.ResourcePathsAdjust or Dorvetec.DorvetecEnums.StipulationType.ResourceHolds)
            {
                // The seize location follows the same rule: when it does not resolve, an empty
                // name is used.
                seizeLocationName = ElementResolver.ResolveSpecificElementInRunSpace<ElementRunSpace>(token, this.SeizeLocationProperty(), token.ParentRunSpace, false, true)?.HierarchicalName ?? string.Empty;
            }

            // The switch has no default branch. Any other stipulation type registers nothing and
            // falls through to PrimaryExit.
            switch (stipulationType)
            {
                case Dorvetec.DorvetecEnums.StipulationType.EntityHolds:
                    {
                        bool traceFlag = token.TraceFlag;
                        if (traceFlag)
                        {
                            // The trace wording is chosen by the same test that guards the
                            // registration below, so the trace shows whether the dependency was
                            // added or skipped. string.Format prints null names as empty text.
                            string format = string.IsNullOrWhiteSpace(nodeListName) || string.IsNullOrWhiteSpace(entityName) || string.IsNullOrWhiteSpace(entityToFollowName) || priorUsageCount < 1 ? ResourceStrings.StipulateAddingNodeListRoutingDependencySkipped() : ResourceStrings.StipulateAddingNodeListRoutingDependency();
                            string message = string.Format(format, nodeListName, entityName, entityToFollowName, priorUsageCount, routingGroupName);
                            token.traceMethod(token, ScopeKind.Scope0, message);
                        }

                        // A routing dependency needs non-blank node list, entity and
                        // entity-to-follow names, and a prior usage count of at least 1.
                        bool valid = !string.IsNullOrWhiteSpace(nodeListName) && !string.IsNullOrWhiteSpace(entityName) && !string.IsNullOrWhiteSpace(entityToFollowName) && priorUsageCount >= 1;
                        if (valid)
                        {
                            ((ElementRunSpace)token).GetRunContext().AddRoutingDependency(nodeListName, entityName, entityToFollowName, priorUsageCount, routingGroupName);
                        }

                        break;
                    }

                case Dorvetec.DorvetecEnums.StipulationType.EntityPaths:
                    {
                        // The required node name is null when the evaluated selection holds no
                        // element, and the requirement is then skipped.
                        string requiredNodeName = this.requiredNodeProperty.Evaluate(token, token.ParentRunSpace).GetElement()?.MyElementInstance.InstanceName;
                        bool skipped = string.IsNullOrWhiteSpace(nodeListName) || string.IsNullOrWhiteSpace(entityName) || string.IsNullOrWhiteSpace(requiredNodeName);
                        bool traceFlag2 = token.TraceFlag;
                        if (traceFlag2)
                        {
                            string format2 = skipped ? ResourceStrings.StipulateAddingNodeListRequirementSkipped() : ResourceStrings.StipulateAddingNodeListRequirement();
                            // The trace passes the node list name first, but
                            // AddNodeListRequirement takes the entity name first. The two argument
                            // orders differ.
                            string message2 = string.Format(format2, nodeListName, entityName, requiredNodeName, routingGroupName);
                            token.traceMethod(token, ScopeKind.Scope0, message2);
                        }

                        bool valid2 = !skipped;
                        if (valid2)
                        {
                            ((ElementRunSpace)token).GetRunContext().AddNodeListRequirement(entityName, nodeListName, requiredNodeName, routingGroupName);
                        }

                        break;
                    }

                case Dorvetec.DorvetecEnums.StipulationType.ResourceHolds:
                    {
                        string resourceName = null;
                        // The resource may be one element or a list. Either way only its instance
                        // name is kept.
                        ExpressionValue resourceValue = (ExpressionValue)this.resourceOrListProperty.Evaluate(token, token.ParentRunSpace);
                        bool isElementReference = resourceValue.ResultType == ExpressionResultType.ElementReference;
                        if (isElementReference)
                        {
                            resourceName = resourceValue.GetElement().MyElementInstance.InstanceName;
                        }
                        else
                        {
                            // A result that is neither an element reference nor a list reference
                            // leaves resourceName null, so the check below skips the dependency.
                            bool isListReference = resourceValue.ResultType == ExpressionResultType.ListReference;
                            if (isListReference)
                            {
                                ListReference2 resourceList = resourceValue.GetList();
                                resourceName = resourceList.GetInstanceName();
                            }
                        }

                        // This uses the same rule as EntityHolds, but with the resource name in
                        // place of the node list name.
                        bool skipped3 = string.IsNullOrWhiteSpace(resourceName) || string.IsNullOrWhiteSpace(entityName) || string.IsNullOrWhiteSpace(entityToFollowName) || priorUsageCount < 1;
                        bool traceFlag3 = token.TraceFlag;
                        if (traceFlag3)
                        {
                            string format3 = skipped3 ? ResourceStrings.StipulateAddingResourceAllocationDependencySkipped() : ResourceStrings.StipulateAddingResourceAllocationDependency();
                            string message3 = string.Format(format3, resourceName, entityName, entityToFollowName, priorUsageCount, seizeLocationName);
                            token.traceMethod(token, ScopeKind.Scope0, message3);
                        }

                        bool valid3 = !skipped3;
                        if (valid3)
                        {
                            ((ElementRunSpace)token).GetRunContext().AddSeizeDependency(resourceName, entityName, entityToFollowName, priorUsageCount, seizeLocationName);
                        }

                        break;
                    }

                case Dorvetec.DorvetecEnums.StipulationType.ResourcePathsAdjust:
                    {
                        // The resource list is resolved as an object list, matching the
                        // ListType.Object declared for ResourceList.
                        ListReference2 resourceList = ElementResolver.ResolveListInRunSpace(token, this.resourceListProperty, token.ParentRunSpace, ListType.Object);
                        string resourceListName = resourceList.GetInstanceName();
                        // As with RequiredNode, a missing element gives a null name, which causes
                        // the requirement to be skipped.
                        string requiredResourceName = this.requiredResourceProperty.Evaluate(token, token.ParentRunSpace).GetElement()?.MyElementInstance.InstanceName;
                        bool skipped4 = string.IsNullOrWhiteSpace(resourceListName) || string.IsNullOrWhiteSpace(entityName) || string.IsNullOrWhiteSpace(requiredResourceName);
                        bool traceFlag4 = token.TraceFlag;
                        if (traceFlag4)
                        {
                            string format4 = skipped4 ? ResourceStrings.StipulateAddingResourceListRequirementSkipped() : ResourceStrings.StipulateAddingResourceListRequirement();
                            string message4 = string.Format(format4, resourceListName, entityName, requiredResourceName, seizeLocationName);
                            token.traceMethod(token, ScopeKind.Scope0, message4);
                        }

                        bool valid4 = !skipped4;
                        if (valid4)
                        {
                            ((ElementRunSpace)token).GetRunContext().AddResourceListRequirement(entityName, resourceListName, requiredResourceName, seizeLocationName);
                        }

                        break;
                    }
            }

            // The token leaves here for every stipulation type, whether or not anything was
            // registered.
            PrimaryExit.Execute(token, false);
        }
    }
}
