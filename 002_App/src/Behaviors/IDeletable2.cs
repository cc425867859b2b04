namespace Behaviors
{
    /// <summary>
    /// An item or handle whose editing can be locked; a locked item is neither moved nor deleted.
    /// </summary>
    internal interface IDeletable2
    {
        bool EditsLocked { get; set; }
    }
}
