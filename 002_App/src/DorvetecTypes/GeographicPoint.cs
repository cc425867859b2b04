using System.Globalization;

namespace DorvetecTypes
{
    /// <summary>
    /// A place on the earth in degrees: latitude north positive, longitude east positive.
    /// </summary>
    internal struct GeographicPoint
    {
        public GeographicPoint(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}", Latitude, Longitude);
    }
}
