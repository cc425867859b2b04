namespace GalteZa.Extensions
{
    public interface IGridDataOpenImportDataContext
    {
        IAddInDataCache Cache { get; }
        IAddInDataCache SessionCache { get; }
        IFileServices FileServices { get; }
        /// <summary>
        /// Fetches another local table's records by name. RunSetup also appears only on this import
        /// side.
        /// </summary>
        IGridDataOpenImportLocalRecordsContext GetLocalTableRecords(string name);
        IGridDataOverallSettings Settings { get; }
        IRunSetup RunSetup { get; }
        string ProjectFileName { get; }
        string TableName { get; }
        TableImportReason Reason { get; }
    }
}
