/*
 * Keeps an editable line of 3D points for a polyline or polygon, together with its drawing style,
 * height, an optional path decorator and per-surface material entries, and lets the host draw,
 * edit, rotate, save and load it. Every visible edit goes through the host ChangeTracker's
 * NotifyChanged, which is how the host learns that the graphics must be redrawn. The bounding box
 * and the decorator height are cached, and the setters that affect them clear those caches. The
 * nested PointHandle gives the editor one grip per point plus one for the whole line. The nested
 * PolylineDisplayBase turns the owner's state into a drawn line and a decorator display each time
 * UpdateGraphics runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using App.Tools;
using App.Geometry;
using Behaviors;
using Expressions;
using Storage;
using Support;
using Xml;
using ChangeKind = App.Geometry.ChangeTracker.ChangeKind;
using DeleteKind = App.Geometry.ChangeTracker.DeleteKind;

namespace Visuals
{
    /// <summary>
    /// This is an abstract base class for polylines and polygons.  They need to be referred to by type in other 
    /// places, hence the base class.
    /// </summary>
    internal abstract class PolylineDisplay : IDisplayContainer, IPositionable, ILineDisplay, IHasHeight, IDeletable2, IDecoratable, IBounded, IReferenceProvider, IDeletable, IRotatable, IPointEditor, IPath, ExternalViewItem, IDisposable
    {
        #region Public interface

        /// <summary>
        /// WriteToXml writes LineColor only when the color differs from this value.
        /// </summary>
        public static readonly uint DefaultLineColor = 0xFF0000FFu;
        public static readonly EvlaRex.LineStyle DefaultLineStyle = EvlaRex.LineStyle.Solid;
        public static readonly double DefaultLineWidth = 0.1;
        /// <summary>
        /// The initial value of the height field; Height and the bounding box start from it.
        /// </summary>
        public static readonly double DefaultHeight = 0;

        // Constructor
        public PolylineDisplay(List<DorvetecTypes.Vector3> points, ChangeTracker host)
        {
            // Initialise member variables
            this.points = new VersionedCollection<DorvetecTypes.Vector3>(points);
            // The points list must hold at least one point, because the center takes its y from
            // the first point.
            this.host = host;

            // The extremes start at the opposite limits, so the first point always sets all four
            // values.
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            foreach (DorvetecTypes.Vector3 point in points)
            {
                minZ = Math.Min(minZ, point.z);
                maxZ = Math.Max(maxZ, point.z);
                minX = Math.Min(minX, point.x);
                maxX = Math.Max(maxX, point.x);

            }
            // The center is the middle of the x and z extents, not the average of the points, and
            // its y is the first point's y; for points (0,5,0) and (4,5,2) it is (2,5,1).
            this.center = new DorvetecTypes.Vector3((minX + maxX) / 2, this.points[0].y, (minZ + maxZ) / 2);

            // Listen to our decorations to know when they need to be updated
            this.decorator.AddChangedHandler(OnDecoratorPropertyChanged);
        }

        /// <summary>
        /// This returns the stored collection itself, so a caller that assigns into it, as the
        /// Rotation setter and PointHandle do, changes this polyline directly.
        /// </summary>
        public VersionedCollection<DorvetecTypes.Vector3> GetPoints()
        {
            return points;
        }

        /// <summary>
        /// The count comes from the collection's ChangeCount; -1 is returned only when the
        /// collection is null.
        /// </summary>
        public int GetPointCount()
        {
            if (points == null)
                return -1;
            return points.ChangeCount;
        }

        // When someone changes the count of the above in the editor, this is called...
        private Tuple<bool, int> OnLastPointChanged(int value)
        {
            // If it changed, indicate so and set it, otherwise, return it to indicate no change
            if (value != GetPointCount())
                return Tuple.Create(true, GetPointCount());
            else
                return Tuple.Create(false, value);
        }

        /// <summary>
        /// The color is an ARGB value packed into a uint, the same form WriteToXml passes to
        /// Color.FromArgb.
        /// </summary>
        public uint GetLineColor()
        {
            return this.lineColor;
        }

        public void SetLineColor(uint value)
        {
            this.lineColor = value;
            this.host.NotifyChanged(this, ChangeKind.Graphics, true);
        }

        public EvlaRex.LineStyle LineStyle
        {
            get { return this.lineStyle; }
            set
            {
                this.lineStyle = value;
                this.host.NotifyChanged(this, ChangeKind.Graphics, true);
            }
        }

        public double GetLineWidth()
        {
            return this.lineWidth;
        }

        /// <summary>
        /// The cached decorator height is cleared because it depends on decoratorScale. With a
        /// decorator path, the scale is the width divided by the path's bounding width: a width of
        /// 0.5 over a bounding width of 2 gives 0.25. With no path, decoratorScale keeps its old
        /// value.
        /// </summary>
        public void SetLineWidth(double value)
        {
            this.lineWidth = value;
            this.decoratorHeight = -1;

            if (this.decorator != null && this.decorator.GetPath() != null)
            {
                this.decoratorScale = this.lineWidth / this.decorator.GetPath().GetBoundingWidth();
                this.decorator.SetLineWidth(this.decoratorScale);
            }

            this.host.NotifyChanged(this, ChangeKind.Graphics, true);
        }

        double ILineDisplay.LineWidth
        {
            get { return this.GetLineWidth(); }
            set { this.SetLineWidth(value); }
        }

        /// <summary>
        /// A height change clears both caches: the bounding box includes the height, and with no
        /// decorator path the decorator height equals the height.
        /// </summary>
        public double Height
        {
            get { return this.height; }
            set
            {
                this.height = value;
                this.decoratorHeight = -1;
                this.boundingBoxValid = false;
                this.host.NotifyChanged(this, ChangeKind.Graphics, true);
            }
        }

        /// <summary>
        /// The getter always reports true, and the setter ignores the value it is given.
        /// </summary>
        public bool TileTexture
        {
            get
            {
                return true;
            }
            set
            {
            }
        }


        public bool EditsLocked
        {
            get { return this.editsLocked; }
            set { this.editsLocked = value; }
        }

        // The height of the decorators. This is cached and reset to -1 whenever something affecting it changes.
        // Hence, we need to always use this accessor to get its correct value.
        private double GetDecoratorHeight()
        {
            // The value -1 marks the cache as empty. For example, a path whose largest Y is 4,
            // drawn at scale 0.25, gives 1. PointHandle.Position uses this value to lift the grips
            // to the top of the drawing.
            if (this.decoratorHeight == -1)
            {
                if (this.decorator.GetPath() == null)
                    this.decoratorHeight = this.Height;
                else
                    this.decoratorHeight = this.decorator.GetPath().GetMaxY() * this.decoratorScale;
            }

            return this.decoratorHeight;
        }


        /// <summary>
        /// This value is passed to the decorator when its path is set or read from XML; subclasses
        /// can override it.
        /// </summary>
        protected virtual bool IsCurved
        {
            get { return false; }
        }

        public PathDecorator Decorator
        {
            get { return this.decorator.GetPath(); }
            set { this.SetDecorator(value, false); }
        }


        // Return all the decorations for this object.
        public IEnumerable<Decorations.SurfacePathDecoration> RepeatPartSurfaceInfo
        {
            get
            {
                // Entries are read lazily from the decorator each time the sequence is enumerated.
                foreach (Decorations.SurfacePathDecoration r in this.decorator?.EnumerateEntries())
                {
                    yield return r;
                }
            }
        }

        // For XML backwards compatibility
        public double DecoratorWidth
        {
            get { return this.GetLineWidth(); }
            set { this.SetLineWidth(value); }
        }

        /// <summary>
        /// Registered in the constructor, so any property change on the decorator forces
        /// GetDecoratorHeight to recompute.
        /// </summary>
        private void OnDecoratorPropertyChanged(object sender, EventArgs e)
        {
            decoratorHeight = -1;
        }

        private void SetDecorator(PathDecorator path, bool loading)
        {
            // Nothing happens unless the decorator reports that SetPath took effect.
            // OnLastPointChanged is handed over as the callback the decorator uses for point-count
            // changes.
            if (decorator.SetPath(path, this, this.GetPoints(), host, IsCurved, new Func<int, Tuple<bool, int>>(this.OnLastPointChanged)))
            {
                if (path != null)
                {
                    // This assigns the field directly instead of calling SetLineWidth, so
                    // decoratorScale is not recomputed here.
                    lineWidth = path.GetBoundingWidth();
                    decoratorHeight = -1d;
                    this.RaiseChanged();
                }
                decoratorHeight = -1d;
                // During loading, the material entries and the host notification are left alone.
                // Otherwise every material is nulled, so the next draw clears those surfaces
                // before the entries are dropped.
                if (!loading)
                {
                    this.ClearDecorationMaterials();
                    host.NotifyChanged(this, ChangeKind.Graphics, true);
                }
            }
        }

        public void AddChangeHandler(Action handler)
        {
            // This loop adds a handler without a lock. The combined delegate is stored only if the
            // field still holds the snapshot taken at the start; if another thread changed the
            // field first, the loop retries with the new value.
            Action current = this.changeHandlers;
            Action previous;
            do
            {
                previous = current;
                Action value = (Action)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<Action>(ref this.changeHandlers, value, previous);
            }
            while ((object)current != previous);
        }

        public void RemoveChangeHandler(Action handler)
        {
            // This uses the same compare-and-retry loop as AddChangeHandler, but with
            // Delegate.Remove. Removing a handler that is not in the list leaves the list
            // unchanged.
            Action current = this.changeHandlers;
            Action previous;
            do
            {
                previous = current;
                Action value = (Action)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange<Action>(ref this.changeHandlers, value, previous);
            }
            while ((object)current != previous);
        }

        private void RaiseChanged()
        {
            if (this.changeHandlers != null)
            {
                // Invokes every handler combined by AddChangeHandler, in the order they were
                // added.
                this.changeHandlers();
            }
        }

        public void Delete(ChangeTracker layer)
        {
            // The layer is told about the deletion first, while the decorator is still alive, and
            // the decorator is disposed afterwards.
            layer.NotifyDeleted(this, DeleteKind.Removed);
            decorator.Dispose();
        }

        #endregion Public interface

        // Needed for editing
        public List<IRenderableItem> Handles
        {
            get
            {
                // We put up a handle at each fence post
                List<IRenderableItem> output = new List<IRenderableItem>();
                // Handle i moves point i; for three points this gives handles 0, 1 and 2, followed
                // by the extra handle -1.
                for (int i = 0; i < points.Count; ++i)
                {
                    output.Add(new PointHandle(this, i));
                }
                // We also need another for moving the whole polyline at once.
                output.Add(new PointHandle(this, -1));
                return output;
            }
        }

        public DorvetecTypes.AxisAlignedBox BoundingBox
        {
            get
            {
                // The box is rebuilt only after Height, Offset, Rotation or a handle drag has
                // marked it stale.
                if (!boundingBoxValid)
                {
                    boundingBox = new DorvetecTypes.AxisAlignedBox();
                    // start by containing all the points
                    foreach (DorvetecTypes.Vector3 p in points)
                    {
                        boundingBox.Merge(p);
                    }
                    // Now deal with the height
                    boundingBox.Merge(points[0] + new DorvetecTypes.Vector3(0, this.Height, 0));
                    // The box is widened in x and z by half the line width, but by at least 0.1: a
                    // width of 0.5 gives 0.25, and a width of 0.1 gives 0.1.
                    double r = Math.Max(0.1, lineWidth / 2.0);
                    // Create a small widening box to cover these
                    DorvetecTypes.Vector3 widener = new DorvetecTypes.Vector3(r, 0, r);
                    DorvetecTypes.Vector3 minRange = boundingBox.Minimum - widener;
                    DorvetecTypes.Vector3 maxRange = boundingBox.Maximum + widener;

                    boundingBox.SetExtents(minRange, maxRange);
                    boundingBoxValid = true;
                }
                return boundingBox;
            }
        }

        // Display needs this for picking up and putting down
        public void Offset(DorvetecTypes.Vector3 v, ModeKind d)
        {
            // Every point and the center move by the same vector, so the shape is unchanged; the
            // mode argument is not used.
            for (int i = 0; i < points.Count; ++i)
                points[i] += v;
            center += v;
            boundingBoxValid = false;
            this.host.NotifyChanged(this, ChangeKind.Graphics, true);
        }

        // The average of all the points.
        public DorvetecTypes.Vector3 Position
        {
            get
            {
                // This is the average of the points, which can differ from center, the midpoint of
                // the extents. For (0,0,0), (2,0,0) and (4,0,0) both give (2,0,0), but adding a
                // point at (4,0,0) moves the average to (2.5,0,0) and leaves the center at
                // (2,0,0). An empty list gives ZERO.
                DorvetecTypes.Vector3 ans = DorvetecTypes.Vector3.ZERO;
                foreach (DorvetecTypes.Vector3 p in points)
                {
                    ans += p;
                }
                if (1 <= points.Count)
                    ans /= points.Count;
                return ans;
            }
        }

        public double Rotation
        {
            get
            {
                // The angle measures the turn from the -Z direction to the direction from the
                // center to the first point; the axis returned next to it is discarded.
                DorvetecTypes.Vector3 target = (GetPoints()[0] - center).NormalisedCopy;
                DorvetecTypes.Quaternion q = DorvetecTypes.Vector3.NEGATIVE_UNIT_Z.GetRotationTo(target);
                DorvetecTypes.Radian angle = new DorvetecTypes.Radian();
                DorvetecTypes.Vector3 axis = new DorvetecTypes.Vector3();
                q.ToAngleAxis(out angle, out axis);
                return angle.ValueRadians;
            }
            set
            {
                // Only the difference between the wanted and the current angle is applied, turning
                // every point about the vertical axis through the center, and the bounding box is
                // marked stale.
                double cur = this.Rotation;
                // The turn is taken about the Y axis, so heights stay the same; going from a
                // current 0.5 rad to a requested 1.2 rad applies 0.7 rad.
                DorvetecTypes.Quaternion q = new DorvetecTypes.Quaternion(new DorvetecTypes.Radian(value - cur), DorvetecTypes.Vector3.UNIT_Y);
                for (int i = 0; i < GetPoints().Count; ++i)
                {
                    GetPoints()[i] = q * (GetPoints()[i] - center) + center;
                }
                boundingBoxValid = false;
                host.NotifyChanged(this, ChangeKind.Graphics, true);
            }
        }

        #region Implementing material

        /// <summary>
        /// Returns the stored list itself, not a copy.
        /// </summary>
        public List<Decorations.SurfacePathDecoration> GetMaterialAssignments()
        {
            return decorations;
        }

        public void SetMaterialAssignments(List<Decorations.SurfacePathDecoration> value)
        {
            decorations = value;
        }

        // Set the material for the given sub parts, returning the one it replaced.
        public ResultWrapper? SetMaterial(IList<IDisplayContainer> subparts, int slot, ResultWrapper material)
        {
            MaterialBase previous = null;
            // With subparts, the decorator resolves the material and returns the one it replaced.
            if (subparts != null)
            {
                previous = (MaterialBase)this.decorator.ResolveSegment(subparts, slot, material);
            }
            else
            {
                // Without subparts, any entry matching this slot is replaced, so each slot keeps
                // at most one entry here, and the replaced material becomes the return value.
                int index = this.decorations.FindIndex(x => x.Matches(subparts, slot));
                if (index != -1)
                {
                    previous = this.decorations[index].nestedDecoration;
                    this.decorations.RemoveAt(index);
                }
                // The new entry holds only the slot and the material, so its subparts are null.
                this.decorations.Add(new Decorations.SurfacePathDecoration { surfaceId = slot, nestedDecoration = (MaterialBase)material });
            }

            this.host.NotifyChanged(this, ChangeKind.Graphics, true);
            return (ResultWrapper)previous;
        }

        #endregion Implementing material


        #region Implement IDecoratable

        // Apply the material bindings to the display, then drop the entries that have no material.
        private void ApplyDecorationMaterials(ISubpartMaterialApplier applier, IDisplayNode node)
        {
            // If provided, need to apply each one.
            if (applier != null)
            {
                // Each entry's material is resolved against the node's parent group; an entry with
                // no material passes null for its surface.
                foreach (Decorations.SurfacePathDecoration bc in this.decorations)
                {
                    applier.ApplyMaterial(null, bc.surfaceId, (bc.nestedDecoration != null) ? bc.nestedDecoration.GetMaterial(node.ParentGroup) : null);
                }

                // Remove the list elements without a material.
                this.decorations.RemoveAll(info => info.nestedDecoration == null);
            }
        }

        // Null out the materials of all the decorations.
        private void ClearDecorationMaterials()
        {
            for (int i = 0; i < this.decorations.Count; ++i)
            {
                // Each entry is rebuilt with the same subparts and surface id but no material, so
                // the next draw can still reach those surfaces.
                this.decorations[i] = new Decorations.SurfacePathDecoration { subparts = this.decorations[i].subparts, surfaceId = this.decorations[i].surfaceId, nestedDecoration = null };
            }
        }


        #endregion Implement IDecoratable


        #region implement DependencyManager

        // Notify dependent object of symbol instances.
        public void ForEachReferencedSymbol(Action<Experimentation.Symbol> y)
        {
            // When no decorator path is set, nothing is reported.
            PathDecorator path = this.decorator.GetPath();
            if (path != null)
            {
                path.ForEachSymbol(y);
            }
        }

        // Notify dependent object of decorator definitions.
        public void ForEachReferencedPathDecorator(Action<PathDecorator> y)
        {
            // The callback runs at most once, and only when a path is set.
            PathDecorator pd = this.decorator.GetPath();
            if (pd != null)
            {
                y(pd);
            }
        }

        #endregion implement DependencyManager


        #region IXmlElementProvider Members


        /// <summary>
        /// The same name is used as the element WriteToXml opens and the element ReadFromXml
        /// expects.
        /// </summary>
        protected abstract string XmlElementName { get; }

        // Write the object to XML

        public void WriteToXml(XmlWriter writer, SymbolExportWriter context)
        {
            // All attributes are written before the Points child element, because XmlWriter
            // accepts attributes only before an element's content starts.
            writer.WriteStartElement(this.XmlElementName);

            // Write the location
            XmlFormatter.WriteAttribute(writer, "Center", PointFormatter.Format(center));

            // Color
            if (GetLineColor() != DefaultLineColor)
                XmlFormatter.WriteColorAttribute(writer, "LineColor", Color.FromArgb((int)GetLineColor()));

            // Width
            XmlFormatter.WriteDoubleAttribute(writer, "LineWidth", GetLineWidth(), 0.0);

            // Style
            if (LineStyle != EvlaRex.LineStyle.Solid
                && GetLineWidth() > 0)
                XmlFormatter.WriteAttribute(writer, "LineStyle", LineStyle.ToString());

            // Height...
            XmlFormatter.WriteDoubleAttribute(writer, "YHeight", this.Height, 0.0);

            // Lock
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "Locked", this.EditsLocked);

            // Layer
            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Layer", host.GetLayerName(this));

            // External visibility
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExternallyVisible", this.UseInExternalView);

            // Points
            writer.WriteStartElement("Points");
            // Each point becomes its own Point element carrying a Location attribute, in list
            // order, so ReadFromXml rebuilds the same order.
            foreach (DorvetecTypes.Vector3 point in points)
            {
                writer.WriteStartElement("Point");
                XmlFormatter.WriteAttribute(writer, "Location", PointFormatter.Format(point));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Decorator, if there is one
            if (decorator != null)
                decorator.WriteXml(writer, context);

            // Repeat parts, if there are any
            if (decorations != null && decorations.Count > 0)
            {
                writer.WriteStartElement("Decorations");
                foreach (Decorations.SurfacePathDecoration r in decorations)
                {
                    r.WriteXml(writer, context, host);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        // Read the object from XML

        public void ReadFromXml(XmlReader reader, XmlReadContext context)
        {
            // The width is kept in a local and applied only at the end, because SetLineWidth needs
            // the decorator path, which exists only after PathDecoratorUsage has been read; the
            // decorator branch also overwrites lineWidth.
            double lineWidthValue = 0;
            XmlFormatter.ReadSimpleElement(reader, this.XmlElementName,
                xr =>
                {
                    // Other
                    string centerString = xr.GetAttribute("Center");
                    // The center comes from this attribute and is not recomputed from the loaded
                    // points; if the attribute is absent, the constructor's center stays.
                    if (!string.IsNullOrEmpty(centerString))
                    {
                        DorvetecTypes.Vector3 c = PointFormatter.Parse(centerString);

                        this.center = c;
                    }
                    // These helpers are called with a callback that runs for each attribute that
                    // is present; absent attributes leave the current values unchanged.
                    XmlFormatter.ReadBoolAttribute(xr, "LineColor", (Color c) => lineColor = (uint)c.ToArgb());
                    XmlFormatter.ReadBoolAttribute(xr, "LineWidth", (double d) => lineWidthValue = d);
                    XmlFormatter.ReadBoolAttribute<EvlaRex.LineStyle>(xr, "LineStyle", (EvlaRex.LineStyle s) => LineStyle = s);
                    XmlFormatter.ReadBoolAttribute(xr, "YHeight", (double d) => Height = d);

                    XmlFormatter.ReadBoolAttribute(xr, "Locked", (bool d) => EditsLocked = d);

                    XmlFormatter.ReadBoolAttribute(xr, "Layer", (string s) => this.host.SetLayer(this, s));


                    // The flag is reset to false before the attribute is read, because WriteToXml
                    // writes ExternallyVisible only when it is true, so a missing attribute means
                    // false.
                    this.useInExternalView = false;
                    XmlFormatter.ReadBoolAttribute(xr, "ExternallyVisible", (bool d) => useInExternalView = d);
                },
                xr =>
                {
                    // Points                                                 
                    if (XmlFormatter.ReadElementWithoutEmptyBody(xr, "Points", null, xr1 =>
                    {
                        // Opening Points clears the list, so the constructor's points are replaced
                        // by the stored ones, in place in the same collection.
                        this.points.Clear();
                        return null;
                    },
                    xr1 => XmlFormatter.ReadSimpleElement(xr1, "Point", xr2 =>
                    {
                        DorvetecTypes.Vector3 point = PointFormatter.Parse(xr2.GetAttribute("Location"));
                        this.points.Add(point.ToRationalVector());
                    }, null),
                    null))

                        return true;

                    // Decorator object...
                    if (reader.Name == "PathDecoratorUsage")
                    {
                        // While loading, the point-count callback always reports a change and
                        // passes the value through unchanged.
                        decorator.ReadXml(reader, context, this, this.GetPoints(), this.host, this.IsCurved, x => new Tuple<bool, int>(true, x));
                        if (this.decorator.GetPath() != null)
                            this.lineWidth = this.decorator.GetPath().GetBoundingWidth();
                        this.decoratorHeight = -1;
                        return true;
                    }

                    // Repeat parts, if there are any
                    if (XmlFormatter.ReadSimpleElement(xr, "Decorations", null, xr1 =>
                    {
                        // The stored entries are added to any entries already in the list.
                        return Decorations.SurfacePathDecoration.ReadXml(xr1, context, () => this.host, r => this.decorations.Add(r));
                    }))
                        return true;

                    // False is returned for any other child element, which this reader does not
                    // handle.
                    return false;
                });
            // Need to set last in case changes blow away the properties...
            this.boundingBoxValid = false;
            this.SetLineWidth(lineWidthValue);
        }

        #endregion


        #region Layer handling

        /// <summary>
        /// The display object argument is not used; only the decorator is invalidated.
        /// RestoreAdditionalDisplays rebuilds it again.
        /// </summary>
        public void DestroyAdditionalDisplays(IVisualTransform displayObject)
        {
            if (decorator != null)
                decorator.Invalidate();
        }

        public void RestoreAdditionalDisplays()
        {
            if (decorator != null)
                decorator.Rebuild();
        }

        #endregion Layer handling

        #region IRoute related interface
        // This enables parent objects like symbols and such to use these polylines as paths

        public IEnumerable<Segment> Segments
        {
            get
            {
                // Consecutive points are joined, so n points give n-1 segments and fewer than two
                // give none; four points give 0-1, 1-2 and 2-3.
                for (int i = 0; i < points.Count - 1; ++i)
                {
                    yield return new Segment(points[i], points[i + 1]);
                }
            }
        }

        public bool Closed
        {
            // This base class always reports an open path, so no segment joins the last point back
            // to the first.
            get { return false; }
        }


        public int InsertPoint(int location, DorvetecTypes.Vector3 newPoint)
        {
            // The result is set inside the delegate, so it stays 0 unless the host runs the
            // delegate before NotifyChanged returns.
            int what = 0;
            this.host.NotifyChanged(this, delegate (IDisplayContainer o)
            {
                // The new point goes after the given index. A negative index puts it first. For
                // four points, location 1 inserts at index 2, and location 3 or more appends at
                // index 4.
                if (location < 0)
                {
                    this.points.Insert(0, newPoint);
                    what = 0;
                }
                else if (location >= this.points.Count - 1)
                {
                    this.points.Add(newPoint);
                    what = this.points.Count - 1;
                }
                else
                {
                    this.points.Insert(location + 1, newPoint);
                    what = location + 1;
                }
            });
            this.host.NotifyChanged(this, ChangeKind.Graphics, true);

            return what;
        }

        public bool CanRemovePoint(int removalIndex)
        {
            // At least three points are needed, so at least two remain after a removal, and
            // negative indexes, including the -1 of the center handle, are refused. Indexes past
            // the end are not checked here.
            if (this.points.Count <= 2 || removalIndex < 0)
                return false;
            else
                return true;
        }

        public IndexedPoint RemovePoint(int removalIndex)
        {
            if (this.points.Count <= 2 || removalIndex < 0)
                return IndexedPoint.Missing;

            DorvetecTypes.Vector3 oldPoint = this.points[removalIndex];
            // The point before the removed one becomes active, so removing index 0 gives -1.
            int newActiveIndex = removalIndex - 1;

            // The removal runs inside the host's change delegate, and a separate graphics
            // notification follows.
            this.host.NotifyChanged(this, delegate (IDisplayContainer o) { this.points.RemoveAt(removalIndex); });
            this.host.NotifyChanged(this, ChangeKind.Graphics, true);
            return new IndexedPoint(newActiveIndex, oldPoint);
        }

        public int GetRemovalIndexForHandle(IRenderableItem handle)
        {
            // A point grip gives its point index; the center grip and any other kind of handle
            // give -1, which CanRemovePoint refuses.
            PointHandle pointHandle = handle as PointHandle;
            if (pointHandle != null)
                return pointHandle.GetPointIndex();
            return -1;
        }

        #endregion IRoute related interface


        #region Edit support

        // If the user is clicking editor, we need a Handle for them to interact
        // with; so create our own.
        private class PointHandle : IRenderableItem, IRestorable, IPositionable, IEquatable<IRenderableItem>, IDeletable2
        {
            /// <summary>
            /// An index of -1 makes this the grip for the whole line at the owner's center; any
            /// other index refers to that point.
            /// </summary>
            public PointHandle(PolylineDisplay owner, int index)
            {
                this.owner = owner;
                this.index = index;
            }

            private int index;
            private PolylineDisplay owner;

            // The index of the fence post we belong to; -1 for the group center.
            internal int GetPointIndex() => this.index;

            public DorvetecTypes.Vector3 Position
            {
                get
                {
                    // Every grip is lifted by the decorator height, so grips sit on top of the
                    // decoration, or on top of the line's height when there is no decorator path.
                    DorvetecTypes.Vector3 vector3_1 = new DorvetecTypes.Vector3(0.0, this.owner.GetDecoratorHeight(), 0.0);
                    return this.index != -1 ? this.owner.GetPoints()[this.index] + vector3_1 : this.owner.center + vector3_1;
                }
            }

            public IDisplayContainer Parent => this.owner;

            public void Offset(DorvetecTypes.Vector3 v, ModeKind rotateScale)
            {
                // Dragging the center grip moves only the center point; the polyline's points stay
                // where they are.
                if (this.index == -1)
                {
                    // Picked up the group center
                    this.owner.center += v;
                }
                else
                {
                    // Picked up a specific point, which is floating up in the air.
                    // If it is rotate config, rotate all the points
                    // Otherwise, just move it
                    if (rotateScale == ModeKind.Visible)
                    {
                        // In Visible mode, the whole line turns about the center by the rotation
                        // that takes the grip's old direction from the center to its new one. A
                        // grip at center+(1,0,0) dragged by (0,0,1) turns every point by 45
                        // degrees.
                        DorvetecTypes.Vector3 positionOffCenter = this.owner.points[this.index] - this.owner.center;
                        DorvetecTypes.Vector3 currentOffCenterDir = positionOffCenter.NormalisedCopy;
                        DorvetecTypes.Vector3 newOffCenterDir = (positionOffCenter + v).NormalisedCopy;

                        // Define the rotation    
                        DorvetecTypes.Quaternion q = currentOffCenterDir.GetRotationTo(newOffCenterDir);

                        // Rotate all the points
                        for (int i = 0; i < this.owner.points.Count; ++i)
                        {
                            this.owner.points[i] = q * (this.owner.points[i] - this.owner.center) + this.owner.center;
                        }
                    }
                    else if (rotateScale == ModeKind.Hidden)
                        this.owner.points[this.index] += v;
                }
                // Make the boundary box dirty and repaint
                this.owner.boundingBoxValid = false;
                this.owner.host.NotifyChanged(this.owner, ChangeKind.Graphics, true);
            }

            public bool EditsLocked
            {
                // The grip follows the owner's lock; assigning to it has no effect.
                get { return this.owner.EditsLocked; }
                set { }
            }

            public bool Equals(IRenderableItem rhs)
            {
                // Check for null values and compare run-time types.
                if (rhs == null || !(rhs is PointHandle))
                    return false;

                var p = rhs as PointHandle;
                // Two grips are equal when they belong to the same owner object and have the same
                // index.
                return p.owner == this.owner && p.index == this.index;
            }

            public override bool Equals(object rhs)
            {
                return Equals(rhs as IRenderableItem);
            }

            public override int GetHashCode()
            {
                // The hash combines the same two values that Equals compares, so grips that are
                // equal also hash the same.
                return this.index.GetHashCode() ^ this.owner.GetHashCode();
            }

            public object GetRestoreData()
            {
                // A grip has no state of its own, so nothing is saved and RestoreTo does nothing.
                return null;
            }

            public void RestoreTo(object relevant)
            {
                return;
            }
        }

        #endregion Edit support


        #region Displays

        // In the air, the line of fence posts: a dynamic display
        protected abstract class PolylineDisplayBase : DisplayInstance
        {
            /// <summary>
            /// The drawn line plus an optional decorator display built from the owner's decorator.
            /// The constructor builds both, then draws once with unit scale and no group.
            /// </summary>
            public PolylineDisplayBase(PolylineDisplay owner, IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset)
            {
                this.owner = owner;
                // The decorator display is cleared before Offset is assigned, because the Offset
                // setter forwards to it.
                this.decoratorDisplay = null;
                this.alignment = alignment;
                this.Offset = offset;
                // CreateGraphic is supplied by the subclass; the graphic's endpoint is linked to
                // the owner.
                this.graphic = this.CreateGraphic(node);
                ((IVisualTransform)this.graphic).SetEndpoint((IPositionable)this.owner);
                // The current path is recorded so that UpdateGraphics can tell when the decorator
                // has been swapped.
                this.currentDecorator = this.owner.decorator.GetPath();
                this.decoratorDisplay = this.owner.decorator.GetPointAt(node, tracker, alignment, offset);
                if (this.decoratorDisplay != null)
                {
                    foreach (IVisualTransform r in this.decoratorDisplay.TopLevelDisplays)
                    {
                        r.SetEndpoint(this.owner);
                    }
                }
                // This first draw passes a null group, run space and context stack.
                UpdateGraphics(UpdateReason.Immediate, node, tracker, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
            }

            public void UpdateGraphics(UpdateReason cause, IDisplayNode node, ChangeTracker sourceLayer, DorvetecTypes.Vector3 globalScale, DisplayGroup group, ObjectRunSpace runSpace, ContextStack contextStack)
            {
                VersionedCollection<DorvetecTypes.Vector3> points = this.owner.GetPoints();
                ((IDrawable)this.graphic).SetPoints(points);
                this.graphic.DrawPolyline(owner.GetLineWidth(), owner.LineStyle, owner.GetLineColor(), this.owner.decorator.GetLayers(), this.owner.decoratorScale, VisualKind.Kind0, owner.Height, 0, true);
                // Materials are applied after the line is drawn, so they reach the graphic in its
                // new state.
                this.owner.ApplyDecorationMaterials(this.graphic as ISubpartMaterialApplier, node);

                // The path is compared by reference: a different decorator object means the old
                // display is destroyed and a new one is built, while the same object just has its
                // existing display updated.
                if (!object.ReferenceEquals(currentDecorator, this.owner.decorator.GetPath()))
                {
                    currentDecorator = this.owner.decorator.GetPath();
                    if (this.decoratorDisplay != null)
                        this.decoratorDisplay.DestroyGraphics(group);
                    this.decoratorDisplay = this.owner.decorator.GetPointAt(node, sourceLayer, this.alignment, this.Offset);
                    if (this.decoratorDisplay != null)
                    {
                        foreach (IVisualTransform x in this.decoratorDisplay.TopLevelDisplays)
                        {
                            x.SetEndpoint(this.owner);
                        }
                    }
                }
                else if (decoratorDisplay != null)
                {
                    this.decoratorDisplay.UpdateGraphics(cause, node, sourceLayer, globalScale, group, runSpace, contextStack);
                }
            }

            public void DestroyGraphics(DisplayGroup group)
            {
                if (this.graphic != null)
                {
                    // With a group, the graphic is removed from it; with no group, LinkEndpoint is
                    // called on the graphic instead. In both cases the reference is then dropped.
                    if (group != null)
                        group.RemoveChild(this.graphic);
                    else
                        ((IVisualTransform)this.graphic).LinkEndpoint();
                    this.graphic = null;
                }
                if (this.decoratorDisplay != null)
                {
                    this.decoratorDisplay.DestroyGraphics(group);
                    this.decoratorDisplay = null;
                }
            }

            public IEnumerable<IVisualTransform> TopLevelDisplays
            {
                // The line graphic always comes first, followed by any top-level displays of the
                // decorator.
                get { return Enumerable.Repeat((IVisualTransform)graphic, 1).Concat(decoratorDisplay != null ? decoratorDisplay.TopLevelDisplays : Enumerable.Empty<IVisualTransform>()); }
            }

            public DorvetecTypes.Vector3 Offset
            {
                get
                {
                    return this.offset;
                }
                set
                {
                    // The offset is forwarded so that the decorator display stays aligned with the
                    // line.
                    this.offset = value;
                    if (decoratorDisplay != null)
                        decoratorDisplay.Offset = value;
                }
            }

            public IEnumerable<DisplayInstance> ChildDisplays
            {
                get
                {
                    // When there is no decorator display, this returns null, not an empty
                    // sequence.
                    if (this.decoratorDisplay == null)
                        return null;
                    else
                        return this.decoratorDisplay.ChildDisplays;
                }
            }

            public IDisplayContainer Source => this.owner;

            public IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials
            {
                get
                {
                    // Decorations without a material are skipped; ApplyDecorationMaterials removes
                    // them only after a draw has run.
                    return this.owner.decorations.Select(bh => bh.nestedDecoration?.GetMaterial(null))
                        .Where(m => m != null)
                        .Concat(this.decoratorDisplay != null ? this.decoratorDisplay.AppliedMaterials : Enumerable.Empty<DorvetecTypes.IMaterial>());
                }
            }

            /// <summary>
            /// Each subclass supplies the renderer that draws its kind of line.
            /// </summary>
            protected abstract IShapeRenderer CreateGraphic(IDisplayNode node);

            // Our copy of the dynamic display
            private IShapeRenderer graphic;

            // The material provider
            private PolylineDisplay owner;
            // The decorator the decoration display was built for
            private PathDecorator currentDecorator;
            // Provide access to some context.
            private VisualAlignment alignment;
            // Where we live, in terms of the builder window
            private DorvetecTypes.Vector3 offset;

            // and our surface related display, if any
            private DisplayInstance decoratorDisplay;
        }

        #endregion Displays

        #region Member variables

        /// <summary>
        /// The reference never changes, so ReadFromXml clears and refills this same collection, and
        /// callers holding the result of GetPoints keep seeing the current points.
        /// </summary>
        private readonly VersionedCollection<DorvetecTypes.Vector3> points;
        /// <summary>
        /// Every edit that changes what is drawn is reported through this tracker, which also
        /// stores the layer name.
        /// </summary>
        internal readonly ChangeTracker host;

        /// <summary>
        /// Changed only through the compare-and-retry loops in AddChangeHandler and
        /// RemoveChangeHandler.
        /// </summary>
        private Action changeHandlers; // The changed action
        private bool editsLocked; // Lock
        /// <summary>
        /// Starts false, so the first read of BoundingBox builds the box.
        /// </summary>
        private bool boundingBoxValid; // Used to blow away the bounding box when it has changed
        private DorvetecTypes.AxisAlignedBox boundingBox; // The bounding box
        /// <summary>
        /// Starts at zero; set by SetLineWidth and by the decorator path's bounding width.
        /// </summary>
        private double lineWidth; // decorator width
        private double height = DefaultHeight; // Height
        /// <summary>
        /// Stays at 1 until SetLineWidth runs while a decorator path is set.
        /// </summary>
        private double decoratorScale = 1d; // Handle for rescaling the decorator
        private uint lineColor = DefaultLineColor;
        private EvlaRex.LineStyle lineStyle = PolylineDisplay.DefaultLineStyle;
        /// <summary>
        /// The value -1 means not yet computed; see GetDecoratorHeight.
        /// </summary>
        private double decoratorHeight = -1;

        /// <summary>
        /// Set in the constructor from the point extents, then moved by Offset and by the center
        /// grip; it is not recomputed when single points are edited.
        /// </summary>
        internal DorvetecTypes.Vector3 center = DorvetecTypes.Vector3.ZERO; // Location of the polyline center

        /// <summary>
        /// Delete and ReleaseDecorators dispose it, and ReleaseDecorators also sets the field to
        /// null.
        /// </summary>
        private Decorations.PathDecorator decorator = new Decorations.PathDecorator();
        /// <summary>
        /// One entry per surface slot with its material; ClearDecorationMaterials nulls the
        /// materials, and ApplyDecorationMaterials later removes those entries.
        /// </summary>
        private List<Decorations.SurfacePathDecoration> decorations = new List<Decorations.SurfacePathDecoration>();

        // Default is external
        private bool useInExternalView = true;

        /// <summary>
        /// Each subclass builds its own display, usually from a PolylineDisplayBase subclass.
        /// </summary>
        public abstract DisplayInstance CreateDisplayInstance(IDisplayNode node, ChangeTracker tracker, VisualAlignment alignment, DorvetecTypes.Vector3 offset);

        #endregion Member variables

        #region Implement External View - boilerplate
        /// <summary>
        /// Always true for this type.
        /// </summary>
        public bool CanEdit
        {
            get { return true; }
        }

        public bool UseInExternalView
        {
            get
            {
                return useInExternalView;
            }
            set
            {
                this.useInExternalView = value;
                // This change is reported as an external-visibility change, not as a graphics
                // change.
                this.host.NotifyChanged(this, ChangeKind.ExternalVisibility, true);
            }
        }



        #endregion Implement External View

        #region Implement IDisposable
        public void Dispose()
        {
            // The decorator is released, and finalization is suppressed because the cleanup has
            // already run.
            this.ReleaseDecorators(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work, and overriding classes can release their own
        /// parts as well.
        /// </summary>
        protected virtual void ReleaseDecorators(bool disposing)
        {
            if (disposing)
            {
                // Destroy the decorators
                if (this.decorator != null)
                {
                    this.decorator.Dispose();
                    this.decorator = null;
                }
            }
        }
        #endregion Implement IDisposable
    }
}
