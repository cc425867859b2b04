namespace GalteZa
{
    /// <summary>
    /// Unlike IEventDefinitions, this derives from the plain rather than the named collection base.
    /// </summary>
    public interface IEvents : IDorvetecCollection<IEvent>
    {
    }
}
