namespace GalteZa
{
    /// <summary>
    /// A named collection of import connectors; adds no members.
    /// </summary>
    public interface IImportDataConnectors : INamedDorvetecCollection<IImportDataConnector>
    {
    }
}
