namespace Behaviors
{
    /// <summary>
    /// A drawn item that can also be shown in the external (exported) view of the model.
    /// </summary>
    internal interface ExternalViewItem
    {
        bool UseInExternalView { get; set; }
    }
}
