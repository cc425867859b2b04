namespace GalteZa
{
    /// <summary>
    /// A point in the facility, in meters.
    /// </summary>
    public struct FacilityLocation
    {
        public FacilityLocation(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        /// <summary>
        /// The offset that leads from <paramref name="from"/> to <paramref name="to"/>.
        /// </summary>
        public static FacilityDirection operator -(FacilityLocation to, FacilityLocation from)
        {
            return new FacilityDirection(to.X - from.X, to.Y - from.Y, to.Z - from.Z);
        }

        /// <summary>
        /// The point reached by moving <paramref name="location"/> by <paramref name="offset"/>.
        /// </summary>
        public static FacilityLocation operator +(FacilityLocation location, FacilityDirection offset)
        {
            return new FacilityLocation(location.X + offset.dX, location.Y + offset.dY, location.Z + offset.dZ);
        }
    }
}
