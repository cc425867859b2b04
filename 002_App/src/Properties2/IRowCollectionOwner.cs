namespace Properties2
{
    /// <summary>
    /// A list of rows that belongs to a repeat group.
    /// </summary>
    internal interface IRowCollectionOwner
    {
        Tables.RepeatGroup RepeatGroup { get; }
    }
}
