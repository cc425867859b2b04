using Bindings;
using Calendars;
using Expressions2;
using LogExpressions;
using Storage;

namespace ValueProviders
{
    /// <summary>
    /// Execution context whose candidate can differ from the one of its parent context.
    /// </summary>
    internal class CandidateExecutionContext : ExecutionContextBase
    {
        /// <summary>
        /// Constructor for a context that belongs to an element run space.
        /// </summary>
        /// <param name="elementRunSpace">The element run space the context is created for.</param>
        public CandidateExecutionContext(ElementRunSpace elementRunSpace) : base((ExecutionContext)elementRunSpace, elementRunSpace.ParentRunSpace, (ObjectInstance)elementRunSpace.ElementDefinition, (IRuntimeEventHandler)elementRunSpace)
        {
        }

        /// <summary>
        /// Constructor for when a new ExecutionContext is created.  It can have a different candidate from its parent.
        /// </summary>
        /// <param name="parentExecutionContext">Parent context that is used for most aspects of this context except the candidate.</param>
        /// <param name="candidate">The object the new ExecutionContext should be associated with.</param>
        public CandidateExecutionContext(ExecutionContextBase parentExecutionContext, ObjectRunSpace candidate) : base(parentExecutionContext, candidate)
        {
        }

        /// <summary>
        /// Any context derived from this one is also a CandidateExecutionContext. It inherits
        /// everything from its parent except the candidate, so each nested context can be tied to a
        /// different object run space. A base-class context would not keep the candidate separate.
        /// </summary>
        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase parentExecutionContext, ObjectRunSpace candidate)
        {
            return new CandidateExecutionContext(parentExecutionContext, candidate);
        }
    }
}
