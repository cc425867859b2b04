namespace AllocationModel
{

    /// <summary>
    /// Holds a committed flag value and a staged value waiting to be committed.
    /// </summary>
    internal class StagedFlags
    {

        private bool? _committed;
        /// <summary>
        /// The value that has been committed
        /// </summary>
        internal bool? Committed
        {
            get { return _committed; }
            private set { _committed = value; }
        }

        private bool? _staged;
        /// <summary>
        /// The value waiting to be committed
        /// </summary>
        internal bool? Staged
        {
            get { return _staged; }
            private set { _staged = value; }
        }

        public StagedFlags(bool? committed, bool? staged)
        {
            this.Committed = committed;
            this.Staged = staged;
        }

        internal void CommitStaged()
        {
            bool? staged = this.Staged;
            // Committing with nothing staged changes nothing, so a confirmed value (or null)
            // survives repeated commits.
            if (staged.HasValue)
            {
                this.Committed = this.Staged;
                // Clearing the pending value after copying it means a second commit without a new
                // stage keeps the same confirmed value.
                staged = null;
                this.Staged = staged;
            }
        }

        /// <summary>
        /// Staging replaces any earlier pending value; only the latest staged value is committed.
        /// </summary>
        internal void StageValue(bool value)
        {
            this.Staged = new bool?(value);
        }
    }
}
