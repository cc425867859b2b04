namespace GalteZa
{
    /// <summary>
    /// Has no members, so a script is opaque through this interface.
    /// </summary>
    public interface IImportScript
    {
    }
}
