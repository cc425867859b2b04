/*
 * Relates area and height for a shape of fixed width: area is width times height and height is
 * area divided by width, so width 2 and height 3 give area 6, and area 6 gives height 3.
 */
namespace Calendars
{
    using Expressions2;
    using System.Drawing;

    internal class RectangularShape : IShapeProfile
    {
        public RectangularShape(double width, double length)
        {
            this.width = width;
            this.length = length;
        }

        public double AreaForHeight(double height)
        {
            return (this.width * height);
        }

        /// <summary>
        /// A zero width gives an infinite or NaN height, since this is plain double division.
        /// </summary>
        public double HeightForArea(double area)
        {
            return (area / this.width);
        }

        public PointF[] ShapeApproximationForHeight(double height)
        {
            return null;
        }

        private readonly double width;
        private readonly double length;
    }
}
