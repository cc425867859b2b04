/*
 * Works like the default context, but also carries the queue entry that holds the item, typed by
 * TItem.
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
    internal class TypedExecutionContext<TItem> : ExecutionContextBase where TItem : class
    {
        /// <summary>
        /// Only the root constructor sets this. Children built with the second constructor leave it
        /// null, since that constructor takes a base context and copies nothing from it.
        /// </summary>
        public readonly QueueEntry<TItem> ItemSource;

        public TypedExecutionContext(ExecutionContext context, ElementRunSpace element, ObjectRunSpace foreignObject, ObjectRunSpace candidate, QueueEntry<TItem> source) : base(context, candidate, element.ElementDefinition, element)
        {
            SetForeignComponent(foreignObject);
            ItemSource = source;
        }

        public TypedExecutionContext(ExecutionContextBase context, ObjectRunSpace candidate) : base(context, candidate)
        {
        }

        /// <summary>
        /// Keeps the TItem type argument so that child contexts stay typed.
        /// </summary>
        protected override ExecutionContextBase CreateExecutionContextWithCandidate(ExecutionContextBase context, ObjectRunSpace candidate)
        {
            return new TypedExecutionContext<TItem>(context, candidate);
        }
    }
}
