/*
 * Holds a three-part size of doubles (width, height, depth) as a value type with component-wise
 * arithmetic and exact equality. It converts implicitly to and from GalteZa.FacilitySize. It also
 * writes and reads a space-separated text form using the invariant culture, so ToInvariantString
 * output can be read back by Parse.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Schedules
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct ResizeInfo : IEquatable<ResizeInfo> { public double Width, Height, Depth;
        public static readonly ResizeInfo Zero = new ResizeInfo(0,0,0);
        public override bool Equals(object e) { return e is ResizeInfo ? (ResizeInfo)e == this : base.Equals(e); }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode() ^ Depth.GetHashCode(); }
        public override string ToString() { return string.Format("Size: {0}, {1}, {2}", Width, Height, Depth); }
        public ResizeInfo(double y, double z, double aa) { Width = y; Height = z; Depth = aa; } 
        /// <summary>
        /// Comparison is exact, with no tolerance, so 0.1+0.2 does not equal 0.3, and a NaN
        /// component makes a value unequal to itself.
        /// </summary>
        public static bool operator ==(ResizeInfo y, ResizeInfo z) { return y.Width == z.Width && y.Height == z.Height && y.Depth == z.Depth; } 
        public static bool operator !=(ResizeInfo y, ResizeInfo z) { return !(y==z); } 
        /// <summary>
        /// Double division never throws here: a zero component in z gives infinity, or NaN for 0/0.
        /// </summary>
        public static ResizeInfo operator /(ResizeInfo y, ResizeInfo z) { return new ResizeInfo(y.Width / z.Width, y.Height / z.Height, y.Depth/z.Depth); }
        public static ResizeInfo operator *(ResizeInfo y, ResizeInfo z) { return new ResizeInfo(y.Width * z.Width, y.Height * z.Height, y.Depth * z.Depth); } 
        public static ResizeInfo operator *(ResizeInfo y, double z) { return new ResizeInfo(y.Width * z, y.Height * z, y.Depth * z); } 
        /// <summary>
        /// The API's size names the depth (along the object's own axis) its length.
        /// </summary>
        public static implicit operator GalteZa.FacilitySize(ResizeInfo y) { return new GalteZa.FacilitySize(y.Depth, y.Height, y.Width); }
        /// <summary>
        /// Length goes back into Depth, so a value converted to FacilitySize and back keeps each
        /// component in place. A null argument throws ArgumentNullException.
        /// </summary>
        public static implicit operator ResizeInfo(GalteZa.FacilitySize y) { if (y == null) throw new ArgumentNullException(nameof(y)); return new ResizeInfo(y.Width, y.Height, y.Length); }
        public static ResizeInfo operator +(ResizeInfo y, ResizeInfo z) { return new ResizeInfo(y.Width + z.Width, y.Height + z.Height, y.Depth + z.Depth); } 
        public static ResizeInfo operator -(ResizeInfo y, ResizeInfo z) { return new ResizeInfo(y.Width - z.Width, y.Height - z.Height, y.Depth - z.Depth); }
        internal string ToInvariantString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{0} {1} {2}", Width, Height, Depth);  }
        /// <summary>
        /// A null string throws at Split.
        /// </summary>
        public static ResizeInfo Parse(string  y ) { var z = new ResizeInfo();
            // Exactly three pieces are needed, or all components stay 0. Two adjacent spaces add
            // an empty piece, so "1  2 3" yields (0,0,0). A piece that fails to parse leaves its
            // component 0: "1 x 3" gives (1,0,3).
            var aa = y.Split(' '); if (aa.Length == 3) { double.TryParse(aa[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out z.Width); double.TryParse(aa[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out z.Height);
                double.TryParse(aa[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out z.Depth);
            } return z;
        }
        public bool Equals(ResizeInfo y)
        {
            return Width == y.Width && Height == y.Height && Depth == y.Depth;
        }
    }
   
}
