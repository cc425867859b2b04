namespace GalteZa
{
    /// <summary>
    /// The intelligent objects placed in a facility, by index or name.
    /// </summary>
    public interface IIntelligentObjects : INamedDorvetecCollection<IIntelligentObject>
    {
    }
}
