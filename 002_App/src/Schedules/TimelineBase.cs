/*
 * Builds, once per calendar, the two tables a ScheduleCursor walks: a chain of value blocks
 * covering one repeating cycle, and a sorted list of absolute exception intervals. Derived classes
 * choose the number read from each kind of entry and the default that fills gaps. Blocks come from
 * cycle periods and from day patterns laid at one-day steps. Exceptions are layered by
 * MergeIntervals in this order: calendar work periods, calendar day exceptions, calendar period
 * exceptions, additional day exceptions, then additional period exceptions. Each layer overrides
 * the ones before it where they overlap.
 */
namespace Schedules;

using Calendars;
using Storage;

internal abstract class TimelineBase
{
    public TimelineBase(CalendarDefinition workingHoursSource, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace, WorkDayException[]? additionalWorkDayExceptions = null,
        WorkPeriodException[]? additionalWorkPeriodExceptions = null)
    {
        // These fields must be set before the builders run, because BuildValueBlocks reads
        // calendar, and ExpandWorkDayExceptions reads context and runSpace, from the fields.
        calendar = workingHoursSource;
        context = tokenRunSpace;
        this.runSpace = runSpace;
        valueBlocks = this.BuildValueBlocks(tokenRunSpace, runSpace, workingHoursSource.GetCycleLength(context, this.runSpace));
        exceptionIntervals = this.BuildExceptionIntervals(additionalWorkDayExceptions, additionalWorkPeriodExceptions, tokenRunSpace, runSpace);
    }

    /// <summary>
    /// The calendar's start date and cycle length are fetched again on each call rather than
    /// stored.
    /// </summary>
    public ScheduleCursor CreateCursor(DateTime y)
    {
        return new ScheduleCursor(this, calendar.GetStartDate(context, runSpace), calendar.GetCycleLength(context, runSpace), y);
    }

    /// <summary>
    /// This is 1,825,000 days, beyond the 1,460,000-day limit in RateSpan.IsUnbounded, so a span of
    /// this length counts as never ending.
    /// </summary>
    internal static TimeSpan HorizonLength()
    {
        return TimeSpan.FromDays(365000 * 5);
    }

    internal TimingRecord[] ValueBlocks()
    {
        return valueBlocks;
    }

    private readonly CalendarDefinition calendar;
    private readonly ExecutionContext context;
    private readonly ObjectRunSpace runSpace;
    private readonly TimingRecord[] valueBlocks;
    private readonly TimeInterval2[] exceptionIntervals;

    /// <summary>
    /// Builds records where StartTime is used as a length, EndTime as the offset within the cycle,
    /// ElapsedValue as the value and SampleCount as the next record's index. For a 24h cycle,
    /// default 0 and one segment 8h–16h at 1, the result is [0h, 8h long, 0, next 1], [8h, 8h long,
    /// 1, next 2], [16h, 16h long, 0, next 1]. The trailing record absorbs the leading one across
    /// the cycle boundary.
    /// </summary>
    private TimingRecord[] BuildValueBlocks(ExecutionContext tokenRunSpace, ObjectRunSpace now, TimeSpan cycleLength)
    {
        var records = new List<TimingRecord>();
        var list = new List<Segment>();

        var workCyclePeriods = calendar.GetNonOverlappingWorkCyclePeriods(tokenRunSpace, now);
        if (workCyclePeriods != null)
        {
            list.AddRange(workCyclePeriods.Select(workCyclePeriod =>
                new Segment(workCyclePeriod.Start(), workCyclePeriod.End(), GetValueForWorkPeriodCycleInfo(workCyclePeriod))));
        }

        var dayPatternReferences = calendar.GetDayPatternReferences();
        if (dayPatternReferences != null)
        {
            var dayIndex = 0;
            foreach (var dayPatternReference in dayPatternReferences)
            {
                if (dayPatternReference.DayPattern != null)
                {
                    // The pattern at position i starts i days into the cycle.
                    var timeSpan = TimeSpan.FromDays(dayIndex);
                    foreach (var workingHours in dayPatternReference.DayPattern.WorkPeriods)
                    {
                        list.Add(new Segment(timeSpan + workingHours.StartOffset, timeSpan + workingHours.EndOffset, GetValueForWorkPeriod(workingHours, tokenRunSpace, now)));
                    }
                }

                dayIndex++;
            }
        }
        // Drops empty segments and those lying wholly outside [0, cycleLength); negative starts
        // are clamped to zero next.
        list.RemoveAll(workPeriod => workPeriod.Start() >= cycleLength || workPeriod.Duration() == TimeSpan.Zero || workPeriod.End() <= TimeSpan.Zero);
        for (var index = 0; index < list.Count; index++)
        {
            var element = list[index];
            if (element.Start() < TimeSpan.Zero)
            {
                list[index] = new Segment(TimeSpan.Zero, element.End(), element.Value());
            }
        }
        list.Sort((x, y) => x.Start().CompareTo(y.Start()));
        // With no segments, a single self-linked record holds the default over the whole horizon.
        if (list.Count == 0)
        {
            records.Add(new TimingRecord
            {
                StartTime = HorizonLength(),
                ElapsedValue = DefaultValue,
                SampleCount = 0,
                EndTime = TimeSpan.Zero
            });
        }
        else
        {
            var last = list[list.Count - 1];
            // Cuts the last segment at the cycle end and drops it if nothing remains.
            last = new Segment(last.Start(), new TimeSpan(Math.Min(last.End().Ticks, cycleLength.Ticks)),
                last.Value());
            if (last.Duration() != TimeSpan.Zero)
            {
                list[list.Count - 1] = last;
            }
            else
            {
                list.RemoveAt(list.Count - 1);
            }
            var position = TimeSpan.Zero;
            var currentValue = DefaultValue;
            var firstIndex = 0;
            var first = list[0];
            if (first.Start() == TimeSpan.Zero)
            {
                records.Add(new TimingRecord
                {
                    StartTime = list[0].Duration(),
                    ElapsedValue = list[0].Value(),
                    SampleCount = 1,
                    EndTime = TimeSpan.Zero
                });
                position = list[0].End();
                currentValue = list[0].Value();
                firstIndex = 1;
            }
          for (var index = firstIndex; index < list.Count; index++)
          {
            var segment = list[index];
            // A gap before the segment is filled with DefaultValue, extending the previous record
            // when that record already holds the default.
            if (segment.Start() != position)
            {
              var gap = list[index].Start() - position;
              if (currentValue == DefaultValue && records.Count > 0)
              {
                var previous = records[records.Count - 1];
                previous.StartTime += gap;
                records[records.Count - 1] = previous;
              }
              else
              {
                records.Add(new TimingRecord
                {
                  StartTime = gap,
                  ElapsedValue = DefaultValue,
                  SampleCount = records.Count + 1,
                  EndTime = position
                });
              }
              position = list[index].Start();
              currentValue = DefaultValue;
            }
            // A segment whose value matches the current value extends the previous record instead
            // of starting a new one.
            if (segment.Value() == currentValue && records.Count > 0)
            {
              var previous = records[records.Count - 1];
              previous.StartTime += segment.Duration();
              records[records.Count - 1] = previous;
              position = segment.End();
            }
            else
            {
              records.Add(new TimingRecord
              {
                StartTime = list[index].Duration(),
                ElapsedValue = list[index].Value(),
                SampleCount = records.Count + 1,
                EndTime = list[index].Start()
              });
              position = list[index].End();
              currentValue = list[index].Value();
            }
          }
          // Time after the last record up to cycleLength is filled the same way.
          var coveredEnd = records[records.Count - 1].EndTime + records[records.Count - 1].StartTime;
          if (coveredEnd != cycleLength)
          {
            var remaining = cycleLength - coveredEnd;
            if (currentValue == DefaultValue && records.Count > 0)
            {
              var previous = records[records.Count - 1];
              previous.StartTime += remaining;
              records[records.Count - 1] = previous;
            }
            else
            {
              records.Add(new TimingRecord
              {
                StartTime = remaining,
                ElapsedValue = DefaultValue,
                SampleCount = records.Count + 1,
                EndTime = position
              });
            }
          }
          // The last record links back to index 0. If its value equals the first record's, a lone
          // record becomes unbounded; otherwise the last record takes the first record's length
          // and links to 1, so record 0 is reached only through MoveTo.
          var wrap = records[records.Count - 1];
          wrap.SampleCount = 0;
          if (wrap.ElapsedValue == records[0].ElapsedValue)
          {
            if (records.Count == 1)
            {
              wrap.StartTime = HorizonLength();
            }
            else
            {
              wrap.StartTime += records[0].StartTime;
              wrap.SampleCount = 1;
            }
          }

          records[records.Count - 1] = wrap;
        }

        return records.ToArray();
    }

    internal TimeInterval2[] ExceptionIntervals()
    {
        return exceptionIntervals;
    }

    private TimeInterval2[] BuildExceptionIntervals(WorkDayException[]? additionalWorkDayExceptions, WorkPeriodException[]? additionalWorkPeriodExceptions, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace)
    {
        List<TimeInterval2>? list = null;

        // When the calendar returns no work periods, list stays null and the first merge returns
        // the day exceptions alone.
        var workPeriodInfos = calendar.GetNonOverlappingWorkPeriods(tokenRunSpace, runSpace);
        if (workPeriodInfos != null)
        {
            list = workPeriodInfos.Select(ToInterval).ToList();
        }

        // A null result from the calendar yields an empty list.
        var list2 = ExpandWorkDayExceptions(calendar.GetWorkDayExceptions(tokenRunSpace, runSpace));

        var list3 = MergeIntervals(list, list2);

        List<TimeInterval2> list4;
        var workPeriodExceptions = calendar.GetWorkPeriodExceptions(tokenRunSpace, runSpace);
        if (workPeriodExceptions != null)
        {
            // Period exceptions are normalized before merging so that the merge gets sorted input
            // without internal overlaps.
            list4 = [];
            foreach (var item in workPeriodExceptions)
            {
                list4.Add(new TimeInterval2(item.Start, item.End,
                    GetValueFromWorkPeriodException(item, tokenRunSpace, runSpace), 0));
            }

            Normalize(list4);

            list3 = MergeIntervals(list3, list4);
        }

        // Additional exceptions are merged after the calendar's own, so they override them.
        if (additionalWorkDayExceptions != null && additionalWorkDayExceptions.Length > 0)
        {
            var list5 = ExpandWorkDayExceptions(additionalWorkDayExceptions);
            list3 = MergeIntervals(list3, list5);
        }

        if (additionalWorkPeriodExceptions != null && additionalWorkPeriodExceptions.Length > 0)
        {
            list4 = [];
            foreach (var additionalWorkPeriodException in additionalWorkPeriodExceptions)
            {
                list4.Add(new TimeInterval2(additionalWorkPeriodException.Start, additionalWorkPeriodException.End,
                    GetValueFromWorkPeriodException(additionalWorkPeriodException, tokenRunSpace, runSpace), 0));
            }

            Normalize(list4);

            list3 = MergeIntervals(list3, list4);
        }

        return list3.ToArray();
    }

    /// <summary>
    /// Turns each day exception that has a day pattern into intervals covering its whole day. The
    /// pattern's periods are placed at Date plus their offsets, and every gap from midnight to the
    /// next midnight gets DefaultValue. Covering the full day lets the exception replace whatever
    /// lower layers hold for it. Exceptions without a pattern add nothing.
    /// </summary>
    private List<TimeInterval2> ExpandWorkDayExceptions<T>(T? workDayExceptions) where T : IEnumerable<WorkDayException>
    {
        var list = new List<TimeInterval2>();
        if (workDayExceptions == null)
        {
            return list;
        }

        using var enumerator = workDayExceptions.GetEnumerator();
        while (enumerator.MoveNext())
        {
            var workDayException = enumerator.Current;
            var list2 = new List<TimeInterval2>();
            if (workDayException.DayPattern != null)
            {
                foreach (var workingHours in workDayException.DayPattern.WorkPeriods)
                {
                    list2.Add(new TimeInterval2(workDayException.Date + workingHours.StartOffset,
                        workDayException.Date + workingHours.EndOffset,
                        GetValueForWorkPeriod(workingHours, context, runSpace), 0));
                }

                list2.Sort((x, y) => x.Start().CompareTo(y.Start()));
                var dateTime = workDayException.Date.Date;
                for (var i = 0; i < list2.Count; i++)
                {
                    if (list2[i].Start() != dateTime)
                    {
                        list.Add(new TimeInterval2(dateTime, list2[i].Start(), DefaultValue, 0));
                    }

                    list.Add(new TimeInterval2(list2[i]));
                    dateTime = list2[i].End();
                }

                var dayEnd = workDayException.Date.Date + TimeSpan.FromDays(1);
                if (dateTime < dayEnd)
                {
                    list.Add(new TimeInterval2(dateTime, dayEnd, DefaultValue, 0));
                }
            }
        }

        Normalize(list);
        return list;
    }

    /// <summary>
    /// Merges two start-sorted lists without internal overlaps, and listB wins wherever they
    /// overlap. Split remainders are written back into both inputs, so the inputs are changed. For
    /// example, A [9–17 at 1] and B [12–13 at 0] give 9–12 at 1, then 12–13 at 0, then 13–17 at 1
    /// from the tail loop. A null listA returns a copy of listB.
    /// </summary>
    private List<TimeInterval2> MergeIntervals(List<TimeInterval2>? listA, List<TimeInterval2> listB)
    {
        if (listA == null)
        {
            return new List<TimeInterval2>(listB);
        }

        var list = new List<TimeInterval2>(listA.Count + listB.Count);
        var num = 0;
        var num2 = 0;
        while (num < listA.Count && num2 < listB.Count)
        {
            if (listA[num].End() <= listB[num2].Start())
            {
                list.Add(new TimeInterval2(listA[num++]));
                continue;
            }

            if (listB[num2].End() <= listA[num].Start())
            {
                list.Add(new TimeInterval2(listB[num2++]));
                continue;
            }

            var bt = listA[num];
            var bt2 = listB[num2];
            // Emits only the head of the earlier-starting item; the shared part is handled on a
            // later pass once the starts are equal.
            if (bt.Start() < bt2.Start())
            {
                list.Add(new TimeInterval2(bt.Start(), bt2.Start(), bt.Value(), 0));
                bt = new TimeInterval2(bt2.Start(), bt.End(), bt.Value(), bt.Index());
                listA[num] = bt;
            }
            else if (bt2.Start() < bt.Start())
            {
                list.Add(new TimeInterval2(bt2.Start(), bt.Start(), bt2.Value(), 0));
                bt2 = new TimeInterval2(bt.Start(), bt2.End(), bt2.Value(), bt2.Index());
                listB[num2] = bt2;
            }
            else
            {
                // When starts are equal, the shared part up to the earlier end takes listB's
                // value, and an item with no remainder is consumed.
                var dt = bt.End() < bt2.End() ? bt.End() : bt2.End();
                list.Add(new TimeInterval2(bt2.Start(), dt, bt2.Value(), 0));
                bt = new TimeInterval2(dt, bt.End(), bt.Value(), bt.Index());
                if (bt.Duration() > TimeSpan.Zero)
                {
                    listA[num] = bt;
                }
                else
                {
                    num++;
                }

                bt2 = new TimeInterval2(dt, bt2.End(), bt2.Value(), bt2.Index());
                if (bt2.Duration() > TimeSpan.Zero)
                {
                    listB[num2] = bt2;
                }
                else
                {
                    num2++;
                }
            }
        }

        // Remaining items no longer overlap and are copied as they are.
        while (num < listA.Count)
        {
            list.Add(new TimeInterval2(listA[num++]));
        }

        while (num2 < listB.Count)
        {
            list.Add(new TimeInterval2(listB[num2++]));
        }

        return list;
    }

    /// <summary>
    /// Runs the intervals through the shared normalizer, and between its sort step and its overlap
    /// steps joins touching neighbours with equal value. For example, [8–12 at 1], [12–13 at 1],
    /// [13–17 at 2] become [8–13 at 1], [13–17 at 2], and a joined interval keeps the first one's
    /// Index.
    /// </summary>
    private void Normalize(List<TimeInterval2> intervals)
    {
        var array = intervals.ToArray();
        normalizer.SortAndIndex(array);
        intervals.Clear();
        intervals.AddRange(array);
        for (var i = 0; i < intervals.Count; i++)
        {
            var interval = intervals[i];
            while (i + 1 < intervals.Count && interval.End() == intervals[i + 1].Start() && interval.Value() == intervals[i + 1].Value())
            {
                interval = new TimeInterval2(interval.Start(), intervals[i + 1].End(), interval.Value(), interval.Index());
                intervals[i] = interval;
                intervals.RemoveAt(i + 1);
            }
        }

        array = normalizer.ResolveOverlaps(intervals.ToArray());
        normalizer.TrimOverlaps(array);
        intervals.Clear();
        intervals.AddRange(array);
    }

    /// <summary>
    /// A single static instance serves every timeline.
    /// </summary>
    private static readonly IntervalNormalizer normalizer = new();

    private TimeInterval2 ToInterval(DateInterval workPeriodInfo)
    {
        return new TimeInterval2(workPeriodInfo.Start(), workPeriodInfo.End(), GetValueForWorkPeriodInfo(workPeriodInfo), 0);
    }

    /// <summary>
    /// Supplies the value of day-pattern periods, both for the block chain and for expanded day
    /// exceptions.
    /// </summary>
    protected abstract double GetValueForWorkPeriod(WorkPeriod workingHours, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace);

    /// <summary>
    /// This value fills gaps in blocks and in expanded day exceptions, and gap records holding it
    /// are merged.
    /// </summary>
    internal abstract double DefaultValue { get; }

    /// <summary>
    /// Returns the value of a <see cref="DateInterval"/>.
    /// </summary>
    protected abstract double GetValueForWorkPeriodInfo(DateInterval workPeriodInfo);

    /// <summary>
    /// Returns the value of a <see cref="TimeInterval"/>.
    /// </summary>
    protected abstract double GetValueForWorkPeriodCycleInfo(TimeInterval workCyclePeriod);

    /// <summary>
    /// Returns the value of a <see cref="IIntervalValue"/>.
    /// </summary>
    protected abstract double GetValueFromWorkPeriodException(IIntervalValue workPeriodException, ExecutionContext tokenRunSpace, ObjectRunSpace runSpace);

    protected abstract double GetValueForWorkPeriod(WorkPeriod workingHours);

    /// <summary>
    /// Offsets within one cycle, used only while building the block chain.
    /// </summary>
    private readonly struct Segment
    {
        public Segment(TimeSpan start, TimeSpan end, double value)
        {
            this.start = start;
            this.end = end;
            this.value = value;
        }

        public TimeSpan Start()
        {
            return start;
        }

        public TimeSpan End()
        {
            return end;
        }

        public double Value()
        {
            return value;
        }

        public TimeSpan Duration() => this.End() - this.Start();

        private readonly TimeSpan start;
        private readonly TimeSpan end;
        private readonly double value;
    }

    /// <summary>
    /// Adapts TimeInterval2 to OverlapResolver, with start and end as DateTime and Index as the
    /// item's position. Pieces created here keep the value but get index 0.
    /// </summary>
    private class IntervalNormalizer : OverlapResolver<TimeInterval2, DateTime>
    {
        protected override TimeInterval2 CreateNewItem(DateTime start, DateTime end, TimeInterval2 value)
        {
            return new TimeInterval2(start, end, value.Value(), 0);
        }

        protected override DateTime GetEnd(TimeInterval2 item)
        {
            return item.End();
        }

        protected override int GetIndex(TimeInterval2 item)
        {
            return item.Index();
        }

        protected override DateTime GetStart(TimeInterval2 item)
        {
            return item.Start();
        }

        protected override TimeInterval2 SetIndex(TimeInterval2 item, int index)
        {
            return new TimeInterval2(item.Start(), item.End(), item.Value(), index);
        }
    }
}
