/*
 * Converts between latitude/longitude and flat local coordinates around a chosen centre, using the
 * Web Mercator projection onto a unit square. SetCenter projects the centre and sets scaleFactor,
 * the ratio of great-circle metres to projected metres over a half-degree step. Unit-square
 * offsets multiplied by EarthCircumference and scaleFactor then approximate metres near the
 * centre. World positions carry the x offset in x and the y offset in z, with y at zero. Separate
 * helpers convert to and from slippy-map tile coordinates at a zoom level.
 */
using System;
using DorvetecTypes;

namespace Expressions2
{
    internal class MercatorProjection
    {
        public const double DefaultLatitude = 40.539912;
        public const double DefaultLongitude = -80.180157;
        private const double HalfPi = 1.5707963267948966;
        private const double CenterOffset = 0.5;
        private const double SampleStepDegrees = 0.5;
        private const double NegativeInverseTwoPi = -0.15915494309189535;
        private const double InverseTwoPi = 0.15915494309189535;
        /// <summary>
        /// Latitude is clamped to this range before projection; it is the band that Web Mercator
        /// maps onto a square.
        /// </summary>
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;
        private const double EarthCircumference = 4.00032e+07;

        private GeographicPoint center;

        /// <summary>
        /// Starts at 1, but the constructor always replaces it through SetCenter.
        /// </summary>
        private double scaleFactor = 1;

        public GeographicPoint GetCenter()
        {
            return center;
        }

        public MercatorProjection()
        {
            SetCenter(new GeographicPoint(DefaultLatitude, DefaultLongitude));
        }

        private static double ToRadians(double degrees)
        {
            return degrees * 3.1415926535897931 / 180.0;
        }

        private static double ToDegrees(double radians)
        {
            return radians * 180.0 / 3.1415926535897931;
        }

        private static Vector2 ProjectToUnit(GeographicPoint point)
        {
            // Longitude -180..180 maps to x 0..1. Latitude passes through ln((1+sin)/(1-sin))/2,
            // so north gives smaller y and south larger y, and the clamp keeps the log finite.
            // Example: latitude 0, longitude 0 projects to 0.5, 0.5.
            double x = ToRadians(point.Longitude) * 0.15915494309189535 + 0.5;
            double sinLatitude = Math.Sin(ToRadians(Math.Min(85.05112878, Math.Max(-85.05112878, point.Latitude))));
            double y = 0.5 * Math.Log((1.0 + sinLatitude) / (1.0 - sinLatitude)) * -0.15915494309189535 + 0.5;
            return new Vector2(x, y);
        }

        private GeographicPoint UnprojectFromUnit(Vector2 unit)
        {
            // Inverts ProjectToUnit: latitude comes from atan(sinh(...)), and longitude works out
            // to (x - 0.5) times 360.
            double latitude = ToDegrees(Math.Atan(Math.Sinh((unit.y - 0.5) / -0.15915494309189535)));
            double longitude = ToDegrees(unit.x - 0.5) / 0.15915494309189535;
            return new GeographicPoint(latitude, longitude);
        }

        /// <summary>
        /// Each setter passes through here, so scaleFactor always matches the centre. Near the
        /// equator, the projected length and the great-circle length of the half-degree diagonal
        /// step nearly agree, giving a factor near 1. At 60 degrees the projected length is about
        /// twice as long, so the factor drops to about 0.5.
        /// </summary>
        public void SetCenter(GeographicPoint value)
        {
            center = value;
            Vector2 origin = ProjectToUnit(center);
            Vector2 delta = ProjectToUnit(new GeographicPoint(center.Latitude + 0.5, center.Longitude + 0.5)) - origin;
            var projectedDistance = delta.Length * 4.00032E+07;
            double scale = HaversineDistance(center.Latitude, center.Longitude, center.Latitude + 0.5, center.Longitude + 0.5) / projectedDistance;
            scaleFactor = scale;
        }

        public double GetLatitude()
        {
            return center.Latitude;
        }

        public void SetLatitude(double latitude)
        {
            SetCenter(new GeographicPoint(latitude, center.Longitude));
        }

        public double GetLongitude()
        {
            return center.Longitude;
        }

        public void SetLongitude(double longitude)
        {
            SetCenter(new GeographicPoint(center.Latitude, longitude));
        }

        public double DistanceBetween(GeographicPoint from, GeographicPoint to)
        {
            return HaversineDistance(from.Latitude, from.Longitude, to.Latitude, to.Longitude);
        }

        /// <summary>
        /// Great-circle distance in metres on a sphere of radius 6,371,000 m; using Atan2 of the
        /// two square roots keeps the angle stable for very close and for opposite points.
        /// </summary>
        private double HaversineDistance(double fromLatitude, double fromLongitude, double toLatitude, double toLongitude)
        {
            int earthRadius = 6371000;
            double fromLatitudeRadians = ToRadians(fromLatitude);
            double toLatitudeRadians = ToRadians(toLatitude);
            double deltaLatitude = ToRadians(toLatitude - fromLatitude);
            double deltaLongitude = ToRadians(toLongitude - fromLongitude);
            double haversine = Math.Sin(deltaLatitude / 2.0) * Math.Sin(deltaLatitude / 2.0) + Math.Cos(fromLatitudeRadians) * Math.Cos(toLatitudeRadians) * Math.Sin(deltaLongitude / 2.0) * Math.Sin(deltaLongitude / 2.0);
            double centralAngle = 2.0 * Math.Atan2(Math.Sqrt(haversine), Math.Sqrt(1.0 - haversine));
            return earthRadius * centralAngle;
        }

        public Vector3 ToWorldPosition(GeographicPoint point)
        {
            // Example: the centre itself maps to (0, 0, 0), and a point north of the centre has a
            // smaller unit y and therefore a negative z.
            double scale = 4.00032E+07 * scaleFactor;
            Vector2 origin = ProjectToUnit(center);
            Vector2 offset = (ProjectToUnit(point) - origin) * scale;
            return new Vector3(offset.x, 0.0, offset.y);
        }

        public GeographicPoint FromWorldPosition(Vector3 position)
        {
            double scale = 4.00032E+07 * scaleFactor;
            Vector2 origin = ProjectToUnit(center);
            // Inverts ToWorldPosition for the same centre: it divides by the scale, adds the
            // centre's unit position and unprojects.
            Vector2 unit = new Vector2(position.x, position.z) / scale + origin;
            return UnprojectFromUnit(unit);
        }

        public Vector2 WorldToOffset(Vector3 position)
        {
            double scale = 4.00032E+07 * scaleFactor;
            Vector2 plane = new Vector2(position.x, position.z);
            // OffsetToPlane already adds the centre's unit position, and 0.5 on each axis, rather
            // than the centre, is subtracted before scaling back.
            return (OffsetToPlane(plane) - new Vector2(0.5, 0.5)) * scale;
        }

        /// <summary>
        /// Divides by the scale and adds 0.5 per axis; PlaneToOffset then subtracts the centre's
        /// unit position and scales again. With the centre at latitude 0, longitude 0 (unit 0.5,
        /// 0.5), the input comes back unchanged.
        /// </summary>
        public Vector2 RescaleOffset(Vector2 offset)
        {
            double scale = 4.00032E+07 * scaleFactor;
            Vector2 plane = offset / scale;
            plane += new Vector2(0.5, 0.5);
            return PlaneToOffset(plane);
        }

        /// <summary>
        /// OffsetToPlane and PlaneToOffset are inverses for a given centre: a metre offset becomes
        /// a unit-square position and back.
        /// </summary>
        public Vector2 OffsetToPlane(Vector2 offset)
        {
            Vector2 origin = ProjectToUnit(center);
            double scale = 4.00032E+07 * scaleFactor;
            double x = origin.x + offset.x / scale;
            double y = origin.y + offset.y / scale;
            return new Vector2(x, y);
        }

        public Vector2 PlaneToOffset(Vector2 plane)
        {
            Vector2 origin = ProjectToUnit(center);
            double scale = 4.00032E+07 * scaleFactor;
            double planeX = plane.x;
            double planeY = plane.y;
            double x = (planeX - origin.x) * scale;
            double y = (planeY - origin.y) * scale;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Slippy-map formula: zoom z has 2^z tiles per axis, with x growing eastward and y
        /// southward. Example: latitude 0, longitude 0 at zoom 1 gives 1, 1.
        /// </summary>
        public Vector2 ToTileCoordinates(GeographicPoint point, int zoom)
        {
            float x = (float)((point.Longitude + 180.0) / 360.0 * (double)(1 << zoom));
            float y = (float)((1.0 - Math.Log(Math.Tan(point.Latitude * Math.PI / 180.0) + 1.0 / Math.Cos(point.Latitude * Math.PI / 180.0)) / 3.1415926535897931) / 2.0
                * (double)(1 << zoom));
            return new Vector2(x, y);
        }

        /// <summary>
        /// Inverts the tile formula for integer indices, so it returns the tile's north-west
        /// corner; the constant before Atan converts radians to degrees.
        /// </summary>
        public GeographicPoint FromTileCoordinates(int x, int y, int zoom)
        {
            double n = 3.1415926535897931 - 6.2831853071795862 * (double)y / Math.Pow(2.0, zoom);
            double longitude = (double)x / Math.Pow(2.0, zoom) * 360.0 - 180.0;
            return new GeographicPoint(57.29577951308232 * Math.Atan(Math.Sinh(n)), longitude);
        }
    }
}
