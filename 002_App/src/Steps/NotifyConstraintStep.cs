/*
 * Defines a step that records the start or end of a constraint on an entity in the run context's
 * constraint log. The definition declares five properties: notification type, constraint type
 * expression, constraining element, entity type and entity object. Each step instance looks these
 * up by name in BindToPropertyInstances before Execute uses them. At run time Execute resolves the
 * entity and the constraining element, evaluates the constraint text, and calls BeginConstraint or
 * EndConstraint, raising a runtime warning when that call returns false. GetStaticExitRoutingFor
 * reports Primary2 routing ahead of time when logging is off or the key inputs are blank.
 */
using System;

using Dorvetec.DorvetecEnums;
using Dorvetec.Containers;

using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Storage;
using Tables;

namespace Steps
{
    [StepCategory("Regular")]
    class NotifyConstraintDefinition : Definitions.SingletonStepDefinition<NotifyConstraintDefinition>
    {
        /// <summary>
        /// Passing null as the third base argument gives this step no extra exit beyond its primary
        /// one, which Execute always takes.
        /// </summary>
        public NotifyConstraintDefinition(ServiceContainer p_Factory)
            : base("NotifyConstraint", p_Factory, null)
        {
            this.SetDescription(ResourceStrings.StepDescriptionNotifyConstraint());

            EnumProperty notificationTypeProperty = new EnumProperty("NotificationType", typeof(NotifyConstraintType))
            {
                DisplayName = ResourceStrings.NotifyConstraintNotificationTypeDisplayName(),
                Description = ResourceStrings.NotifyConstraintNotificationTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = NotifyConstraintType.Start.ToString()
            };

            // The default is a quoted literal because the value is an expression; evaluated, it
            // yields the string UserDefined, which suits Execute's direct cast to string.
            ExpressionProperty constraintTypeProperty = new ExpressionProperty("ConstraintType")
            {
                DisplayName = ResourceStrings.NotifyConstraintConstraintTypeDisplayName(),
                Description = ResourceStrings.NotifyConstraintConstraintTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = "\"UserDefined\"",
            };

            // RequiredValue false lets the element be left empty; Execute then resolves nothing
            // and skips logging, and static routing treats a blank value as Primary2.
            ElementReferenceProperty constraintingObjectOrElementProperty = new ElementReferenceProperty("ConstrainingObjectOrElement")
            {
                DisplayName = ResourceStrings.NotifyConstraintConstrainingObjectOrElementDisplayName(),
                Description = ResourceStrings.NotifyConstraintConstrainingObjectOrElementDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = String.Empty,
                RequiredValue = false,
            };

            EnumProperty entityTypeProperty = new EnumProperty("EntityType", typeof(NotifyConstraintEntityType))
            {
                DisplayName = ResourceStrings.NotifyConstraintEntityTypeDisplayName(),
                Description = ResourceStrings.NotifyConstraintEntityTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = NotifyConstraintEntityType.Template.ToString()
            };

            ObjectReferenceProperty entityObjectProperty = new ObjectReferenceProperty("EntityObject")
            {
                DisplayName = ResourceStrings.NotifyConstraintEntityObjectDisplayName(),
                Description = ResourceStrings.NotifyConstraintEntityObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            // The entity object reference takes the entity type enum as its switch, keyed on value
            // 2, so the entity Execute resolves depends on both properties together.
            entityObjectProperty.SwitchProperty = entityTypeProperty;
            entityObjectProperty.SetSwitchValue(2d);

            // These property names are the keys BindToPropertyInstances searches for, so renaming
            // one here without changing the matching Find lambda leaves that field null.
            GetRootPropertyGroup().Add(notificationTypeProperty);
            GetRootPropertyGroup().Add(constraintTypeProperty);
            GetRootPropertyGroup().Add(constraintingObjectOrElementProperty);
            GetRootPropertyGroup().Add(entityTypeProperty);
            GetRootPropertyGroup().Add(entityObjectProperty);
        }

        public override ObjectInstance CreateInstance(string p_Name)
        {
            return new NotifyConstraintStep(p_Name, Context);
        }
    }

    class NotifyConstraintStep : Definitions.SeededDefinitionBase<NotifyConstraintDefinition>
    {
        EnumGridProperty notificationType;
        NumericExpression constraintType;
        ElementPropertyInstance constrainingObjectOrElement;
        EnumGridProperty entityType;
        CollectionArgument entityObject;

        public NotifyConstraintStep(string p_Name, ServiceContainer p_Factory) : base(p_Name, p_Factory)
        {
        }

        /// <summary>
        /// Each field is found by the exact name given in the definition; the as casts yield null
        /// rather than throwing if a property has a different runtime type. The base call runs
        /// after the fields are set.
        /// </summary>
        protected override void BindToPropertyInstances()
        {
            notificationType = propertyGroup.Find(item => item.Name == "NotificationType", FactoryFlag.Flag0) as EnumGridProperty;
            constraintType = propertyGroup.Find(item => item.Name == "ConstraintType", FactoryFlag.Flag0) as NumericExpression;
            constrainingObjectOrElement = propertyGroup.Find(item => item.Name == "ConstrainingObjectOrElement", FactoryFlag.Flag0) as ElementPropertyInstance;
            entityType = propertyGroup.Find(item => item.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObject = propertyGroup.Find(item => item.Name == "EntityObject", FactoryFlag.Flag0) as CollectionArgument;

            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetNotificationType()
        {
            return notificationType;
        }

        public NumericExpression GetConstraintType()
        {
            return constraintType;
        }

        public ElementPropertyInstance GetConstrainingObject()
        {
            return constrainingObjectOrElement;
        }

        public EnumGridProperty GetEntityType()
        {
            return entityType;
        }

        public CollectionArgument GetEntityObject()
        {
            return entityObject;
        }

        /// <summary>
        /// All three inputs must be present: the resolved entity, the resolved constraining element
        /// and a non-empty constraint string. If any is missing, nothing is logged and no warning
        /// is raised, but the primary exit still runs.
        /// </summary>
        public override void Execute(Definitions.TokenRunSpace2 executionContext)
        {
            TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(executionContext, entityType, entityObject, false, false);
            ElementRunSpace cobj = ElementResolver.ResolveSpecificElement<ElementRunSpace>(executionContext, constrainingObjectOrElement, false, false);

            // The evaluated constraint type is cast directly to string, so the expression must
            // produce a string value, such as the quoted default.
            string constraint = (string)constraintType.Evaluate(executionContext, executionContext.ParentRunSpace);

            if (entity != null && cobj != null && !String.IsNullOrEmpty(constraint))
            {
                // Any notification value other than Start is handled as an end notification.
                if ((NotifyConstraintType)notificationType.GetEnumValue(executionContext, executionContext.ParentRunSpace) == NotifyConstraintType.Start)
                {
                    if (executionContext.TraceFlag)
                    {
                        string traceMessage = string.Format(ResourceStrings.NotifyConstraintStepLoggingConstraintStart(), constraint, cobj.HierarchicalName, entity.HierarchicalName);
                        executionContext.traceMethod(executionContext, ScopeKind.Scope0, traceMessage);
                    }

                    // The pending transfer's InstanceId is passed when one exists, otherwise 0;
                    // for example, an entity with no transfer in progress begins its constraint
                    // with id 0. A false return is reported as a warning rather than an error, so
                    // the token still continues to the primary exit.
                    if (!((ElementRunSpace)executionContext).GetRunContext().BeginConstraint(entity, cobj, constraint, executionContext.GetPendingTransfer()?.InstanceId ?? 0))
                    {
                        executionContext.runtimeWarningHandler(executionContext.ParentRunSpace, new RuntimeWarning("Warning_NotifyConstraintStep_UnableToLogConstraintStart"),
                            executionContext, ResourceStrings.WarningNotifyConstraintStepUnableToLogConstraintStartHeading(),
                            string.Format(ResourceStrings.WarningNotifyConstraintStepUnableToLogConstraintStartContent(), constraint, cobj.HierarchicalName, entity.HierarchicalName), null);
                    }
                }
                else
                {
                    if (executionContext.TraceFlag)
                    {
                        string traceMessage = string.Format(ResourceStrings.NotifyConstraintStepLoggingConstraintEnd(), constraint, cobj.HierarchicalName, entity.HierarchicalName);
                        executionContext.traceMethod(executionContext, ScopeKind.Scope0, traceMessage);
                    }

                    // EndConstraint takes no transfer id; a false return is reported the same way
                    // as a failed start, with the constraint, element and entity names in the
                    // message.
                    if (!((ElementRunSpace)executionContext).GetRunContext().EndConstraint(entity, cobj, constraint))
                    {
                        executionContext.runtimeWarningHandler(executionContext.ParentRunSpace, new RuntimeWarning("Warning_NotifyConstraintStep_UnableToLogConstraintEnd"),
                            executionContext, ResourceStrings.WarningNotifyConstraintStepUnableToLogConstraintEndHeading(),
                            string.Format(ResourceStrings.WarningNotifyConstraintStepUnableToLogConstraintEndContent(), constraint, cobj.HierarchicalName, entity.HierarchicalName), null);
                    }
                }
            }

            // Always exit immediately.
            PrimaryExit.Execute(executionContext, false);
        }

        /// <summary>
        /// Returns Primary2 routing when the run context has constraint logging disabled, or when
        /// either the constraint type or the constraining element is blank, since Execute would log
        /// nothing in those cases. Any exception thrown during these checks is swallowed, and the
        /// base routing is returned instead.
        /// </summary>
        protected internal override ModelStep.StaticExitRouting GetStaticExitRoutingFor(ObjectRunSpace runSpace)
        {
            try
            {
                bool notify = ((ElementRunSpace)runSpace).GetRunContext().IsConstraintLogEnabled();

                if (!notify)
                    return ModelStep.StaticExitRouting.Primary2;

                // Nothing is logged when either value is blank.
                if (constraintType.IsBlank(runSpace) || constrainingObjectOrElement.IsBlank(runSpace))
                    return ModelStep.StaticExitRouting.Primary2;
            }
            catch
            {
            }
            return base.GetStaticExitRoutingFor(runSpace);
        }
    }
}
