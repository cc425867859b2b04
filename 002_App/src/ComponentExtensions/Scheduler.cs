/*
 * Provides a one-shot inactivity timer. CreateTimer arms a System.Threading.Timer with the
 * timeout, and each Touch pushes the deadline back by the full timeout. When the deadline passes,
 * the action runs on a thread-pool thread and the timer disposes itself. After Dispose, Touch does
 * nothing and a late callback skips the action.
 */
namespace ComponentExtensions
{
    using System;
    using System.Threading;

    internal static class
    Scheduler
    {
        /// <summary>
        ///     A standard timeout. When the timer expires the action runs once; calling Touch restarts the countdown.
        /// </summary>
        public static ITouchable CreateTimer(TimeSpan timeout, Action action)
        {
            return new ResettableTimer(timeout, action);
        }

        private class
        ResettableTimer : ITouchable, IDisposable
        {
            private readonly Action   action;
            private readonly object   syncRoot = new object();
            private readonly TimeSpan timeout;
            private readonly Timer    timer;
            private volatile bool     disposed;

            private volatile bool fired;

            public ResettableTimer(TimeSpan timeout, Action action)
            {
                this.timeout = timeout;
                this.action  = action;
                // The timer is created disarmed and armed afterwards, so this.timer is assigned
                // before any callback can run and dispose it, even with a zero timeout.
                this.timer   = new Timer(this.OnElapsed, null, Timeout.InfiniteTimeSpan,
                                         Timeout.InfiniteTimeSpan);
                // An infinite period makes each arming fire at most once.
                this.timer.Change(this.timeout, Timeout.InfiniteTimeSpan);
            }

            private void OnElapsed(object state)
            {
                // Both flags are checked so that a callback arriving after Dispose, or after the
                // first run, does not invoke the action.
                if (this.disposed == false && this.fired == false)
                {
                    this.fired = true;
                    this.action.Invoke();
                }

                // Disposing after the callback makes the timer single-use, so later Touch calls
                // are ignored.
                this.Dispose();
            }

            public void Touch()
            {
                lock (this.syncRoot)
                {
                    if (this.disposed == false)
                    {
                        // Change restarts the countdown from now; doing it under the lock keeps it
                        // from running on a Timer that Dispose has already released.
                        this.timer.Change(this.timeout, Timeout.InfiniteTimeSpan);
                    }
                }
            }

            public void Dispose()
            {
                lock (this.syncRoot)
                {
                    this.disposed = true;
                    this.timer.Dispose();
                }
            }
        }
    }
}
