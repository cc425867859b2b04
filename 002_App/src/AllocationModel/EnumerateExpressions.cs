/*
 * Tracks the timing of one seize across its sequence of batch activities and estimates how long
 * the remaining work will take. RunTrackerPool hands out RunTracker objects and recycles returned
 * ones through a free list linked by each tracker's parent field. Initialize attaches one
 * RunSegment per activity; Begin stamps the start time and the item count, then StartSegment and
 * EndSegment move through the segments one at a time, and each segment splits the count into
 * batches. ComputeDurationRange asks each segment to project its duration from the current time.
 * For balking, that projection can be stretched over zero-rate spans of the resource schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dorvetec.DorvetecEnums;

using GalteZa;
using GalteZa.Extensions;
using Dorvetec;

namespace AllocationModel
{
    /// <summary>
    /// A NaN start or last time means Begin hasn't run. activeSegment and completedSegments count
    /// from 1, and activeSegment 0 means no segment is running. The segments list only grows, so
    /// RunSegment objects are reused across rentals, and segmentsUsed says how many of them belong
    /// to the current seize.
    /// </summary>
    internal class RunTracker
    {
        private App.Inventory.SeizeRunSpace runSpace;
        private App.Inventory.SeizeElement seizeElement;
        private Nodes.TravelingEntity entity;
        private double startTime;
        private double elapsed;
        private double lastTime;
        private int initialIndex;
        private int segmentsUsed;
        private int activeSegment;
        private int completedSegments;
        private List<RunSegment> segments;
        private RunTracker parent;
        private bool finished;
        private int iteration;
        private int counter;
        private bool[] flags;
        public RunTracker()
        {
            runSpace = null;
            seizeElement = null;
            entity = null;
            startTime = double.NaN;
            elapsed = 0.0;
            lastTime = double.NaN;
            initialIndex = 0;
            segmentsUsed = 0;
            activeSegment = 0;
            completedSegments = 0;
            segments = new List<RunSegment>();
            parent = null;
            finished = false;
            iteration = 0;
            counter = 0;
            flags = null;
        }
        /// <summary>
        /// Must run before Begin. It binds the seize and its SeizeElement, sizes flags to the row
        /// count of the value expression, and attaches one segment per activity in the order
        /// GetActivities yields them.
        /// </summary>
        internal void Initialize( App.Inventory.SeizeRunSpace seize, Definitions.TokenRunSpace2 token, Nodes.TravelingEntity traveler )
        {
            runSpace = seize;
            seizeElement = seize.ElementDefinition as App.Inventory.SeizeElement;
            entity = traveler;
            flags = new bool[seizeElement.GetValueExpression().GetRowCount( (Calendars.ExecutionContext)token, runSpace.GetRunSpaceParent(), (LogExpressions.ElementRunSpace)runSpace )];
            foreach ( Visuals.BatchActivityRunSpace activity in seize.GetActivities() )
            {
                AddActivity( activity );
            }
        }
        private void AddActivity( Visuals.BatchActivityRunSpace activity )
        {
            RunSegment o;
            // Reuse a segment left in the list from an earlier rental before allocating a new one.
            if ( segmentsUsed < segments.Count )
            {
                o = segments[segmentsUsed];
            }
            else
            {
                o = new RunSegment();
                segments.Add( o );
            }
            o.Attach( this, activity );

            segmentsUsed = segmentsUsed + 1;
        }
        /// <summary>
        /// Stamps the current model time as the start, which makes IsStarted true. It also takes
        /// the makespan estimate as the item count that every segment starts from, raising a
        /// negative estimate to zero.
        /// </summary>
        public void Begin( Definitions.TokenRunSpace2 token )
        {
            startTime = runSpace.GetModelContext().CurrentHours();
            initialIndex = runSpace.EstimateMakespan( token, false );
            if ( initialIndex < 0 )
            {
                initialIndex = 0;
            }
            lastTime = (double)seizeElement.GetValueProperty().Evaluate( token, runSpace.ParentRunSpace );
            iteration = 0;
            counter = 0;
        }
        public void StartSegment( Definitions.TokenRunSpace2 token )
        {
            // Does nothing before Begin, while a segment is still active, or once every used
            // segment has completed.
            if ( !IsStarted() || activeSegment > 0 || completedSegments == segmentsUsed )
            {
                return;
            }
            // The next segment is the one after the completed ones: with 3 segments and 1
            // completed, activeSegment becomes 2 and segments[1] starts.
            activeSegment = completedSegments + 1;
            segments[activeSegment - 1].Start( token );
        }
        public void EndSegment()
        {
            if ( activeSegment == 0 )
            {
                return;
            }
            RunSegment o = segments[activeSegment - 1];
            o.Finish();
            // A segment with batches still left stays active, so the next StartSegment is skipped
            // and it carries on; only when its remaining count reaches zero does the tracker move
            // to the next segment.
            if ( o.IsComplete() )
            {
                activeSegment = 0;
                completedSegments = completedSegments + 1;
            }
            // Adding the current hours minus (startTime + elapsed) leaves elapsed equal to the
            // current hours minus startTime.
            elapsed += runSpace.GetModelContext().CurrentHours() - ( startTime + elapsed );
        }
        /// <summary>
        /// Closes the timing the same way as EndSegment and marks the tracker finished, clearing
        /// any active segment without calling its Finish.
        /// </summary>
        public void Finish()
        {
            elapsed += runSpace.GetModelContext().CurrentHours() - ( startTime + elapsed );
            activeSegment = 0;
            finished = true;
        }
        /// <summary>
        /// Segment numbers start at 1; zero, negative numbers and numbers past segmentsUsed give
        /// null.
        /// </summary>
        public RunSegment GetSegment( int number )
        {
            if ( ( number > 0 ) && ( number <= segmentsUsed ) )
            {
                return segments[number - 1];
            }
            else
            {
                return null;
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool[] GetFlags()
        {
            return flags;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public App.Inventory.SeizeRunSpace GetRunContext()
        {
            return runSpace;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Nodes.TravelingEntity GetEvaluator()
        {
            return entity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetStartTime()
        {
            return startTime;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetInitialIndex()
        {
            return initialIndex;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetLastTime()
        {
            return lastTime;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetElapsed()
        {
            // Reduces to the current hours minus startTime, so it is NaN before Begin.
            return elapsed + ( runSpace.GetModelContext().CurrentHours() - ( startTime + elapsed ) );
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetActiveSegment()
        {
            return activeSegment;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetSegmentsUsed()
        {
            return segmentsUsed;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetIteration()
        {
            return iteration;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIteration( int value )
        {
            iteration = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetCounter()
        {
            return counter;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetCounter( int value )
        {
            counter = value;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public RunTracker GetParent()
        {
            return parent;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public void SetParent( RunTracker parent )
        {
            this.parent = parent;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsStarted()
        {
            if ( double.IsNaN( startTime ) )
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsFinished()
        {
            return finished;
        }
        public double ComputeDurationAll( Nodes.TravelingEntity traveler, bool forBalking )
        {
            return ComputeDurationRange( traveler, forBalking, 1, segmentsUsed );
        }
        /// <summary>
        /// Returns 0 when no segments are used, when first is past the last used segment, or when
        /// the range is empty or lies below 1; a first below 1 is raised to 1.
        /// </summary>
        public double ComputeDurationRange( Nodes.TravelingEntity traveler, bool forBalking, int first, int last )
        {
            if ( segmentsUsed == 0 || first > segmentsUsed || first > last || last < 1 )
            {
                return 0.0;
            }
            if ( first < 1 )
            {
                first = 1;
            }
            double total = 0.0;
            // latest carries the furthest finish time seen so far and is passed to the next
            // segment as its starting point in the schedule.
            double latest = runSpace.GetModelContext().CurrentHours();
            double finishTime;
            // The traveler's state and activeSegment are switched to this tracker and to each
            // evaluated index for the loop, then restored after it, so each segment's evaluation
            // sees this tracker and that segment as current.
            RunTracker previousState = traveler.GetTravelerState();
            int previousSegment = activeSegment;
            traveler.SetTravelerState( this );
            using ( DataTable2.PooledRunSpace context = runSpace.GetRunContext().GetTokenRunSpacePool().Acquire( (Storage.ObjectRunSpace)traveler, (LogExpressions.ElementRunSpace)runSpace.ParentRunSpace, runSpace.ParentRunSpace, (Descriptors.RunSpaceTableCache)null ) )
            {
                for ( int index = first; index <= last; index++ )
                {
                    activeSegment = index;
                    total += segments[index - 1].Evaluate( context, forBalking, latest, out finishTime );
                    if ( latest < finishTime )
                    {
                        latest = finishTime;
                    }
                    // Once the total is infinite no later segment can change it, so the loop
                    // stops.
                    if ( double.IsPositiveInfinity( total ) )
                    {
                        break;
                    }
                }
            }
            traveler.SetTravelerState( previousState );
            activeSegment = previousSegment;
            return total;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Schedules.TaskSchedule GetStatistics()
        {
            return runSpace.GetRunSpaceParent().ResourceState().CurrentAllocation();
        }
        /// <summary>
        /// Returns the tracker to its constructed state and resets only the segments in use; the
        /// list keeps its objects for the next rental.
        /// </summary>
        internal void Reset()
        {
            for ( int index = 0; index < segmentsUsed; index++ )
            {
                segments[index].Reset();
            }
            runSpace = null;
            seizeElement = null;
            entity = null;
            startTime = double.NaN;
            elapsed = 0.0;
            lastTime = double.NaN;
            initialIndex = 0;
            segmentsUsed = 0;
            activeSegment = 0;
            completedSegments = 0;
            parent = null;
            finished = false;
            iteration = 0;
            counter = 0;
            flags = null;
        }
    }
    /// <summary>
    /// Keeps returned trackers in a singly linked stack, using each tracker's parent field as the
    /// link; free is the top of the stack.
    /// </summary>
    internal class RunTrackerPool
    {
        private RunTracker free;
        public RunTracker Rent( App.Inventory.SeizeRunSpace seize, Definitions.TokenRunSpace2 token, Nodes.TravelingEntity traveler )
        {
            RunTracker tracker;
            if ( free == null )
            {
                tracker = new RunTracker();
            }
            else
            {
                // Pop the top tracker, then clear its link so the caller never sees a leftover
                // parent from the free list.
                tracker = free;
                free = tracker.GetParent();
                tracker.SetParent( null );
            }
            tracker.Initialize( seize, token, traveler );
            return tracker;
        }
        public void Return( RunTracker tracker )
        {
            // Reset sets parent to null, so it has to come before the link is set; otherwise the
            // rest of the free list would be lost.
            tracker.Reset();

            tracker.SetParent( free );
            free = tracker;
        }
    }
    /// <summary>
    /// Times one batch activity within a tracker and splits the tracker's item count into batches.
    /// remaining is the count still to process, batchSize the size of the current batch, batchIndex
    /// its number from 1 and batchCount the total number of batches. A NaN startTime means the
    /// segment hasn't started.
    /// </summary>
    internal class RunSegment
    {
        private RunTracker tracker;
        private Visuals.BatchActivityRunSpace activity;
        private double startTime;
        private double elapsed;
        private int batchSize;
        private int remaining;
        private int batchCount;
        private int batchIndex;
        private double batchStart;
        private double duration;
        private double lastDuration;
        private double totalCost;
        public RunSegment()
        {
            tracker = null;
            activity = null;
            startTime = double.NaN;
            elapsed = 0.0;
            remaining = 0;
            batchSize = 0;
            batchCount = 0;
            batchIndex = 0;
            batchStart = double.NaN;
            duration = double.NaN;
            lastDuration = double.NaN;
            totalCost = 0.0;
        }
        internal void Attach( RunTracker context, Visuals.BatchActivityRunSpace activity )
        {
            tracker = context;
            this.activity = activity;
        }
        /// <summary>
        /// Example: 10 items with a batch size of 4 give batchCount 3 (batches of 4, 4 and 2, the
        /// last size being set by Finish). 3 items with a batch size of 4 give a single batch whose
        /// size becomes 3.
        /// </summary>
        internal void Start( Definitions.TokenRunSpace2 token )
        {
            startTime = activity.GetModelContext().CurrentHours();
            batchSize = activity.ResolveBatchSize( token, this, false );
            if ( batchSize > 0 )
            {
                remaining = tracker.GetInitialIndex();
                batchCount = (int)System.Math.Ceiling( (double)remaining / (double)batchSize );
                if ( batchCount == 1 )
                {
                    batchSize = remaining;
                }
                batchIndex = 1;
                batchStart = activity.GetModelContext().CurrentHours();
            }
            // A non-positive batch size or zero items means no batching at all, so the segment
            // completes on its first Finish.
            if ( batchSize <= 0 || batchCount <= 0 )
            {
                batchSize = 0;
                remaining = 0;
                batchIndex = 0;
                batchCount = 0;
            }
            // The activity's previous duration is kept as the last cost, falling back to the new
            // duration when the previous one is NaN, and only then is the activity's current
            // duration replaced; utilization is recalculated afterwards.
            duration = activity.EvaluateComparison( token, this, false );
            lastDuration = activity.GetCurrentDuration();
            if ( double.IsNaN( lastDuration ) )
            {
                lastDuration = duration;
            }
            activity.SetCurrentDuration( duration );
            tracker.GetRunContext().GetRunSpaceParent().ResourceState().RecalculateUtilization( false );
        }
        /// <summary>
        /// Ends one batch. With 10 items in batches of 4, the first call leaves 6 and index 2. The
        /// second leaves 2 and index 3, which sets batchSize to 2. The third finds index 3 not
        /// below 3 and sets remaining to 0, so IsComplete becomes true.
        /// </summary>
        internal void Finish()
        {
            elapsed += activity.GetModelContext().CurrentHours() - ( startTime + elapsed );

            if ( batchIndex < batchCount )
            {
                remaining = remaining - batchSize;
                batchIndex = batchIndex + 1;
                batchStart = activity.GetModelContext().CurrentHours();
                if ( batchIndex == batchCount )
                {
                    batchSize = remaining;
                }
            }
            else
            {
                remaining = 0;
            }
            tracker.GetRunContext().GetRunSpaceParent().ResourceState().RecalculateUtilization( false );
        }
        [System.Runtime.CompilerServices.SpecialName]
        public RunTracker GetTracker()
        {
            return tracker;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public Visuals.BatchActivityRunSpace GetDefinition()
        {
            return activity;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetStartTime()
        {
            return startTime;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetBatchSize()
        {
            return batchSize;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetBatchIndex()
        {
            return batchIndex;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetBatchStart()
        {
            return batchStart;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public int GetBatchCount()
        {
            return batchCount;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsStarted()
        {
            if ( double.IsNaN( startTime ) )
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsComplete()
        {
            return this.IsStarted() && remaining == 0;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetCost()
        {
            return duration;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetLastCost()
        {
            return lastDuration;
        }
        [System.Runtime.CompilerServices.SpecialName]
        public double GetTotalCost()
        {
            return totalCost;
        }
        /// <summary>
        /// Returns NaN while no batch is in progress (batchIndex 0). Otherwise it evaluates the
        /// activity's duration for this segment in a pooled run space built for the tracker's
        /// evaluator, and that run space is disposed after the call.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public double ComputeValue()
        {
            double tempVal;
            if ( batchIndex > 0 )
            {
                using ( DataTable2.PooledRunSpace context = activity.GetRunContext().GetTokenRunSpacePool().Acquire( (Storage.ObjectRunSpace)tracker.GetEvaluator(), (LogExpressions.ElementRunSpace)activity.ParentRunSpace, activity.ParentRunSpace, (Descriptors.RunSpaceTableCache)null ) )
                {
                    tempVal = activity.GetDuration( context, this, activity.GetRunContext().RandomnessDisabled() );
                }
            }
            else
            {
                return double.NaN;
            }
            return tempVal;
        }
        /// <summary>
        /// Projects this segment's duration and sets finalTime to when it would end. A completed
        /// segment reports its recorded elapsed time. A started one counts the time since startTime
        /// and projects the rest from now. An unstarted one first re-derives its item count and
        /// batches into its own fields, which Start later overwrites, and starts from lastMove.
        /// </summary>
        public double Evaluate( Calendars.ExecutionContext context, bool forUoSBalking, double lastMove, out double finalTime )
        {
            double totalChange = 0;
            finalTime = lastMove;
            if ( this.IsComplete() )
            {
                finalTime = startTime + elapsed;
                return elapsed;
            }
            else if ( this.IsStarted() )
            {
                finalTime = activity.GetModelContext().CurrentHours();
                totalChange += finalTime - startTime;
            }
            else
            {
                if ( !tracker.IsStarted() )
                {
                    // Before Begin the tracker has no item count yet, so the makespan is estimated
                    // here instead.
                    remaining = tracker.GetRunContext().EstimateMakespan( context, true );
                }
                else
                {
                    remaining = tracker.GetInitialIndex();
                }
                batchSize = activity.ResolveBatchSize( context, this, true );
                if ( batchSize > 0 )
                {
                    batchCount = (int)System.Math.Ceiling( (double)remaining / (double)batchSize );
                }
                else
                {
                    batchCount = 0;
                }
                if ( batchCount == 1 )
                {
                    batchSize = remaining;
                }

                duration = activity.EvaluateComparison( context, this, true );
                lastDuration = activity.GetCurrentDuration();
                if ( double.IsNaN( lastDuration ) )
                {
                    lastDuration = duration;
                }
            }
            double previousChange = totalChange;
            if ( batchCount > 0 )
            {
                int remainder;
                // Each full batch costs one GetDuration call, and a leftover partial batch is
                // priced by setting batchSize to the remainder for one call. Example: 10 items at
                // 4 per batch give 2 full batches plus one batch of 2.
                double shareOfChange = Math.DivRem( remaining, batchSize, out remainder ) * activity.GetDuration( context, this, true );
                if ( remainder > 0 )
                {
                    int savedBatchSize = batchSize;
                    batchSize = remainder;
                    shareOfChange += activity.GetDuration( context, this, true );
                    batchSize = savedBatchSize;
                }
                totalChange += shareOfChange;

                // For balking, the projected work is laid over the resource's schedule from
                // lastMove. Spans with a positive rate use up work by their cost, and other spans
                // add their cost as waiting time, until the work is used up or the total becomes
                // infinite.
                if ( forUoSBalking == true && tracker.GetStatistics() != null )
                {
                    Schedules.ScheduleCursor changes = tracker.GetStatistics().CursorAt( lastMove );
                    while ( shareOfChange > 0 )
                    {
                        Schedules.RateSpan change = changes.Next();
                        if ( change.Rate() > 0 )
                        {
                            if ( change.Cost() >= shareOfChange )
                            {
                                shareOfChange = 0;
                            }
                            else
                            {
                                shareOfChange -= change.Cost();
                            }
                        }
                        else
                        {
                            totalChange += change.Cost();
                            if ( double.IsPositiveInfinity( totalChange ) )
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // finalTime moves forward only by what this call projected beyond the time already
            // spent, because a started segment's finalTime is already the current time.
            finalTime = finalTime + ( totalChange - previousChange );
            return totalChange;
        }
        /// <summary>
        /// Returns the segment to its constructed state so RunTracker can attach it again in a
        /// later rental.
        /// </summary>
        internal void Reset()
        {
            tracker = null;
            activity = null;
            startTime = double.NaN;
            elapsed = 0.0;
            batchSize = 0;
            remaining = 0;
            batchCount = 0;
            batchIndex = 0;
            batchStart = double.NaN;
            duration = double.NaN;
            lastDuration = double.NaN;
            totalCost = 0.0;
        }
    }
}
