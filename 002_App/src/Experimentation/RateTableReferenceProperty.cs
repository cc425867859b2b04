/*
 * Defines a property whose value is picked from a list of rate table names. Each row gets its own
 * RateTableProperty instance, and the choices come from RateTableNameValues with the property's
 * NullString as the first entry.
 */
namespace Experimentation
{
    using AllocationModel;
    using Bindings;
    using Calendars;
    using Localization;
    using Properties2;
    using Dorvetec;
    using Dorvetec.Containers;
    using GalteZa;

    [PropertyDefinitionName("RateTableProperty")]
    internal class RateTableReferenceProperty : PropertyDefinition, IRateTableReferencePropertyDefinition, IPropertyDefinition
    {
        public RateTableReferenceProperty(string name) : base(name)
        {
            this.DataFormat = Dorvetec.DataFormat.List;
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.RateTablePropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.RateTablePropertyLongDescription();
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new RateTableProperty(this, row);
        }

        /// <summary>
        /// A new lookup is built on each read, so it always uses the current NullString.
        /// </summary>
        internal override IValueLookup ValueProvider
        {
            get
            {
                return new RateTableNameValues(this.NullString);
            }
        }
    }
}
