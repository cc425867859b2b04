namespace GalteZa
{
    /// <summary>
    /// One property value, read and written as text.
    /// </summary>
    public interface IProperty
    {
        string Name { get; }
        string Value { get; set; }
        IUnitBase Unit { get; }
    }
}
