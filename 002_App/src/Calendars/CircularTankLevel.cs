using System;

namespace Calendars
{
    /// <summary>
    /// Models the relationship between fill area and height for an elliptical cross-section.
    /// </summary>
    internal class CircularTankLevel : Expressions2.IShapeProfile
    {
        // The number of points for the bitmap approximation.
        private const int BitmapApproximationPoints = 48;

        // The horizontal semi-axis.
        private readonly double halfWidth;

        // The vertical semi-axis.
        private readonly double halfHeight;

        // The height.
        private readonly double totalHeight;

        // The full cross-sectional area.
        private readonly double fullArea;

        // Solves for the height at a given area.
        private readonly Schedules.InverseFunctionSolver heightSolver;

        /// <summary>
        /// Initializes a new instance of the <see cref="CircularTankLevel" /> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public CircularTankLevel(double width, double height)
        {
            // The cross-section is an ellipse with semi-axes halfWidth and halfHeight, with its
            // bottom at height 0.
            this.halfWidth = width / 2;
            this.halfHeight = height / 2;

            this.totalHeight = height;
            // Full area is pi*a*b; for example width 2 and height 2 give pi.
            double area = Math.PI * this.halfWidth * this.halfHeight;
            this.fullArea = area;

            // The height solver searches heights from 0 to totalHeight, so areas are expected to
            // lie between 0 and fullArea.
            this.heightSolver = new Schedules.InverseFunctionSolver(this.AreaAt, 0, this.totalHeight, 1e-5);
        }

        /// <summary>
        /// Gets the solids area for the specified height.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <returns>The cross-sectional area (solids filled only).</returns>
        public double AreaForHeight(double height)
        {
            // Heights at or above the top return the full area.
            if (height >= this.totalHeight)
            {
                return this.fullArea;
            }
            else if (height > this.halfHeight)
            {
                return this.fullArea - this.SegmentArea(this.totalHeight - height);
            }
            else
            {
                return this.SegmentArea(height);
            }
        }

        /// <summary>
        /// Gets the area of the segment below the specified height.
        /// </summary>
        /// <param name="height">The height, at most half the total height.</param>
        /// <returns>The area of the segment below the specified height.</returns>
        private double SegmentArea(double height)
        {
            // The formula holds for heights from 0 to 2*halfHeight. A negative height makes val
            // greater than 1, so Acos and Sqrt return NaN.
            double diff = this.halfHeight - height;
            double val = diff / this.halfHeight;

            // This is the segment area a*b*acos(v) - a*d*sqrt(1-v^2). Example: a=b=1 and height
            // 0.5 give d=0.5, v=0.5, so 1.0472 - 0.4330 = 0.614. Height 0 gives 0.
            return (this.halfWidth * this.halfHeight * Math.Acos(val)) - (this.halfWidth * diff * Math.Sqrt(1 - (val * val)));
        }

        /// <summary>
        /// Gets the height for the specified area.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The height at the specified area.</returns>
        public double HeightForArea(double area)
        {
            return this.heightSolver.Solve(area);
        }

        /// <summary>
        /// Shapes the approximation for height.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <returns><see cref="System.Drawing.PointF"/> for a shape approximation at the specified height.</returns>
        public System.Drawing.PointF[] ShapeApproximationForHeight(double height)
        {
            System.Drawing.PointF[] shape = new System.Drawing.PointF[BitmapApproximationPoints];
            double diff = height - this.halfHeight;
            double val = diff / this.halfHeight;
            // y is the half-width of the liquid surface at this height, so the surface runs from
            // -y to +y.
            double y = Math.Sqrt(1 - (val * val)) * this.halfWidth;

            double hyp = Math.Sqrt((y * y) + (diff * diff));
            double toRad = this.halfHeight - height;
            if (height > this.halfHeight)
            {
                toRad = height - this.halfHeight;
            }
            // angle is measured from the vertical through the ellipse centre to the right end of
            // the surface; ang2 is its complement from the horizontal.
            double angle = Math.Acos(toRad / hyp);
            double ang2 = (Math.PI / 2) - angle;

            // now we have the right upper pt
            double total = 0;

            // Above the middle, the arc is longer than a half turn; below it, shorter. For
            // example, at half height ang2 is 0 and the arc spans exactly pi, the lower half.
            if (height > this.halfHeight)
            {
                total = Math.PI + (ang2 * 2);
            }
            else
            {
                total = Math.PI - (ang2 * 2);
                ang2 = -ang2;
            }

            // The first and last points are the surface ends, so the polygon closes along the
            // liquid surface.
            shape[0] = new System.Drawing.PointF((float)y, (float)(diff + this.halfHeight));

            for (int ctr = 1; ctr <= shape.Length - 2; ++ctr)
            {
                // ellipse function in polar coordinates, division by number of elements loops the outline
                double angPos = ctr / (double)(shape.Length - 1);
                // The 46 inner points step clockwise from the right surface end, at fractions 1/47
                // to 46/47 of the arc.
                double angTrig = ang2 - (angPos * total);
                double radFirst = this.halfHeight * Math.Cos(angTrig);
                double radSecond = this.halfWidth * Math.Sin(angTrig);
                // r = a*b/sqrt((b*cos t)^2 + (a*sin t)^2) is the polar radius of an ellipse
                // centred at the origin; the y values are then shifted up by halfHeight.
                double rad = this.halfWidth * this.halfHeight / Math.Sqrt((radFirst * radFirst) + (radSecond * radSecond));

                double xt = rad * Math.Cos(angTrig);
                double yt = rad * Math.Sin(angTrig);
                shape[ctr] = new System.Drawing.PointF((float)xt, (float)(yt + this.halfHeight));
            }

            shape[shape.Length - 1] = new System.Drawing.PointF((float)-y, (float)(diff + this.halfHeight));

            return shape;
        }

        /// <summary>
        /// Gets the area for height.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <returns>The area.</returns>
        private double AreaAt(double height)
        {
            return this.AreaForHeight(height);
        }
    }
}
