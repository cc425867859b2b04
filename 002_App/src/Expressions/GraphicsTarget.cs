using App.Geometry;

namespace Expressions
{
    /// <summary>
    /// A renderer's node that repeats a session's drawing along a list of points. Supplied by
    /// IDisplayNode.GetLabelInfo.
    /// </summary>
    internal interface GraphicsTarget : IVisualTransform, IDrawable
    {
        void SetContent(IVisualSession content);
        /// <summary>
        /// spacing is the distance between copies; repeat false places a single copy.
        /// </summary>
        void SetRepeat(double spacing, bool repeat, double scale);
    }
}
