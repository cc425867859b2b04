using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using ComponentExtensions;
using Recording;
using Support;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace App.Collections
{
    /// <summary>
    /// Keeps the event definitions of one model element and applies every insert, move, remove and
    /// replace in the same order to the event bindings of each instance.
    /// </summary>
    internal class EventCollection : IEnumerable<EventDefinition>, GalteZa.IEventDefinitions
    {
        public ElementDefinition Definition;
        private readonly List<EventDefinition> events = new List<EventDefinition>();
        private NestingCounter bulkUpdateCounter;

        public EventCollection(ElementDefinition definition)
        {
            Definition = definition;
        }

        public int Count => events.Count;

        public EventDefinition GetEventAt(int index) => events[index];

        public bool Contains(EventDefinition evt) => events.Contains(evt);

        public int IndexOf(EventDefinition evt) => events.IndexOf(evt);

        public IEnumerator<EventDefinition> GetEnumerator() => events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => events.GetEnumerator();

        GalteZa.IEventDefinition GalteZa.IDorvetecCollection<GalteZa.IEventDefinition>.this[int index] => events[index];

        GalteZa.IEventDefinition GalteZa.INamedDorvetecCollection<GalteZa.IEventDefinition>.this[string name] => Find(name);

        IEnumerator<GalteZa.IEventDefinition> IEnumerable<GalteZa.IEventDefinition>.GetEnumerator() => events.GetEnumerator();

        public void AddEvent(EventDefinition evt)
        {
            InsertItem(events.Count, evt);
        }

        /// <summary>
        /// Inserts the event and a binding for it into every instance at the same position.
        /// </summary>
        public void InsertItem(int index, EventDefinition evt)
        {
            // An existing owner is kept, so events inherited from another collection keep theirs.
            if (evt.Owner == null)
                evt.Owner = this;
            events.Insert(index, evt);
            foreach (Bindings.ObjectInstance instance in Definition.GetInstances())
            {
                var element = (LogExpressions.ModelElement) instance;
                element.Events.Insert(index, evt.CreateBinding(element));
            }

            RenumberEvents();
            Definition.NotifyEventAdded(this, evt, index);
        }

        public void MoveItem(int oldIndex, int newIndex)
        {
            // This check only rejects the call when both indexes are out of range.
            if (oldIndex >= Count && newIndex >= Count)
                throw new ArgumentException("Bad index for move");
            var evt = events[oldIndex];
            events.RemoveAt(oldIndex);
            events.Insert(newIndex, evt);
            foreach (Bindings.ObjectInstance instance in Definition.GetInstances())
            {
                var bindings = ((LogExpressions.ModelElement) instance).Events;
                var binding = bindings[oldIndex];
                bindings.RemoveAt(oldIndex);
                bindings.Insert(newIndex, binding);
            }

            RenumberEvents();
            Definition.NotifyEventMoved(this, evt, oldIndex, newIndex);
        }

        private bool IsBulkUpdating() => bulkUpdateCounter != null && bulkUpdateCounter.IsActive;

        internal IDisposable BeginBulkUpdate()
        {
            if (bulkUpdateCounter == null)
                bulkUpdateCounter = new NestingCounter(null);
            return bulkUpdateCounter.CreateScope();
        }

        public void RemoveEvent(EventDefinition evt)
        {
            // Outside a bulk update, an event still held by its other owner is left alone here.
            if (!IsBulkUpdating() && evt.Owner != this && evt.Owner != null && evt.Owner.Contains(evt))
                return;

            int index = events.IndexOf(evt);
            if (index < 0)
                return;
            events.RemoveAt(index);
            if (evt.Owner == this)
                evt.Owner = null;
            foreach (Bindings.ObjectInstance instance in Definition.GetInstances())
            {
                ((LogExpressions.ModelElement) instance).Events.RemoveAt(index);
            }

            RenumberEvents();
            Definition.NotifyEventRemoved(this, evt);
        }

        public void RemoveItem(int index)
        {
            RemoveEvent(events[index]);
        }

        public void ReplaceItem(int index, EventDefinition evt)
        {
            var previous = events[index];
            if (previous == evt)
                return;

            if (evt.Owner == null)
                evt.Owner = this;
            events[index] = evt;
            evt.Index = index;
            foreach (Bindings.ObjectInstance instance in Definition.GetInstances())
            {
                var element = (LogExpressions.ModelElement) instance;
                element.Events[index] = evt.CreateBinding(element);
            }

            Definition.NotifyEventReplaced(this, index, previous, evt);
        }

        /// <summary>Removes every event, last first.</summary>
        public void Clear()
        {
            for (int index = events.Count - 1; index >= 0; --index)
                RemoveItem(index);
        }

        /// <summary>The first event whose name or alias matches without regard to case, or null.</summary>
        public EventDefinition Find(string name)
        {
            if (name == null)
                return null;
            foreach (var evt in events)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(evt.Name, name) || evt.HasAlias(name))
                    return evt;
            }

            return null;
        }

        /// <summary>
        /// Event bindings of run spaces are found by Index, so it must equal the list position.
        /// </summary>
        internal void RenumberEvents()
        {
            for (int index = 0; index < events.Count; index++)
                events[index].Index = index;
        }

        public string XmlElementName() => "Events";

        /// <summary>
        /// Nothing is written for an empty list; inherited events are left to their owner.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (events.Count <= 0)
                return;

            writer.WriteStartElement(XmlElementName());
            foreach (var evt in events)
            {
                if (evt.IsOwnedBy(Definition))
                    evt.SaveToXml(writer);
            }

            writer.WriteEndElement();
        }

        public bool TryReadXml(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName(), null, eventReader => EventDefinition.CreateFromXml(eventReader, context, Definition) != null);
        }
    }
}
