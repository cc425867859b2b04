namespace GalteZa
{
    /// <summary>
    /// Has no members, so it is useful only as a type.
    /// </summary>
    public interface IObjectContextLinker
    {
    }
}
