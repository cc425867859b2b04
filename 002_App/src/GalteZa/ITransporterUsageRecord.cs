namespace GalteZa
{
    /// <summary>
    /// Has no members, so records are opaque through this interface.
    /// </summary>
    public interface ITransporterUsageRecord
    {
    }
}
