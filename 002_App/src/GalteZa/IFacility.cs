namespace GalteZa
{
    /// <summary>
    /// The facility of a model and the intelligent objects placed in it.
    /// </summary>
    public interface IFacility
    {
        IIntelligentObjects IntelligentObjects { get; }
    }
}
