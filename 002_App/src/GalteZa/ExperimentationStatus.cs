namespace GalteZa
{
    /// <summary>
    /// State of an experiment run, scenario or replication.
    /// </summary>
    public enum ExperimentationStatus
    {
        NotDefined = 0,
        Running = 1,
        Complete = 2,
        CompletedSuccessfully = 3,
        Canceled = 4,
        Error = 5,
        RunTimeException = 6,
        ModelTerminatedEarly = 7,
        Disposed = 8,
        NotReady = 9,
        Stale = 10,
        Ready = 11,
        Pending = 12,
        Stopped = 13,
        Warning = 14,
        /// <summary>
        /// Aliases reuse existing numbers; InProcess equals Running. A switch may not list both,
        /// and ToString may print either name.
        /// </summary>
        InProcess = Running,
        Completed = Complete,
        Succeeded = CompletedSuccessfully,
        Successful = CompletedSuccessfully,
        Cancelled = Canceled,
        Failed = Error,
    }
}
