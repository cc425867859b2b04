namespace GalteZa
{
    /// <summary>
    /// The data tables of a model, by index or name.
    /// </summary>
    public interface ITables : INamedMutableDorvetecCollection<ITable>
    {
    }
}
