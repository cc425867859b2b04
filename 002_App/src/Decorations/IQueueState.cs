/*
 * A single read-write queue state name.
 */
namespace Decorations
{
    internal interface IQueueState
    {
        string QueueStateName { get; set; }
    }
}
