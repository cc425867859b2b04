using App.Geometry;

namespace Expressions
{
    /// <summary>
    /// A renderer's small image with an optional caption (breakpoint marks, label images).
    /// Supplied by IDisplayNode.GetAnimator.
    /// </summary>
    internal interface Indicator : IVisualTransform
    {
        void SetContent(System.Drawing.Image image, string text);
    }
}
