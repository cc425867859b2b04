namespace GalteZa
{
    /// <summary>
    /// Both a record collection and an exportable log.
    /// </summary>
    public interface IResourceCapacityLog : IDorvetecCollection<IResourceCapacityRecord>, IExportableLog
    {
    }
}
