/*
 * Exposes the events bound to one element run space as a read-only GalteZa.IEvents collection.
 * Name lookup, index lookup and enumeration all read the run space's ElementDefinition.Events list
 * and turn each EventDefinitionBinding into the event for this run space through
 * GetElementForRunSpace. The only state held here is the run space reference, so every access
 * reads the definition's list as it is at that moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Collections 
{
    class EventCollection2 : GalteZa.IEvents
    {
        LogExpressions.ElementRunSpace runSpace;
        public EventCollection2(LogExpressions.ElementRunSpace runSpace)
        {
            this.runSpace = runSpace;
        }
        /// <summary>
        /// Looks up an event by name. Null and empty names throw. Otherwise the bindings are
        /// scanned in definition order, and the first one whose definition name IsSameIgnoreCaseAlt
        /// accepts is resolved for this run space, so with duplicate names the earlier binding
        /// wins. A name with no match returns null rather than throwing.
        /// </summary>
        public GalteZa.IEvent this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(global::Xml.NameValidator.EmptyNameMessage, "name");
                }

                foreach (PeriodicStatistics.EventDefinitionBinding eventBinding in this.runSpace.ElementDefinition.Events)
                {
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(eventBinding.Definition.Name, name))
                    {
                        return eventBinding.GetElementForRunSpace(this.runSpace);
                    }
                }
                return null;
            }
        }
        public int Count
        {
            get
            {
                return this.runSpace.ElementDefinition.Events.Count;
            }
        }
        /// <summary>
        /// Resolves the binding at position i of the definition's list, from 0 to Count minus 1,
        /// for this run space.
        /// </summary>
        public GalteZa.IEvent this[int i]
        {
            get
            {
                PeriodicStatistics.EventDefinitionBinding eventBinding = this.runSpace.ElementDefinition.Events[i];
                return eventBinding.GetElementForRunSpace(this.runSpace);
            }
        }
        public IEnumerator<GalteZa.IEvent> GetEnumerator()
        {
            return new EventEnumerator(this.runSpace);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new EventEnumerator(this.runSpace);
        }

        /// <summary>
        /// Walks the definition's event list with its own list enumerator, created in the
        /// constructor, and resolves a binding only when Current is read. MoveNext, Reset and
        /// Dispose pass straight through to that inner enumerator.
        /// </summary>
        private class EventEnumerator : IEnumerator<GalteZa.IEvent>, IDisposable, System.Collections.IEnumerator
        {
            LogExpressions.ElementRunSpace runSpace;
            IEnumerator<PeriodicStatistics.EventDefinitionBinding> eventEnumerator;
            internal EventEnumerator(LogExpressions.ElementRunSpace runSpace)
            {
                this.runSpace = runSpace;
                this.eventEnumerator = this.runSpace.ElementDefinition.Events.GetEnumerator();
            }
            public GalteZa.IEvent Current
            {
                get
                {
                    PeriodicStatistics.EventDefinitionBinding eventBinding = this.eventEnumerator.Current;
                    return eventBinding.GetElementForRunSpace(this.runSpace);
                }
            }
            public void Dispose()
            {
                this.eventEnumerator.Dispose();
            }
            object IEnumerator.Current
            {
                get
                {
                    PeriodicStatistics.EventDefinitionBinding eventBinding = this.eventEnumerator.Current;
                    return eventBinding.GetElementForRunSpace(this.runSpace);
                }
            }
            public bool MoveNext()
            {
                return this.eventEnumerator.MoveNext();
            }
            public void Reset()
            {
                this.eventEnumerator.Reset();
            }
        }
    }
}
