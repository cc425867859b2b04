namespace GalteZa.Extensions
{
    /// <summary>
    /// Runtime step created by an add-in step definition.
    /// </summary>
    public interface IStep
    {
        ExitType Execute(IStepExecutionContext context);
    }
}
