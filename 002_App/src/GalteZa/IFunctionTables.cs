namespace GalteZa
{
    /// <summary>
    /// Mutable and named, unlike the other table-like collections here.
    /// </summary>
    public interface IFunctionTables : INamedMutableDorvetecCollection<IFunctionTable>
    {
    }
}
