/*
 * An immutable pair of a rate and the time it holds for, returned by ScheduleCursor.Next. Spans
 * longer than 1,460,000 days count as unbounded, so their Cost is infinite.
 */
using Support;

namespace Schedules;

internal readonly struct RateSpan
{
    public RateSpan(double value, TimeSpan timeRemaining)
    {
        rate = value;
        span = timeRemaining;
    }

    public double Rate()
    {
        return rate;
    }

    public TimeSpan Span()
    {
        return span;
    }

    /// <summary>
    /// Adds to the span; ScheduleCursor passes negative values to cut a span short.
    /// </summary>
    public RateSpan Advance(TimeSpan timeElapsed)
    {
        return new RateSpan(Rate(), Span() + timeElapsed);
    }

    public double Cost()
    {
        if (IsUnbounded())
        {
            return double.PositiveInfinity;
        }

        return TimeConversion.TimeSpanToHours(Span());
    }

    public bool IsUnbounded()
    {
        return Span() > unboundedThreshold;
    }

    private static readonly TimeSpan unboundedThreshold = TimeSpan.FromDays(4000.0 * 365);

    private readonly double rate;
    private readonly TimeSpan span;
}
