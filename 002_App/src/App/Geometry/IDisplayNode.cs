/*
 * Disposable display node with many accessors that return renderers, expressions, tool displays
 * and geometry handles, plus lookups by key, by bounds, by rays and by a 3D position. Callers can
 * register and remove change listeners, which receive an IDisplayNode argument. The node can also
 * render a thumbnail at a requested size and exposes three related objects as properties.
 */
namespace App.Geometry
{
    internal interface IDisplayNode : System.IDisposable
    {
        /// <summary>
        /// Lookups: by query key to one anchor, and by bounds or ray pair to arrays of child
        /// holders.
        /// </summary>
        DisplayAnchor FindByKey(RayQuery query);
        DisplayNodeHolder[] GetChildrenFor(BoundsHolder bounds);
        DisplayNodeHolder[] GetChildrenOf(RayPair rays);
        Expressions.Outline GetOutline();
        Expressions.Outline GetOutlineSnapshot();

        /// <summary>
        /// Both position queries take a vector: one returns a mover at that point and the other the
        /// nearest transform.
        /// </summary>
        IVisualMover GetPointAt(DorvetecTypes.Vector3 V);
        IVisualTransform GetNearestDisplay(DorvetecTypes.Vector3 V);

        Visuals.IPolylineRenderer GetTransform();
        Expressions.Ellipse GetWorldTransform();
        Expressions.Ellipse GetLocalTransform();
        Visuals.IShapeRenderer GetMaterialSet();
        Visuals.IShapeRenderer GetSelectionState();
        Visuals.IShapeRenderer GetHighlightState();
        Expressions.CollisionShape GetCollisionShape();
        Visuals.IShapeRenderer GetSnapState();
        Expressions.CollisionShape GetLayerInfo();
        Expressions.Ellipse GetRenderState();
        Expressions.GraphicsNode GetFaceList();
        /// <summary>
        /// Unlike the getters around it, this one takes a transform argument and returns a graphics
        /// node.
        /// </summary>
        Expressions.GraphicsNode AttachDisplay(IVisualTransform associatedDisplayable);
        Expressions.GraphicsNode GetParentDisplay();
        Expressions.GraphicsNode GetChildDisplays();
        Expressions.Indicator GetAnimator();
        App.Tools.ILabelDisplay GetIconInfo();
        Expressions.DisplayGroup GetStyle();
        IVisualSession GetSourceInfo();
        Expressions.DisplayBuilder GetBoundaryGroup();
        Expressions.GraphicsTarget GetLabelInfo();
        /// <summary>
        /// Builds a geometry handle from a source instead of reading existing state.
        /// </summary>
        GeometryHandle CreateGeometry(DorvetecTypes.IGeometrySource source);
        /// <summary>
        /// Each getter from here on returns a specific App.Tools display interface, and the return
        /// type, not the method name, tells which one. For example, GetOpacity yields an
        /// ICylinderDisplay.
        /// </summary>
        App.Tools.ILinkDisplay GetMeshInfo();
        App.Tools.IConnectorDisplay GetSubpartInfo();
        App.Tools.IBoxDisplay GetTextureInfo();
        App.Tools.ITimeSeriesDisplay GetBoundingRegion();
        App.Tools.IBarChartDisplay GetShadowInfo();
        App.Tools.IStatusChartDisplay GetMaterialInfo();
        App.Tools.ICylinderDisplay GetOpacity();
        App.Tools.IGaugeDisplay GetDisplayBounds();
        App.Tools.IStackedBarDisplay GetAnchor();
        App.Tools.IToggleDisplay GetRotationInfo();

        IMaterialFactory ParentGroup { get; }
        /// <summary>
        /// Produces an image of the node at the requested width and height.
        /// </summary>
        System.Drawing.Image RenderThumbnail(int width, int height);
        ISkySettings ChildrenCollection { get; }
        IVisualPlacement ActionQueue { get; }

        void AddChangedListener(System.Action<IDisplayNode> listener);
        void RemoveChangedListener(System.Action<IDisplayNode> listener);
    }
}
