/*
 * Declares the list-format property that refers to a changeover matrix. Its instances are built
 * from table rows as ChangeoverMatrixDefinition, its choices come from a ChoiceValueProvider, and
 * its autocomplete offers a named-root keyword and a matrix-cell keyword unless tables are
 * requested.
 */
using System.Collections.Generic;
using AllocationModel;
using Bindings;
using Calendars;
using ComponentExtensions;
using Expressions2;
using Localization;
using Properties2;
using Storage;

namespace LogExpressions;

[Dorvetec.Containers.PropertyDefinitionName("ChangeoverMatrixProperty")]
internal class ChangeoverMatrixPropertyDefinition : PropertyDefinition, GalteZa.IChangeoverMatrixReferencePropertyDefinition, GalteZa.IPropertyDefinition
{
	public ChangeoverMatrixPropertyDefinition(string name): base(name)
    {
        DataFormat = Dorvetec.DataFormat.List;
        // The null string is the default and also heads the choice list through ValueProvider.
        DefaultString = NullString;
    }

	public override PropertyInstance CreateInstance(TableRow propertyInstanceState)
	{
		return new ChangeoverMatrixDefinition(this, propertyInstanceState);
	}

	internal override IValueLookup ValueProvider
	{
		get
		{
			// A new provider on every read, with the null string as the first choice.
			return new ChoiceValueProvider(NullString);
		}
	}

	public override string GetGridObjectClassName()
	{
		return ResourceStrings.ChangeoverMatrixPropertyClassName;
	}

	public override string GetGridObjectDescription()
	{
		return ResourceStrings.ChangeoverMatrixPropertyLongDescription;
	}

	public override void GetAutoCompleteChoices(List<AutoCompleteChoice> options, AutoCompleteOptions valueOptions, Storage.ObjectDefinition accessor)
	{
		// When tables are requested, the two keywords are skipped and only the base choices are
		// added.
		if (!valueOptions.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			// The named-root keyword is marked, while the row/column keyword below is unmarked but
			// preferred.
			AutoCompleteChoice autoCompleteChoice = new AutoCompleteChoice(NamedRootAutoComplete.Instance().Name(), Dorvetec.AutoCompleteChoiceType.Keyword, 24, NamedRootAutoComplete.Instance().Caption(), null);
			autoCompleteChoice.SetMarked(true);
			options.Add(autoCompleteChoice);
			AutoCompleteChoice autoCompleteChoice2 = new AutoCompleteChoice(ReferenceNames.MatrixKeyword + "[row,col]", Dorvetec.AutoCompleteChoiceType.Keyword, 24, ResourceStrings.DescriptionForChangeoverMatrixPropertyMatrixValueKeyword(), null);
			autoCompleteChoice2.SetMarked(false);
			autoCompleteChoice2.SetPreferred(true);
			options.Add(autoCompleteChoice2);
		}
		base.GetAutoCompleteChoices(options, valueOptions, accessor);
	}

    /// <summary>
    /// Only the named root gets a provider, matched ignoring case; any other text returns null.
    /// </summary>
    public override IAutoCompleteProvider GetAutoCompleteObject(string text, AutoCompleteOptions valueOptions, Storage.ObjectDefinition accessor)
	{
		if (StringExtensions.IsSameIgnoreCase(NamedRootAutoComplete.Instance().Name(), text))
		{
			return NamedRootAutoComplete.Instance();
		}
		return null;
	}
}
