using System.Collections.Generic;
using Bindings;
using Definitions;
using ModelElements;
using Properties2;
using PropertyGrid;
using EventDefinition = Recording.EventDefinition;
using StateCollection = Bindings.StateCollection;

namespace Storage
{
    /// <summary>
    /// The captured changes to a definition's schema (its property definitions, property groups,
    /// states, events and processes). Apply repeats a change on a definition derived from this
    /// one; NotifyParentChange tells one dependent listener. A derived definition sees the
    /// property definitions of its base through its own group, so for them it is only told of the
    /// change; states, events, processes and property groups are held in its own lists, so the
    /// change is made there, and those lists (or the methods called) pass it on to the definitions
    /// derived from it in turn.
    /// </summary>
    internal partial class ObjectDefinition
    {
        private sealed class CollectionAdder
        {
            public int Index;

            public PropertyDefinition Element;

            public Dictionary<TableRow, IStringValueSource> Mapping;

            /// <summary>
            /// The derived definition gets the row values the base kept for the property.
            /// </summary>
            internal void ApplyWithMapping(ObjectDefinition definition)
            {
                definition.NotifyPropertyInserted(definition.GetRootPropertyGroup(), Element, Index, Mapping);
            }

            internal void InsertElement(ObjectDefinition definition)
            {
                definition.NotifyPropertyInserted(definition.GetRootPropertyGroup(), Element, Index, null);
            }
        }

        private sealed class ParentPropertyUpdater
        {
            public PropertyDefinition Property;

            public int Index;

            public Dictionary<TableRow, IStringValueSource> Mapping;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(Property, ChangeScope.Scope0);
            }

            internal void ApplyPropertyChange(ObjectDefinition definition)
            {
                definition.NotifyPropertyRemoved(definition.GetRootPropertyGroup(), Property, Index, Mapping);
            }
        }

        private sealed class PropertyMoveContext
        {
            // Start is the index moved from, Count the index moved to.
            public int Start;

            public int Count;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyPropertyMoved(definition.GetRootPropertyGroup(), Start, Count);
            }
        }

        private sealed class ParentPropertyReplacer
        {
            public int Index;

            public PropertyDefinition OldProperty;

            public PropertyDefinition NewProperty;

            public PropertyDefinition.PropertyChangeKind Link;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(OldProperty, ChangeScope.Scope0);
            }

            internal void ApplyReplace(ObjectDefinition definition)
            {
                definition.NotifyPropertyReplaced(definition.GetRootPropertyGroup(), Index, OldProperty, NewProperty, Link);
            }
        }

        private sealed class ElementRegistrar
        {
            public PropertyDefinition Property;

            // The group the default changed in.
            public ContextFlags ObjectType;

            // The old default.
            public string OldDefault;

            // The new default.
            public string NewDefault;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyPropertyDefaultChanged(ObjectType, Property, OldDefault, NewDefault);
            }
        }

        private sealed class ObjectTypeResolver
        {
            public ContextFlags Source;

            public ObjectDefinition Owner;

            public NumericProperty TransferPoint;

            // The old unit sub-type.
            public int Index;

            // The new unit sub-type.
            public int Count;

            internal void Apply(ObjectDefinition definition)
            {
                definition.NotifyNumericPropertyDefaultUnitSubTypeChanged(TransferPoint, Source, Index, Count);
            }
        }

        private sealed class ObjectTypeChangeContext
        {
            public ObjectReferenceProperty Type;

            public ContextFlags ObjectType;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectPropertyChange(Type, ChangeScope.Scope2);
            }

            internal void NotifyObjectTypeChanged(ObjectDefinition definition)
            {
                definition.NotifyObjectInstanceObjectTypeChanged(Type, ObjectType);
            }
        }

        private sealed class StateAddContext
        {
            public int Index;

            public StateVariableDefinition State;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetStates().InsertState(Index, State);
            }
        }

        private sealed class StateChanger
        {
            public StateVariableDefinition State;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectStateChange(State, ChangeScope.Scope0);
            }

            internal void RemoveState(ObjectDefinition definition)
            {
                StateCollection states = definition.GetStates();
                if (states.Contains(State))
                {
                    states.RemoveState(State);
                }
            }
        }

        private sealed class StateMoveContext
        {
            public int From;

            public int To;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetStates().MoveState(From, To);
            }
        }

        private sealed class StateReplaceContext
        {
            public int Index;

            public StateVariableDefinition OldState;

            public StateVariableDefinition NewState;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectStateChange(OldState, ChangeScope.Scope0);
            }

            internal void ApplyReplace(ObjectDefinition definition)
            {
                definition.GetStates().ReplaceState(Index, NewState);
            }
        }

        private sealed class EventAddContext
        {
            public int Index;

            public EventDefinition Event;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetEvents().InsertItem(Index, Event);
            }
        }

        private sealed class EventRemoveContext
        {
            public EventDefinition Event;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectEventChange(Event, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                int index = definition.GetEvents().IndexOf(Event);
                if (index >= 0)
                {
                    definition.GetEvents().RemoveItem(index);
                }
            }
        }

        private sealed class EventMoveContext
        {
            public int From;

            public int To;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetEvents().MoveItem(From, To);
            }
        }

        private sealed class EventReplaceContext
        {
            public int Index;

            public EventDefinition OldEvent;

            public EventDefinition NewEvent;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectEventChange(OldEvent, ChangeScope.Scope0);
            }

            internal void ApplyReplace(ObjectDefinition definition)
            {
                definition.GetEvents().ReplaceItem(Index, NewEvent);
            }
        }

        /// <summary>
        /// A process of the base takes its slot in the derived definition's process list (the
        /// derived definition uses the base's process until it overrides it).
        /// </summary>
        private sealed class ElementAttacher
        {
            public ProcessElement Element;

            public int Index;

            internal void Apply(ObjectDefinition definition)
            {
                definition.Processes.Insert(Index, Element);
                for (int i = Index; i < definition.Processes.Count; i++)
                {
                    definition.Processes[i].RunSpaceIndex = i;
                }
                definition.OnProcessInserted(Element, Index);
            }
        }

        /// <summary>
        /// The slot of the removed base process is removed from the derived definition, with
        /// whatever process (the base's or an override) the derived definition holds there.
        /// </summary>
        private sealed class ElementDetacher
        {
            public ProcessElement Element;

            public bool Flag;

            internal void Apply(ObjectDefinition definition)
            {
                int index = Element.RunSpaceIndex;
                if (index < 0 || index >= definition.Processes.Count)
                {
                    return;
                }
                ProcessElement removed = definition.Processes[index];
                definition.Processes.RemoveAt(index);
                for (int i = index; i < definition.Processes.Count; i++)
                {
                    definition.Processes[i].RunSpaceIndex = i;
                }
                definition.OnProcessRemoved(removed, Flag);
            }
        }

        private sealed class IndexMover
        {
            public int From;

            public int To;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MoveProcessElement(From, To);
            }
        }

        private sealed class ElementInsertContext
        {
            public PropertyGroup Part;

            public int Index;

            internal void Apply(ObjectDefinition definition)
            {
                definition.InsertPropertyGroup(Part, Index);
            }
        }

        private sealed class ElementRemoveContext
        {
            public PropertyGroup Part;

            internal void Apply(ObjectDefinition definition)
            {
                definition.RemovePropertyGroup(Part);
            }
        }

        private sealed class ElementReplaceContext
        {
            public int Index;

            public PropertyGroup Part;

            internal void Apply(ObjectDefinition definition)
            {
                definition.ReplacePropertyGroup(Index, Part);
            }
        }

        private sealed class ElementMoveContext
        {
            public int From;

            public int To;

            internal void Apply(ObjectDefinition definition)
            {
                definition.MovePropertyGroup(From, To);
            }
        }

        private sealed class StateRemover
        {
            public StateVariableDefinition State;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectStateChange(State, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.RemoveStateVariable(State);
            }
        }

        /// <summary>
        /// Collects one disposable per definition: the factory's result for this definition and,
        /// through Apply, for each definition derived from it.
        /// </summary>
        private sealed class DisposableRegistrar
        {
            public List<System.IDisposable> Disposables;

            public System.Func<ObjectDefinition, System.IDisposable> Factory;

            internal void Apply(ObjectDefinition definition)
            {
                definition.TrackDisposable(Disposables, Factory);
            }
        }

        /// <summary>
        /// Aligns a derived definition's property groups from those of its old base to those of
        /// its new base (the callbacks of SequenceAligner.Align, in the derived list's indexes).
        /// </summary>
        private sealed class PartListEditor
        {
            public ObjectDefinition Owner;

            internal void MovePartTo(int index, PropertyGroup group)
            {
                Owner.InsertPropertyGroup(group, index);
            }

            internal void SwapParts(int fromIndex, int toIndex)
            {
                Owner.MovePropertyGroup(fromIndex, toIndex);
            }

            internal void RemovePartAt(int index)
            {
                Owner.RemovePropertyGroup(Owner.GetRootPropertyGroup().GetCategories()[index]);
            }

            /// <summary>
            /// Called for every position once it is aligned; only a different group is put in.
            /// </summary>
            internal void MovePartFrom(PropertyGroup group, int index)
            {
                if (!ReferenceEquals(Owner.GetRootPropertyGroup().GetCategories()[index], group))
                {
                    Owner.ReplacePropertyGroup(index, group);
                }
            }
        }

        /// <summary>
        /// Aligns what a derived definition (Owner) sees of its base's property definitions from
        /// the old base (Target) to the new base (Source). The derived definition sees them
        /// through its group, so it is told of each insert, move, removal and replacement; the
        /// editor follows the old base's list through the edits to know what stands where.
        /// </summary>
        private sealed class PropertyListEditor
        {
            public ObjectDefinition Owner;

            public ObjectDefinition Source;

            public ObjectDefinition Target;

            private List<PropertyDefinition> current;

            private List<PropertyDefinition> Current()
            {
                if (current == null)
                {
                    current = new List<PropertyDefinition>(Target.GetRootPropertyGroup().GetProperties());
                }
                return current;
            }

            internal void InsertProperty(int index, PropertyDefinition property)
            {
                Current().Insert(index, property);
                Owner.NotifyPropertyInserted(Owner.GetRootPropertyGroup(), property, index, null);
            }

            internal void MoveProperty(int fromIndex, int toIndex)
            {
                List<PropertyDefinition> list = Current();
                PropertyDefinition property = list[fromIndex];
                list.RemoveAt(fromIndex);
                list.Insert(toIndex, property);
                Owner.NotifyPropertyMoved(Owner.GetRootPropertyGroup(), fromIndex, toIndex);
            }

            internal void RemovePropertyAt(int index)
            {
                List<PropertyDefinition> list = Current();
                PropertyDefinition property = list[index];
                list.RemoveAt(index);
                Owner.NotifyPropertyRemoved(Owner.GetRootPropertyGroup(), property, index, null);
            }

            /// <summary>
            /// Called for every position once it is aligned; only a different definition counts
            /// as a replacement.
            /// </summary>
            internal void ReplaceProperty(PropertyDefinition property, int index)
            {
                List<PropertyDefinition> list = Current();
                PropertyDefinition old = list[index];
                if (!ReferenceEquals(old, property))
                {
                    list[index] = property;
                    Owner.NotifyPropertyReplaced(Owner.GetRootPropertyGroup(), index, old, property, new PropertyDefinition.PropertyChangeKind(null));
                }
            }
        }
    }
}
