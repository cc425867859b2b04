using Dorvetec.DorvetecEnums;
using Support;
using Xunit;

namespace Tests.Engine
{
    // The risk analysis turns each target's in-bounds fraction into the probability that the
    // service exports; these are the rules it rests on.
    public class ConfidenceStatisticsTests
    {
        [Fact]
        public void ProportionIsTheWilsonCenterOfTheInBoundsFraction()
        {
            var p = ConfidenceStatistics.ComputeProportion(0.7, 20, StatisticConfidenceIntervalType.Point95);

            // With z = 1.96 and n = 20, 40 is 2n and 20 is n, giving (0.7 + 0.09604) / 1.19208 ≈
            // 0.668, pulled toward one half from 0.7.
            Assert.Equal((0.7 + 1.96 * 1.96 / 40) / (1 + 1.96 * 1.96 / 20), p.Proportion, 10);
            // Here 1600 is 4n²: 1.96 · √(0.0105 + 0.002401) ≈ 0.223.
            Assert.Equal(1.96 * System.Math.Sqrt(0.7 * 0.3 / 20 + 1.96 * 1.96 / 1600), p.MarginOfError, 10);
        }

        [Fact]
        public void CriticalValuesComeFromTheTableBelow31SamplesAndBandsAbove()
        {
            // Ten samples give 2.262, the two-sided 95 % t value for 9 degrees of freedom; 1000
            // samples give the normal value 1.96.
            Assert.Equal(2.262, ConfidenceStatistics.GetTCritical(10, StatisticConfidenceIntervalType.Point95));
            Assert.Equal(2.01, ConfidenceStatistics.GetTCritical(60, StatisticConfidenceIntervalType.Point95));
            Assert.Equal(1.96, ConfidenceStatistics.GetTCritical(1000, StatisticConfidenceIntervalType.Point95));
            Assert.True(double.IsNaN(ConfidenceStatistics.GetTCritical(10, StatisticConfidenceIntervalType.UserDefined)));
            Assert.True(double.IsNaN(ConfidenceStatistics.GetZCritical(StatisticConfidenceIntervalType.Auto)));
        }

        [Fact]
        public void SampleStatisticsSkipNaNAndGiveTheIntervalHalfWidth()
        {
            // The NaN is skipped and n = 3 with mean 2: squares 1 + 0 + 1 = 2 and variance 2 / (3
            // − 1) = 1.
            var s = ConfidenceStatistics.ComputeStatistics(new[] { 1.0, 2.0, double.NaN, 3.0 }, 3, 2.0, StatisticConfidenceIntervalType.Point90);

            Assert.Equal(2.0, s.SumOfSquares);
            Assert.Equal(1.0, s.Variance);
            // 2.92 is the 90 % t value for 2 degrees of freedom, so StandardError holds t · s / √n
            // ≈ 1.686, the interval half-width.
            Assert.Equal(2.92 / System.Math.Sqrt(3), s.StandardError, 3);
        }

        [Fact]
        public void SummaryNeedsMoreThanFiveSamples()
        {
            var few = ConfidenceStatistics.CreateSummary(new[] { 1.0, 2, 3, 4, 5 }, 5, 3, StatisticConfidenceIntervalType.Point95, 0.25, 0.75);
            var many = ConfidenceStatistics.CreateSummary(new[] { 1.0, 2, 3, 4, 5, 6, 7, 8 }, 8, 4.5, StatisticConfidenceIntervalType.Point95, 0.25, 0.75);

            Assert.True(double.IsNaN(few.Median));
            // These match the element at zero-based index fraction × 8: 0.25 · 8 = 2 gives 3, 0.5
            // · 8 = 4 gives 5, 0.75 · 8 = 6 gives 7.
            Assert.Equal(3.0, many.PercentileLow);
            Assert.Equal(5.0, many.Median);
            Assert.Equal(7.0, many.PercentileHigh);
        }
    }
}
