namespace GalteZa
{
    /// <summary>
    /// A mutable collection of default indices with no members of its own.
    /// </summary>
    public interface IStatePropertyDefaultIndices : IMutableDorvetecCollection<IStatePropertyDefaultIndex>
    {
    }
}
