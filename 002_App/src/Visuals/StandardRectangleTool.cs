/*
 * Completes the two-point rectangle tool. The temporary shape is the display node's local
 * transform, and once two points are collected the object is added to the context spanning those
 * two points.
 */
using App.Geometry;
using App.Tools;
using DorvetecTypes;

namespace Visuals
{
	/**
	 * Tool that creates plain rectangles from two control points.
	 */
	internal class StandardRectangleTool : ColoredRectangleTool
    {
        public StandardRectangleTool(ChartContext context) : base(context)
        {
        }

        protected override IVisualTransform CreateRectangle(IDisplayNode node)
        {
            return node.GetLocalTransform();
        }

        protected override RectangleBase CreateObject(ChartContext context)
        {
            return context.AddRectangle(this.points[0], this.points[1]);
        }
    }
}
