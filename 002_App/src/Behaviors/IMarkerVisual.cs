namespace Behaviors
{
    /// <summary>
    /// A renderer's small marker shown at the cursor while a tool picks points.
    /// </summary>
    internal interface IMarkerVisual
    {
        void SetColor(System.Drawing.Color color);
    }
}
