namespace GalteZa
{
    /// <summary>
    /// The elements of a model, by index or name.
    /// </summary>
    public interface IElementObjects : INamedMutableDorvetecCollection<IElementObject>
    {
    }
}
