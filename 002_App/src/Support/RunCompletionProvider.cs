/*
 * Supplies completion entries for the Run namespace: eighteen named values such as TimeNow,
 * ReplicationNumber and ModelName, plus a FreezePeriod entry that depends on a license check for
 * the definition's context. The static constructor builds a shared instance, which GetInstance
 * hands out. Entries are appended only when the options lack IncludeTables, and no member resolves
 * to a nested provider.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Localization;
using Dorvetec;
using Expressions2;
using ComponentExtensions;
using Storage;
namespace Support;
internal sealed class RunCompletionProvider : IAutoCompleteProvider
{
	/// <summary>
	/// Assigned once by the static constructor before first use. With the private constructor, this
	/// is the only instance, and GetInstance returns it on each call.
	/// </summary>
	private static readonly RunCompletionProvider instance;

	static RunCompletionProvider()
	{
		instance = new RunCompletionProvider();
	}

	private RunCompletionProvider()
	{
	}

	[SpecialName]
	public static RunCompletionProvider GetInstance()
	{
		return instance;
	}

	[SpecialName]
	public string Name()
	{
		return "Run";
	}

	[SpecialName]
	public string HelpTopic()
	{
		return ResourceStrings.DescriptionForRunNamespace;
	}

	public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// With IncludeTables set the list is left as it was. Otherwise the eighteen fixed entries
		// are appended in order after existing items, and FreezePeriod may follow last.
		if (!options.HasFlag(AutoCompleteOptions.IncludeTables))
		{
			List<AutoCompleteChoice> list = choices;
			// Every entry here is a bare name with no parentheses or arguments, preferred, of the
			// Function choice type, and without a fuller signature.
			AutoCompleteChoice aC = new AutoCompleteChoice("TimeNow", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunTimeNow, null);
			aC.SetPreferred(true);
			list.Add(aC);
			List<AutoCompleteChoice> list2 = choices;
			AutoCompleteChoice aC2 = new AutoCompleteChoice("EndingTime", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunEndingTime, null);
			aC2.SetPreferred(true);
			list2.Add(aC2);
			List<AutoCompleteChoice> list3 = choices;
			AutoCompleteChoice aC3 = new AutoCompleteChoice("RandomnessDisabled", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunRandomnessDisabled, null);
			aC3.SetPreferred(true);
			list3.Add(aC3);
			List<AutoCompleteChoice> list4 = choices;
			AutoCompleteChoice aC4 = new AutoCompleteChoice("WarmUpPeriod", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunWarmUpPeriod, null);
			aC4.SetPreferred(true);
			list4.Add(aC4);
			List<AutoCompleteChoice> list5 = choices;
			AutoCompleteChoice aC5 = new AutoCompleteChoice("ReplicationNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunReplicationNumber, null);
			aC5.SetPreferred(true);
			list5.Add(aC5);
			List<AutoCompleteChoice> list6 = choices;
			AutoCompleteChoice aC6 = new AutoCompleteChoice("ReplicationsRequired", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunReplicationsRequired, null);
			aC6.SetPreferred(true);
			list6.Add(aC6);
			List<AutoCompleteChoice> list7 = choices;
			AutoCompleteChoice aC7 = new AutoCompleteChoice("ScenarioName", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunScenarioName, null);
			aC7.SetPreferred(true);
			list7.Add(aC7);
			List<AutoCompleteChoice> list8 = choices;
			AutoCompleteChoice aC8 = new AutoCompleteChoice("ExperimentName", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunExperimentName, null);
			aC8.SetPreferred(true);
			list8.Add(aC8);
			List<AutoCompleteChoice> list9 = choices;
			AutoCompleteChoice aC9 = new AutoCompleteChoice("ProjectName", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunProjectName, null);
			aC9.SetPreferred(true);
			list9.Add(aC9);
			List<AutoCompleteChoice> list10 = choices;
			AutoCompleteChoice aC10 = new AutoCompleteChoice("ModelName", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunModelName, null);
			aC10.SetPreferred(true);
			list10.Add(aC10);
			List<AutoCompleteChoice> list11 = choices;
			AutoCompleteChoice aC11 = new AutoCompleteChoice("Mode", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunMode, null);
			aC11.SetPreferred(true);
			list11.Add(aC11);
			List<AutoCompleteChoice> list12 = choices;
			AutoCompleteChoice aC12 = new AutoCompleteChoice("UpdateInterval", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunUpdateInterval, null);
			aC12.SetPreferred(true);
			list12.Add(aC12);
			List<AutoCompleteChoice> list13 = choices;
			AutoCompleteChoice aC13 = new AutoCompleteChoice("ResultSetId", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunResultSetId, null);
			aC13.SetPreferred(true);
			list13.Add(aC13);
			List<AutoCompleteChoice> list14 = choices;
			AutoCompleteChoice aC14 = new AutoCompleteChoice("ResultSetTimeStampUtcString", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunResultSetTimeStampUtcString, null);
			aC14.SetPreferred(true);
			list14.Add(aC14);
			List<AutoCompleteChoice> list15 = choices;
			AutoCompleteChoice aC15 = new AutoCompleteChoice("RunNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunRunNumber, null);
			aC15.SetPreferred(true);
			list15.Add(aC15);
			List<AutoCompleteChoice> list16 = choices;
			AutoCompleteChoice aC16 = new AutoCompleteChoice("RealTimeClock", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunRealTimeClock, null);
			aC16.SetPreferred(true);
			list16.Add(aC16);
			List<AutoCompleteChoice> list17 = choices;
			AutoCompleteChoice aC17 = new AutoCompleteChoice("TimeNowUtc", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunTimeNowUtc, null);
			aC17.SetPreferred(true);
			list17.Add(aC17);
			List<AutoCompleteChoice> list18 = choices;
			AutoCompleteChoice aC18 = new AutoCompleteChoice("TimeNowUtcOffset", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunTimeNowUtcOffset, null);
			aC18.SetPreferred(true);
			list18.Add(aC18);
			// The definition must be non-null once this branch is reached, since its Context is
			// read directly. A null Context skips the license check and leaves FreezePeriod out.
			if (definition.Context != null)
			{
				// A license manager is created for the context and asked for extended features. If
				// Create returns null, the null-conditional call yields null and ?? false treats
				// that as no, so FreezePeriod appears only when the check succeeds. For example, a
				// context without extended features gets eighteen entries, and one with them gets
				// nineteen.
				if (Schedules.LicenseManager.Create(definition.Context)?.HasExtendedFeatures() ?? false)
				{
					List<AutoCompleteChoice> list19 = choices;
					AutoCompleteChoice aC19 = new AutoCompleteChoice("FreezePeriod", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForRunFreezePeriod, null);
					aC19.SetPreferred(true);
					list19.Add(aC19);
				}
			}
		}
	}

	public IAutoCompleteProvider GetAutoCompleteObject(string name, AutoCompleteOptions options, ObjectDefinition definition)
	{
		// Returns null for any name, so no Run member opens a further level of completion.
		return null;
	}
}
