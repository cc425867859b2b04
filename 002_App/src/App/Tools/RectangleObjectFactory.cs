namespace App.Tools {
    internal class RectangleObjectFactory : Decorations.RectangleToolAdapter
    {
        public RectangleObjectFactory(ChartContext y) : base(y)
        {
        }
        override protected App.Geometry.IVisualTransform CreateRectangle(App.Geometry.IDisplayNode y) {
            return y.GetWorldTransform();
        }
        override protected Visuals.RectangleBase CreateObject(ChartContext y)
        {
			// Needs at least two picked points; the first two become the rectangle's opposite
			// corners.
			return ((Visuals.ModelContext)(object)y).CreateStatusTable(points[0], points[1]);
		}
        /// <summary>
        /// z and aa are the width and length and ab the rotation; the fill, thin outline width and
        /// solid black style stay fixed.
        /// </summary>
        override protected void SetRectangleParams(App.Geometry.IVisualTransform y, double z, double aa, double ab) {
            ((Expressions.Ellipse)(object)y).SetShape(z, aa, 4288675840u, ab, 0.02d, EvlaRex.LineStyle.Solid, 4278190080u, 0d, false);
        }

	}
}
