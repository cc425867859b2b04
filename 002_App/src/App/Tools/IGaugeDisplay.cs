/*
 * Gauge visual: one layout call sets the geometry, slice count, text, side and scale, and
 * SetGaugeValue then updates the value separately.
 */
using EvlaRex;

namespace App.Tools
{
    internal interface IGaugeDisplay : App.Geometry.IVisualTransform
    {
        void SetGaugeLayout(double three0, double three1, double three2, double three3, double three4, int numSlices, string text,
            App.Geometry.VisualSide light, double scale);

        //
        // Provides access to the individual properties.
        //
        double LinkEndpoint { get; }
        void SetGaugeValue(double value);
    }
}
