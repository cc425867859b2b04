using System.Collections.Generic;
using App.Geometry;
using DorvetecTypes;

namespace Expressions
{
    /// <summary>
    /// A renderer's polyline or polygon drawing, also used as the pick shape of the object.
    /// Supplied by IDisplayNode.GetCollisionShape.
    /// </summary>
    internal interface CollisionShape : IVisualTransform
    {
        /// <summary>
        /// Colours are packed ARGB; height extrudes the line upwards.
        /// </summary>
        void SetPolyline(IList<Vector3> points, uint color, double lineWidth, EvlaRex.LineStyle lineStyle, uint lineColor, double height);
    }
}
