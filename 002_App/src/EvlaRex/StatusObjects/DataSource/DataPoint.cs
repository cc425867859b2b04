/*
 * Holds one chart data point: a series name, an argument of any type, two numeric values and an
 * optional ARGB color. The argument is read through typed views (double, string, DateTime) that
 * fall back to defaults, and equality and hashing use those views instead of the raw argument.
 */
namespace EvlaRex.StatusObjects.DataSource
{
	[System.Reflection.Obfuscation(Exclude = true)]
	internal class DataPoint : System.IEquatable<DataPoint>
	{
		public string Series { get; set; }

		public object Argument { get; set; }

		/// <summary>
		/// An int argument is widened to double. Any other non-double argument, including null,
		/// reads as 0.0, so an int 0 and a double 0.0 look the same here.
		/// </summary>
		public double ArgumentDouble
		{
			get
			{
				object argument = Argument;
				if (!(argument is double num))
				{
					if (argument is int num2)
					{
						return num2;
					}
					return 0.0;
				}
				return num;
			}
		}

		public string ArgumentString
		{
			get
			{
				if (!(Argument is string text))
				{
					return string.Empty;
				}
				return text;
			}
		}

		/// <summary>
		/// Non-DateTime arguments read as DateTime.MinValue, just as non-strings read as an empty
		/// string above.
		/// </summary>
		public System.DateTime ArgumentDateTime
		{
			get
			{
				if (!(Argument is System.DateTime dateTime))
				{
					return System.DateTime.MinValue;
				}
				return dateTime;
			}
		}

		public double Value { get; set; }

		public double Value2 { get; set; }

		public int? Color { get; set; }

		/// <summary>
		/// A fixed three-point sample in one series, and only the first point has a color. Each
		/// enumeration builds new instances.
		/// </summary>
		public static System.Collections.Generic.IEnumerable<DataPoint> DummyData
		{
			get
			{
				yield return new DataPoint
				{
					Series = "Series1",
					Argument = "Argument1",
					Value = 1.0,
					Value2 = 2.0,
					Color = System.Drawing.Color.Purple.ToArgb()
				};
				yield return new DataPoint
				{
					Series = "Series1",
					Argument = "Argument2",
					Value = 2.0,
					Value2 = 3.0
				};
				yield return new DataPoint
				{
					Series = "Series1",
					Argument = "Argument3",
					Value = 3.0,
					Value2 = 4.0
				};
			}
		}

		public bool Equals(DataPoint other)
		{
			if (other == null)
			{
				return false;
			}
			// Arguments are compared only through the three typed views. An int 2 and a double 2.0
			// are therefore equal, and so are two arguments whose types none of the views accept.
			if (other.ArgumentDouble == ArgumentDouble && other.ArgumentDateTime == ArgumentDateTime && other.ArgumentString == ArgumentString && other.Series == Series && other.Value == Value && other.Value2 == Value2 && other.Color == Color)
			{
				return true;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DataPoint other))
			{
				return false;
			}
			return Equals(other);
		}

		public override int GetHashCode()
		{
			int num = 17;
			// The argument is hashed through the same typed views that Equals compares.
			num = num * 31 + ArgumentDouble.GetHashCode();
			num = num * 31 + ArgumentString.GetHashCode();
			num = num * 31 + ArgumentDateTime.GetHashCode();
			// A null Series or an absent Color skips its step, which keeps the hash the same for
			// points that Equals treats as equal.
			if (Series != null)
			{
				num = num * 31 + Series.GetHashCode();
			}
			if (Color.HasValue)
			{
				num = num * 31 + Color.Value.GetHashCode();
			}
			num = num * 31 + Value.GetHashCode();
			return num * 31 + Value2.GetHashCode();
		}
	}
}
