/*
 * Integrates a tracked value over model clock hours to report its time-weighted average, minimum
 * and maximum, plus an optional batch-means confidence half-width. RecordSnapshot is the write
 * path: it adds the area since the stored state, updates the extremes and feeds time-weighted
 * batches, all against the previous state, and only then stores the new snapshot. The read methods
 * extend these figures from the stored state to the current clock, and ConfidenceHalfWidth also
 * pushes pending time into the batches. Initialize resets everything and stamps the reset time
 * that the average divides by.
 */
namespace Steps2 {
    using System;
    using System.Collections.Generic;
    using Dorvetec;
    using Dorvetec.Engine.Statistics;
    using Dorvetec.DorvetecEnums;
    using Properties;
    using App.Inventory;
    
    
    internal class TimeWeightedStatistic {
        
        private readonly StateStatisticRunSpace source;

        private double lastResetTime;

        private double lastUpdateTime;

        /// <summary>
        /// Integral of the level over time. It is null until the first ComputeArea, which seeds 0
        /// for numeric values and NaN otherwise.
        /// </summary>
        private System.Nullable<double> area;

        /// <summary>
        /// Last recorded snapshot. Its value field is read as the clock time it was taken, and its
        /// minimum as the level at that time.
        /// </summary>
        private ValueState state = ValueState.Empty;

        private double lowest = double.NaN;

        private double highest = double.NaN;

        private readonly BatchMeansEstimator batches = new BatchMeansEstimator();

        /// <summary>
        /// Clock time already added to the batches. It is NaN until the first AddBatchObservations,
        /// which then only starts the count.
        /// </summary>
        private double lastBatchTime = double.NaN;

        private StatisticConfidenceIntervalType intervalType;

        public TimeWeightedStatistic(StateStatisticRunSpace source) {
            this.source = source;
        }

        internal void Initialize(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType intervalType) {
            this.SetLastUpdateTime(double.NaN);
            this.area = default(System.Nullable<double>);
            this.lowest = double.NaN;
            this.highest = double.NaN;
            this.SetIntervalType(intervalType);
            if ((this.IntervalType() != default(StatisticConfidenceIntervalType))) {
                // Batches close every 0.25 clock hours, so the 20 batches an estimate needs take
                // at least 5 hours.
                batches.Initialize(0.25D);
            }
            this.lastBatchTime = double.NaN;
            this.SetState(ValueState.Empty);
            this.SetLastResetTime(this.ClockTime());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double LastResetTime() {
            return lastResetTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetLastResetTime(double value) {
            lastResetTime = value;
        }

        internal void CaptureUpdateTime() {
            this.SetLastUpdateTime(source.GetSnapshotValue());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double LastUpdateTime() {
            return lastUpdateTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetLastUpdateTime(double value) {
            lastUpdateTime = value;
        }

        internal void RecordSnapshot(Dorvetec.Engine.Statistics.RecordStateSnapshotReason reason) {
            ValueState snapshot = source.GetTrackedValue().Snapshot();
            double value = snapshot.minimum;
            System.Nullable<double> newValue;
            newValue = default(System.Nullable<double>);
            // A jump to maximum is recorded only for a continuous value changed with reason
            // ValueOrParameterChanged whose minimum and maximum differ. That end point feeds the
            // trapezoid average and the extremes.
            if (((source.GetTrackedValue().IsContinuous 
                        && (reason == Dorvetec.Engine.Statistics.RecordStateSnapshotReason.ValueOrParameterChanged)) 
                        && (snapshot.minimum != snapshot.maximum))) {
                newValue = new System.Nullable<double>(snapshot.maximum);
            }
            this.area = new System.Nullable<double>(this.ComputeArea(value, newValue));
            this.lowest = this.ComputeMinimum(value, newValue);
            this.highest = this.ComputeMaximum(value, newValue);
            if ((this.IntervalType() != default(StatisticConfidenceIntervalType))) {
                this.AddBatchObservations(value, newValue);
            }
            // Stored last, because the area, extremes and batches above are computed from the
            // previous state.
            this.SetState(snapshot);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public ValueState State() {
            return state;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetState(ValueState value) {
            state = value;
        }

        private double ComputeArea(double value, System.Nullable<double> newValue) {
            if ((this.area.HasValue == false)) {
                this.area = new System.Nullable<double>((source.GetTrackedValue().IsNumber
                                ? 0D
                                : double.NaN));
            }
            double elapsed = (this.ClockTime() - this.State().value);
            // The area stays as is when there is no previous snapshot time, no elapsed time, or
            // the area is already infinite, which then never changes.
            if (((double.IsNaN(this.State().value) || (elapsed <= 0D)) 
                        || double.IsInfinity(this.area.Value))) {
                return this.area.Value;
            }
            // An infinite level sets the area to that infinity and stores it, instead of
            // multiplying it by the elapsed time.
            if (double.IsPositiveInfinity(value)) {
                return (this.area = new System.Nullable<double>(double.PositiveInfinity)).Value;
            }
            if (double.IsNegativeInfinity(value)) {
                return (this.area = new System.Nullable<double>(double.NegativeInfinity)).Value;
            }
            // Area plus mean level times elapsed time. For example, area 4 and mean level 2 over 3
            // hours give 10. RecordSnapshot stores this result; TimeWeightedAverage does not.
            return (this.area.Value + (this.AverageLevel(value, newValue) * elapsed));
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double MinimumValue() {
            // Recomputes from the current snapshot when nothing is recorded yet, or when a
            // continuous value may have moved since the last snapshot. The result is not stored.
            if (((double.IsNaN(this.lowest) 
                        || (source.GetTrackedValue().IsContinuous 
                            && (this.ClockTime() > this.State().value))))) {
                return this.ComputeMinimum(source.GetTrackedValue().Snapshot().minimum, default(System.Nullable<double>));
            }
            return this.lowest;
        }

        private double ComputeMinimum(double value, System.Nullable<double> newValue) {
            double result = this.lowest;
            if ((double.IsNaN(result) 
                        || (value < result))) {
                result = value;
            }
            if ((newValue.HasValue 
                        && (newValue.Value < result))) {
                result = newValue.Value;
            }
            return result;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double MaximumValue() {
            // Same rule as MinimumValue; the current snapshot's minimum field is the candidate
            // here too.
            if (((double.IsNaN(this.highest) 
                        || (source.GetTrackedValue().IsContinuous 
                            && (this.ClockTime() > this.State().value))))) {
                return this.ComputeMaximum(source.GetTrackedValue().Snapshot().minimum, default(System.Nullable<double>));
            }
            return this.highest;
        }

        private double ComputeMaximum(double value, System.Nullable<double> newValue) {
            double result = this.highest;
            if ((double.IsNaN(result) 
                        || (value > result))) {
                result = value;
            }
            if ((newValue.HasValue 
                        && (newValue.Value > result))) {
                result = newValue.Value;
            }
            return result;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double TimeWeightedAverage() {
            double duration = (this.ClockTime() - this.LastResetTime());
            // Before any elapsed time this returns the current level. Otherwise it returns the
            // area up to now over the hours since reset; for example, area 12 over 4 hours gives
            // 3.
            if ((double.IsNaN(this.LastResetTime()) 
                        || (duration <= 0D))) {
                return source.GetTrackedValue().Snapshot().minimum;
            }
            return (this.ComputeArea(source.GetTrackedValue().Snapshot().minimum, default(System.Nullable<double>)) / duration);
        }

        private double AverageLevel(double value, System.Nullable<double> newValue) {
            // A non-continuous value keeps the previous level for the whole span.
            if ((source.GetTrackedValue().IsContinuous == false)) {
                return this.State().minimum;
            }
            if ((this.State().hasValue == false)) {
                // Without hasValue, the level is the mean of the old level and the new end point:
                // newValue if given, else value.
                return ((this.State().minimum + newValue.GetValueOrDefault(value)) / 2D);
            }
            double elapsed = (this.ClockTime() - this.State().value);
            // Otherwise this is the mean over the span T of minimum + lowerLimit·t +
            // upperLimit·t²/2, which equals minimum + lowerLimit·T/2 + upperLimit·T²/6.
            double level = (this.State().minimum + ((this.State().lowerLimit * elapsed) / 2D));
            level = (level + ((global::System.Math.Pow(elapsed, 2D) * this.State().upperLimit) / 6D));
            return level;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double ConfidenceHalfWidth() {
            if ((this.IntervalType() == default(StatisticConfidenceIntervalType))) {
                return double.NaN;
            }
            // Pushes time up to now into the batches first, so this read also moves lastBatchTime
            // forward.
            this.AddBatchObservations(source.GetTrackedValue().Snapshot().minimum, default(System.Nullable<double>));
            return this.batches.ComputeHalfWidth(this.IntervalType());
        }

        private void AddBatchObservations(double value, System.Nullable<double> newValue) {
            // Splits the unbatched time so each step exactly fills the open batch, weighted by
            // time, with value level times step. For example, with scale 0.25, 0.1 already in the
            // batch and 0.5 pending, the steps are 0.15, 0.25 and 0.1.
            double remaining = (this.ClockTime() - this.lastBatchTime);
            if ((remaining > 0D)) {
                double level = this.AverageLevel(value, newValue);
                for (
                ; (remaining > 0D); 
                ) {
                    double room = (this.batches.Scale() - this.batches.CurrentSum());
                    double step;
                    if ((remaining > room)) {
                        step = room;
                        remaining = (remaining - step);
                    }
                    else {
                        step = remaining;
                        remaining = 0D;
                    }
                    this.batches.AddObservation((level * step), step);
                }
            }
            this.lastBatchTime = this.ClockTime();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType IntervalType() {
            return intervalType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetIntervalType(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType value) {
            intervalType = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double CurrentTime() {
            return source.GetSnapshotValue();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double TimeSinceUpdate() {
            // Difference between the source's snapshot value now and its value when
            // CaptureUpdateTime last ran.
            return (this.CurrentTime() - this.LastUpdateTime());
        }

        [System.Runtime.CompilerServices.SpecialName]
        private double ClockTime() {
            return source.GetModelContext().CurrentHours();
        }
    }
}
