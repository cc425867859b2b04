using System;
using System.Collections.Generic;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Hands each definition derived from this one (Children) to action, in the order they
        /// were derived. The list is copied first, so an action that derives or drops a
        /// definition does not break the walk. Each action repeats the change on the derived
        /// definition, which in turn passes it on to its own derived definitions.
        /// </summary>
        internal void ForEachDependentModel(Action<ObjectDefinition> action)
        {
            if (Children == null || Children.Count == 0)
            {
                return;
            }
            foreach (ObjectDefinition dependent in new List<ObjectDefinition>(Children))
            {
                action(dependent);
            }
        }

        /// <summary>
        /// Hands each element of this definition (Elements2) to action.
        /// </summary>
        internal void ForEachElement(Action<LogExpressions.ModelElement> action)
        {
            if (Elements2 == null)
            {
                return;
            }
            foreach (LogExpressions.ModelElement element in new List<LogExpressions.ModelElement>(Elements2))
            {
                action(element);
            }
        }
    }
}
