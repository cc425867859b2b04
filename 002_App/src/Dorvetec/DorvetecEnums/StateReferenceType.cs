namespace Dorvetec.DorvetecEnums
{
    [System.Reflection.Obfuscation(Exclude = true)] enum StateReferenceType
    {
        None = 0,
        Numeric = 1,
        Scalar,
        Real,
        State,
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
        Element,
        Schedule,
        FileWriter,
        FileWriterAndFilePath,
        StorageArea,
        ReservationReference,
        StorageStockReservationReference,
        AssigningReading,
        All,
    }
}
