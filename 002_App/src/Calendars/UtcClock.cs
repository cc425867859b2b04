/*
 * Supplies the current UTC time from the system clock.
 */
using System;
using Expressions2;

namespace Calendars
{
    internal class UtcClock : IClock
    {
        public DateTime RightNowUTC => DateTime.UtcNow;
    }
}
