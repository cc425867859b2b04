using System.Collections.Generic;
using System.Linq;
using Dorvetec;
using Expressions2;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// The expression keywords (True, False, Infinity, Nothing and the parent object keyword).
        /// </summary>
        private static IEnumerable<AutoCompleteChoice> YieldKeywordChoices()
        {
            return new KeywordChoiceEnumerator(-2);
        }

        /// <summary>
        /// The built-in namespaces (Random, Math, Run).
        /// </summary>
        private static IEnumerable<AutoCompleteChoice> YieldNamespaceChoices()
        {
            return new NamespaceChoiceEnumerator(-2);
        }

        /// <summary>
        /// The built-in values referred to by name (TimeNow).
        /// </summary>
        private static IEnumerable<AutoCompleteChoice> YieldReferenceChoices()
        {
            return new FunctionChoiceEnumerator(-2);
        }

        /// <summary>
        /// The definitions in scope offered as choices: every one but the built-in Agent
        /// definition of the nested collections, which the other providers leave out as well.
        /// </summary>
        private bool IsOfferedDefinition(ObjectDefinition definition)
        {
            return definition != Textures.NestedCollection.GetOrAddDefinition(Context);
        }

        /// <summary>
        /// Completion beneath a dotted name of the model's functions (for example "Costs." in
        /// "Costs.Total"): the names under prefix, offered like the model's top-level names.
        /// </summary>
        private partial class ModelAutoCompleteObject
        {
            private readonly ObjectDefinition facility;
            private readonly string prefix;

            public ModelAutoCompleteObject(ObjectDefinition facility, string prefix)
            {
                this.facility = facility;
                // The prefix ends with the separator, so names beneath it follow it directly.
                this.prefix = prefix.EndsWith(".") ? prefix : prefix + ".";
            }

            /// <summary>
            /// Functions under the prefix come first, marked when they return an element; then
            /// each further dotted level under the prefix, as a namespace (or, when a function of
            /// that name exists too, by marking the function).
            /// </summary>
            public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions options, ObjectDefinition context)
            {
                List<string> visible = facility.GetVisibleNames(prefix).ToList();
                foreach (string name in visible)
                {
                    Properties2.ExpressionFunction function = facility.GetHierarchyHelper().FindByName(prefix + name);
                    AutoCompleteChoice choice = new AutoCompleteChoice(name, AutoCompleteChoiceType.Function, 2, function?.Description, null);
                    choice.SetPreferred(true);
                    choice.SetMarked(function != null && (function.GetResultType() == ExpressionResultType.Any || function.GetResultType() == ExpressionResultType.ElementReference));
                    choices.Add(choice);
                }
                foreach (string name in facility.GetDistinctNames(prefix))
                {
                    PrefixMatcher matcher = new PrefixMatcher();
                    matcher.Prefix = name;
                    if (visible.Contains(name))
                    {
                        AutoCompleteChoice existing = choices.Find(matcher.MatchesAutoCompleteName);
                        if (existing != null)
                        {
                            existing.SetMarked(true);
                        }
                    }
                    else
                    {
                        AutoCompleteChoice choice = new AutoCompleteChoice(name, AutoCompleteChoiceType.Namespace, -1, "", null);
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                }
            }
        }
    }
}
