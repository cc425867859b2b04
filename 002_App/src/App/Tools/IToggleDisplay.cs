/*
 * Toggle visual with a text and scale layout, a settable boolean state, and handlers that are
 * added or removed and receive the toggle display.
 */
namespace App.Tools
{
    internal interface IToggleDisplay : App.Geometry.IVisualTransform
    {
        void SetToggleLayout(double three0, double three1, double three2, string text, double scale);

        void SetToggleState(bool value);

        void AddToggleHandler(System.Action<IToggleDisplay> handler);
        void RemoveToggleHandler(System.Action<IToggleDisplay> handler);
    }
}
