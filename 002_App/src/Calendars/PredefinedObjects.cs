/*
 * Builds completion lists for object-scoped keywords in expressions. ObjectCompletionBase gathers
 * the Is keyword, definitions, tokens, the context's element definitions and bound tables, and
 * resolves a typed name against those same sources in a fixed order. CandidateCompletion and
 * OwnerCompletion are thin subclasses that add only a keyword and a description.
 * IsKeywordCompletion offers definitions, element definitions, model elements and object-reference
 * properties of the scope it is handed. ParentObjectCompletion delegates both listing and lookup
 * to CompletionHelper, using the context's own definition. Every provider here except
 * ParentObjectCompletion lists nothing while IncludeTables is set; ParentObjectCompletion leaves
 * flag handling to CompletionHelper.
 */
using System.Collections.Generic;
using System.Linq;
using Calendars;
using ComponentExtensions;
using DataTable2;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using Properties2;
using Resources2;
using Dorvetec;
using Storage;
using Textures;
using Definitions;
using LogExpressions;
using Tables;
using ElementDefinition = Hosting.ElementDefinition;

namespace Calendars
{
    /// <summary>
    /// Base for keywords whose members come from an object definition captured at construction.
    /// </summary>
    abstract class ObjectCompletionBase : IAutoCompleteProvider
    {
        /// <summary>
        /// The captured definition. Choice listing reads definitions, tokens and tables from this
        /// field, and name lookup reads only tables from it. Everything else uses the scope
        /// argument passed to each call.
        /// </summary>
        ObjectDefinition scope;

        internal ObjectCompletionBase(ObjectDefinition scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// Entry order is the Is keyword, then definitions, tokens, element definitions and tables.
        /// All entries are marked, but only definitions and element definitions are preferred.
        /// </summary>
        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if ((flags & AutoCompleteOptions.IncludeTables) == 0)
            {
                var isChoice = new AutoCompleteChoice(IsKeywordCompletion.Keyword, AutoCompleteChoiceType.Keyword, 33, IsKeywordCompletion.Description, null);
                isChoice.SetMarked(true);
                choices.Add(isChoice);

                // The lambda reads the scope argument, not the field. It drops the definition that
                // NestedCollection.GetOrAddDefinition returns for that context, so that definition
                // is never offered.
                foreach (var definition in this.scope.CreateDisposableScope(d => d != NestedCollection.GetOrAddDefinition(scope.Context)))
                {
                    var choice = new AutoCompleteChoice(definition.ExpressionIdentifier, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description, null);
                    choice.SetMarked(true);
                    choice.SetPreferred(true);
                    choices.Add(choice);
                }

                foreach (TokenDefinition token in this.scope.GetTokenList())
                {
                    var choice = new AutoCompleteChoice(token.Name, AutoCompleteChoiceType.TokenReference, 16, token.Description, null);
                    choice.SetMarked(true);
                    choices.Add(choice);
                }

                // Element definitions are listed only when the argument scope has a non-null
                // context.
                if (scope.Context != null)
                {
                    foreach (ElementDefinition child in ElementDefinition.GetAllDefinitions(scope.Context))
                    {
                        var choice = new AutoCompleteChoice(child.Name, AutoCompleteChoiceType.ElementReference, 5, child.Description, null);
                        choice.SetPreferred(true);
                        choice.SetMarked(true);
                        choices.Add(choice);
                    }
                }

                foreach (BoundTable table in this.scope.GetScheduleHelper())
                {
                    var choice = new AutoCompleteChoice(table.Name, AutoCompleteChoiceType.Table, 12, table.Description, null);
                    choice.SetMarked(true);
                    choices.Add(choice);
                }
            }
        }

        /// <summary>
        /// Lookup follows a fixed order: the Is keyword, then definitions, tokens, element
        /// definitions and tables. The first hit wins, so a definition hides a token or table of
        /// the same name, and null means nothing matched.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if (StringExtensions.IsSameIgnoreCase(objectName, IsKeywordCompletion.Keyword))
                return new IsKeywordCompletion();

            var definition = scope.GetQueryHelper().GetDefinitionByName(objectName);
            if (definition != null)
            {
                return definition;
            }

            ElementDefinition element = scope.GetTokenDefinitions().Find(objectName);
            if (element != null)
            {
                return element;
            }

            if (scope.Context != null)
            {
                ElementDefinition childObject = ElementDefinition.FindDefinition(objectName, scope.Context);
                if (childObject != null)
                {
                    return childObject;
                }
            }

            BoundTable table = this.scope.GetScheduleHelper().FindTable(objectName);
            if (table != null)
            {
                return table;
            }

            return null;
        }
    }

    /// <summary>
    /// Completes the name after Is from the scope passed into each call, because this class keeps
    /// no stored scope.
    /// </summary>
    sealed class IsKeywordCompletion : IAutoCompleteProvider
    {
        internal IsKeywordCompletion() { }

        public static string Keyword { get { return "Is"; } }

        public static string Description { get { return ResourceStrings.DescriptionForIsKeyword(); } }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            // Nothing is listed when the scope is null or IncludeTables is set. HasFlag performs
            // the same test as the bitwise checks in the other providers.
            if (!flags.HasFlag(AutoCompleteOptions.IncludeTables) && scope != null)
            {
                foreach (var definition in scope.CreateDisposableScope(d => d != NestedCollection.GetOrAddDefinition(scope.Context)))
                {
                    var choice = new AutoCompleteChoice(definition.ExpressionIdentifier, definition.AutoCompleteChoiceType, (int)definition.AutoCompleteChoiceIconIndex, definition.Description, null);
                    choice.SetPreferred(true);
                    choices.Add(choice);
                }

                foreach (ElementDefinition child in ElementDefinition.GetAllDefinitions(scope.Context))
                {
                    var choice = new AutoCompleteChoice(child.Name, AutoCompleteChoiceType.ElementReference, 5, child.Description, null);
                    choice.SetPreferred(true);
                    choices.Add(choice);
                }

                // A model element is offered when it is public, or when IncludeStates is set, in
                // which case every element is offered.
                scope.ForEachElement((ModelElement obj) =>
                {
                    if (obj.IsPublic() || flags.HasFlag(AutoCompleteOptions.IncludeStates))
                    {
                        var choice = new AutoCompleteChoice(obj.Name, obj.AutoCompleteChoiceType, (int)obj.AutoCompleteChoiceIconIndex, obj.Description, null);
                        choice.SetPreferred(true);
                        choices.Add(choice);
                    }
                });

                // Only root-group properties of type ObjectReferenceProperty are listed, each with
                // icon index 0.
                foreach (PropertyDefinition property in scope.GetRootPropertyGroup().GetProperties().OfType<ModelElements.ObjectReferenceProperty>())
                {
                    var choice = new AutoCompleteChoice(property.Name, AutoCompleteChoiceType.Property, 0, property.Description, null);
                    choice.SetPreferred(true);
                    choices.Add(choice);
                }
            }
        }

        /// <summary>
        /// Resolves definitions first, then element definitions by name, then model elements
        /// through FindElement. That last search is not limited to public elements, unlike the
        /// choice list.
        /// </summary>
        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            if (scope != null)
            {
                var definition = scope.GetQueryHelper().GetDefinitionByName(objectName);
                if (definition != null)
                {
                    return definition;
                }
                var childObject = ElementDefinition.GetAllDefinitions(scope.Context).Find(child => StringExtensions.IsSameIgnoreCaseAlt(child.Name, objectName));
                if (childObject != null)
                {
                    return childObject;
                }
                ModelElement element = scope.FindElement(objectName, null);
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Resolves ParentObject against the definition of the scope's own context, always passing
    /// includeDefinitions as true.
    /// </summary>
    sealed class ParentObjectCompletion : IAutoCompleteProvider
    {
        internal ParentObjectCompletion() { }

        public static string Keyword { get { return "ParentObject"; } }

        public static string Description { get { return ResourceStrings.DescriptionForParentObjectKeyword(); } }

        public void GetAutoCompleteChoices(List<AutoCompleteChoice> choices, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            // The direct cast throws InvalidCastException when the definition is some other type.
            // A null definition passes through and takes CompletionHelper's no-element branch.
            CompletionHelper.AddChoices((ElementDefinition)ObjectDefinition.GetDefinition(scope.Context), choices, flags, scope, true);
        }

        public IAutoCompleteProvider GetAutoCompleteObject(string objectName, AutoCompleteOptions flags, ObjectDefinition scope)
        {
            return CompletionHelper.FindObject((ElementDefinition)ObjectDefinition.GetDefinition(scope.Context), objectName, flags, scope, true);
        }
    }
}

namespace Experimentation
{
    /// <summary>
    /// Adds only its keyword and description; listing and lookup are inherited from
    /// ObjectCompletionBase.
    /// </summary>
    sealed class CandidateCompletion : ObjectCompletionBase
    {
        internal CandidateCompletion(ObjectDefinition scope) : base(scope) { }

        public static string Keyword { get { return "Candidate"; } }

        public static string Description { get { return ResourceStrings.DescriptionForCandidateKeyword(); } }
    }

    /// <summary>
    /// Same shape as CandidateCompletion, with a different keyword and description.
    /// </summary>
    sealed class OwnerCompletion : ObjectCompletionBase
    {
        internal OwnerCompletion(ObjectDefinition scope) : base(scope) { }

        public static string Keyword { get { return "Owner"; } }

        public static string Description { get { return ResourceStrings.DescriptionForOwnerKeyword(); } }
    }
}
