namespace GalteZa
{
    /// <summary>
    /// Has no members, so a result is opaque through this interface.
    /// </summary>
    public interface IScenarioResult
    {
    }
}
