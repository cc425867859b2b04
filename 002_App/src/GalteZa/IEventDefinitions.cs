namespace GalteZa
{
    /// <summary>
    /// A named collection of event definitions with no members of its own.
    /// </summary>
    public interface IEventDefinitions : INamedDorvetecCollection<IEventDefinition>
    {
    }
}
