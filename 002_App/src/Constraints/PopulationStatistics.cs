/*
 * Gathers statistics for one EntityPool since the last Reset: entry and exit counts, the range and
 * time-weighted average of the agent count, time in system and cost of exited agents, and the
 * range and average of the pool's total value, released value and released time. The pool calls
 * the record and change methods around each change, and they read the new level back from the
 * pool. Each change adds the old level times the time since the previous change to an integral,
 * and an average divides that integral by the time since Reset.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace Constraints
{
    class PopulationStatistics
    {
        private EntityPool pool;
        private double entryCount;
        private double exitCount;
        private double minContent;
        private double maxContent;
        /// <summary>
        /// Integral of the agent count up to lastContentChangeTime; the current count covers the
        /// time after it.
        /// </summary>
        private double contentIntegral;
        private double lastContentChangeTime;
        /// <summary>
        /// NaN in the minimum and maximum of time in system and of cost means no timed exit yet,
        /// and their accessors return NaN until the first one.
        /// </summary>
        private double minTimeInSystem;
        private double maxTimeInSystem;
        private double totalTimeInSystem;
        private double timedCount;
        private double minCost;
        private double maxCost;
        private double totalCost;
        private double costCount;
        private double minValue;
        private double maxValue;
        private double valueIntegral;
        private double lastValueChangeTime;
        private double lastValue;
        private double minSpan;
        private double maxSpan;
        private double spanIntegral;
        private double spanAccumulated;
        private double lastSpanChangeTime;
        private double lastSpan;
        private double minOutput;
        private double maxOutput;
        private double outputIntegral;
        private double lastOutputChangeTime;
        private double lastOutput;
        /// <summary>
        /// NaN until the first Reset and again after ClearResetTime; the averages divide by the
        /// time since this value.
        /// </summary>
        private double resetTime = double.NaN;

        public PopulationStatistics(EntityPool owner)
        {
            pool = owner;
        }

        /// <summary>
        /// Sets each range to the pool's present level and each integral and sum to zero at the
        /// current time. The entry count starts at the pool's initial count only on the first Reset
        /// since construction or ClearResetTime, so agents present from the start count as entries
        /// once.
        /// </summary>
        public void Reset()
        {
            entryCount = double.IsNaN(resetTime) ? pool.InitialCount() : 0.0;
            exitCount = 0.0;
            minContent = pool.ObjectCount();
            maxContent = pool.ObjectCount();
            contentIntegral = 0.0;
            lastContentChangeTime = CurrentTime();
            minTimeInSystem = double.NaN;
            maxTimeInSystem = double.NaN;
            totalTimeInSystem = 0.0;
            timedCount = 0.0;
            minCost = double.NaN;
            maxCost = double.NaN;
            totalCost = 0.0;
            costCount = 0.0;
            minValue = pool.TotalValue();
            maxValue = pool.TotalValue();
            valueIntegral = 0.0;
            lastValueChangeTime = CurrentTime();
            lastValue = pool.TotalValue();
            minSpan = pool.ValueReleased();
            maxSpan = pool.ValueReleased();
            spanIntegral = 0.0;
            spanAccumulated = 0.0;
            lastSpanChangeTime = CurrentTime();
            lastSpan = pool.ValueReleased();
            minOutput = pool.TimeReleased();
            maxOutput = pool.TimeReleased();
            outputIntegral = 0.0;
            lastOutputChangeTime = CurrentTime();
            lastOutput = pool.TimeReleased();
            resetTime = CurrentTime();
        }

        public void RecordEntry(global::Textures.PopulationAgent agent)
        {
            ++entryCount;
            // The pool has already added the agent, so ObjectCount minus one is the level that
            // held since the last change. Example: a reset at time 0 with two agents and an entry
            // at time 1 adds 2 × 1 = 2 to the integral.
            contentIntegral += (pool.ObjectCount() - 1.0) * (CurrentTime() - lastContentChangeTime);
            if (maxContent < pool.ObjectCount())
                maxContent = pool.ObjectCount();
            lastContentChangeTime = CurrentTime();
        }

        public void RecordExit(global::Textures.PopulationAgent agent, bool recordTimes)
        {
            ++exitCount;
            // Called before the pool removes the agent, so ObjectCount is the level that held
            // since the last change and ObjectCount minus one is the new level checked against the
            // minimum.
            contentIntegral += pool.ObjectCount() * (CurrentTime() - lastContentChangeTime);
            if (minContent > pool.ObjectCount() - 1.0)
                minContent = pool.ObjectCount() - 1.0;
            lastContentChangeTime = CurrentTime();
            // Exits recorded without times still count and move the content statistics, but add
            // nothing to time in system or cost.
            if (!recordTimes)
                return;
            // Time in system is the current time minus the creation time read from the agent.
            double timeInSystem = CurrentTime() - ((global::Storage.ObjectRunSpace)agent).CreationTime();
            if (double.IsNaN(minTimeInSystem) || timeInSystem < minTimeInSystem)
                minTimeInSystem = timeInSystem;
            if (double.IsNaN(maxTimeInSystem) || timeInSystem > maxTimeInSystem)
                maxTimeInSystem = timeInSystem;
            totalTimeInSystem += timeInSystem;
            ++timedCount;
            double cost = agent.Cost.Value;
            if (double.IsNaN(minCost) || cost < minCost)
                minCost = cost;
            if (double.IsNaN(maxCost) || cost > maxCost)
                maxCost = cost;
            totalCost += cost;
            ++costCount;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double EntryCount()
        {
            return entryCount;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double ExitCount()
        {
            return exitCount;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinContent()
        {
            return minContent;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxContent()
        {
            return maxContent;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageContent()
        {
            // At the reset instant the current count is returned instead of dividing by zero.
            // Continuing the RecordEntry example with three agents, at time 3 the result is (2 + 3
            // × 2) / 3 ≈ 2.67. Before any Reset, resetTime is NaN and so is the result.
            if (CurrentTime() == resetTime)
                return pool.ObjectCount();
            return (contentIntegral + pool.ObjectCount() * (CurrentTime() - lastContentChangeTime)) / (CurrentTime() - resetTime);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double TimedCount()
        {
            return timedCount;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinTimeInSystem()
        {
            return minTimeInSystem;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxTimeInSystem()
        {
            return maxTimeInSystem;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageTimeInSystem()
        {
            // Returns NaN rather than zero when no timed exit has been recorded.
            if (timedCount > 0.0)
                return totalTimeInSystem / timedCount;
            return double.NaN;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double CostCount()
        {
            return costCount;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinCost()
        {
            return minCost;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxCost()
        {
            return maxCost;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageCost()
        {
            // Returns NaN rather than zero when no cost has been recorded.
            if (costCount > 0.0)
                return totalCost / costCount;
            return double.NaN;
        }

        /// <summary>
        /// Collapses the value range to the present total without touching the integral or
        /// lastValueChangeTime, so the next integration step weights the new total over the whole
        /// time since the last recorded change.
        /// </summary>
        internal void SnapshotValue()
        {
            minValue = pool.TotalValue();
            maxValue = pool.TotalValue();
            lastValue = pool.TotalValue();
        }

        public void RecordValueChange()
        {
            // Closes the integral at the previous level before the minimum, maximum and last value
            // move to the new total.
            valueIntegral = CurrentValueIntegral();
            if (pool.TotalValue() > maxValue)
                maxValue = pool.TotalValue();
            if (pool.TotalValue() < minValue)
                minValue = pool.TotalValue();
            lastValueChangeTime = CurrentTime();
            lastValue = pool.TotalValue();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinValue()
        {
            return minValue;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxValue()
        {
            return maxValue;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageValue()
        {
            // Uses the same reset-instant guard as AverageContent; otherwise divides the value
            // integral up to now by the time since Reset.
            if (CurrentTime() == resetTime)
                return pool.TotalValue();
            return CurrentValueIntegral() / (CurrentTime() - resetTime);
        }

        private double CurrentValueIntegral()
        {
            // Returns the stored integral when no time has passed or it is already infinite. An
            // infinite last value sets the stored integral to positive infinity, so later calls
            // return infinity until Reset. Otherwise the last value is extended over the elapsed
            // time, and the result is not stored.
            double elapsed = CurrentTime() - lastValueChangeTime;
            if (elapsed <= 0.0 || double.IsInfinity(valueIntegral))
                return valueIntegral;
            if (double.IsInfinity(lastValue))
                return valueIntegral = double.PositiveInfinity;
            return valueIntegral + lastValue * elapsed;
        }

        public void RecordSpanChange()
        {
            spanIntegral = CurrentSpanIntegral();
            if (pool.ValueReleased() > maxSpan)
                maxSpan = pool.ValueReleased();
            if (pool.ValueReleased() < minSpan)
                minSpan = pool.ValueReleased();
            // Only growth counts toward spanAccumulated: a change from 5 to 8 adds 3, and a later
            // change from 8 to 6 adds nothing.
            double increase = pool.ValueReleased() - lastSpan;
            if (increase > 0.0)
                spanAccumulated += increase;
            lastSpanChangeTime = CurrentTime();
            lastSpan = pool.ValueReleased();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinSpan()
        {
            return minSpan;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxSpan()
        {
            return maxSpan;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageSpan()
        {
            if (CurrentTime() == resetTime)
                return pool.ValueReleased();
            return CurrentSpanIntegral() / (CurrentTime() - resetTime);
        }

        private double CurrentSpanIntegral()
        {
            // Stored span integral plus the last released value times the time since it was set.
            return spanIntegral + lastSpan * (CurrentTime() - lastSpanChangeTime);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double SpanAccumulated()
        {
            return spanAccumulated;
        }

        public void RecordOutputChange()
        {
            // Follows the same pattern as RecordValueChange, applied to the pool's released time.
            outputIntegral = CurrentOutputIntegral();
            if (pool.TimeReleased() > maxOutput)
                maxOutput = pool.TimeReleased();
            if (pool.TimeReleased() < minOutput)
                minOutput = pool.TimeReleased();
            lastOutputChangeTime = CurrentTime();
            lastOutput = pool.TimeReleased();
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MinOutput()
        {
            return minOutput;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double MaxOutput()
        {
            return maxOutput;
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double AverageOutput()
        {
            if (CurrentTime() == resetTime)
                return pool.TimeReleased();
            return CurrentOutputIntegral() / (CurrentTime() - resetTime);
        }

        private double CurrentOutputIntegral()
        {
            return outputIntegral + lastOutput * (CurrentTime() - lastOutputChangeTime);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        public double UtilizationPercent()
        {
            // Average released time as a percentage of average total value; for example, averages
            // of 3 and 12 give 25. A zero average value returns 0 instead of dividing.
            double average = AverageValue();
            if (average == 0.0)
                return 0.0;
            return 100.0 * (AverageOutput() / average);
        }

        [global::System.Runtime.CompilerServices.SpecialName]
        private double CurrentTime()
        {
            // Every time stamp and interval in this class comes from the owner's model context
            // through CurrentHours.
            return pool.Owner().GetModelContext().CurrentHours();
        }

        public void ClearResetTime()
        {
            // NaN makes the next Reset act as the first one, seeding the entry count from the
            // pool's initial count.
            resetTime = double.NaN;
        }
    }
}
