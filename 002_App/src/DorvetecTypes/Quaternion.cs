using System;
using System.Globalization;

namespace DorvetecTypes
{
    /// <summary>
    /// A rotation. Forward is -Z and up is +Y; yaw turns about +Y, pitch about +X and roll about
    /// +Z, applied in that order.
    /// </summary>
    internal struct Quaternion
    {
        public double w;
        public double x;
        public double y;
        public double z;

        public static readonly Quaternion IDENTITY = new Quaternion(1.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// Turns a model that faces +X so that it faces -Z, a quarter turn about +Y.
        /// </summary>
        public static readonly Quaternion ROTATEFROMXFORWARDTOZFORWARD = new Quaternion(new Radian(Math.PI / 2.0), Vector3.UNIT_Y);

        public Quaternion(double w, double x, double y, double z)
        {
            this.w = w;
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// A turn of <paramref name="angle"/> about <paramref name="axis"/>, which must have unit
        /// length.
        /// </summary>
        public Quaternion(Radian angle, Vector3 axis)
        {
            double half = 0.5 * angle.ValueRadians;
            double sin = Math.Sin(half);
            w = Math.Cos(half);
            x = sin * axis.x;
            y = sin * axis.y;
            z = sin * axis.z;
        }

        /// <summary>
        /// Yaw, pitch and roll in radians, applied yaw first.
        /// </summary>
        public static Quaternion FromRadians(double yaw, double pitch, double roll)
        {
            return new Quaternion(new Radian(yaw), Vector3.UNIT_Y) * new Quaternion(new Radian(pitch), Vector3.UNIT_X) * new Quaternion(new Radian(roll), Vector3.UNIT_Z);
        }

        /// <summary>
        /// Heading, pitch and roll in degrees. Heading turns clockwise seen from above, from -Z
        /// towards +X, as Direction3D measures azimuth; pitch raises the nose.
        /// </summary>
        public static Quaternion FromAngles(double heading, double pitch, double roll)
        {
            return FromRadians(-heading * Math.PI / 180.0, pitch * Math.PI / 180.0, roll * Math.PI / 180.0);
        }

        /// <summary>
        /// Faces along <paramref name="direction"/> without roll, so the model's up stays in the
        /// vertical plane through the direction. A zero direction gives no rotation.
        /// </summary>
        public static Quaternion UprightOrientationFromDirection(Vector3 direction)
        {
            double length = direction.Length;
            if (length < 1e-12)
            {
                return IDENTITY;
            }
            double yaw = Math.Atan2(-direction.x, -direction.z);
            double pitch = Math.Asin(Math.Max(-1.0, Math.Min(1.0, direction.y / length)));
            return FromRadians(yaw, pitch, 0.0);
        }

        /// <summary>
        /// The turn about +Y that this rotation contains.
        /// </summary>
        public Radian Yaw
        {
            get
            {
                double tx = 2.0 * x;
                double ty = 2.0 * y;
                double tz = 2.0 * z;
                return new Radian(Math.Atan2(tz * x + ty * w, 1.0 - (tx * x + ty * y)));
            }
        }

        /// <summary>
        /// Scales to unit length.
        /// </summary>
        public void Normalise()
        {
            double factor = 1.0 / Math.Sqrt(w * w + x * x + y * y + z * z);
            w *= factor;
            x *= factor;
            y *= factor;
            z *= factor;
        }

        /// <summary>
        /// The opposite rotation; a zero quaternion gives zero.
        /// </summary>
        public Quaternion Inverse()
        {
            double norm = w * w + x * x + y * y + z * z;
            if (norm > 0.0)
            {
                double inverse = 1.0 / norm;
                return new Quaternion(w * inverse, -x * inverse, -y * inverse, -z * inverse);
            }
            return new Quaternion(0.0, 0.0, 0.0, 0.0);
        }

        public void ToAngleAxis(out Radian angle, out Vector3 axis)
        {
            double squaredLength = x * x + y * y + z * z;
            if (squaredLength > 0.0)
            {
                angle = new Radian(2.0 * Math.Acos(Math.Max(-1.0, Math.Min(1.0, w))));
                double inverse = 1.0 / Math.Sqrt(squaredLength);
                axis = new Vector3(x * inverse, y * inverse, z * inverse);
            }
            else
            {
                angle = new Radian(0.0);
                axis = Vector3.UNIT_X;
            }
        }

        public static Quaternion operator *(Quaternion left, Quaternion right)
        {
            return new Quaternion(
                left.w * right.w - left.x * right.x - left.y * right.y - left.z * right.z,
                left.w * right.x + left.x * right.w + left.y * right.z - left.z * right.y,
                left.w * right.y + left.y * right.w + left.z * right.x - left.x * right.z,
                left.w * right.z + left.z * right.w + left.x * right.y - left.y * right.x);
        }

        /// <summary>
        /// Rotates a vector.
        /// </summary>
        public static Vector3 operator *(Quaternion rotation, Vector3 vector)
        {
            Vector3 axis = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 uv = axis.CrossProduct(vector);
            Vector3 uuv = axis.CrossProduct(uv);
            uv *= 2.0 * rotation.w;
            uuv *= 2.0;
            return vector + uv + uuv;
        }

        public static bool operator ==(Quaternion left, Quaternion right) => left.w == right.w && left.x == right.x && left.y == right.y && left.z == right.z;

        public static bool operator !=(Quaternion left, Quaternion right) => !(left == right);

        public override bool Equals(object obj) => obj is Quaternion other && this == other;

        public override int GetHashCode() => w.GetHashCode() ^ (x.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (z.GetHashCode() << 4);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Quaternion({0}, {1}, {2}, {3})", w, x, y, z);
    }
}
