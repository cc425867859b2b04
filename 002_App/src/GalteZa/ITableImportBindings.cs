namespace GalteZa
{
    /// <summary>
    /// A named collection of import bindings; adds no members.
    /// </summary>
    public interface ITableImportBindings : INamedDorvetecCollection<ITableImportBinding>
    {
    }
}
