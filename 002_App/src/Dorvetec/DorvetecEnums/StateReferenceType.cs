namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// Callers name some kinds differently; those names are aliases of one value. The ReserveBins
    /// and ReserveStock steps set the same properties, SavePhaseNumber as Real / Numeric and
    /// SaveStartingStorageAreaReference as Element / StorageArea (the storage-area-typed element
    /// reference state that ValueNameCollector offers as FileWriterAndFilePath); the Search step's
    /// SaveNumberFound (State) is the numeric state the Interrupt step's SaveNumberInterrupted (1)
    /// is.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum StateReferenceType
    {
        None = 0,
        Numeric = 1,
        Real = Numeric,
        State = Numeric,
        Scalar,
        SetState,
        List,
        Table,
        Timer,
        Array,
        WritableArray,
        WritableArrayAndRemovable,
        TwoIndexed,
        NIndexed,
        Queue,
        QueueState,
        Object,
        ObjectReference,
        Schedule,
        FileWriter,
        FileWriterAndFilePath,
        Element = FileWriterAndFilePath,
        StorageArea = FileWriterAndFilePath,
        ReservationReference,
        StorageStockReservationReference,
        AssigningReading,
        All,
    }
}
