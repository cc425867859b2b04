/*
 * A double-precision 3D direction value that converts to and from the engine's Vector3, Quaternion
 * and FacilityDirection types and to azimuth and pitch angles in degrees. The angle convention
 * puts azimuth 0 along -Z, positive azimuth toward +X and positive pitch toward +Y. FromAngles and
 * FromQuaternion build directions, while Azimuth and Pitch read angles back. The arithmetic
 * operators return new instances, and equality compares components exactly.
 */
using System;
using GalteZa;

namespace Expressions2
{
    internal struct Direction3D : IEquatable<Direction3D>
    {
        public static readonly Direction3D Zero = new Direction3D(0.0, 0.0, 0.0);

        public double X;

        public double Y;

        public double Z;

        public Direction3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Direction3D(DorvetecTypes.Vector3 vector)
        {
            X = vector.x;
            Y = vector.y;
            Z = vector.z;
        }

        public double Magnitude()
        {
            return Math.Sqrt(X * X + Y * Y + Z * Z);
        }

        public bool IsZero()
        {
            if (X == 0.0 && Y == 0.0 && Z == 0.0)
            {
                return true;
            }
            // Treats a squared length below 1e-12, that is a length below 1e-6, as zero. For
            // example, (1e-7, 0, 0) has a squared length of 1e-14 and returns true.
            return X * X + Y * Y + Z * Z < 1E-12;
        }

        public Direction3D Normalized()
        {
            // The zero vector divides 0 by 0 here, so every component comes out NaN.
            return this / Magnitude();
        }

        public Direction3D Normalize(out double magnitude)
        {
            // Like Normalized, but it also reports the length it divided by. For example, (3, 0,
            // 4) gives a magnitude of 5 and returns (0.6, 0, 0.8).
            magnitude = Magnitude();
            return this / magnitude;
        }

        public static Direction3D operator /(Direction3D direction, double divisor)
        {
            return new Direction3D(direction.X / divisor, direction.Y / divisor, direction.Z / divisor);
        }

        public static Direction3D operator *(Direction3D direction, double factor)
        {
            return new Direction3D(direction.X * factor, direction.Y * factor, direction.Z * factor);
        }

        public static Direction3D operator +(Direction3D left, Direction3D right)
        {
            return new Direction3D(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
        }

        public static Direction3D operator -(Direction3D direction)
        {
            return new Direction3D(0.0 - direction.X, 0.0 - direction.Y, 0.0 - direction.Z);
        }

        public override string ToString()
        {
            return string.Format("Direction: {0}, {1}, {2}", X, Y, Z);
        }

        public DorvetecTypes.Vector3 ToVector3()
        {
            return new DorvetecTypes.Vector3(X, Y, Z);
        }

        public static Direction3D FromAngles(double azimuth, double pitch)
        {
            double azimuthRadians = Math.PI * azimuth / 180.0;
            double pitchRadians = Math.PI * pitch / 180.0;
            double cosPitch = Math.Cos(pitchRadians);
            double x = Math.Sin(azimuthRadians) * cosPitch;
            double y = Math.Sin(pitchRadians);
            // With azimuth 0 and pitch 0 this gives (0, 0, -1). With azimuth 90 it gives roughly
            // (1, 0, 0).
            double z = (0.0 - Math.Cos(azimuthRadians)) * cosPitch;
            // Rescales to unit length only when y is nonzero. A level direction is returned
            // exactly as computed.
            if (y != 0.0)
            {
                double length = Math.Sqrt(x * x + y * y + z * z);
                x /= length;
                y /= length;
                z /= length;
            }
            return new Direction3D(x, y, z);
        }

        public static Direction3D FromQuaternion(DorvetecTypes.Quaternion rotation)
        {
            // Rotates -Z, the azimuth-zero forward axis, by the quaternion to get the facing
            // direction.
            return FromVector3(rotation * DorvetecTypes.Vector3.NEGATIVE_UNIT_Z);
        }

        public double Azimuth()
        {
            // A straight up or down direction has no horizontal part, so its azimuth is defined as
            // 0.
            if ((X == 0.0) & (Z == 0.0))
            {
                return 0.0;
            }
            // Inverts FromAngles and returns a value in -180..180 degrees. For example, (1, 0, 0)
            // gives 90 and (0, 0, 1) gives 180.
            return Math.Atan2(X, 0.0 - Z) * 180.0 / Math.PI;
        }

        public double Pitch()
        {
            // Assumes unit length. The result lies in -90..90, and a |Y| above 1 gives NaN.
            return Math.Asin(Y) * 180.0 / Math.PI;
        }

        /// <summary>
        /// Exact comparison with no tolerance, so 0.0 and -0.0 compare equal.
        /// </summary>
        public bool Equals(Direction3D other)
        {
            if (X == other.X && Y == other.Y)
            {
                return Z == other.Z;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is Direction3D)
            {
                return this == (Direction3D)obj;
            }
            return false;
        }

        public static bool operator ==(Direction3D left, Direction3D right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Direction3D left, Direction3D right)
        {
            return !(left == right);
        }

        public DorvetecTypes.Vector3 Vector() => new DorvetecTypes.Vector3(X, Y, Z);
        public static Direction3D FromVector3(DorvetecTypes.Vector3 vector) => new Direction3D(vector.x, vector.y, vector.z);

        /// <summary>
        /// Both conversions copy the components by position: X to dX, Y to dY and Z to dZ.
        /// </summary>
        public static implicit operator FacilityDirection(Direction3D direction) => new FacilityDirection(direction.X, direction.Y, direction.Z);
        public static implicit operator Direction3D(FacilityDirection direction) => new Direction3D(direction.dX, direction.dY, direction.dZ);
    }
}
