/*
 * Provides the rectangle tool adapter with what it needs to place a button: a transform taken from
 * the node's rotation info, a toggle layout tagged "Button", and the object built from the first
 * two points.
 */
namespace Expressions
{
    internal class ButtonBuilder : Decorations.RectangleToolAdapter
    {
        private Textures.DataSourceInfo dataSource;
        public ButtonBuilder(App.Tools.ChartContext facilities) : base(facilities) { }
        public ButtonBuilder(App.Tools.ChartContext facilities, Textures.DataSourceInfo networkLinkClass) : base(facilities) { dataSource = networkLinkClass; }

        protected override void SetRectangleParams(App.Geometry.IVisualTransform rectange, double ceiling, double floor, double depth) { ((App.Tools.IToggleDisplay)rectange).SetToggleLayout(ceiling, floor, depth, "Button", 1); }
        protected override App.Geometry.IVisualTransform CreateRectangle(App.Geometry.IDisplayNode rectangles) { return rectangles.GetRotationInfo(); }
        /// <summary>
        /// With no data source, the context is cast to a model context and a plain button is made;
        /// otherwise, a circle view bound to the source is made.
        /// </summary>
        protected override Visuals.RectangleBase CreateObject(App.Tools.ChartContext runSpace) => (dataSource == null) ? (Visuals.RectangleBase)((Visuals.ModelContext)runSpace).CreateButton(points[0], points[1]) : ((Textures.NetworkModelView)runSpace).CreateCircleView(points[0], points[1], dataSource);
    }
}
