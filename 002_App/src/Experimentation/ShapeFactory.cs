/*
 * Specializes a rectangle tool so that the object it creates depends on whether a data source was
 * supplied, and gives each shape the same box settings.
 */
namespace Experimentation {
    internal class ShapeFactory : Decorations.RectangleToolAdapter {
        private Textures.DataSourceInfo dataSource;

        /// <summary>
        /// Passing null here makes CreateObject take the status-label branch.
        /// </summary>
        public ShapeFactory(App.Tools.ChartContext context) : this(context, (Textures.DataSourceInfo) null) {
        }

        public ShapeFactory(App.Tools.ChartContext context, Textures.DataSourceInfo source) : base(context) {
            dataSource = source;
        }

        protected override App.Geometry.IVisualTransform CreateRectangle(App.Geometry.IDisplayNode node) {
            return node.GetTextureInfo();
        }

        protected override Visuals.RectangleBase CreateObject(App.Tools.ChartContext context) {
            // points comes from the base class. Each branch casts the context to a different type,
            // so the context must match the branch taken.
            if (dataSource == null) {
                return ((Visuals.ModelContext) context).CreateStatusLabel(points[0], points[1], true);
            }
            return ((Textures.NetworkModelView) context).CreateLinkView(points[0], points[1], dataSource);
        }

        /// <summary>
        /// Only the three sizes vary between calls; every other argument is a fixed constant.
        /// </summary>
        protected override void SetRectangleParams(App.Geometry.IVisualTransform shape, double width, double height, double depth) {
            ((App.Tools.IBoxDisplay) shape).SetBoxLayout(width, height, depth, 4289374890u, 4278190080u, 0d);
            ((App.Tools.IBoxDisplay) shape).SetBoxTexture("0");
        }
    }
}
