namespace GalteZa
{
    public interface INamedList
    {
        /// <summary>
        /// Rows is read-only; rows are reached through it, not replaced.
        /// </summary>
        IRows Rows { get; }
    }
}
