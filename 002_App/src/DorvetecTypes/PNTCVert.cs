namespace DorvetecTypes
{
    /// <summary>
    /// One mesh vertex: position, normal, texture coordinate and colour. ByteSize is its size on
    /// disk: eight floats and a packed colour.
    /// </summary>
    internal struct PNTCVert
    {
        public const int ByteSize = 36;

        public Vector3 Position;
        public Vector3 Normal;
        public ColourValue Color;
        public Vector2 TexCoord;

        public PNTCVert(Vector3 position, Vector3 normal, ColourValue color, Vector2 texCoord)
        {
            Position = position;
            Normal = normal;
            Color = color;
            TexCoord = texCoord;
        }
    }
}
