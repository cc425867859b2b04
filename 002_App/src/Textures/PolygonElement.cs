/*
 * Polygon drawing element that reuses polyline storage and behavior but draws each display as the
 * node's collision shape, saving under the Polygon element name.
 */
using System.Collections.Generic;
using App.Geometry;
using App.Tools;
using Behaviors;
using Expressions;
using EvlaRex;
using DorvetecTypes;
using Buffers;
using Visuals;

namespace Textures;

internal class PolygonElement : PolylineObject
{
	private class PolygonDisplay : PolylineObject.PolylineDisplay
	{
		public PolygonDisplay(PolygonElement y, IDisplayNode z, ChangeTracker aa, Vector3 ab)
			: base(y, z, aa, ab)
		{
		}

		protected override CollisionShape CreateGraphic(IDisplayNode y)
		{
			return y.GetCollisionShape();
		}
	}

	public const string PolygonElementName = "Polygon";

	public PolygonElement(List<Vector3> y, ChartContext z)
		: base(y, z)
	{
	}

	public override DisplayInstance CreateDisplayInstance(IDisplayNode y, ChangeTracker z, VisualAlignment aa, Vector3 ab)
	{
		// The alignment aa is not passed on; the display receives only the element, node, tracker
		// and position.
		return new PolygonDisplay(this, y, z, ab);
	}

	protected override string XmlElementName => "Polygon";

	public override string ToString()
	{
		return global::Localization.ResourceStrings.PolygonDisplayName();
	}
}
