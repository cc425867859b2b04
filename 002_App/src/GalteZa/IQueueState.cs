namespace GalteZa
{
    public interface IQueueState : IState
    {
        /// <summary>
        /// NumberInQueue is read-only; position and waiting time are asked for per execution
        /// context.
        /// </summary>
        int NumberInQueue { get; }
        double TimeWaiting(IExecutionContext context);
        int IndexOf(IExecutionContext context);
    }
}
