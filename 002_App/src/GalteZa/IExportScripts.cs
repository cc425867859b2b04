namespace GalteZa
{
    /// <summary>
    /// A named collection of export scripts; adds no members.
    /// </summary>
    public interface IExportScripts : INamedDorvetecCollection<IExportScript>
    {
    }
}
