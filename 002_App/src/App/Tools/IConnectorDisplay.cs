/*
 * Connector visual drawn between two 3D points at a given line width.
 */
namespace App.Tools
{
    internal interface IConnectorDisplay : App.Geometry.IVisualTransform
    {
        void SetConnectorPoints(DorvetecTypes.Vector3 from, DorvetecTypes.Vector3 to, double lineWidth);
    }
}
