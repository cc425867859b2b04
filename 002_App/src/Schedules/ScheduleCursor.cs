/*
 * Walks a TimelineBase forward in time, and each Next call returns a RateSpan holding the value in
 * force and how long it lasts. The timeline's blocks repeat in cycles starting at cycleStartDate,
 * while its exception intervals are absolute and take over where they fall. MoveTo locates the
 * cycle, the block and any exception covering an instant. ApplyBlock and ApplyException then load
 * the next span, joining neighbours of equal rate, and leave flags that steer the following Next.
 */
namespace Schedules;

internal class ScheduleCursor
{
    public ScheduleCursor(TimelineBase timeline, DateTime cycleStartDate, TimeSpan cycleLength, DateTime time)
    {
        this.timeline = timeline;
        this.cycleStartDate = cycleStartDate;
        this.cycleLength = cycleLength;
        MoveTo(time);
    }

    private TimingRecord[] Blocks()
    {
        return timeline.ValueBlocks();
    }

    private TimeInterval2[] Exceptions()
    {
        return timeline.ExceptionIntervals();
    }

    private DateTime CurrentCycleStart()
    {
        return cycleStartDate + TimeSpan.FromTicks(cycleLength.Ticks * cycleIndex);
    }

    /// <summary>
    /// Finds the cycle by floor division. With a 7-day cycle and a time 3 days before
    /// cycleStartDate, tick division truncates to 0 with remainder -3 days, and the correction
    /// gives offset 4 days and cycleIndex -1. The search starts at exceptionIndex, so exceptions
    /// already passed are skipped.
    /// </summary>
    private void MoveTo(DateTime time)
    {
        nextReset = DateTime.MinValue;
        pendingException = false;
        blockIndex = int.MinValue;
        current = new RateSpan(timeline.DefaultValue, TimelineBase.HorizonLength());
        var cycle = this.cycleLength;
        var timeSpan = time - cycleStartDate;
        cycleIndex = (int)(timeSpan.Ticks / cycle.Ticks);
        var offset = new TimeSpan(timeSpan.Ticks % cycle.Ticks);
        if (offset.Ticks < 0L)
        {
            offset += cycle;
            cycleIndex--;
        }
        var found = false;
        var target = cycleStartDate + new TimeSpan(cycleIndex * cycle.Ticks) + offset;
        var key = new TimeInterval2(target, target, 0.0);
        // x is the array element and y the probe. The comparer returns 0 when the probe's start
        // lies in [Start, End) and -1 when the element ends at or before it, so a miss yields the
        // complement of the first exception after the probe.
        var num = Array.BinarySearch(Exceptions(), exceptionIndex, Exceptions().Length - exceptionIndex, key, Comparer<TimeInterval2>.Create((x, y) =>
        {
            if (y.Start() >= x.Start() && y.Start() < x.End())
            {
                return 0;
            }

            if (x.End() <= y.Start())
            {
                return -1;
            }

            return 1;
        }));
        if (num >= 0)
        {
            exceptionIndex = num;
            ApplyException();
            current = current.Advance(-(target - Exceptions()[num].Start()));
            found = true;
        }
        else
        {
            exceptionIndex = ~num;
        }

        blockIndex = -1;
        var blockStart = TimeSpan.Zero;
        if (Blocks() == null)
        {
            return;
        }

        for (var i = 0; i < Blocks().Length; i++)
        {
            var workAdjustmentChange = Blocks()[i];
            // Summed block lengths locate the block containing offset. If an exception already set
            // current, only blockIndex is recorded so that Next can resume the chain.
            if (offset >= blockStart && offset < blockStart + workAdjustmentChange.StartTime)
            {
                blockIndex = i;
                if (found)
                {
                    break;
                }

                ApplyBlock();
                current = current.Advance(-(offset - blockStart));
                return;
            }

            blockStart += workAdjustmentChange.StartTime;
        }
    }

    /// <summary>
    /// Returns the span loaded by the previous step and prepares the next one. A pending jump comes
    /// before a pending exception, and a pending exception comes before the block chain.
    /// </summary>
    public RateSpan Next()
    {
        var bu = current;
        if (nextReset != DateTime.MinValue)
        {
            var dt = nextReset;
            nextReset = DateTime.MinValue;
            MoveTo(dt);
            return bu;
        }

        if (pendingException)
        {
            ApplyException();
            return bu;
        }

        var previousIndex = blockIndex;
        // SampleCount holds the index of the following block, and a step to an equal or lower
        // index means the chain wrapped into the next cycle.
        blockIndex = Blocks()[blockIndex].SampleCount;
        if (blockIndex <= previousIndex)
        {
            cycleIndex++;
        }

        ApplyBlock();
        return bu;
    }

    /// <summary>
    /// Loads the exception, then probes its end with MoveTo and joins the following span if its
    /// rate matches. MoveTo overwrites exceptionIndex and the flags, so they are restored, and
    /// nextReset marks the end of the joined span.
    /// </summary>
    private void ApplyException()
    {
        current = new RateSpan(Exceptions()[exceptionIndex].Value(), Exceptions()[exceptionIndex].Duration());
        nextReset = Exceptions()[exceptionIndex].End();
        var bu = current;
        var dt = nextReset;
        var savedIndex = exceptionIndex;
        MoveTo(dt);
        if (current.Rate() == bu.Rate())
        {
            bu = bu.Advance(current.Span());
        }

        current = bu;
        exceptionIndex = savedIndex;
        nextReset = Exceptions()[exceptionIndex].Start() + current.Span();
        pendingException = false;
        exceptionIndex++;
    }

    private void ApplyBlock()
    {
        var workAdjustmentChange = Blocks()[blockIndex];
        current = new RateSpan(workAdjustmentChange.ElapsedValue, workAdjustmentChange.StartTime);
        if (Exceptions() == null || exceptionIndex >= Exceptions().Length)
        {
            return;
        }

        var bt = Exceptions()[exceptionIndex];
        // These are the block's absolute start and end in this cycle: EndTime is used as the
        // block's offset and StartTime as its length.
        var dt = CurrentCycleStart() + workAdjustmentChange.EndTime;
        var dt2 = CurrentCycleStart() + workAdjustmentChange.EndTime + workAdjustmentChange.StartTime;
        if (dt == bt.Start())
        {
            current = new RateSpan(bt.Value(), bt.Duration());
            nextReset = bt.End();
            exceptionIndex++;
        }
        else if (bt.Start() <= dt2)
        {
            var flag = false;
            // Exceptions with the block's value are either skipped when they end inside it or
            // joined when they run past its end. The first exception with a different value trims
            // the block to end at that exception's start and leaves the exception pending.
            while (bt.Start() <= dt2 && !flag)
            {
                if (bt.Value() == workAdjustmentChange.ElapsedValue)
                {
                    if (bt.End() > dt2)
                    {
                        var bu = current;
                        var timeSpan = dt2 - bt.Start();
                        ApplyException();
                        // Block 8:00–12:00 at 1 plus exception 11:00–14:00 at 1 gives 4h + 3h - 1h
                        // overlap = 6h, ending at 14:00.
                        bu = bu.Advance(current.Span() - timeSpan);
                        current = bu;
                        nextReset = dt + current.Span();
                        flag = true;
                    }
                    else
                    {
                        exceptionIndex++;
                        if (exceptionIndex < Exceptions().Length)
                        {
                            bt = Exceptions()[exceptionIndex];
                        }
                        else
                        {
                            flag = true;
                        }
                    }
                }
                else
                {
                    pendingException = true;
                    current = current.Advance(-(CurrentCycleStart() + workAdjustmentChange.EndTime + workAdjustmentChange.StartTime - bt.Start()));
                    flag = true;
                }
            }
        }
    }

    private readonly TimelineBase timeline;
    private readonly DateTime cycleStartDate;
    private readonly TimeSpan cycleLength;
    private RateSpan current;
    private int cycleIndex;
    private int blockIndex = int.MinValue;
    private int exceptionIndex;
    private bool pendingException;
    /// <summary>
    /// DateTime.MinValue means no jump is pending.
    /// </summary>
    private DateTime nextReset;
}
