/*
 * Node-style display for an object drawn from a node view. It passes a fixed alignment and a zero
 * offset to the base and turns off labels, indicators and static location updates. It resolves the
 * run space to the one it was built with and ties its group to the object through an ObjectMarker.
 */
using App.Geometry;
using App.Tools;
using DorvetecTypes;
using Storage;
using Textures;

namespace Nodes
{
  internal class ConnectorDisplay : NodeGraphicsDisplay
  {
    private ObjectRunSpace runSpace;
    public ConnectorDisplay(DataSourceInfo store, IDisplayNode display2d, ChangeTracker display, ObjectRunSpace runSpace) :
      base(store, display2d, display, VisualAlignment.Alignment0, Vector3.ZERO, false)
    {
      this.runSpace = runSpace;
      CreateAdditionalGraphics(display2d, display);
      (this.displayGroup as IVisualTransform).SetEndpoint((IPositionable)new ObjectMarker(runSpace));
    }

    protected override bool UseLabel { get { return false; } }
    protected override bool UseIndicator { get { return false; } }
    protected override bool DoStaticLocationUpdates { get { return false; } }
    protected override ObjectRunSpace GetRunSpace(ObjectRunSpace key)
    {
      return runSpace;
    }
    protected override ObjectRunSpace GetParentRunSpace(ObjectRunSpace key)
    {
      if (key != null)
        return key.CurrentParentObjectRunSpace;
      return null;
    }
  }
}
