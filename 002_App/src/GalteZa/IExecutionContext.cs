namespace GalteZa
{
    /// <summary>
    /// Context in which the engine evaluates add-in code: time, random numbers, global data and run information.
    /// </summary>
    public interface IExecutionContext
    {
        ICalendar Calendar { get; }
        IExecutionGlobalData ModelGlobalData { get; }
        IExecutionInformation ExecutionInformation { get; }
        IRandom Random { get; }
    }
}
