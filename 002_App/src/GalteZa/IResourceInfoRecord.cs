namespace GalteZa
{
    public interface IResourceInfoRecord
    {
        /// <summary>
        /// Custom column values come back as object, so callers cast them per column.
        /// </summary>
        object GetCustomColumnValue(string columnName);
        string DisplayCategory { get; }
        string ResourceId { get; }
        string ResourceName { get; }
    }
}
