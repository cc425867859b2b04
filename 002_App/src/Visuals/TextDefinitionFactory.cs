/*
 * Builds and updates one state reference property definition per row of a repeat group of process
 * returned values. Every row gets the same definition class, so NeedsDifferentType always returns
 * false, and only the name, display name and description follow changes to a row.
 */
using Bindings;
using DataTable2;
using Experimentation;
using Localization;
using ModelElements;
using Properties2;
using Resources2;
using Support;
using StateReferenceProperty = Definitions.StateReferenceProperty;

namespace Visuals
{
    internal class TextDefinitionFactory : ListDefinitionSynchronizer
    {
        private readonly Definitions.ProcessElement owner;
        /// <summary>
        /// The services passed to the base come from process.definition.Context, not from a
        /// separate argument.
        /// </summary>
        public TextDefinitionFactory(Definitions.ProcessElement process, Tables.RepeatGroup group) : base(process.Name, group, process.definition.Context)
        {
            owner = process;
        }
        /// <summary>
        /// A new property starts with empty default and null strings, is not required and uses
        /// index defaults; UpdateDefinition leaves these settings unchanged.
        /// </summary>
        protected override PropertyDefinition CreateDefinition(TableRow row)
        {
            StateReferenceProperty property = new StateReferenceProperty(row[0].Name);
            UpdateProperty(property, row);
            property.DefaultString = "";
            property.NullString = "";
            property.RequiredValue = false;
            property.SetUsesIndexDefaults(true);
            return property;
        }
        private void UpdateProperty(PropertyDefinition definition, TableRow row)
        {
            definition.DisplayName = StringExtensions.SplitCamelCase(definition.Name);
            // The description puts the names in the row's first two columns into the
            // returned-value text format.
            definition.Description = string.Format(ResourceStrings.ProcessReturnedValueDescriptionTextFormat(), row[0].Name, row[1].Name);
        }
        protected override void UpdateDefinition(PropertyDefinition definition, TableRow row)
        {
            definition.Name = row[0].Name;
            UpdateProperty(definition, row);
        }
        protected override bool NeedsDifferentType(TableRow row, PropertyDefinition definition)
        {
            return false;
        }
        internal Definitions.ProcessElement GetDefinitionOwner() { return owner; }
        public override ObjectInstance CreateInstance(string name)
        {
            return new ValueGridObject(this, name);
        }
    }
}
