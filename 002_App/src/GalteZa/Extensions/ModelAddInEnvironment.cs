using System;

namespace GalteZa.Extensions
{
    /// <summary>
    /// Environments in which a model helper add-in may run; a helper can allow several.
    /// </summary>
    [Flags]
    public enum ModelAddInEnvironment
    {
        InteractiveRun = 1,
        Simulator = 2,
        ReplicationRunnerSetup = 4,
    }
}
