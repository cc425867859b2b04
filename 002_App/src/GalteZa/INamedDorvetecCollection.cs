namespace GalteZa
{
    /// <summary>
    /// Collection whose items can also be found by name.
    /// </summary>
    public interface INamedDorvetecCollection<T> : IDorvetecCollection<T>
    {
        T this[string name] { get; }
    }
}
