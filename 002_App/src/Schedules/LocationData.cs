/*
 * Represents a point in 3D space as a mutable value type with public double coordinates and
 * supplies point arithmetic: subtracting two points yields a Direction3D, while adding or
 * subtracting a Direction3D moves a point. It converts to and from Direction3D, Vector3 and
 * FacilityLocation by copying the three components. It formats text in current or invariant
 * culture and parses the invariant comma form back. Equality compares components exactly, and
 * Sanitized zeroes any non-finite component.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Schedules {
	internal struct LocationData: IEquatable<LocationData> {
		public static readonly LocationData Origin = new LocationData(0, 0, 0);
		/// <summary>
		/// Because == compares doubles and NaN never equals NaN, Undefined is not equal even to
		/// itself; detect it with double.IsNaN.
		/// </summary>
		public static readonly LocationData Undefined = new LocationData(double.NaN, double.NaN, double.NaN);

		public double X;
		public double Y;
		public double Z;

		public LocationData(double x, double y, double z) => (X, Y, Z) = (x, y, z);

		public static Expressions2.Direction3D operator -(LocationData left, LocationData right) {
			return new Expressions2.Direction3D(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
		}
		/// <summary>
		/// The point mirrored through the origin: -(1,2,3) is (-1,-2,-3).
		/// </summary>
		public static LocationData operator -(LocationData location) {
			return new LocationData(-location.X, -location.Y, -location.Z);
		}
		public static LocationData operator +(LocationData left, LocationData right) {
			return new LocationData(left.X + right.X, left.Y + right.Y, left.Z + right.Z);
		}
		public static LocationData operator /(LocationData location, double divisor) {
			// Dividing by zero yields infinities or NaN per IEEE rules rather than throwing;
			// Sanitized can reset such components.
			return new LocationData(location.X / divisor, location.Y / divisor, location.Z / divisor);
		}
		public static LocationData operator +(LocationData location, Expressions2.Direction3D direction) {
			return new LocationData(location.X + direction.X, location.Y + direction.Y, location.Z + direction.Z);
		}
		public static LocationData operator -(LocationData location, Expressions2.Direction3D direction) {
			return new LocationData(location.X - direction.X, location.Y - direction.Y, location.Z - direction.Z);
		}
		public static bool operator ==(LocationData left, LocationData right) {
			return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
		}
		public static bool operator !=(LocationData left, LocationData right) {
			return !(left == right);
		}
		public override string ToString() {
			return string.Format((IFormatProvider)CultureInfo.CurrentCulture, "Location: {0}, {1}, {2}", (object[])new object[3] { (object)X, (object)Y, (object)Z });
		}
		/// <summary>
		/// Produces the comma-separated form TryParse reads, e.g. (1.5, 2, 3) gives "1.5,2,3";
		/// ToString's culture-dependent decimal separator can add extra commas.
		/// </summary>
		public string FormatInvariant() {
			return string.Format((IFormatProvider)CultureInfo.InvariantCulture, "{0},{1},{2}", (object[])new object[3] { (object)X, (object)Y, (object)Z });
		}
		/// <summary>
		/// The result starts as Origin, so text that does not split into exactly three parts leaves
		/// Origin in place and returns false.
		/// </summary>
		public static bool TryParse(string text, out LocationData result) {
			result = Origin;
			// A null text throws here. Each component is parsed straight into result's fields, so
			// a failure partway leaves earlier ones written: "1,x,3" returns false with X=1, Y=0
			// (set by the failed TryParse), Z=0 from Origin.
			string[] parts = text.Split(',');
			if (parts.Length == 3) {
				if (!double.TryParse(parts[0], NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result.X)) {
					return false;
				}
				if (!double.TryParse(parts[1], NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result.Y)) {
					return false;
				}
				if (!double.TryParse(parts[2], NumberStyles.Any, (IFormatProvider)CultureInfo.InvariantCulture, out result.Z)) {
					return false;
				}
			}
			return parts.Length == 3;
		}
		public override bool Equals(object obj) {
			if (obj is LocationData) {
				LocationData other = (LocationData)obj;
				return Equals(other);
			}
			// Only reached for objects that are not LocationData, including null.
			return base.Equals(obj);
		}

		public bool Equals(LocationData other) {
			return this == other;
		}
		public override int GetHashCode() {
			// XOR ignores component order, so (1,2,3) and (2,1,3) hash alike.
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}
		internal Expressions2.Direction3D ToDisplacement() {
			return new Expressions2.Direction3D(X, Y, Z);
		}
		[SpecialName]
		public DorvetecTypes.Vector3 ToVector3() {
			return new DorvetecTypes.Vector3(X, Y, Z);
		}
		public static LocationData FromVector3(DorvetecTypes.Vector3 vector) {
			return new LocationData(vector.x, vector.y, vector.z);
		}
		public LocationData Sanitized() {
			double x = X;
			double y = Y;
			double z = Z;
			// Each component is checked alone: (NaN, 5, +Infinity) becomes (0, 5, 0), and
			// Undefined becomes Origin.
			if (double.IsNaN(x) || double.IsInfinity(x)) {
				x = 0;
			}
			if (double.IsNaN(y) || double.IsInfinity(y)) {
				y = 0;
			}
			if (double.IsNaN(z) || double.IsInfinity(z)) {
				z = 0;
			}
			return new LocationData(x, y, z);
		}
		public static implicit operator GalteZa.FacilityLocation(LocationData location) {
			return new GalteZa.FacilityLocation(location.X, location.Y, location.Z);
		}
		public static implicit operator LocationData(GalteZa.FacilityLocation location) {
			return new LocationData(location.X, location.Y, location.Z);
		}
	}
}
