namespace Experimentation
{
    using System;
    using System.Threading;

    /// <summary>
    /// Runs an action once, a fixed delay after the last Trigger: triggers that come while the
    /// delay is running push it back, so a burst of changes causes one refresh. The action runs on
    /// the synchronization context that was current at the last Trigger, or on a pool thread when
    /// there was none. Defer holds the action back while a scope is open.
    /// </summary>
    internal sealed class DelayedAction : IDisposable
    {
        private readonly Action action;
        private readonly TimeSpan delay;
        private readonly object gate = new object();
        private Timer timer;
        private SynchronizationContext context;
        private bool disposed;
        private int deferrals;
        private bool pendingWhileDeferred;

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

        /// <summary>
        /// Holds the action back until the returned scope is disposed; scopes nest. A trigger that
        /// came in meanwhile runs the action once, a delay after the last scope closes.
        /// </summary>
        public IDisposable Defer()
        {
            lock (gate)
            {
                deferrals++;
            }
            return new DeferScope(this);
        }

        private void EndDefer()
        {
            bool triggerNow;
            lock (gate)
            {
                deferrals--;
                triggerNow = deferrals == 0 && pendingWhileDeferred;
                if (triggerNow)
                    pendingWhileDeferred = false;
            }
            if (triggerNow)
                Trigger();
        }

        private void OnElapsed(object state)
        {
            SynchronizationContext target;
            lock (gate)
            {
                if (disposed)
                    return;
                if (deferrals > 0)
                {
                    pendingWhileDeferred = true;
                    return;
                }
                target = context;
            }
            if (target != null)
                target.Post(_ => action(), null);
            else
                action();
        }

        private sealed class DeferScope : IDisposable
        {
            private DelayedAction owner;

            public DeferScope(DelayedAction owner)
            {
                this.owner = owner;
            }

            public void Dispose()
            {
                // Only the first Dispose of a scope ends it.
                DelayedAction ending = owner;
                owner = null;
                ending?.EndDefer();
            }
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
