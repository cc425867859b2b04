namespace GalteZa
{
    /// <summary>
    /// The rows of a table or repeating property; rows can be created and removed.
    /// </summary>
    public interface IRows : IMutableDorvetecCollection<IRow>
    {
    }
}
