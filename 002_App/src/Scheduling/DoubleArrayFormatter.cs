/*
 * Converts sequences of doubles to and from JSON-style array text. NaN and the infinities are
 * written as quoted strings because JSON numbers cannot express them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Scheduling
{
	internal static class DoubleArrayFormatter
	{
		public static string ToJsonArray(IEnumerable<Double> values)
		{
			return String.Format("[ {0} ]", String.Join(",", values.Select(value => Double.IsNaN(value) ? "\"NaN\"" :
				Double.IsPositiveInfinity(value) ? "\"Infinity\"" :
				Double.IsNegativeInfinity(value) ? "\"-Infinity\"" :
				value.ToString(CultureInfo.InvariantCulture))));
		}

		public static Double[] ParseJsonArray(String json)
		{
			json = json.Trim();
			// Drops the first and last characters, taken to be the brackets, so "[ 1,2 ]" becomes
			// " 1,2 " before the split.
			json = json.Substring(1, json.Length - 2);
			return json.Split(',').Select(item => item.Trim()).Select(item => item == "\"NaN\"" ? Double.NaN :
				item == "\"Infinity\"" ? Double.PositiveInfinity :
				item == "\"-Infinity\"" ? Double.NegativeInfinity :
				Double.Parse(item, CultureInfo.InvariantCulture)).ToArray();
		}
	}
}
