/*
 * Defines a PlanVisit step and its runtime instance. The step definition sets the description,
 * names the primary exit "OK", adds a "Failed" alternate exit and registers the EntityType,
 * EntityObject and SelectionGoal properties; CreateInstance then yields an EntityPlanVisit. At run
 * time that instance resolves a traveling entity and scans the global network's shared visit queue
 * for an eligible request. It picks either the first eligible request or the one with the lowest
 * metric, and calls NotifyVisitRequestAccepted on the winner. When no request qualifies, the token
 * takes the alternate exit. When no entity resolves, or after acceptance, it takes the primary
 * exit.
 */
using LogExpressions;
namespace Steps
{
    using System;

    using Dorvetec;
    using Dorvetec.DorvetecEnums;

    using Dorvetec.Containers;

    using AllocationModel;
    using App.Experiments;
    using Definitions;
    using Bindings;
    using Constraints;
    using Hosting;
    using Localization;
    using Nodes;
    using Properties;
    using PropertyGrid;
    using Resources2;
    using Routing;
    using Storage;
    using Xml;

    using static Localization.ResourceStrings;

    /// <summary>
    /// Registers the step under the "Entity" category.
    /// </summary>
    [StepCategory("Entity")]
    internal class PlanVisitStep : Definitions.SingletonStepDefinition<PlanVisitStep>
    {
        /// <summary>
        /// The tuple supplies the alternate exit's name, description and display name, in that
        /// order.
        /// </summary>
        public PlanVisitStep(ServiceContainer esv) : base("PlanVisit", esv, ("Failed", PlanVisitFailedExitDescription(), PlanVisitFailedExitDisplayName()))
        {
            // Set the step description.
            SetDescription(StepDescriptionPlanVisit());

            // Set the name, help and display name of the primary exit.
            GetExitConnector().Name = "OK";
            GetExitConnector().Description = PlanVisitOkExitDescription();
            GetExitConnector().DisplayName = PlanVisitOkExitDisplayName();

            // The properties of the PlanVisit step are as follows.
            EnumProperty ef = new EnumProperty("EntityType", typeof(SetValueObjectType));
            ef.DisplayName = PlanVisitEntityTypeDisplayName();
            ef.Description = PlanVisitEntityTypeDescription();
            // Defaults to the associated object, so EntityObject stays unused unless the type is
            // changed.
            ef.DefaultString = SetValueObjectType.AssociatedObject.ToString();
            ef.CategoryName = CategoryName_AdvancedOptions;
            ElementReferenceProperty cj = new ElementReferenceProperty("EntityObject");
            cj.DisplayName = PlanVisitEntityObjectDisplayName();
            cj.Description = PlanVisitEntityObjectDescription();
            cj.DefaultString = String.Empty;
            cj.RequiredValue = false;
            cj.CategoryName = CategoryName_AdvancedOptions;
            // EntityObject is tied to the EntityType switch with switch value 2.0 and is not
            // required.
            cj.SwitchProperty = ef;
            cj.SetSwitchValue(2.0d);
            EnumProperty ad = new EnumProperty("SelectionGoal", typeof(TripSelectionGoal));
            ad.Description = PlanVisitSelectionGoalDescription();
            ad.DisplayName = PlanVisitSelectionGoalDisplayName();
            // FirstInQueue is the default goal, which takes the fast, non-scoring search path at
            // run time.
            ad.DefaultString = TripSelectionGoal.FirstInQueue.ToString();
            ad.CategoryName = CategoryName_BasicLogic;
            GetRootPropertyGroup().Add(ef);
            GetRootPropertyGroup().Add(cj);
            GetRootPropertyGroup().Add(ad);
        }

        /// <summary>
        /// Each named instance of this step gets its own EntityPlanVisit sharing this definition's
        /// Context.
        /// </summary>
        public override ObjectInstance CreateInstance(string name)
        {
            return new EntityPlanVisit(name, Context);
        }
    }

    /// <summary>
    /// Runtime instance of PlanVisit; the three fields are filled by BindToPropertyInstances and
    /// read through the getters in Execute.
    /// </summary>
    internal class EntityPlanVisit : Definitions.SeededDefinitionBase<PlanVisitStep>
    {
        // Associated with property "EntityType".
        EnumGridProperty _EntityType;

        // Associated with property "EntityObject".
        LogExpressions.ElementPropertyInstance _EntityObject;

        // Associated with property "SelectionGoal".
        EnumGridProperty _SelectionGoal;

        public EntityPlanVisit(String n, ServiceContainer s) : base(n, s)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // Lookup by property name; the as cast leaves a field null if the instance found has a
            // different type.
            _EntityType = propertyGroup.Find(p => p.Name == "EntityType", FactoryFlag.Flag0) as EnumGridProperty;
            _EntityObject = propertyGroup.Find(p => p.Name == "EntityObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            _SelectionGoal = propertyGroup.Find(p => p.Name == "SelectionGoal", FactoryFlag.Flag0) as EnumGridProperty;

            // Bind the base class property instances. Do this last so derived class properties have been bound prior.
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetEntityTypeProperty()
        {
            return _EntityType;
        }

        public LogExpressions.ElementPropertyInstance GetEntityObjectProperty()
        {
            return _EntityObject;
        }

        public EnumGridProperty GetSelectionGoalProperty()
        {
            return _SelectionGoal;
        }

        // Needed to convert an older version of the step.
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext r)
        {
            // For file version 72 or lower the EntityType default becomes the string of
            // ResourceType.Specific before the base loader runs; newer files keep the definition's
            // default.
            if (r.GetFileVersion() < 73) GetEntityTypeProperty().DefaultValue = ResourceType.Specific.ToString();
            base.LoadOldDefaultValuesForLoadFrom(r);
        }

        // Defines the runtime logic for the step.
        override public void Execute(Definitions.TokenRunSpace2 token)
        {
            // A null entity skips the search entirely and falls through to the primary exit below.
            TravelingEntity entityObject = ElementResolver.ResolveElementFromPropertyValue<TravelingEntity>(token, GetEntityTypeProperty(), GetEntityObjectProperty(), false, false);
            if (entityObject != null)
            {
                // The queue belongs to the run's site objects (the model-level network), not to
                // the entity, so every entity planning sees the same requests.
                QueueState<IVisitRequest> visitRequests = ((ObjectRunSpace)((LogExpressions.ElementRunSpace)token).GetRunContext().SiteObjectsRunSpace()).GetGlobalNetwork().VisitQueue;

                // Evaluated per execution in the parent run space, so the goal can differ between
                // tokens.
                TripSelectionGoal selectionGoal = (TripSelectionGoal)GetSelectionGoalProperty().GetEnumValue(token, token.ParentRunSpace);
                // The trace reports the entity, the run space of its current facility and the
                // queue length.
                if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PlanVisitStepSearchingGlobalVisitRequestQueue(), entityObject.HierarchicalName, entityObject.CurrentFacilityRunSpace.HierarchicalName, visitRequests.NumberInQueue));

                // Search the visit request queue for the best eligible request.
                IVisitRequest iDesired = null, iBest = null;
                // Starts at +infinity, so any finite metric from an eligible request replaces it.
                double bestMetric = double.PositiveInfinity;
                if (selectionGoal == TripSelectionGoal.FirstInQueue)
                {
                    // Fast path.
                    using (EntryQueue<IVisitRequest>.EntryEnumerator entries = visitRequests.GetItemQueue().CreateEnumerator())
                    {
                        while (entries.MoveNext())
                        {
                            QueueEntry<IVisitRequest> entry = entries.Current;
                            iDesired = entry.GetItem();
                            // ColumnValue.Empty is passed as the extra selection argument. The
                            // first request that reports eligibility ends the scan.
                            if (iDesired.IsEligibleForPlanVisitSelection(token, entityObject, ColumnValue.Empty))
                            {
                                iBest = iDesired;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Must seek an optimal visit request.
                    using (EntryQueue<IVisitRequest>.EntryEnumerator entries = visitRequests.GetItemQueue().CreateEnumerator())
                    {
                        while (entries.MoveNext())
                        {
                            QueueEntry<IVisitRequest> entry = entries.Current;
                            iDesired = entry.GetItem();
                            if (iDesired.IsEligibleForPlanVisitSelection(token, entityObject, ColumnValue.Empty))
                            {
                                double metric;
                                // Distance goals measure the shortest path from the entity to the
                                // request's VisitExpression; other goals use VisitRequestPriority.
                                if (selectionGoal == TripSelectionGoal.SmallestDistance || selectionGoal == TripSelectionGoal.LargestDistance)
                                {
                                    // Use the distance from the entity.
                                    metric = entityObject.GetShortestPathDistanceToNode(iDesired.VisitExpression);
                                }
                                else
                                {
                                    // Other goals are based on the priority.
                                    metric = iDesired.VisitRequestPriority;
                                }
                                // Largest goals are handled by minimizing the negated metric.
                                if (selectionGoal == TripSelectionGoal.LargestDistance || selectionGoal == TripSelectionGoal.LargestPriority)
                                {
                                    // Negation lets the single "lower wins" test serve the largest
                                    // goals as well: priorities 2 and 7 become -2 and -7, and 7
                                    // wins.
                                    metric = -metric;
                                }
                                // Strict comparison keeps the earliest of tied requests and never
                                // accepts a NaN metric.
                                if (metric < bestMetric)
                                {
                                    iBest = iDesired;
                                    bestMetric = metric;
                                }
                            }
                        }
                    }
                }

                // Also reached for an empty queue, since iBest starts as null.
                if (iBest == null)
                {
                    if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PlanVisitStepFailedToPlanVisit(), entityObject.HierarchicalName));
                    AlternateExit.Execute(token, false);
                    return;
                }

                // Now we have the best candidate, stop searching. Call acceptance method for this requested visit.
                iBest.NotifyVisitRequestAccepted(token, entityObject);
            }
            // Shared exit for two cases: a visit was accepted, or no entity resolved.
            PrimaryExit.Execute(token, false);
        }
    }
}
