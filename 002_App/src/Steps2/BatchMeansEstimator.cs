/*
 * Groups weighted observations into at most 40 batches and estimates a confidence half-width from
 * them by batch means. Initialize must run first, because it allocates the batch array and sets
 * the weight each batch must reach. AddObservation adds value and weight until a batch fills, and
 * ComputeHalfWidth reads the closed batches. When all 40 slots are full, neighbouring batches are
 * summed in pairs into 20 and the batch weight doubles, so memory stays fixed while batches grow.
 */
namespace Steps2 {
    using System;
    using Dorvetec.DorvetecEnums;
    using Support;
    
    
    #pragma warning disable
    internal class BatchMeansEstimator : object {
        
        /// <summary>
        /// Weight a batch needs before it closes. It doubles on every merge.
        /// </summary>
        private double scale;

        private double currentSum;

        private double currentValue;

        private int batchCount;

        /// <summary>
        /// Closed batches hold value sums, not means. ComputeHalfWidth divides each one by scale.
        /// </summary>
        private double[] batches;

        /// <summary>
        /// Sum of all closed batches. Merging leaves it unchanged, because the pair sums add up to
        /// the same total.
        /// </summary>
        private double batchTotal;

        public BatchMeansEstimator() {
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetScale(double value) {
            scale = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double Scale() {
            return scale;
        }

        public void Initialize(double batchSize) {
            this.SetScale(batchSize);
            this.SetCurrentSum(0D);
            this.SetCurrentValue(0D);
            batchCount = 0;
            batches = new double[40];
            batchTotal = 0D;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double CurrentSum() {
            return currentSum;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCurrentSum(double value) {
            currentSum = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public double CurrentValue() {
            return currentValue;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetCurrentValue(double value) {
            currentValue = value;
        }

        public void AddObservation(double value, double weight) {
            this.SetCurrentValue((this.CurrentValue() + value));
            this.SetCurrentSum((this.CurrentSum() + weight));
            if ((this.CurrentSum() >= this.Scale())) {
                if ((batchCount < 40)) {
                    batches[batchCount] = this.CurrentValue();
                    batchTotal = (batchTotal + this.CurrentValue());
                    batchCount = (batchCount + 1);
                    this.SetCurrentValue(0D);
                    this.SetCurrentSum(0D);
                }
                else {
                    // With all slots full, pairs (0,1)…(38,39) collapse into slots 0…19. The open
                    // batch is neither closed nor reset here, so it keeps filling toward the
                    // doubled scale. For example, at scale 16 it next closes at weight 32.
                    int source = 0;
                    int target = 0;
                    batchCount = 20;
                    for (
                    ; (target < batchCount); 
                    ) {
                        batches[target++] = (batches[source] + batches[(source + 1)]);
                        source = (source + 2);
                    }
                    
                    this.SetScale((this.Scale() * 2D));
                }
            }
        }

        public double ComputeHalfWidth(Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType intervalType) {
            // With fewer than 20 batches this returns 2E+20 instead of an estimate, which callers
            // can tell apart from the 3E+20 below.
            if ((batchCount < 20)) {
                return 2E+20D;
            }
            double mean = (batchTotal / batchCount);
            int i;
            double deviation;
            double sumSquares = 0D;
            i = 0;
            for (
            ; (i < batchCount); 
            ) {
                deviation = ((batches[i] - mean) / this.Scale());
                sumSquares = (sumSquares + (deviation * deviation));
                i = (i + 1);
            }
            
            double sumLagSquares = 0D;
            i = 0;
            for (
            ; (i < (batchCount - 1)); 
            ) {
                deviation = ((batches[i] - batches[(i + 1)]) / this.Scale());
                sumLagSquares = (sumLagSquares + (deviation * deviation));
                i = (i + 1);
            }
            
            double lagCorrelation = 0D;
            if ((sumSquares > 0D)) {
                // Estimates the lag-1 correlation of the batch means from successive squared
                // differences over squared deviations. It stays 0 when all batches are equal.
                lagCorrelation = (1D - (sumLagSquares / (2D * sumSquares)));
            }
            // With 20 batches the divisor is sqrt(18/399) ≈ 0.212, so a correlation above about
            // 0.416 in size exceeds 1.96 and returns 3E+20.
            double z = (lagCorrelation / System.Math.Sqrt((double)((batchCount - 2D) / ((batchCount * batchCount) - 1D))));
            if (((z > 1.96) 
                        || (z < -1.96))) {
                return 3E+20D;
            }
            // The critical value from ConfidenceStatistics.GetTCritical, for this batch count and
            // interval type, times the standard error of the batch means.
            double standardDeviation = System.Math.Sqrt((sumSquares / (batchCount - 1D)));
            return (ConfidenceStatistics.GetTCritical((double)batchCount, intervalType) * (standardDeviation / System.Math.Sqrt((double)batchCount)));
        }
    }
}
