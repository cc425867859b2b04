namespace GalteZa
{
    /// <summary>
    /// Has no members, so a default tuple is opaque through this interface.
    /// </summary>
    public interface IRepeatGroupDefaultTuple
    {
    }
}
