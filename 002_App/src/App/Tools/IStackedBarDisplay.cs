/*
 * Stacked bar visual: the layout sets shape, scale type and floor display, and values arrive as
 * material layers with a scale factor.
 */
namespace App.Tools
{
    internal interface IStackedBarDisplay : App.Geometry.IVisualTransform
    {
        void SetStackedBarLayout(double three0, double three1, double three2, EvlaRex.StackedBarShape shape,
            EvlaRex.StackedBarScaleType scaleType, EvlaRex.StackedBarFloorDisplayType floorDisplayType);

        void SetStackedBarValues(App.Geometry.MaterialLayer[] layers, double scale);
    }
}
