/*
 * Draws a flow line for a moving object. The line is a polyline along the link the object stands
 * on, or the link it is tracked toward, and it is textured with a colour material. Its dash offset
 * is the fractional part of the last load position divided by capacity. A point set is taken from
 * the owning host's path vertices. The constructor resolves the item style from the element
 * definition and ties the drawing to the object through an ObjectMarker. UpdateGraphics runs
 * repeatedly and reuses the cached path points until the width changes.
 */
using App.Geometry;
using Behaviors;
using Buffers;
using Decorations;
using Experimentation;
using Expressions;
using Nodes;
using DorvetecTypes;
using Storage;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Textures;
using Visuals;

namespace App.Tools
{
  internal class FlowLineDisplay : DisplayInstance
  {
    /// <summary>
    /// Host whose path vertices become the drawing's point set on every update.
    /// </summary>
    private DisplayHost owner;
    /// <summary>The key we're graphing.</summary>
    private ObjectRunSpace runSpace;
    private IShapeRenderer drawing;
    /// <summary>
    /// Style looked up from the element definition; when it is null, UpdateGraphics falls back to
    /// the default flow colour.
    /// </summary>
    private DataSourceInfo itemStyle;
    private Vector3 offset;
    /// <summary>The last calculated perimeter.  We don't want to recalculate the
    /// path points if it hasn't changed.</summary>
    private double lastPerimeter = -1;
    public FlowLineDisplay(DisplayHost owner, IDisplayNode display2d, ChangeTracker display, ObjectRunSpace runSpace)
    {
      this.owner = owner;
      this.runSpace = runSpace;
      this.itemStyle = NetworkModelView.FindView(this.runSpace.ElementDefinition as IExportContext2);
      this.drawing = display2d.GetMaterialSet();
      (drawing as IVisualTransform).SetEndpoint((IPositionable)new ObjectMarker(runSpace));
    }
    /// <summary>
    /// A black drawn colour inverts the mask: mask (255,0,100) gives (0,255,155). Any other colour
    /// multiplies per channel: drawn (255,128,0) with mask (200,200,200) gives (200,100,0).
    /// Color.FromArgb with three channels makes the result opaque, so the mask's alpha is dropped.
    /// </summary>
    private static Color ApplyMask(Color drawnColor, Color maskingColor)
    {
      if (drawnColor.R == 0 && drawnColor.G == 0 && drawnColor.B == 0)
        return Color.FromArgb(
          (int)(255.0 * (1 - maskingColor.R / 255.0)),
          (int)(255.0 * (1 - maskingColor.G / 255.0)),
          (int)(255.0 * (1 - maskingColor.B / 255.0)));
      return Color.FromArgb(
        (int)(drawnColor.R * maskingColor.R / 255.0),
        (int)(drawnColor.G * maskingColor.G / 255.0),
        (int)(drawnColor.B * maskingColor.B / 255.0));
    }
    /// <summary>
    /// Tinted materials shared by all instances and keyed by colour; entries are added on first use
    /// and never removed in this class.
    /// </summary>
    private static readonly Dictionary<Color, TextureMaterial> flowColors = new Dictionary<Color, TextureMaterial>();
    private static Bitmap flowCategoryBitmap = global::Localization.ResourceStrings.FlowCategoryImage();
    /// <summary>
    /// Tints the flow category image pixel by pixel through ApplyMask and caches the material, so
    /// each colour's bitmap is built once and later calls return the same material.
    /// </summary>
    private static TextureMaterial GetFlowColorMaterial(Color color)
    {
      TextureMaterial im = null;
      if (!flowColors.TryGetValue(color, out im))
      {
        Bitmap bitmap = new Bitmap(flowCategoryBitmap.Width, flowCategoryBitmap.Height);
        for (int x = 0; x < flowCategoryBitmap.Width; x++)
          for (int y = 0; y < flowCategoryBitmap.Height; y++)
            bitmap.SetPixel(x, y, ApplyMask(color, flowCategoryBitmap.GetPixel(x, y)));
        im = TextureMaterial.FromBitmap(bitmap, "FlowColorMaterial::" + color.ToString());
        flowColors[color] = im;
      }
      return im;
    }
    public void UpdateGraphics(UpdateReason reason, IDisplayNode display2d, ChangeTracker display, Vector3 scale, DisplayGroup ry, ObjectRunSpace k, ContextStack f)
    {
      // Both sizes feed DrawPolyline; drawingHeight is replaced by the pending link's width when
      // the object is tracked onto that link.
      var drawingHeight = runSpace.SizeWidth();
      var perimeter = runSpace.SizeHeight();

      MaterialBase category = null;
      // With a style, the symbol snapshot's FlowDecoration is used, and a plain colour material is
      // turned into a tinted bitmap material; a snapshot without an element leaves category null,
      // so no material is applied.
      if (itemStyle != null)
      {
        var m = itemStyle.GetSymbolSnapshot(runSpace, runSpace.CurrentParentObjectRunSpace, -1).Element;
        if (m != null)
          category = m.FlowDecoration;
        var itemColor = category as ColorMaterial;
        if (itemColor != null)
          category = GetFlowColorMaterial(itemColor.Color);
      }
      else
        category = GetFlowColorMaterial(Symbol.FlowColor);
      if (category != null)
      {
        var fm = category.GetMaterial(display2d.ParentGroup);
        // The material goes to subpart 0, and only when the drawing accepts per-subpart materials.
        if (drawing is ISubpartMaterialApplier)
          (drawing as ISubpartMaterialApplier).ApplyMaterial(null, 0, fm);
      }
      var clr = Color.White;
      uint argb = (uint)clr.ToArgb();
      double dashOffset = 0;

      // Draw a path.
      var path = (runSpace as TravelingEntity);
      if (path != null)
      {

        // When neither case holds, lastPathPoints from an earlier call, or null, is drawn
        // unchanged.
        if ((path.GetTailLink() != null && path.IsStandingOnLink()) ||
          ((path.GetPendingLink() != null && path.IsTracked())))
        {
          double val = 0;
          // A tracked pending link takes priority over the tail link, both for capacity and for
          // the shape below.
          if (path.GetPendingLink() != null && path.IsTracked())
          {
            drawingHeight = ((ObjectRunSpace)path.GetPendingLink()).SizeWidth();
            val = ((ObjectRunSpace)path.GetPendingLink()).SizeWidth() * ((ObjectRunSpace)path.GetPendingLink()).SizeHeight();
          }
          else
            val = path.GetVolumeCapacity();
          // Only the fractional part is kept, negated: load 7.5 over capacity 2 gives 3.75, so
          // dashOffset is -0.75.
          double val2 = path.GetLastLoadAt() / val;
          dashOffset = -(val2 - (int)val2);

          // lastPerimeter holds the last drawingHeight, so the extrusion is rebuilt only when that
          // width changes or nothing is cached yet.
          if (this.lastPathPoints == null || drawingHeight != this.lastPerimeter)
          {
            // Only recreate this every time there's a new perimeter.  This way, we don't have to constantly
            // create and destroy links that aren't changing.
            this.lastPerimeter = drawingHeight;
            PointF[] points = null;
            if (path.IsTracked() && path.GetPendingLink() != null)
              points = path.GetPendingLink().ShapeApproximation(drawingHeight);
            else
              points = path.GetTailLink().ShapeApproximation(drawingHeight);
            if (points != null && points.Length > 1)
            {
              var points1 = new Extrusion();
              this.lastPathPoints = new List<Extrusion> { points1 };
              Extrusion.Surface points2 = new Extrusion.Surface();
              points1.GetSurfaces().Add(points2);
              foreach (var l in points)
                points2.Add(l);
            }
          }
        }
      }
      // Drawn on every call, whether or not the path points were rebuilt.
      this.drawing.DrawPolyline(perimeter, EvlaRex.LineStyle.Solid, argb, this.lastPathPoints, 1, VisualKind.Kind0, drawingHeight, dashOffset, true);
      var pts0 = new List<Vector3>();
      foreach (var pt in owner.GetPathVertices())
      {
        // Each host vertex is raised by 0.001 on Y above its own position.
        pts0.Add(PointFormatter.ToVector(pt) + new Vector3(0, 0.001, 0));
      }
      ((IDrawable)this.drawing).SetPoints(pts0);
    }
    /// <summary>The path points last drawn.</summary>
    private List<Extrusion> lastPathPoints;
    /// <summary>Destroy the graphics.</summary>
    /// <param name="ry">Group we're removing this object from, if not null.</param>
    public void DestroyGraphics(DisplayGroup ry)
    {
      // Without a group, the drawing is released through LinkEndpoint; nulling drawing makes a
      // second call do nothing.
      if (drawing != null)
      {
        if (ry != null)
          ry.RemoveChild(drawing as IVisualTransform);
        else
          (drawing as IVisualTransform).LinkEndpoint();
        drawing = null;
      }
    }
    public IEnumerable<IVisualTransform> TopLevelDisplays
    {
      get
      {
        yield return drawing as IVisualTransform;
      }
    }
    public Vector3 Offset { get { return offset; } set { offset = value; } }
    public IEnumerable<DisplayInstance> ChildDisplays
    {
      // These members return null rather than empty sequences.
      get { return null; }
    }
    public IDisplayContainer Source { get { return null; } }
    public IEnumerable<IMaterial> AppliedMaterials { get { return null; } }
  }
}
