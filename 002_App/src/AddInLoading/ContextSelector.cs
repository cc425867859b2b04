using System;
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;
using ModelElements;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace AddInLoading
{
    /// <summary>
    /// A dynamic selection rule (an add-in <see cref="ISelectionRule"/> chosen in a selection rule
    /// property) bound to the context that owns it: a resource choosing whom to allocate to, a
    /// station choosing the next entity to admit, a routing group choosing the next route request,
    /// an Interrupt step choosing processes. <see cref="Empty"/> holds no rule and no context; a
    /// selector whose property names no rule still carries its context (waiting lists are keyed by
    /// it), and callers fall back to queue order when <see cref="Rule"/> is null.
    /// </summary>
    internal sealed class ContextSelector
    {
        /// <summary>The selector with no rule and no context.</summary>
        public static readonly ContextSelector Empty = new ContextSelector(null, null);

        private readonly ExecutionContext context;
        private readonly ISelectionRule rule;
        private IExecutionContext selectionContext;
        private IQueueState selectionQueue;

        private ContextSelector(ExecutionContext context, ISelectionRule rule)
        {
            this.context = context;
            this.rule = rule;
        }

        /// <summary>
        /// Binds the rule chosen in <paramref name="ruleProperty"/> to <paramref name="context"/>.
        /// A null property or one naming no rule gives a selector without a rule.
        /// </summary>
        public static ContextSelector Create(ExecutionContext context, Properties.SequenceRule ruleProperty)
        {
            return new ContextSelector(context, ruleProperty?.CreateSelectionRule());
        }

        /// <summary>The add-in rule, or null when none is chosen.</summary>
        public ISelectionRule Rule()
        {
            return rule;
        }

        /// <summary>The context the selector was created in.</summary>
        public ExecutionContext Context()
        {
            return context;
        }

        /// <summary>
        /// The object whose properties the rule's expressions read: the context object of the
        /// creating run space (the object itself for an object, the containing object for an
        /// element, the object running the process for a token).
        /// </summary>
        public ObjectRunSpace ContextObject()
        {
            if (context == null)
                return null;
            return context.ContextElementRunSpace as ObjectRunSpace ?? context.ParentObjectRunSpace ?? context.AssociatedObjectRunSpace;
        }

        /// <summary>
        /// Primes the rule for a selection made by <paramref name="owner"/> (the object making the
        /// selection) in <paramref name="selectionContext"/>; <paramref name="queue"/> is the queue
        /// the candidates wait in, or null when they wait in none.
        /// </summary>
        public void BeginSelection(ExecutionContext selectionContext, ElementRunSpace owner, EntityKind queue)
        {
            this.selectionContext = CreateRuleContext(selectionContext ?? context, owner, null);
            selectionQueue = queue;
        }

        /// <summary>
        /// The candidate the rule picks, or null when it picks none (or there is no rule).
        /// <see cref="BeginSelection"/> should have been called first; without it the rule runs
        /// in the selector's own context.
        /// </summary>
        public IExecutionContext Select(IEnumerable<IExecutionContext> candidates)
        {
            if (rule == null || candidates == null)
                return null;
            if (selectionContext == null)
                selectionContext = CreateRuleContext(context, null, null);
            return rule.Select(candidates, selectionContext, selectionQueue);
        }

        /// <summary>
        /// Tells the rule that <paramref name="entity"/> was chosen by <paramref name="owner"/>
        /// (see <paramref name="reason"/>), so rules that keep state can update it.
        /// </summary>
        public void Notify(ExecutionContext notifyContext, ElementRunSpace owner, ObjectRunSpace entity, SelectionRuleNotificationReason reason)
        {
            if (rule == null)
                return;
            IExecutionContext candidateContext = CreateRuleContext(notifyContext ?? context, owner, entity);
            if (candidateContext != null)
                rule.Notify(candidateContext, reason);
        }

        /// <summary>
        /// Orders the last picks of two selectors (lower wins): rules that can rank their picks
        /// implement <see cref="IComparable"/>; otherwise, or when either has no rule, they tie.
        /// </summary>
        public int Compare(ContextSelector other)
        {
            if (rule == null || other == null || other.rule == null)
                return 0;
            IComparable comparable = rule as IComparable;
            return comparable != null ? comparable.CompareTo(other.rule) : 0;
        }

        /// <summary>
        /// The add-in side context: evaluated for the selector's context object, from the element
        /// of <paramref name="owner"/> (the creating run space's element when null), with
        /// <paramref name="candidate"/> as the foreign object (the candidate being told about).
        /// </summary>
        private IExecutionContext CreateRuleContext(ExecutionContext evaluationContext, ElementRunSpace owner, ObjectRunSpace candidate)
        {
            if (evaluationContext == null)
                return null;
            ElementRunSpace element = owner ?? evaluationContext as ElementRunSpace ?? evaluationContext.ContextElementRunSpace;
            if (element == null)
                return null;
            return new App.Experiments.DefaultExecutionContext(evaluationContext, element, candidate, ContextObject() ?? evaluationContext.AssociatedObjectRunSpace);
        }
    }
}
