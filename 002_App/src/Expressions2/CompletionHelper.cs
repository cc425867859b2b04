/*
 * Shared listing and lookup logic for a keyword that may or may not point at a known element. With
 * no element, it offers every non-deprecated element definition of the scope's context, plus the
 * scope's own definitions when asked. With an element, it can first add related definitions or
 * tokens, and then lets the element add its own choices. FindObject walks the same sources in a
 * matching order and returns the first provider found, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentExtensions;
using Hosting;
using Resources2;
using Scheduling;
using Dorvetec;
using Storage;
using Textures;
using TokenDefinition = Definitions.TokenDefinition;

namespace Expressions2
{
    sealed class CompletionHelper
    {
        /// <summary>
        /// With IncludeTables set, only element definitions that have statistics or resources are
        /// kept, and no entry is preferred. With it clear, all entries are kept and preferred.
        /// CreateChoice marks every entry.
        /// </summary>
        public static void AddChoices(ElementDefinition element, List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope, bool includeDefinitions = false)
        {
            bool includeTables = flags.HasFlag(AutoCompleteOptions.IncludeTables);
            // Uses the same nested-collection exclusion as the object completions. It is applied
            // to definitions only, never to element definitions.
            Func<ObjectDefinition, bool> filter = d => d != NestedCollection.GetOrAddDefinition(scope.Context);

            if (element == null)
            {
                // ToList materialises the non-deprecated definitions before the loop starts adding
                // entries.
                foreach (var definition in ElementDefinition.GetAllDefinitions(scope.Context).Where(d => !ConstructorDelegateFactory.IsDeprecated(d.GetType())).ToList())
                {
                    if (!includeTables || definition.HasStatisticsOrResources())
                    {
                        choices.Add(CreateChoice(definition.Name, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description, !includeTables));
                    }
                }

                if (includeDefinitions)
                {
                    foreach (var definition in scope.CreateDisposableScope(filter))
                    {
                        choices.Add(CreateChoice(definition.ExpressionIdentifier, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description, !includeTables));
                    }
                }
            }
            else
            {
                // Only ObjectDefinition and TokenDefinition elements get extra entries; any other
                // element type goes straight to its own choices.
                if (includeDefinitions)
                {
                    if (element is ObjectDefinition objectDefinition)
                    {
                        foreach (var definition in scope.GetDefinitionsRelatedTo(objectDefinition, filter))
                        {
                            choices.Add(CreateChoice(definition.ExpressionIdentifier, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description, !includeTables));
                        }
                    }
                    else if (element is TokenDefinition)
                    {
                        foreach (TokenDefinition token in scope.GetTokenDefinitions())
                        {
                            choices.Add(CreateChoice(token.Name, AutoCompleteChoiceType.TokenReference, 16, token.Description, !includeTables));
                        }
                    }
                }

                // The element's own choices come after any related definitions or tokens, and the
                // element applies the flags itself.
                element.GetAutoCompleteChoices(choices, flags, scope);
            }
        }

        /// <summary>
        /// Returns the first match found. With no element, element definitions win over same-named
        /// related definitions, which are searched relative to the context's own definition and
        /// without the nested-collection filter.
        /// </summary>
        public static IAutoCompleteProvider FindObject(ElementDefinition element, string objectName, AutoCompleteOptions flags, ObjectDefinition scope, bool includeDefinitions = false)
        {
            if (element == null)
            {
                var definition = ElementDefinition.GetAllDefinitions(scope.Context).FirstOrDefault(d => StringExtensions.IsSameIgnoreCaseAlt(d.Name, objectName));
                if (definition != null)
                {
                    return definition;
                }

                if (includeDefinitions)
                {
                    var objectDefinition = scope.GetDefinitionsRelatedTo(ObjectDefinition.GetDefinition(scope.Context), null).FirstOrDefault(d => StringExtensions.IsSameIgnoreCaseAlt(d.ExpressionIdentifier, objectName));
                    if (objectDefinition != null)
                    {
                        return objectDefinition;
                    }
                }
            }
            else
            {
                if (includeDefinitions)
                {
                    if (element is ObjectDefinition parentDefinition)
                    {
                        var objectDefinition = scope.GetDefinitionsRelatedTo(parentDefinition, null).FirstOrDefault(d => StringExtensions.IsSameIgnoreCaseAlt(d.ExpressionIdentifier, objectName));
                        if (objectDefinition != null)
                        {
                            return objectDefinition;
                        }
                    }
                    else if (element is TokenDefinition)
                    {
                        // Among tokens with this name, keeps the first one that is owned by the
                        // scope or equals the context's token definition.
                        var token = scope.GetTokenDefinitions().FindAll(objectName).FirstOrDefault(t => t.GetOwner() == scope || t == TokenDefinition.GetDefinition(scope.Context));
                        if (token != null)
                        {
                            return token;
                        }
                    }
                }

                // Falls back to the element's own lookup only after the definition checks have
                // missed.
                var result = element.GetAutoCompleteObject(objectName, flags, scope);
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// Always marks the entry. Preferred is set only when requested and is left untouched
        /// otherwise.
        /// </summary>
        private static AutoCompleteChoice CreateChoice(string text, AutoCompleteChoiceType type, int iconIndex, string description, bool preferred)
        {
            var choice = new AutoCompleteChoice(text, type, iconIndex, description, null);
            choice.SetMarked(true);
            if (preferred)
            {
                choice.SetPreferred(true);
            }
            return choice;
        }
    }
}
