/*
 * Represents one unit of a runner's capacity, tied to its handle for life. It relays the handle's
 * finished notification as its own Released event.
 */
using System;

namespace ReplicationRunner
{
    internal class ReplicationSlot : IDisposable
    {
        public ReplicationSlot(ExternalNodeHandle runner)
        {
            this.runner = runner;
            // Subscribed for the slot's whole lifetime; Dispose removes it.
            this.runner.AddFinishedHandler(new EventHandler(this.OnRunnerFinished));
        }

        public ExternalNodeHandle Runner
        {
            get
            {
                return this.runner;
            }
        }

        private void OnRunnerFinished(object sender, EventArgs e)
        {
            this.RaiseReleased();
        }

        public event EventHandler Released;

        private void RaiseReleased()
        {
            if (this.Released != null)
            {
                this.Released(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called before the slot is re-queued so the next request starts with no handlers.
        /// </summary>
        public void ClearSubscribers()
        {
            this.Released = null;
        }

        public void Dispose()
        {
            this.runner.RemoveFinishedHandler(new EventHandler(this.OnRunnerFinished));
        }

        private readonly ExternalNodeHandle runner;
    }
}
