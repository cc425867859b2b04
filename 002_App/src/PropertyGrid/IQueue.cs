/*
 * Chooses paused, interruptible processes and turns them into pending interruptions. A
 * ProcessInterruption is rented from ProcessInterruptionPool, which calls Initialize;
 * CollectEntries then gathers calendar events from the tokens of a resolved step sequence, and
 * SelectInterruptions filters them through CandidateEnumerable and takes them either in list order
 * or through the selector rule, stopping at the maximum count. Each chosen process is marked
 * cancelled, its remaining delay goes into a PendingInterruption rented from the run context's
 * pool, and its event is taken out of the process and the model context. Returning an instance
 * clears its state and pushes it onto a free list linked through NextInPool.
 */
using System;
using System.Collections.Generic;

using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;

using Expressions2;
using Constraints;
using AllocationModel;
using LogExpressions;
using AddInLoading;
using Definitions;
using Properties;
using Storage;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace PropertyGrid
{
  class ProcessInterruption
  {
    /// <summary>
    /// Set by Initialize; serves as the selection context and as the source of the model clock and
    /// run context.
    /// </summary>
    private TokenRunSpace2 processRunSpace;
    /// <summary>
    /// Grows with each CollectEntries call and is emptied only by ClearState.
    /// </summary>
    private readonly List<CalendarEvent> candidateEntries;
    private readonly List<PendingInterruption> pendingInterruptions;

    private ContextSelector selector;
    /// <summary>
    /// A value below 1 makes SelectInterruptions return without choosing anything.
    /// </summary>
    private int maxCount;

    private CandidateEnumerable candidates;
    /// <summary>
    /// Taken from the run context in Initialize; InterruptCandidate rents from it, so Initialize
    /// must run before SelectInterruptions.
    /// </summary>
    private PendingInterruptionPool interruptionPool;
    private InterruptedProcessAction action;

    #region Constructors

    public ProcessInterruption()
    {
      processRunSpace = null;
      candidateEntries = new List<CalendarEvent>();
      pendingInterruptions = new List<PendingInterruption>();
      selector = ContextSelector.Empty;
      maxCount = 0;
      NextInPool = null;
      // Built once and kept across pool reuse, since it holds only the owner and reads the
      // candidate list afresh on each enumeration.
      candidates = new CandidateEnumerable( this );
    }
    #endregion

    #region Methods

    internal void Initialize( TokenRunSpace2 facility, ContextSelector searchCriteria, int maxToInterrupt, InterruptedProcessAction interruptedProcessAction )
    {
      this.processRunSpace = facility;
      this.selector = searchCriteria;
      this.maxCount = maxToInterrupt;
      // The cast throws if the run space passed in is not an ElementRunSpace.
      this.interruptionPool = ( (ElementRunSpace) this.processRunSpace ).GetRunContext().GetPendingInterruptionPool();
      this.action = interruptedProcessAction;
    }

    #endregion

    #region Properties

    public TokenRunSpace2 GetProcessRunSpace()
    {
      return processRunSpace;
    }

    public List<CalendarEvent> GetCandidateEntries()
    {
      return candidateEntries;
    }

    public List<PendingInterruption> GetPendingInterruptions()
    {
      return pendingInterruptions;
    }

    public ContextSelector GetSelector()
    {
      return selector;
    }

    public int GetMaxCount()
    {
      return maxCount;
    }

    public Dorvetec.DorvetecEnums.InterruptedProcessAction GetAction()
    {
      return this.action;
    }

    public ProcessInterruption NextInPool
    {
      get => nextInPool;
      set => nextInPool = value;
    }

    private ProcessInterruption nextInPool;
    #endregion

    #region Public Methods

    /// <summary>
    /// Appends the event views of every token in the resolved step sequence; a null sequence adds
    /// nothing.
    /// </summary>
    public void CollectEntries( ElementHandle<ElementPropertyInstance> processElementPropertyInstance, int processElementPropertyIndex )
    {
      StepSequence procElements = ElementResolver.ResolveSpecificElementByProperty<StepSequence, ElementPropertyInstance>( GetProcessRunSpace(), processElementPropertyInstance, processElementPropertyIndex, false, false );
      if( procElements != null )
      {
        using( StepSequence.TokenEnumerator procs = procElements.GetTokenEnumerator() )
        {
          while( procs.MoveNext() )
            candidateEntries.AddRange( procs.Current.TokenView );
        }
      }
    }

    public void SelectInterruptions()
    {
      // Results from an earlier call are discarded first, so the list holds only this selection.
      pendingInterruptions.Clear();

      // No need to go any further if we have no processes to consider or if no processes to interrupt
      if( candidateEntries.Count == 0 || maxCount < 1 )
        return;

      // With no rule, eligible candidates are taken in list order; for example, maxCount 2 with
      // five eligible entries interrupts the first two and stops.
      if( (object) selector.Rule() == null )
      {
        foreach( IExecutionContext context in this.candidates )
        {
          InterruptCandidate( context );
          if( this.pendingInterruptions.Count == this.maxCount )
            return;
        }
      }
      else
      {
        // The process run space is passed as both context arguments; the loop ends when the
        // selector returns null or the count reaches maxCount.
        selector.BeginSelection( GetProcessRunSpace(), GetProcessRunSpace(), null );
        while( pendingInterruptions.Count < this.maxCount )
        {
          IExecutionContext nextContext = selector.Select( candidates );
          if( (object) nextContext == null )
            break;

          InterruptCandidate( nextContext );
        }
      }
    }

    private void InterruptCandidate( IExecutionContext executionContext )
    {
      CandidateExecutionContext candidateContext = executionContext as CandidateExecutionContext;

      // If we didn't get a valid context (because the executionContext was not one we created above), return
      if( candidateContext == null )
        return;

      TokenRunSpace2 process = candidateContext.GetObjectInstance().Payload() as TokenRunSpace2;

      // If we couldn't get the process (should not happen), return.
      if( process == null )
        return;

      // Marking the process cancelled also makes later enumerations skip it, since
      // CandidateEnumerator passes over cancelled processes, so the selector is not offered the
      // same process twice.
      process.SetCancelled( true );

      double beforeInterruptDelayRemaining;
      // For waiting processes or processes with a suspended owner the stored priority already holds the remaining delay;
      // otherwise it holds an absolute time, so the current time is subtracted. Example: priority
      // 15, now 12, remaining 3.
      if( process.HasWaiters() || process.GetOwner().IsSuspended() )
        beforeInterruptDelayRemaining = candidateContext.GetObjectInstance().Priority();
      else
        beforeInterruptDelayRemaining = candidateContext.GetObjectInstance().Priority() - this.GetProcessRunSpace().GetModelContext().CurrentHours();

      // A negative remainder is clamped; for example, priority 10 at time 12 gives -2, stored as
      // 0.
      if( beforeInterruptDelayRemaining < 0 )
        beforeInterruptDelayRemaining = 0;

      // The pending interruption keeps the event, the remaining delay and the action for
      // PendingInterruption.HandleInterrupt.
      this.pendingInterruptions.Add( interruptionPool.Rent( candidateContext.GetObjectInstance(), beforeInterruptDelayRemaining, action ) );

      // The event is taken out of the process and the model context; HandleInterrupt adds it back
      // unless the action is Cancel.
      process.RemoveEvent( candidateContext.GetObjectInstance() );
      GetProcessRunSpace().GetModelContext().Unschedule( candidateContext.GetObjectInstance() );
    }

    /// <summary>
    /// The interruption pool and the action are left as they are; the next Initialize overwrites
    /// both.
    /// </summary>
    internal void ClearState()
    {
      processRunSpace = null;
      candidateEntries.Clear();
      pendingInterruptions.Clear();
      selector = ContextSelector.Empty;
      maxCount = 0;
      NextInPool = null;
    }

    #endregion

    #region Private classes

    /// <summary>
    /// Each GetEnumerator call creates a new enumerator over the owner's current candidate list, so
    /// the selector can enumerate it more than once.
    /// </summary>
    private class CandidateEnumerable : IEnumerable<IExecutionContext>
    {
      private readonly ProcessInterruption owner;

      #region Constructors

      public CandidateEnumerable( ProcessInterruption iqScriptInstance )
      {
        owner = iqScriptInstance;
      }

      #endregion

      #region Properties

      public ProcessInterruption GetOwner()
      {
        return owner;
      }

      #endregion

      #region IEnumerable<IExecutionContext> Members

      public IEnumerator<IExecutionContext> GetEnumerator()
      {
        return new CandidateEnumerator( this );
      }

      #endregion

      #region IEnumerable Members

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return new CandidateEnumerator( this );
      }

      #endregion

      #region Nested Class: CandidateEnumerator

      private class CandidateEnumerator : IEnumerator<IExecutionContext>
      {
        private readonly CandidateEnumerable enumerable;

        /// <summary>
        /// Kept as a mutable struct field so MoveNext advances it in place; changing the candidate
        /// list during enumeration makes List's enumerator throw InvalidOperationException.
        /// </summary>
        private List<CalendarEvent>.Enumerator entries;
        private IExecutionContext current;

        #region Constructors

        public CandidateEnumerator( CandidateEnumerable iqIntegratorEnumerable )
        {
          enumerable = iqIntegratorEnumerable;
          entries = enumerable.GetOwner().GetCandidateEntries().GetEnumerator();
        }

        #endregion

        #region IEnumerator<IExecutionContext> Members

        public IExecutionContext Current => current;

        public void Dispose()
        {
          // No op
        }

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current => current;

        /// <summary>
        /// Skips entries whose payload is not a TokenRunSpace2, whose step is missing or not
        /// interruptible, which are not paused, or which are already cancelled, and wraps the first
        /// remaining one in a new context.
        /// </summary>
        public bool MoveNext()
        {
          while( entries.MoveNext() )
          {
            CalendarEvent candidateContext = entries.Current;
            TokenRunSpace2 process = candidateContext.Payload() as TokenRunSpace2;

            if( process == null )
              continue;

            var processStep = process.traceInfo;
            if( processStep == null || !processStep.IsInterruptible )
              continue;

            if( !process.IsPaused() )
              continue;

            if( process.IsCancelled() )
              continue;

            // The context gets the owner's process run space, that run space's parent, the
            // candidate process as foreign component, and the calendar event.
            this.current = new CandidateExecutionContext( enumerable.GetOwner().GetProcessRunSpace(), enumerable.GetOwner().GetProcessRunSpace().ParentRunSpace, process, candidateContext );

            return true;
          }

          return false;
        }

        /// <summary>
        /// Restarts from the head of the owner's current candidate list.
        /// </summary>
        public void Reset()
        {
          current = null;
          entries = enumerable.GetOwner().GetCandidateEntries().GetEnumerator();
        }

        #endregion
      }

      #endregion
    }

    /// <summary>
    /// Carries the calendar event so InterruptCandidate can get from a selected context back to the
    /// event and its process.
    /// </summary>
    private class CandidateExecutionContext : ExecutionContextBase
    {
      private readonly CalendarEvent entry;

      #region Constructors

      public CandidateExecutionContext( TokenRunSpace2 queueScriptInstance, ObjectRunSpace allocationRunSpace, ElementRunSpace contextElement, CalendarEvent linkAgentUnitElementOccupancy )
        : base( queueScriptInstance, allocationRunSpace.ParentRunSpace ?? allocationRunSpace, allocationRunSpace.ElementDefinition, allocationRunSpace )
      {
        SetForeignComponent( contextElement );
        entry = linkAgentUnitElementOccupancy;
      }

      /// <summary>
      /// Copies made through this constructor carry no calendar event.
      /// </summary>
      public CandidateExecutionContext( ExecutionContextBase executionContextToCopy, ObjectRunSpace newParentObject )
        : base( executionContextToCopy, newParentObject )
      {
        entry = null;
      }

      #endregion

      #region Properties

      public CalendarEvent GetObjectInstance()
      {
        return entry;
      }

      #endregion

      #region Overridden Base Class Members

      /// <summary>
      /// Keeps copies made by the base class of this derived type.
      /// </summary>
      protected override ExecutionContextBase CreateExecutionContextWithCandidate( ExecutionContextBase executionContextToCopy, ObjectRunSpace newParentObject )
      {
        return new CandidateExecutionContext( executionContextToCopy, newParentObject );
      }

      #endregion
    }

    #endregion
  }

  /// <summary>
  /// Reuses ProcessInterruption instances through a last-in, first-out free list; Rent creates a
  /// new one only when the list is empty, so after returning A then B, the next Rent hands out B.
  /// </summary>
  class ProcessInterruptionPool
  {
    private ProcessInterruption firstFree;

    public ProcessInterruption Rent( TokenRunSpace2 facility, ContextSelector searchCriteria, int maxToInterrupt, Dorvetec.DorvetecEnums.InterruptedProcessAction interruptedProcessAction )
    {
      ProcessInterruption newIQ;
      if( firstFree == null )
      { 
        newIQ = new ProcessInterruption();
      }
      else
      {
        // The head is unlinked before use so a rented instance never points into the free list.
        newIQ = firstFree;
        firstFree = newIQ.NextInPool;
        newIQ.NextInPool = null;
      }
      
      newIQ.Initialize( facility, searchCriteria, maxToInterrupt, interruptedProcessAction );
      return newIQ;
    }

    public void Return( ProcessInterruption iqScriptInstance )
    {
      // State is cleared before the instance is linked back, so a later Rent starts from empty
      // lists.
      iqScriptInstance.ClearState();

      iqScriptInstance.NextInPool = firstFree;
      firstFree = iqScriptInstance;
    }

  }
}
