/*
 * Box visual set up by one layout call, with a string endpoint and a settable texture.
 */
namespace App.Tools
{
    internal interface IBoxDisplay : App.Geometry.IVisualTransform
    {
        void SetBoxLayout(double three0, double three1, double three2, uint three3, uint three4, double three5);

        string LinkEndpoint { get; }
        void SetBoxTexture(string value);
    }
}
