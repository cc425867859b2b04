namespace GalteZa
{
    /// <summary>
    /// Reads the property values of an add-in step or element.
    /// </summary>
    public interface IPropertyReaders
    {
        IPropertyReader GetProperty(string name);
    }
}
