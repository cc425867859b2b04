using System.Globalization;

namespace DorvetecTypes
{
    /// <summary>
    /// An angle in radians. A plain number converts to it implicitly, so angles may be passed as
    /// doubles.
    /// </summary>
    internal struct Radian
    {
        private readonly double value;

        public Radian(double radians)
        {
            value = radians;
        }

        public double ValueRadians => value;

        public static implicit operator Radian(double radians) => new Radian(radians);

        public override string ToString() => value.ToString(CultureInfo.InvariantCulture);
    }
}
