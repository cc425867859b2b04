/*
 * Converts hours to a TimeSpan rounded to the nearest millisecond, and a TimeSpan back to
 * fractional hours.
 */
using System;

namespace Support
{
  internal static class TimeConversion
  {
    private const int MillisecondsPerHour = 3600000;

    private const long TicksPerMillisecond = 10000L;

    private const long TicksPerHour = 36000000000L;

    private const double HoursPerTick = 2.7777777777777777E-11;

    public static TimeSpan HoursToTimeSpan(double hours)
    {
      if (double.IsNaN(hours))
        throw new ArgumentException("Cannot convert NaN values", nameof (hours));
      // Adding ±0.5 before truncation rounds half away from zero: 1e-6 hours is 3.6 ms, plus 0.5
      // gives 4.1, so the result is 4 ms.
      double milliseconds = hours * MillisecondsPerHour + (hours >= 0.0 ? 0.5 : -0.5);
      // The limit is long.MaxValue ticks expressed in milliseconds, so the tick product cannot
      // overflow.
      if (milliseconds > 922337203685477.0 || milliseconds < -922337203685477.0)
        throw new OverflowException();
      return new TimeSpan((long) milliseconds * TicksPerMillisecond);
    }

    public static double TimeSpanToHours(TimeSpan time) => time.Ticks * HoursPerTick;
  }
}
