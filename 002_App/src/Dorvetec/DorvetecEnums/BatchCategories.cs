namespace Dorvetec.DorvetecEnums
{
    /// <summary>
    /// The queue of the batching logic a Batch step puts the entity in: the batch members' queue
    /// (the default) or the queue of parents that collect members.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)] enum BatchCategories
    {
        Member = 0,
        Parent = 1,
    }
}
