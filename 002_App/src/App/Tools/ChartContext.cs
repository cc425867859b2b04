using System.Collections.Generic;
using System.Xml;
using App.Geometry;
using Behaviors;
using Constraints;
using DorvetecTypes;
using Experimentation;
using Nodes;
using Textures;
using Visuals;
using Xml;

namespace App.Tools
{
    /// <summary>
    /// A change tracker that holds a drawing (a symbol's content, a repeated path part, a model's
    /// view) and builds the shapes drawn in it. Each shape is made with this context as its owner
    /// and added to the tracked items.
    /// </summary>
    internal class ChartContext : ChangeTracker
    {
        private MaterialBase defaultFlowMaterial;

        public ChartContext(ChangeTracker parent, ServiceContainer services)
            : base(parent, services)
        {
        }

        /// <summary>
        /// Material given to the flow drawn along objects that show this drawing; null uses the
        /// object's own.
        /// </summary>
        public MaterialBase DefaultFlowMaterial
        {
            get { return this.defaultFlowMaterial; }
            set { this.defaultFlowMaterial = value; }
        }

        /// <summary>
        /// A filled rectangle between the two corners.
        /// </summary>
        public RectangleShape AddRectangle(Vector3 corner1, Vector3 corner2)
        {
            return this.AddItem<RectangleShape>(new RectangleShape(corner1, corner2, this), false);
        }

        public RichLabel AddRichLabel(Vector3 corner1, Vector3 corner2)
        {
            return this.AddRichLabel(corner1, corner2, true);
        }

        /// <summary>
        /// select puts the new label in the selection.
        /// </summary>
        public RichLabel AddRichLabel(Vector3 corner1, Vector3 corner2, bool select)
        {
            return this.AddItem<RichLabel>(new RichLabel(corner1, corner2, this), select);
        }

        /// <summary>
        /// A closed polygon through the points; the list itself is kept by the new element.
        /// </summary>
        public PolygonElement AddPolygon(List<Vector3> points)
        {
            return this.AddItem<PolygonElement>(new PolygonElement(points, this), false);
        }

        /// <summary>
        /// An open line through the points, which can carry a path decorator.
        /// </summary>
        public LinkLineDisplay AddPolyline(List<Vector3> points)
        {
            return this.AddItem<LinkLineDisplay>(new LinkLineDisplay(points, this), false);
        }

        /// <summary>
        /// An instance of the symbol placed at the position.
        /// </summary>
        public SymbolInstance AddSymbol(Vector3 position, Symbol symbol)
        {
            return this.AddItem<SymbolInstance>(new SymbolInstance(position, symbol, this, this.GetServices()), false);
        }

        /// <summary>
        /// A loaded 3D model placed at the position at the given scale.
        /// </summary>
        public GeometryDisplay AddGeometry(Vector3 position, double scale, MeshGeometrySource model)
        {
            return this.AddItem<GeometryDisplay>(new GeometryDisplay(position, scale, model, this), false);
        }

        public FloatingLabel CreateFloatingLabel(Vector3 position)
        {
            return this.AddItem<FloatingLabel>(new FloatingLabel(position, this), false);
        }

        /// <summary>
        /// The shape whose WriteToXml writes the element, made with this context as its owner for
        /// ReadFragment to read and add; its position, size and points come from the element.
        /// </summary>
        protected override IDeletable CreateReaderFromName(string nodeName, XmlReader reader, XmlReadContext context)
        {
            switch (nodeName)
            {
                case RectangleShape.RectangleElementName:
                    return new RectangleShape(Vector3.ZERO, Vector3.ZERO, this);
                case RichLabel.LabelElementName:
                    return new RichLabel(Vector3.ZERO, Vector3.ZERO, this);
                case PolygonElement.PolygonElementName:
                    return new PolygonElement(new List<Vector3> { Vector3.ZERO }, this);
                case LinkLineDisplay.LineElementName:
                    return new LinkLineDisplay(new List<Vector3> { Vector3.ZERO }, this);
                case SymbolInstance.SymbolInstanceElement:
                    return new SymbolInstance(Vector3.ZERO, null, this, this.GetServices());
                case GeometryDisplay.XmlElementName:
                    return new GeometryDisplay(Vector3.ZERO, 0.0, null, this);
                case FloatingLabel.FloatingLabelElement:
                    return new FloatingLabel(Vector3.ZERO, this);
            }
            return base.CreateReaderFromName(nodeName, reader, context);
        }
    }
}
