/*
 * Supplies the completion entries for the DateTime namespace of expressions: thirteen functions
 * and values, from Month through SystemNowUtc, each marked preferred and carrying a localized
 * description. The static constructor creates a single shared instance and GetInstance hands it
 * out, while the private constructor keeps other code from creating more. GetAutoCompleteChoices
 * appends to the list the caller passes in and adds nothing when the options include
 * IncludeTables. GetAutoCompleteObject never opens a nested level.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Localization;
using Dorvetec;
using Expressions2;
using ComponentExtensions;
using Storage;
namespace Support;
internal sealed class DateTimeCompletionProvider : IAutoCompleteProvider
{
	/// <summary>
	/// Set once by the static constructor, which the runtime runs before the first use of the type.
	/// GetInstance therefore never returns null, and every caller shares this object.
	/// </summary>
	private static readonly DateTimeCompletionProvider instance;

	static DateTimeCompletionProvider()
	{
		instance = new DateTimeCompletionProvider();
	}

	private DateTimeCompletionProvider()
	{
	}

	[SpecialName]
	public static DateTimeCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public string Name()
	{
		return "DateTime";
	}

	[SpecialName]
	public string HelpTopic()
	{
		return ResourceStrings.DescriptionForDateTimeNamespace();
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// With IncludeTables set the method returns without touching the list. Otherwise it
		// appends all thirteen entries, in the fixed order below, after any existing items.
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			List<AutoCompleteChoice> list = choices;
			AutoCompleteChoice aC = new AutoCompleteChoice("Month( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeMonth(), null);
			aC.SetPreferred(true);
			list.Add(aC);
			List<AutoCompleteChoice> list2 = choices;
			AutoCompleteChoice aC2 = new AutoCompleteChoice("Year( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeYear(), null);
			aC2.SetPreferred(true);
			list2.Add(aC2);
			List<AutoCompleteChoice> list3 = choices;
			AutoCompleteChoice aC3 = new AutoCompleteChoice("DayOfWeek( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeDayOfWeek(), null);
			aC3.SetPreferred(true);
			list3.Add(aC3);
			List<AutoCompleteChoice> list4 = choices;
			AutoCompleteChoice aC4 = new AutoCompleteChoice("DayOfMonth( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeDayOfMonth(), null);
			aC4.SetPreferred(true);
			list4.Add(aC4);
			List<AutoCompleteChoice> list5 = choices;
			AutoCompleteChoice aC5 = new AutoCompleteChoice("DayOfYear( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeDayOfYear(), null);
			aC5.SetPreferred(true);
			list5.Add(aC5);
			List<AutoCompleteChoice> list6 = choices;
			AutoCompleteChoice aC6 = new AutoCompleteChoice("Hour( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeHour(), null);
			aC6.SetPreferred(true);
			list6.Add(aC6);
			List<AutoCompleteChoice> list7 = choices;
			AutoCompleteChoice aC7 = new AutoCompleteChoice("Minute( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeMinute(), null);
			aC7.SetPreferred(true);
			list7.Add(aC7);
			List<AutoCompleteChoice> list8 = choices;
			AutoCompleteChoice aC8 = new AutoCompleteChoice("Second( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeSecond(), null);
			aC8.SetPreferred(true);
			list8.Add(aC8);
			List<AutoCompleteChoice> list9 = choices;
			// When the fifth argument is not null, it carries the fuller signature with optional
			// arguments in brackets, here a culture flag. Entries with no optional arguments pass
			// null.
			AutoCompleteChoice aC9 = new AutoCompleteChoice("FromString( string )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeFromString(), "FromString( string [, useLocalCultureInfo])");
			aC9.SetPreferred(true);
			list9.Add(aC9);
			List<AutoCompleteChoice> list10 = choices;
			AutoCompleteChoice aC10 = new AutoCompleteChoice("ToString( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeToString(), "ToString( dateTime [, formatString, useLocalCultureInfo] )");
			aC10.SetPreferred(true);
			list10.Add(aC10);
			List<AutoCompleteChoice> list11 = choices;
			AutoCompleteChoice aC11 = new AutoCompleteChoice("DaysInMonth( month, year )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeDaysInMonth(), null);
			aC11.SetPreferred(true);
			list11.Add(aC11);
			List<AutoCompleteChoice> list12 = choices;
			// SystemNow and SystemNowUtc are listed without parentheses, unlike the entries that
			// take a dateTime argument.
			AutoCompleteChoice aC12 = new AutoCompleteChoice("SystemNow", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeSystemNow(), null);
			aC12.SetPreferred(true);
			list12.Add(aC12);
			List<AutoCompleteChoice> list13 = choices;
			AutoCompleteChoice aC13 = new AutoCompleteChoice("SystemNowUtc", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForDateTimeSystemNowUtc(), null);
			aC13.SetPreferred(true);
			list13.Add(aC13);
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// Returns null for every name, so no DateTime member has further members to complete.
		return null;
	}
}
