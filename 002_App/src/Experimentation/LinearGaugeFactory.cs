/*
 * A drawing tool for placing a linear gauge from two corner points. Without a data source it asks
 * the model context for a gauge. With a data source it asks a network model view for a segment
 * view bound to that source. The preview shape comes from the node's display bounds, and its
 * layout uses the gauge defaults.
 */
using App.Geometry;
using App.Tools;
using Decorations;
using Nodes;
using Textures;
using Visuals;

namespace Experimentation;

/// <summary>
/// Tool that places linear gauges, either in the model itself or bound to a data source.
/// </summary>
internal class LinearGaugeFactory : RectangleToolAdapter
{
    /// <summary>
    /// Stays null when the one-argument constructor is used, and that null is what sends
    /// CreateObject down the model-gauge branch.
    /// </summary>
    private DataSourceInfo dataSource;

    public LinearGaugeFactory(ChartContext context) : base(context)
    {
    }

    public LinearGaugeFactory(ChartContext context, DataSourceInfo dataSource) : base(context)
    {
        this.dataSource = dataSource;
    }

    protected override IVisualTransform CreateRectangle(IDisplayNode node)
    {
        return node.GetDisplayBounds();
    }

    protected override RectangleBase CreateObject(ChartContext context)
    {
        if (dataSource == null)
        {
            // The context must be a ModelContext on this branch and a NetworkModelView on the
            // other; any other type makes the cast throw InvalidCastException.
            return ((ModelContext)context).CreateLinearGauge(points[0], points[1]);
        }
        return ((NetworkModelView)context).CreateSegmentView(points[0], points[1], dataSource);
    }

    /// <summary>
    /// The preview uses range 0 to 1, six ticks, the default look, the front side and zero height,
    /// which are the same values as LinearGauge's Default constants.
    /// </summary>
    protected override void SetRectangleParams(IVisualTransform display, double width, double length, double rotation)
    {
        ((IGaugeDisplay)display).SetGaugeLayout(width, length, rotation, 0d, 1d, 6, LinearGauge.DefaultLookIndex, VisualSide.Front, 0d);
    }
}
