namespace GalteZa
{
    /// <summary>
    /// Anything that exposes a set of properties.
    /// </summary>
    public interface IPropertyObject
    {
        IProperties Properties { get; }
    }
}
