namespace Storage
{
    /// <summary>
    /// What happens when the outermost scope of one of the definition's nesting guards ends.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Updates were suspended while BusyGuard was held: the update that was held back runs
        /// now, with the pending refresh.
        /// </summary>
        private void OnBusyGuardExit()
        {
            RefreshState();
        }

        /// <summary>
        /// List notifications come back on (see SuspendListEvents).
        /// </summary>
        private void OnListChangeGuardExit()
        {
            ResumeListEvents();
        }

        /// <summary>
        /// The values cached in the scope (GetOrCreateCached) are dropped, disposing those that
        /// are disposable.
        /// </summary>
        private void OnCacheGuardExit()
        {
            DisposeCache();
        }

        /// <summary>
        /// A bulk change of the definition begins (tables and their rows being read, rows being
        /// imported): the first scope tells the drawings (BulkChangeStarted) so they batch their
        /// updates; nested scopes only count.
        /// </summary>
        public global::Support.NestingCounter.CounterScope BeginBulkChange()
        {
            if (!constraintSettings.IsActive)
            {
                RaiseBulkChangeStarted();
            }
            return constraintSettings.CreateScope();
        }

        /// <summary>
        /// The outermost bulk change scope ended: the drawings catch up (BulkChangeEnded). Root
        /// and derived definitions share this handler.
        /// </summary>
        private void OnBulkChangeExit()
        {
            RaiseBulkChangeEnded();
        }

        // A derived definition ends its scopes the same way as the root definition: its own held
        // update, list notifications and cache.

        private void OnDerivedBusyGuardExit()
        {
            RefreshState();
        }

        private void OnDerivedListChangeGuardExit()
        {
            ResumeListEvents();
        }

        private void OnDerivedCacheGuardExit()
        {
            DisposeCache();
        }

        /// <summary>
        /// Holds a suspension on the definition (and so on its parent facilities) for its
        /// lifetime: ApplyChangesInternal drops every change until it is disposed. Disposing it
        /// twice releases the suspension once.
        /// </summary>
        private sealed class SuppressionScope : System.IDisposable
        {
            private ObjectDefinition owner;

            public SuppressionScope(ObjectDefinition definition)
            {
                owner = definition;
                owner.IncrementSuspension();
            }

            public void Dispose()
            {
                if (owner != null)
                {
                    owner.DecrementSuspension();
                    owner = null;
                }
            }
        }
    }
}
