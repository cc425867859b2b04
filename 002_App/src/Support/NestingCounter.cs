/*
 * Counts nested Enter and Exit calls and runs ZeroCallback whenever Exit leaves the depth at zero.
 * CounterScope pairs Enter on construction with Exit on Dispose. RunScoped runs one action at once
 * and the exit action when the returned scope is disposed.
 */
using System;

namespace Support
{
  internal class NestingCounter
  {
    private int depth;

    protected Action? ZeroCallback;

    public NestingCounter(Action? zeroCallback = null) => this.ZeroCallback = zeroCallback;

    public bool IsActive => this.depth > 0;

    public void Enter() => ++this.depth;

    public void Exit()
    {
      // Depth never goes below zero, so extra Exit calls keep firing the callback.
      this.depth = Math.Max(0, this.depth - 1);
      if (this.IsActive || this.ZeroCallback == null)
        return;
      this.ZeroCallback();
    }

    public CounterScope CreateScope() => new CounterScope(this);

    public static IDisposable RunScoped(Action enterAction, Action? exitAction)
    {
      enterAction();
      NestingCounter counter = new NestingCounter(exitAction);
      return (IDisposable) counter.CreateScope();
    }

    public struct CounterScope : IDisposable
    {
      private readonly NestingCounter? counter;

      public CounterScope(NestingCounter? counter)
      {
        this.counter = counter;
        this.counter?.Enter();
      }

      public void Dispose()
      {
        NestingCounter? counter = this.counter;
        if (counter == null)
          return;
        counter.Exit();
      }

      public static readonly CounterScope Empty = new CounterScope(null);
    }
  }
}
