/*
 * Binds the generic rectangle tool to IVisualTransform shapes. Moving forwards to the transform's
 * own MoveTo, and discarding the temporary shape calls LinkEndpoint, the same call
 * StyledDisplayBase uses when it has no group.
 */
using App.Geometry;
using App.Tools;
using DorvetecTypes;

namespace Decorations
{
    /*
	 * Abstract base class for tools that create rectangles.
	 */
    internal abstract class RectangleToolAdapter : RectangleTool<IVisualTransform>
    {
        public RectangleToolAdapter(ChartContext context) : base(context)
        {
        }

        protected override void MoveTo(IVisualTransform rectangle, Vector3 position)
        {
            rectangle.MoveTo(position);
        }

        protected override void DestroyRectangleCore(IVisualTransform rectangle)
        {
            rectangle.LinkEndpoint();
        }
    }
}
