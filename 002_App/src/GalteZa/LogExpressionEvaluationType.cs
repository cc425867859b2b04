namespace GalteZa
{
    /// <summary>
    /// Members are alphabetical and take implicit values from zero, so inserting one shifts the
    /// values of all later members.
    /// </summary>
    public enum LogExpressionEvaluationType
    {
        AtEnd,
        AtStart,
        DataExportOnly,
        DiscreteChangeDaily,
        DuringLogging,
        EndOfReplication,
        Entry,
        Exit,
        Immediate,
        OnChange,
        OnEnd,
        OnEntry,
        OnExit,
        OnStart,
        OnStatisticsReset,
        PerUpdateInterval,
        TaskCompleted,
        TaskStarted,
    }
}
