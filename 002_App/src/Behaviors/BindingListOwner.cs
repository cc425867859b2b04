namespace Behaviors
{
    /// <summary>
    /// Why a NotifyingList raised an ItemChanged notice of its own.
    /// </summary>
    internal enum BindingListOwner
    {
        None = 0,
        /// <summary>
        /// The item at the index is about to be removed.
        /// </summary>
        Removing = 1,
    }
}
