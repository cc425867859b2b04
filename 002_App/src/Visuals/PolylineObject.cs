/*
 * Holds a vertex path with fill colour, outline settings, a height and per-surface materials, and
 * keeps its display, handles and XML form in step with that data. Most setters clear the cached
 * bounding box where geometry changes and report to the owning ChartContext through
 * ChangeTracker.NotifyChanged. Subclasses supply the XML element name and a display instance. The
 * nested PolylineDisplay draws the points, shifted by an offset, and applies the stored materials.
 * PolylineHandle exposes one handle per vertex and one for the rotation center, and edits the
 * shared points list and center in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using App.Geometry;
using App.Tools;
using Behaviors;
using Bindings;
using Decorations;
using Expressions;
using PropertyGrid2;
using EvlaRex;
using DorvetecTypes;
using Storage;
using Xml;

namespace Visuals {
    /// <summary>
    /// Shared implementation for simple vertex-based path visuals.
    /// </summary>
    internal abstract class PolylineObject : IDisplayContainer, IPositionable, ILineDisplay, IHasHeight, IDeletable2, IBounded, IDeletable, IRotatable, ExternalViewItem, IOwnedByBag {

        public static readonly uint DefaultColor = 0xFFAA0000;

        public static readonly uint DefaultLineColor = 0xFF0000FF;

        public static readonly LineStyle DefaultLineStyle = LineStyle.Solid;

        public static readonly double DefaultLineWidth = 0.0;

        public static readonly double DefaultHeight = 0.0;

        /// <summary>
        /// Pivot for rotation and position of the center handle; set from the points' X/Z extents
        /// in the constructor, then moved only by Offset, the center handle or a Center attribute
        /// on load, never recomputed from the points.
        /// </summary>
        internal Vector3 center = Vector3.ZERO;

        internal ChartContext Owner;

        private uint color = DefaultColor;

        private LineStyle lineStyle = DefaultLineStyle;

        private double lineWidth = DefaultLineWidth;

        private uint lineColor = DefaultLineColor;

        private double height = DefaultHeight;

        /// <summary>
        /// SetMaterial replaces any entry with the same surface id; entries whose material is null
        /// are dropped by UpdateDecorations.
        /// </summary>
        private List<SurfacePathDecoration> decorations = new List<SurfacePathDecoration>();

        /// <summary>
        /// Stored as given, not copied; handles, Offset and the Rotation setter change it in place.
        /// </summary>
        private List<Vector3> points;

        private bool editsLocked;

        /// <summary>
        /// Cleared whenever points or height change; BoundingBox rebuilds the box on its next read.
        /// </summary>
        private bool boundsValid;

        private bool useInExternalView = true;

        private AxisAlignedBox boundingBox;

        public PolylineObject(List<Vector3> points, ChartContext owner) {
            this.points = points;
            Owner = owner;
            // Center is the midpoint of the X and Z extents, with Y taken from the first point:
            // for (0,5,0), (4,5,2) and (2,5,6) that gives (2,5,3). An empty list throws at
            // points[0], so at least one point is required.
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            foreach (Vector3 point in points) {
                minZ = Math.Min(minZ, point.z);
                maxZ = Math.Max(maxZ, point.z);
                minX = Math.Min(minX, point.x);
                maxX = Math.Max(maxX, point.x);
            }

            center = new Vector3((minX + maxX) / 2.0, this.points[0].y, (minZ + maxZ) / 2.0);
        }

        protected abstract string XmlElementName { get; }

        /// <summary>
        /// Returns the live list, not a copy; the display and handles work on it directly.
        /// </summary>
        public List<Vector3> GetPoints() {
            return points;
        }

        public uint GetColor() {
            return color;
        }

        public void SetColor(uint value) {
            color = value;
            ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public LineStyle LineStyle {
            get {
                return lineStyle;
            }
            set {
                lineStyle = value;
                ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public double LineWidth {
            get {
                return lineWidth;
            }
            set {
                lineWidth = value;
                ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public uint GetLineColor() {
            return lineColor;
        }

        public void SetLineColor(uint value) {
            lineColor = value;
            ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public double Height {
            get {
                return height;
            }
            set {
                height = value;
                // Height raises the bounding box above the first point, so the cached box must be
                // rebuilt.
                boundsValid = false;
                ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public bool TileTexture {
            get {
                // Always true; assignments are ignored.
                return true;
            }
            set {
            }
        }

        public bool EditsLocked {
            get {
                return editsLocked;
            }
            set {
                // Unlike the other setters, changing the lock sends no change notification.
                editsLocked = value;
            }
        }

        public void Delete(ChangeTracker tracker) {
            // Only notifies the tracker; points and decorations are left as they are.
            tracker.NotifyDeleted(this, ChangeTracker.DeleteKind.Removed);
        }

        /// <summary>
        /// Handles for each vertex plus a handle for the rotation center.
        /// </summary>
        public List<IRenderableItem> Handles {
            get {
                List<IRenderableItem> handles = new List<IRenderableItem>();
                for (int index = 0; index < points.Count; index++) {
                    handles.Add(new PolylineHandle(this, index));
                }

                // Index -1 marks the rotation center handle, so a path of n points gives n + 1
                // handles, built fresh on each read.
                handles.Add(new PolylineHandle(this, -1));
                return handles;
            }
        }

        public AxisAlignedBox BoundingBox {
            get {
                if (!boundsValid) {
                    boundingBox = new AxisAlignedBox();
                    foreach (Vector3 point in points) {
                        boundingBox.Merge(point);
                    }

                    // The box spans all points plus the first point raised by the height: with the
                    // first point at y = 5 and height 3 the top reaches y = 8 even if every point
                    // lies at y = 5.
                    boundingBox.Merge(points[0] + new Vector3(0.0, height, 0.0));
                    boundsValid = true;
                }

                return boundingBox;
            }
        }

        public void Offset(Vector3 delta, ModeKind mode) {
            for (int index = 0; index < points.Count; index++) {
                // Every vertex and the center move together, so the rotation pivot keeps its place
                // relative to the shape.
                points[index] += delta;
            }

            center += delta;
            boundsValid = false;
            ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public Vector3 Position {
            get {
                // Position is the plain average of the vertices, not the stored center; an empty
                // list yields the zero vector because the division is skipped.
                Vector3 sum = Vector3.ZERO;
                foreach (Vector3 point in points) {
                    sum += point;
                }

                if (points.Count > 0) {
                    sum /= points.Count;
                }

                return sum;
            }
        }

        public double Rotation {
            get {
                // The angle is that of the rotation taking -Z onto the direction from center to
                // the first point; its sign comes from the Y component of the rotation axis.
                Vector3 direction = (GetPoints()[0] - center).NormalisedCopy;
                Quaternion rotation = Vector3.NEGATIVE_UNIT_Z.GetRotationTo(direction);
                Radian angle = default(Radian);
                Vector3 axis = default(Vector3);
                rotation.ToAngleAxis(out angle, out axis);
                if (axis.y < 0.0) {
                    return -angle.ValueRadians;
                }
                else {
                    return angle.ValueRadians;
                }
            }
            set {
                // Turns about the Y axis through center by the difference from the current angle,
                // so going from 0.5 to 1.5 rad turns every point by 1.0 rad and setting the
                // current value again changes nothing; center itself stays put.
                Quaternion rotation = new Quaternion(new Radian(value - Rotation), Vector3.UNIT_Y);
                for (int index = 0; index < GetPoints().Count; index++) {
                    GetPoints()[index] = rotation * (GetPoints()[index] - center) + center;
                }

                boundsValid = false;
                ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public ResultWrapper? SetMaterial(IList<IDisplayContainer> path, int surfaceId, ResultWrapper material) {
            MaterialBase previous = null;
            // An existing entry for this surface is removed and its material is returned as the
            // previous value; the new entry goes to the end of the list.
            int index = decorations.FindIndex(decoration => decoration.surfaceId == surfaceId);
            if (index != -1) {
                previous = decorations[index].nestedDecoration;
                decorations.RemoveAt(index);
            }

            // A null material is still stored; the next UpdateDecorations applies it as null to
            // that surface and then drops the entry.
            decorations.Add(new SurfacePathDecoration {
                surfaceId = surfaceId,
                nestedDecoration = (MaterialBase)material
            });
            ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            return (ResultWrapper?)previous;
        }

        /// <summary>
        /// Applies the stored surface materials to the display and drops decorations without a material.
        /// </summary>
        protected void UpdateDecorations(IVisualTransform display, IDisplayNode node) {
            // Materials are applied only when the display supports per-surface materials, but the
            // pruning below runs either way.
            if (display is ISubpartMaterialApplier applier) {
                foreach (SurfacePathDecoration decoration in decorations) {
                    applier.ApplyMaterial(null, decoration.surfaceId, decoration.nestedDecoration?.GetMaterial(node.ParentGroup));
                }
            }

            // Pruning after applying lets a cleared surface receive its null material once before
            // the entry disappears.
            decorations.RemoveAll(decoration => decoration.nestedDecoration == null);
        }

        public void WriteToXml(XmlWriter writer, SymbolExportWriter exportWriter) {
            writer.WriteStartElement(XmlElementName);
            XmlFormatter.WriteAttribute(writer, "Center", PointFormatter.Format(center));
            // Center is always written, while colours are written only when they differ from the
            // defaults, so reading into a new object restores the defaults.
            if (GetColor() != DefaultColor) {
                XmlFormatter.WriteColorAttribute(writer, "Color", Color.FromArgb((int)GetColor()));
            }

            if (GetLineColor() != DefaultLineColor) {
                XmlFormatter.WriteColorAttribute(writer, "LineColor", Color.FromArgb((int)GetLineColor()));
            }

            XmlFormatter.WriteDoubleAttribute(writer, "LineWidth", LineWidth, 0.0);
            // LineStyle is written only for a non-zero style with a positive width, so a style on
            // a zero-width outline is not saved.
            if (LineStyle != 0 && LineWidth > 0.0) {
                XmlFormatter.WriteAttribute(writer, "LineStyle", LineStyle.ToString());
            }

            XmlFormatter.WriteDoubleAttribute(writer, "YHeight", Height, 0.0);
            // Locked and ExternallyVisible are written only when true.
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "Locked", EditsLocked);
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Layer", Owner.GetLayerName(this));
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExternallyVisible", UseInExternalView);
            writer.WriteStartElement("Points");
            foreach (Vector3 point in points) {
                writer.WriteStartElement("Point");
                XmlFormatter.WriteAttribute(writer, "Location", PointFormatter.Format(point));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            // Decorations follow Points inside the same element.
            if (decorations != null && decorations.Count > 0) {
                writer.WriteStartElement("Decorations");
                foreach (SurfacePathDecoration decoration in decorations) {
                    decoration.WriteXml(writer, exportWriter, (ChangeTracker)Owner);
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public void ReadFromXml(XmlReader reader, XmlReadContext context) {
            void ReadAttributes(XmlReader elementReader)
            {
                string centerText = elementReader.GetAttribute("Center");
                // Center comes from the file rather than being recomputed from the points read
                // below, so a center moved by its handle survives saving and loading.
                if (!string.IsNullOrEmpty(centerText)) {
                    Vector3 parsedCenter = PointFormatter.Parse(centerText);
                    center = parsedCenter;
                }

                XmlFormatter.ReadBoolAttribute(elementReader, "Color", (Color value) => {
                    color = (uint)value.ToArgb();
                });
                XmlFormatter.ReadBoolAttribute(elementReader, "LineColor", (Color value) => {
                    lineColor = (uint)value.ToArgb();
                });
                XmlFormatter.ReadBoolAttribute(elementReader, "LineWidth", (double value) => {
                    lineWidth = value;
                });
                XmlFormatter.ReadBoolAttribute<LineStyle>(elementReader, "LineStyle", (LineStyle value) => {
                    lineStyle = value;
                });
                XmlFormatter.ReadBoolAttribute(elementReader, "YHeight", (double value) => {
                    height = value;
                    boundsValid = false;
                });
                XmlFormatter.ReadBoolAttribute(elementReader, "Locked", (bool value) => {
                    editsLocked = value;
                });
                XmlFormatter.ReadBoolAttribute(elementReader, "Layer", (string value) => {
                    ((ChangeTracker)Owner).SetLayer(this, value);
                });
                // Reset before reading because the writer omits ExternallyVisible when it is
                // false; otherwise a missing attribute would keep the field's earlier value.
                useInExternalView = false;
                XmlFormatter.ReadBoolAttribute(elementReader, "ExternallyVisible", (bool value) => {
                    useInExternalView = value;
                });
            }

            IDisposable BeginPoints(XmlReader pointsReader)
            {
                // A Points element replaces the whole vertex list; the constructor's list is no
                // longer used, and ReadPointLocation fills the new one.
                points = new List<Vector3>();
                return null;
            }

            void ReadPointLocation(XmlReader pointReader)
            {
                Vector3 location = PointFormatter.Parse(pointReader.GetAttribute("Location"));
                // Each parsed location passes through ToRationalVector before it is stored.
                points.Add(location.ToRationalVector());
            }

            bool ReadPoint(XmlReader pointsReader)
            {
                return XmlFormatter.ReadSimpleElement(pointsReader, "Point", ReadPointLocation, null);
            }

            IDisposable BeginDecorations(XmlReader decorationsReader)
            {
                // Decorations from the file replace the existing ones and are appended as read,
                // without SetMaterial's surface-id replacement.
                decorations = new List<SurfacePathDecoration>();
                return null;
            }

            bool ReadDecoration(XmlReader decorationsReader)
            {
                return SurfacePathDecoration.ReadXml(decorationsReader, context, () => Owner, (SurfacePathDecoration decoration) => {
                    decorations.Add(decoration);
                });
            }

            bool ReadChildElements(XmlReader bodyReader)
            {
                // Points is tried first, then Decorations; any other element makes this return
                // false.
                if (XmlFormatter.ReadElementWithoutEmptyBody(bodyReader, "Points", null, BeginPoints, ReadPoint, null)) {
                    return true;
                }
                else if (XmlFormatter.ReadElementWithoutEmptyBody(bodyReader, "Decorations", null, BeginDecorations, ReadDecoration, null)) {
                    return true;
                }

                return false;
            }

            XmlFormatter.ReadSimpleElement(reader, XmlElementName, ReadAttributes, ReadChildElements);
            // Loaded points and height invalidate the cached box, and the owner is notified once
            // after the whole element is read.
            boundsValid = false;
            ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public bool UseInExternalView {
            get {
                return useInExternalView;
            }
            set {
                // Visibility changes are reported as ExternalVisibility rather than Modified.
                useInExternalView = value;
                ((ChangeTracker)Owner).NotifyChanged(this, ChangeTracker.ChangeKind.ExternalVisibility, true);
            }
        }

        public bool IsOwnedBy(Bindings.ObjectDefinition definition) {
            return Owner.IsAssociatedWith(definition);
        }

        public abstract DisplayInstance CreateDisplayInstance(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset);

        /// <summary>
        /// Draws one PolylineObject as a single graphic; subclasses choose the graphic through
        /// CreateGraphic, and each update pushes the current points, colours, line settings, height
        /// and materials to it.
        /// </summary>
        protected abstract class PolylineDisplay : DisplayInstance {

            private PolylineObject polyline;

            private CollisionShape graphic;

            private Vector3 offset;

            public PolylineDisplay(PolylineObject polyline, IDisplayNode node, ChangeTracker tracker, Vector3 offset) {
                this.polyline = polyline;
                // Offset is set before the constructor's first UpdateGraphics, so the initial
                // drawing already uses it.
                Offset = offset;
                graphic = CreateGraphic(node);
                ((IVisualTransform)graphic).SetEndpoint((IPositionable)this.polyline);
                UpdateGraphics(UpdateReason.Immediate, node, tracker, Vector3.UNIT_SCALE, null, null, null);
            }

            protected abstract CollisionShape CreateGraphic(IDisplayNode node);

            public void UpdateGraphics(UpdateReason reason, IDisplayNode node, ChangeTracker tracker, Vector3 scale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack) {
                List<Vector3> points = polyline.GetPoints();
                // With a zero offset the object's own list is passed; otherwise a shifted copy is
                // drawn and the stored points are not moved, so an offset of (1,0,0) draws (2,5,3)
                // at (3,5,3).
                if (Offset != Vector3.ZERO) {
                    points = points.ConvertAll(ApplyOffset);
                }

                graphic.SetPolyline(points, polyline.GetColor(), polyline.LineWidth, polyline.LineStyle, polyline.GetLineColor(), polyline.Height);
                // Materials are applied after SetPolyline, to the graphic just updated.
                polyline.UpdateDecorations((IVisualTransform)graphic, node);
            }

            public void DestroyGraphics(DisplayGroup group) {
                // Clearing graphic makes a second call do nothing; without a group the graphic is
                // unlinked from its endpoint instead of being removed from a parent.
                if (graphic != null) {
                    if (group != null) {
                        group.RemoveChild(graphic);
                    }
                    else {
                        ((IVisualTransform)graphic).LinkEndpoint();
                    }

                    graphic = null;
                }
            }

            public IEnumerable<IVisualTransform> TopLevelDisplays {
                get {
                    yield return graphic;
                }
            }

            public Vector3 Offset {
                get {
                    return offset;
                }
                set {
                    offset = value;
                }
            }

            public IEnumerable<DisplayInstance> ChildDisplays {
                get {
                    return null;
                }
            }

            public IDisplayContainer Source {
                get {
                    return polyline;
                }
            }

            public IEnumerable<IMaterial> AppliedMaterials {
                get {
                    return null;
                }
            }

            private Vector3 ApplyOffset(Vector3 point) {
                return point + Offset;
            }
        }

        /// <summary>
        /// A handle identified by its polyline and vertex index, with -1 standing for the rotation
        /// center; it holds no position of its own and reads it from the polyline each time.
        /// </summary>
        private class PolylineHandle : IRenderableItem, IRestorable, IPositionable, IEquatable<IRenderableItem>, IDeletable2 {

            private PolylineObject polyline;

            private int index;

            public PolylineHandle(PolylineObject polyline, int index) {
                this.polyline = polyline;
                this.index = index;
            }

            public Vector3 Position {
                get {
                    // Handles sit just above the path: about 0.01 up when height is 0, otherwise
                    // 1.01 times the height, so height 2 gives a lift of 2.02.
                    Vector3 lift = new Vector3(0.0, polyline.Height == 0.0 ? 0.009999999776482582 : (polyline.Height * 1.0099999904632568), 0.0);
                    if (index == -1) {
                        return polyline.center + lift;
                    }
                    else {
                        return polyline.GetPoints()[index] + lift;
                    }
                }
            }

            public IDisplayContainer Parent {
                get {
                    return polyline;
                }
            }

            public void Offset(Vector3 delta, ModeKind mode) {
                if (index == -1) {
                    // Moving the center handle shifts only the pivot; the vertices stay where they
                    // are.
                    polyline.center += delta;
                }
                else if (mode == ModeKind.Visible) {
                    // In Visible mode a drag turns the whole shape instead of moving one vertex:
                    // the directions from center to the vertex before and after the delta are
                    // flattened to the horizontal plane, and every point is rotated about center
                    // by the rotation between them.
                    Vector3 fromCenter = polyline.GetPoints()[index] - polyline.center;
                    Vector3 fromDirection = fromCenter.NormalisedCopy;
                    Vector3 toDirection = (fromCenter + delta).NormalisedCopy;
                    fromDirection.y = 0.0;
                    toDirection.y = 0.0;
                    Quaternion rotation = fromDirection.GetRotationTo(toDirection);
                    for (int pointIndex = 0; pointIndex < polyline.GetPoints().Count; pointIndex++) {
                        polyline.GetPoints()[pointIndex] = rotation * (polyline.GetPoints()[pointIndex] - polyline.center) + polyline.center;
                    }
                }
                else if (mode == default(ModeKind)) {
                    // In the default mode only this vertex moves; any other mode changes nothing
                    // but still sends a change notification.
                    polyline.GetPoints()[index] += delta;
                }

                polyline.boundsValid = false;
                ((ChangeTracker)polyline.Owner).NotifyChanged(polyline, ChangeTracker.ChangeKind.Modified, true);
            }

            public bool EditsLocked {
                get {
                    return polyline.EditsLocked;
                }
                set {
                }
            }

            public bool Equals(IRenderableItem other) {
                // Equality by polyline reference and index matches GetHashCode, so handles rebuilt
                // by each Handles read compare equal to earlier ones.
                return other is PolylineHandle handle && handle.polyline == polyline && handle.index == index;
            }

            public override bool Equals(object other) {
                return Equals(other as IRenderableItem);
            }

            public override int GetHashCode() {
                return index.GetHashCode() ^ polyline.GetHashCode();
            }

            public object GetRestoreData() {
                // No restore data is kept, and RestoreTo ignores its argument.
                return null;
            }

            public void RestoreTo(object data) {
            }
        }
    }
}
