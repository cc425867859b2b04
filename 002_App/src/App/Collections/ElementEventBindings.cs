using System.Collections.Generic;

namespace App.Collections
{
    /// <summary>
    /// The event bindings of one model element instance, in the order of its definition's events.
    /// </summary>
    internal class ElementEventBindings : List<PeriodicStatistics.EventDefinitionBinding>
    {
        public LogExpressions.ModelElement Source;

        public ElementEventBindings(LogExpressions.ModelElement element)
        {
            Source = element;
            foreach (Recording.EventDefinition evt in ((Hosting.ElementDefinition) element.definition).GetEvents())
                Add(evt.CreateBinding(element));
        }
    }
}
