namespace Schedules;

/// <summary>
/// Absolute interval with a value; the index field only records list position so overlap resolution
/// can keep a stable order.
/// </summary>
internal readonly struct TimeInterval2
{
    public DateTime Start()
    {
        return start;
    }

    public DateTime End()
    {
        return end;
    }

    public double Value()
    {
        return value;
    }

    public TimeSpan Duration() => this.End() - this.Start();

    /// <summary>
    /// Not a start time but an index, the object's index in the original list that it came from.  Separating this 
    /// into a separate type wasn't practical as we ended up sorting it along with the start time.
    /// </summary>
    public int Index()
    {
        return index;
    }

    public TimeInterval2(DateTime start, DateTime end, double value, int index = 0)
    {
        this.start = start;
        this.end = end;
        this.value = value;
        this.index = index;
    }

    /// <summary>
    /// Copies bounds and value but resets the index to 0, so merged or split pieces never carry the
    /// sort index of their source.
    /// </summary>
    internal TimeInterval2(TimeInterval2 x)
    {
        start = x.Start();
        end = x.End();
        value = x.Value();
        index = 0;
    }

    private readonly DateTime start;
    private readonly DateTime end;
    private readonly double value;
    private readonly int index;
}
