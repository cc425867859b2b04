namespace GalteZa
{
    /// <summary>
    /// Has no members, so a definition is opaque through this interface.
    /// </summary>
    public interface IStateDefinition
    {
    }
}
