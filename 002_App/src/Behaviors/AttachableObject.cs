namespace Behaviors
{
    /// <summary>
    /// A drawn item that can be attached to a model object, so it moves and is copied with it.
    /// </summary>
    internal interface AttachableObject
    {
        bool IsAttached { get; }
        /// <summary>
        /// The object the item is attached to; null when it stands alone.
        /// </summary>
        Storage.IExportContext2 AttachedObject { get; set; }
    }
}
