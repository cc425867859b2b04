namespace GalteZa
{
    /// <summary>
    /// Has no members, so a function table is opaque through this interface.
    /// </summary>
    public interface IFunctionTable
    {
    }
}
