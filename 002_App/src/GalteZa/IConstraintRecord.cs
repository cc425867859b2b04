namespace GalteZa
{
    /// <summary>
    /// Has no members, so a record is opaque through this interface.
    /// </summary>
    public interface IConstraintRecord
    {
    }
}
