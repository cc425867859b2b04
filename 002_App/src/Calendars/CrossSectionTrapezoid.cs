using System;

namespace Calendars
{
    /// <summary>
    /// Models the relationship between fill area and height for a trapezoid cross-section: the
    /// top is the full width, the bottom is the width times the ratio, and the sides are straight.
    /// Example: width 2, height 1 and ratio 0.5 give a bottom of 1 and a full area of 1.5.
    /// </summary>
    internal class CrossSectionTrapezoid : Expressions2.IShapeProfile
    {
        // The width at the top.
        private readonly double topWidth;

        // The width at the bottom.
        private readonly double bottomWidth;

        // The height.
        private readonly double totalHeight;

        // The full cross-sectional area.
        private readonly double fullArea;

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossSectionTrapezoid" /> class.
        /// </summary>
        /// <param name="width">The width at the top.</param>
        /// <param name="height">The height.</param>
        /// <param name="ratio">The bottom width as a fraction of the top width.</param>
        public CrossSectionTrapezoid(double width, double height, double ratio)
        {
            this.topWidth = width;
            // A negative ratio would cross the sides over; it is taken as a pointed bottom.
            this.bottomWidth = width * Math.Max(0d, ratio);
            this.totalHeight = height;
            this.fullArea = (this.topWidth + this.bottomWidth) / 2 * height;
        }

        /// <summary>
        /// Gets the width of the surface at the specified height.
        /// </summary>
        private double WidthAt(double height)
        {
            if (this.totalHeight <= 0)
            {
                return this.topWidth;
            }
            return this.bottomWidth + ((this.topWidth - this.bottomWidth) * height / this.totalHeight);
        }

        /// <summary>
        /// Gets the solids area for the specified height.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <returns>The cross-sectional area (solids filled only).</returns>
        public double AreaForHeight(double height)
        {
            // Heights at or above the top return the full area, and heights at or below the
            // bottom none.
            if (height >= this.totalHeight)
            {
                return this.fullArea;
            }
            if (height <= 0)
            {
                return 0;
            }
            return height * (this.bottomWidth + this.WidthAt(height)) / 2;
        }

        /// <summary>
        /// Gets the height for the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The height at the specified area.</returns>
        public double HeightForArea(double area)
        {
            if (area >= this.fullArea)
            {
                return this.totalHeight;
            }
            if (area <= 0)
            {
                return 0;
            }
            // The area is bottom*h + slope*h^2/2, with slope the widening per unit of height, so h
            // is the positive root of that quadratic. Example: bottom 1, slope 1 and area 1.5 give
            // h = -1 + sqrt(1 + 3) = 1.
            double slope = (this.topWidth - this.bottomWidth) / this.totalHeight;
            if (Math.Abs(slope) < 1e-12)
            {
                return area / this.bottomWidth;
            }
            return (-this.bottomWidth + Math.Sqrt((this.bottomWidth * this.bottomWidth) + (2 * slope * area))) / slope;
        }

        /// <summary>
        /// Shapes the approximation for height.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <returns><see cref="System.Drawing.PointF"/> for the filled outline at the specified height.</returns>
        public System.Drawing.PointF[] ShapeApproximationForHeight(double height)
        {
            double level = Math.Max(0d, Math.Min(height, this.totalHeight));
            double halfSurface = this.WidthAt(level) / 2;
            double halfBottom = this.bottomWidth / 2;

            // As for the other profiles, the outline starts at the right end of the surface, runs
            // down and across the bottom, and ends at the left end of the surface; x is centred
            // and y is measured up from the bottom.
            return new System.Drawing.PointF[]
            {
                new System.Drawing.PointF((float)halfSurface, (float)level),
                new System.Drawing.PointF((float)halfBottom, 0f),
                new System.Drawing.PointF((float)-halfBottom, 0f),
                new System.Drawing.PointF((float)-halfSurface, (float)level)
            };
        }
    }
}
