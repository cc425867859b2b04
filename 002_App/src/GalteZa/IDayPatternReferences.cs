namespace GalteZa
{
    /// <summary>
    /// The day patterns a work schedule refers to, in order.
    /// </summary>
    public interface IDayPatternReferences : IDorvetecCollection<IDayPattern>
    {
        new int Count { get; set; }
        new IDayPattern this[int index] { get; set; }
    }
}
