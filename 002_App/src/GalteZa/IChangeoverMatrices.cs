namespace GalteZa
{
    /// <summary>
    /// Adds nothing to the named collection base; it only fixes the element type.
    /// </summary>
    public interface IChangeoverMatrices : INamedDorvetecCollection<IChangeoverMatrix>
    {
    }
}
