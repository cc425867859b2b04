namespace GalteZa
{
    /// <summary>
    /// A named collection of import scripts; adds no members.
    /// </summary>
    public interface IImportScripts : INamedDorvetecCollection<IImportScript>
    {
    }
}
