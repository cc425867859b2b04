namespace GalteZa
{
    /// <summary>
    /// Both a record collection and an exportable log.
    /// </summary>
    public interface ITransporterUsageLog : IDorvetecCollection<ITransporterUsageRecord>, IExportableLog
    {
    }
}
