/*
 * Wraps a TimeSpan and prints it as a day, hour and minute change; NoValue holds MaxValue to mark
 * a missing value. Equality and ordering use the wrapped span, so NoValue sorts after every real
 * duration.
 */
namespace ModelHelpers;

using System;

internal class DurationValue : IComparable
{
    public static readonly DurationValue NoValue = new DurationValue();
    private TimeSpan duration;

    internal DurationValue(TimeSpan span)
    {
        this.duration = span;
    }

    public override bool Equals(object obj)
    {
        DurationValue other = obj as DurationValue;
        return other != null && this.duration.Equals(other.duration);
    }

    public override int GetHashCode()
    {
        return this.duration.GetHashCode();
    }

    public override string ToString()
    {
        // Reference check: only the NoValue instance itself prints "(No value)".
        if (this == NoValue)
        {
            return "(No value)";
        }

        if (this.duration == TimeSpan.Zero)
        {
            return "No change";
        }
        string text = string.Empty;
        TimeSpan timeSpan;
        if (this.duration < TimeSpan.Zero)
        {
            text = "-";
            timeSpan = TimeSpan.Zero - this.duration;
        }
        else
        {
            timeSpan = this.duration;
        }

        // Drops seconds and rounds up only above 30, and the TimeSpan constructor carries minute
        // overflow. So 2h 59m 45s becomes "0d 3h 0m", while 30 seconds exactly rounds down.
        timeSpan = new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes + ((timeSpan.Seconds > 30) ? 1 : 0), 0);

        return text + timeSpan.ToString("%d'd '%h'h '%m'm'");
    }

    private DurationValue()
    {
        this.duration = TimeSpan.MaxValue;
    }

    public int CompareTo(object obj)
    {
        return this.duration.CompareTo(((DurationValue)obj).duration);
    }
}
