/*
 * Provides the concrete rectangle object. All geometry, styling and XML handling come from
 * StyledRectangle; this class adds only the element name "Rectangle", a localized display name and
 * a display whose graphic is the node's local transform.
 */
using App.Geometry;
using Behaviors;
using Visuals;
using DorvetecTypes;
using Expressions;
using App.Tools;
using Textures;
using Buffers;
using Localization;

namespace Nodes
{
	internal class RectangleShape : StyledRectangle
    {
        /*
         * string constant that we can use for the xml element name.
         */
        internal const string RectangleElementName = "Rectangle";

        public RectangleShape(Vector3 corner1, Vector3 corner2, ChartContext context) : base(corner1, corner2, context)
        {
        }

        /// <summary>
        /// The alignment argument is not used. When the display updates, the rectangle is placed at
        /// its own center plus the given offset.
        /// </summary>
        public override DisplayInstance CreateDisplayInstance(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset)
        {
            return new RectangleDisplay(this, node, tracker, offset);
        }

        protected override string XmlElementName => RectangleShape.RectangleElementName;

        public override string ToString() => ResourceStrings.RectangleName();

        private class RectangleDisplay : StyledRectangle.StyledDisplayBase
        {
            public RectangleDisplay(RectangleShape owner, IDisplayNode node, ChangeTracker tracker, Vector3 offset) : base(owner, node, tracker, offset)
            {
            }
            protected override Ellipse CreateGraphic(IDisplayNode node)
            {
                return node.GetLocalTransform();
            }
        }
    }
}
