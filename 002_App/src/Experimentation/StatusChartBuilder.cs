/*
 * Creates a status chart rectangle from two points, either a plain status chart or a callout view
 * bound to a data source. The overrides cover three steps: creating the object, filling its
 * display with sample data points, and applying a fixed bar-chart layout at the given size.
 */
namespace Experimentation
{
    using Dorvetec;
    using Dorvetec.DorvetecEnums;
    using GalteZa;
    using GalteZa.Extensions;

    internal class StatusChartBuilder : Decorations.RectangleToolAdapter
    {
        /// <summary>
        /// When null, CreateObject builds a plain status chart; only the three-argument constructor
        /// sets it.
        /// </summary>
        private Textures.DataSourceInfo dataSourceInfo;
        private string viewName;

        public StatusChartBuilder(App.Tools.ChartContext context)
                : base(context)
        {
        }

        public StatusChartBuilder(App.Tools.ChartContext context, Textures.DataSourceInfo dataSource, string name)
                : base(context)
        {
            dataSourceInfo = dataSource;
            viewName = name;
        }

        protected override App.Geometry.IVisualTransform CreateRectangle(App.Geometry.IDisplayNode node)
        {
            App.Tools.IStatusChartDisplay display = node.GetMaterialInfo();
            foreach (EvlaRex.StatusObjects.DataSource.DataPoint dataPoint in Nodes.StatusChartBar.SampleDataPoints())
            {
                // Each sample point is indexed into the display so the chart has data to show; the
                // returned value is ignored.
                display.IndexOfDataPoint(dataPoint);
            }

            return display;
        }

        protected override Visuals.RectangleBase CreateObject(App.Tools.ChartContext context)
        {
            // The context cast depends on the branch, so a context of the other type throws
            // InvalidCastException.
            if (dataSourceInfo == null)
                return ((Visuals.ModelContext)context).CreateStatusChart(points[0], points[1]);
            return ((Textures.NetworkModelView)context).CreateCalloutView(points[0], points[1], dataSourceInfo, viewName);
        }

        /// <summary>
        /// Only width, height and depth vary; every other layout argument is fixed, giving a bar
        /// chart with "Argument" and "Value" axes and no summarization or aggregation.
        /// </summary>
        protected override void SetRectangleParams(App.Geometry.IVisualTransform transform, double width, double height, double depth)
        {
            ((App.Tools.IStatusChartDisplay)transform).SetStatusChartLayout(width, height, depth, "Values", "Mixed", true, false, 0.2f, 0.0f, EvlaRex.StatusChartType.Bar, EvlaRex.StatusChartArgumentType.Automatic, null, null, null, "Argument", "Value", EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
        }
    }
}
