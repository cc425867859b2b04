/*
 * Wraps a run space as a fixed endpoint: the position is always zero, offsets are ignored, and the
 * tip shows the run space's name.
 */
using App.Geometry;
using Behaviors;
using DorvetecTypes;
using Storage;

namespace App.Tools
{
  internal class ObjectMarker : IPositionable, IObjectSource
  {
    private ObjectRunSpace runSpace;
    public ObjectMarker(ObjectRunSpace runSpace)
    {
      this.runSpace = runSpace;
    }
    public ObjectRunSpace GetRunSpace() { return runSpace; }
    public void Offset(Vector3 offset, ModeKind space) { }
    public Vector3 Position { get { return Vector3.ZERO; } }
    public string ObjectTip { get { return runSpace.Name; } }
  }
}
