using GalteZa;

namespace DorvetecScriptHostContracts
{
    /// <summary>
    /// The outcome of a step script. It is a value type so that it crosses to the calling
    /// process field by field.
    /// </summary>
    public readonly struct RunStepScriptResult
    {
        public readonly ExitType ExitType;

        /// <summary>
        /// True when the script's Execute function ran to the end.
        /// </summary>
        public readonly bool Completed;

        public RunStepScriptResult(ExitType exitType, bool completed)
        {
            ExitType = exitType;
            Completed = completed;
        }
    }
}
