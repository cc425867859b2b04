namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some choices differently; those names are aliases of one value.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum SuspendResumeType
    {
        Process = 0,
        ProcessActions = Process,
        Movement = 1,
        Objects = Movement,
        Batch = 2,
        Batches = Batch,
        FlowRegulator = 3,
        FlowRegulators = FlowRegulator,
    }
}
