namespace GalteZa
{
    /// <summary>
    /// An element of a model that has properties.
    /// </summary>
    public interface IElementObject : IPropertyObject
    {
    }
}
