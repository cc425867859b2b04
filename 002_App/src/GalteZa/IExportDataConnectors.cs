namespace GalteZa
{
    /// <summary>
    /// A named collection of export connectors with no members of its own.
    /// </summary>
    public interface IExportDataConnectors : INamedDorvetecCollection<IExportDataConnector>
    {
    }
}
