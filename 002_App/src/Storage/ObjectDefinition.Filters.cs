using System.Collections.Generic;
using AllocationModel;
using Bindings;

namespace Storage
{
    /// <summary>
    /// The small filters and replays of the change-log, deferred-assignment and containment
    /// queries of ObjectDefinition.11.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The object instances placed in this definition: its model objects, then its nodes,
        /// then its links.
        /// </summary>
        public IEnumerable<ObjectInstance> GetObjectInstances()
        {
            foreach (IExportContext2 modelObject in ModelObjects)
            {
                yield return modelObject;
            }
            foreach (Nodes.FacilityNode node in Nodes3)
            {
                yield return node;
            }
            foreach (Nodes.RouteLink link in Nodes2)
            {
                yield return link;
            }
        }

        private sealed class ElementMatchContext
        {
            public ObjectDefinition Owner;

            /// <summary>
            /// Whether the instance is one of Owner.
            /// </summary>
            internal bool MatchesState(ObjectInstance instance)
            {
                return instance != null && ReferenceEquals(instance.definition, Owner);
            }
        }

        private sealed class ChildFilterContext
        {
            public int Threshold;

            /// <summary>
            /// Assignments added at a nesting depth past the threshold.
            /// </summary>
            internal bool ExceedsThreshold(StringReplacementChange change)
            {
                return change.GetVersion() > Threshold;
            }
        }

        private sealed class IdFilterContext
        {
            public int Threshold;

            /// <summary>
            /// Change notes written at a revision past the threshold.
            /// </summary>
            internal bool ExceedsSecondaryThreshold(ChangeDescription description)
            {
                return description.GetVersion() > Threshold;
            }
        }

        private sealed class AssignmentContext
        {
            public List<StringReplacementChange> Items;

            /// <summary>
            /// The derived definition gets the same replacements, and passes them on.
            /// </summary>
            internal void LoadItems(ObjectDefinition definition)
            {
                definition.AddAutoCompleteChoices(Items);
            }
        }
    }
}
