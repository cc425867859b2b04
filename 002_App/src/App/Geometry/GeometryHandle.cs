namespace App.Geometry
{
    /// <summary>
    /// The renderer's handle to geometry it built from a geometry source (IDisplayNode.CreateGeometry).
    /// Displays share it; disposing it frees the renderer's copy.
    /// </summary>
    internal interface GeometryHandle : System.IDisposable
    {
    }
}
