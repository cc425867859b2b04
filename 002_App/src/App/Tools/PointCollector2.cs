/*
 * Gathers clicked points for a polygon, showing a live preview from the first point and building
 * the final object once at least three points exist. CollectPoint creates the preview on the first
 * point and appends each point, AdjustLastPoint redraws it for the moving position, and
 * FinishCollection or CancelCollection ends the run and resets the shared point list.
 */
using System.Collections.Generic;
using App.Geometry;
using Behaviors;
using Expressions;
using EvlaRex;
using DorvetecTypes;
using Visuals;

namespace App.Tools;

internal abstract class PointCollector2<T> : IPointCollector where T : ChangeTracker
{
	private CollisionShape preview;

	protected T source;

	protected List<Vector3> points = new List<Vector3>();

	protected virtual uint GetLineColor()
	{
		return PolylineObject.DefaultColor;
	}

	protected virtual double GetLineWidth()
	{
		return PolylineObject.DefaultLineWidth;
	}

	protected virtual LineStyle GetLineStyle()
	{
		return PolylineObject.DefaultLineStyle;
	}

	protected virtual uint GetFillColor()
	{
		return PolylineObject.DefaultLineColor;
	}

	protected virtual double GetLineAlpha()
	{
		return PolylineObject.DefaultHeight;
	}

	public PointCollector2(T y)
	{
		source = y;
	}

	/// <summary>
	/// Draws the stored points plus the moving position y; with one stored point y is added twice,
	/// so [p0] with y becomes [p0, y, y] and the preview always has three vertices.
	/// </summary>
	private void UpdatePreview(Vector3 y)
	{
		if (preview != null)
		{
			List<Vector3> list = new List<Vector3>(points);
			if (list.Count == 1)
			{
				list.Add(y);
			}
			list.Add(y);
			preview.SetPolyline(list, GetLineColor(), GetLineWidth(), GetLineStyle(), GetFillColor(), GetLineAlpha());
		}
	}

	public PointCollectionResult CollectPoint(Vector3 y, IDisplayContainer z, CollectionState aa)
	{
		if (points.Count == 0)
		{
			preview = CreatePolygonObject(source.Display);
		}
		points.Add(y);
		UpdatePreview(y);
		return PointCollectionResult.Failure;
	}

	public void AdjustLastPoint(Vector3 y, CollectionState z)
	{
		UpdatePreview(y);
	}

	public PointResult FinishCollection(ChangeTracker y, Vector3 z)
	{
		if (points.Count >= 3)
		{
			// CreateObject must run before CancelCollection because subclasses read points, which
			// the cancel replaces with a new empty list.
			IDisplayContainer created = CreateObject((T)y);
			CancelCollection();
			return PointResult.FromPoint(created);
		}
		CancelCollection();
		return PointResult.SkipResult;
	}

	public void CancelCollection()
	{
		if (preview != null)
		{
			((IVisualTransform)preview).LinkEndpoint();
			preview = null;
		}
		points = new List<Vector3>();
	}

	public abstract CollisionShape CreatePolygonObject(IDisplayNode p0);

	public abstract IDisplayContainer CreateObject(T p0);
}
