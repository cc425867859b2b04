/*
 * Applies a value to a target as soon as the scope is created. On Dispose it applies the restore
 * value supplied by the caller, then runs the optional callback; the restore value is never read
 * from the target.
 */
using System;

namespace Support
{
  internal static class ImmediateScope
  {
    public static IDisposable Begin<T, P>(T target, P value, P restoreValue, Action<T, P> setter, Action<T>? disposedAction = null)
    {
      return (IDisposable) new ImmediateScope.ImmediateScopeDisposable<T, P>(target, value, restoreValue, setter, disposedAction);
    }

    private class ImmediateScopeDisposable<TTarget, TValue> : IDisposable
    {
      private readonly TTarget target;

      private readonly TValue restoreValue;

      private readonly Action<TTarget, TValue> setter;

      private readonly Action<TTarget>? disposedAction;

      public ImmediateScopeDisposable(TTarget target, TValue value, TValue restoreValue, Action<TTarget, TValue> setter, Action<TTarget>? disposedAction)
      {
        this.target = target;
        this.restoreValue = restoreValue;
        this.setter = setter;
        this.disposedAction = disposedAction;
        // The setter runs only after every field is assigned; if it throws, no scope is returned
        // and nothing will restore the target.
        this.setter(this.target, value);
      }

      public void Dispose()
      {
        this.setter(this.target, this.restoreValue);
        Action<TTarget>? action = this.disposedAction;
        if (action == null)
          return;
        action(this.target);
      }
    }
  }
}
