namespace GalteZa
{
    /// <summary>
    /// Has no members, so a file reference is opaque through this interface.
    /// </summary>
    public interface IFileReference
    {
    }
}
