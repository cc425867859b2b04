using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Describes grid data whose rows are spaced at a fixed time interval from a starting time.
    /// </summary>
    public class TimeIndexedGridDataInfo
    {
        public TimeIndexedGridDataInfo(bool isTimeIndexed, DateTime startingTime, int intervalSize, TimeUnit intervalUnits)
        {
            IsTimeIndexed = isTimeIndexed;
            StartingTime = startingTime;
            IntervalSize = intervalSize;
            IntervalUnits = intervalUnits;
        }

        public bool IsTimeIndexed { get; private set; }
        public DateTime StartingTime { get; private set; }
        public int IntervalSize { get; private set; }
        public TimeUnit IntervalUnits { get; private set; }
    }
}
