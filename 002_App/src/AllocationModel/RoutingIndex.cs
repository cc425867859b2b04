namespace AllocationModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Properties2;

    /// <summary>
    /// The RoutingIndex is intended to be the quick look up
    /// to determine a candidate can follow a source in the session routing
    /// context.
    /// </summary>
    /// <remarks>
    /// Our implementation is a modified incidence graph with vertices being
    /// candidates, and routing groups. We relate candidates to routing
    /// groups.
    /// </remarks>
    internal sealed class RoutingIndex
    {
        #region Public Instance Methods and Events
        /// <summary>
        /// Builds the index from the given dependencies.
        /// </summary>
        public RoutingIndex(RoutingDependencyList dependencies)
        {
            this.dependencyList = dependencies;

            foreach (RoutingDependency d in this.dependencyList)
            {
                this.AddEntry(d);
            }
        }

        /// <summary>
        /// Entries missing a node list, candidate or follower are ignored; a blank routing group is
        /// kept and keyed as the general group.
        /// </summary>
        internal void AddEntry(RoutingDependency d, bool intendedDependency = false)
        {
            if (string.IsNullOrWhiteSpace(d.NodeListName) ||
                string.IsNullOrWhiteSpace(d.CandidateEntity) ||
                string.IsNullOrWhiteSpace(d.FollowsEntity))
            {
                return;
            }


            Dictionary<GroupKey, Dictionary<string, List<string>>> deps =
                (intendedDependency ? this.intendedDependencies : this.dependencies);

            GroupKey rg = new GroupKey(d.NodeListName, d.RoutingGroup);
            var candidates = (Dictionary<string, List<string>>)null;
            if (!deps.TryGetValue(rg, out candidates))
            {
                candidates = new Dictionary<string, List<string>>();
                deps[rg] = candidates;
            }
            var followsKey = d.CandidateEntity;
            List<string> follows;
            if (!candidates.TryGetValue(followsKey, out follows))
            {
                follows = new List<string>();
                candidates[followsKey] = follows;
            }
            // The follower name is added once per prior use, so a count of 3 needs three removals
            // in RemoveDependency before the list empties.
            follows.AddRange(Enumerable.Repeat(d.FollowsEntity, d.PriorUsageCount));

            if (intendedDependency)
            {
                HashSet<string> intendedCandidates = null;
                if (!this.intendedCandidates.TryGetValue(rg, out intendedCandidates))
                {
                    intendedCandidates = new HashSet<string>();
                    this.intendedCandidates[rg] = intendedCandidates;
                }
                // The "CandidateEntity" can no longer be used as a "Destination"
                // (i.e., a "Source State")
                intendedCandidates.Remove(followsKey);

                // Checks whether the follower is itself a candidate in this group; if not, it is
                // tracked as having no known route onward.
                if (candidates.ContainsKey(d.FollowsEntity))
                {
                    // We know of a path from CandidateEntity to FollowsEntity
                    intendedCandidates.Remove(d.FollowsEntity);
                }
                else
                {
                    // We do not know of a path from CandidateEntity to FollowsEntity
                    intendedCandidates.Add(d.FollowsEntity);
                }
            }

            Dictionary<string, List<CandidateUsage>> follower;
            List<CandidateUsage> follow;
            if (!this.followers.TryGetValue(rg, out follower))
            {
                follower = new Dictionary<string, List<CandidateUsage>>();
                this.followers[rg] = follower;
            }
            if (!follower.TryGetValue(d.FollowsEntity, out follow))
            {
                follow = new List<CandidateUsage>();
                follower[d.FollowsEntity] = follow;
            }
            // CandidateUsage shares the same follows list instance, so removals made through
            // followers are seen by dependencies and intendedDependencies.
            follow.Add(new CandidateUsage(followsKey, follows));
        }

        /// <summary>
        /// Test if one entity can follow another in
        /// any composition of nodes.
        /// </summary>
        public bool IsExcluded(string followswhat, string nodeList, string routingGroup)
        {
            bool? clear;

            // Intended dependencies take precedence; their group-specific answer is tried before
            // the general group.
            if ((this.intendedDependencies?.Count ?? 0) > 0)
            {
                clear = this.GivesAccess(followswhat, nodeList, routingGroup);
                if (clear.HasValue) { return clear.Value; }
                clear = this.GivesAccess(followswhat, nodeList, null);
                if (clear.HasValue) { return clear.Value; }
            }

            clear = this.AllowsAccessTo(followswhat, nodeList, routingGroup);
            if (clear.HasValue) { return clear.Value; }
            clear = this.AllowsAccessTo(followswhat, nodeList, null);
            // With no entry in either the group or the general table, the entity is reported as
            // excluded (true).
            return !clear.HasValue || clear.Value;
        }

        private bool? GivesAccess(string followswhat, string nodeList, string routingGroup)
        {
            Dictionary<string, List<string>> candidates;
            if (this.intendedDependencies.TryGetValue(new GroupKey(nodeList, routingGroup), out candidates))
            {
                var followed = (List<string>)null;
                if (candidates.TryGetValue(followswhat, out followed))
                {
                    // We've found the target candidate which has a list
                    // of candidates that *can follow* "followswhat"
                    if (followed.Count == 0)
                    {
                        // Target has no dependencies.
                        return true;
                    }
                    else
                    {
                        // The target follows things so we are still
                        // interested in this target.
                        return false;
                    }
                }
                else
                {
                    // The target is missing in context which means
                    // there's no routing available to it.
                    if (candidates.Any(x => x.Value.Count > 0))
                    {
                        // There's at least one candidate that we know
                        // of that is depending on something.
                        var unknowns = (HashSet<string>)null;
                        if (this.intendedCandidates.TryGetValue(new GroupKey(nodeList, routingGroup), out unknowns)
                            && unknowns.Contains(followswhat))
                        {
                            // followswhat is in the set of things that don't
                            // have a route to another thing. Must be in destination
                            // category.
                            return true;
                        }
                        else
                        {
                            // There is some knowledge here, but there's no data to
                            // suggest this candidate is just a destination.
                            return false;
                        }
                    }
                }
            }
            return null;
        }
        private bool? AllowsAccessTo(string followswhat, string nodeList, string routingGroup)
        {
            Dictionary<string, List<string>> candidates;
            // Look for the routing dependency table of this node list
            // and routing group
            if (this.dependencies.TryGetValue(new GroupKey(nodeList, routingGroup), out candidates))
            {
                var followed = (List<string>)null;
                if (candidates.TryGetValue(followswhat, out followed))
                {
                    // We've found the target candidate which has a list
                    // of candidates that *can follow* "followswhat"
                    if (followed.Count == 0)
                    {
                        // Target has no dependencies.
                        return true;
                    }
                    else
                    {
                        // The target follows things so we are still
                        // interested in this target.
                        return false;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the intended dependencies once none of them
        /// has anything left to follow.
        /// </summary>
        private void Decimate()
        {
            if (this.intendedDependencies == null) { return; }
            foreach (var rg in this.intendedDependencies)
            {
                foreach (var c in rg.Value)
                {
                    if (c.Value.Any())
                    {
                        return;
                    }
                }
            }
            this.intendedDependencies.Clear();
        }

        /// <summary>
        /// Consumes one use of followswhat in the named group and, for a non-blank group, also in
        /// the general group; Excluded is returned when either made some candidate's list empty.
        /// </summary>
        public FactoryKind Evaluate(string followswhat, string nodeList, string routingGroup)
        {
            // First check for routing candidates within this routing group
            FactoryKind result = FactoryKind.Kind0;
            var addedRoutingGroup = this.RemoveDependency(followswhat, nodeList, routingGroup);

            // If the routing group was blank then the other check would have
            // done exactly the same check as this
            var addedInGeneral = false;
            // A blank group already maps to the general key, so checking it again would remove a
            // second use.
            if (!string.IsNullOrWhiteSpace(routingGroup))
            {
                // Check for routing candidates that this "could" follow
                addedInGeneral = this.RemoveDependency(followswhat, nodeList, null);
            }

            if (addedRoutingGroup || addedInGeneral)
            {
                return FactoryKind.Kind1;
            }
            return result;
        }

        private bool RemoveDependency(string followswhat, string nodeList, string routingGroup)
        {
            bool candidatesChanged = false;
            Dictionary<string, List<CandidateUsage>> candidates;
            if (this.followers.TryGetValue(new GroupKey(nodeList, routingGroup), out candidates))
            {
                var followed = (List<CandidateUsage>)null;
                if (candidates.TryGetValue(followswhat, out followed))
                {
                    // We've found the candidates that *can follow* "followswhat"
                    foreach (CandidateUsage follower in followed)
                    {
                        var originalCount = follower.followers.Count;
                        follower.followers.Remove(followswhat);
                        // Only the removal that empties a list counts; lists already empty or not
                        // containing followswhat give no change.
                        if (originalCount == 1 && follower.followers.Count == 0)
                        {
                            this.Decimate();
                            candidatesChanged = true;
                        }
                    }
                }
            }
            return candidatesChanged;
        }
        #endregion

        #region Private Instance Fields
        /// <summary>
        /// The dependencies this index was built from.
        /// </summary>
        private readonly RoutingDependencyList dependencyList;

        /// <summary>
        /// This is the graph we'll build for rapid lookups
        /// </summary>
        private readonly Dictionary<GroupKey, Dictionary<string, List<string>>> dependencies = new Dictionary<GroupKey, Dictionary<string, List<string>>>();
        private readonly Dictionary<GroupKey, Dictionary<string, List<string>>> intendedDependencies = new Dictionary<GroupKey, Dictionary<string, List<string>>>();

        private readonly Dictionary<GroupKey, HashSet<string>> intendedCandidates = new Dictionary<GroupKey, HashSet<string>>();

        /// <summary>
        /// These are the collections of followers we'll have to modify
        /// if any candidates change to replicate the graph is the
        /// <see cref="dependencies"/> collection.
        /// </summary>
        private readonly Dictionary<GroupKey, Dictionary<string, List<CandidateUsage>>> followers = new Dictionary<GroupKey, Dictionary<string, List<CandidateUsage>>>();

        private struct GroupKey : IEquatable<GroupKey>
        {
            private readonly string NodeList;
            private readonly string RoutingGroupName;
            public GroupKey(string name, string routingGroup)
            {
                // Null, empty and whitespace names collapse to the empty string so they hash and
                // compare equal.
                this.NodeList = (string.IsNullOrWhiteSpace(name) ? string.Empty : name);
                this.RoutingGroupName = (string.IsNullOrWhiteSpace(routingGroup) ? string.Empty : routingGroup);
            }

            public bool Equals(GroupKey other)
            {
                return this.NodeList == other.NodeList && this.RoutingGroupName == other.RoutingGroupName;
            }
            public override int GetHashCode()
            {
                // XOR makes swapped node list and group names hash the same; Equals still tells
                // them apart.
                return this.NodeList.GetHashCode() ^ this.RoutingGroupName.GetHashCode();
            }
        }

        private readonly struct CandidateUsage
        {
            public readonly List<string> followers;
            public readonly string candidate;

            public CandidateUsage(string candidate, List<string> followers)
            {
                this.candidate = candidate;
                this.followers = followers;
            }
        }

        #endregion
    }
}
