namespace GalteZa
{
    /// <summary>
    /// Adds no members to IState, so its value is reached only through StateValue.
    /// </summary>
    public interface IDateTimeState : IState
    {
    }
}
