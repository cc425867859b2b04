/*
 * Link visual whose endpoint is a geometry handle, read through a property and written through a
 * setter, with points and label set by separate calls.
 */
namespace App.Tools
{
    internal interface ILinkDisplay : App.Geometry.IVisualTransform
    {
        App.Geometry.GeometryHandle LinkEndpoint { get; }
        void SetLinkEndpoint(App.Geometry.GeometryHandle value);
        void SetLinkPoints(double Q, double Y);
        void SetLinkLabel(string three0, double three1, bool three2);
    }
}
