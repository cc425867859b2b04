namespace GalteZa
{
    /// <summary>
    /// A named collection of libraries; adds no members.
    /// </summary>
    public interface ILibraries : INamedDorvetecCollection<ILibrary>
    {
    }
}
