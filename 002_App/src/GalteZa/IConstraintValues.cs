namespace GalteZa
{
    public interface IConstraintValues
    {
        /// <summary>
        /// Read-only lookup by name; constraint values cannot be changed through this indexer.
        /// </summary>
        double this[string constraintName] { get; }
    }
}
