namespace GalteZa
{
    /// <summary>
    /// A named, mutable collection of IProperty items that hold initial values.
    /// </summary>
    public interface IElementReferenceInitialValuesCollection : INamedMutableDorvetecCollection<IProperty>
    {
    }
}
