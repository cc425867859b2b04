using System.Collections.Generic;
using App.Geometry;
using App.Tools;
using DorvetecTypes;
using Storage;

namespace Behaviors
{
    /// <summary>
    /// The drawing made for one displayable object in one view. The renderer's nodes come from
    /// the view's IDisplayNode; this only tracks them.
    /// </summary>
    internal interface DisplayInstance
    {
        /// <summary>
        /// Brings the drawing up to date; scale is the parent's scale and group the parent group.
        /// </summary>
        void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, Expressions.DisplayGroup parentGroup, ObjectRunSpace runSpace, ContextStack contextStack);
        /// <summary>
        /// Removes the drawing from the parent group (or detaches it when none is given).
        /// </summary>
        void DestroyGraphics(Expressions.DisplayGroup parentGroup);
        IEnumerable<IVisualTransform> TopLevelDisplays { get; }
        Vector3 Offset { get; set; }
        IEnumerable<DisplayInstance> ChildDisplays { get; }
        IDisplayContainer Source { get; }
        IEnumerable<IMaterial> AppliedMaterials { get; }
    }
}
