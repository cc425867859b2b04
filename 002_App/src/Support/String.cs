/*
 * Supplies completion for the String namespace and its two nested namespaces, RegEx and Json,
 * through three providers that each keep one shared instance built by a static constructor. The
 * String provider appends nineteen string functions and values, then two namespace entries for
 * RegEx and Json. Its GetAutoCompleteObject maps either name, ignoring case, to the matching
 * nested provider, which lists two functions of its own. Each provider adds nothing when the
 * options include IncludeTables, and the nested providers resolve no further names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Schedules;
using Localization;
using Dorvetec;
using Expressions2;
using ComponentExtensions;
using Storage;
namespace Support;
internal sealed class StringCompletionProvider : IAutoCompleteProvider
{
	/// <summary>
	/// Assigned once by the static constructor. The private constructor keeps this the only
	/// instance, so GetInstance always returns the same object.
	/// </summary>
	private static readonly StringCompletionProvider instance;

	static StringCompletionProvider()
	{
		instance = new StringCompletionProvider();
	}

	private StringCompletionProvider()
	{
	}

	[SpecialName]
	public static StringCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public string Name()
	{
		return "String";
	}

	[SpecialName]
	public string HelpTopic()
	{
		return ResourceStrings.DescriptionForStringNamespace;
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// With IncludeTables set, no entries are added at all, including the RegEx and Json
		// namespace entries.
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			List<AutoCompleteChoice> list = choices;
			// Function entries are preferred. They pass the fuller signature as the fifth argument
			// only when optional arguments exist, as with Substring's length or the culture flags,
			// and pass null otherwise.
			AutoCompleteChoice aC = new AutoCompleteChoice("Length( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringLength, null);
			aC.SetPreferred(true);
			list.Add(aC);
			List<AutoCompleteChoice> list2 = choices;
			AutoCompleteChoice aC2 = new AutoCompleteChoice("Contains( string, substring )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringContains, null);
			aC2.SetPreferred(true);
			list2.Add(aC2);
			List<AutoCompleteChoice> list3 = choices;
			AutoCompleteChoice aC3 = new AutoCompleteChoice("IndexOf( string, substring )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringIndexOf, null);
			aC3.SetPreferred(true);
			list3.Add(aC3);
			List<AutoCompleteChoice> list4 = choices;
			AutoCompleteChoice aC4 = new AutoCompleteChoice("Substring( string, startIndex )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringSubstring, "Substring( string, startIndex [, length] )");
			aC4.SetPreferred(true);
			list4.Add(aC4);
			List<AutoCompleteChoice> list5 = choices;
			// Per their signatures, the conversions to and from real and date-time values each
			// take an optional culture flag, and the From forms also take an optional format
			// string.
			AutoCompleteChoice aC5 = new AutoCompleteChoice("FromReal( value )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringFromReal, "FromReal( value [, formatString, useLocalCultureInfo] )");
			aC5.SetPreferred(true);
			list5.Add(aC5);
			List<AutoCompleteChoice> list6 = choices;
			AutoCompleteChoice aC6 = new AutoCompleteChoice("ToReal( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringToReal, "ToReal( string [, useLocalCultureInfo] )");
			aC6.SetPreferred(true);
			list6.Add(aC6);
			List<AutoCompleteChoice> list7 = choices;
			AutoCompleteChoice aC7 = new AutoCompleteChoice("FromDateTime( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringFromDateTime, "FromDateTime( dateTime [, formatString, useLocalCultureInfo] )");
			aC7.SetPreferred(true);
			list7.Add(aC7);
			List<AutoCompleteChoice> list8 = choices;
			AutoCompleteChoice aC8 = new AutoCompleteChoice("ToDateTime( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringToDateTime, "ToDateTime( string [, useLocalCultureInfo] )");
			aC8.SetPreferred(true);
			list8.Add(aC8);
			List<AutoCompleteChoice> list9 = choices;
			// FromList takes a string list and an integer constant, per its signature, and lists
			// no optional arguments.
			AutoCompleteChoice aC9 = new AutoCompleteChoice("FromList( stringList, intConstant )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringFromList, null);
			aC9.SetPreferred(true);
			list9.Add(aC9);
			List<AutoCompleteChoice> list10 = choices;
			AutoCompleteChoice aC10 = new AutoCompleteChoice("Format( formatString, arg1, arg2, ... )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringFormat, null);
			aC10.SetPreferred(true);
			list10.Add(aC10);
			List<AutoCompleteChoice> list11 = choices;
			AutoCompleteChoice aC11 = new AutoCompleteChoice("Compare( string1, string2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringCompare, "Compare( string1, string2 [, useLocalCultureInfo] )");
			aC11.SetPreferred(true);
			list11.Add(aC11);
			List<AutoCompleteChoice> list12 = choices;
			AutoCompleteChoice aC12 = new AutoCompleteChoice("CompareIgnoreCase( string1, string2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringCompareIgnoreCase, "CompareIgnoreCase( string1, string2 [, useLocalCultureInfo] )");
			aC12.SetPreferred(true);
			list12.Add(aC12);
			List<AutoCompleteChoice> list13 = choices;
			AutoCompleteChoice aC13 = new AutoCompleteChoice("CompareSequenceNumbers( sequenceNumber1, sequenceNumber2 )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringCompareSequenceNumbers, null);
			aC13.SetPreferred(true);
			list13.Add(aC13);
			List<AutoCompleteChoice> list14 = choices;
			// NewLine and Empty are bare values with no parentheses, listed with the same Function
			// choice type as the calls.
			AutoCompleteChoice aC14 = new AutoCompleteChoice("NewLine", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringNewLine, null);
			aC14.SetPreferred(true);
			list14.Add(aC14);
			List<AutoCompleteChoice> list15 = choices;
			AutoCompleteChoice aC15 = new AutoCompleteChoice("ToUpper( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringToUpper, "ToUpper( string [, useLocalCultureInfo] )");
			aC15.SetPreferred(true);
			list15.Add(aC15);
			List<AutoCompleteChoice> list16 = choices;
			AutoCompleteChoice aC16 = new AutoCompleteChoice("ToLower( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringToLower, "ToLower( string [, useLocalCultureInfo] )");
			aC16.SetPreferred(true);
			list16.Add(aC16);
			List<AutoCompleteChoice> list17 = choices;
			AutoCompleteChoice aC17 = new AutoCompleteChoice("Trim( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringTrim, null);
			aC17.SetPreferred(true);
			list17.Add(aC17);
			List<AutoCompleteChoice> list18 = choices;
			AutoCompleteChoice aC18 = new AutoCompleteChoice("Empty", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringEmpty, null);
			aC18.SetPreferred(true);
			list18.Add(aC18);
			List<AutoCompleteChoice> list19 = choices;
			AutoCompleteChoice aC19 = new AutoCompleteChoice("Replace( string, substring, replacementString )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringReplace, null);
			aC19.SetPreferred(true);
			list19.Add(aC19);
			List<AutoCompleteChoice> list20 = choices;
			// The namespace entries differ from the functions: they use the Namespace choice type
			// and the numeric argument 11 instead of 2, are marked, and are explicitly not
			// preferred. Their text, RegEx and Json, matches the names the nested providers
			// return, and GetAutoCompleteObject compares against those names.
			AutoCompleteChoice aC20 = new AutoCompleteChoice("RegEx", AutoCompleteChoiceType.Namespace, 11, ResourceStrings.DescriptionForStringRegExNamespace, null);
			aC20.SetMarked(true);
			aC20.SetPreferred(false);
			list20.Add(aC20);
			List<AutoCompleteChoice> list21 = choices;
			AutoCompleteChoice aC21 = new AutoCompleteChoice("Json", AutoCompleteChoiceType.Namespace, 11, ResourceStrings.DescriptionForStringJsonNamespace, null);
			aC21.SetMarked(true);
			aC21.SetPreferred(false);
			list21.Add(aC21);
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// The name is compared, ignoring case, with each nested provider's name in turn. For
		// example, regex or REGEX yields the RegEx provider, json yields the Json provider, and
		// any other name, such as Length, yields null.
		if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(RegExCompletionProvider.GetInstance().Name(), name))
		{
			return RegExCompletionProvider.GetInstance();
		}
		if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(JsonCompletionProvider.GetInstance().Name(), name))
		{
			return JsonCompletionProvider.GetInstance();
		}
		return null;
	}
}
/// <summary>
/// Provides the choices for the RegEx namespace nested under String. Its one shared instance is
/// created by the static constructor, and StringCompletionProvider.GetAutoCompleteObject returns it
/// for the name RegEx.
/// </summary>
internal sealed class RegExCompletionProvider : IAutoCompleteProvider
{
	private static readonly RegExCompletionProvider instance;

	static RegExCompletionProvider()
	{
		instance = new RegExCompletionProvider();
	}

	private RegExCompletionProvider()
	{
	}

	[SpecialName]
	public static RegExCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public string Name()
	{
		return "RegEx";
	}

	[SpecialName]
	public string HelpTopic()
	{
		// Reuses the description string that the String provider attaches to its RegEx namespace
		// entry, so both show the same text.
		return ResourceStrings.DescriptionForStringRegExNamespace;
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// With IncludeTables set nothing is added. Otherwise Contains and Replace, which take a
		// pattern where the String versions take a plain substring, are appended in that order.
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			List<AutoCompleteChoice> list = choices;
			AutoCompleteChoice aC = new AutoCompleteChoice("Contains( string, pattern )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringRegExContains, null);
			aC.SetPreferred(true);
			list.Add(aC);
			List<AutoCompleteChoice> list2 = choices;
			AutoCompleteChoice aC2 = new AutoCompleteChoice("Replace( string, pattern, replacementString )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringRegExReplace, null);
			aC2.SetPreferred(true);
			list2.Add(aC2);
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// Returns null for every name, because RegEx has no deeper namespace.
		return null;
	}
}
/// <summary>
/// Provides the choices for the Json namespace nested under String. It follows the same
/// shared-instance pattern as the RegEx provider and is reached through the String provider by the
/// name Json.
/// </summary>
internal sealed class JsonCompletionProvider : IAutoCompleteProvider
{
	private static readonly JsonCompletionProvider instance;

	static JsonCompletionProvider()
	{
		instance = new JsonCompletionProvider();
	}

	private JsonCompletionProvider()
	{
	}

	[SpecialName]
	public static JsonCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public string Name()
	{
		return "Json";
	}

	[SpecialName]
	public string HelpTopic()
	{
		// Shares its description string with the Json namespace entry of the String provider.
		return ResourceStrings.DescriptionForStringJsonNamespace;
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// With IncludeTables set nothing is added. Otherwise Count and Value, each taking a string
		// and a path, are appended in that order.
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			List<AutoCompleteChoice> list = choices;
			AutoCompleteChoice aC = new AutoCompleteChoice("Count( string, path )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringJsonCount, null);
			aC.SetPreferred(true);
			list.Add(aC);
			List<AutoCompleteChoice> list2 = choices;
			AutoCompleteChoice aC2 = new AutoCompleteChoice("Value( string, path )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForStringJsonValue, null);
			aC2.SetPreferred(true);
			list2.Add(aC2);
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// Returns null for every name, so Json is the deepest level of completion.
		return null;
	}
}
