/*
 * Records one interrupted process and later either cancels or resumes it. PendingInterruptionPool
 * hands out reused instances from a linked free list, and Initialize stores the calendar event,
 * the process taken from its payload, the remaining delay and the action. HandleInterrupt, shaped
 * as an event handler, either returns the event to the event pool and releases the token, or puts
 * the event back on the process and reschedules it; it then returns the instance to the run
 * context's pending-interruption pool.
 */
using System;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

using Constraints;
using LogExpressions;
using Definitions;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace PropertyGrid
{
  class PendingInterruption
  {
    private CalendarEvent entry;
    private TokenRunSpace2 processRunSpace;
    private double delay;
    private InterruptedProcessAction action;
    private PendingInterruption nextInPool;

    public PendingInterruption()
    {
      entry = null;
      processRunSpace = null;
      // NaN marks the delay as unset until Initialize supplies one.
      delay = double.NaN;
      NextInPool = null;
    }

    internal void Initialize( CalendarEvent occupancyOfProcessBeingInterrupted, double beforeInterruptDelayRemaining, InterruptedProcessAction processAfterInterrupt )
    {
      entry = occupancyOfProcessBeingInterrupted;
      // The process comes from the event's payload; the as-cast yields null when the payload is
      // not a TokenRunSpace2.
      processRunSpace = this.entry.Payload() as TokenRunSpace2;
      delay = beforeInterruptDelayRemaining;
      this.action = processAfterInterrupt;
    }

    public PendingInterruption NextInPool
    {
      get => nextInPool;
      set => nextInPool = value;
    }

    public CalendarEvent GetEntry()
    {
      return entry;
    }

    public double GetDelay()
    {
      return delay;
    }

    public TokenRunSpace2 GetProcessRunSpace()
    {
      return processRunSpace;
    }

    public InterruptedProcessAction GetAction()
    {
      return this.action;
    }

    /// <summary>
    /// The sender and args are not used; when the process has no owner nothing is resumed or
    /// cancelled, and in every case the instance ends cleared in the pool and must not be used
    /// again.
    /// </summary>
    public void HandleInterrupt( object sender, EventArgs args )
    {
      if( this.GetProcessRunSpace().GetOwner() != null )
      {
        // Cancel sends the event back to the event pool and has the owner release the token.
        if( this.action == InterruptedProcessAction.Cancel )
        {
          ( (ElementRunSpace) this.GetProcessRunSpace() ).GetRunContext().GetEventPool().Return( this.GetEntry() );

          this.GetProcessRunSpace().GetOwner().ReleaseToken( this.GetProcessRunSpace() );
        }
        else
        {
          // The cancelled mark set at interruption is lifted so the process takes part again.
          this.GetProcessRunSpace().SetCancelled( false );
          this.GetProcessRunSpace().AddEvent( this.GetEntry() );

          // Calculate delay time remaining in state
          double waitingTime = this.action == InterruptedProcessAction.WaitingInStateAfterCurrentDelay ? this.delay : 0d;

          // Waiting processes or processes with a suspended owner keep a relative priority, matching how the delay was
          // measured when interrupted.
          if( this.GetProcessRunSpace().HasWaiters() || this.GetProcessRunSpace().GetOwner().IsSuspended() )
            this.GetEntry().SetPriority( waitingTime );
          else
          {
            // An absolute time is set here; for example, at time 20 with 3 remaining the event is
            // scheduled for 23, while 0 remaining sets priority 20 and queues it as ready.
            if( waitingTime > 0 )
            {
              this.GetEntry().SetPriority( this.GetProcessRunSpace().GetModelContext().CurrentHours() + waitingTime );
              this.GetProcessRunSpace().GetModelContext().Schedule( this.GetEntry() );
            }
            else
            {
              this.GetEntry().SetPriority( this.GetProcessRunSpace().GetModelContext().CurrentHours() );
              this.GetProcessRunSpace().GetModelContext().EnqueueReady( this.GetEntry() );
            }
          }
        }
      }

      ( (ElementRunSpace) this.GetProcessRunSpace() ).GetRunContext().GetPendingInterruptionPool().Return( this );
    }

    /// <summary>
    /// The action is not reset; the next Initialize overwrites it.
    /// </summary>
    internal void Clear()
    {
      entry = null;
      processRunSpace = null;
      delay = double.NaN;
      NextInPool = null;
    }
  }

  /// <summary>
  /// Same last-in, first-out free list as ProcessInterruptionPool, linked through NextInPool;
  /// instances are created only when the list is empty.
  /// </summary>
  class PendingInterruptionPool
  {
    private PendingInterruption firstFree;

    public PendingInterruption Rent( CalendarEvent occupancyOfProcessBeingInterrupted, double beforeInterruptDelayRemaining, InterruptedProcessAction processAfterInterrupt )
    {
      PendingInterruption newRPW;
      if( firstFree == null )
      {
        newRPW = new PendingInterruption();
      }
      else
      {
        newRPW = firstFree;
        firstFree = newRPW.NextInPool;
        newRPW.NextInPool = null;
      }

      newRPW.Initialize( occupancyOfProcessBeingInterrupted, beforeInterruptDelayRemaining, processAfterInterrupt );
      return newRPW;
    }

    public void Return( PendingInterruption iqProcessWrapper )
    {
      // Clearing first drops the references to the event and process before the instance waits in
      // the pool.
      iqProcessWrapper.Clear();

      iqProcessWrapper.NextInPool = firstFree;
      firstFree = iqProcessWrapper;
    }
  }
}
