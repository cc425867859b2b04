namespace GalteZa
{
    /// <summary>
    /// One row of a table or repeating property; its cells are properties.
    /// </summary>
    public interface IRow
    {
        IProperties Properties { get; }
    }
}
