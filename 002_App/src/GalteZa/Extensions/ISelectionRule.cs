using System.Collections.Generic;

namespace GalteZa.Extensions
{
    /// <summary>
    /// An add-in dynamic selection rule: picks one of the candidates waiting for the object that
    /// makes the selection (a resource, a station, a routing group, an Interrupt step), and is told
    /// which candidates got selected.
    /// </summary>
    public interface ISelectionRule
    {
        /// <summary>
        /// The candidate to select, or null to select none. <paramref name="context"/> is the
        /// selecting object's context; <paramref name="queue"/> the queue the candidates wait in
        /// (null when they wait in none).
        /// </summary>
        IExecutionContext Select(IEnumerable<IExecutionContext> candidates, IExecutionContext context, IQueueState queue);

        /// <summary>
        /// Called when a candidate (the context's foreign object) was selected, by this rule or
        /// another.
        /// </summary>
        void Notify(IExecutionContext context, SelectionRuleNotificationReason reason);
    }
}
