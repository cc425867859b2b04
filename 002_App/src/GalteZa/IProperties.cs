namespace GalteZa
{
    /// <summary>
    /// Properties of an object or row, by index or name.
    /// </summary>
    public interface IProperties : INamedDorvetecCollection<IProperty>
    {
    }
}
