namespace Experimentation
{
    using System;
    using System.Threading;

    /// <summary>
    /// Runs an action once, a fixed delay after the last Trigger: triggers that come while the
    /// delay is running push it back, so a burst of changes causes one refresh. The action runs on
    /// the synchronization context that was current at the last Trigger, or on a pool thread when
    /// there was none.
    /// </summary>
    internal sealed class DelayedAction : IDisposable
    {
        private readonly Action action;
        private readonly TimeSpan delay;
        private readonly object gate = new object();
        private Timer timer;
        private SynchronizationContext context;
        private bool disposed;

        public DelayedAction(Action action, TimeSpan delay)
        {
            this.action = action ?? throw new ArgumentNullException(nameof(action));
            this.delay = delay;
        }

        public void Trigger()
        {
            lock (gate)
            {
                if (disposed)
                    return;
                context = SynchronizationContext.Current;
                if (timer == null)
                    timer = new Timer(OnElapsed, null, delay, Timeout.InfiniteTimeSpan);
                else
                    timer.Change(delay, Timeout.InfiniteTimeSpan);
            }
        }

        private void OnElapsed(object state)
        {
            SynchronizationContext target;
            lock (gate)
            {
                if (disposed)
                    return;
                target = context;
            }
            if (target != null)
                target.Post(_ => action(), null);
            else
                action();
        }

        public void Dispose()
        {
            lock (gate)
            {
                disposed = true;
                timer?.Dispose();
                timer = null;
            }
        }
    }
}
