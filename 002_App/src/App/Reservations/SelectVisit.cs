/*
 * Defines a step that picks one visit request from an entity's visit request queue and makes that
 * request's VisitExpression the entity's destination node. SelectVisitStep builds the property
 * schema and the exits, and CreateInstance hands out SelectVisitInstance objects that bind those
 * properties by name. At run time the instance resolves the entity, evaluates SelectionGoal, and
 * filters requests through IsEligibleForSelectVisitSelection. It then keeps either the first match
 * or the best-scoring request. No entity or a successful selection leads to the primary exit; no
 * selectable request leads to the alternate exit.
 */
using AllocationModel;
using Bindings;
using Constraints;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using PropertyGrid;
using Resources2;
using Routing;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using Xml;
using PropertyDefinition = Properties2.PropertyDefinition;

namespace App.Reservations
{
    #region SelectVisitStep

    /// <summary>
    /// Defines the "Select Visit" step and its properties.
    /// </summary>
    [StepCategory("Entity")]
    internal class SelectVisitStep : Definitions.SingletonStepDefinition<SelectVisitStep>
    {
        /// <summary>
        /// Besides the default exit, renamed OK below, the base constructor receives one extra exit
        /// named Failed with its localized description and display name.
        /// </summary>
        public SelectVisitStep(ServiceContainer services)
            : base("SelectVisit", services, ("Failed", ResourceStrings.SelectVisitFailedExitDescription(), ResourceStrings.SelectVisitFailedExitDisplayName()))
        {
            SetDescription(ResourceStrings.StepDescriptionSelectVisit());
            GetExitConnector().Name = "OK";
            GetExitConnector().Description = ResourceStrings.SelectVisitOkExitDescription();
            GetExitConnector().DisplayName = ResourceStrings.SelectVisitOkExitDisplayName();

            EnumProperty entityType = new EnumProperty("EntityType", typeof(SetValueObjectType));
            entityType.DisplayName = ResourceStrings.SelectVisitEntityTypeDisplayName();
            entityType.Description = ResourceStrings.SelectVisitEntityTypeDescription();
            entityType.DefaultString = SetValueObjectType.AssociatedObject.ToString();
            entityType.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;

            ElementReferenceProperty entityObject = new ElementReferenceProperty("EntityObject");
            entityObject.DisplayName = ResourceStrings.SelectVisitEntityObjectDisplayName();
            entityObject.Description = ResourceStrings.SelectVisitEntityObjectDescription();
            entityObject.DefaultString = string.Empty;
            entityObject.RequiredValue = false;
            entityObject.CategoryName = ResourceStrings.CategoryName_AdvancedOptions;
            ((PropertyDefinition)entityObject).SwitchProperty = entityType;
            // Together with the SwitchProperty assignment above, this ties the optional
            // EntityObject to EntityType at switch value 2.
            entityObject.SetSwitchValue(2d);

            EnumProperty selectionGoal = new EnumProperty("SelectionGoal", typeof(TripSelectionGoal));
            selectionGoal.Description = ResourceStrings.SelectVisitSelectionGoalDescription();
            selectionGoal.DisplayName = ResourceStrings.SelectVisitSelectionGoalDisplayName();
            // With SelectRandom as the default, an unconfigured step takes the first eligible
            // request in queue order.
            selectionGoal.DefaultString = TripSelectionGoal.SelectRandom.ToString();
            selectionGoal.CategoryName = ResourceStrings.CategoryName_BasicLogic;

            // The instance later finds each of these properties by the name given here, so
            // renaming one here needs the same change in BindToPropertyInstances.
            GetRootPropertyGroup().Add(entityType);
            GetRootPropertyGroup().Add(entityObject);
            GetRootPropertyGroup().Add(selectionGoal);
        }

        /// <summary>
        /// Each call builds a new instance, passing the step's Context as its service container.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new SelectVisitInstance(name, Context);
        }
    }

    #endregion

    #region SelectVisitInstance

    /// <summary>
    /// Selects a visit request for an entity using a visit selection goal.
    /// </summary>
    internal class SelectVisitInstance : Definitions.SeededDefinitionBase<SelectVisitStep>
    {
        #region Properties

        /// <summary>
        /// Filled by BindToPropertyInstances; each field stays null if the named property is
        /// missing or has another type.
        /// </summary>
        private EnumGridProperty entityType;
        private ElementPropertyInstance entityObject;
        private EnumGridProperty selectionGoal;

        public SelectVisitInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            entityType = propertyGroup.Find(property => property.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            entityObject = propertyGroup.Find(property => property.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            selectionGoal = propertyGroup.Find(property => property.Name == "SelectionGoal", FactoryFlag.Flag0) as EnumGridProperty;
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

        public EnumGridProperty GetSelectionGoal()
        {
            return selectionGoal;
        }

        #endregion

        #region Step Members

        /// <summary>
        /// Below file version 73 (for example 71), EntityType's raw value is set to the Location
        /// name before the base loader runs; from 73 on it is left alone.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() < 73)
            {
                GetEntityType().RawValue = ResourceType.Location.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// Executes the step
        /// </summary>
        /// <param name="token">The token that executes the step.</param>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            TravelingEntity entity = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityType(), GetEntityObject(), false, false);
            // An unresolved entity is not a failure here; the token continues out the primary exit
            // rather than the alternate one.
            if (entity == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }

            // The goal is evaluated against the token's parent run space rather than against the
            // resolved entity.
            TripSelectionGoal goal = (TripSelectionGoal)GetSelectionGoal().GetEnumValue(token, token.ParentRunSpace);

            //trace that the entity is searching the visit request queue
            if (token.TraceFlag)
            {
                string msg = string.Format(ResourceStrings.SelectVisitStepSearchingVisitRequestQueue(), entity.HierarchicalName, entity.GetAllocationQueue().NumberInQueue);
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }

            IVisitRequest bestRequest = null;
            // Positive infinity lets the first finite score win; an infinite score never replaces
            // the current choice.
            double shortestDistance = double.PositiveInfinity;

            //take the first eligible visit if the goal is a random selection
            if (goal == TripSelectionGoal.SelectRandom)
            {
                // SelectRandom takes the first eligible request in queue order; no random draw
                // occurs in this method.
                EntryQueue<IVisitRequest>.EntryEnumerator visits = entity.GetVisitRequestQueue().GetItemQueue().CreateEnumerator();
                try
                {
                    while (visits.MoveNext())
                    {
                        IVisitRequest visit = visits.Current.GetItem();
                        if (visit.IsEligibleForSelectVisitSelection(token, entity))
                        {
                            bestRequest = visit;
                            break;
                        }
                    }
                }
                finally
                {
                    // The finally block disposes the enumerator both after the break and when an
                    // eligibility check throws.
                    visits.Dispose();
                }
            }
            else
            {
                EntryQueue<IVisitRequest>.EntryEnumerator visits = entity.GetVisitRequestQueue().GetItemQueue().CreateEnumerator();
                try
                {
                    while (visits.MoveNext())
                    {
                        IVisitRequest visit = visits.Current.GetItem();
                        if (visit.IsEligibleForSelectVisitSelection(token, entity))
                        {
                            double testDistance;
                            // Origin goals score by the entity's shortest-path distance to the
                            // request's VisitExpression; every other goal scores by
                            // VisitRequestPriority.
                            if (goal == TripSelectionGoal.ClosestLocationToOrigin || goal == TripSelectionGoal.FarthestLocationFromOrigin)
                                testDistance = entity.GetShortestPathDistanceToNode(visit.VisitExpression);
                            else
                                testDistance = visit.VisitRequestPriority;

                            // Negation turns the minimum search into a maximum: priorities 2 and 7
                            // become -2 and -7, so under FarthestLocationFromDestination the
                            // request with priority 7 is chosen.
                            if (goal == TripSelectionGoal.FarthestLocationFromOrigin || goal == TripSelectionGoal.FarthestLocationFromDestination)
                            {
                                // Reverse the sense of the test
                                testDistance = -testDistance;
                            }

                            // Strict less-than keeps the earlier request in queue order when two
                            // scores tie.
                            if (testDistance < shortestDistance)
                            {
                                bestRequest = visit;
                                shortestDistance = testDistance;
                            }
                        }
                    }
                }
                finally
                {
                    visits.Dispose();
                }
            }

            // Reached when the queue is empty or no request passed the eligibility check.
            if (bestRequest == null)
            {
                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.SelectVisitStepFailedToSelectVisit(), entity.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }

                AlternateExit.Execute(token, false);
                return;
            }

            //trace which node is to be visited
            if (token.TraceFlag)
            {
                string msg = string.Format(ResourceStrings.SelectVisitStepAssigningDestinationNode(), entity.HierarchicalName, bestRequest.VisitExpression?.HierarchicalName ?? "Nothing");
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }

            // The chosen request's VisitExpression becomes the destination even when it is null;
            // the trace above prints Nothing for that case.
            entity.DestinationNode = bestRequest.VisitExpression;
            PrimaryExit.Execute(token, false);
        }

        #endregion
    }

    #endregion
}
