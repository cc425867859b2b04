using App.Geometry;

namespace Expressions
{
    /// <summary>
    /// A renderer's text node (labels). Supplied by IDisplayNode.
    /// </summary>
    internal interface GraphicsNode : IVisualTransform
    {
        void SetText(string text);
    }
}
