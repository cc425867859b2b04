/*
 * Chooses one rider from a transporter's entry queue and copies that rider's destination node onto
 * the transporter. Execute resolves the transporter from the TransporterType and TransporterObject
 * properties and evaluates SelectionGoal against it. It then walks the queue, filters each rider
 * through IsEligibleRider, and either stops at the first match or keeps the rider with the
 * smallest score. A missing transporter or a chosen rider leaves by the primary exit; an empty or
 * fully ineligible queue leaves by the alternate exit. The property fields are filled by
 * BindToPropertyInstances and stay null until binding has run.
 */
using AllocationModel;
using Constraints;
using Localization;
using LogExpressions;
using Nodes;
using Properties;
using Resources2;
using Routing;
using Dorvetec.DorvetecEnums;
using Storage;
using Xml;

namespace App.Reservations
{
    #region SelectTransporterInstance

    /// <summary>
    /// Selects, among the riders carried by a transporter, the one whose destination node the transporter heads for next.
    /// </summary>
    internal class SelectTransporterInstance : Definitions.SeededDefinitionBase<SelectDropoffStep>
    {
        #region Properties

        /// <summary>
        /// Set by name in BindToPropertyInstances; each `as` cast leaves its field null when no
        /// property of that name and type is found.
        /// </summary>
        private EnumGridProperty transporterType;
        private ElementPropertyInstance transporterObject;
        private EnumGridProperty selectionGoal;

        public SelectTransporterInstance(string name, ServiceContainer services) : base(name, services)
        {
        }

        protected override void BindToPropertyInstances()
        {
            transporterType = propertyGroup.Find(property => property.Name == "TransporterType", FactoryFlag.Flag0) as EnumGridProperty;
            transporterObject = propertyGroup.Find(property => property.Name == "TransporterObject", FactoryFlag.Flag0) as ElementPropertyInstance;
            selectionGoal = propertyGroup.Find(property => property.Name == "SelectionGoal", FactoryFlag.Flag0) as EnumGridProperty;
            base.BindToPropertyInstances();
        }

        public EnumGridProperty GetTransporterType()
        {
            return transporterType;
        }

        public ElementPropertyInstance GetTransporterObject()
        {
            return transporterObject;
        }

        public EnumGridProperty GetSelectionGoal()
        {
            return selectionGoal;
        }

        #endregion

        #region Step Members

        /// <summary>
        /// For a file version below 72 (for example 70), TransporterType's raw value is set to the
        /// Location name before the base method runs; at 72 or above it is left alone.
        /// </summary>
        public override void LoadOldDefaultValuesForLoadFrom(XmlReadContext context)
        {
            if (context.GetFileVersion() < 72)
            {
                GetTransporterType().RawValue = ResourceType.Location.ToString();
            }
            base.LoadOldDefaultValuesForLoadFrom(context);
        }

        /// <summary>
        /// Executes the step
        /// </summary>
        /// <param name="token">The token that executes the step.</param>
        public override void Execute(Definitions.TokenRunSpace2 token)
        {
            TransporterRunSpace transporter = ElementResolver.ResolveElementFromPropertyValue<TransporterRunSpace>(token, GetTransporterType(), GetTransporterObject(), false, false);
            // An unresolved transporter is not treated as a failure: the token goes straight out
            // the primary exit, not the alternate one.
            if (transporter == null)
            {
                PrimaryExit.Execute(token, false);
                return;
            }

            // The goal is evaluated with the resolved transporter as its context, so it can depend
            // on that transporter.
            TripSelectionGoal goal = (TripSelectionGoal)GetSelectionGoal().GetEnumValue(token, transporter);

            //trace that the transporter is searching its ride station contents
            if (token.TraceFlag)
            {
                string msg = string.Format(ResourceStrings.SelectDropoffStepSearchingRideStationContentsQueue(), transporter.HierarchicalName, transporter.ShouldReportStatistics().EntryQueue().NumberInQueue);
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }

            // Starting at positive infinity lets the first finite score win; a rider whose score
            // is itself positive infinity can never be chosen.
            TravelingEntity bestRider = null;
            double shortestDistance = double.PositiveInfinity;

            //take the first eligible rider if the goal is a random selection
            if (goal == TripSelectionGoal.SelectRandom)
            {
                // In SelectRandom mode the rider taken is the first eligible one in queue order;
                // no random draw happens in this method.
                EntryQueue<TravelingEntity>.EntryEnumerator riders = transporter.ShouldReportStatistics().EntryQueue().GetItemQueue().CreateEnumerator();
                try
                {
                    while (riders.MoveNext())
                    {
                        TravelingEntity rider = riders.Current.GetItem();
                        if (IsEligibleRider(transporter, rider, token))
                        {
                            bestRider = rider;
                            break;
                        }
                    }
                }
                finally
                {
                    // Disposing in finally releases the enumerator after the early break and also
                    // when an eligibility check throws.
                    riders.Dispose();
                }
            }
            else
            {
                EntryQueue<TravelingEntity>.EntryEnumerator riders = transporter.ShouldReportStatistics().EntryQueue().GetItemQueue().CreateEnumerator();
                try
                {
                    while (riders.MoveNext())
                    {
                        TravelingEntity rider = riders.Current.GetItem();
                        if (IsEligibleRider(transporter, rider, token))
                        {
                            double testDistance;
                            // Origin goals score by shortest-path distance from the transporter to
                            // the rider's destination, and a missing destination scores 0, so
                            // under ClosestLocationToOrigin such a rider beats any positive
                            // distance. Every other goal scores by rider priority.
                            if (goal == TripSelectionGoal.ClosestLocationToOrigin || goal == TripSelectionGoal.FarthestLocationFromOrigin)
                                testDistance = (rider.DestinationNode != null) ? transporter.GetShortestPathDistanceToNode(rider.DestinationNode) : 0;
                            else
                                testDistance = rider.GetPriority();

                            // Negating turns the minimum search into a maximum search: distances 5
                            // and 8 become -5 and -8, -8 wins, and the farther rider is picked.
                            // Under FarthestLocationFromDestination this negates priority, so the
                            // highest priority wins.
                            if (goal == TripSelectionGoal.FarthestLocationFromOrigin || goal == TripSelectionGoal.FarthestLocationFromDestination)
                            {
                                // Reverse the sense of the test
                                testDistance = -testDistance;
                            }

                            // Strict less-than keeps the earlier rider in queue order when two
                            // scores tie.
                            if (testDistance < shortestDistance)
                            {
                                bestRider = rider;
                                shortestDistance = testDistance;
                            }
                        }
                    }
                }
                finally
                {
                    riders.Dispose();
                }
            }

            // Reached when the queue is empty or no rider passed IsEligibleRider.
            if (bestRider == null)
            {
                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.SelectDropoffStepFailedToSelectDestination(), transporter.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }

                AlternateExit.Execute(token, false);
                return;
            }

            //trace which destination node was assigned
            if (token.TraceFlag)
            {
                string msg = string.Format(ResourceStrings.SelectDropoffStepAssigningDestinationNode(), transporter.HierarchicalName, bestRider.DestinationNode?.HierarchicalName ?? "Nothing", bestRider.HierarchicalName);
                token.traceMethod(token, ScopeKind.Scope0, msg);
            }

            // The copied destination can be null, because riders without a destination are
            // eligible; the trace above prints Nothing in that case.
            transporter.DestinationNode = bestRider.DestinationNode;
            PrimaryExit.Execute(token, false);
        }

        /// <summary>
        /// Rejects a rider when IsReversed is true, or when it has a destination the transporter
        /// cannot reach. A rider that is not reversed and has no destination always passes.
        /// </summary>
        private bool IsEligibleRider(TransporterRunSpace transporter, TravelingEntity rider, Definitions.TokenRunSpace2 token)
        {
            if (rider.IsReversed())
            {
                return false;
            }

            if (rider.DestinationNode != null && !transporter.CanReach(rider.DestinationNode))
            {
                //trace that the transporter cannot travel to the rider's destination node
                if (token.TraceFlag)
                {
                    string msg = string.Format(ResourceStrings.SelectDropoffStepIneligibleSelectDropoffSelectionNoTravelPathToDropoffLocation(), rider.HierarchicalName, transporter.HierarchicalName, transporter.CurrentLocationDescriptionString, rider.DestinationNode.HierarchicalName);
                    token.traceMethod(token, ScopeKind.Scope0, msg);
                }
                return false;
            }

            return true;
        }

        #endregion
    }

    #endregion
}
