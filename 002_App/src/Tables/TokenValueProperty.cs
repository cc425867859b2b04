/*
 * Represents a table-row property whose text names a token definition. CompileValue resolves that
 * text, first against the default token type and then against the owning model's token
 * definitions, and caches the match in a field. While a match is cached, StringValue reports the
 * definition's name instead of the stored text. Token definition changes either clear the error
 * text or trigger a recompile.
 */
using Bindings;
using ComponentExtensions;
using Definitions;
using Localization;
using LogExpressions;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Dorvetec;
using TokenClassPropertyDefinition = DataTable2.TokenClassPropertyDefinition;
using ElementDefinition = Hosting.ElementDefinition;

namespace Tables
{
    internal class TokenValueProperty : PropertyInstance, IGridItemPropertySource
    {
        /// <summary>
        /// Set only by CompileValue, and null after a blank or failed compile.
        /// </summary>
        private ElementDefinition definition;

        public TokenValueProperty(TokenClassPropertyDefinition propertyDefinition, TableRow row) : base(propertyDefinition, row)
        {

        }
        public override TreeItem GetGridItemProperties(ContextFlags flags)
        {
            TreeItem item = new(PropertyDefinition.Name, PropertyDefinition.GetCategory(flags), RawValue, this.GetDisplayValue(flags), PropertyGridFeel.list, PropertyDefinition.GetDisplayName(flags), PropertyDefinition.GetDescription(flags, false), new ReferenceProperty<string>(this, GetText, SetText));
            return item;
        }

        public override string StringValue
        {
            get
            {
                if (definition != null)
                {
                    return definition.Name;
                }
                return base.RawValue;
            }
            set => base.RawValue = value;
        }

        public override string CompileValue()
        {
            // Cleared first so that a blank or unresolved value never keeps a definition from an
            // earlier compile.
            definition = null;
            string name = this.TrimEnumQualifier(StoredText);

            if (this.IsBlank())
            {
                if (PropertyDefinition.RequiredValue)
                {
                    return ResourceStrings.ErrorPropertyValueIsRequired();
                }
                return null;
            }

            // The default type name matches case-insensitively and is resolved through the
            // services. If that yields null, the model lookup below still runs.
            if (StringExtensions.IsSameIgnoreCase(name, TokenDefinition.DefaultTokenTypeName))
            {
                definition = TokenDefinition.GetDefinition(Services);
            }

            if (definition == null)
            {
                // When there is no owning model, the definition stays null and the not-found error
                // is returned.
                definition = GetOwningModel()?.GetTokenDefinitions().Find(name);
            }

            if (definition == null)
            {
                return ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
            }

            return null;
        }

        public override void UpdateForParentObjectTokenDefinitionChange(TokenDefinition tokenDefinition, ChangeScope scope)
        {
            // This is a reference comparison, so only the exact instance this property resolved to
            // is handled here. Any other definition goes to the base class.
            if ((object)definition == (object)tokenDefinition)
            {
                // Scope0 only clears the error text, and Scope1 re-resolves the name. Any other
                // scope on the matching definition does nothing.
                if (scope == ChangeScope.Scope0)
                {
                    this.SetErrorText(null);
                    return;
                }
                else if (scope == ChangeScope.Scope1)
                {
                    base.Recompile(default(PropertyInstance.PropertyKindHelper?), null);
                }
            }
            else
            {
                base.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, scope);
            }
        }

        public ElementDefinition GetDefinition()
        {
            return definition;
        }

        /// <summary>
        /// GetText and SetText back the grid's ReferenceProperty, so grid edits read and write the
        /// raw text directly.
        /// </summary>
        private string GetText()
        {
            return RawValue;
        }

        private void SetText(string value)
        {
            RawValue = value;
        }
    }
}
