namespace GalteZa
{
    /// <summary>
    /// The rate tables of a model, found by index or name.
    /// </summary>
    public interface IRateTables : INamedDorvetecCollection<IRateTable>
    {
    }
}
