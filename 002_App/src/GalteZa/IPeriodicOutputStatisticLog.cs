namespace GalteZa
{
    /// <summary>
    /// Both a record collection and an exportable log.
    /// </summary>
    public interface IPeriodicOutputStatisticLog : IDorvetecCollection<IPeriodicOutputStatisticRecord>, IExportableLog
    {
    }
}
