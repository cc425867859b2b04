/*
 * Keeps a value and passes it to the given setter each time Exit leaves the nesting depth at zero.
 */
using System;
using Support;

namespace Experimentation
{
  internal class ScopedValue<T> : NestingCounter
  {
    private T value;

    public ScopedValue(T value, Action<T> setValue)
      : base()
    {
      this.ZeroCallback = (Action) (() => setValue(this.value));
      this.value = value;
    }
  }
}
