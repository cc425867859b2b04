using System;
using System.Globalization;

namespace DorvetecTypes
{
    /// <summary>
    /// A point in a plane, such as a texture coordinate or a map position.
    /// </summary>
    internal struct Vector2
    {
        public double x;
        public double y;

        public Vector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// For example, (3, 4) has length 5.
        /// </summary>
        public double Length => Math.Sqrt(x * x + y * y);

        public static Vector2 operator +(Vector2 left, Vector2 right) => new Vector2(left.x + right.x, left.y + right.y);

        public static Vector2 operator -(Vector2 left, Vector2 right) => new Vector2(left.x - right.x, left.y - right.y);

        public static Vector2 operator *(Vector2 vector, double scalar) => new Vector2(vector.x * scalar, vector.y * scalar);

        /// <summary>
        /// Dividing by zero gives infinite or NaN components, not an exception.
        /// </summary>
        public static Vector2 operator /(Vector2 vector, double scalar) => new Vector2(vector.x / scalar, vector.y / scalar);

        /// <summary>
        /// The invariant culture keeps '.' as the decimal separator in every locale.
        /// </summary>
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Vector2({0}, {1})", x, y);
    }
}
