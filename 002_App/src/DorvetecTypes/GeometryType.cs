namespace DorvetecTypes
{
    /// <summary>
    /// The kind of a geometry piece. It is stored as a 32-bit number at the start of each piece.
    /// </summary>
    internal enum GeometryType
    {
        Triangles = 0,
        Mesh = 1,
    }
}
