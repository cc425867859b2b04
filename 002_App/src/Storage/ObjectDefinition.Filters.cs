using System.Collections.Generic;
using AllocationModel;
using Bindings;

namespace Storage
{
    /// <summary>
    /// The small filters and replays of the change-log, deferred-assignment and containment
    /// queries of ObjectDefinition.ChangeLog.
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
            foreach (Nodes.FacilityNode node in FacilityNodes)
            {
                yield return node;
            }
            foreach (Nodes.RouteLink link in RouteLinks)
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

        /// <summary>
        /// Posts a status message of the definition's work (data import and the like) to its
        /// listeners: a closing message (Direction2) through sessionStopped, any other through
        /// sessionStarted, as Experiment2 posts its export messages.
        /// </summary>
        public void SetStatusMessage(string message, Localization.SortDirection category)
        {
            Localization.ImportEventArgs args = new Localization.ImportEventArgs(message, category);
            if (category == Localization.SortDirection.Direction2)
            {
                sessionStopped?.Invoke(this, args);
            }
            else
            {
                sessionStarted?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Whether a file connection of this definition already has the name (ignoring case).
        /// </summary>
        private bool IsFileConnectionNameTaken(string name)
        {
            foreach (Recording.FileConnectionItem connection in GetCollectionHelper())
            {
                if (string.Equals(connection.Name, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Registers an element of this definition under its instance name (RegisterAllNames).
        /// </summary>
        private void RegisterElementName(LogExpressions.ModelElement element)
        {
            RegisterName(element.InstanceName, element);
        }

        /// <summary>
        /// The arguments of one ApplyChangesInternal call: whether it is forced and which changes.
        /// </summary>
        private sealed class FlagApplier
        {
            public bool Enabled;

            public ChangeFlags Value;

            /// <summary>
            /// A derived definition applies the same changes, with the same force.
            /// </summary>
            internal void Apply(ObjectDefinition definition)
            {
                definition.ApplyChangesInternal(Value, Enabled);
            }
        }

        /// <summary>
        /// Marks each interface process DefineObjectClassElements creates with its object class
        /// and its id (the position of its member in the class's interface process enum).
        /// </summary>
        private sealed class ObjectClassInitializer
        {
            public Dorvetec.ObjectClass ObjectClass;

            public int Id;

            public System.Action<Definitions.ProcessElement> Callback;

            internal void Initialize(Definitions.ProcessElement process)
            {
                process.objectClass = ObjectClass;
                process.interfaceProcessIndex = Id;
            }
        }

        /// <summary>
        /// Names a routing group of Owner's definition as seen from Owner: "Owner.Group".
        /// </summary>
        private sealed class InstanceNameFormatter
        {
            public IExportContext2 Owner;

            internal string FormatName(App.Inventory.RoutingGroupElement group)
            {
                return Owner.InstanceName + "." + group.InstanceName;
            }
        }

        /// <summary>
        /// Checks the item for errors and records them in the session's error list.
        /// </summary>
        private void Validate(PropertyGrid2.IGridObject item)
        {
            Coordinator?.ObjectErrors()?.ValidateObject(item);
        }

        /// <summary>
        /// A step of a process this definition takes on: its errors are checked and recorded,
        /// like the process's own.
        /// </summary>
        private void RegisterStep(Tables.ModelStep step)
        {
            Validate(step);
        }

        /// <summary>
        /// A step of a process this definition lets go: its recorded errors are removed.
        /// </summary>
        private void UnregisterStep(Tables.ModelStep step)
        {
            Coordinator?.ObjectErrors()?.RemoveObjectErrors(step);
        }
    }
}
