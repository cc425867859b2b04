/*
 * Defines the property type that names a token class. It defaults to "Token", shows its choices as
 * a list and creates a TokenDefinitionProperty for each table row. It offers the token class names
 * through a value provider.
 */
using AllocationModel;
using Bindings;
using Localization;
using Properties2;
using Dorvetec;
using Dorvetec.Containers;
using System;
using ValueProviders;

namespace DataTable2
{
    [PropertyDefinitionName("TokenClassProperty")]
    partial class TokenClassPropertyDefinition : PropertyDefinition
    {
        public TokenClassPropertyDefinition(String name) : base(name)
        {
            DefaultString = "Token";
            DataFormat = DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new TokenDefinitionProperty(this, row);
        }

        public override String GetGridObjectClassName()
        {
            return ResourceStrings.TokenClassPropertyClassName();
        }

        public override String GetGridObjectDescription()
        {
            return ResourceStrings.TokenClassPropertyClassDescription();
        }

        internal override IValueLookup ValueProvider
        {
            // A new provider is built on every read and is given this definition's NullString.
            get { return new TokenClassValueProvider(NullString); }
        }
    }
}
