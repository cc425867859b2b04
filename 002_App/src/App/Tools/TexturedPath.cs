using System.Collections.Generic;
using System.Drawing;
using App.Geometry;
using Behaviors;
using DorvetecTypes;
using Visuals;

namespace App.Tools
{
    /// <summary>
    /// The points of a link's drawn path, used by tools that snap to it or insert points into it,
    /// and the styling shared by the tools' path previews.
    /// </summary>
    internal class TexturedPath : IPath
    {
        /// <summary>
        /// Line width of path previews drawn by tools.
        /// </summary>
        public const double PreviewLineWidth = 0.05;

        private readonly List<Vector3> points;
        private readonly bool closed;

        public TexturedPath(IEnumerable<Vector3> points, bool closed)
        {
            this.points = new List<Vector3>(points);
            this.closed = closed;
        }

        public IList<Vector3> Points => this.points;

        public IEnumerable<Segment> Segments
        {
            get
            {
                for (int i = 0; i < this.points.Count - 1; i++)
                {
                    yield return new Segment(this.points[i], this.points[i + 1]);
                }
                if (this.closed && this.points.Count > 2)
                {
                    yield return new Segment(this.points[this.points.Count - 1], this.points[0]);
                }
            }
        }

        public bool Closed => this.closed;

        /// <summary>
        /// Inserts after the segment's start point; an index before the first segment puts the point
        /// first, one past the last appends it.
        /// </summary>
        public int InsertPoint(int segmentIndex, Vector3 point)
        {
            int index;
            if (segmentIndex < 0)
            {
                index = 0;
            }
            else if (segmentIndex >= this.points.Count - 1)
            {
                index = this.points.Count;
            }
            else
            {
                index = segmentIndex + 1;
            }
            this.points.Insert(index, point);
            return index;
        }

        /// <summary>
        /// Styles a tool's path preview: solid line of the given colour and height, drawn from
        /// startValue to endValue of its length, with the extrusions if any.
        /// </summary>
        public static void ApplyStyle(IShapeRenderer renderer, IList<Extrusion> extrusions, VisualKind kind, double startValue, double endValue, Color color, double height, bool closed)
        {
            renderer.DrawPolyline(PreviewLineWidth, EvlaRex.LineStyle.Solid, (uint)color.ToArgb(), extrusions, height, kind, startValue, endValue, closed);
        }
    }
}
