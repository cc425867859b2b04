using App.Geometry;

namespace Expressions
{
    /// <summary>
    /// A renderer's node that shows the content of a visual session (a symbol's built drawing).
    /// Supplied by IDisplayNode.GetBoundaryGroup.
    /// </summary>
    internal interface DisplayBuilder : IVisualTransform
    {
        void SetContent(IVisualSession content);
        /// <summary>
        /// Scales the content and turns it to face along direction.
        /// </summary>
        void SetScaleAndDirection(DorvetecTypes.Vector3 scale, DorvetecTypes.Vector3 direction);
    }
}
