namespace Schedules;

using System;
using Calendars;
using Storage;

/// <summary>
/// A work schedule run against the simulation clock: the value (for example a resource's capacity)
/// that the calendar and its exceptions give at each time. It follows the clock with one scheduled
/// event per change and answers the schedule functions of expressions. Times are hours since the
/// clock's start.
/// </summary>
internal class TaskSchedule
{
    private readonly CalendarDefinition calendar;
    private readonly Constraints.Calendar clock;
    private readonly TimelineBase timeline;
    private readonly Constraints.TableRowHandler changeHandler;
    private Constraints.CalendarEvent changeEvent;
    private double currentValue;
    private EventHandler startChanged;
    private EventHandler finishChanged;

    public TaskSchedule(CalendarDefinition calendar, Constraints.Calendar clock, ExecutionContext context, ObjectRunSpace parent,
        WorkDayException[] dayExceptions, WorkPeriodException[] periodExceptions)
    {
        this.calendar = calendar;
        this.clock = clock;
        timeline = new ZeroDefaultTimeline(calendar, context, parent, dayExceptions, periodExceptions);
        changeHandler = OnChangeDue;
        // The value in force now is taken at once; later changes come through the change event.
        RateSpan span = timeline.CreateCursor(clock.CurrentTime()).Next();
        currentValue = span.Rate();
        ScheduleChange(span);
    }

    /// <summary>Raised when the value changes.</summary>
    public void AddStartChanged(EventHandler handler) => startChanged += handler;
    public void RemoveStartChanged(EventHandler handler) => startChanged -= handler;

    /// <summary>Raised at every boundary of the schedule, after the value is updated.</summary>
    public void AddFinishChanged(EventHandler handler) => finishChanged += handler;
    public void RemoveFinishChanged(EventHandler handler) => finishChanged -= handler;

    public string GetTaskName() => calendar.GetName();

    /// <summary>The calendar this schedule runs; two schedules over the same calendar are the same task.</summary>
    public CalendarDefinition GetTask() => calendar;

    /// <summary>The value in force now.</summary>
    public double GetStartValue() => currentValue;

    /// <summary>The value that follows the one in force now.</summary>
    public double GetFinishValueNow() => FindFlatEndValue(clock.CurrentHours());

    /// <summary>Hours until the value in force now changes; infinite when it never does.</summary>
    public double GetStartOffsetNow() => GetFinishSlack(clock.CurrentHours());

    /// <summary>The value at the given time.</summary>
    public double GetStartValueAt(double time) => CursorAt(time).Next().Rate();

    /// <summary>The first value after the given time that differs from the value then.</summary>
    public double FindFlatEndValue(double time)
    {
        ScheduleCursor cursor = CursorAt(time);
        RateSpan span = cursor.Next();
        double value = span.Rate();
        while (!span.IsUnbounded())
        {
            span = cursor.Next();
            if (span.Rate() != value)
            {
                return span.Rate();
            }
        }
        return value;
    }

    /// <summary>Hours from the given time until the value changes; infinite when it never does.</summary>
    public double GetFinishSlack(double time)
    {
        ScheduleCursor cursor = CursorAt(time);
        RateSpan span = cursor.Next();
        double value = span.Rate();
        double hours = 0.0;
        while (true)
        {
            if (span.IsUnbounded())
            {
                return double.PositiveInfinity;
            }
            hours += span.Cost();
            span = cursor.Next();
            if (span.Rate() != value)
            {
                return hours;
            }
        }
    }

    /// <summary>The time at which the value next changes after the given time.</summary>
    public double GetStartOffset(double time) => time + GetFinishSlack(time);

    public double MinRateBetween(double from, double to)
    {
        double result = double.PositiveInfinity;
        ForEachSpanBetween(from, to, (value, hours) => result = Math.Min(result, value));
        return result;
    }

    public double MaxRateBetween(double from, double to)
    {
        double result = double.NegativeInfinity;
        ForEachSpanBetween(from, to, (value, hours) => result = Math.Max(result, value));
        return result;
    }

    /// <summary>The time-weighted average value between the two times.</summary>
    public double SumWorkBetween(double from, double to)
    {
        if (!(to > from))
        {
            return GetStartValueAt(from);
        }
        double sum = 0.0;
        ForEachSpanBetween(from, to, (value, hours) => sum += value * hours);
        return sum / (to - from);
    }

    /// <summary>
    /// Calls back with the value and the hours it holds for each span overlapping the period; an
    /// empty period gives the one span at its start.
    /// </summary>
    private void ForEachSpanBetween(double from, double to, Action<double, double> visit)
    {
        ScheduleCursor cursor = CursorAt(from);
        double remaining = Math.Max(0.0, to - from);
        do
        {
            RateSpan span = cursor.Next();
            double hours = Math.Min(span.Cost(), remaining);
            visit(span.Rate(), hours);
            if (span.IsUnbounded())
            {
                return;
            }
            remaining -= hours;
        }
        while (remaining > 0.0);
    }

    internal ScheduleCursor CursorAt(double time)
    {
        return timeline.CreateCursor(clock.HoursToDateTime(time));
    }

    /// <summary>
    /// Schedules the change event for the end of the span in force; a span that never ends needs
    /// none.
    /// </summary>
    private void ScheduleChange(RateSpan span)
    {
        if (span.IsUnbounded())
        {
            return;
        }
        changeEvent = clock.Pool().Rent();
        changeEvent.SetCallback(changeHandler);
        changeEvent.SetPriority(clock.CurrentHours() + span.Cost());
        clock.ScheduleNormal(changeEvent);
    }

    private void OnChangeDue(Constraints.CalendarEvent calendarEvent)
    {
        clock.Pool().Return(calendarEvent);
        changeEvent = null;
        RateSpan span = timeline.CreateCursor(clock.CurrentTime()).Next();
        double previous = currentValue;
        currentValue = span.Rate();
        ScheduleChange(span);
        if (currentValue != previous)
        {
            startChanged?.Invoke(this, EventArgs.Empty);
        }
        finishChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Stops following the clock; the schedule raises no more changes.</summary>
    public void Detach()
    {
        if (changeEvent != null)
        {
            clock.Unschedule(changeEvent);
            clock.Pool().Return(changeEvent);
            changeEvent = null;
        }
    }
}
