/*
 * Shapes the rectangle tool's temporary shape. The transform is cast to Ellipse and gets the same
 * fill and line colors as StyledRectangle's defaults, a solid zero-width border, zero height and
 * tiling.
 */
using App.Geometry;
using Decorations;
using Expressions;
using EvlaRex;
using DorvetecTypes;

namespace App.Tools
{
	/**
     * Base class for tools that create colored rectangles.
	 */
	internal abstract class ColoredRectangleTool : RectangleToolAdapter
    {
        public ColoredRectangleTool(ChartContext context) : base(context)
        {
        }

        protected override void SetRectangleParams(IVisualTransform rectangle, double width, double length, double rotation)
        {
            ((Ellipse)rectangle).SetShape(width, length, 4289331200u, rotation, 0.0, LineStyle.Solid, 4278190335u, 0.0, true);
        }
    }
}
