namespace GalteZa
{
    /// <summary>
    /// Context in which an add-in step executes.
    /// </summary>
    public interface IStepExecutionContext : IExecutionContext
    {
    }
}
