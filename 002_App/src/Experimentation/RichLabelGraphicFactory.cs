/*
 * Builds a rich label from a rectangle drawn with the rectangle tool. The overrides give a label
 * display as a preview and lay it out with the RichLabel defaults. They then create the final
 * object from the first two entries of points, picking the creation call by whether a data source
 * was given.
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
    /// Creates a <see cref="RichLabel"/> from the drawn rectangle.
    /// </summary>
    internal class RichLabelGraphicFactory : RectangleToolAdapter
    {
        public RichLabelGraphicFactory(ChartContext editorPoint) : base(editorPoint) { }

        public RichLabelGraphicFactory(ChartContext editorPoint, DataSourceInfo gridClassName) : base(editorPoint)
        {
            this.dataSource = gridClassName;
        }

        protected override IVisualTransform CreateRectangle(IDisplayNode geometryCreationUtilities)
        {
            return geometryCreationUtilities.GetIconInfo();
        }


        /// <summary>
        /// Expects t to be the label display from CreateRectangle; any other type makes the as
        /// casts yield null.
        /// </summary>
        protected override void SetRectangleParams(IVisualTransform t, double width, double y, double length)
        {
            (t as ILabelDisplay).SetLabelText(RichLabel.DefaultText);
            (t as ILabelDisplay).SetLabelLayout(width, y, length, RichLabel.DefaultBackColor, RichLabel.DefaultCharsPerLine, RichLabel.DefaultYHeight, RichLabel.DefaultFontStyle);
        }

        protected override RectangleBase CreateObject(ChartContext editorPoint)
        {
            if (dataSource == null)
            {
                return editorPoint.AddRichLabel(points[0], points[1]);
            }
            else
            {
                // A data source requires the context to be a NetworkModelView, or this cast
                // throws.
                return ((NetworkModelView)editorPoint).CreateShapeView(points[0], points[1], dataSource);
            }

        }

        private DataSourceInfo dataSource = null;
    }
}
