namespace GalteZa
{
    public interface ITableImportBinding
    {
        /// <summary>
        /// The connector is read-only, while Name can be set.
        /// </summary>
        IImportDataConnector DataConnector { get; }
        string Name { get; set; }
    }
}
