using System.Globalization;
using DorvetecTypes;
using Schedules;

namespace App.Geometry
{
    /// <summary>
    /// Converts points between the model's location type and the drawing's vector type, and
    /// writes and reads points as culture-invariant text ("x,y,z") in saved files.
    /// </summary>
    internal static class PointFormatter
    {
        /// <summary>
        /// Invariant culture keeps the decimal mark a dot, so it never collides with this
        /// separator.
        /// </summary>
        private const char Separator = ',';

        public static Vector3 ToVector(LocationData location)
        {
            return new Vector3(location.X, location.Y, location.Z);
        }

        public static LocationData ToLocation(Vector3 vector)
        {
            return new LocationData(vector.x, vector.y, vector.z);
        }

        public static string Format(Vector3 value)
        {
            return PointFormatter.Join(value.x, value.y, value.z);
        }

        /// <summary>
        /// Components in the order w, x, y, z.
        /// </summary>
        public static string Format(Quaternion value)
        {
            // ParseQuaternion passes the numbers to the constructor in this same written order.
            return PointFormatter.Join(value.w, value.x, value.y, value.z);
        }

        public static string Format(System.Drawing.PointF value)
        {
            return PointFormatter.Join(value.X, value.Y);
        }

        public static Vector3 Parse(string text)
        {
            double[] parts = PointFormatter.Split(text, 3);
            return new Vector3(parts[0], parts[1], parts[2]);
        }

        public static Quaternion ParseQuaternion(string text)
        {
            double[] parts = PointFormatter.Split(text, 4);
            return new Quaternion(parts[0], parts[1], parts[2], parts[3]);
        }

        public static System.Drawing.PointF ParsePoint(string text)
        {
            double[] parts = PointFormatter.Split(text, 2);
            // PointF holds floats, so parsed values lose precision beyond float.
            return new System.Drawing.PointF((float)parts[0], (float)parts[1]);
        }

        private static string Join(params double[] parts)
        {
            string[] texts = new string[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // "R" writes enough digits for the same double to parse back.
                texts[i] = parts[i].ToString("R", CultureInfo.InvariantCulture);
            }
            return string.Join(Separator.ToString(), texts);
        }

        /// <summary>
        /// Throws FormatException unless the text holds exactly count numbers.
        /// </summary>
        private static double[] Split(string text, int count)
        {
            // Null reads as empty text, which gives one part and throws for any count above 1.
            // Blanks around numbers are allowed.
            string[] texts = (text ?? string.Empty).Split(Separator);
            if (texts.Length != count)
            {
                throw new System.FormatException(string.Format(CultureInfo.InvariantCulture, "Expected {0} numbers: '{1}'", count, text));
            }
            double[] parts = new double[count];
            for (int i = 0; i < count; i++)
            {
                parts[i] = double.Parse(texts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return parts;
        }
    }
}
