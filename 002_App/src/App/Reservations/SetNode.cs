/*
 * Defines a step that sets a traveling entity's destination node through a pooled routing handler.
 * SetNodeStep declares the entity to act on and a destination mode with three alternative inputs
 * keyed to it: node name, ID number and match condition. It also declares an optional repeating
 * list of route constraint logic and an auto-clear flag. SetNodeInstance binds these by name,
 * remaps legacy property names when loading, and summarizes itself from the active destination
 * input. At run time it hands the entity and a constraint manager built from the constraint list
 * to a RoutingHandler that attempts the selection. Only a missing entity or a successful selection
 * sends the token out the primary exit.
 */
using AllocationModel;
using App.Inventory;
using Bindings;
using ComponentExtensions;
using Constraints;
using Localization;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties;
using Properties2;
using Resources2;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;
using Xml;
using ItemSelectionValue = Definitions.ItemSelectionValue;
using NodePropertyDefinition = Definitions.NodePropertyDefinition;

namespace App.Reservations
{
    #region SetNodeStep

    /// <summary>
    /// Defines the "Set Node" step and its properties.
    /// </summary>
    [StepCategory("Common Steps")]
    internal class SetNodeStep : Definitions.SingletonStepDefinition<SetNodeStep>
    {
        public SetNodeStep(ServiceContainer services)
            : base("SetNode", services, null)
        {
            SetDescription(ResourceStrings.StepDescriptionSetNode());

            // EntityType defaults to AssociatedObject and sits with the advanced options.
            EnumProperty entityType = new EnumProperty("EntityType", typeof(SetValueObjectType))
            {
                DisplayName = ResourceStrings.SetNodeEntityTypeDisplayName(),
                Description = ResourceStrings.SetNodeEntityTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = SetValueObjectType.AssociatedObject.ToString()
            };

            ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject")
            {
                DisplayName = ResourceStrings.SetNodeEntityObjectDisplayName(),
                Description = ResourceStrings.SetNodeEntityObjectDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            ((PropertyDefinition)entityObject).SwitchProperty = entityType;
            // Together with the SwitchProperty assignment above, this ties the optional
            // EntityObject to EntityType at switch value 2.
            entityObject.SetSwitchValue(2d);

            // DestinationType defaults to Name and is the switch property shared by the three
            // destination inputs defined below.
            EnumProperty destinationType = new EnumProperty("DestinationType", typeof(DestinationModes))
            {
                DisplayName = ResourceStrings.SetNodeDestinationTypeDisplayName(),
                Description = ResourceStrings.SetNodeDestinationTypeDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = DestinationModes.Name.ToString()
            };

            NodePropertyDefinition nodeName = new NodePropertyDefinition("NodeName")
            {
                DisplayName = ResourceStrings.SetNodeNodeNameDisplayName(),
                Description = ResourceStrings.SetNodeNodeNameDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                NullString = NodeObject.NoDestination,
                DefaultString = NodeObject.NoDestination
            };
            ((PropertyDefinition)nodeName).SwitchProperty = destinationType;
            // NodeName, NodeIDNumber and MatchCondition all use DestinationType as their switch
            // property, at switch values 0, 3 and 2 respectively. None of the three is required.
            nodeName.SetSwitchValue(0d);
            nodeName.RequiredValue = false;

            ExpressionProperty nodeIdNumber = new ExpressionProperty("NodeIDNumber")
            {
                DisplayName = ResourceStrings.SetNodeNodeIDNumberDisplayName(),
                Description = ResourceStrings.SetNodeNodeIDNumberDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty
            };
            ((PropertyDefinition)nodeIdNumber).SwitchProperty = destinationType;
            ((PropertyDefinition)nodeIdNumber).SetSwitchValue(3d);
            nodeIdNumber.RequiredValue = false;

            ExpressionProperty matchCondition = new ExpressionProperty("MatchCondition")
            {
                DisplayName = ResourceStrings.SetNodeMatchConditionDisplayName(),
                Description = ResourceStrings.SetNodeMatchConditionDescription(),
                CategoryName = ResourceStrings.CategoryName_BasicLogic,
                DefaultString = string.Empty
            };
            ((PropertyDefinition)matchCondition).SwitchProperty = destinationType;
            ((PropertyDefinition)matchCondition).SetSwitchValue(2d);
            matchCondition.RequiredValue = false;
            // Among the properties defined here, only MatchCondition sets SupportForeignStates.
            matchCondition.SupportForeignStates = true;

            EnumProperty autoClearVisit = new EnumProperty("AutoClearIfVisitDifferentNode", typeof(BooleanType))
            {
                DisplayName = ResourceStrings.SetNodeAutoClearIfVisitDifferentNodeDisplayName(),
                Description = ResourceStrings.SetNodeAutoClearIfVisitDifferentNodeDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                DefaultString = "False"
            };

            // A repeating group whose single column, ConstraintLogicName, references
            // ConstraintLogicElement items; at run time the whole group is passed to
            // ConstraintManager.CreateConstraintManager.
            RepeatingPropertyDefinition routeConstraintLogic = new RepeatingPropertyDefinition("RouteConstraintLogic", this)
            {
                DisplayName = ResourceStrings.SetNodeRouteConstraintLogicDisplayName(),
                Description = ResourceStrings.SetNodeRouteConstraintLogicDescription(),
                CategoryName = ResourceStrings.CategoryName_AdvancedOptions,
                RequiredValue = false
            };

            ElementReferenceProperty constraintLogicName = new ElementReferenceProperty("ConstraintLogicName", typeof(ConstraintLogicElement))
            {
                DisplayName = ResourceStrings.SetNodeConstraintLogicNameDisplayName(),
                Description = ResourceStrings.SetNodeConstraintLogicNameDescription(),
                CategoryName = ResourceStrings.CategoryName_ConstraintLogic,
                DefaultString = string.Empty,
                RequiredValue = false
            };
            routeConstraintLogic.Definitions.Add(constraintLogicName);

            // AutoClearIfVisitDifferentNode is added last, after the constraint list.
            // SetNodeInstance looks up each property by the name given here, so the names must
            // match in both places.
            GetRootPropertyGroup().Add(entityType);
            GetRootPropertyGroup().Add(entityObject);
            GetRootPropertyGroup().Add(destinationType);
            GetRootPropertyGroup().Add(nodeName);
            GetRootPropertyGroup().Add(nodeIdNumber);
            GetRootPropertyGroup().Add(matchCondition);
            GetRootPropertyGroup().Add(routeConstraintLogic);
            GetRootPropertyGroup().Add(autoClearVisit);
        }

        public override ObjectInstance CreateInstance(string name)
        {
            return new SetNodeInstance(name, Context);
        }
    }

    #endregion

    #region SetNodeInstance

    /// <summary>
    /// Sets the destination node of an entity.
    /// </summary>
    internal class SetNodeInstance : Definitions.SeededDefinitionBase<SetNodeStep>
    {
        #region Properties

        /// <summary>
        /// Each field is set by name in BindToPropertyInstances and stays null if the lookup fails
        /// or the property has another type.
        /// </summary>
        private EnumGridProperty entityType;
        private ElementPropertyInstance entityObject;
        private EnumGridProperty destinationType;
        private ItemSelectionValue nodeName;
        private NumericExpression nodeIdNumber;
        private NumericExpression matchCondition;
        private RepeatGroup routeConstraintLogic;
        private EnumGridProperty autoClearVisit;

        public SetNodeInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            entityType = propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObject = propertyGroup.Find(property => property.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            destinationType = propertyGroup.Find(property => property.Name == "DestinationType", FactoryFlag.Flag0) as EnumGridProperty;
            nodeName = propertyGroup.Find(property => property.Name == "NodeName", FactoryFlag.Flag0) as ItemSelectionValue;
            nodeIdNumber = propertyGroup.Find(property => property.Name == "NodeIDNumber", FactoryFlag.Flag0) as NumericExpression;
            matchCondition = propertyGroup.Find(property => property.Name == "MatchCondition", FactoryFlag.Flag0) as NumericExpression;
            routeConstraintLogic = propertyGroup.Find(property => property.Name == "RouteConstraintLogic", FactoryFlag.Flag0) as RepeatGroup;
            autoClearVisit = propertyGroup.Find(property => property.Name == "AutoClearIfVisitDifferentNode", FactoryFlag.Flag0) as EnumGridProperty;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetEntityType()
        {
            return entityType;
        }

        public ElementPropertyInstance GetEntityObject()
        {
            return entityObject;
        }

        public EnumGridProperty GetDestinationType()
        {
            return destinationType;
        }

        public ItemSelectionValue GetNodeName()
        {
            return nodeName;
        }

        public NumericExpression GetNodeIdNumber()
        {
            return nodeIdNumber;
        }

        public NumericExpression GetMatchCondition()
        {
            return matchCondition;
        }

        public RepeatGroup GetRouteConstraintLogic()
        {
            return routeConstraintLogic;
        }

        public EnumGridProperty GetAutoClearIfVisitDifferentNode()
        {
            return autoClearVisit;
        }

        #endregion

        #region Step Members

        /// <summary>
        /// Compares DestinationType's raw text ignoring case: Name shows the raw node name,
        /// IDNumber shows the raw ID expression, and any other mode falls back to the base summary.
        /// </summary>
        public override string GetSummary()
        {
            if (StringExtensions.IsSameIgnoreCase(GetDestinationType().RawValue, DestinationModes.Name.ToString()))
            {
                return GetNodeName().RawValue;
            }
            if (StringExtensions.IsSameIgnoreCase(GetDestinationType().RawValue, DestinationModes.IDNumber.ToString()))
            {
                return GetNodeIdNumber().RawValue;
            }

            return base.GetSummary();
        }

        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityType(), GetEntityObject(), false, false);
            // A missing entity is not a failure: the token leaves by the primary exit without
            // touching routing.
            if (entity == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }

            // The handler comes from the run context's pool. It receives this step, the token, the
            // entity, and a constraint manager built from the RouteConstraintLogic group.
            RoutingHandler handler = ((ElementRunSpace)token).GetRunContext().GetRoutingHandlerPool().Acquire(this, token, entity, ConstraintManager.CreateConstraintManager(token, entity, GetRouteConstraintLogic(), null));
            // On success the handler is disposed before the primary exit runs.
            if (handler.TrySelectDestination())
            {
                handler.Dispose();
                PrimaryExit.Execute(token, false);
                return;
            }

            // When TrySelectDestination returns false, the token takes no exit in this method and
            // the handler is not disposed here. Instead, the handler's RouteSource, if present,
            // updates all its constraints.
            handler.RouteSource?.UpdateAllConstraints();
        }

        /// <summary>
        /// Maps names saved by older file versions onto current properties, each rule applying only
        /// below its version. Expression below 55 becomes NodeIDNumber, ObjectType below 78 becomes
        /// EntityType, and SearchExpression below 236 becomes MatchCondition. In a version 100
        /// file, SearchExpression maps to MatchCondition, while Expression goes to the base lookup.
        /// </summary>
        public override PropertyInstance GetPropertyForLoad(string propertyName, XmlReadContext context)
        {
            if (context.GetFileVersion() < 55 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "Expression"))
            {
                return GetNodeIdNumber();
            }
            if (context.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "ObjectType"))
            {
                return GetEntityType();
            }
            if (context.GetFileVersion() < 236 && StringExtensions.IsSameIgnoreCaseAlt(propertyName, "SearchExpression"))
            {
                return GetMatchCondition();
            }

            return base.GetPropertyForLoad(propertyName, context);
        }

        #endregion
    }

    #endregion
}
