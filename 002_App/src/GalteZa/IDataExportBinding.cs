namespace GalteZa
{
    public interface IDataExportBinding
    {
        /// <summary>
        /// The connector is read-only, so it stays fixed while the Name can change.
        /// </summary>
        IExportDataConnector DataConnector { get; }
        string Name { get; set; }
    }
}
