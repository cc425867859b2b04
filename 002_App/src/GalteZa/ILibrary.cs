namespace GalteZa
{
    /// <summary>
    /// Has no members, so a library is opaque through this interface.
    /// </summary>
    public interface ILibrary
    {
    }
}
