/*
 * Models an extrusion as a colour plus a list of surfaces, each a list of 2D points, and routes
 * every edit to one PropertyChanged event on the owning Extrusion. SurfaceList sets the owner of
 * each surface it inserts, so inserts and removals in the list and point edits inside an owned
 * surface all raise "Surfaces". WriteXml writes an Extrusion element with a Color attribute. Only
 * when surfaces exist does it add a Surfaces/Surface/Points/Point tree whose points carry Location
 * attributes. Reading walks the same tree through small context objects whose methods serve as
 * XmlFormatter attribute and body handlers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Xml;

namespace Behaviors
{
    internal class Extrusion : INotifyPropertyChanged
    {
        
        /// <summary>
        /// BindingList raises ListChanged for adds, removals, replacements and resets;
        /// OnListChanged forwards each of them to the owner.
        /// </summary>
        public class Surface : System.ComponentModel.BindingList<System.Drawing.PointF>
        {
            
            public Surface()
            {
                
            }
            
            /// <summary>
            /// owner is still null while the points are copied, so building a surface this way
            /// raises no "Surfaces" notification.
            /// </summary>
            public Surface(System.Collections.Generic.IEnumerable<System.Drawing.PointF> points)
            {
                
                foreach (System.Drawing.PointF point in points)
                {
                    Add(point);
                }
            }
            
            /// <summary>
            /// Called by SurfaceList.InsertItem; until then, edits to the surface notify nobody but
            /// its own ListChanged subscribers.
            /// </summary>
            public void SetOwner(Extrusion extrusion)
            {
                owner = extrusion;
            }
            
            protected override void OnListChanged(System.ComponentModel.ListChangedEventArgs e)
            {
                // The base call comes first, so the surface's own ListChanged subscribers are
                // notified before the Extrusion raises "Surfaces".
                base.OnListChanged(e);
                if (owner != null)
                {
                    owner.OnPropertyChanged("Surfaces");
                }
            }
            
            /// <summary>
            /// Each point becomes one Point element inside Points; an empty surface still writes an
            /// empty Points element.
            /// </summary>
            internal void WriteXml(XmlWriter writer, App.Tools.SymbolExportWriter exportWriter)
            {
                writer.WriteStartElement("Surface");
                writer.WriteStartElement("Points");
                foreach (System.Drawing.PointF point in this)
                {
                    writer.WriteStartElement("Point");
                    // The Location string is produced by PointFormatter.Format and parsed back by
                    // PointFormatter.ParsePoint in ReadPointAttribute.
                    Xml.XmlFormatter.WriteAttribute(writer, "Location", App.Geometry.PointFormatter.Format(point));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            
            internal void ReadXml(System.Xml.XmlReader reader, Xml.XmlReadContext readContext)
            {
                Extrusion.Surface.SurfaceReadContext context = new Extrusion.Surface.SurfaceReadContext();
                context.reader = reader;
                context.owner = this;
                // Surface has no attributes to read (null handler); its body handler expects a
                // Points child.
                Xml.XmlFormatter.ReadSimpleElement(context.reader, "Surface", null, new Xml.XmlFormatter.ReadBodyHandler(context.ReadPointsElement));
            }
            
            /// <summary>
            /// Returns null when the reader is not on a Surface element. The surface is filled
            /// before being appended, so points read in raise nothing, and a SurfaceList append
            /// then sets the owner and raises "Surfaces" once.
            /// </summary>
            internal static Extrusion.Surface ReadSurface(System.Xml.XmlReader reader, Xml.XmlReadContext readContext, System.Collections.Generic.IList<Extrusion.Surface> surfaces)
            {
                if (reader.Name == "Surface")
                {
                    Extrusion.Surface surface = new Extrusion.Surface();
                    surface.ReadXml(reader, readContext);
                    surfaces.Add(surface);
                    return surface;
                }
                return null;
            }
            
            private Extrusion owner;

            private sealed class SurfaceReadContext
            {
                public System.Xml.XmlReader reader;
                public Extrusion.Surface owner;
                public Xml.XmlFormatter.ReadAttributesHandler pointAction;
                /// <summary>
                /// Both handlers are created on first use and reused for every later Points and
                /// Point element read through this context.
                /// </summary>
                public Xml.XmlFormatter.ReadBodyHandler pointsPredicate;

                public SurfaceReadContext()
                {
                }

                internal bool ReadPointsElement(System.Xml.XmlReader elementReader)
                {
                    return Xml.XmlFormatter.ReadSimpleElement(elementReader, "Points", null, pointsPredicate ?? (pointsPredicate = new Xml.XmlFormatter.ReadBodyHandler(ReadPointElement)));
                }

                internal bool ReadPointElement(System.Xml.XmlReader elementReader)
                {
                    return Xml.XmlFormatter.ReadSimpleElement(elementReader, "Point", pointAction ?? (pointAction = new Xml.XmlFormatter.ReadAttributesHandler(ReadPointAttribute)), null);
                }

                internal void ReadPointAttribute(System.Xml.XmlReader elementReader)
                {
                    // A Point with a missing or empty Location attribute is skipped and adds
                    // nothing.
                    string location = reader.GetAttribute("Location");
                    if (!string.IsNullOrEmpty(location))
                    {
                        System.Drawing.PointF point = App.Geometry.PointFormatter.ParsePoint(location);
                        owner.Add(point);
                    }
                }
            }
        }
        
        public class SurfaceList : NotifyingList<Extrusion.Surface>
        {
            
            public SurfaceList(Extrusion extrusion)
            {
                owner = extrusion;
            }
            
            public Extrusion GetOwner()
            {
                return owner;
            }
            
            /// <summary>
            /// The owner is set before the base insert, so the surface is already wired to the
            /// Extrusion when it joins the list.
            /// </summary>
            protected override void InsertItem(int index, Extrusion.Surface item)
            {
                item.SetOwner(owner);
                base.InsertItem(index, item);
                owner.OnPropertyChanged("Surfaces");
            }
            
            protected override void RemoveItem(int index)
            {
                base.RemoveItem(index);
                owner.OnPropertyChanged("Surfaces");
            }
            
            private Extrusion owner;
        }

        /// <summary>
        /// Reader state for an Extrusion element: its Color attribute and the Surfaces body, with
        /// handlers created on first use.
        /// </summary>
        private sealed class ColorReadContext
        {
            public System.Xml.XmlReader reader;
            public Extrusion owner;
            public Xml.XmlReadContext readContext;
            public System.Action<System.Drawing.Color> colorAction;
            public Xml.XmlFormatter.ReadBodyHandler surfacesPredicate;

            public ColorReadContext()
            {
            }

            internal void ReadColor(System.Xml.XmlReader elementReader)
            {
                Xml.XmlFormatter.ReadBoolAttribute(reader, "Color", colorAction ?? (colorAction = new System.Action<System.Drawing.Color>(ApplyColor)));
            }

            /// <summary>
            /// Goes through SetColor, so reading a colour raises PropertyChanged("Color").
            /// </summary>
            internal void ApplyColor(System.Drawing.Color value)
            {
                owner.SetColor(value);
            }

            internal bool ReadSurfaces(System.Xml.XmlReader elementReader)
            {
                return Xml.XmlFormatter.ReadSimpleElement(elementReader, "Surfaces", null, surfacesPredicate ?? (surfacesPredicate = new Xml.XmlFormatter.ReadBodyHandler(ReadSurfaceElement)));
            }

            internal bool ReadSurfaceElement(System.Xml.XmlReader elementReader)
            {
                // Each Surface child is appended to the owner's SurfaceList; any other element
                // name makes this return false.
                return Extrusion.Surface.ReadSurface(elementReader, readContext, (System.Collections.Generic.IList<Extrusion.Surface>)owner.GetSurfaces()) != null;
            }
        }
        
        public static readonly Color DefaultColor = Color.Gray;
        
        /// <summary>
        /// The colour is set before the surface list exists; nothing can subscribe during
        /// construction, so no handler sees that change.
        /// </summary>
        public Extrusion()
        {
            SetColor(DefaultColor);
            surfaces = new Extrusion.SurfaceList(this);
        }
        
        public Extrusion.SurfaceList GetSurfaces()
        {
            return surfaces;
        }
        
        public Color GetColor()
        {
            return color;
        }
        
        public void SetColor(Color value)
        {
            color = value;
            OnPropertyChanged("Color");
        }
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        internal void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        
        internal void WriteXml(XmlWriter writer, App.Tools.SymbolExportWriter exportWriter)
        {
            writer.WriteStartElement("Extrusion");
            Xml.XmlFormatter.WriteColorAttribute(writer, "Color", GetColor());
            // The Surfaces element is omitted when there are no surfaces, and reading an Extrusion
            // without it leaves the list empty.
            if (GetSurfaces() != null && GetSurfaces().Count > 0)
            {
                writer.WriteStartElement("Surfaces");
                foreach (Extrusion.Surface surface in GetSurfaces())
                {
                    surface.WriteXml(writer, exportWriter);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        
        internal void ReadXml(System.Xml.XmlReader reader, Xml.XmlReadContext readContext)
        {
            Extrusion.ColorReadContext context = new Extrusion.ColorReadContext();
            context.reader = reader;
            context.owner = this;
            context.readContext = readContext;
            Xml.XmlFormatter.ReadSimpleElement(context.reader, "Extrusion", new Xml.XmlFormatter.ReadAttributesHandler(context.ReadColor), new Xml.XmlFormatter.ReadBodyHandler(context.ReadSurfaces));
        }
        
        /// <summary>
        /// Returns null without consuming anything when the reader is not on an Extrusion element;
        /// otherwise the new extrusion is read and appended to the decorator's list.
        /// </summary>
        internal static Extrusion ReadExtrusion(System.Xml.XmlReader reader, Xml.XmlReadContext readContext, App.Tools.PathDecorator decorator)
        {
            if (reader.Name == "Extrusion")
            {
                Extrusion extrusion = new Extrusion();
                extrusion.ReadXml(reader, readContext);
                decorator.GetExtrusions().Add(extrusion);
                return extrusion;
            }
            return null;
        }
        
        private Extrusion.SurfaceList surfaces;
        
        private Color color;
    }
}
