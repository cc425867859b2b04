namespace GalteZa
{
    /// <summary>
    /// Has no members, so a day pattern is opaque through this interface.
    /// </summary>
    public interface IDayPattern
    {
    }
}
