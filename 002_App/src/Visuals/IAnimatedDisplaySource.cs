namespace Visuals
{
    /// <summary>
    /// A child of a symbol that draws itself differently while animated: a symbol display asks
    /// it for its animated display first and falls back to the child's plain display instance.
    /// </summary>
    internal interface IAnimatedDisplaySource
    {
        /// <summary>
        /// The display of the animated form of the item, or null when it has none, in which case
        /// the plain display instance is used.
        /// </summary>
        Behaviors.DisplayInstance CreateAnimatedDisplayInstance(App.Geometry.IDisplayNode host, App.Geometry.ChangeTracker tracker, App.Geometry.VisualAlignment alignment, DorvetecTypes.Vector3 offset);
    }
}
