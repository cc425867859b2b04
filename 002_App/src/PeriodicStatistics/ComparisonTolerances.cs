/*
 * Shared floating-point constants: two tolerances, with 1E-9 a thousand times 1E-12, and an Exact
 * comparison mode.
 */
namespace PeriodicStatistics;

using Dorvetec.Engine.Expressions.Instructions;

internal static class ComparisonTolerances
{
    public const double SmallTolerance = 1E-9;
    public const FloatingPointComparisonMode ComparisonMode = FloatingPointComparisonMode.Exact;
    public const double TinyTolerance = 1E-12;
}
