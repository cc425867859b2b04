/*
 * Builds a stacked bar showing the entity volume from a rectangle drawn with the rectangle tool.
 * The overrides give an anchor display as a preview and lay it out with the StackedBarObject
 * defaults. They then create the final bar from the first two entries of points, through the model
 * context or, when a data source was given, the network view.
 */
using App.Geometry;
using App.Tools;
using Decorations;
using Nodes;
using Textures;
using Visuals;

namespace Experimentation
{
    /// <summary>
    /// Creates a <see cref="StackedBarObject"/> showing the entity volume from the drawn rectangle.
    /// </summary>
    internal class VolumeEntityGraphicFactory : RectangleToolAdapter
    {
        public VolumeEntityGraphicFactory(ChartContext editorPoint) : base(editorPoint) { }

        public VolumeEntityGraphicFactory(ChartContext editorPoint, DataSourceInfo gridClassName) : base(editorPoint)
        {
            this.dataSource = gridClassName;
        }

        protected override RectangleBase CreateObject(ChartContext editorPoint)
        {
            StackedBarObject ret = null;
            if (dataSource == null)
            {
                ret = ((ModelContext)editorPoint).CreateStackedBar(points[0], points[1], true);
            }
            else
            {
                ret = ((NetworkModelView)editorPoint).CreateBoxView(points[0], points[1], dataSource);
            }
            // Both creation paths reach this line, so either kind of bar is bound to
            // Entity.Volume.
            ret.SetExpression("Entity.Volume");
            return ret;
        }

        protected override IVisualTransform CreateRectangle(IDisplayNode geometryCreationUtilities)
        {
            return geometryCreationUtilities.GetAnchor();
        }

        /// <summary>
        /// Expects t to be a stacked bar display; any other type makes the as cast yield null.
        /// </summary>
        protected override void SetRectangleParams(IVisualTransform t, double width, double y, double length)
        {
            (t as IStackedBarDisplay).SetStackedBarLayout(width, y, length,
            StackedBarObject.DefaultShape, StackedBarObject.DefaultScaleType, StackedBarObject.DefaultFloorDisplayType);
        }


        DataSourceInfo dataSource = null;
    }
}
