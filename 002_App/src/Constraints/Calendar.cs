/*
 * Runs a simulated clock, measured in hours from a start time, and fires CalendarEvent callbacks
 * in time order. Events due later wait in a priority heap keyed by hours. Events due at the
 * current hour go to a ready queue. When the ready queue is empty, Step moves currentHours to the
 * earliest heap time and moves every event at that time into the ready queue, then fires one item.
 * RunWithLimits drives RunLoop either directly or through an ExecutionQueue, depending on the
 * dispatch mode, and calls a caller-supplied pump callback when a step, time or cancellation
 * threshold is reached. Unless the calendar is held, a clock event placed at the duration calls
 * Stop, so a run ends at the end time.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Scheduling;
using Support;
namespace Constraints {
    internal class Calendar {
        private readonly EventHeapAdapter heap = new EventHeapAdapter();
        private readonly BucketQueue readyQueue = new BucketQueue();
        /// <summary>
        /// Lifetime is exposed but not read here; accessScope, while any scope from
        /// AcquireExternalScope is open, lets HasAccess and CanAccessFromCurrentThread return true
        /// on any thread.
        /// </summary>
        public readonly NestingCounter Lifetime = new NestingCounter(null);
        private readonly NestingCounter accessScope = new NestingCounter(null);
        private Stopwatch yieldStopwatch = new Stopwatch();
        private readonly Stopwatch realTimeStopwatch = new Stopwatch();
        private bool stopped;
        private bool held;
        /// <summary>
        /// Tie-break stamp given to every item entering the heap or ready queue; Reset sets it back
        /// to 0 and NextSequence renumbers everything before it would wrap.
        /// </summary>
        private ulong sequenceCounter;
        /// <summary>
        /// durationHours is the end time's offset from startTime, and the clock event's priority;
        /// currentHours is simulated time elapsed since startTime.
        /// </summary>
        private double durationHours;
        private double currentHours;
        /// <summary>
        /// Cached priority of the heap's top, refreshed by every heap insert, removal and
        /// reposition; Reset sets it to double.MaxValue.
        /// </summary>
        private double nextEventHours;
        private DateTime startTime;
        private DateTime endTime;
        private CalendarEvent clockEvent;
        /// <summary>
        /// Number of heap entries whose mode is Change0 (normalCount) or Change2 (change2Count);
        /// Step uses them to decide whether anything is left worth advancing time for.
        /// </summary>
        private int normalCount;
        private int change2Count;
        private volatile bool running;
        /// <summary>
        /// Steps allowed between pumps; int.MaxValue turns step counting off in YieldIfNeeded.
        /// </summary>
        private int maxSteps = int.MaxValue;
        private EventPool pool;
        private object pendingResult;
        private int dispatchCount;
        private CalendarEvent firingEvent;
        private bool gated;
        private int stepCount;
        private Func<bool> pollExternal;
        private int reentrancyDepth;
        private readonly DispatchMode dispatchMode;
        private readonly ConcurrentQueue<Action> deferredActions = new ConcurrentQueue<Action>();
        private ExecutionQueue executionQueue;
        /// <summary>
        /// ManagedThreadId of the constructing thread, which HasAccess and
        /// CanAccessFromCurrentThread compare against when no execution queue exists.
        /// </summary>
        private int ownerThreadId;
        /// <summary>
        /// 0 or 1, written with Interlocked; RequestWake sets it, and Complete clears it.
        /// </summary>
        private int wakeRequested;
        private TableOption clockState;
        /// <summary>
        /// Pump interval in Stopwatch ticks, derived from the RunWithLimits timeout; null disables
        /// time-based pumping.
        /// </summary>
        private long? yieldIntervalTicks;
        /// <summary>
        /// Simulated hours at the moment the real-time stopwatch was last restarted; RunLoop adds
        /// wall-clock elapsed hours to it.
        /// </summary>
        private double realTimeBaseHours;
        private ProfilerHost tracer;
        /// <summary>
        /// The pool is created first because SetEndTime and SetHeld both reach RefreshClockEvent,
        /// which rents from it. currentHours is still 0 here, so CurrentTime equals start. Without
        /// hold, an end before start therefore makes SetEndTime throw; with hold, the end is raised
        /// to start instead.
        /// </summary>
        public Calendar(DateTime start, DateTime end, bool hold, Func<bool> externalPoll, DispatchMode mode) {
            SetPool(new EventPool(this));
            ownerThreadId = Thread.CurrentThread.ManagedThreadId;
            startTime = start;
            if (hold) {
                end = new DateTime(Math.Max(end.Ticks, startTime.Ticks));
            }
            SetEndTime(end);
            SetHeld(hold);
            pollExternal = externalPoll;
            dispatchMode = mode;
            // Reset clears the clock event that the setters above may have created, then places a
            // fresh one.
            Reset();
        }
        public DispatchMode GetDispatchMode() {
            return dispatchMode;
        }
        /// <summary>
        /// Returns the calendar to hour 0 with empty queues and zeroed counters and stamps. The
        /// clockState is replaced only when an option is passed.
        /// </summary>
        public void Reset(TableOption? option = null) {
            currentHours = 0;
            nextEventHours = double.MaxValue;
            running = false;
            pendingResult = null;
            normalCount = 0;
            change2Count = 0;
            heap.Clear();
            readyQueue.Clear();
            clockEvent = null;
            stopped = false;
            sequenceCounter = 0;
            dispatchCount = 0;
            gated = false;
            // Must run after the heap is cleared and clockEvent is nulled, so that a new clock
            // event is rented and scheduled at durationHours when not held.
            RefreshClockEvent();
            firingEvent = null;
            if (option != null) {
                clockState = (TableOption)option;
            }
        }
        public enum DispatchMode {
            Immediate,
            Deferred
        }
        public static class ProcessingDefaults {
            public const int FirstValue = 0;
            public const int SecondValue = 1;
        }
        public EventPool Pool() {
            return pool;
        }
        private void SetPool(EventPool value) {
            pool = value;
        }
        internal CalendarEvent FiringEvent {
            get {
                return firingEvent;
            }
        }
        public int QueuedCount() {
            return heap.Count;
        }
        public bool HasQueuedEvents() {
            return heap.Count > 0;
        }
        public CalendarEvent ClockEvent {
            get {
                return clockEvent;
            }
        }
        /// <summary>
        /// True when the ready queue is empty and no Change0 entries remain in the heap; Change2
        /// and other modes in the heap do not count.
        /// </summary>
        public bool IsIdle() {
            return normalCount + readyQueue.Count() <= 0;
        }
        public double CurrentHours() {
            return currentHours;
        }
        public bool IsHeld() {
            return held;
        }
        /// <summary>
        /// Releasing a hold throws if the current time is already past the end time; either way
        /// RefreshClockEvent then adds or removes the clock event to match.
        /// </summary>
        public void SetHeld(bool value) {
            if (!value) {
                if (EndTime() < CurrentTime()) {
                    throw new InvalidOperationException();
                }
            }
            held = value;
            RefreshClockEvent();
        }
        /// <summary>
        /// Saturates to DateTime.MaxValue instead of overflowing, both when the hours exceed the
        /// TimeSpan range and when start plus elapsed would pass DateTime.MaxValue.
        /// </summary>
        public DateTime CurrentTime() {
            if (currentHours > TimeSpan.MaxValue.TotalHours) {
                return DateTime.MaxValue;
            }
            var elapsed = TimeConversion.HoursToTimeSpan(currentHours);
            var remaining = DateTime.MaxValue - startTime;
            if (elapsed > remaining) {
                return DateTime.MaxValue;
            }
            return startTime + elapsed;
        }
        private TimeSpan GetDuration() {
            return TimeConversion.HoursToTimeSpan(durationHours);
        }
        public DateTime StartTime() {
            return startTime;
        }
        /// <summary>
        /// Moves the end time with the start so the duration stays fixed, clamped at
        /// DateTime.MaxValue; the clock event's priority is durationHours, which does not change.
        /// </summary>
        public void SetStartTime(DateTime value) {
            startTime = value;
            var duration = GetDuration();
            var remaining = DateTime.MaxValue - startTime;
            if (duration > remaining) {
                endTime = DateTime.MaxValue;
                return;
            }
            endTime = startTime + duration;
        }
        public DateTime EndTime() {
            return endTime;
        }
        /// <summary>
        /// Rejects an end before the current simulated time. Otherwise it derives durationHours
        /// from start, so a start of 08:00 and an end of 20:00 the same day give 12.0, and moves
        /// the clock event there.
        /// </summary>
        public void SetEndTime(DateTime value) {
            if (value < CurrentTime()) {
                throw new InvalidOperationException();
            }
            endTime = value;
            var span = endTime - startTime;
            durationHours = span.TotalHours;
            RefreshClockEvent();
        }
        public DateTime HoursToDateTime(double hours) {
            return StartTime() + TimeConversion.HoursToTimeSpan(hours);
        }
        /// <summary>
        /// Returns false with DateTime.MinValue for NaN, infinite hours or a conversion that throws
        /// OverflowException, so callers can test instead of catching.
        /// </summary>
        public bool TryHoursToDateTime(double hours, out DateTime result) {
            if (double.IsNaN(hours) || double.IsInfinity(hours)) {
                result = DateTime.MinValue;
                return false;
            }
            try {
                result = HoursToDateTime(hours);
            } catch (OverflowException) {
                result = DateTime.MinValue;
                return false;
            }
            return true;
        }
        public double DurationHours() {
            return durationHours;
        }
        /// <summary>
        /// Derives the end time from the new duration, clamped to DateTime.MaxValue, then moves the
        /// clock event to the new hour.
        /// </summary>
        public void SetDurationHours(double value) {
            durationHours = value;
            var duration = GetDuration();
            var remaining = DateTime.MaxValue - startTime;
            if (duration > remaining) {
                endTime = DateTime.MaxValue;
            } else {
                endTime = startTime + duration;
            }
            RefreshClockEvent();
        }
        public int DispatchCount() {
            return dispatchCount;
        }
        public void SetGated(bool value) {
            gated = value;
        }
        /// <summary>
        /// Keeps at most one clock event, calling Stop at durationHours. When not held and the
        /// duration is not already behind currentHours, it rents and schedules one with kind 1, or
        /// reprioritises the existing one with Reposition, and recomputes endTime. When held, it
        /// unschedules and forgets the event.
        /// </summary>
        private void RefreshClockEvent() {
            if (!IsHeld()) {
                if (durationHours >= currentHours) {
                    if (clockEvent == null) {
                        clockEvent = Pool().Rent();
                        clockEvent.SetCallback(new TableRowHandler(Stop));
                        clockEvent.SetKind(1);
                        clockEvent.SetPriority(durationHours);
                        clockEvent.SetPayload(null);
                        Schedule(clockEvent);
                    } else {
                        clockEvent.SetPriority(durationHours);
                        Reposition(clockEvent);
                    }
                    var duration = GetDuration();
                    var remaining = DateTime.MaxValue - startTime;
                    if (duration > remaining) {
                        endTime = DateTime.MaxValue;
                    } else {
                        endTime = startTime + duration;
                    }
                }
            } else if (clockEvent != null) {
                Unschedule(clockEvent);
                clockEvent = null;
            }
            // Clears stopped when the calendar is held or the end is still ahead, so changing the
            // end time or hold lets a stopped calendar run again.
            if (IsHeld() || endTime > CurrentTime()) {
                stopped = false;
            }
        }
        public int ReentrancyDepth() {
            return reentrancyDepth;
        }
        /// <summary>
        /// Does nothing outside RunWithLimits, which is the only place pumpCallback is set. Inside,
        /// the callback runs within the tracer's external scope unless the execution queue's
        /// Terminate returns true.
        /// </summary>
        internal void Pump() {
            if (pumpCallback != null) {
                using (Tracer?.BeginExternalScope()) {
                    if (executionQueue == null || !executionQueue.Terminate()) {
                        InvokePumpCallback();
                    }
                }
            }
        }
        public delegate void PumpCallback();
        private PumpCallback pumpCallback;
        private bool pumping;
        /// <summary>
        /// The pumping flag keeps the callback from nesting in itself, and RunWithLimits also
        /// returns at once while it is set. reentrancyDepth counts every call, including ones
        /// refused because a pump is in progress.
        /// </summary>
        private void InvokePumpCallback() {
            reentrancyDepth++;
            if (pumping) {
                return;
            }
            pumping = true;
            try {
                pumpCallback?.Invoke();
            } finally {
                pumping = false;
            }
        }
        public void Flush() {
            Pump();
            ResetYieldCounters();
        }
        /// <summary>
        /// Dispose the returned scope to end the any-thread access it grants.
        /// </summary>
        public NestingCounter.CounterScope AcquireExternalScope() {
            return accessScope.CreateScope();
        }
        /// <summary>
        /// With an execution queue present, only its executing thread passes here, whereas
        /// HasAccess also accepts the owner thread.
        /// </summary>
        public bool CanAccessFromCurrentThread() {
            if (accessScope.IsActive) {
                return true;
            }
            if (executionQueue == null) {
                return Thread.CurrentThread.ManagedThreadId == ownerThreadId;
            }
            return executionQueue.IsExecutingThread();
        }
        private bool HasAccess() {
            if (accessScope.IsActive) {
                return true;
            }
            var onOwnerThread = Thread.CurrentThread.ManagedThreadId == ownerThreadId;
            if (executionQueue == null) {
                return onOwnerThread;
            }
            return onOwnerThread || executionQueue.IsExecutingThread();
        }
        public void EnsureAccess<TException>() where TException : Exception, new() {
            if (!HasAccess()) {
                throw new TException();
            }
        }
        /// <summary>
        /// Creates the execution queue on first use. work reports whether the queue has finished:
        /// if so, it is disposed; if not, it is kept for the next call. On an exception the queue
        /// is closed with the error, any error from Close is swallowed, the original is rethrown
        /// and the queue is disposed by the finally block.
        /// </summary>
        private void RunOnQueue(Func<ExecutionQueue, bool> work) {
            if (executionQueue == null) {
                Interlocked.Exchange(ref executionQueue, new ExecutionQueue(this));
            }
            var finished = false;
            try {
                finished = work.Invoke(executionQueue);
                return;
            } catch (Exception error) {
                finished = true;
                try {
                    executionQueue.Close(error);
                } catch {
                }
                throw;
            }
            finally {
                if (finished) {
                    DisposeQueue();
                }
            }
        }
        /// <summary>
        /// Immediate mode invokes the action inline; Deferred starts it through the execution
        /// queue. running is true only for the duration.
        /// </summary>
        public void Execute(Action action) {
            running = true;
            try {
                switch (GetDispatchMode()) {
                case DispatchMode.Immediate:
                    action?.Invoke();
                    break;
                case DispatchMode.Deferred:
                    RunOnQueue(x => x.Start(action));
                    break;
                }
            }
            finally {
                running = false;
            }
        }
        public void Run() {
            RunWithLimits(null, int.MaxValue);
        }
        /// <summary>
        /// Returns without effect when called from inside the pump callback. A timeout is turned
        /// into Stopwatch ticks: for example, 0.5 seconds at a Frequency of 10,000,000 gives
        /// 5,000,000 ticks. pumpCallback is cleared in finally, so later Pump calls do nothing.
        /// </summary>
        public void RunWithLimits(PumpCallback callback, int limit, CancellationToken token = default(CancellationToken), TimeSpan? timeout = null, TableOption option = TableOption.Option0) {
            if (pumping) {
                return;
            }
            stepCount = 0;
            maxSteps = limit;
            pumpCallback = callback;
            yieldIntervalTicks = null;
            if (timeout != null) {
                yieldIntervalTicks = (long)((timeout.Value.TotalSeconds) * Stopwatch.Frequency);
            }
            clockState = option;
            pendingResult = null;
            running = true;
            try {
                switch (GetDispatchMode()) {
                case DispatchMode.Immediate:
                    RunLoop(token);
                    break;
                case DispatchMode.Deferred:
                    RunOnQueue(x => x.Run(token));
                    break;
                }
            }
            finally {
                pumpCallback = null;
            }
        }
        public enum ShiftMode {
            None,
            Before,
            After
        }
        private Stopwatch RealTimeStopwatch() {
            return realTimeStopwatch;
        }
        private double RealTimeBase() {
            return realTimeBaseHours;
        }
        private void SetRealTimeBase(double value) {
            realTimeBaseHours = value;
        }
        public TableOption CurrentClockState() {
            return clockState;
        }
        /// <summary>
        /// Only an actual change re-anchors real time, so setting the same state again does not
        /// restart the stopwatch.
        /// </summary>
        public void SetClockState(TableOption value) {
            if (clockState != value) {
                clockState = value;
                ResetCachedTime();
            }
        }
        /// <summary>
        /// In Option1, the stopwatch is restarted and pinned to the current simulated hour, so
        /// later real elapsed time is added from here.
        /// </summary>
        internal void ResetCachedTime() {
            if (clockState == TableOption.Option1) {
                RealTimeStopwatch().Restart();
                SetRealTimeBase(CurrentHours());
            }
        }
        /// <summary>
        /// Each pass first, in Option1, lets simulated time follow the wall clock up to but not
        /// past the next heap event. It then runs actions queued by TryDefer and fires at most one
        /// step. For example, with a base of 2.0 h, 0.25 h of real time elapsed and the next event
        /// at 3.0, currentHours becomes 2.25, and with nothing ready no step is taken. Outside
        /// Option1, realTimeHours stays NaN, so every comparison is false and a step always runs.
        /// </summary>
        internal void RunLoop(CancellationToken token = default(CancellationToken)) {
            yieldStopwatch.Restart();
            ResetCachedTime();
            while (running) {
                var realTimeHours = double.NaN;
                if (clockState == TableOption.Option1) {
                    realTimeHours = RealTimeBase() + RealTimeStopwatch().Elapsed.TotalHours;
                    if (realTimeHours < nextEventHours) {
                        currentHours = realTimeHours;
                    }
                }
                while (deferredActions.TryDequeue(out var action)) {
                    action?.Invoke();
                }
                var shouldStep = true;
                if (clockState == TableOption.Option1 && realTimeHours < nextEventHours && readyQueue.Count() == 0) {
                    shouldStep = false;
                }
                // Halted stops the calendar and leaves. Continue, with a wake pending, completes
                // the run. Finished falls through, so the loop goes on as long as running stays
                // true.
                switch (shouldStep ? Step(token) : StepResult.Finished) {
                case StepResult.Halted:
                    Stop(null);
                    return;
                case StepResult.Continue:
                    if (wakeRequested == 1) {
                        Complete(null, null);
                    }

                    break;
                }
                YieldIfNeeded(token);
            }
        }
        private void ResetYieldCounters() {
            stepCount = 0;
            if (yieldIntervalTicks != null) {
                yieldStopwatch.Restart();
            }
        }
        /// <summary>
        /// Pumps when the step limit is reached (counted only when maxSteps is below int.MaxValue),
        /// when cancellation is requested, or when the tick interval has passed. For example, with
        /// maxSteps 100, the 100th call pumps and stepCount returns to 0. Cancellation only causes
        /// a pump; the loop ends only when running is cleared.
        /// </summary>
        private void YieldIfNeeded(CancellationToken token = default(CancellationToken)) {
            var due = (maxSteps < int.MaxValue && ++stepCount >= maxSteps) || token.IsCancellationRequested || (yieldIntervalTicks != null && yieldStopwatch.ElapsedTicks > yieldIntervalTicks);
            if (due) {
                Pump();
                ResetYieldCounters();
            }
        }
        /// <summary>
        /// Only the execution queue's executing thread can yield, and only time-based pumping is
        /// checked here, not the step limit.
        /// </summary>
        public void Yield() {
            if (executionQueue == null) {
                return;
            }
            if (!executionQueue.IsExecutingThread()) {
                return;
            }
            if (yieldIntervalTicks != null) {
                YieldIfNeeded();
            }
        }
        private void DisposeQueue() {
            executionQueue?.Dispose();
            Interlocked.Exchange(ref executionQueue, null);
        }
        /// <summary>
        /// Closes the queue with no error, then drops it, so later calls run without a queue until
        /// RunOnQueue creates a new one.
        /// </summary>
        public void CancelScope() {
            executionQueue?.Close(null);
            DisposeQueue();
        }
        /// <summary>
        /// With a queue, the action is handed to the owner thread; without one, it runs
        /// synchronously on the caller's thread.
        /// </summary>
        public void Post(Action action) {
            if (executionQueue != null) {
                executionQueue.InvokeOnOwner(action);
            } else {
                action();
            }
        }
        /// <summary>
        /// Negative values become 0, and with 0 every YieldIfNeeded call pumps, since ++stepCount
        /// &gt;= 0 always holds.
        /// </summary>
        public void SetMaxSteps(int value) {
            maxSteps = Math.Max(0, value);
        }
        public ProfilerHost Tracer {
            get {
                return tracer;
            }

            set {
                tracer = value;
            }
        }
        /// <summary>
        /// Queues the action only while running; RunLoop runs it at the start of its next pass.
        /// When the calendar is not running, returns false and drops the action.
        /// </summary>
        public bool TryDefer(Action action) {
            if (running) {
                deferredActions.Enqueue(action);
                return true;
            }
            return false;
        }
        /// <summary>
        /// With nothing ready and no external work, Step reports Halted if the heap is empty, if no
        /// Change0 event remains (ungated), if every heap entry is Change2 (gated), or if the next
        /// time is infinite. Otherwise it jumps currentHours to the next event time and moves every
        /// heap event at exactly that hour into the ready queue, marking each one with position -1.
        /// </summary>
        private StepResult Step(CancellationToken token = default(CancellationToken)) {
            if (readyQueue.Count() == 0) {
                var hasExternalWork = pollExternal.Invoke();
                if (!hasExternalWork) {
                    if (heap.Count == 0 || (!gated && normalCount == 0) || (gated && change2Count == heap.Count) || double.IsInfinity(nextEventHours)) {
                        return StepResult.Halted;
                    }
                    currentHours = nextEventHours;
                    while (currentHours == nextEventHours) {
                        var next = PopNextEvent();
                        if (next != null) {
                            next.SetHeapPosition(-1);
                            readyQueue.Enqueue(next, true);
                        }
                    }
                }
            }
            // The dequeued item is no longer scheduled. From here on, Unschedule ignores it unless
            // it is scheduled again.
            var item = readyQueue.Dequeue();
            item.SetScheduled(false);
            // A pinned item does not fire while heap events remain at the current hour; it is
            // force-inserted back into the heap at that hour and the step reports Continue.
            if (item.IsPinned() && nextEventHours == currentHours) {
                Insert(item, InsertMode.Forced);
                return StepResult.Continue;
            }
            // FiringEvent stays set during the callback so that EventPool.Rent never hands out the
            // event that is currently firing.
            firingEvent = item;
            dispatchCount++;
            // The execution queue gets the first chance to run the item; if it declines, or no
            // queue exists, the callback is invoked inline inside a tracer scope.
            if (executionQueue == null || !executionQueue.Execute(item)) {
                using (Tracer?.BeginScope("[Calendar Event]", null)) {
                    item.Callback()?.Invoke(item);
                }
            }
            firingEvent = null;
            // Active items are reset and returned to the pool after firing, so callers should not
            // keep using an event once it has fired unless they deactivate it.
            if (item.IsActive()) {
                Pool().Return(item);
            }
            if (item.Mode() != TableChangeKind.Change0) {
                return StepResult.Finished;
            }
            return StepResult.Continue;
        }
        /// <summary>
        /// Places a kind-5 event at the given hour whose callback only calls Halt, then runs. The
        /// loop runs until that event halts it or something else ends the run. An hour equal to the
        /// current one goes straight to the ready queue.
        /// </summary>
        public void ScheduleHours(double hours) {
            var item = Pool().Rent();
            item.SetPriority(hours);
            item.SetKind(5);
            item.SetPayload(null);
            item.SetCallback(new TableRowHandler(Halt));
            Schedule(item);
            Run();
        }
        /// <summary>
        /// Ignored on a non-owner thread while a queue exists. Otherwise it sets the wake flag and
        /// runs, so RunLoop completes after the next step that reports Continue.
        /// </summary>
        public void RequestWake() {
            if (executionQueue != null && !executionQueue.IsOnOwnerThread()) {
                return;
            }
            Interlocked.Exchange(ref wakeRequested, 1);
            Run();
        }
        /// <summary>
        /// With a queue, Complete halts and stores the result, suspends the queue and returns true
        /// without invoking the action. Without one, it invokes the action, then halts and stores
        /// the result, and returns false. Both paths count as a dispatch.
        /// </summary>
        public bool Complete(Action action, object result) {
            Interlocked.Exchange(ref wakeRequested, 0);
            if (executionQueue != null) {
                Finish(result);
                executionQueue?.Suspend();
                dispatchCount++;
                return true;
            }
            action?.Invoke();
            Finish(result);
            dispatchCount++;
            return false;
        }
        /// <summary>
        /// A null result leaves any earlier pending result in place.
        /// </summary>
        private void Finish(object result) {
            Halt(null);
            if (result != null) {
                pendingResult = result;
            }
        }
        /// <summary>
        /// Only clears running; unlike Stop, it keeps the pending result, the stopped flag and the
        /// clock event.
        /// </summary>
        public void Halt(object state) {
            running = false;
        }
        /// <summary>
        /// Used as the clock event's callback. It also forgets clockEvent, so the next
        /// RefreshClockEvent rents a new one.
        /// </summary>
        public void Stop(object state) {
            running = false;
            pendingResult = null;
            stopped = true;
            clockEvent = null;
        }
        public bool IsStopped() {
            return stopped;
        }
        [Flags]
        private enum StepResult {
            Finished,
            Halted = 1 << 0,
            Continue = 1 << 1
        }
        public bool IsBusy() {
            return running || pumping;
        }
        public bool HasPendingResult() {
            return pendingResult != null;
        }
        public object PendingResult {
            get {
                return pendingResult;
            }
        }
        public CalendarEvent GetQueuedEvent(int index) {
            return heap.ItemAt(index);
        }
        public void Schedule(CalendarEvent item) {
            Insert(item, InsertMode.Standard);
        }

        private enum InsertMode {
            Standard,
            Forced
        }

        /// <summary>
        /// Items with a NaN priority are silently ignored. A standard insert at the current hour
        /// goes to the ready queue, while Forced keeps it in the heap. Heap entries update the
        /// per-mode counters, get a fresh stamp, and refresh nextEventHours from the new top.
        /// </summary>
        private void Insert(CalendarEvent item, InsertMode insertMode) {
            if (double.IsNaN(item.Priority())) {
                return;
            }
            if (item.Priority() == CurrentHours() && insertMode != InsertMode.Forced) {
                EnqueueReady(item);
                return;
            }
            ExecutionQueue.ApplySuspendPolicy(GetDispatchMode(), executionQueue, this, item);
            switch (item.Mode()) {
            case TableChangeKind.Change0:
                normalCount++;
                break;
            case TableChangeKind.Change2:
                change2Count++;
                break;
            }
            item.SetSequence(NextSequence());
            item.SetScheduled(true);
            var top = heap.Enqueue(item);
            nextEventHours = top.Priority();
        }
        /// <summary>
        /// The kind value set by this and the following schedule helpers is the first key of
        /// CalendarEvent.CompareTo.
        /// </summary>
        public void ScheduleUrgent(CalendarEvent item) {
            item.SetKind(2);
            Schedule(item);
        }
        public void ScheduleNormal(CalendarEvent item) {
            item.SetKind(1);
            Schedule(item);
        }
        public void ScheduleDeferred(CalendarEvent item) {
            item.SetKind(4);
            Schedule(item);
        }
        private bool IsShifted(ShiftMode shift) {
            return shift == ShiftMode.Before || shift == ShiftMode.After;
        }
        private bool IsShiftedAfter(ShiftMode shift) {
            return shift == ShiftMode.After;
        }
        public void ScheduleFinal(CalendarEvent item) {
            item.SetKind(5);
            EnqueueReady(item);
        }
        public void ScheduleDeferredNow(CalendarEvent item) {
            item.SetKind(4);
            EnqueueReady(item);
        }
        /// <summary>
        /// Before or After force the item into the heap at the current hour, and After also pins it
        /// so Step holds it back while other heap events share that hour. None sends it to the
        /// ready queue as kind 4.
        /// </summary>
        public void ScheduleShifted(CalendarEvent item, ShiftMode shift) {
            if (IsShifted(shift)) {
                item.SetPriority(CurrentHours());
                item.SetKind(4);
                item.SetPinned(IsShiftedAfter(shift));
                Insert(item, InsertMode.Forced);
            } else {
                ScheduleDeferredNow(item);
            }
        }
        public void ScheduleUrgentNow(CalendarEvent item) {
            item.SetKind(2);
            EnqueueReady(item);
        }
        public void ScheduleNormalNow(CalendarEvent item) {
            item.SetKind(1);
            EnqueueReady(item);
        }
        public void ScheduleShiftedNormal(CalendarEvent item, ShiftMode shift) {
            if (IsShifted(shift)) {
                item.SetPriority(CurrentHours());
                item.SetKind(1);
                item.SetPinned(IsShiftedAfter(shift));
                Insert(item, InsertMode.Forced);
            } else {
                ScheduleNormalNow(item);
            }
        }
        public void ScheduleImmediate(CalendarEvent item) {
            item.SetKind(0);
            EnqueueReady(item);
        }
        /// <summary>
        /// Rents a kind-1 event due at the current hour; with a shift it goes into the heap like
        /// ScheduleShiftedNormal, otherwise into the ready queue.
        /// </summary>
        public void ScheduleCallback(object payload, TableRowHandler handler, ShiftMode shift = ShiftMode.None) {
            var item = Pool().Rent();
            item.SetKind(1);
            item.SetPayload(payload);
            item.SetCallback(handler);
            item.SetPriority(CurrentHours());
            if (IsShifted(shift)) {
                item.SetPinned(IsShiftedAfter(shift));
                Insert(item, InsertMode.Forced);
            } else {
                ScheduleNormalNow(item);
            }
        }
        public void ScheduleCallbackImmediate(object payload, TableRowHandler handler) {
            var item = Pool().Rent();
            item.SetKind(0);
            item.SetPayload(payload);
            item.SetCallback(handler);
            ScheduleImmediate(item);
        }
        /// <summary>
        /// Overwrites the priority with the current hour whatever it was before, and sets heap
        /// position -1, which Unschedule and Reposition read as meaning the item is in the ready
        /// queue.
        /// </summary>
        public void EnqueueReady(CalendarEvent item) {
            ExecutionQueue.ApplySuspendPolicy(GetDispatchMode(), executionQueue, this, item);
            item.SetSequence(NextSequence());
            item.SetPriority(currentHours);
            item.SetHeapPosition(-1);
            item.SetScheduled(true);
            readyQueue.Enqueue(item, false);
        }
        /// <summary>
        /// Same as the other shifted helpers, but the item's kind is left unchanged.
        /// </summary>
        public void ScheduleShiftedKeep(CalendarEvent item, ShiftMode shift) {
            if (IsShifted(shift)) {
                item.SetPriority(CurrentHours());
                item.SetPinned(IsShiftedAfter(shift));
                Insert(item, InsertMode.Forced);
            } else {
                EnqueueReady(item);
            }
        }
        public bool HasPendingHeap() {
            return !heap.IsNormalized;
        }
        /// <summary>
        /// heap.Dequeue also writes the new top's priority into nextEventHours, and the mode
        /// counters are decremented to stay in step with the heap.
        /// </summary>
        public CalendarEvent PopNextEvent() {
            if (heap.Count == 0) {
                return null;
            }
            var item = heap.Dequeue(out nextEventHours);
            switch (item.Mode()) {
            case TableChangeKind.Change0:
                normalCount--;
                break;
            case TableChangeKind.Change2:
                change2Count--;
                break;
            }
            return item;
        }
        /// <summary>
        /// Items not marked scheduled are ignored. Heap removals also update the counters and
        /// nextEventHours; ready-queue items are only removed.
        /// </summary>
        public void Unschedule(CalendarEvent item) {
            if (!item.IsScheduled()) {
                return;
            }
            item.SetScheduled(false);
            if (item.HeapPosition() == -1) {
                readyQueue.Remove(item);
            } else {
                switch (item.Mode()) {
                case TableChangeKind.Change0:
                    normalCount--;
                    break;
                case TableChangeKind.Change2:
                    change2Count--;
                    break;
                }
                heap.Remove(item, out nextEventHours);
            }
        }
        /// <summary>
        /// Call after changing an item's priority. A ready item is taken out and rescheduled, so it
        /// lands in the heap or back in the ready queue depending on its new hour. Other negative
        /// positions, such as the -2 of a reset event, are ignored; heap items are bubbled and the
        /// cached next time refreshed.
        /// </summary>
        public void Reposition(CalendarEvent item) {
            var position = item.HeapPosition();
            if (position == -1) {
                readyQueue.Remove(item);
                Schedule(item);
                return;
            }
            if (position < 0) {
                return;
            }
            heap.BubbleUp(item, out nextEventHours);
        }

        /// <summary>
        /// Before the stamp would wrap at ulong.MaxValue, every queued item is renumbered from 0 so
        /// new stamps continue after them.
        /// </summary>
        private ulong NextSequence() {
            if (sequenceCounter == ulong.MaxValue) {
                Resequence();
            }
            return ++sequenceCounter;
        }
        /// <summary>
        /// Ready-queue items are stamped first, starting from 0, and heap items follow from
        /// wherever that count left off.
        /// </summary>
        private void Resequence() {
            sequenceCounter = 0;
            readyQueue.AssignSequence(ref sequenceCounter);
            var ordered = new System.Collections.Generic.List<CalendarEvent>(heap.Items);
            ordered.Sort();
            for (var index = ordered.Count - 1; index >= 0; index--) {
                var item = heap.Items[index];
                item?.SetSequence(sequenceCounter++);
            }
        }
    }
}
