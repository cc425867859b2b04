using System;
using System.Collections.Generic;

namespace AllocationModel
{
    /// <summary>
    /// Rules of the form "an entity taking from this list (at this location) must get this item",
    /// looked up by entity, list and location. A blank location is stored as the empty string; a
    /// rule without a location applies at every location that has no rule of its own. Names are
    /// compared without regard to case.
    /// </summary>
    internal class RequirementIndex
    {
        private readonly Dictionary<Tuple<string, string, string>, HashSet<string>> rules = new Dictionary<Tuple<string, string, string>, HashSet<string>>();

        private static string Normalize(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? string.Empty : text.Trim().ToUpperInvariant();
        }

        private static Tuple<string, string, string> Key(string candidateEntity, string listName, string location)
        {
            return Tuple.Create(Normalize(candidateEntity), Normalize(listName), Normalize(location));
        }

        /// <summary>
        /// Adds a rule; rules missing the entity, the list or the required item are ignored.
        /// </summary>
        protected void AddRule(string candidateEntity, string listName, string requiredItem, string location)
        {
            if (string.IsNullOrWhiteSpace(candidateEntity) || string.IsNullOrWhiteSpace(listName) || string.IsNullOrWhiteSpace(requiredItem))
            {
                return;
            }
            var key = Key(candidateEntity, listName, location);
            HashSet<string> items;
            if (!rules.TryGetValue(key, out items))
            {
                items = new HashSet<string>();
                rules[key] = items;
            }
            items.Add(Normalize(requiredItem));
        }

        /// <summary>
        /// True when no rule covers the entity, list and location, or when the item is one the
        /// rules require.
        /// </summary>
        protected bool IsRuleSatisfied(string candidateEntity, string listName, string item, string location)
        {
            HashSet<string> items;
            if (!rules.TryGetValue(Key(candidateEntity, listName, location), out items) && !rules.TryGetValue(Key(candidateEntity, listName, null), out items))
            {
                return true;
            }
            return items.Contains(Normalize(item));
        }

        /// <summary>
        /// The number of distinct entity, list and location combinations with rules.
        /// </summary>
        public int Count => rules.Count;
    }

    /// <summary>
    /// The resource list requirements of a run: which resource an entity must seize from a list.
    /// </summary>
    internal sealed class ResourceListRequirementIndex : RequirementIndex
    {
        public ResourceListRequirementIndex(IEnumerable<ResourceListRequirement> requirements)
        {
            if (requirements != null)
            {
                foreach (ResourceListRequirement requirement in requirements)
                {
                    Add(requirement);
                }
            }
        }

        public void Add(ResourceListRequirement requirement)
        {
            AddRule(requirement.CandidateEntity, requirement.ResourceListName, requirement.RequiredResource, requirement.SeizeLocation);
        }

        public bool IsAllowed(string candidateEntity, string resourceListName, string requiredResource, string seizeLocation)
        {
            return IsRuleSatisfied(candidateEntity, resourceListName, requiredResource, seizeLocation);
        }
    }

    /// <summary>
    /// The node list requirements of a run: which node an entity must be routed to from a list.
    /// </summary>
    internal sealed class NodeListRequirementIndex : RequirementIndex
    {
        public NodeListRequirementIndex(IEnumerable<NodeListRequirement> requirements)
        {
            if (requirements != null)
            {
                foreach (NodeListRequirement requirement in requirements)
                {
                    Add(requirement);
                }
            }
        }

        public void Add(NodeListRequirement requirement)
        {
            AddRule(requirement.CandidateEntity, requirement.NodeListName, requirement.RequiredNode, requirement.RoutingGroup);
        }

        public bool IsAllowed(string candidateEntity, string nodeListName, string requiredNode, string routingGroup)
        {
            return IsRuleSatisfied(candidateEntity, nodeListName, requiredNode, routingGroup);
        }
    }
}
