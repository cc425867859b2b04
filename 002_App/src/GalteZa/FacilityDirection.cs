namespace GalteZa
{
    /// <summary>
    /// A direction or offset in the facility: the change along each axis, in meters.
    /// </summary>
    public struct FacilityDirection
    {
        public FacilityDirection(double dX, double dY, double dZ)
        {
            this.dX = dX;
            this.dY = dY;
            this.dZ = dZ;
        }

        public double dX { get; }

        public double dY { get; }

        public double dZ { get; }
    }
}
