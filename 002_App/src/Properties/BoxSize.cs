/*
 * Holds a box's length, width and height as a mutable value type with a derived volume. Two sizes
 * are equal when all three fields match.
 */
using Dorvetec;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Properties
{
	internal struct BoxSize : IEquatable<BoxSize>
	{
		private double length;

		private double width;

		private double height;

		public BoxSize(double length, double width, double height)
		{
			this.length = length;
			this.width = width;
			this.height = height;
		}

		public double GetLength()
		{
			return this.length;
		}

		public double GetWidth()
		{
			return this.width;
		}

		public double GetHeight()
		{
			return this.height;
		}

		public double GetVolume()
		{
			return this.length * this.width * this.height;
		}

		public void SetLength(double value)
		{
			this.length = value;
		}

		public void SetWidth(double value)
		{
			this.width = value;
		}

		public void SetHeight(double value)
		{
			this.height = value;
		}

		/// <summary>
		/// Changing the volume rescales only the height. With length 2 and width 3, a volume of 12
		/// sets the height to 2. If the volume is unchanged, or length times width is 0, the height
		/// keeps its value.
		/// </summary>
		public void SetVolume(double value)
		{
			double num = this.height;
			if (value != this.GetVolume())
			{
				double num2 = this.length * this.width;
				if (num2 != 0.0)
				{
					num = value / num2;
				}
			}
			this.height = num;
		}

		public bool Equals(BoxSize other)
		{
			return this.length == other.length && this.width == other.width && this.height == other.height;
		}

		public override int GetHashCode()
		{
			// Combines the three hashes with XOR. Equal boxes hash alike, and boxes whose
			// dimensions are permutations of each other also collide.
			return this.length.GetHashCode() ^ this.width.GetHashCode() ^ this.height.GetHashCode();
		}
	}
}
