namespace GalteZa
{
    /// <summary>
    /// Both a record collection and an exportable log.
    /// </summary>
    public interface IInventoryReviewLog : IDorvetecCollection<IInventoryReviewRecord>, IExportableLog
    {
    }
}
