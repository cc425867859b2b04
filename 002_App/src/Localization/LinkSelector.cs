/*
 * Chooses which outgoing network link a traveling entity takes at a transfer node, and lists
 * per-link weights when a node splits an allocation across its links. CreateCriteria reads the
 * facility node's outbound-link properties and passes them to BuildCriteria. BuildCriteria folds
 * the preference, the rule, any specific link and the random stream number into one
 * SelectionCriteria value. SelectLink applies that value to the outgoing links of the node's path
 * node in the entity's current network. Both weight-based rules ask CanUseLink which links count
 * as available. GetSplitAllocations works on the same outgoing-link list but does not use the
 * criteria.
 */
using System;
using System.Collections.Generic;
using Calendars;
using Hosting;
using Nodes;
using Properties;
using Properties2;
using Quantities;
using Routing;
using Scheduling;
using Dorvetec.DorvetecEnums;
using EnumGridProperty = Storage.EnumGridProperty;
using OutboundLinkProperty = Storage.OutboundLinkProperty;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace Localization
{
    internal static class LinkSelector
    {
        /// <summary>
        /// Returns null when the node has no path node in the entity's current network, when that
        /// path node has no outgoing links, when a specific link is not among them, or when the
        /// rule is not one of the three known values.
        /// </summary>
        public static LinkElement2 SelectLink(TravelingEntity entity, TransferNode node, SelectionCriteria criteria)
        {
            ShortestPathNode pathNode = node.FindPathNode(entity.GetCurrentNetwork());
            if (pathNode == null || pathNode.GetOutgoingLinks().Count == 0)
            {
                return null;
            }
            ReadOnlyListView<LinkElement2> links = pathNode.GetOutgoingLinks();
            // A specific preference never falls back to another link: the named link is used only
            // if it leaves this node.
            if (criteria.Preference == SelectionPreference.Specific)
            {
                if (links.Contains(criteria.SpecificLink))
                {
                    return criteria.SpecificLink;
                }
                return null;
            }
            // A single outgoing link is returned as it is, except under the shortest-path rule for
            // a discrete transfer while the travel mode state reads other than 1; that case still
            // goes through FindNextLink below.
            if (links.Count == 1)
            {
                if (criteria.Rule != SelectionRule.ShortestPath || criteria.Reason == SelectionReason.FlowTransfer || entity.GetCurrentTravelModeState().ReadIntegerValue() == 1)
                {
                    return links[0];
                }
            }
            switch (criteria.Rule)
            {
                case SelectionRule.ShortestPath:
                    {
                        // The destination comes from criteria.LinkRule, looked up in the same
                        // network as this node, so LinkRule must be set for this rule;
                        // BuildCriteria switches Any and Available criteria without one to a
                        // weight rule.
                        bool availableOnly = criteria.Preference == SelectionPreference.Available;
                        return pathNode.FindNextLink(criteria.LinkRule.FindPathNode(entity.GetCurrentNetwork()), entity.GetTailLink(), availableOnly, entity);
                    }
                case SelectionRule.RandomByLinkWeight:
                    {
                        // Weights are computed once, with the second argument false; the
                        // largest-weight rule below passes true.
                        double[] weights = new double[links.Count];
                        for (int i = 0; i < links.Count; i++)
                        {
                            weights[i] = links[i].ComputeSelectionWeight(entity, false);
                        }
                        LinkElement2 selected = null;
                        double total = 0d;
                        // cumulative[i] holds the running weight total up to link i, so a draw in
                        // the range (cumulative[i-1], cumulative[i]] picks link i.
                        double[] cumulative = new double[links.Count];
                        // The node must also be an ElementRunSpace; its run context supplies the
                        // random streams for both draws below.
                        var runContext = ((ElementRunSpace)node).GetRunContext();
                        if (criteria.Preference == SelectionPreference.Available)
                        {
                            // First pass: only links that CanUseLink accepts take part, and the
                            // others keep a cumulative value of 0, so they cannot be drawn here.
                            int availableCount = 0;
                            bool[] available = new bool[links.Count];
                            for (int i = 0; i < links.Count; i++)
                            {
                                if (CanUseLink(entity, links[i]))
                                {
                                    available[i] = true;
                                    availableCount++;
                                }
                            }
                            if (availableCount > 0)
                            {
                                for (int i = 0; i < links.Count; i++)
                                {
                                    if (available[i])
                                    {
                                        total += weights[i];
                                        cumulative[i] = total;
                                    }
                                }
                                // If every available link weighs 0, each one gets an equal share
                                // instead: with 4 available links the cumulative totals step by
                                // 0.25 up to 1.
                                if (total == 0d)
                                {
                                    for (int i = 0; i < links.Count; i++)
                                    {
                                        if (available[i])
                                        {
                                            total += 1d / availableCount;
                                            cumulative[i] = total;
                                        }
                                    }
                                }
                                // The draw uses the stream numbered criteria.Rank, which
                                // BuildCriteria filled from the facility's stream property; the
                                // run context's randomness-disabled flag is passed through to
                                // Uniform.
                                double draw = runContext.EventRegistry().GetStream(criteria.Rank).Uniform(0d, total, runContext.RandomnessDisabled());
                                for (int i = 0; i < links.Count; i++)
                                {
                                    // Example: weights 2, 0 and 3 give cumulative totals 2, 2 and
                                    // 5. A draw of 3.1 picks the third link and a draw of exactly
                                    // 2 picks the first, so a zero-weight link is not picked while
                                    // the total is above 0.
                                    if (available[i] && cumulative[i] > 0d && draw <= cumulative[i])
                                    {
                                        selected = links[i];
                                        break;
                                    }
                                }
                            }
                        }
                        // Reached when the preference is not Available, when no link is usable, or
                        // when the first pass picked nothing; the same weighted draw is then made
                        // over all links, usable or not.
                        if (selected == null)
                        {
                            total = 0d;
                            for (int i = 0; i < links.Count; i++)
                            {
                                total += weights[i];
                                cumulative[i] = total;
                            }
                            if (total == 0d)
                            {
                                for (int i = 0; i < links.Count; i++)
                                {
                                    // With all weights 0, each of n links gets 1/n; for example, 4
                                    // links give 0.25, 0.5, 0.75 and 1.
                                    total += 1d / links.Count;
                                    cumulative[i] = total;
                                }
                            }
                            double draw = runContext.EventRegistry().GetStream(criteria.Rank).Uniform(0d, total, runContext.RandomnessDisabled());
                            for (int i = 0; i < links.Count; i++)
                            {
                                if (cumulative[i] > 0d && draw <= cumulative[i])
                                {
                                    selected = links[i];
                                    break;
                                }
                            }
                        }
                        return selected;
                    }
                case SelectionRule.LargestLinkWeight:
                    {
                        double[] weights = new double[links.Count];
                        for (int i = 0; i < links.Count; i++)
                        {
                            // Unlike the random rule, weights here are computed with the second
                            // argument true.
                            weights[i] = links[i].ComputeSelectionWeight(entity, true);
                        }
                        LinkElement2 best = null;
                        double bestWeight = double.NegativeInfinity;
                        for (int i = 0; i < links.Count; i++)
                        {
                            // The strict comparison keeps the earliest link among links with equal
                            // top weights.
                            if (weights[i] > bestWeight)
                            {
                                best = links[i];
                                bestWeight = weights[i];
                            }
                        }
                        // If the overall top link is not usable under an Available preference, the
                        // search is rerun over usable links only; when none is usable, best stays
                        // the overall top link.
                        if (criteria.Preference == SelectionPreference.Available && !CanUseLink(entity, best))
                        {
                            bestWeight = double.NegativeInfinity;
                            for (int i = 0; i < links.Count; i++)
                            {
                                if (CanUseLink(entity, links[i]) && weights[i] > bestWeight)
                                {
                                    best = links[i];
                                    bestWeight = weights[i];
                                }
                            }
                        }
                        return best;
                    }
                // Any other rule value selects nothing.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Decides whether a link counts as available for the weight rules in SelectLink.
        /// </summary>
        public static bool CanUseLink(TravelingEntity entity, LinkElement2 link)
        {
            // The link the entity's tail is on is judged by the entity's own setting unless it
            // turns by exiting and re-entering the link.
            if (ReferenceEquals(entity.GetTailLink(), link) && entity.GetDisplayPath().TurnaroundMethod() != NetworkTurnaroundMethod.ExitAndReenter)
            {
                return entity.CanReverseOnTailLink();
            }
            // Any other link is judged by the link itself, from whether the entity may enter it.
            return link.CanEnter(entity);
        }

        /// <summary>
        /// Precondition: the node's ElementDefinition must be a FacilityNode, because the as-cast
        /// result is used without a null check, and the entity must convert to ExecutionContext.
        /// The facility's outbound-link preference, rule, link name and stream properties are all
        /// passed on to BuildCriteria.
        /// </summary>
        public static SelectionCriteria CreateCriteria(SelectionReason reason, TravelingEntity entity, TransferNode node, TransferNode linkRule)
        {
            FacilityNode facility = node.ElementDefinition as FacilityNode;
            return BuildCriteria(reason, (ExecutionContext)entity, node.ParentRunSpace, facility.GetOutboundLinkPreferenceProperty(), facility.GetOutboundLinkRuleProperty(), facility.GetOutboundLinkNameProperty(), facility.GetOutboundLinkRandomNumberStreamProperty(), linkRule);
        }

        /// <summary>
        /// Evaluates the preference and rule properties in the given context and run space; the
        /// link and stream properties are evaluated only when the resulting preference or rule
        /// needs them.
        /// </summary>
        public static SelectionCriteria BuildCriteria(SelectionReason reason, ExecutionContext context, Storage.ObjectRunSpace runSpace, EnumGridProperty preferenceProperty, EnumGridProperty ruleProperty, OutboundLinkProperty linkProperty, Storage.NumericExpression streamExpression, TransferNode linkRule)
        {
            SelectionPreference preference = SelectionPreference.Any;
            // Preference values other than Available and Specific map to Any.
            LinkSelectionPreference linkPreference = (LinkSelectionPreference)preferenceProperty.GetEnumValue(context, runSpace);
            if (linkPreference == LinkSelectionPreference.Available)
            {
                preference = SelectionPreference.Available;
            }
            else if (linkPreference == LinkSelectionPreference.Specific)
            {
                preference = SelectionPreference.Specific;
            }
            SelectionRule rule = SelectionRule.ShortestPath;
            // Specific skips the rule property and keeps ShortestPath, a rule SelectLink never
            // reaches for Specific because it returns earlier.
            if (preference == SelectionPreference.Any || preference == SelectionPreference.Available)
            {
                LinkSelectionRule linkSelectionRule = (LinkSelectionRule)ruleProperty.GetEnumValue(context, runSpace);
                // Because && binds tighter than ||, this reads as ByLinkWeight, or ShortestPath
                // with no linkRule: without a destination the shortest-path rule falls back to
                // weights. Flow transfers then take the largest weight and discrete transfers a
                // weighted random draw; any other rule value keeps ShortestPath.
                if (linkSelectionRule == LinkSelectionRule.ByLinkWeight || linkSelectionRule == LinkSelectionRule.ShortestPath && linkRule == null)
                {
                    if (reason == SelectionReason.FlowTransfer)
                    {
                        rule = SelectionRule.LargestLinkWeight;
                    }
                    else
                    {
                        rule = SelectionRule.RandomByLinkWeight;
                    }
                }
            }
            LinkElement2 specificLink = preference == SelectionPreference.Specific ? ElementResolver.ResolveSpecificElementInRunSpace<LinkElement2>(context, (PropertyInstance)linkProperty, runSpace, false, false) : null;
            // The stream expression is floored before the int cast, so 2.7 gives 2 and -0.5 gives
            // -1; for the other rules the stream is 0.
            int stream = rule == SelectionRule.RandomByLinkWeight ? (int)Math.Floor((double)streamExpression.Evaluate(context, runSpace)) : 0;
            // A negative stream number is reported as an error on the stream property.
            if (stream < 0)
            {
                ErrorReporter.ReportPropertyError(context, (PropertyInstance)streamExpression, string.Format(ResourceStrings.ErrorNegativeRandomNumberStreamException(), stream.ToString()));
            }
            return new SelectionCriteria(reason, preference, rule, specificLink, stream, linkRule);
        }

        /// <summary>
        /// Lists each outgoing link of the node's path node with the weight used to split a node
        /// allocation, in the order of the outgoing-link list. Returns null when there is no path
        /// node or there are no outgoing links.
        /// </summary>
        public static WeightedLink[] GetSplitAllocations(TravelingEntity entity, TransferNode node, TransferNode destination, NodeSplitAllocationRule rule)
        {
            ShortestPathNode pathNode = node.FindPathNode(entity.GetCurrentNetwork());
            if (pathNode == null || pathNode.GetOutgoingLinks().Count == 0)
            {
                return null;
            }
            List<WeightedLink> allocations = new List<WeightedLink>();
            using (ReadOnlyListView<LinkElement2>.ListViewEnumerator enumerator = pathNode.GetOutgoingLinks().GetListEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    LinkElement2 link = enumerator.CurrentItem;
                    // SplitEvenly computes no weights, so every link gets NaN.
                    double weight = double.NaN;
                    if (rule != NodeSplitAllocationRule.SplitEvenly)
                    {
                        weight = link.ComputeSelectionWeight(entity, true);
                        if (rule == NodeSplitAllocationRule.ProportionalBasedOnLinkWeights || rule == NodeSplitAllocationRule.PreferredOrderBasedOnLinkWeights)
                        {
                            // Under the proportional and preferred-order rules, an infinite weight
                            // is reported against the link's selection weight property unless the
                            // run context allows infinity.
                            if (!((ElementRunSpace)node).GetRunContext().AlwaysAllowInfinityAsLinkSelectionWeightValue() && double.IsInfinity(weight))
                            {
                                ErrorReporter.ReportErrorInContext((ExecutionContext)link, string.Format(ResourceStrings.ErrorLinkInvalidSelectionWeightValue(), weight, (link.ElementDefinition as RouteLink).GetSelectionWeightProperty().GetDisplayName()));
                            }
                        }
                    }
                    allocations.Add(new WeightedLink(link, weight));
                }
            }
            if (allocations.Count > 0)
            {
                return allocations.ToArray();
            }
            return null;
        }

        /// <summary>
        /// Immutable inputs for SelectLink. Rank carries the random stream number from
        /// BuildCriteria, and LinkRule holds the destination node for the shortest-path rule.
        /// </summary>
        public struct SelectionCriteria
        {
            public readonly SelectionReason Reason;
            public readonly SelectionPreference Preference;
            public readonly SelectionRule Rule;
            public readonly LinkElement2 SpecificLink;
            public readonly int Rank;
            public readonly TransferNode LinkRule;

            public SelectionCriteria(SelectionReason reason, SelectionPreference preference, SelectionRule rule, LinkElement2 specificLink, int rank, TransferNode linkRule)
            {
                Reason = reason;
                Preference = preference;
                Rule = rule;
                SpecificLink = specificLink;
                Rank = rank;
                LinkRule = linkRule;
            }

            /// <summary>
            /// A discrete transfer to any link by shortest path, with no specific link, stream 0
            /// and no destination.
            /// </summary>
            public static readonly SelectionCriteria Default = new SelectionCriteria(SelectionReason.DiscreteTransfer, SelectionPreference.Any, SelectionRule.ShortestPath, null, 0, null);
        }

        /// <summary>
        /// Any considers all outgoing links, Available prefers links that CanUseLink accepts, and
        /// Specific accepts only the named link.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum SelectionPreference : int
        {
            Any = 0,
            Available = 1,
            Specific = 2,
        }

        /// <summary>
        /// FlowTransfer takes the single-link shortcut in SelectLink without a path search, and it
        /// maps weight-based rules to LargestLinkWeight in BuildCriteria.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum SelectionReason : int
        {
            DiscreteTransfer = 0,
            FlowTransfer = 1,
        }

        /// <summary>
        /// Set by BuildCriteria; SelectLink returns null for any value outside these three.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public enum SelectionRule : int
        {
            ShortestPath = 0,
            RandomByLinkWeight = 1,
            LargestLinkWeight = 2,
        }
    }
}
