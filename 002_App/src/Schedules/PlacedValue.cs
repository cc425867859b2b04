/*
 * Pairs a ResizeInfo location with a double value and exposes the location's width, height and
 * depth as X, Y and Z. Equality needs both the location and the value to match. Values are
 * compared with ==, so a NaN value never equals anything, not even itself.
 */
using System;

namespace Schedules
{
    /// <summary>
    /// A value placed at a location.
    /// </summary>
    internal struct PlacedValue : IEquatable<PlacedValue>
    {
        public ResizeInfo Location
        {
            get { return _location; }
        }

        public double X
        {
            get { return Location.Width; }
        }

        public double Y
        {
            get { return Location.Height; }
        }

        public double Z
        {
            get { return Location.Depth; }
        }

        public double Value
        {
            get { return _value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public PlacedValue(ResizeInfo location, double value)
        {
            _location = location;
            _value = value;
        }

        public bool Equals(PlacedValue other)
        {
            return Location.Equals(other.Location) && Value == other.Value;
        }

        /// <summary>
        /// Empty is a zero location with the value 0.0.
        /// </summary>
        public static readonly PlacedValue Empty = new PlacedValue(ResizeInfo.Zero, 0.0);

        private readonly ResizeInfo _location;
        private readonly double _value;
    }
}
