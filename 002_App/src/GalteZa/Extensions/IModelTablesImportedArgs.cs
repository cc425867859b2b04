namespace GalteZa.Extensions
{
    public interface IModelTablesImportedArgs
    {
        IDravoTra Project { get; }
        IModel Model { get; }
        /// <summary>
        /// Holds every table of the batch, not a single table.
        /// </summary>
        ITable[] Tables { get; }
        TableImportReason ImportReason { get; }
    }
}
