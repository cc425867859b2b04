namespace App.Tools
{
    /// <summary>
    /// A symbol part that can give the symbol's shared (static) display a display of its own,
    /// apart from the display it shows when placed alone.
    /// </summary>
    internal interface IStaticDisplayContainer : IDisplayContainer
    {
        /// <summary>
        /// The part goes into the symbol's shared display even though it is not static itself.
        /// </summary>
        bool IncludeStaticInSymbol { get; }
        /// <summary>
        /// The display the part adds to the symbol's shared display; null when it has none, and
        /// the normal display instance is used.
        /// </summary>
        Behaviors.DisplayInstance CreateStaticDisplayInstance(App.Geometry.IDisplayNode host, App.Geometry.ChangeTracker context, App.Geometry.VisualAlignment state, DorvetecTypes.Vector3 position);
    }
}
