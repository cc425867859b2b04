namespace GalteZa
{
    /// <summary>
    /// A log of records written while a plan or replication runs.
    /// </summary>
    public interface IRuntimeLog<T> : IDorvetecCollection<T>
    {
    }
}
