namespace GalteZa
{
    /// <summary>
    /// Reads one property value in an execution context.
    /// </summary>
    public interface IPropertyReader
    {
        double GetDoubleValue(IExecutionContext context);
    }
}
