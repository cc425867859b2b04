/*
 * Polygon variant of the point collector: the preview is the display node's collision shape and
 * the finished points become a chart polygon.
 */
using App.Geometry;
using App.Tools;
using Expressions;
using DorvetecTypes;

namespace Decorations;

internal class PolygonPointCollector : PointCollector2<ChartContext>
{
	public PolygonPointCollector(ChartContext y)
		: base(y)
	{
	}

	public override CollisionShape CreatePolygonObject(IDisplayNode y)
	{
		return y.GetCollisionShape();
	}

	public override IDisplayContainer CreateObject(ChartContext y)
	{
		return y.AddPolygon(points);
	}
}
