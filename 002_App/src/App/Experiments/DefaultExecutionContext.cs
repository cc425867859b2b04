/*
 * Builds the untyped execution context: a root one from a calendar context, an element run space
 * and foreign and candidate objects, or a child one from an existing context with a new candidate.
 */
using Expressions2;
using Calendars;
using App.Experiments;
using Bindings;
using LogExpressions;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace App.Experiments
{
    internal class DefaultExecutionContext : ExecutionContextBase
    {
        public DefaultExecutionContext(ExecutionContext context, ElementRunSpace element, ObjectRunSpace foreignObject, ObjectRunSpace candidate) : base(context, candidate, element.ElementDefinition, element)
        {
            SetForeignComponent(foreignObject);
        }

        public DefaultExecutionContext(ExecutionContextBase context, ObjectRunSpace candidate) : base(context, candidate)
        {
        }

        /// <summary>
        /// Returns a child of this same concrete type, built with the second constructor.
        /// </summary>
        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate)
        {
            return new DefaultExecutionContext(context, candidate);
        }
    }
}
