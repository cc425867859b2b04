/*
 * Offers completion entries for the Color namespace: a FromRGB function followed by one entry per
 * DorvetecKnownColor name, appended to the caller's list unless the options include IncludeTables.
 * Unlike its siblings, it is built per instance with an ObjectDefinition, and its name and help
 * topic come from static methods.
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
internal sealed class ColorCompletionProvider : IAutoCompleteProvider
{
	private ObjectDefinition definition;

	[SpecialName]
	public static string GetName()
	{
		return "Color";
	}

	[SpecialName]
	public static string GetHelpTopic()
	{
		return ResourceStrings.DescriptionForColorNamespace();
	}

	internal ColorCompletionProvider(ObjectDefinition definition)
	{
		this.definition = definition;
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			// Entries go after whatever the list already holds, with FromRGB first. The color
			// names use the Color choice type and the numeric argument 19 instead of 2.
			List<AutoCompleteChoice> list = choices;
			AutoCompleteChoice aC = new AutoCompleteChoice("FromRGB( R, G, B )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForColorFromRGB(), null);
			aC.SetPreferred(true);
			list.Add(aC);
			// One entry is added per DorvetecKnownColor member name, so adding an enum member adds a
			// choice with no other change. Color entries have no description.
			string[] names = Enum.GetNames(typeof(Dorvetec.Utils.DorvetecKnownColor));
			for (int i = 0; i < names.Length; i++)
			{
				List<AutoCompleteChoice> list2 = choices;
				AutoCompleteChoice aC2 = new AutoCompleteChoice(names[i], AutoCompleteChoiceType.Color, 19, null, null);
				aC2.SetPreferred(true);
				list2.Add(aC2);
			}
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		return null;
	}
}
