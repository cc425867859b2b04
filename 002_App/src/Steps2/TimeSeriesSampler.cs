/*
 * Walks a list of HistogramBin intervals laid end to end from an origin time, moving one pooled
 * calendar timer from segment to segment and raising events along the way. The constructor builds
 * running totals of pulse counts and durations and, when there are bins, schedules the first
 * segment. Each time the timer fires, OnTimerFired raises sampleRecorded for the segment just
 * ended. ScheduleNext then steps to the next repeat or bin, sets the timer to that segment's end,
 * and raises positionAdvanced when the new segment has a pulse number. A cyclic series wraps to
 * the first bin; otherwise it stops after the last.
 */
namespace Steps2 {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using Constraints;
    using Scheduling;
    
    
    #pragma warning disable
    internal class TimeSeriesSampler : object {
        
        private readonly Calendar calendar;

        private readonly double origin;

        private readonly ReadOnlyListView<HistogramBin> intervals;

        /// <summary>
        /// Running pulse-count totals per bin, clamped at int.MaxValue. They turn a pulse number
        /// local to a bin into a series-wide index.
        /// </summary>
        private readonly int[] cumulativeCounts;

        /// <summary>
        /// Running end offset of each bin from the origin. For example, lengths 2 and 4 give [2,
        /// 6].
        /// </summary>
        private readonly double[] cumulativeDurations;

        private readonly bool cyclic;

        /// <summary>
        /// Null when there are no bins, because the timer is only rented in that case.
        /// </summary>
        private readonly CalendarEvent timerEvent;

        /// <summary>
        /// Current bin, repeat and time. It is Empty before the first lookup and again after a
        /// non-cyclic series runs out.
        /// </summary>
        private TimeSeriesSampler.SeriesPosition position = TimeSeriesSampler.SeriesPosition.Empty();

        /// <summary>
        /// Series-wide pulse index of the current segment, or 0 for a segment without one. It is
        /// cleared on every step.
        /// </summary>
        private int currentIndex;

        private double accumulatedTime = double.NaN;

        private System.EventHandler positionAdvanced;

        private System.EventHandler sampleRecorded;

        public TimeSeriesSampler(Calendar calendar, double origin, System.Collections.Generic.List<HistogramBin> intervals, bool cyclic) {
            this.calendar = calendar;
            this.origin = origin;
            this.intervals = ReadOnlyListExtensions.AsReadOnly<HistogramBin>(intervals);
            cumulativeCounts = new int[this.Intervals().Count];
            cumulativeDurations = new double[this.Intervals().Count];
            long totalCount = ((long)0);
            double totalDuration = 0D;
            int i = 0;
            for (
            ; (i < this.Intervals().Count); 
            ) {
                totalCount = (totalCount + this.Intervals()[i].GetPulseCount());
                // Clamping keeps the int cast from overflowing when the combined counts exceed
                // int.MaxValue.
                totalCount = System.Math.Min(totalCount, ((long)int.MaxValue));
                cumulativeCounts[i] = ((int)(totalCount));
                totalDuration = (totalDuration + this.Intervals()[i].GetTotalLength());
                cumulativeDurations[i] = totalDuration;
                i = (i + 1);
            }
            
            this.cyclic = cyclic;
            if ((this.Intervals().Count > 0)) {
                timerEvent = this.calendar.Pool().Rent();
                timerEvent.SetCallback(new TableRowHandler(this.OnTimerFired));
                timerEvent.SetActive(false);
                this.ScheduleNext();
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double Origin() {
            return origin;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ReadOnlyListView<HistogramBin> Intervals() {
            return intervals;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int TotalCount() {
            if ((cumulativeCounts.Length == 0)) {
                return 0;
            }
            return cumulativeCounts[(cumulativeCounts.Length - 1)];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double TotalDuration() {
            if ((cumulativeDurations.Length == 0)) {
                return 0D;
            }
            return cumulativeDurations[(cumulativeDurations.Length - 1)];
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsCyclic() {
            return cyclic;
        }

        /// <summary>
        /// Maps a clock time to a bin, a repeat and an offset within the cycle. A non-cyclic series
        /// returns Empty outside [origin, origin + total duration). The % operator keeps the sign
        /// of the dividend, so a cyclic time before the origin gives a negative offset that is
        /// shifted up. For example, origin 10, total 6 and time 7 give -3, which becomes 3.
        /// </summary>
        private TimeSeriesSampler.SeriesPosition FindPosition(double time) {
            if ((this.IsCyclic() == false)) {
                if (((time < this.Origin()) 
                            || (time >= (this.Origin() + this.TotalDuration())))) {
                    return TimeSeriesSampler.SeriesPosition.Empty();
                }
            }
            double offset = ((time - this.Origin()) % this.TotalDuration());
            if ((offset < 0D)) {
                offset = (this.TotalDuration() + offset);
            }
            int i = 0;
            // Finds the first bin whose end offset is beyond the offset. With ends [2, 6], offset
            // 3 lands in bin 1, 1 unit in.
            for (
            ; (offset >= cumulativeDurations[i]); 
            ) {
                i = (i + 1);
            }
            
            double offsetInInterval = (offset - ((i > 0) 
                        ? cumulativeDurations[(i - 1)]
                        : 0D));
            long repeat = this.Intervals()[i].GetIndexAtPosition(offsetInInterval);
            // The stored time is the offset within the cycle. ScheduleNext uses it to work out how
            // far into the segment the clock already is.
            return new TimeSeriesSampler.SeriesPosition(i, repeat, offset);
        }

        /// <summary>
        /// Steps to the next segment and arms the timer for its end. It returns at once while the
        /// timer is pending, so repeated calls cannot schedule it twice.
        /// </summary>
        private void ScheduleNext() {
            if (this.timerEvent.IsScheduled()) {
                return;
            }
            // Cleared first so that, when no segment follows, CurrentValue and AccumulatedTime
            // report no pulse.
            this.SetCurrentIndex(0);
            this.SetAccumulatedTime(double.NaN);
            if (this.position.Equals(TimeSeriesSampler.SeriesPosition.Empty())) {
                this.position = this.FindPosition(this.ClockTime());
            }
            else {
                int i = this.position.IntervalIndex();
                long repeat = this.position.RepeatCount();
                // A bin offers repeats 0 through twice its pulse count, or 0 and 1 when it has no
                // pulses. Stepping past the limit moves to repeat 0 of the next bin.
                long repeatLimit = ((this.Intervals()[i].GetPulseCount() == ((long)0))
                            ? ((long)1)
                            : (this.Intervals()[i].GetPulseCount() * ((long)2)));
                if ((repeat = (repeat + 1)) > repeatLimit) {
                    i = (i + 1);
                    if ((i >= this.Intervals().Count)) {
                        // Past the last bin, a non-cyclic series gets index -1 and repeat -1, and
                        // the time below becomes NaN, which together equal Empty.
                        if ((this.IsCyclic() == false)) {
                            i = -1;
                            repeat = ((long)-1);
                        }
                        else {
                            i = 0;
                            repeat = ((long)0);
                        }
                    }
                    else {
                        repeat = ((long)0);
                    }
                }
                // A stepped position sits exactly at its segment's leading edge: the bin start
                // plus the edge position for that repeat.
                double time = (((i > 0) 
                                    ? cumulativeDurations[(i - 1)]
                                    : 0D) + ((i < 0)
                                    ? double.NaN
                                    : this.Intervals()[i].GetEdgePosition(repeat)));
                this.position = new TimeSeriesSampler.SeriesPosition(i, repeat, time);
            }
            // With no segment, if the series has not started, the timer is set for the origin,
            // where OnTimerFired's ScheduleNext looks the position up again. Otherwise nothing
            // more is scheduled.
            if (this.position.Equals(TimeSeriesSampler.SeriesPosition.Empty())) {
                if ((this.ClockTime() < this.Origin())) {
                    this.timerEvent.SetPriority(this.Origin());
                    this.calendar.ScheduleDeferred(this.timerEvent);
                }
                return;
            }
            double duration = this.Intervals()[this.position.IntervalIndex()].GetSegmentLength(this.position.RepeatCount());
            // Zero-length segments are skipped by stepping again at once. The timer is still
            // unscheduled, so the guard at the top lets the call through.
            if ((duration == 0D)) {
                this.ScheduleNext();
                return;
            }
            // How far into the segment the clock already is. It is zero after a step, and the
            // distance past the leading edge after FindPosition. For example, offset 3 with bin
            // start 2 and edge 0.5 gives 0.5.
            double elapsed = ((this.position.Time() - ((this.position.IntervalIndex() > 0) 
                            ? cumulativeDurations[(this.position.IntervalIndex() - 1)]
                            : 0D)) - this.Intervals()[this.position.IntervalIndex()].GetEdgePosition(this.position.RepeatCount()));
            this.SetCurrentIndex(this.Intervals()[this.position.IntervalIndex()].GetPulseNumber(this.position.RepeatCount()));
            // The priority is the fire time, the segment end. CurrentValue reads it back, and it
            // is set before positionAdvanced so handlers see it.
            this.timerEvent.SetPriority((this.ClockTime() + (duration - elapsed)));
            this.calendar.ScheduleDeferred(this.timerEvent);
            if ((this.CurrentIndex() > 0)) {
                // Adds the pulse totals of earlier bins. With running counts [3, 8], pulse 2 of
                // bin 1 becomes index 5.
                this.SetCurrentIndex((this.CurrentIndex() + ((this.position.IntervalIndex() > 0) 
                                    ? cumulativeCounts[(this.position.IntervalIndex() - 1)]
                                    : 0)));
                this.SetAccumulatedTime((this.ClockTime() - elapsed));
                this.positionAdvanced?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void OnTimerFired(CalendarEvent calendarEvent) {
            // Raised before ScheduleNext clears CurrentIndex, so handlers still see the segment
            // that just ended.
            if ((this.CurrentIndex() > 0)) {
                this.sampleRecorded?.Invoke(this, System.EventArgs.Empty);
            }
            this.ScheduleNext();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int CurrentIndex() {
            return currentIndex;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCurrentIndex(int value) {
            currentIndex = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double AccumulatedTime() {
            return accumulatedTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetAccumulatedTime(double value) {
            accumulatedTime = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double CurrentValue() {
            if ((this.CurrentIndex() <= 0)) {
                return double.NaN;
            }
            return timerEvent.Priority();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AddPositionAdvanced(System.EventHandler handler) {
            // Lock-free add that retries the combine until no other thread has replaced the
            // delegate in between. The three accessors below use the same loop.
            System.EventHandler current = this.positionAdvanced;
            System.EventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.positionAdvanced, (System.EventHandler)(System.Delegate.Combine(previous, handler)), previous);
            }
            while ((current != previous));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void RemovePositionAdvanced(System.EventHandler handler) {
            System.EventHandler current = this.positionAdvanced;
            System.EventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.positionAdvanced, (System.EventHandler)(System.Delegate.Remove(previous, handler)), previous);
            }
            while ((current != previous));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void AddSampleRecorded(System.EventHandler handler) {
            System.EventHandler current = this.sampleRecorded;
            System.EventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.sampleRecorded, (System.EventHandler)(System.Delegate.Combine(previous, handler)), previous);
            }
            while ((current != previous));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveSampleRecorded(System.EventHandler handler) {
            System.EventHandler current = this.sampleRecorded;
            System.EventHandler previous;
            do {
                previous = current;
                current = System.Threading.Interlocked.CompareExchange(ref this.sampleRecorded, (System.EventHandler)(System.Delegate.Remove(previous, handler)), previous);
            }
            while ((current != previous));
        }

        [System.Runtime.CompilerServices.SpecialName]
        private double ClockTime() {
            return this.calendar.CurrentHours();
        }

        /// <summary>
        /// Bin index, repeat within the bin, and time. The Empty value is (-1, -1, NaN).
        /// </summary>
        private struct SeriesPosition : System.IEquatable<TimeSeriesSampler.SeriesPosition> {
            
            private readonly int intervalIndex;

            private readonly long repeatCount;

            private readonly double time;

            public SeriesPosition(int intervalIndex, long repeatCount, double time) {
                this.intervalIndex = intervalIndex;
                this.repeatCount = repeatCount;
                this.time = time;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public readonly int IntervalIndex() {
                return intervalIndex;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public readonly long RepeatCount() {
                return repeatCount;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public readonly double Time() {
                return time;
            }

            [System.Runtime.CompilerServices.SpecialName]
            public static TimeSeriesSampler.SeriesPosition Empty() {
                return empty;
            }

            /// <summary>
            /// NaN times count as equal here, because NaN == NaN is false and otherwise no position
            /// could ever equal Empty.
            /// </summary>
            public bool Equals(TimeSeriesSampler.SeriesPosition other) {
                return ((this.IntervalIndex() == other.IntervalIndex()) 
                                && (this.RepeatCount() == other.RepeatCount()) 
                                && ((double.IsNaN(this.Time()) 
                                    && double.IsNaN(other.Time())) 
                                    || (this.Time() == other.Time())));
            }

            private static readonly TimeSeriesSampler.SeriesPosition empty = new TimeSeriesSampler.SeriesPosition(-1, ((long)-1), double.NaN);
        }
    }
}
