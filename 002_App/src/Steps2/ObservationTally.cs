/*
 * Keeps a running count, minimum, maximum, total and last value of individual observations, and
 * derives their average. When Initialize gets a non-default confidence interval type, each
 * observation also goes to a BatchMeansEstimator with weight 1, and ConfidenceHalfWidth reports
 * that estimator's result. With the default type the estimator is never initialized or used.
 * Initialize also records the model clock as the start time and must run before AddObservation.
 */
namespace Steps2 {
    using System;
    using Dorvetec.DorvetecEnums;
    using Storage;
    
    
    #pragma warning disable
    internal class ObservationTally : object {
        
        private readonly StatisticRunSpace statistic;

        private double startTime;

        private int count;

        private double minimum;

        private double maximum;

        private double total;

        private double lastValue;

        /// <summary>
        /// The default value turns off batch collection and makes ConfidenceHalfWidth return NaN.
        /// </summary>
        private Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType intervalType;

        private readonly BatchMeansEstimator batches = new BatchMeansEstimator();

        public ObservationTally(StatisticRunSpace statistic) {
            this.statistic = statistic;
        }

        internal void Initialize(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType intervalType) {
            this.SetCount(0);
            // These start as NaN rather than 0, so an untouched tally reports no value.
            // AddObservation seeds them from the first observation.
            this.SetMinimum(double.NaN);
            this.SetMaximum(double.NaN);
            this.SetTotal(double.NaN);
            this.SetLastValue(double.NaN);
            this.SetIntervalType(intervalType);
            if ((this.IntervalType() != default(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType))) {
                // Each batch closes after 16 observations, so ComputeHalfWidth needs at least 320
                // observations (20 batches) before it gives an estimate.
                batches.Initialize(16D);
            }
            this.SetStartTime(this.ClockTime());
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double StartTime() {
            return startTime;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetStartTime(double value) {
            startTime = value;
        }

        internal void AddObservation(double value) {
            int previousCount = this.Count();
            this.SetCount((previousCount + 1));
            // The first observation must overwrite the NaN seeds. Comparisons with NaN are false,
            // so the minimum and maximum tests below would never fire.
            if ((this.Count() == 1)) {
                this.SetMinimum(value);
                this.SetMaximum(value);
                this.SetTotal(value);
            }
            else {
                if ((value < this.Minimum())) {
                    this.SetMinimum(value);
                }
                if ((value > this.Maximum())) {
                    this.SetMaximum(value);
                }
                this.SetTotal((this.Total() + value));
            }
            this.SetLastValue(value);
            // With weight 1, the estimator's batch weight is a count of observations.
            if ((this.IntervalType() != default(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType))) {
                this.batches.AddObservation(value, 1D);
            }
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int Count() {
            return count;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCount(int value) {
            count = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double Minimum() {
            return minimum;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetMinimum(double value) {
            minimum = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double Maximum() {
            return maximum;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetMaximum(double value) {
            maximum = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double Average() {
            // Zero observations give NaN; otherwise the result is total divided by count. For
            // example, 3 observations totalling 12 give 4.
            if ((this.Count() > 0)) {
                return (this.Total() / this.Count());
            }
            return double.NaN;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double Total() {
            return total;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetTotal(double value) {
            total = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double LastValue() {
            return lastValue;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetLastValue(double value) {
            lastValue = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double ConfidenceHalfWidth() {
            // NaN when batching is off. Otherwise this passes through the estimator's result,
            // including its 2E+20 or 3E+20 returns.
            if ((this.IntervalType() == default(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType))) {
                return double.NaN;
            }
            return this.batches.ComputeHalfWidth(this.IntervalType());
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
        private double ClockTime() {
            // Clock time in hours, taken from the statistic's model context.
            return statistic.GetModelContext().CurrentHours();
        }
    }
}
