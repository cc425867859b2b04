using System;
using Bindings;
using LogExpressions;
using ModelElements;
using Properties2;
using PropertyGrid;
using Schedules;

namespace Storage
{
    /// <summary>
    /// The walkers that NotifyAllChildren, ForEachTokenInScope, AddAllocationChanged and
    /// NotifyElementChanged hand over the definition's members.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Hands each member that listens for changes of its parent to Handler. Members that do
        /// not listen are skipped.
        /// </summary>
        private sealed class ChangeDispatcher
        {
            public Action<IParentChangeListener> Handler;

            public ChangeHandlers ScopeMode;

            public ObjectDefinition Owner;

            public Action<PropertyInstance> ObjectHandler;

            public Action<StateVariableDefinition> TableHandler;

            internal void DispatchObject(PropertyInstance property)
            {
                IParentChangeListener listener = (object)property as IParentChangeListener;
                if (listener != null)
                {
                    Handler(listener);
                }
            }

            /// <summary>
            /// Each property value of the row goes to ObjectHandler.
            /// </summary>
            internal void DispatchResource(TableRow row)
            {
                if (row == null || ObjectHandler == null)
                {
                    return;
                }
                foreach (PropertyInstance property in row.GetInstances())
                {
                    ObjectHandler(property);
                }
            }

            internal void DispatchTable(StateVariableDefinition state)
            {
                IParentChangeListener listener = (object)state as IParentChangeListener;
                if (listener != null)
                {
                    Handler(listener);
                }
            }

            internal void DispatchElement(PropertyDefinition property)
            {
                IParentChangeListener listener = (object)property as IParentChangeListener;
                if (listener != null)
                {
                    Handler(listener);
                }
            }

            internal void DispatchPlainElement(PropertyBagNode node)
            {
                IParentChangeListener listener = (object)node as IParentChangeListener;
                if (listener != null)
                {
                    Handler(listener);
                }
            }
        }

        /// <summary>
        /// Visits the property row of each instance whose definition's properties pass Filter
        /// (all of them when there is no filter).
        /// </summary>
        private sealed class ConditionalVisitor
        {
            public Action<TableRow> Visit;

            public Func<ContextFlags, bool> Filter;

            internal void VisitIfMatched(ObjectInstance instance)
            {
                if (instance == null || instance.propertyGroup == null)
                {
                    return;
                }
                if (Filter != null && (instance.definition == null || !Filter(instance.definition.GetRootPropertyGroup())))
                {
                    return;
                }
                Visit(instance.propertyGroup);
            }
        }

        /// <summary>
        /// Hands each instance to Visitor as a searchable item.
        /// </summary>
        private sealed class NodeVisitor
        {
            public Action<ISearchableItem> Visitor;

            internal void VisitNode(ObjectInstance instance)
            {
                if (instance != null)
                {
                    Visitor(instance);
                }
            }
        }

        private sealed class ElementChangeNotifier
        {
            public ModelElement Element;

            /// <summary>
            /// The element changed (Scope2, a change to an existing item).
            /// </summary>
            internal void NotifyElementChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectMemberElementChange(Element, ChangeScope.Scope2);
            }
        }

        /// <summary>
        /// Raises the table allocation change for whichever definition it is handed (as
        /// ChangeClosure does for state changes).
        /// </summary>
        private sealed class AllocationClosure
        {
            public Tables.BoundTable Source;

            public int Start;

            public int End;

            internal void ApplyRange(ObjectDefinition definition)
            {
                definition.RaiseResized(Source, Start, End);
            }
        }

        /// <summary>
        /// Raises UnitAllocated, with the same sender and capacities, for whichever definition it
        /// is handed.
        /// </summary>
        private sealed class IndexedRangeApplier
        {
            public GridDataImporter Source;

            public int Start;

            public int End;

            internal void ApplyIndexedRange(ObjectDefinition definition)
            {
                definition.RaiseUnitAllocated(Source, Start, End);
            }
        }

        /// <summary>
        /// A step added to a process of the base: the derived definition raises it in turn.
        /// </summary>
        private sealed class ItemHandlerScope
        {
            public Tables.ModelStep Value;

            internal void ApplyValue(ObjectDefinition definition)
            {
                definition.RaiseItemAdded(Value);
            }
        }

        /// <summary>
        /// A step removed from a process of the base: the derived definition raises it in turn.
        /// </summary>
        private sealed class ItemUpdateScope
        {
            public Tables.ModelStep Value;

            internal void SetValue(ObjectDefinition definition)
            {
                definition.RaiseItemRemoved(Value);
            }
        }
    }
}
