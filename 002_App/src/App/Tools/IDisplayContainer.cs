using EvlaRex;

namespace App.Tools
{
    /// <summary>
    /// Provides access to the interaction object for a given DisplayableTable
    /// </summary>
    internal interface IDisplayContainer : App.Geometry.IPositionable
    {
        /// <summary>
        /// The deletion is recorded through the given context.
        /// </summary>
        void Delete(App.Geometry.ChangeTracker context);
        /// <summary>
        /// The interaction object can provide a set of editable handles.
        /// </summary>
        System.Collections.Generic.List<Visuals.IRenderableItem> Handles { get; }
        /// <summary>
        /// Provides a display that is used to create the custom InteractionObject display.
        /// </summary>
        Behaviors.DisplayInstance CreateDisplayInstance (App.Geometry.IDisplayNode host, App.Geometry.ChangeTracker context, App.Geometry.VisualAlignment state, DorvetecTypes.Vector3 position );
        /// <summary>
        /// Allows the interaction object to provide a custom boundingbox.
        /// </summary>
        DorvetecTypes.AxisAlignedBox BoundingBox { get; }
    }
}
