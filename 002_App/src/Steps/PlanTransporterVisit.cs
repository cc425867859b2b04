/*
 * Runtime logic of a pickup step: a token resolves a transporter, picks a transfer node and
 * searches that node's ride pickup queue for one request to board. The node is the NodeName value,
 * or else the transporter's CurrentNode. The search runs in up to two passes: first over requests
 * whose owner's RefreshesCostCenter() is this transporter, then over requests where it is null.
 * Each pass either takes the first eligible entry or scores every eligible entry through
 * ChooseBestVisitRequest, sharing bestCandidate and bestMetric. A winner is marked completed, its
 * load time is evaluated, the primary exit completes and a boarding transporter token starts the
 * transfer; failures leave through AlternateExit.
 */
using LogExpressions;
namespace Steps
{
    using System;

    using Dorvetec;
    using Dorvetec.DorvetecEnums;

    using AllocationModel;
    using Bindings;
    using Constraints;
    using DataTable2;
    using Hosting;
    using Localization;
    using Nodes;
    using Properties;
    using Resources2;
    using Routing;
    using Storage;
    using ValueProviders;
    using Xml;

    using static Localization.ResourceStrings;
    using ItemSelectionValue = Definitions.ItemSelectionValue;

    /// <summary>
    /// Instance side of the pickup step; the five fields are filled only by
    /// BindToPropertyInstances, so the getters return null until that has run.
    /// </summary>
    internal class PlanTransporterVisit : Definitions.SeededDefinitionBase<PickupDefinition>
    {
        // Associated with property "TransporterType".
        EnumGridProperty _TransporterType;
        
        // Associated with property "TransporterObject".
        LogExpressions.ElementPropertyInstance _TransporterObject;
        
        // Associated with property "NodeName".
        ItemSelectionValue _NodeName;
        
        // Associated with property "SelectionGoal".
        EnumGridProperty _SelectionGoal;
        
        // Associated with property "LoadTime".
        NumericExpression _LoadTime;
        
        public PlanTransporterVisit(String n, ServiceContainer s) : base(n, s)
        {
        }

        protected override void BindToPropertyInstances()
        {
            // Each lookup matches by property name; the as cast leaves a field null when the
            // instance found is of another type.
            _TransporterType = propertyGroup.Find(p => p.Name == "TransporterType", FactoryFlag.Flag0) as EnumGridProperty;
            _TransporterObject = propertyGroup.Find(p => p.Name == "TransporterObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            _NodeName = propertyGroup.Find(p => p.Name == "NodeName", FactoryFlag.Flag0) as ItemSelectionValue;
            _SelectionGoal = propertyGroup.Find(p => p.Name == "SelectionGoal", FactoryFlag.Flag0) as EnumGridProperty;
            _LoadTime = propertyGroup.Find(p => p.Name == "LoadTime", FactoryFlag.Flag0) as NumericExpression;
            
            // Bind the base class property instances. Do this last so derived class properties have been bound prior.
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetTransporterTypeProperty()
        {
            return _TransporterType;
        }

        public LogExpressions.ElementPropertyInstance GetTransporterObjectProperty()
        {
            return _TransporterObject;
        }

        public ItemSelectionValue GetNodeNameProperty()
        {
            return _NodeName;
        }

        public EnumGridProperty GetSelectionGoalProperty()
        {
            return _SelectionGoal;
        }

        public NumericExpression GetLoadTimeProperty()
        {
            return _LoadTime;
        }

        // Needed to convert an older version of the step.
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext r)
        {
            // Files of version 71 or lower get "Specific" as the TransporterType default; version
            // 72 and above keep the default set elsewhere. This is set before delegating to the
            // base loader.
            if (r.GetFileVersion() < 72) GetTransporterTypeProperty().DefaultValue = ResourceType.Specific.ToString();
            base.LoadOldDefaultValuesForLoadFrom(r);
        }

        // Defines the runtime logic for the step.
        override public void Execute(Definitions.TokenRunSpace2 token)
        {
            // When no transporter resolves, control skips the whole search and leaves by the
            // primary exit (see the else branch), not the alternate one.
            TransporterRunSpace transporter = ElementResolver.ResolveElementFromPropertyValue<TransporterRunSpace>(token, GetTransporterTypeProperty(), GetTransporterObjectProperty(), false, false);
            if (transporter != null)
            {
                // A null result is not an error here; it means the step falls back to where the
                // transporter currently is.
                TransferNode node = ElementResolver.ResolveSpecificElement<TransferNode>(token, GetNodeNameProperty(), false, false);
                if (node == null)
                {
                    // Use the current node of the transporter.
                    if (transporter.CurrentNode != null)
                    {
                        node = transporter.CurrentNode;
                    }
                    else
                    {
                        // With neither a named node nor a current node there is no queue to
                        // search, so the token takes the alternate exit.
                        if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PickupStepPickupFailedUnableToDetermineNodeLocation(), transporter.HierarchicalName));
                        AlternateExit.Execute(token, false);
                        return;
                    }
                }
                // Check whether the transporter is already loaded to its ride capacity.
                if (transporter.ShouldReportStatistics().CapacityResource().Operations() - transporter.GetRunContext() < 1d)
                {
                    // Reached when less than one whole unit of room is left. For example, capacity
                    // 4 with a current value of 3.5 gives 0.5 < 1 and fails, while a current value
                    // of 3 gives exactly 1 and proceeds.
                    if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PickupStepPickupFailedAlreadyLoadedToRideCapacity(), transporter.HierarchicalName, node.HierarchicalName));
                    AlternateExit.Execute(token, false);
                    return;
                }
                // The goal is evaluated on every execution, in the context of the token's parent
                // run space, and then cast to TripSelectionGoal.
                TripSelectionGoal selectionGoal = (TripSelectionGoal)GetSelectionGoalProperty().GetEnumValue(token, token.ParentRunSpace);
                if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PickupStepSearchingRidePickupQueue(), transporter.HierarchicalName, node.GetRidePickupQueue().NumberInQueue, node.HierarchicalName));
                // Now try to find a pickup request.
                TransporterPickupRequest pickupRequest = null, bestCandidate = null;
                // Starts at +infinity so the first eligible metric wins. A metric that is
                // +infinity or NaN is never strictly less, so such a request is never chosen.
                double bestMetric = double.PositiveInfinity;
                // FirstInQueue stops at the first eligible entry in queue order; every other goal
                // scans the whole queue and keeps the lowest metric.
                if (selectionGoal == TripSelectionGoal.FirstInQueue)
                {
                    // Fast path.
                    using (EntryQueue<TransporterPickupRequest>.EntryEnumerator entries = node.GetRidePickupQueue().GetItemQueue().CreateEnumerator())
                    {
                        while (entries.MoveNext())
                        {
                            pickupRequest = entries.Current.GetItem();
                            // Ownership is tested by reference identity first, so thanks to && the
                            // costlier CanAcceptPickup runs only for requests tied to this
                            // transporter.
                            if (object.ReferenceEquals(pickupRequest.GetOwner().RefreshesCostCenter(), transporter) && pickupRequest.CanAcceptPickup(transporter, token, true))
                            {
                                bestCandidate = pickupRequest;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Must seek an optimal pickup request.
                    using (EntryQueue<TransporterPickupRequest>.EntryEnumerator entries = node.GetRidePickupQueue().GetItemQueue().CreateEnumerator())
                    {
                        while (entries.MoveNext())
                        {
                            pickupRequest = entries.Current.GetItem();
                            if (object.ReferenceEquals(pickupRequest.GetOwner().RefreshesCostCenter(), transporter))
                            {
                                // ChooseBestVisitRequest does its own CanAcceptPickup check, so no
                                // eligibility test is needed here.
                                ChooseBestVisitRequest(pickupRequest, transporter, token, selectionGoal, ref bestCandidate, ref bestMetric);
                            }
                        }
                    }
                }
                // The unowned pass runs only when the owned pass found nothing. A request tied to
                // this transporter therefore always beats an unowned one, whatever their metrics.
                if (bestCandidate == null)
                {
                    // Next, look for a pickup request without an owner.
                    if (selectionGoal == TripSelectionGoal.FirstInQueue)
                    {
                        // Fast path.
                        using (EntryQueue<TransporterPickupRequest>.EntryEnumerator entries = node.GetRidePickupQueue().GetItemQueue().CreateEnumerator())
                        {
                            while (entries.MoveNext())
                            {
                                pickupRequest = entries.Current.GetItem();
                                // Mirrors the owned fast path, but only for requests whose owner
                                // has no RefreshesCostCenter() value.
                                if (pickupRequest.GetOwner().RefreshesCostCenter() == null && pickupRequest.CanAcceptPickup(transporter, token, true))
                                {
                                    bestCandidate = pickupRequest;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Must seek an optimal pickup request.
                        using (EntryQueue<TransporterPickupRequest>.EntryEnumerator entries = node.GetRidePickupQueue().GetItemQueue().CreateEnumerator())
                        {
                            while (entries.MoveNext())
                            {
                                pickupRequest = entries.Current.GetItem();
                                if (pickupRequest.GetOwner().RefreshesCostCenter() == null)
                                {
                                    // bestMetric is still +infinity here, because any earlier
                                    // acceptance would also have set bestCandidate.
                                    ChooseBestVisitRequest(pickupRequest, transporter, token, selectionGoal, ref bestCandidate, ref bestMetric);
                                }
                            }
                        }
                    }
                }
                if (bestCandidate == null)
                {
                    // Both passes came up empty, or every scored metric failed the strict
                    // comparison.
                    if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PickupStepPickupFailedNoEligiblePickupRequests(), transporter.HierarchicalName, node.HierarchicalName));
                    AlternateExit.Execute(token, false);
                    return;
                }
                // The rider is the entity that owns the winning request.
                TravelingEntity entity = bestCandidate.GetOwner();
                if (token.TraceFlag) token.traceMethod(token, ScopeKind.Scope0, string.Format(PickupStepPickingUpRider(), transporter.HierarchicalName, entity.HierarchicalName, node.HierarchicalName));
                // Mark the pickup request as completed.
                bestCandidate.NotifyVisitRequestCompleted();
                // Evaluate the load time.
                double loadTime;
                // The load-time expression is evaluated in a pooled run space acquired for the
                // entity and transporter, and the using block releases it right after evaluation.
                using (PooledRunSpace runSpace = ((ElementRunSpace)token).GetRunContext().GetTokenRunSpacePool().Acquire(entity, transporter, token.ParentRunSpace, null))
                {
                    loadTime = (double)GetLoadTimeProperty().Evaluate(runSpace, token.ParentRunSpace);
                }
                if (loadTime < 0d)
                {
                    // The message shows the negative value scaled to display time units, the unit
                    // name plus a trailing space, and the property's display name. Execution then
                    // continues.
                    ErrorReporter.ReportErrorInContext(token, string.Format(ErrorNegativeValueException(), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(loadTime, UnitType.Time).ToString(), string.Concat(((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time), " "), GetLoadTimeProperty().GetDisplayName()));
                }
                // Trace only when loadTime exceeds double.Epsilon, so a zero load time logs no
                // delay. The end time shown is current hours plus load time, e.g. 2.0 + 0.25 =
                // 2.25 hours before scaling to display units.
                if (token.TraceFlag && loadTime > double.Epsilon) token.traceMethod(token, ScopeKind.Scope0, string.Format(PickupStepDelayingForLoadTime(), entity.HierarchicalName, ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(loadTime, UnitType.Time).ToString(), ((ElementRunSpace)token).GetRunContext().GetDisplayUnitName(UnitType.Time), ((ElementRunSpace)token).GetRunContext().ScaleToDisplayUnits(token.GetModelContext().CurrentHours() + loadTime, UnitType.Time).ToString()));
                // The primary exit is completed with the entity's transferred event before the
                // transporter token is rented and the transfer begins.
                PrimaryExit.Complete(token, entity.GetTransferredEvent());
                // Create the transporter token and start the transfer.
                TransporterToken transporterToken = ((ElementRunSpace)token).GetRunContext().GetTokenPool().Rent(TransporterToken.TokenState.Boarding, token, transporter, entity, node, loadTime);
                transporter.BeginStationTransfer(token, transporterToken);
            }
            else
            {
                // No transporter resolved: the step passes through without searching or reporting.
                PrimaryExit.Execute(token, false);
            }
        }

        /// <summary>
        /// Scores one request and replaces bestCandidate only on a strictly lower metric, so ties
        /// keep the earlier queue entry. Requests that fail CanAcceptPickup are ignored without
        /// changing either ref value.
        /// </summary>
        private void ChooseBestVisitRequest(TransporterPickupRequest v, TransporterRunSpace transporter, Definitions.TokenRunSpace2 token, TripSelectionGoal selectionGoal, ref TransporterPickupRequest bestCandidate, ref double bestMetric)
        {
            // Break early if the request cannot be picked up.
            if (!v.CanAcceptPickup(transporter, token, true)) return;
            TravelingEntity entity = v.GetOwner();

            double metric;
            // Distance goals use the shortest path from the transporter to the owner's
            // DestinationNode. An owner with no destination scores 0, which is the best value for
            // SmallestDistance.
            if (selectionGoal == TripSelectionGoal.SmallestDistance || selectionGoal == TripSelectionGoal.LargestDistance)
            {
                // Use the distance from the transporter.
                metric = entity.DestinationNode != null ? transporter.GetShortestPathDistanceToNode(entity.DestinationNode) : 0d;
            }
            else
            {
                // Other goals are based on the priority.
                metric = entity.GetPriority();
            }
            // Largest goals are handled by minimizing the negated metric.
            if (selectionGoal == TripSelectionGoal.LargestDistance || selectionGoal == TripSelectionGoal.LargestPriority)
            {
                // Negating turns "largest wins" into "smallest wins". For example, LargestPriority
                // with priorities 3 and 5 gives -3 and -5; -5 is lower, so priority 5 is chosen.
                metric = -metric;
            }
            // Strict < here keeps the first of equal metrics and rejects NaN.
            if (metric < bestMetric)
            {
                bestCandidate = v;
                bestMetric = metric;
            }
        }
    }
}
