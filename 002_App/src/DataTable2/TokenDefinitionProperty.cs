using System;
using Bindings;
using Definitions;
using Properties2;

namespace DataTable2
{
    /// <summary>
    /// Value of a token class property: the name of a token definition of the model, or the
    /// default token class.
    /// </summary>
    internal class TokenDefinitionProperty : PropertyInstance
    {
        private TokenDefinition referenced;

        public TokenDefinitionProperty(TokenClassPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// The token definition the name compiled to; null when it named none.
        /// </summary>
        public object GetReferencedDefinition() => referenced;

        /// <summary>
        /// Resolves the name among the model's token definitions; the default token class name
        /// gives the shared default definition.
        /// </summary>
        public override string CompileValue()
        {
            referenced = null;
            var name = StringValue?.Trim();
            if (string.IsNullOrEmpty(name))
                return GetDefinition().RequiredValue ? Localization.ResourceStrings.ErrorPropertyValueIsRequired() : null;
            var model = GetOwningModel();
            if (string.Equals(name, TokenDefinition.DefaultTokenTypeName, StringComparison.OrdinalIgnoreCase))
            {
                if (model != null)
                    referenced = TokenDefinition.GetDefinition(model.Context);
                return null;
            }
            if (model != null)
            {
                foreach (TokenDefinition token in model.GetTokenDefinitions())
                {
                    if (string.Equals(token.Name, name, StringComparison.OrdinalIgnoreCase))
                    {
                        referenced = token;
                        return null;
                    }
                }
            }
            return Localization.ResourceStrings.ErrorTheSpecifiedNameWasNotFound();
        }
    }
}
