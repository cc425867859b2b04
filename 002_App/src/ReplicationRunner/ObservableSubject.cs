using System;
using System.Collections.Generic;

namespace ReplicationRunner
{
    /// <summary>
    /// Passes each value given to OnNext to the observers subscribed at that time. Disposing it
    /// completes every observer; later values and subscriptions are ignored.
    /// </summary>
    internal sealed class ObservableSubject<T> : IObservable<T>, IDisposable
    {
        private readonly object gate = new object();
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();
        private bool isDisposed;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null)
            {
                throw new ArgumentNullException(nameof(observer));
            }
            lock (gate)
            {
                if (isDisposed)
                {
                    // After disposal the subscription holds no observer: disposing it does
                    // nothing, and OnCompleted is never sent.
                    return new Subscription(this, null);
                }
                observers.Add(observer);
            }
            return new Subscription(this, observer);
        }

        public void OnNext(T value)
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (isDisposed)
                {
                    return;
                }
                // Observers are called outside the lock on a snapshot, so they may subscribe or
                // unsubscribe from inside OnNext. One removed mid-loop still gets this value.
                current = observers.ToArray();
            }
            foreach (IObserver<T> observer in current)
            {
                observer.OnNext(value);
            }
        }

        public void Dispose()
        {
            IObserver<T>[] current;
            lock (gate)
            {
                if (isDisposed)
                {
                    return;
                }
                // Only the first Dispose passes this check, so each observer is completed at most
                // once.
                isDisposed = true;
                current = observers.ToArray();
                observers.Clear();
            }
            foreach (IObserver<T> observer in current)
            {
                observer.OnCompleted();
            }
        }

        private void Unsubscribe(IObserver<T> observer)
        {
            lock (gate)
            {
                // Only one entry is removed, so an observer subscribed twice needs two disposals.
                observers.Remove(observer);
            }
        }

        private sealed class Subscription : IDisposable
        {
            private ObservableSubject<T> owner;
            private readonly IObserver<T> observer;

            public Subscription(ObservableSubject<T> owner, IObserver<T> observer)
            {
                this.owner = owner;
                this.observer = observer;
            }

            public void Dispose()
            {
                if (owner != null && observer != null)
                {
                    owner.Unsubscribe(observer);
                }
                // Clearing the owner makes a repeated Dispose do nothing.
                owner = null;
            }
        }
    }
}
