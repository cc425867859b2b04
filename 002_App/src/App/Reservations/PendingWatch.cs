/*
 * Keeps one waiting token together with a numeric condition, and removes the token's pending entry
 * from its run context once the token reports completion. Start stores the token and condition and
 * subscribes the handler; IsConditionMet tests the condition; Release unsubscribes and clears
 * every field. The next link lets PendingWatchPool chain idle instances into a free list, so each
 * use runs Start first and Release last.
 */
namespace App.Reservations
{
    using System;

    internal class PendingWatch
    {
        // Unique fields stored for each waiter - reused with pooling
        private global::Definitions.TokenRunSpace2 token;
        private global::Storage.NumericExpression condition;

        // Constant for each instance - delegate created once when "item" is created
        private readonly EventHandler<global::ReplicationRunner.RunSpaceEventArgs> handler;

        // Pooling-related fields
        private PendingWatch next;

        public PendingWatch()
        {
            // We can reuse this delegate with this instance as long as it is in a pool
            this.handler = this.OnTokenEvent;
        }

        internal void Start(global::Definitions.TokenRunSpace2 token, global::Storage.NumericExpression condition)
        {
            // The token is stored before subscribing, because the handler and the later calls read
            // it back through GetUnit.
            this.SetUnit(token);
            this.condition = condition;
            this.GetUnit().SubscribeCompleted(this.handler);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public global::Definitions.TokenRunSpace2 GetUnit()
        {
            return this.token;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetUnit(global::Definitions.TokenRunSpace2 value)
        {
            this.token = value;
        }

        public bool IsConditionMet()
        {
            // Only a result above zero counts as met; for example 0.5 is met, while 0 or any
            // negative value is not.
            return this.condition.Evaluate(this.GetUnit(), this.GetUnit().ParentRunSpace) > 0;
        }

        private void OnTokenEvent(object sender, global::ReplicationRunner.RunSpaceEventArgs e)
        {
            ((LogExpressions.ElementRunSpace)this.GetUnit()).GetRunContext().RemovePendingWatch(this.GetUnit());
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal PendingWatch GetNext()
        {
            return this.next;
        }

        [System.Runtime.CompilerServices.SpecialName]
        internal void SetNext(PendingWatch next)
        {
            this.next = next;
        }

        internal void Release()
        {
            this.GetUnit().UnsubscribeCompleted(this.handler);
            this.SetUnit(null);
            this.condition = null;
            this.SetNext(null);
        }
    }
}
