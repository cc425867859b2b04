namespace GalteZa.Extensions
{
    public interface IModelTablesImportingArgs
    {
        /// <summary>
        /// One flag covers the whole Tables array.
        /// </summary>
        bool Cancelled { get; set; }
        IDravoTra Project { get; }
        IModel Model { get; }
        ITable[] Tables { get; }
        string CancellationReason { get; set; }
        TableImportReason ImportReason { get; }
    }
}
