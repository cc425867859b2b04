/*
 * A drawing tool for placing a pie status chart from two corner points. Without a data source it
 * asks the model context for a status chart. With a data source it asks a network model view for
 * an annotation view, passing the source and the chart name given at construction. The preview is
 * a status chart display taken from the node's material info. Its layout is set to a pie chart
 * with automatic arguments and no summarization or aggregation.
 */
using App.Geometry;
using App.Tools;
using Decorations;
using Nodes;
using Textures;
using Visuals;

namespace Experimentation;

/// <summary>
/// Tool that places pie status charts, either in the model itself or bound to a data source.
/// </summary>
internal class StatusChartFactory : RectangleToolAdapter
{
    private DataSourceInfo dataSource;
    /// <summary>
    /// Used only on the data-bound branch of CreateObject; it stays null when the one-argument
    /// constructor is used.
    /// </summary>
    private string chartName;

    public StatusChartFactory(ChartContext context) : base(context)
    {
    }

    public StatusChartFactory(ChartContext context, DataSourceInfo dataSource, string chartName) : base(context)
    {
        this.dataSource = dataSource;
        this.chartName = chartName;
    }

    protected override IVisualTransform CreateRectangle(IDisplayNode node)
    {
        // The chart display comes from the node's material info rather than its display bounds.
        // Each of StatusChartDisplay's data points is passed to IndexOfDataPoint before the chart
        // is returned.
        IStatusChartDisplay chart = node.GetMaterialInfo();
        foreach (EvlaRex.StatusObjects.DataSource.DataPoint point in StatusChartDisplay.DataPoints())
        {
            chart.IndexOfDataPoint(point);
        }
        return chart;
    }

    protected override RectangleBase CreateObject(ChartContext context)
    {
        if (dataSource == null)
        {
            return ((ModelContext)context).CreateStatusChart(points[0], points[1]);
        }
        // The cast must succeed, so this branch only works when the tool was created inside a
        // NetworkModelView.
        return ((NetworkModelView)context).CreateAnnotationView(points[0], points[1], dataSource, chartName);
    }

    /// <summary>
    /// Only width, length and rotation come from the drawn rectangle. The remaining arguments are
    /// fixed, and the trailing null slots are left unset.
    /// </summary>
    protected override void SetRectangleParams(IVisualTransform display, double width, double length, double rotation)
    {
        ((IStatusChartDisplay)display).SetStatusChartLayout(width, length, rotation, "Values", "Mixed", true, true, 0.2f, 0d,
            EvlaRex.StatusChartType.Pie, EvlaRex.StatusChartArgumentType.Automatic, null, null, null, null, null,
            EvlaRex.Summarization.None, EvlaRex.Aggregation.None);
    }
}
