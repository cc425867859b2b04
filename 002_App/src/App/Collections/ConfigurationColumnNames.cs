/*
 * Supplies fixed column-name suffixes for value, status, expected and probability columns. Only
 * the probability name varies, with the flag and the given text.
 */
namespace App.Collections
{
	internal static class ConfigurationColumnNames
	{
		public static string GetValueColumnName()
		{
			return "_Value";
		}

		public static string GetStatusColumnName()
		{
			return "_Status";
		}

		public static string GetExpectedColumnName()
		{
			return "_Expected";
		}

		public static string GetProbabilityColumnName(bool pValues, string v)
		{
			return pValues ? string.Concat ("_", Support.StringExtensions.RemoveSpaces (v), "Probability") : "_WithinBoundsProbability";
		}
	}
}
