namespace GalteZa
{
    /// <summary>
    /// A plain collection of default tuples with no members of its own.
    /// </summary>
    public interface IRepeatGroupDefaultTuples : IDorvetecCollection<IRepeatGroupDefaultTuple>
    {
    }
}
