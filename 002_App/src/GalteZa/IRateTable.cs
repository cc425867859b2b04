namespace GalteZa
{
    /// <summary>
    /// A rate table: a repeating sequence of equal intervals, each with its own rate.
    /// </summary>
    public interface IRateTable
    {
        string Name { get; set; }
        string Description { get; set; }
        double IntervalSize { get; set; }
        TimeUnit IntervalSizeUnit { get; set; }
        int NumberOfIntervals { get; set; }
        IRateTableIntervals Intervals { get; }
    }
}
