namespace GalteZa.Extensions
{
    public interface IModelTableImportedArgs
    {
        IDravoTra Project { get; }
        IModel Model { get; }
        ITable Table { get; }
        /// <summary>
        /// ImportReason applies to this single Table.
        /// </summary>
        TableImportReason ImportReason { get; }
    }
}
