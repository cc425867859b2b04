/*
 * Rectangle with settable width, length, center and rotation, plus a read-only change tracker and
 * interaction object.
 */
namespace Decorations
{
    internal interface IRectangleShape
    {
        double Width { get; set; }
        double Length { get; set; }
        DorvetecTypes.Vector3 Center { get; set; }
        double RectangleRotation { get; set; }
        App.Geometry.ChangeTracker Context { get; }
        App.Tools.IDisplayContainer InteractionObject { get; }
    }
}
