namespace Behaviors
{
    /// <summary>
    /// A renderer's small coloured marker shown at the cursor while a tool picks points.
    /// </summary>
    internal interface IMarkerVisual : Expressions.IColorable
    {
    }
}
