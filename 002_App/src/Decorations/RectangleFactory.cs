/*
 * Builds rectangles as TextSurfaceGraphic figures laid out like a status table, using its default
 * rows and colors. The node given to CreateRectangle is cached, and SetRectangleParams reads it
 * later, so creation must come first or sizing is skipped. CreateObject builds the final rectangle
 * from the first two points.
 */
namespace Decorations
{

    /// <summary>
    /// A version of RectangleTool that can be initialized even when the data source passed into the constructor is null.
    /// </summary>
    class RectangleFactory : App.Tools.RectangleTool<TextSurfaceGraphic>
    {
        /// <summary>
        /// Data source for the final object; null selects the plain rectangle path.
        /// </summary>
        private Textures.DataSourceInfo gSimObj;
        private App.Geometry.IDisplayNode cachedInfo;

        public RectangleFactory(App.Tools.ChartContext rendererState) : this(rendererState, null)
        { 
        }

        public RectangleFactory(App.Tools.ChartContext rendererState, Textures.DataSourceInfo simObj) : base(rendererState)
        {
            this.gSimObj = simObj;
        }

        protected override TextSurfaceGraphic CreateRectangle(App.Geometry.IDisplayNode stateInformation)
        {
            // Kept so that SetRectangleParams can lay out the figure with the same node.
            cachedInfo = stateInformation;
            return new TextSurfaceGraphic(null, stateInformation);
        }

        protected override void MoveTo(TextSurfaceGraphic figure, DorvetecTypes.Vector3 pos)
        {
            figure.SetPosition(pos);
        }

        protected override void SetRectangleParams(TextSurfaceGraphic figure, double width, double height, double z)
        {
            // If no figure has been created yet, there is no node to lay out against.
            if (cachedInfo == null)
            {
                return;
            }
            figure.Layout(Nodes.StatusTableObject.GetDefaultRows(), width, height, cachedInfo, null, Nodes.StatusTableObject.DefaultBorderColor, Nodes.StatusTableObject.DefaultBackColor, Nodes.StatusTableObject.DefaultTextColor, Nodes.StatusTableObject.DefaultHeaderBackColor, Nodes.StatusTableObject.DefaultHeaderTextColor);
        }

        protected override Visuals.RectangleBase CreateObject(App.Tools.ChartContext rendererState)
        {
            // The renderer state is cast through object, so an InvalidCastException is thrown if
            // it is not the expected type.
            if (gSimObj == null)
            {
                return ((Visuals.ModelContext)(object)rendererState).AddRectangle(points[0], points[1]);
            }
            return ((Textures.NetworkModelView)(object)rendererState).CreateRouteView(points[0], points[1], gSimObj);
        }

        protected override void DestroyRectangleCore(TextSurfaceGraphic figure)
        {
            // The figure's labels are cleared when the rectangle is torn down.
            figure.ClearLabels(null);
        }
    }
}
