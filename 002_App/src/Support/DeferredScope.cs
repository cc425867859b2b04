/*
 * Returns a disposable that changes nothing when it is created; on Dispose it passes the stored
 * value to the setter for the target, then runs the optional callback with the target.
 */
using System;

namespace Support
{
  internal static class DeferredScope
  {
    public static IDisposable Defer<T, P>(T target, P value, Action<T, P> setter, Action<T>? disposedAction = null)
    {
      return (IDisposable) new DeferredScope.DeferredScopeDisposable<T, P>(target, value, setter, disposedAction);
    }

    private class DeferredScopeDisposable<TTarget, TValue>(TTarget target, TValue value, Action<TTarget, TValue> setter, Action<TTarget>? disposedAction) : IDisposable
    {
      private readonly TTarget target = target;

      private readonly TValue value = value;

      private readonly Action<TTarget, TValue> setter = setter;

      private readonly Action<TTarget>? disposedAction = disposedAction;

      public void Dispose()
      {
        // The setter runs first so the callback sees the new value; each further Dispose call
        // repeats both steps.
        this.setter(this.target, this.value);
        Action<TTarget>? action = this.disposedAction;
        if (action == null)
          return;
        action(this.target);
      }
    }
  }
}
