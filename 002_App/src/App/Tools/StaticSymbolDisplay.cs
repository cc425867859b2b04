/*
 * Shows an object as a symbol chosen by a NetworkModelView and scaled to the object's size. The
 * constructor takes a style group from the display node and ties it to the object through an
 * ObjectMarker. Inside that group it places a boundary group, filled with the symbol's display
 * when the view supplies one. UpdateGraphics only rescales the group, and DestroyGraphics detaches
 * it.
 */
using App.Geometry;
using Behaviors;
using Experimentation;
using Expressions;
using DorvetecTypes;
using Storage;
using System.Collections.Generic;
using Textures;

namespace App.Tools
{
  internal class StaticSymbolDisplay : DisplayInstance
  {
    private ObjectRunSpace key;
    private DisplayGroup drawing;
    private Symbol flowMaterialCategory;
    private Vector3 offset;
    private Vector3 scale = Vector3.UNIT_SCALE;
    public StaticSymbolDisplay(IDisplayNode display2d, ChangeTracker display, ObjectRunSpace key)
    {
      this.key = key;
      drawing = display2d.GetStyle();
      (drawing as IVisualTransform).SetEndpoint((IPositionable)new ObjectMarker(key));
      DisplayBuilder group = display2d.GetBoundaryGroup();
      // If display is not a NetworkModelView or has no symbol, the boundary group is still added
      // but stays empty, and flowMaterialCategory stays null, so updates do nothing.
      if (display is NetworkModelView)
      {
        var fmc = (display as NetworkModelView).GetSymbolFor(key);
        if (fmc != null)
        {
          this.flowMaterialCategory = fmc;
          group.SetContent(fmc.BuildDisplay(display2d));
        }
      }
      drawing.AddChild((IVisualTransform)group);
    }
    public void UpdateGraphics(UpdateReason reason, IDisplayNode display2d, ChangeTracker display, Vector3 scale, DisplayGroup ry, ObjectRunSpace k, ContextStack f)
    {
      // flowMaterialCategory is set only when the view returned a symbol; without one there is
      // nothing to scale. The result is divided by the parent scale so the symbol's world
      // size follows the object's own size.
      if (flowMaterialCategory == null)
        return;
      Vector3 newScale = flowMaterialCategory.ComputeScale(key.SizeLength(), key.SizeHeight(), key.SizeWidth()) / scale;
      // SetScale is called only on change; scale starts at unit scale, so a first result equal to
      // unit scale is not sent.
      if (newScale != this.scale)
      {
        this.scale = newScale;
        drawing.SetScale(this.scale);
      }
    }
    public void DestroyGraphics(DisplayGroup ry)
    {
      if (drawing != null)
      {
        if (ry != null)
          ry.RemoveChild(drawing as IVisualTransform);
        else
          (drawing as IVisualTransform).LinkEndpoint();
        // After this, TopLevelDisplays yields null and a repeated call does nothing.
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
      get { return null; }
    }
    public IDisplayContainer Source { get { return null; } }
    public IEnumerable<IMaterial> AppliedMaterials { get { return null; } }
  }
}
