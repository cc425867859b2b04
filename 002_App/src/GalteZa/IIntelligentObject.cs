namespace GalteZa
{
    /// <summary>
    /// An object placed in a facility, with its name and properties.
    /// </summary>
    public interface IIntelligentObject : IElementObject
    {
        string ObjectName { get; set; }
    }
}
