/*
 * A polyline display stored under the XML element name Line, whose display instances are
 * LineInstance objects. The points and style pass unchanged to PolylineDisplay, and ToString
 * returns a localized display name.
 */
using System.Collections.Generic;
using App.Geometry;
using Behaviors;
using Buffers;
using Dorvetec;
using Visuals;
using ST = DorvetecTypes;

namespace Textures
{
#pragma warning disable cs1591
    internal class LinkLineDisplay : PolylineDisplay
    {
        public const string LineElementName = "Line";

        public LinkLineDisplay(List<ST.Vector3> points, ChangeTracker style)
            : base(points, style)
        {
        }

        public override DisplayInstance CreateDisplayInstance(IDisplayNode display, ChangeTracker style, VisualAlignment storedData, ST.Vector3 addedDrawingOffset)
        {
            return new LineInstance(this, display, style, storedData, addedDrawingOffset);
        }

        protected override string XmlElementName
        {
            get { return LineElementName; }
        }

        public override string ToString()
        {
            return global::Localization.ResourceStrings.LineDisplayName();
        }

        private class LineInstance : PolylineDisplay.PolylineDisplayBase
        {
            public LineInstance(LinkLineDisplay symbolSource, IDisplayNode display, ChangeTracker style, VisualAlignment storedData, ST.Vector3 addedDrawingOffset)
                : base(symbolSource, display, style, storedData, addedDrawingOffset)
            {
            }

            /// <summary>
            /// The display node's material set serves as the graphic. Nothing in this method reads
            /// the instance's point list.
            /// </summary>
            protected override IShapeRenderer CreateGraphic(IDisplayNode display)
            {
                return display.GetMaterialSet();
            }
        }
    }
#pragma warning restore cs1591
}
