using App.Geometry;

namespace Expressions
{
    /// <summary>
    /// A renderer's flat shape (ellipse or rectangle outline). Supplied by IDisplayNode.
    /// </summary>
    internal interface Ellipse : IVisualTransform
    {
        /// <summary>
        /// Colours are packed ARGB; filled false draws the border only.
        /// </summary>
        void SetShape(double width, double length, uint fillColor, double rotation, double lineWidth, EvlaRex.LineStyle lineStyle, uint lineColor, double height, bool filled);
    }
}
