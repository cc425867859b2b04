/*
 * Supplies completion entries for the Location namespace: the coordinates X, Y and Z and the
 * values Latitude and Longitude, each preferred and described by a localized string. One shared
 * instance comes from the static constructor through GetInstance, while Name and HelpTopic are
 * static. Entries are appended to the caller's list only when the options lack IncludeTables, and
 * no member resolves to a nested provider.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Localization;
using Dorvetec;
using Expressions2;
using ComponentExtensions;
using Storage;
namespace Support;
internal sealed class LocationCompletionProvider : IAutoCompleteProvider
{
	private static readonly LocationCompletionProvider instance;

	static LocationCompletionProvider()
	{
		instance = new LocationCompletionProvider();
	}

	private LocationCompletionProvider()
	{
	}

	[SpecialName]
	public static LocationCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public static string Name()
	{
		return "Location";
	}

	[SpecialName]
	public static string HelpTopic()
	{
		return ResourceStrings.DescriptionForLocation();
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// When IncludeTables is set nothing is added. Otherwise the five entries go after any
		// existing items in the order X, Y, Z, Latitude, Longitude.
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			List<AutoCompleteChoice> list = choices;
			AutoCompleteChoice aC = new AutoCompleteChoice("X", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationX(), null);
			aC.SetPreferred(true);
			list.Add(aC);
			List<AutoCompleteChoice> list2 = choices;
			AutoCompleteChoice aC2 = new AutoCompleteChoice("Y", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationY(), null);
			aC2.SetPreferred(true);
			list2.Add(aC2);
			List<AutoCompleteChoice> list3 = choices;
			AutoCompleteChoice aC3 = new AutoCompleteChoice("Z", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationZ(), null);
			aC3.SetPreferred(true);
			list3.Add(aC3);
			List<AutoCompleteChoice> list4 = choices;
			AutoCompleteChoice aC4 = new AutoCompleteChoice("Latitude", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationLatitude(), null);
			aC4.SetPreferred(true);
			list4.Add(aC4);
			List<AutoCompleteChoice> list5 = choices;
			AutoCompleteChoice aC5 = new AutoCompleteChoice("Longitude", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForLocationLongitude(), null);
			aC5.SetPreferred(true);
			list5.Add(aC5);
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// Returns null for any name, so completion never descends below a Location member.
		return null;
	}
}
