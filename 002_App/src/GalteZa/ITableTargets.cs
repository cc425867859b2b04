namespace GalteZa
{
    /// <summary>
    /// A mutable, named collection of table targets.
    /// </summary>
    public interface ITableTargets : INamedMutableDorvetecCollection<ITableTarget>
    {
    }
}
