using System.Collections.Generic;
using System.Text;

namespace ValueProviders
{
	/// <summary>
	/// The text a name-value pairs add-in property stores: "name=value" pairs separated by ';'.
	/// A '\' in a name or value escapes the character after it, so names and values may hold
	/// '=', ';' and '\'.
	/// </summary>
	internal static class AddInPropertyValueHelper
	{
		private const char PairSeparator = ';';
		private const char NameValueSeparator = '=';
		private const char Escape = '\\';

		/// <summary>
		/// The pairs in their stored order; a pair without '=' has an empty value, and empty pairs
		/// are skipped. Null or empty text gives no pairs.
		/// </summary>
		public static IEnumerable<KeyValuePair<string, string>> NameValuePairsFromString(string text)
		{
			List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
			if (string.IsNullOrEmpty(text))
			{
				return pairs;
			}
			StringBuilder name = new StringBuilder();
			StringBuilder value = new StringBuilder();
			StringBuilder current = name;
			bool inValue = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == Escape && i + 1 < text.Length)
				{
					current.Append(text[++i]);
				}
				else if (c == PairSeparator)
				{
					AddPair(pairs, name, value, inValue);
					current = name;
					inValue = false;
				}
				else if (c == NameValueSeparator && !inValue)
				{
					current = value;
					inValue = true;
				}
				else
				{
					current.Append(c);
				}
			}
			AddPair(pairs, name, value, inValue);
			return pairs;
		}

		public static string NameValuePairsToString(IDictionary<string, string> pairs)
		{
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in pairs)
			{
				if (text.Length > 0)
				{
					text.Append(PairSeparator);
				}
				AppendEscaped(text, pair.Key);
				text.Append(NameValueSeparator);
				AppendEscaped(text, pair.Value);
			}
			return text.ToString();
		}

		private static void AddPair(List<KeyValuePair<string, string>> pairs, StringBuilder name, StringBuilder value, bool inValue)
		{
			if (name.Length > 0 || inValue)
			{
				pairs.Add(new KeyValuePair<string, string>(name.ToString(), value.ToString()));
			}
			name.Clear();
			value.Clear();
		}

		private static void AppendEscaped(StringBuilder text, string part)
		{
			if (part == null)
			{
				return;
			}
			foreach (char c in part)
			{
				if (c == Escape || c == PairSeparator || c == NameValueSeparator)
				{
					text.Append(Escape);
				}
				text.Append(c);
			}
		}
	}
}
