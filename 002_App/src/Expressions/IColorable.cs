namespace Expressions
{
    /// <summary>
    /// Extends IVisualTransform, so anything colourable can also be transformed.
    /// </summary>
    internal interface IColorable : App.Geometry.IVisualTransform
    {
        void SetColor(System.Drawing.Color color);
    }
}
