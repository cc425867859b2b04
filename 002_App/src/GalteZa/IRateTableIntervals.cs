namespace GalteZa
{
    /// <summary>
    /// The intervals of a rate table, in time order.
    /// </summary>
    public interface IRateTableIntervals : IDorvetecCollection<IRateTableInterval>
    {
    }
}
