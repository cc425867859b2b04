namespace GalteZa
{
    /// <summary>
    /// Named collection whose new items are created with a given name.
    /// </summary>
    public interface INamedMutableDorvetecCollection<T> : INamedDorvetecCollection<T>, IMutableDorvetecCollection<T>
    {
        T Create(string name);
    }
}
