namespace GalteZa.Extensions
{
    public interface IModelTableImportingArgs
    {
        /// <summary>
        /// Writable along with CancellationReason. Every other member is read-only.
        /// </summary>
        bool Cancelled { get; set; }
        IDravoTra Project { get; }
        IModel Model { get; }
        ITable Table { get; }
        string CancellationReason { get; set; }
        TableImportReason ImportReason { get; }
    }
}
