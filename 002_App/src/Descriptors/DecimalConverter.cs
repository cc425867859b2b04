using System;

namespace Descriptors
{
	internal static class DecimalConverter
	{
		public static decimal ToDecimal ( double value )
		{
			// NaN, infinity and values decimal cannot hold map to fixed sentinel decimals outside
			// the normal value range so display code can tell them apart.
			if ( double.IsNaN ( value ) )
			{
				// Use this value to flag that the stat value is NaN.
				// Since it's outside the expected range of values, display code can identify it and display 'NaN'.
				return new decimal ( -1941962752, -1357023051, 21, false, 0 );

			}
			if ( double.IsInfinity ( value ) )
			{
				// Use this value to flag that the stat value is infinite.
				// Since it's outside the expected range of values, display code can identify it and display 'infinite'.
				return new decimal ( -279969792, 451204834, 27, false, 0 );
			}

			decimal result = 0.0m;
			try
			{
				// Convert.ToDecimal throws OverflowException for magnitudes beyond decimal's
				// range, which the catch turns into the too-large sentinel.
				result = System.Convert.ToDecimal ( value );
			}
			catch
			{
				// Use this value to flag that the stat value is too large to convert to decimal.
				// Since it's outside the expected range of values, display code can identify it and display 'too large'.
				result = new decimal ( 1382023168, -2035534576, 32, false, 0 );
			}
			return result;
		}
	}
}
