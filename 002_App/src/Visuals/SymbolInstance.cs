/*
 * Places one symbol in a scene with a center, a rotation about the Y axis and a scale per axis,
 * and keeps per-surface material overrides that are applied when its display is built. The
 * instance holds the symbol, a cached bounding box and thumbnail, a list of surface decorations
 * keyed by subpart path and surface index, and a flow material that follows a default unless it is
 * set explicitly. A nested display group reads the instance through a handler interface, builds
 * child displays for the symbol's objects, and asks the handler to apply materials at the end of
 * every update. Material state can be captured as an XML fragment behind a scoped handle and read
 * back, reusing the same decoration writing and reading that persistence uses.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using App.Geometry;
using App.Tools;
using Behaviors;
using Bindings;
using Constraints;
using Decorations;
using Experimentation;
using Expressions;
using PropertyGrid2;
using DorvetecTypes;
using Storage;
using Textures;
using Xml;
using PathDecorator = App.Tools.PathDecorator;

namespace Visuals
{
    internal class SymbolInstance : IDisplayContainer, IPositionable, IRectangleShape, IBounded, IPathDecoratorSource, IDeletable2, IDeletable, IRotatable, ExternalViewItem, IOwnedByBag, IChartDisplayOwner
    {
        /// <summary>
        /// World position of the instance. Every setter that moves it also clears the bounding box
        /// cache, because the cached box is built from handle positions.
        /// </summary>
        Vector3 center;
        /// <summary>
        /// Tracker that receives change notifications. It also supplies the layer name when writing
        /// and takes the layer assignment when reading.
        /// </summary>
        readonly ChangeTracker context;
        readonly ServiceContainer services;
        double rotation;
        IDisplayContainer interactionOwner;
        /// <summary>
        /// Created on the first call to GetFragmentHandle, holding the snapshot taken at that
        /// moment. Later calls reuse it and only open new scopes on it.
        /// </summary>
        ScopedValue<CachedFragment> fragmentScope;
        Symbol symbol;
        /// <summary>
        /// Read only when the rectangle handles are first created, where it selects the anchor
        /// mode. Changing it afterwards does not alter handles that already exist.
        /// </summary>
        bool animatedFlag;
        RectangleHandles handles;
        /// <summary>
        /// When false, the next BoundingBox read rebuilds boundingBoxCache. Position, rotation,
        /// scale and symbol changes reset it.
        /// </summary>
        bool isBoundingBoxCached;
        AxisAlignedBox boundingBoxCache;
        /// <summary>
        /// Thumbnail produced by RenderImage. It is dropped when the symbol is reassigned or a
        /// surface material changes, so the next render reflects the change.
        /// </summary>
        System.Drawing.Image cachedImage;
        /// <summary>
        /// Current flow material. While isExplicitFlow is false it follows defaultFlowMaterial, or
        /// the material most recently recorded by SetMaterial.
        /// </summary>
        MaterialBase flowDecoration;
        bool isExplicitFlow;
        MaterialBase defaultFlowMaterial;
        bool editsLocked;
        public const string SymbolInstanceElement = "SymbolInstance";
        const string SymbolLookRefElement = "SymbolLookRef";
        const string DecorationsElement = "Decorations";
        const string FlowDecorationElement = "FlowDecoration";
        const string IsExplicitAttribute = "IsExplicit";
        const string DefaultFlowDecorationElement = "DefaultFlowDecoration";
        SymbolLook symbolLook;
        /// <summary>
        /// Entries whose material is null, queued by SetSymbolLook for surfaces the previous look
        /// colored. The next ApplyMaterials applies them once and then discards the list.
        /// </summary>
        List<SurfacePathDecoration> pendingDecorationResets;
        /// <summary>
        /// Scale factors start at 1, so a new instance takes the symbol's own size until a size or
        /// scale setter runs.
        /// </summary>
        double scaleX = 1;
        double scaleZ = 1;
        double scaleY = 1;
        /// <summary>
        /// Per-instance material overrides, each identified by a subpart path and a surface index.
        /// Reading from XML, restoring a snapshot or SetSurfaceMaterials replaces the whole list
        /// rather than merging into it.
        /// </summary>
        List<SurfacePathDecoration> rliSurfaceMaterials = new List<SurfacePathDecoration>();
        /// <summary>
        /// Decorations taken from geometry pieces that ask for per-material specialization. The
        /// list is rebuilt each time a symbol is assigned.
        /// </summary>
        readonly List<SurfacePathDecoration> specializedDecorations = new List<SurfacePathDecoration>();
        /// <summary>
        /// True for newly built instances. ReadSymbolInstance sets it to false before looking for
        /// the attribute, because the writer omits the attribute when the value is false.
        /// </summary>
        bool useInExternalView = true;

        /// <summary>
        /// A null symbol is accepted and leaves the instance with no symbol. Otherwise the symbol
        /// is assigned without a change notification, so constructing or cloning an instance is not
        /// reported as an edit.
        /// </summary>
        public SymbolInstance(Vector3 position, Symbol sym, ChangeTracker tracker, ServiceContainer serviceContainer)
        {
            center = position;
            context = tracker;
            services = serviceContainer;

            if (sym != null)
            {
                SetSymbolWithRefresh(sym, false);
            }
        }

#region IGraphicObject Members

        public IDisplayContainer InteractionOwner
        {
            get { return interactionOwner; }
            set { interactionOwner = value; }
        }

        /// <summary>
        /// Public assignment: notifies the tracker and discards all existing surface overrides.
        /// </summary>
        public void SetSymbol(Symbol value)
        {
            SetSymbolWithRefresh(value, true);
        }

        public void SetSymbolWithRefresh(Symbol value, bool notify)
        {
            AssignSymbol(value, notify, true);
        }

        /// <summary>
        /// Shared by every symbol assignment. clearMaterials is false for ResetSymbol,
        /// RemoveSymbolSurfaceMaterials and XML reading, which keep the existing overrides. The
        /// model's default flow material goes through the property setter, so a flow material that
        /// is not explicit follows the new symbol's default.
        /// </summary>
        void AssignSymbol(Symbol value, bool notify, bool clearMaterials)
        {
            symbol = value;
            if (symbol != null && symbol.GetModel() != null) DefaultFlowMaterial = symbol.GetModel().DefaultFlowMaterial;

            if (clearMaterials)
            {
                rliSurfaceMaterials.Clear();
            }

            // The box height and the thumbnail depend on the symbol, so both caches are
            // invalidated here.
            isBoundingBoxCached = false;
            /// clear cached bitmap image
            cachedImage = null;

            // Specialized decorations are replaced. Assigning another symbol drops the entries
            // collected for the previous one.
            specializedDecorations.Clear();
            if (symbol?.GetModel() != null)
            {
                CollectSpecializedDecorations(symbol, specializedDecorations);
            }

            if (notify)
            {
                // The notification is made after all state is updated, so listeners see the new
                // symbol together with its decorations.
                context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        /// <summary>
        /// Walks every geometry display in the symbol's model and adds one decoration for each
        /// piece whose materials request specialization. The index counts every piece, not only the
        /// matching ones, so surfaceId equals the piece's position. For example, pieces [A, B, C]
        /// with only B and C specializing give surfaceIds 1 and 2, each with a path holding just
        /// that display item.
        /// </summary>
        internal static void CollectSpecializedDecorations(Symbol source, List<SurfacePathDecoration> decorations)
        {
            // A symbol without a model adds nothing, which leaves the caller's list unchanged.
            if (source?.GetModel() == null) return;
            foreach (IDisplayContainer item in source.GetModel().Items())
            {
                var display = item as GeometryDisplay;
                if (display != null && display.GetModel().Pieces != null)
                {
                    int index = 0;
                    foreach (GeometryPieceSource piece in display.GetModel().Pieces)
                    {
                        // A piece with no materials counts as not specialized.
                        if (piece.Materials?.SpecializePerMaterialProvider ?? false)
                        {
                            decorations.Add(new SurfacePathDecoration
                            {
                                nestedDecoration = piece.Materials,
                                subparts = new List<IDisplayContainer> { item },
                                surfaceId = index
                            });
                        }
                        index++;
                    }
                }
            }
        }

        internal void ResetSymbol(Symbol value)
        {
            AssignSymbol(value, false, false);
        }

        /// <summary>
        /// Serializes the current overrides and flow materials into a string so they can be
        /// compared or restored later. The distinct materials in use are registered with the export
        /// writer so it writes them after the decorations and they can be resolved by reference
        /// when the fragment is read. A null override list yields a fragment whose Xml is null,
        /// which RestoreSnapshot ignores.
        /// </summary>
        CachedFragment CreateSnapshot()
        {
            if (rliSurfaceMaterials == null)
            {
                return new CachedFragment
                {
                    Xml = null,
                    Materials = null,
                    Count = 0
                };
            }

            MaterialBase[] materials = rliSurfaceMaterials
                        .Where(i => i.nestedDecoration != null)
                        .Select(i => i.nestedDecoration)
                        .Distinct()
                        .ToArray();

            StringBuilder text = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(text, XmlSettings.WriterSettings))
            {
                SymbolExportWriter export = new SymbolExportWriter();

                export.Materials.AddRange(materials);

                // The Fragment wrapper gives RestoreSnapshot a single root element to read the
                // decorations and materials from.
                writer.WriteStartElement("Fragment");

                WriteDecorations(writer, export);
                export.WriteXml(writer);

                writer.WriteEndElement();
            }

            return new CachedFragment
            {
                Xml = text.ToString(),
                Materials = materials,
                Count = rliSurfaceMaterials.Count
            };
        }

        void RestoreSnapshot(CachedFragment snapshot)
        {
            // Nothing is read back from a fragment without XML.
            if (snapshot.Xml == null) return;
            // An equal count with identical serialized content is treated as "unchanged", and the
            // restore is skipped. Any other change is rolled back by the snapshot.
            if (rliSurfaceMaterials != null && snapshot.Count == rliSurfaceMaterials.Count && snapshot.Xml == CreateSnapshot().Xml) return;

            using (StringReader text = new StringReader(snapshot.Xml))
            using (XmlReader reader = XmlReader.Create(text, XmlSettings.ReaderSettings))
            {
                reader.MoveToContent();
                // Materials from the snapshot are registered before reading, so decoration
                // references in the XML resolve to those same material objects.
                XmlReadContext readContext = new XmlReadContext(services);

                if (snapshot.Materials != null)
                {
                    readContext.RegisterMaterials(snapshot.Materials);
                }

                // Inside the fragment, a Decorations element replaces the whole override list. Any
                // other child element is passed to the read context as a material.
                XmlFormatter.ReadSimpleElement(reader, "Fragment", null, body =>
                {
                    List<SurfacePathDecoration> decorations = ReadDecorations(body, readContext);
                    if (decorations != null)
                    {
                        rliSurfaceMaterials = decorations;
                        return true;
                    }
                    return readContext.TryReadMaterial(reader);
                });
            }
        }

        /// <summary>
        /// Each call opens a new scope on the single scoped value created here. ApplySnapshot is
        /// the callback the scoped value is given for putting a snapshot back.
        /// </summary>
        public IDisposable GetFragmentHandle()
        {
            if (fragmentScope == null)
            {
                fragmentScope = new ScopedValue<CachedFragment>(CreateSnapshot(), ApplySnapshot);
            }

            return fragmentScope.CreateScope();
        }

        /// <summary>
        /// Removes any stale references to surface decorators influenced by splitting decorators
        /// that no longer exist in the symbol.
        /// </summary>
        public void RemoveSymbolSurfaceMaterials(Symbol value)
        {
            AssignSymbol(value, false, false);
            rliSurfaceMaterials.RemoveAll(i => (i.subparts != null) && (i.subparts.Count > 0) && (!value.GetModel().Items().Contains(i.subparts[0])));
        }

        /// <summary>
        /// Finds a value material state that is customized for the object
        /// that has the specified path and index.
        /// </summary>
        internal MaterialBase FindSurfaceMaterial(List<IDisplayContainer> path, int surface)
        {
            // The first matching override wins. Overrides can hold a null material, so a null
            // result means either no match or a match with no material.
            int index = rliSurfaceMaterials.FindIndex(i => i.Matches(path, surface));
            if (index != -1) return rliSurfaceMaterials[index].nestedDecoration;
            return null;
        }

        public Symbol Symbol
        {
            get { return symbol; }
        }
        #endregion

        #region IRectangularShape Members

        public Vector3 GetCenterPoint()
        {
            return center;
        }

        /// <summary>
        /// Sets the width, height, and depth of the symbol instance
        /// </summary>
        public void SetScaleFromSize(double width, double length, double height)
        {
            if (symbol == null) return;

            scaleX = width / symbol.GetWidth();
            scaleZ = length / symbol.GetDepth();
            if (symbol.GetHeight() == 0)
            {
                if (height == 0) scaleY = 1;
                else scaleY = height;
            }
            else
            {
                scaleY = height / symbol.GetHeight();
            }
            isBoundingBoxCached = false;
        }

        /// <summary>
        /// X, Y and Z map to width, height and length respectively, which matches how BoundingBox
        /// and GetHeight use scaleY.
        /// </summary>
        public Vector3 GetScale()
        {
            return new Vector3(scaleX, scaleY, scaleZ);
        }

        /// <summary>
        /// The bounding box cache is invalidated here, like the other size setters.
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            scaleX = scale.x;
            scaleY = scale.y;
            scaleZ = scale.z;
            isBoundingBoxCached = false;
        }

        /// <summary>
        /// Delegates to the symbol and falls back to a unit scale when no symbol is assigned.
        /// </summary>
        public Vector3 ComputeSymbolSize(double width, double length, double height)
        {
            return symbol?.ComputeScale(width, length, height) ?? Vector3.UNIT_SCALE;
        }

        /// <summary>
        /// Only reports the deletion to the given tracker; the instance itself keeps its state.
        /// </summary>
        public void Delete(ChangeTracker tracker)
        {
            tracker.NotifyDeleted(this, ChangeTracker.DeleteKind.Removed);
        }

        #endregion

        #region IRecoverableRectangularShape Members

        public bool IsAnimatedFlag()
        {
            return animatedFlag;
        }

        public void SetAnimatedFlag(bool value)
        {
            animatedFlag = value;
        }

        /// <summary>
        /// Built lazily with proportional resizing. The anchor mode comes from animatedFlag at the
        /// time of creation and is not revisited.
        /// </summary>
        RectangleHandles GetRectangleHandles()
        {
            if (handles == null)
            {
                handles = new RectangleHandles(this, RectangleHandles.ResizeMode.Proportional, IsAnimatedFlag() ? RectangleHandles.AnchorMode.Moving : RectangleHandles.AnchorMode.Anchored);
            }
            return handles;
        }

        public List<IRenderableItem> Handles
        {
            get { return GetRectangleHandles().Handles(); }
        }

        #endregion

        #region IOrientedShape Members

        /// <summary>
        /// The stored rotation is used as the angle of a quaternion about the world Y axis, so
        /// instances only turn in the horizontal plane.
        /// </summary>
        public Quaternion GetRotation()
        {
            return new Quaternion(rotation, Vector3.UNIT_Y);
        }

        /// <summary>
        /// The instance's facing direction is its local X axis rotated by GetRotation; the display
        /// handler passes it to the builder.
        /// </summary>
        public Vector3 GetRotationDirection()
        {
            return GetRotation() * Vector3.UNIT_X;
        }

        #endregion

        /// <summary>
        /// Wraps this instance in a handler without linear layout vertices, so the display group
        /// uses the regular child mode with a boundary builder.
        /// </summary>
        public DisplayInstance CreateDisplayInstance(IDisplayNode host, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset)
        {
            return this.CreateInstanceDisplay(new SymbolInstanceContext(this), host, tracker, alignment, offset, null);
        }

        internal DisplayInstance CreateInstanceDisplay(SymbolHandler handler, IDisplayNode host, ChangeTracker tracker, VisualAlignment alignment, Vector3 offset, IPositionable linearGroupSource)
        {
            return new SymbolDisplayGroup(handler, host, tracker, alignment, offset, linearGroupSource);
        }

        /// <summary>
        /// Rebuilt lazily from the eight rectangle handle positions. One more point is merged above
        /// handle 0 at the symbol's height times scaleY, so the box has the symbol's scaled height;
        /// for example, height 2 with scaleY 1.5 adds a point 3 units above that handle.
        /// </summary>
        public AxisAlignedBox BoundingBox
        {
            get
            {
                if (!isBoundingBoxCached)
                {
                    boundingBoxCache = new AxisAlignedBox();
                    for (int i = 0; i < 8; i++)
                    {
                        boundingBoxCache.Merge(GetRectangleHandles().HandlePosition(i));
                    }

                    if (symbol != null)
                    {
                        boundingBoxCache.Merge(GetRectangleHandles().HandlePosition(0) + new Vector3(0 , symbol.GetHeight() * scaleY , 0));
                    }

                    isBoundingBoxCached = true;
                }
                return boundingBoxCache;
            }
        }

        /// <summary>
        /// The width and height matter only on the first render. Later calls return the cached
        /// image at its original size until a symbol or material change clears it. With no cache
        /// and a null library the result is null.
        /// </summary>
        public System.Drawing.Image RenderImage(IDisplayLibrary library, int width, int height)
        {
            if (cachedImage == null && library != null)
            {
                using (IDisplayNode node = library.GetDisplayFor(MaterialChannel.Channel1))
                {
                    var instance = this.CreateDisplayInstance(node, context, VisualAlignment.Alignment0, Vector3.ZERO);
                    cachedImage = node.RenderThumbnail(width, height);
                    // The temporary display is destroyed with no parent group once the thumbnail
                    // exists, and the node is disposed by the using block, so rendering leaves no
                    // graphics behind.
                    instance.DestroyGraphics(null);
                }
            }
            return cachedImage;
        }

        /// <summary>
        /// The mode argument is not used. The move is reported to the tracker and the cached box is
        /// cleared.
        /// </summary>
        public void Offset(Vector3 delta, ModeKind mode)
        {
            center += delta;
            isBoundingBoxCached = false;
            context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
        }

        public Vector3 Position
        {
            get { return center; }
        }

        /// <summary>
        /// The constructor reassigns the symbol first, which rebuilds the specialized decorations
        /// and sets the default flow material. The initializer then copies geometry, the look, the
        /// flow material and a new override list with the same entries. Fields not listed, such as
        /// the locked and animated flags, the external-view flag and the interaction owner, start
        /// at their defaults.
        /// </summary>
        public SymbolInstance CloneFor(ChangeTracker tracker)
        {
            return new SymbolInstance(center, symbol, tracker, services)
            {
                scaleX = scaleX,
                scaleY = scaleY,
                scaleZ = scaleZ,
                rotation = rotation,
                boundingBoxCache = boundingBoxCache,
                isBoundingBoxCached = isBoundingBoxCached,
                rliSurfaceMaterials = new List<SurfacePathDecoration>(rliSurfaceMaterials),
                symbolLook = symbolLook,
                flowDecoration = flowDecoration,
                isExplicitFlow = isExplicitFlow
            };
        }

        #region IRectShape Members

        /// <summary>
        /// Without a symbol the base size is taken as 1, so the width equals the raw scale factor.
        /// </summary>
        public double GetWidth()
        {
            return (symbol != null ? symbol.GetWidth() : 1) * scaleX;
        }

        /// <summary>
        /// Sets the Symbol Instance to the prescribed width along its X axis.
        /// </summary>
        public void SetWidth(double width)
        {
            // Scales uniformly, so length and height change in proportion. For example,
            // SetWidth(6) on a symbol 2 wide sets all three scales to 3.
            scaleX = width / (symbol != null ? symbol.GetWidth() : 1);
            scaleZ = scaleX;
            scaleY = scaleX;
            isBoundingBoxCached = false;
        }

        public double GetLength()
        {
            return (symbol != null ? symbol.GetDepth() : 1) * scaleZ;
        }

        public void SetLength(double length)
        {
            // Uniform like SetWidth, but the factor comes from the symbol's depth.
            scaleZ = length / (symbol != null ? symbol.GetDepth() : 1);
            scaleX = scaleZ;
            scaleY = scaleZ;
            isBoundingBoxCached = false;
        }

        /// <summary>
        /// The interface size properties route to the uniform setters, so editing either one
        /// through the interface keeps the proportions.
        /// </summary>
        double IRectangleShape.Width
        {
            get { return GetWidth(); }
            set { this.SetWidth(value); }
        }

        double IRectangleShape.Length
        {
            get { return GetLength(); }
            set { this.SetLength(value); }
        }

        public double GetHeight()
        {
            return (symbol != null ? symbol.GetHeight() : 1) * scaleY;
        }

        #endregion

        #region IOrientedRectangle Members

        public Vector3 Center
        {
            get { return center; }
            set
            {
                center = value;
                isBoundingBoxCached = false;
            }
        }

        /// <summary>
        /// Changes the rotation without notifying the tracker; the Rotation property adds the
        /// notification.
        /// </summary>
        public double RectangleRotation
        {
            get { return rotation; }
            set
            {
                rotation = value;
                isBoundingBoxCached = false;
            }
        }

        #endregion

        #region IContextObject Members

        /// <summary>
        /// Sets the rotation of the graphic object
        /// </summary>
        public double Rotation
        {
            get
            {
                return RectangleRotation;
            }
            set
            {
                this.SetRotationWithRefresh(value, true);
            }
        }

        /// <summary>
        /// Sets the rotation of the graphic object
        /// </summary>
        public void SetRotationWithRefresh(double value, bool notify)
        {
            // The tracker is notified only when notify is true and a tracker exists.
            RectangleRotation = value;
            if (notify && context != null)
            {
                context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public ChangeTracker Context
        {
            get { return context; }
        }

        public IDisplayContainer InteractionObject
        {
            get { return this; }
        }

        /// <summary>
        /// Returns the live override list. Callers that modify it change the instance directly, as
        /// do GetSurfaceMaterialList and GetSurfaceMaterialsView.
        /// </summary>
        internal List<SurfacePathDecoration> GetSurfaceMaterials()
        {
            return rliSurfaceMaterials;
        }

        /// <summary>
        /// Walks the path from its outermost element and returns the first material found. A
        /// geometry display is consulted only when it is animated or when a symbol level has
        /// already been passed. A nested SymbolInstance or data source symbol is searched with the
        /// rest of the path after it. For example, with path [S, G] where S is a SymbolInstance, S
        /// is searched with [G]; if it finds nothing, G's own decoration for that surface is tried
        /// next.
        /// </summary>
        ResultWrapper FindInheritedMaterial(IList<IDisplayContainer> path, int surface)
        {
            int index = 0;
            bool inherited = false;
            foreach (IDisplayContainer item in path)
            {
                GeometryDisplay display = item as GeometryDisplay;
                if (display != null && (display.IsAnimated || inherited))
                {
                    MaterialBase material = display.FindDecoration(surface);
                    if (material != null) return (ResultWrapper)material;
                }
                else if (item is SymbolInstance)
                {
                    List<IDisplayContainer> rest = new List<IDisplayContainer>(path.Skip(index + 1));
                    MaterialBase material = ((SymbolInstance)item).FindSurfaceMaterial(rest, surface);
                    if (material != null) return (ResultWrapper)material;
                    // After passing through a symbol level, later geometry displays may supply
                    // materials even when they are not animated.
                    inherited = true;
                }
                else if (item is DataSourceInfo && ((DataSourceInfo)item).CurrentSymbol != null)
                {
                    List<IDisplayContainer> rest = new List<IDisplayContainer>(path.Skip(index + 1));
                    MaterialBase material = ((DataSourceInfo)item).CurrentSymbol.FindSurfaceMaterial(rest, surface);
                    if (material != null) return (ResultWrapper)material;
                    inherited = true;
                }
                index++;
            }
            return ResultWrapper.Empty;
        }

        /// <summary>
        /// Records a material override for a path and surface and returns the material it replaces,
        /// null when there was none. A path that starts with this instance has that element removed
        /// and uses the next element as the first object, so such a path needs at least two
        /// elements. The existing override for the same path and surface is always removed, but a
        /// new one is added only when the first object belongs to the symbol's model or is not
        /// static.
        /// </summary>
        public ResultWrapper? SetMaterial(IList<IDisplayContainer> path, int surface, ResultWrapper material)
        {
            int index = -1;
            MaterialBase previous = null;

            List<IDisplayContainer> phyPath = null;
            IDisplayContainer firstObject = null;
            if (path != null)
            {
                phyPath = new List<IDisplayContainer>(path);
                firstObject = phyPath[0];
                if (firstObject == this)
                {
                    firstObject = phyPath[1];
                    phyPath.RemoveAt(0);
                }
            }
            // Looks up the existing override using the shortened path, so paths given with or
            // without this instance in front match the same entry.
            index = rliSurfaceMaterials.FindIndex(i => i.Matches(phyPath, surface));
            if (index != -1)
            {
                previous = rliSurfaceMaterials[index].nestedDecoration;
                rliSurfaceMaterials.RemoveAt(index);
            }
            var symbolAlter = firstObject != null && symbol != null && symbol.GetModel().Items().Contains(firstObject);
            // Objects that are not static are recorded with dynamicPath set, so the display code
            // can tell them apart from the symbol's own items.
            var singleAlter = firstObject != null ? !Experimentation.Symbol.IsStaticObject(firstObject) : false;
            if (symbolAlter || singleAlter)
            {
                // A null request does not erase the surface. It records whatever the surface would
                // otherwise show: the inherited material, or the current look's material for the
                // same path and surface, which takes precedence.
                if (material.Result == null)
                {
                    if (path != null)
                    {
                        material = this.FindInheritedMaterial(path, surface);
                    }

                    if (symbolLook != null)
                    {
                        // Matches when both paths are null, or both are non-null and hold the same
                        // elements in the same order.
                        SurfacePathDecoration lookDecoration = symbolLook.Materials().FirstOrDefault(i => i.surfaceId == surface
                            && (i.subparts == null && phyPath == null || i.subparts != null && phyPath != null && i.subparts.SequenceEqual(phyPath)));
                        if (lookDecoration.nestedDecoration != null)
                        {
                            material = (ResultWrapper)lookDecoration.nestedDecoration;
                        }
                    }
                }

                rliSurfaceMaterials.Add(new SurfacePathDecoration
                {
                    subparts = phyPath != null ? new List<IDisplayContainer>(phyPath) : null,
                    surfaceId = surface,
                    nestedDecoration = (MaterialBase)material,
                    dynamicPath = singleAlter
                });

                // When the flow material is not explicit it mirrors the material just recorded,
                // falling back to the default when that is null.
                if (!isExplicitFlow)
                {
                    flowDecoration = (MaterialBase)material;
                    if (flowDecoration == null)
                    {
                        flowDecoration = defaultFlowMaterial;
                    }
                }
            }
            cachedImage = null;

            // The interaction owner is notified instead of the instance when one is set, so the
            // change is reported against the object the user interacts with.
            if (InteractionOwner != null)
            {
                context.NotifyChanged(InteractionOwner, ChangeTracker.ChangeKind.Modified, true);
            }
            else
            {
                context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }

            return new ResultWrapper(previous, null);
        }

        /// <summary>
        /// Applies materials in three passes: queued resets from a previous look, then the current
        /// look, then this instance's overrides, so overrides applied last take precedence. The
        /// queued resets are discarded after one use. When specialized decorations exist, a copy of
        /// the overrides is merged with them, so the merge never changes the stored list.
        /// </summary>
        internal void ApplyMaterials(DisplayBuilder groupRef, IDisplayNode host, DisplayInstance instance)
        {
            if (pendingDecorationResets != null)
            {
                ApplyMaterialsTo(groupRef, host, instance, null, pendingDecorationResets);
                pendingDecorationResets = null;
            }

            if (symbolLook != null)
            {
                ApplyMaterialsTo(groupRef, host, instance, null, symbolLook.Materials());
            }

            List<SurfacePathDecoration> decorations = rliSurfaceMaterials;

            // Overrides with no material take the specialized material for the same path and
            // surface, and specialized decorations that no override covers are appended. Without
            // specialized decorations the live list itself is passed on, so the final pruning in
            // ApplyMaterialsTo removes null entries from the instance.
            if ((specializedDecorations?.Count ?? 0) > 0)
            {
                decorations = new List<SurfacePathDecoration>(rliSurfaceMaterials);

                for (int i = 0; i < decorations.Count; i++)
                {
                    SurfacePathDecoration decoration = decorations[i];
                    if (decoration.nestedDecoration == null)
                    {
                        foreach (SurfacePathDecoration specialized in specializedDecorations)
                        {
                            if (decoration.Matches(specialized.subparts, specialized.surfaceId) && specialized.nestedDecoration != null)
                            {
                                decorations[i] = new SurfacePathDecoration
                                {
                                    subparts = decoration.subparts,
                                    surfaceId = decoration.surfaceId,
                                    nestedDecoration = specialized.nestedDecoration,
                                    dynamicPath = decoration.dynamicPath
                                };
                            }
                        }
                    }
                }

                foreach (SurfacePathDecoration specialized in specializedDecorations)
                {
                    if (specialized.nestedDecoration != null && !decorations.Any(i => i.Matches(specialized.subparts, specialized.surfaceId)))
                    {
                        decorations.Add(specialized);
                    }
                }
            }

            ApplyMaterialsTo(groupRef, host, instance, null, decorations);
        }

        /// <summary>
        /// For each decoration, finds the display chain along its path and the applier that should
        /// receive the material, then applies it with the displays that follow that applier. A null
        /// material is passed as null so the surface is cleared. Decorations with a null material
        /// are removed from the given list at the end, so resets act only once.
        /// </summary>
        internal static void ApplyMaterialsTo(DisplayBuilder groupRef, IDisplayNode host, DisplayInstance displayInstance, IEnumerable<DisplayInstance> displayInstances, List<SurfacePathDecoration> decorations)
        {
            ISubpartMaterialApplier applier = groupRef as ISubpartMaterialApplier;

            foreach (SurfacePathDecoration decoration in decorations)
            {
                // The applier is reset from groupRef on every pass, so an applier found for one
                // decoration does not carry over to the next.
                applier = groupRef as ISubpartMaterialApplier;
                List<IVisualTransform> displays = GetDisplaysAlongPath(decoration.subparts ?? Enumerable.Empty<IDisplayContainer>(), displayInstance, displayInstances).ToList();
                bool applies = true;

                // When the path's first object is static and a group builder exists, the material
                // goes straight to that builder.
                bool sharedFromInstance = groupRef != null && Experimentation.Symbol.IsStaticObject(decoration.subparts?.FirstOrDefault());

                // Otherwise the first applier on the path takes over and only the displays after
                // it are kept. The material is then applied only when that applier's ClearSeries
                // owner is a GeometryDisplay or a SymbolInstance, unless the decoration has a
                // material of its own.
                if (!sharedFromInstance)
                {
                    ISubpartMaterialApplier nestedApplier = displays.OfType<ISubpartMaterialApplier>().FirstOrDefault();
                    if (nestedApplier != null)
                    {
                        int position = displays.IndexOf((IVisualTransform)nestedApplier);
                        applier = nestedApplier;
                        displays = new List<IVisualTransform>(displays.Skip(position + 1));
                    }

                    applies = false;
                    IPositionable owner = (applier as IVisualTransform)?.ClearSeries();
                    if ((owner is GeometryDisplay) || (owner is SymbolInstance))
                    {
                        applies = true;
                    }
                }

                if ((decoration.nestedDecoration != null || applies) && applier != null)
                {
                    /// The builder we want to use is the last builder in this path,
                    /// so we must find the group ref that is closest to the bottom
                    DisplayBuilder groupGraphic = null;
                    int insertAfter = -1;
                    for (int i = 0; i < displays.Count; i++)
                    {
                        if (displays[i] is DisplayBuilder)
                        {
                            groupGraphic = (DisplayBuilder)displays[i];
                            insertAfter = i;
                        }
                    }

                    // Switches to the innermost builder that is also an applier, so the remaining
                    // displays are relative to it.
                    if (insertAfter != -1 && groupGraphic is ISubpartMaterialApplier)
                    {
                        displays = displays.Skip(insertAfter + 1).ToList();
                        applier = groupGraphic as ISubpartMaterialApplier;
                    }

                    if (applier != null)
                        applier.ApplyMaterial(displays, decoration.surfaceId, decoration.nestedDecoration == null ? null : decoration.nestedDecoration.GetMaterial(host.ParentGroup));
                }
            }

            decorations.RemoveAll(i => i.nestedDecoration == null);
        }

        internal List<SurfacePathDecoration> GetSurfaceMaterialList()
        {
            return rliSurfaceMaterials;
        }

        public void SetSurfaceMaterials(List<SurfacePathDecoration> decorations)
        {
            if (decorations != null)
            {
                rliSurfaceMaterials = decorations;
            }
        }

        /// <summary>
        /// Resolves a path of model objects to display transforms. This is a lazy iterator, so
        /// nothing runs until the result is enumerated. Each element is searched among the current
        /// instance's child displays, or among the given top-level instances when there is no
        /// current instance, and the search keeps descending while a child with the same source is
        /// found.
        /// </summary>
        static IEnumerable<IVisualTransform> GetDisplaysAlongPath(IEnumerable<IDisplayContainer> path, DisplayInstance dispInstance, IEnumerable<DisplayInstance> displayInstances)
        {
            IDisplayContainer[] pPath = path.ToArray();
            DisplayInstance currentInstance = dispInstance;

            for (int index = 0; index < pPath.Length; index++)
            {
                IDisplayContainer target = pPath[index];
                bool last = index == pPath.Length - 1;
                bool found = false;

                while (true)
                {
                    DisplayInstance c = null;
                    if (currentInstance == null)
                    {
                        c = displayInstances?.FirstOrDefault(i => i.Source == target);
                    }
                    else if (currentInstance.ChildDisplays != null)
                    {
                        c = currentInstance.ChildDisplays.FirstOrDefault(i => i.Source == target);
                    }

                    if (c == null) break;

                    found = true;

                    // Prefers the display that a locator reports as holding the next path element.
                    // Otherwise it uses the first builder or graphics target when more elements
                    // follow, and the first top-level display for the last element.
                    IVisualTransform haveNextDisplay1 = null;
                    IDisplayLocator locator = c as IDisplayLocator;
                    if (locator != null && !last)
                    {
                        haveNextDisplay1 = locator.TopLevelDisplayThatContains(pPath[index + 1]);
                    }

                    if (haveNextDisplay1 != null)
                    {
                        yield return haveNextDisplay1;
                    }
                    else
                    {
                        IVisualTransform haveNextDisplay2 = c.TopLevelDisplays.FirstOrDefault(i => i is DisplayBuilder || i is GraphicsTarget);
                        if (haveNextDisplay2 != null && !last)
                        {
                            yield return haveNextDisplay2;
                        }
                        else
                        {
                            /// Get the first top level display we can find
                            IVisualTransform haveNextDisplay3 = c.TopLevelDisplays.FirstOrDefault();
                            if (haveNextDisplay3 != null)
                            {
                                yield return haveNextDisplay3;
                            }
                        }
                    }
                    currentInstance = c;
                }

                if (found) continue;

                // When the target is not a direct child, one level below each sibling is searched.
                // The sibling's display and then the nested display are yielded. The current
                // instance stays unchanged, so the next element is searched from the same level.
                IEnumerable<DisplayInstance> siblings = currentInstance == null ? displayInstances : currentInstance.ChildDisplays;
                if (siblings == null) continue;

                foreach (DisplayInstance sibling in siblings)
                {
                    if (sibling.ChildDisplays == null) continue;

                    DisplayInstance d = sibling.ChildDisplays.FirstOrDefault(i => i.Source == target);
                    if (d == null) continue;

                    IVisualTransform siblingDisplay = sibling.TopLevelDisplays.FirstOrDefault();
                    if (siblingDisplay != null)
                    {
                        yield return siblingDisplay;
                    }

                    IVisualTransform nestedDisplay = d.TopLevelDisplays.FirstOrDefault();
                    if (nestedDisplay != null)
                    {
                        yield return nestedDisplay;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Setting a material marks the flow as explicit. Setting null clears the flag and reverts
        /// to the default flow material, so reading back after assigning null gives the default
        /// rather than null.
        /// </summary>
        public MaterialBase FlowDecoration
        {
            get { return flowDecoration; }
            set
            {
                flowDecoration = value;
                isExplicitFlow = value != null;
                if (!isExplicitFlow)
                {
                    flowDecoration = defaultFlowMaterial;
                }
            }
        }

        /// <summary>
        /// The new default is copied to the flow material only while the flow is not explicit.
        /// </summary>
        public MaterialBase DefaultFlowMaterial
        {
            get { return defaultFlowMaterial; }
            set
            {
                defaultFlowMaterial = value;
                if (!isExplicitFlow)
                {
                    flowDecoration = defaultFlowMaterial;
                }
            }
        }

        public bool GetExplicitFlow()
        {
            return isExplicitFlow;
        }

        /// <summary>
        /// Only changes the flag. The current flow material stays until the next SetMaterial or
        /// default change.
        /// </summary>
        public void SetExplicitFlow(bool value)
        {
            isExplicitFlow = value;
        }

        #endregion

        #region IPathToolManager Members

        /// <summary>
        /// Reports only the directly assigned symbol, not symbols nested inside its model.
        /// </summary>
        public void ForEachReferencedSymbol(Action<Symbol> action)
        {
            if (action != null && symbol != null)
            {
                action(symbol);
            }
        }

        /// <summary>
        /// Forwards the action to every model item that is a path decorator source, so references
        /// are gathered from one level of the symbol's items.
        /// </summary>
        public void ForEachReferencedPathDecorator(Action<PathDecorator> action)
        {
            if (symbol != null)
            {
                foreach (IDisplayContainer item in symbol.GetModel().Items())
                {
                    IPathDecoratorSource source = item as IPathDecoratorSource;
                    if (source != null)
                    {
                        source.ForEachReferencedPathDecorator(action);
                    }
                }
            }
        }

        #endregion

        public bool EditsLocked
        {
            get { return editsLocked; }
            set { editsLocked = value; }
        }

        /// <summary>
        /// Writes with scale attributes and no external symbol.
        /// </summary>
        public void WriteToXml(XmlWriter writer, SymbolExportWriter export)
        {
            WriteSymbolInstance(writer, export, null, true);
        }

        /// <summary>
        /// Writes three optional parts: the override list when it is not empty, the flow material
        /// with its explicit flag, and the default flow material. Each material is written as a
        /// reference through the export writer. The default is written separately so reading can
        /// restore both values independently.
        /// </summary>
        void WriteDecorations(XmlWriter writer, SymbolExportWriter export)
        {
            if (rliSurfaceMaterials != null && rliSurfaceMaterials.Count > 0)
            {
                writer.WriteStartElement(DecorationsElement);
                foreach (SurfacePathDecoration decoration in rliSurfaceMaterials)
                {
                    decoration.WriteXml(writer, export, symbol?.GetModel());
                }
                writer.WriteEndElement();
            }

            if (flowDecoration != null)
            {
                writer.WriteStartElement(FlowDecorationElement);
                XmlFormatter.WriteBoolAttributeIfTrue(writer, IsExplicitAttribute, isExplicitFlow);
                flowDecoration.WriteReference(writer, export);
                writer.WriteEndElement();
            }

            if (defaultFlowMaterial != null)
            {
                writer.WriteStartElement(DefaultFlowDecorationElement);
                defaultFlowMaterial.WriteReference(writer, export);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The element holds attributes first, then the symbol reference, the look name, and the
        /// decorations. Reading relies on this order, because the look and the decoration paths are
        /// resolved against the symbol that was read before them.
        /// </summary>
        public void WriteSymbolInstance(XmlWriter writer, SymbolExportWriter export, Symbol externalSymbol, bool writeScale)
        {
            writer.WriteStartElement(SymbolInstanceElement);
            XmlFormatter.WriteAttribute(writer, "Center", PointFormatter.Format(GetCenterPoint()));
            XmlFormatter.WriteDoubleAttribute(writer, "Rotation", Rotation, 0);

            // A uniform scale other than 1 is written as one Scale attribute, for example (2,2,2)
            // gives Scale 2. Any other case, including a uniform 1, goes to the three per-axis
            // attributes with 1 as their default. The invariant culture keeps the decimal
            // separator independent of the current culture.
            if (writeScale && scaleX != 1 && scaleX == scaleY && scaleY == scaleZ)
            {
                XmlFormatter.WriteAttribute(writer, "Scale", scaleX.ToString(CultureInfo.InvariantCulture));
            }
            else if (writeScale)
            {
                XmlFormatter.WriteDoubleAttribute(writer, "XScale", scaleX, 1);
                XmlFormatter.WriteDoubleAttribute(writer, "YScale", scaleY, 1);
                XmlFormatter.WriteDoubleAttribute(writer, "ZScale", scaleZ, 1);
            }

            XmlFormatter.WriteBoolAttributeIfTrue(writer, "Locked", EditsLocked);

            XmlFormatter.WriteAttributeIfNotEmpty(writer, "Layer", context.GetLayerName(this));
            XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExternallyVisible", UseInExternalView);

            if (Symbol != null)
            {
                Symbol.WriteSymbolReference(writer, export, externalSymbol);
            }

            if (symbolLook != null)
            {
                writer.WriteStartElement(SymbolLookRefElement);
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", symbolLook.Name());
                writer.WriteEndElement();
            }

            this.WriteDecorations(writer, export);

            writer.WriteEndElement();
        }

        public void ReadFromXml(XmlReader reader, XmlReadContext readContext)
        {
            this.ReadSymbolInstance(reader, readContext, null);
        }

        /// <summary>
        /// Returns the decorations when the reader is at a Decorations element and null otherwise,
        /// so callers can try other elements. The list is created in the begin callback. Each entry
        /// resolves its path against the current symbol's model through a getter, so the symbol
        /// must be assigned before decorations are read.
        /// </summary>
        List<SurfacePathDecoration> ReadDecorations(XmlReader reader, XmlReadContext readContext)
        {
            List<SurfacePathDecoration> decorations = null;
            if (XmlFormatter.ReadElementWithoutEmptyBody(reader, DecorationsElement, null,
                           begin =>
                           {
                               decorations = new List<SurfacePathDecoration>();
                               return null;
                           },
                          body => SurfacePathDecoration.ReadXml(body, readContext, () => this.symbol?.GetModel(), i => decorations.Add(i)), null))
            {
                return decorations;
            }
            return null;
        }

        /// <summary>
        /// Restores an instance from the element written by WriteSymbolInstance. The body callback
        /// tries, in order, the symbol reference, the look name, the decorations, the flow material
        /// and the default flow material, and returns false for anything else. The result is true
        /// only when the element was present.
        /// </summary>
        public bool ReadSymbolInstance(XmlReader reader, XmlReadContext readContext, Symbol externalSymbol)
        {
            bool read = XmlFormatter.ReadSimpleElement(reader, SymbolInstanceElement, i =>
            {
                // An empty or missing Center attribute leaves the current center unchanged.
                string centerText = i.GetAttribute("Center");
                if (!string.IsNullOrEmpty(centerText)) center = PointFormatter.Parse(centerText);
                XmlFormatter.ReadBoolAttribute(i, "Rotation", (double s) => rotation = s);
                // Scale sets all three axes; per-axis attributes that follow can then override
                // single axes.
                XmlFormatter.ReadBoolAttribute(i, "Scale", (double s) =>
                {
                    scaleX = s;
                    scaleY = s;
                    scaleZ = s;
                });
                XmlFormatter.ReadBoolAttribute(i, "XScale", (double s) => scaleX = s);
                XmlFormatter.ReadBoolAttribute(i, "YScale", (double s) => scaleY = s);
                XmlFormatter.ReadBoolAttribute(i, "ZScale", (double s) => scaleZ = s);
                XmlFormatter.ReadBoolAttribute(i, "Locked", (bool s) => editsLocked = s);
                XmlFormatter.ReadBoolAttribute(i, "Layer", (string s) => context.SetLayer(this, s));
                useInExternalView = false;
                XmlFormatter.ReadBoolAttribute(i, "ExternallyVisible", (bool s) => useInExternalView = s);
            },
                body =>
                {
                    // The symbol is assigned without notifying and without clearing overrides, so
                    // decorations read later in the same element are kept.
                    if (Experimentation.Symbol.ReadSymbolReference(body, readContext, externalSymbol, s => AssignSymbol(s, false, false)))
                    {
                        return true;
                    }

                    // The look name is resolved only against a symbol that is already assigned. An
                    // unknown name leaves the current look unchanged.
                    if (XmlFormatter.ReadSimpleElement(reader, SymbolLookRefElement, lookRef => XmlFormatter.ReadBoolAttribute(lookRef, "Name", (string name) =>
                    {
                        if (symbol != null && name != null)
                        {
                            SymbolLook look = symbol.FindLook(name);
                            if (look != null)
                            {
                                symbolLook = look;
                            }
                        }
                    }), null))
                    {
                        return true;
                    }

                    List<SurfacePathDecoration> decorations = ReadDecorations(body, readContext);
                    if (decorations != null)
                    {
                        rliSurfaceMaterials = decorations;
                        return true;
                    }

                    // The flow field is set directly instead of through the property, so the
                    // explicit flag read from the attribute is kept.
                    if (XmlFormatter.ReadSimpleElement(reader, FlowDecorationElement,
                        flow => XmlFormatter.ReadBoolAttribute(flow, IsExplicitAttribute, (bool s) => isExplicitFlow = s),
                        flowBody => MaterialBase.ReadReference(body, readContext, m => flowDecoration = m)))
                    {
                        return true;
                    }

                    if (XmlFormatter.ReadSimpleElement(reader, DefaultFlowDecorationElement, null,
                        flowBody => MaterialBase.ReadReference(body, readContext, m => defaultFlowMaterial = m)))
                    {
                        return true;
                    }

                    return false;
                });

            // An element that was read but named no symbol gets a new empty symbol with a
            // configured grid, so later code can rely on a symbol being present.
            if (read && symbol == null)
            {
                Symbol newSymbol = new Symbol(services);
                Experimentation.Symbol.ConfigureGrid((ChartContext)newSymbol.GetModel());
                AssignSymbol(newSymbol, false, false);
            }

            isBoundingBoxCached = false;
            return read;
        }

        /// <summary>
        /// The setter reports an external visibility change. Reading sets the field directly, so
        /// loading does not trigger this notification.
        /// </summary>
        public bool UseInExternalView
        {
            get
            {
                return useInExternalView;
            }
            set
            {
                useInExternalView = value;
                context.NotifyChanged(this, ChangeTracker.ChangeKind.ExternalVisibility, true);
            }
        }

        /// <summary>
        /// Ownership is decided by the tracker's association with the definition, not by anything
        /// stored on the instance.
        /// </summary>
        public bool IsOwnedBy(Bindings.ObjectDefinition definition)
        {
            return context.IsAssociatedWith(definition);
        }

        /// <summary>
        /// True only when a symbol is assigned and it reports animated objects.
        /// </summary>
        public bool IsAnimated
        {
            get
            {
                if (symbol != null && symbol.HasAnimatedObjects()) return true;
                else return false;
            }
        }

        public SymbolLook SymbolLook
        {
            get { return symbolLook; }
        }

        /// <summary>
        /// Switches the look and queues a reset, with a null material, for every surface the
        /// previous look colored that the new look does not cover. For example, an old look
        /// coloring surfaces 1 and 2 followed by a new look covering only 2 queues a reset for
        /// surface 1. A queued list not yet applied is replaced, and with no previous look nothing
        /// is queued.
        /// </summary>
        public void SetSymbolLook(SymbolLook look, bool notify)
        {
            SymbolLook previous = symbolLook;
            symbolLook = look;

            if (previous != null)
            {
                pendingDecorationResets = new List<SurfacePathDecoration>();

                foreach (SurfacePathDecoration i in previous.Materials())
                {
                    if (symbolLook == null || !symbolLook.Materials().Any(j => j.Matches(i.subparts, i.surfaceId)))
                    {
                        SurfacePathDecoration j = i;
                        j.nestedDecoration = null;
                        pendingDecorationResets.Add(j);
                    }
                }
            }

            if (context != null & notify)
            {
                context.NotifyChanged(this, ChangeTracker.ChangeKind.Modified, true);
            }
        }

        public IEnumerable<SurfacePathDecoration> GetSurfaceMaterialsView()
        {
            return rliSurfaceMaterials;
        }

        /// <summary>
        /// Callback given to the scoped value created in GetFragmentHandle; it restores the given
        /// snapshot.
        /// </summary>
        private void ApplySnapshot(CachedFragment snapshot)
        {
            RestoreSnapshot(snapshot);
        }

        /// <summary>
        /// Display for one symbol handler, in one of two modes. With linear layout vertices, each
        /// model item gets its own group placed along the path. Otherwise a boundary builder shows
        /// the symbol's content, and child displays for its objects sit under a local group that
        /// carries location, rotation and scale when one exists.
        /// </summary>
        internal class SymbolDisplayGroup : IDisplayUpdater, DisplayInstance, IDisplayLocator
        {
            DisplayBuilder builder;
            DisplayGroup localGroup;
            readonly VisualAlignment alignment;
            readonly SymbolHandler handler;
            Symbol lastSymbol;
            readonly bool isConstructing;
            Vector3 offset;
            readonly IPositionable linearGroupSource;
            Vector3 symbolOffset = Vector3.ZERO;
            /// <summary>
            /// Child displays for the symbol's objects, keyed by model object so they can be
            /// compared with the model's current contents.
            /// </summary>
            readonly Dictionary<IDisplayContainer, DisplayInstance> childInstances = new Dictionary<IDisplayContainer, DisplayInstance>();
            /// <summary>
            /// Per-item instance and group pairs used only in linear layout mode.
            /// </summary>
            readonly Dictionary<IDisplayContainer, ChildDisplayPair> pathChildren = new Dictionary<IDisplayContainer, ChildDisplayPair>();
            /// <summary>
            /// Starts at -1, so the first update after construction records the model revision and
            /// compares against it from then on.
            /// </summary>
            int lastRevision = -1;

            public SymbolDisplayGroup(SymbolHandler symbolHandler, IDisplayNode host, ChangeTracker tracker, VisualAlignment displayAlignment, Vector3 displayOffset, IPositionable linearGroupSource)
            {
                handler = symbolHandler;
                alignment = displayAlignment;
                this.linearGroupSource = linearGroupSource;
                Offset = displayOffset;

                // A boundary builder exists only outside linear layout. Its endpoint is the notify
                // object, so picks on it report that object.
                if (handler.LinearLayoutVertices == null)
                {
                    builder = host.GetBoundaryGroup();
                    ((IVisualTransform)builder).SetEndpoint(Source);
                }

                // A local group is made only when the handler uses local parameters, has animated
                // content or child objects, and is not laid out along a path.
                if (handler.UseLocalParameters)
                {
                    if (handler.IsAnimated || GetChildObjects().Any())
                    {
                        if (handler.LinearLayoutVertices == null)
                        {
                            localGroup = host.GetStyle();
                            ((IVisualTransform)localGroup).SetEndpoint(Source);
                        }
                    }
                }

                if (handler.Symbol != null)
                {
                    // Children are offset by the negated symbol center, so the symbol's center
                    // ends up at the display location.
                    symbolOffset = -handler.Symbol.GetCenter();
                    if (handler.LinearLayoutVertices != null)
                    {
                        foreach (IDisplayContainer i in GetPathObjects())
                        {
                            AddPathChild(i, host, tracker);
                        }
                    }
                    else
                    {
                        foreach (IDisplayContainer i in GetChildObjects())
                        {
                            // Without a local group, GetGroup(null) returns null, so children are
                            // not attached to any group and appear through TopLevelDisplays
                            // instead.
                            AddChild(i, host, tracker, GetGroup(null));
                        }
                    }
                }

                // The first update runs with isConstructing set, so the children just created are
                // not updated again before construction finishes.
                isConstructing = true;
                UpdateGraphics(UpdateReason.Immediate, host, tracker, Vector3.UNIT_SCALE, null, null, null);
                isConstructing = false;
            }

            DisplayGroup GetGroup(DisplayGroup parentGroup)
            {
                if (localGroup != null) return localGroup;
                return parentGroup;
            }

            /// <summary>
            /// With a local group, children are placed relative to that group, which is moved to
            /// the location, so only the centering offset applies. Without it the display offset is
            /// added too. For example, center (1,0,2) and offset (5,0,0) give (-1,0,-2) with a
            /// group and (4,0,-2) without.
            /// </summary>
            Vector3 GetChildOffset()
            {
                if (localGroup != null) return symbolOffset;

                return symbolOffset + Offset;
            }

            /// <summary>
            /// Animated sources create their own animated instance; other items create a regular
            /// one. The instance is registered before its displays are attached to the parent
            /// group.
            /// </summary>
            void AddChild(IDisplayContainer item, IDisplayNode host, ChangeTracker tracker, DisplayGroup parentGroup)
            {
                IAnimatedDisplaySource animated = item as IAnimatedDisplaySource;
                Vector3 childOffset = GetChildOffset();
                DisplayInstance instance = animated?.CreateAnimatedDisplayInstance(host, tracker, alignment, childOffset) ??
                          item.CreateDisplayInstance(host, tracker, alignment, childOffset);
                childInstances[item] = instance;
                if (parentGroup != null)
                {
                    foreach (IVisualTransform t in instance.TopLevelDisplays)
                    {
                        parentGroup.AddChild(t);
                    }
                }
            }

            /// <summary>
            /// The item must already have a child display, because the lookup does not check for a
            /// missing key.
            /// </summary>
            void RemoveChild(IDisplayContainer item, DisplayGroup parentGroup)
            {
                childInstances[item].DestroyGraphics(parentGroup);
                childInstances.Remove(item);
            }

            /// <summary>
            /// In linear layout mode only animated non-symbol objects become regular children; the
            /// rest are handled as path children.
            /// </summary>
            IEnumerable<IDisplayContainer> GetChildObjects()
            {
                if (handler.Symbol == null) return Enumerable.Empty<IDisplayContainer>();
                if (handler.LinearLayoutVertices != null) return handler.Symbol.EnumerateNonSymbolObjects().Where(i => Experimentation.Symbol.IsAnimated(i));
                return handler.Symbol.EnumerateNonSymbolObjects();
            }

            /// <summary>
            /// Centers the item on X by its own bounding box and on Z by the symbol's center, and
            /// leaves Y at 0. Each item gets its own style group whose endpoint is the linear group
            /// source, or the notify object when there is none.
            /// </summary>
            void AddPathChild(IDisplayContainer item, IDisplayNode host, ChangeTracker tracker)
            {
                double x = -item.BoundingBox.Center.x;
                int y = 0;

                double z = -(handler.Symbol?.GetCenter().z ?? 0);

                DisplayInstance instance = item.CreateDisplayInstance(host, tracker, alignment, new Vector3(x, y, z));
                DisplayGroup group = host.GetStyle();
                ((IVisualTransform)group).SetEndpoint(GetGroupSource());
                foreach (IVisualTransform i in instance.TopLevelDisplays)
                {
                    group.AddChild(i);
                }
                pathChildren[item] = new ChildDisplayPair(instance, group);
            }

            /// <summary>
            /// Destroys the item's graphics inside its group, then links the group's endpoint the
            /// same way DestroyGraphics does.
            /// </summary>
            void RemovePathChild(IDisplayContainer item)
            {
                var pair = pathChildren[item];
                pair.Instance().DestroyGraphics(pair.Group());
                ((IVisualTransform)pair.Group()).LinkEndpoint();
                pathChildren.Remove(item);
            }

            IEnumerable<IDisplayContainer> GetPathObjects()
            {
                if (handler.LinearLayoutVertices != null && handler.Symbol != null)
                {
                    return handler.Symbol.GetModel().Items();
                }
                return Enumerable.Empty<IDisplayContainer>();
            }

            /// <summary>
            /// Both differences are taken into arrays before any change, so the dictionary is never
            /// modified while its keys are being enumerated.
            /// </summary>
            void SyncChildren(IDisplayNode host, ChangeTracker tracker, DisplayGroup parentGroup)
            {
                IDisplayContainer[] added = GetChildObjects().Except(childInstances.Keys).ToArray();
                IDisplayContainer[] removed = childInstances.Keys.Except(GetChildObjects()).ToArray();

                foreach (IDisplayContainer i in added)
                {
                    AddChild(i, host, tracker, GetGroup(parentGroup));
                }

                foreach (IDisplayContainer i in removed)
                {
                    RemoveChild(i, GetGroup(parentGroup));
                }
            }

            /// <summary>
            /// Children that implement the extended updater also receive the animation binding;
            /// others get the call without it.
            /// </summary>
            void UpdateChildren(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup parentGroup, ObjectRunSpace runSpace, ContextStack animationContext, AnimationBinding binding)
            {
                foreach (KeyValuePair<IDisplayContainer, DisplayInstance> i in childInstances)
                {
                    IDisplayUpdater updater = i.Value as IDisplayUpdater;
                    if (updater != null)
                    {
                        updater.UpdateGraphics(reason, host, context, scale, GetGroup(parentGroup), runSpace, animationContext, binding);
                    }
                    else
                    {
                        i.Value.UpdateGraphics(reason, host, context, scale, GetGroup(parentGroup), runSpace, animationContext);
                    }
                }
            }

            void SyncPathChildren(IDisplayNode host, ChangeTracker tracker)
            {
                IDisplayContainer[] added = GetPathObjects().Except(pathChildren.Keys).ToArray();
                IDisplayContainer[] removed = pathChildren.Keys.Except(GetPathObjects()).ToArray();

                foreach (IDisplayContainer i in added)
                {
                    AddPathChild(i, host, tracker);
                }

                foreach (IDisplayContainer i in removed)
                {
                    RemovePathChild(i);
                }
            }

            /// <summary>
            /// Updates each path child and then places its group along the path. For example, a
            /// symbol with center x 0 and width 10 gives a shift of -5. An item whose box has
            /// center x 2 and size 2 then has near edge -2 and far edge -4, so with scale 1 the
            /// samplers get 2 and 4. The group sits midway between the two samples, faces from far
            /// to near, and takes the symbol scale; it is not placed when either sample is null.
            /// </summary>
            void UpdatePathChildren(UpdateReason reason, IDisplayNode host, ChangeTracker tracker, Vector3 scale, ObjectRunSpace runSpace, ContextStack animationContext)
            {
                if (pathChildren.Count == 0) return;
                var pathPoints = handler.LinearLayoutVertices;
                foreach (var i in pathChildren)
                {
                    var pair = i.Value;
                    pair.Instance().UpdateGraphics(reason, host, tracker, scale, pair.Group(), runSpace, animationContext);

                    if (pathPoints != null)
                    {
                        double shift = 0;
                        shift -= handler.Symbol?.GetCenter().x ?? 0;
                        shift -= (handler.Symbol?.GetWidth() ?? 0) / 2;

                        double nearEdge = i.Key.BoundingBox.Center.x + i.Key.BoundingBox.Size.x / 2 + shift;
                        double farEdge = i.Key.BoundingBox.Center.x - i.Key.BoundingBox.Size.x / 2 + shift;

                        PathSampler nearSampler = new PathSampler(pathPoints, true);
                        var nearest = nearSampler.SampleNext(-nearEdge * handler.SymbolScale.x);
                        PathSampler farSampler = new PathSampler(pathPoints, true);
                        var farthest = farSampler.SampleNext(-farEdge * handler.SymbolScale.x);

                        if (nearest != null && farthest != null)
                        {
                            Vector3 direction = nearest.Value.GetPosition() - farthest.Value.GetPosition();
                            Vector3 middle = farthest.Value.GetPosition() + direction * 0.5;
                            ((IVisualTransform)pair.Group()).MoveTo(middle);
                            pair.Group().SetOrientation(Quaternion.UprightOrientationFromDirection(direction));
                            pair.Group().SetScale(handler.SymbolScale);
                        }
                    }
                }
            }

            /// <summary>
            /// Entry point without a binding; forwards with an unset binding.
            /// </summary>
            public void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup parentGroup, ObjectRunSpace runSpace, ContextStack animationContext)
            {
                UpdateGraphics(reason, host, context, scale, parentGroup, runSpace, animationContext, AnimationBinding.Unset);
            }

            /// <summary>
            /// The symbol content is rebuilt on every update, but children are synced only when the
            /// symbol object or its model revision changes. Child offsets are refreshed only when
            /// the symbol center moves. Materials are applied last so they act on the content just
            /// rebuilt.
            /// </summary>
            public void UpdateGraphics(UpdateReason reason, IDisplayNode host, ChangeTracker context, Vector3 scale, DisplayGroup parentGroup, ObjectRunSpace runSpace, ContextStack animationContext, AnimationBinding binding)
            {
                if (handler.Symbol != null)
                {
                    if (builder != null)
                    {
                        builder.SetContent(handler.Symbol.BuildDisplay(host));
                    }

                    if (lastSymbol != handler.Symbol || lastRevision != handler.Symbol.GetModel().GetRevision())
                    {
                        this.SyncChildren(host, context, parentGroup);
                        this.SyncPathChildren(host, context);
                        lastSymbol = handler.Symbol;
                        lastRevision = handler.Symbol.GetModel().GetRevision();
                    }

                    Vector3 i = -handler.Symbol.GetCenter();
                    if (i != symbolOffset)
                    {
                        symbolOffset = i;

                        foreach (DisplayInstance j in childInstances.Values)
                        {
                            j.Offset = GetChildOffset();
                        }
                    }
                }

                ((IVisualTransform)builder)?.MoveTo(handler.Location + Offset);

                // Location, direction and scale apply only when the handler uses local parameters,
                // on the builder and also on the local group when one exists.
                if (handler.UseLocalParameters)
                {
                    Vector3 direction = handler.RotationDirection;
                    Vector3 symbolScale = handler.SymbolScale;

                    builder?.SetScaleAndDirection(symbolScale, direction);

                    if (localGroup != null)
                    {
                        ((IVisualTransform)localGroup).MoveTo(handler.Location + Offset);
                        localGroup.SetOrientation(handler.RotationOrientation);
                        localGroup.SetScale(symbolScale);
                    }
                }

                if (!isConstructing)
                {
                    UpdateChildren(reason, host, context, scale, parentGroup, runSpace, animationContext, binding);
                }

                UpdatePathChildren(reason, host, context, scale, runSpace, animationContext);

                handler.UpdateMaterials(builder, host, this);
            }

            /// <summary>
            /// With a parent group the builder and local group are removed from it. Otherwise their
            /// endpoints are linked. Both fields are then cleared, so TopLevelDisplays no longer
            /// yields them.
            /// </summary>
            public void DestroyGraphics(DisplayGroup parentGroup)
            {
                foreach (KeyValuePair<IDisplayContainer, DisplayInstance> i in childInstances)
                {
                    i.Value.DestroyGraphics(GetGroup(parentGroup));
                }
                childInstances.Clear();

                foreach (KeyValuePair<IDisplayContainer, ChildDisplayPair> i in pathChildren)
                {
                    i.Value.Instance().DestroyGraphics(i.Value.Group());
                    ((IVisualTransform)i.Value.Group()).LinkEndpoint();
                }
                pathChildren.Clear();

                if (parentGroup != null)
                {
                    if (builder != null)
                    {
                        parentGroup.RemoveChild(builder);
                    }

                    if (localGroup != null)
                    {
                        parentGroup.RemoveChild(localGroup);
                    }
                }
                else
                {
                    if (builder != null)
                    {
                        ((IVisualTransform)builder).LinkEndpoint();
                    }

                    if (localGroup != null)
                    {
                        ((IVisualTransform)localGroup).LinkEndpoint();
                    }
                }

                builder = null;
                localGroup = null;
            }

            /// <summary>
            /// With a local group, children live inside it, so only the builder and the group are
            /// yielded. Without one, every child's top-level displays and every path group are
            /// yielded directly.
            /// </summary>
            public IEnumerable<IVisualTransform> TopLevelDisplays
            {
                get
                {
                    if (builder != null) yield return builder;
                    if (localGroup != null)
                    {
                        yield return localGroup;
                    }
                    else
                    {
                        foreach (IVisualTransform i in childInstances.Values.SelectMany(i => i.TopLevelDisplays))
                        {
                            yield return i;
                        }

                        foreach (ChildDisplayPair i in pathChildren.Values)
                        {
                            yield return i.Group();
                        }
                    }
                }
            }

            /// <summary>
            /// Setting the offset pushes a recalculated offset to every child, since child offsets
            /// include it when there is no local group.
            /// </summary>
            public Vector3 Offset
            {
                get { return offset; }
                set
                {
                    offset = value;
                    foreach (DisplayInstance i in childInstances.Values)
                    {
                        i.Offset = GetChildOffset();
                    }
                }
            }

            /// <summary>
            /// In linear layout mode only the path children are listed. Otherwise the child
            /// displays are followed by the symbol's own displays.
            /// </summary>
            public IEnumerable<DisplayInstance> ChildDisplays
            {
                get
                {
                    if (handler.LinearLayoutVertices != null) return pathChildren.Values.Select(i => i.Instance());
                    else return childInstances.Values.Concat(handler.Symbol?.GetDisplays() ?? Enumerable.Empty<DisplayInstance>());
                }
            }

            IPositionable GetGroupSource()
            {
                IPositionable i = linearGroupSource ?? Source;
                return i;
            }

            public IDisplayContainer Source
            {
                get { return handler.NotifyObject; }
            }

            /// <summary>
            /// Combines the handler's non-null override materials with the materials applied by
            /// nested displays: path children in linear mode, or the symbol's displays and the
            /// child displays otherwise.
            /// </summary>
            public IEnumerable<IMaterial> AppliedMaterials
            {
                get
                {
                    IEnumerable<IMaterial> i = handler.SurfaceMaterials.Where(i1 => i1.nestedDecoration != null).Select(i1 => i1.nestedDecoration.GetMaterial(null)).Where(j => j != null);
                    if (handler.LinearLayoutVertices != null) return i.Concat(pathChildren.Values.Select(j => j.Instance()).SelectMany(j => j.AppliedMaterials ?? Enumerable.Empty<IMaterial> ()));
                    return i.Concat(handler.Symbol?.GetDisplays().SelectMany(j => j.AppliedMaterials ?? Enumerable.Empty<IMaterial>()) ?? Enumerable.Empty<IMaterial>()).Concat(childInstances.Values.SelectMany(j => j.AppliedMaterials ?? Enumerable.Empty<IMaterial>()));
                }
            }

            /// <summary>
            /// Non-static objects are placed under the local group, so that group is reported as
            /// their container when it exists. GetDisplaysAlongPath uses the answer to pick a
            /// display for the next path element.
            /// </summary>
            public IVisualTransform TopLevelDisplayThatContains(IDisplayContainer item)
            {
                if (localGroup != null && !Experimentation.Symbol.IsStaticObject(item))
                {
                    return localGroup;
                }
                return null;
            }

            /// <summary>
            /// Keeps a path child's display instance together with the group that positions it
            /// along the path.
            /// </summary>
            struct ChildDisplayPair
            {
                readonly DisplayInstance instance;
                readonly DisplayGroup group;

                public ChildDisplayPair(DisplayInstance displayInstance, DisplayGroup displayGroup)
                {
                    instance = displayInstance;
                    group = displayGroup;
                }

                public readonly DisplayInstance Instance()
                {
                    return instance;
                }

                public readonly DisplayGroup Group()
                {
                    return group;
                }
            }
        }

        /// <summary>
        /// Adapts a SymbolInstance to the handler interface: no linear layout, local parameters
        /// always on, and changes reported to the interaction owner when one is set.
        /// </summary>
        class SymbolInstanceContext : SymbolHandler
        {
            readonly SymbolInstance owner;

            public SymbolInstanceContext(SymbolInstance instance)
            {
                owner = instance;
            }

            public Vector3 Location
            {
                get { return owner.GetCenterPoint(); }
            }

            public List<Vector3> LinearLayoutVertices
            {
                get { return null; }
            }

            public IDisplayContainer NotifyObject
            {
                get { return owner.InteractionOwner ?? owner; }
            }

            public Vector3 RotationDirection
            {
                get { return owner.GetRotationDirection(); }
            }

            public Quaternion RotationOrientation
            {
                get { return owner.GetRotation(); }
            }

            public bool UseLocalParameters
            {
                get { return true; }
            }

            public bool IsAnimated
            {
                get { return owner.IsAnimated; }
            }

            public IEnumerable<SurfacePathDecoration> SurfaceMaterials
            {
                get { return owner.rliSurfaceMaterials; }
            }

            public Symbol Symbol
            {
                get { return owner.Symbol; }
            }

            public Vector3 SymbolScale
            {
                get { return owner.GetScale(); }
            }

            public void UpdateMaterials(DisplayBuilder graphic, IDisplayNode host, DisplayInstance instance)
            {
                owner.ApplyMaterials(graphic, host, instance);
            }
        }

        /// <summary>
        /// Serialized form of the material state: the XML, the distinct materials it references,
        /// and the number of overrides at capture time.
        /// </summary>
        struct CachedFragment
        {
            public string Xml;
            public MaterialBase[] Materials;
            public int Count;
        }

        /// <summary>
        /// Everything a SymbolDisplayGroup reads from its source. LinearLayoutVertices being
        /// non-null switches the display into path layout mode.
        /// </summary>
        internal interface SymbolHandler
        {
            bool UseLocalParameters
            {
                get;
            }

            bool IsAnimated
            {
                get;
            }

            Symbol Symbol
            {
                get;
            }

            Vector3 Location
            {
                get;
            }

            List<Vector3> LinearLayoutVertices
            {
                get;
            }

            void UpdateMaterials(DisplayBuilder graphic, IDisplayNode host, DisplayInstance instance);

            Vector3 RotationDirection
            {
                get;
            }

            Vector3 SymbolScale
            {
                get;
            }

            Quaternion RotationOrientation
            {
                get;
            }

            IEnumerable<SurfacePathDecoration> SurfaceMaterials
            {
                get;
            }

            IDisplayContainer NotifyObject
            {
                get;
            }
        }
    }
}
