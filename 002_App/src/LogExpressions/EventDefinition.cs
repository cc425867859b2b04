using System;
using Bindings;
using PeriodicStatistics;
using Properties2;
using Storage;

namespace LogExpressions
{
    /// <summary>
    /// Value of an event name property: the name of the event, resolved for a run into the
    /// event source of the run space that raises it.
    /// </summary>
    internal class EventDefinition : PropertyInstance
    {
        public EventDefinition(PropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The event name as typed, without surrounding blanks.
        /// </summary>
        public string GetEventName() => StringValue?.Trim() ?? string.Empty;

        /// <summary>
        /// Finds the named event: a plain name in the run space and then its parents, a
        /// qualified name ("Child.Event") by the hierarchical name of its run space. Null when
        /// the name is blank or no run space has that event.
        /// </summary>
        public EventSource ResolveEvent(Calendars.ExecutionContext context, ObjectRunSpace runSpace, int index)
        {
            var name = GetEventName();
            if (name.Length == 0)
                return null;
            for (ElementRunSpace space = runSpace ?? context?.ParentObjectRunSpace; space != null; space = space.ParentRunSpace)
            {
                var events = space.EventRunSpaces;
                if (events == null)
                    continue;
                foreach (var source in events)
                {
                    if (source == null)
                        continue;
                    if (string.Equals(source.Name, name, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(source.GetHierarchicalName(), name, StringComparison.OrdinalIgnoreCase))
                        return source;
                }
            }
            return null;
        }
    }
}
