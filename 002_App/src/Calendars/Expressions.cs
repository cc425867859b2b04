/*
 * Supplies fixed completion lists for expression editing: one provider for the functions under the
 * schedule keyword, one for the members of a task token, and a nested one for the members of a
 * task's seized-resource list. Each provider is a singleton reached through Instance. Each one
 * appends entries to a caller-owned list only when the IncludeTables flag is clear, so table-only
 * completion sees none of them. GetAutoCompleteObject chains the providers. A name typed under
 * TokenCompletion can yield ResourceListCompletion or a typed-object provider, and
 * ResourceListCompletion in turn resolves its item-returning members. Names with no deeper members
 * resolve to null.
 */
using System.Collections.Generic;
using ComponentExtensions;
using Expressions2;
using Localization;
using Resources2;
using Dorvetec;
using Storage;
using Definitions;

namespace Calendars
{
    /// <summary>
    /// Lists the schedule functions. The argument placeholder in each entry's text shows whether a
    /// function takes one date-time or a from/to pair.
    /// </summary>
    sealed class DateTimeCompletion : IAutoCompleteProvider
    {
        /// <summary>
        /// The single shared instance. The private constructor below keeps callers from creating
        /// others.
        /// </summary>
        public static DateTimeCompletion Instance { get; } = new DateTimeCompletion();

        private DateTimeCompletion() { }

        /// <summary>
        /// Keyword and Description are read from ReferenceNames and ResourceStrings on each access
        /// rather than stored in the instance.
        /// </summary>
        public string Keyword { get { return ReferenceNames.ScheduleKeyword; } }

        public string Description { get { return ResourceStrings.DescriptionForSchedulePropertyScheduleKeyword; } }

        /// <summary>
        /// Appends eight preferred function entries in a fixed order. The list is only added to,
        /// never cleared, so entries already in it are kept. The flag test masks with a bitwise
        /// AND, so other flags set alongside IncludeTables do not affect it.
        /// </summary>
        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if ((flags & AutoCompleteOptions.IncludeTables) == 0)
            {
                // Name carries no argument placeholder, unlike the seven entries that follow.
                var name = new AutoCompleteChoice(ReferenceNames.NameKeyword, AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionName, null);
                name.SetPreferred(true);
                choices.Add(name);
                // The display text is the keyword plus a literal parameter hint, so the value
                // function shows as its keyword followed by "( dateTime )".
                var value = new AutoCompleteChoice(ReferenceNames.ValueKeyword + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionValue, null);
                value.SetPreferred(true);
                choices.Add(value);
                var nextValue = new AutoCompleteChoice(ReferenceNames.NextValueKeyword + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionNextValue, null);
                nextValue.SetPreferred(true);
                choices.Add(nextValue);
                var timeOfNextValue = new AutoCompleteChoice(ReferenceNames.TimeOfNextValueKeyword + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionTimeOfNextValue, null);
                timeOfNextValue.SetPreferred(true);
                choices.Add(timeOfNextValue);
                var timeUntilNextValue = new AutoCompleteChoice(ReferenceNames.TimeUntilNextValueKeyword + "( dateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionTimeUntilNextValue, null);
                timeUntilNextValue.SetPreferred(true);
                choices.Add(timeUntilNextValue);
                // The last three functions (average, minimum and maximum) take a from/to pair
                // instead of a single date-time.
                var averageValue = new AutoCompleteChoice(ReferenceNames.AverageValueKeyword + "( fromDateTime, toDateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionAverageValue, null);
                averageValue.SetPreferred(true);
                choices.Add(averageValue);
                var minimumValue = new AutoCompleteChoice(ReferenceNames.MinimumValueKeyword + "( fromDateTime, toDateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionMinimumValue, null);
                minimumValue.SetPreferred(true);
                choices.Add(minimumValue);
                var maximumValue = new AutoCompleteChoice(ReferenceNames.MaximumValueKeyword + "( fromDateTime, toDateTime )", AutoCompleteChoiceType.Function, 2, ResourceStrings.DescriptionForScheduleFunctionMaximumValue, null);
                maximumValue.SetPreferred(true);
                choices.Add(maximumValue);
            }
        }

        /// <summary>
        /// None of the schedule functions exposes members, so every name yields null.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            return null;
        }
    }

    /// <summary>
    /// Lists the members of a task token. Exactly the entries whose result is itself an object are
    /// marked (PrimaryToken, AssociatedObject, SeizedResources), and these are the three names
    /// GetAutoCompleteObject resolves further.
    /// </summary>
    sealed class TokenCompletion : IAutoCompleteProvider
    {
        /// <summary>
        /// Instance has a private setter, so only this class can replace the shared object.
        /// </summary>
        public static TokenCompletion Instance { get; private set; } = new TokenCompletion();

        private TokenCompletion() { }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if ((flags & AutoCompleteOptions.IncludeTables) == 0)
            {
                // Member names here are literal strings, and they must match the literals compared
                // in GetAutoCompleteObject for further completion to work.
                var primaryToken = new AutoCompleteChoice("PrimaryToken", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskPrimaryTokenDescription(), null);
                primaryToken.SetMarked(true);
                primaryToken.SetPreferred(true);
                choices.Add(primaryToken);
                var associatedObject = new AutoCompleteChoice("AssociatedObject", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskAssociatedObjectDescription(), null);
                associatedObject.SetMarked(true);
                associatedObject.SetPreferred(true);
                choices.Add(associatedObject);
                var sequenceNumber = new AutoCompleteChoice("SequenceNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSequenceNumberDescription(), null);
                sequenceNumber.SetPreferred(true);
                choices.Add(sequenceNumber);
                var idNumber = new AutoCompleteChoice("IDNumber", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskIDNumberDescription(), null);
                idNumber.SetPreferred(true);
                choices.Add(idNumber);
                var name = new AutoCompleteChoice("Name", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskNameDescription(), null);
                name.SetPreferred(true);
                choices.Add(name);
                var executionId = new AutoCompleteChoice("ExecutionID", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskExecutionIDDescription(), null);
                executionId.SetPreferred(true);
                choices.Add(executionId);
                var timeStarted = new AutoCompleteChoice("TimeStarted", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskTimeStartedDescription(), null);
                timeStarted.SetPreferred(true);
                choices.Add(timeStarted);
                var timeInProcess = new AutoCompleteChoice("TimeInProcess", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskTimeInProcessDescription(), null);
                timeInProcess.SetPreferred(true);
                choices.Add(timeInProcess);
                // SeizedResources is the only namespace-typed entry here. It uses its own icon
                // index and is explicitly not preferred, which sets it apart from the function
                // entries.
                var seizedResources = new AutoCompleteChoice("SeizedResources", AutoCompleteChoiceType.Namespace, 7, ResourceStrings.TaskSeizedResourcesDescription(), null);
                seizedResources.SetMarked(true);
                seizedResources.SetPreferred(false);
                choices.Add(seizedResources);
            }
        }

        /// <summary>
        /// Resolves the three marked names: PrimaryToken to a typed provider over TokenDefinition,
        /// AssociatedObject to one over ObjectDefinition, and SeizedResources to the shared list
        /// provider. Any other name, including the other listed members, gives null.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if (StringExtensions.IsSameIgnoreCaseAlt(objectName, "PrimaryToken"))
            {
                // A new TypedObjectAutoComplete is built on every call, whereas the
                // seized-resources provider below is a reused singleton.
                return new TypedObjectAutoComplete(typeof(TokenDefinition));
            }
            else if (StringExtensions.IsSameIgnoreCaseAlt(objectName, "AssociatedObject"))
            {
                return new TypedObjectAutoComplete(typeof(ObjectDefinition));
            }
            else if (StringExtensions.IsSameIgnoreCaseAlt(objectName, "SeizedResources"))
            {
                return ResourceListCompletion.Instance;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Members of the seized-resource list. Because the class is private and nested, it is
        /// reachable only through TokenCompletion.
        /// </summary>
        private sealed class ResourceListCompletion : IAutoCompleteProvider
        {
            public static ResourceListCompletion Instance { get; private set; } = new ResourceListCompletion();

            private ResourceListCompletion() { }

            public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
            {
                if ((flags & AutoCompleteOptions.IncludeTables) == 0)
                {
                    // The entries that return a resource (FirstItem, LastItem, ItemAtIndex) are
                    // marked. The count, index, membership, capacity and efficiency entries are
                    // not.
                    var numberItems = new AutoCompleteChoice("NumberItems", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesNumberItemsDescription(), null);
                    numberItems.SetPreferred(true);
                    choices.Add(numberItems);
                    var firstItem = new AutoCompleteChoice("FirstItem", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesFirstItemDescription(), null);
                    firstItem.SetMarked(true);
                    firstItem.SetPreferred(true);
                    choices.Add(firstItem);
                    var lastItem = new AutoCompleteChoice("LastItem", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesLastItemDescription(), null);
                    lastItem.SetMarked(true);
                    lastItem.SetPreferred(true);
                    choices.Add(lastItem);
                    // IndexOfItem, Contains and CapacitySeizedOf take a resource, ItemAtIndex
                    // takes an index, and AggregateEfficiency takes a type, as their hint texts
                    // show.
                    var indexOfItem = new AutoCompleteChoice("IndexOfItem( resource )", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesIndexOfItemDescription(), null);
                    indexOfItem.SetPreferred(true);
                    choices.Add(indexOfItem);
                    var itemAtIndex = new AutoCompleteChoice("ItemAtIndex( index )", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesItemAtIndexDescription(), null);
                    itemAtIndex.SetMarked(true);
                    itemAtIndex.SetPreferred(true);
                    choices.Add(itemAtIndex);
                    var contains = new AutoCompleteChoice("Contains( resource )", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesContainsDescription(), null);
                    contains.SetPreferred(true);
                    choices.Add(contains);
                    var capacitySeizedOf = new AutoCompleteChoice("CapacitySeizedOf( resource )", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesCapacitySeizedOfDescription(), null);
                    capacitySeizedOf.SetPreferred(true);
                    choices.Add(capacitySeizedOf);
                    var aggregateEfficiency = new AutoCompleteChoice("AggregateEfficiency( type )", AutoCompleteChoiceType.Function, 2, ResourceStrings.TaskSeizedResourcesAggregateEfficiencyDescription(), null);
                    aggregateEfficiency.SetPreferred(true);
                    choices.Add(aggregateEfficiency);
                }
            }

            /// <summary>
            /// Only the three resource-returning members resolve further, each to a fresh provider
            /// over ObjectDefinition. ItemAtIndex is matched by its bare name, without the "( index
            /// )" hint shown in the list.
            /// </summary>
            public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(objectName, "FirstItem") || StringExtensions.IsSameIgnoreCaseAlt(objectName, "LastItem") || StringExtensions.IsSameIgnoreCaseAlt(objectName, "ItemAtIndex"))
                {
                    return new TypedObjectAutoComplete(typeof(ObjectDefinition));
                }

                return null;
            }
        }
    }
}
