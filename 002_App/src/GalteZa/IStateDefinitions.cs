namespace GalteZa
{
    /// <summary>
    /// A named collection of state definitions; adds no members.
    /// </summary>
    public interface IStateDefinitions : INamedDorvetecCollection<IStateDefinition>
    {
    }
}
