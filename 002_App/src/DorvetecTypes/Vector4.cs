namespace DorvetecTypes
{
    /// <summary>
    /// Four components, as stored for a vertex tangent: x, y, z give the direction and w the
    /// handedness.
    /// </summary>
    internal struct Vector4
    {
        public double x;
        public double y;
        public double z;
        public double w;

        public Vector4(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }
}
