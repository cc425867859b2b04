/*
 * Cylinder visual configured by one eight-argument layout call; after that its radius can be set
 * on its own.
 */
namespace App.Tools
{
    internal interface ICylinderDisplay : App.Geometry.IVisualTransform
    {
        void SetCylinderLayout(double three0, double three1, double three2, double three3, double three4, int three5, string three6, double three7);
        //
        // Provides access to the individual properties.
        //
        double LinkEndpoint { get; }
        void SetCylinderRadius(double value);
    }
}
