/*
 * Defines a list-format property whose value names an ExportRegistrar entry, with "None" as both
 * the null and the default text. Each table row gets a ReplenishmentPolicyInstance from
 * CreateInstance. The choice list comes from a PolicyValueProvider built from the null text and
 * Services. A chosen name is resolved back through ExportRegistrar.FindByName with the same
 * Services.
 */
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using Bindings;
using Localization;
namespace AllocationModel
{
    [PropertyDefinitionName("ReplenishmentPolicyProperty")]
    internal class ReplenishmentPolicyDefinition : Definitions.PropertyDefinitionBase<Experimentation.ExportRegistrar>, IReplenishmentPolicyReferencePropertyDefinition, IPropertyDefinition
    {
        public ReplenishmentPolicyDefinition(string name) : base(name)
        {
            NullString = "None";
            // The default shows as "None" until a policy is picked.
            DefaultString = NullString;
            DataFormat = DataFormat.List;
        }
        public override Properties2.PropertyInstance CreateInstance(TableRow row)
        {
            return new ReplenishmentPolicyInstance(this, row);
        }
        public override string GetGridObjectClassName()
        {
            return ResourceStrings.ReplenishmentPolicyPropertyClassName();
        }
        public override string GetGridObjectDescription()
        {
            return ResourceStrings.ReplenishmentPolicyPropertyLongDescription();
        }
        internal override IValueLookup ValueProvider
        {
            get
            {
                // A new provider is built on each read, so the list reflects the registrar names
                // at that moment.
                return new PolicyValueProvider(NullString, Services);
            }
        }
        internal override Experimentation.ExportRegistrar FindByName(string name)
        {
            return Experimentation.ExportRegistrar.FindByName(name, Services);
        }
    }
}
