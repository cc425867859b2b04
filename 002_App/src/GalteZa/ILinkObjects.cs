namespace GalteZa
{
    /// <summary>
    /// A plain collection of links with no members of its own.
    /// </summary>
    public interface ILinkObjects : IDorvetecCollection<ILinkObject>
    {
    }
}
