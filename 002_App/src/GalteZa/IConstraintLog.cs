namespace GalteZa
{
    /// <summary>
    /// Both a record collection and an exportable log, like most logs exposed by IPlan.
    /// </summary>
    public interface IConstraintLog : IDorvetecCollection<IConstraintRecord>, IExportableLog
    {
    }
}
