using System;
using System.Globalization;

namespace DorvetecTypes
{
    /// <summary>
    /// A point or direction in model space. Y is up; the fields are public so that readers can
    /// fill them one at a time.
    /// </summary>
    internal struct Vector3
    {
        public double x;
        public double y;
        public double z;

        public static readonly Vector3 ZERO = new Vector3(0.0, 0.0, 0.0);
        public static readonly Vector3 UNIT_X = new Vector3(1.0, 0.0, 0.0);
        public static readonly Vector3 UNIT_Y = new Vector3(0.0, 1.0, 0.0);
        public static readonly Vector3 UNIT_Z = new Vector3(0.0, 0.0, 1.0);
        public static readonly Vector3 NEGATIVE_UNIT_Y = new Vector3(0.0, -1.0, 0.0);
        public static readonly Vector3 NEGATIVE_UNIT_Z = new Vector3(0.0, 0.0, -1.0);
        public static readonly Vector3 UNIT_SCALE = new Vector3(1.0, 1.0, 1.0);

        public Vector3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public double Length => Math.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// True when the length is too small to give a direction.
        /// </summary>
        public bool IsZeroLength => x * x + y * y + z * z < 1e-06 * 1e-06;

        /// <summary>
        /// A unit-length copy; a zero vector stays zero.
        /// </summary>
        public Vector3 NormalisedCopy
        {
            get
            {
                Vector3 copy = this;
                copy.Normalise();
                return copy;
            }
        }

        private void Normalise()
        {
            double length = Length;
            if (length > 1e-08)
            {
                double inverse = 1.0 / length;
                x *= inverse;
                y *= inverse;
                z *= inverse;
            }
        }

        public double DotProduct(Vector3 other) => x * other.x + y * other.y + z * other.z;

        public Vector3 CrossProduct(Vector3 other) => new Vector3(y * other.z - z * other.y, z * other.x - x * other.z, x * other.y - y * other.x);

        /// <summary>
        /// The shortest rotation that turns this direction onto <paramref name="destination"/>.
        /// Opposite directions turn half a circle about an axis at right angles to them.
        /// </summary>
        public Quaternion GetRotationTo(Vector3 destination)
        {
            Vector3 from = NormalisedCopy;
            Vector3 to = destination.NormalisedCopy;
            double d = from.DotProduct(to);
            if (d >= 1.0)
            {
                return Quaternion.IDENTITY;
            }
            if (d < 1e-06 - 1.0)
            {
                Vector3 axis = UNIT_X.CrossProduct(from);
                if (axis.IsZeroLength)
                {
                    axis = UNIT_Y.CrossProduct(from);
                }
                axis.Normalise();
                return new Quaternion(new Radian(Math.PI), axis);
            }
            double s = Math.Sqrt((1.0 + d) * 2.0);
            double inverse = 1.0 / s;
            Vector3 c = from.CrossProduct(to);
            Quaternion q = new Quaternion(s * 0.5, c.x * inverse, c.y * inverse, c.z * inverse);
            q.Normalise();
            return q;
        }

        /// <summary>
        /// Heading in degrees, clockwise seen from above from -Z towards +X, as Direction3D
        /// measures azimuth. A vertical vector has heading 0.
        /// </summary>
        public double ComputeHeading()
        {
            if (x == 0.0 && z == 0.0)
            {
                return 0.0;
            }
            return Math.Atan2(x, -z) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Pitch in degrees above the horizontal plane; a zero vector has pitch 0.
        /// </summary>
        public double ComputePitch()
        {
            double length = Length;
            if (length == 0.0)
            {
                return 0.0;
            }
            return Math.Asin(Math.Max(-1.0, Math.Min(1.0, y / length))) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Rounds each component to the seven significant digits a single-precision value holds,
        /// so points read back from text drop the noise of their stored float form.
        /// </summary>
        public Vector3 ToRationalVector() => new Vector3(RoundSignificant(x), RoundSignificant(y), RoundSignificant(z));

        private static double RoundSignificant(double value)
        {
            if (value == 0.0 || double.IsNaN(value) || double.IsInfinity(value))
            {
                return value;
            }
            return double.Parse(value.ToString("G7", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.x + right.x, left.y + right.y, left.z + right.z);

        public static Vector3 operator -(Vector3 left, Vector3 right) => new Vector3(left.x - right.x, left.y - right.y, left.z - right.z);

        public static Vector3 operator -(Vector3 vector) => new Vector3(-vector.x, -vector.y, -vector.z);

        public static Vector3 operator *(Vector3 vector, double scalar) => new Vector3(vector.x * scalar, vector.y * scalar, vector.z * scalar);

        /// <summary>
        /// Multiplies component by component, as when applying a scale.
        /// </summary>
        public static Vector3 operator *(Vector3 left, Vector3 right) => new Vector3(left.x * right.x, left.y * right.y, left.z * right.z);

        public static Vector3 operator /(Vector3 vector, double scalar)
        {
            double inverse = 1.0 / scalar;
            return new Vector3(vector.x * inverse, vector.y * inverse, vector.z * inverse);
        }

        public static Vector3 operator /(Vector3 left, Vector3 right) => new Vector3(left.x / right.x, left.y / right.y, left.z / right.z);

        public static bool operator ==(Vector3 left, Vector3 right) => left.x == right.x && left.y == right.y && left.z == right.z;

        public static bool operator !=(Vector3 left, Vector3 right) => !(left == right);

        public override bool Equals(object obj) => obj is Vector3 other && this == other;

        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Vector3({0}, {1}, {2})", x, y, z);
    }
}
