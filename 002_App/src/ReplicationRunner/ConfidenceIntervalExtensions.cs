/*
 * Converts a confidence-interval level to its percentage as a double, for example
 * NinetyFivePercent to 95.0 and NinetyNinePercent to 99.0.
 */
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace ReplicationRunner
{
    internal static class ConfidenceIntervalExtensions
    {
        public static double ToPercent(this Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType type)
        {
            switch (type)
            {
                case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyPercent:
                    return 90.0;
                case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyFivePercent:
                    return 95.0;
                case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyEightPercent:
                    return 98.0;
                case Dorvetec.DorvetecEnums.StatisticConfidenceIntervalType.NinetyNinePercent:
                    return 99.0;
                // Any level outside the four listed cases returns 0.0 instead of throwing, so
                // callers see an unknown level as zero percent.
                default:
                    return 0.0;
            }
        }
    }
}
