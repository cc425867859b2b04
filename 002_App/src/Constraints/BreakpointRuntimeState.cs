namespace Constraints
{
    /// <summary>
    /// Hit count and last expression value of a breakpoint during a run
    /// </summary>
    internal class BreakpointRuntimeState
    {
        /// <summary>
        /// HitCount is never reset here; a new state starts it again at 0.
        /// </summary>
        internal int HitCount;
        internal Expressions2.ExpressionValue LastValue = Expressions2.ExpressionValue.Any;

        internal BreakpointRuntimeState()
        {
        }
    }
}
