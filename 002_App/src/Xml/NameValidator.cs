using System;
using System.Globalization;
using Localization;
namespace Xml;

/// <summary>
/// The rules names of model items follow: a name starts with a letter or an underscore and goes on
/// with letters, digits and underscores, and is none of the words expressions reserve. Also makes
/// unique names and tells default instance names apart.
/// </summary>
internal static class NameValidator
{
	private static readonly string[] ReservedWords = new string[] { ExpressionParser.NothingText, ExpressionParser.ParentText, "True", "False" };

	public static string EmptyNameMessage => ResourceStrings.ErrorEmptyIdentifier();

	/// <summary>
	/// {0} is the name, {1} what already uses it.
	/// </summary>
	public const string NameAlreadyUsedFormat = "The name '{0}' is already used by {1}.";

	/// <summary>
	/// {0} is the name.
	/// </summary>
	public const string ReservedWordFormat = "The name '{0}' is a reserved word.";

	public const string InvalidResultSourceName = "The result source name is not valid.";

	/// <summary>
	/// False, with the reason in error, for an empty name, a reserved word or a name that is not
	/// a plain identifier.
	/// </summary>
	public static bool IsValidName(string name, ref string error)
	{
		return IsValidName(name, false, ref error, false);
	}

	/// <summary>
	/// allowNonStandard accepts any name without leading or trailing spaces, as expressions can
	/// still use it between backticks; allowReserved accepts the reserved words.
	/// </summary>
	public static bool IsValidName(string name, bool allowNonStandard, ref string error, bool allowReserved)
	{
		if (string.IsNullOrWhiteSpace(name))
		{
			error = EmptyNameMessage;
			return false;
		}
		if (!allowReserved && IsReservedWord(name))
		{
			error = string.Format(CultureInfo.InvariantCulture, ReservedWordFormat, name);
			return false;
		}
		if (allowNonStandard)
		{
			if (name.Trim().Length != name.Length || name.IndexOf('`') >= 0)
			{
				error = ResourceStrings.ErrorInvalidIdentifier();
				return false;
			}
			return true;
		}
		if (!(char.IsLetter(name[0]) || name[0] == '_'))
		{
			error = ResourceStrings.ErrorInvalidIdentifier();
			return false;
		}
		foreach (char c in name)
		{
			if (!char.IsLetterOrDigit(c) && c != '_')
			{
				error = ResourceStrings.ErrorInvalidIdentifier();
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// A valid name that findExisting finds nothing for.
	/// </summary>
	public static bool IsValidIdentifier(string name, ref string error, Func<string, object> findExisting)
	{
		if (!IsValidName(name, ref error))
		{
			return false;
		}
		if (findExisting != null && findExisting(name) != null)
		{
			error = ResourceStrings.ErrorDuplicateIdentifier();
			return false;
		}
		return true;
	}

	public static bool IsReservedWord(string name)
	{
		foreach (string word in ReservedWords)
		{
			if (string.Equals(word, name, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The base name when it is free, else the base name with the lowest number from 1 that is:
	/// "Table", "Table1", "Table2"...
	/// </summary>
	public static string GetUniqueName(string baseName, Predicate<string> isTaken)
	{
		if (!isTaken(baseName))
		{
			return baseName;
		}
		int number = 1;
		while (isTaken(baseName + number.ToString(CultureInfo.InvariantCulture)))
		{
			number++;
		}
		return baseName + number.ToString(CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// True for the names given to new instances: the definition name followed by a number, such
	/// as "Server1" for "Server".
	/// </summary>
	public static bool IsDefaultInstanceName(string definitionName, string instanceName)
	{
		if (string.IsNullOrEmpty(definitionName) || instanceName == null || instanceName.Length <= definitionName.Length || !instanceName.StartsWith(definitionName, StringComparison.OrdinalIgnoreCase))
		{
			return false;
		}
		for (int i = definitionName.Length; i < instanceName.Length; i++)
		{
			if (!char.IsDigit(instanceName[i]))
			{
				return false;
			}
		}
		return true;
	}
}
