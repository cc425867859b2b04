namespace GalteZa.Extensions
{
    /// <summary>
    /// Outcome of a grid data import or export operation.
    /// </summary>
    public enum GridDataOperationResult
    {
        Succeeded,
        Failure,
        Incomplete,
        DataNotReady,
        NoFileOrSelection,
        Success = Succeeded,
    }
}
