/*
 * Property definition for table-valued properties, registered under the name "TableProperty" and
 * shown with a list data format. Each row gets a ChoiceArgument instance. The choices come from a
 * ColumnNameProvider whose first entry is NullString, which is also the default value.
 */
using AllocationModel;
using Bindings;
using Localization;
using Properties2;
using ValueProviders;

namespace Tables
{
    [Dorvetec.Containers.PropertyDefinitionName("TableProperty")]
    internal class TableDefinition2 : PropertyDefinition, GalteZa.ITableReferencePropertyDefinition, GalteZa.IPropertyDefinition
    {
        //Constructor
        public TableDefinition2(string name) : base(name)
        {
            DefaultString = NullString;
            DataFormat = Dorvetec.DataFormat.List;
        }

        public override PropertyInstance CreateInstance(TableRow context)
        {
            return new ChoiceArgument(this, context);
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.TablePropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.TablePropertyLongDescription();
        }

        /// <summary>
        /// A new provider is built on every access, and NullString is passed as the entry to put
        /// first.
        /// </summary>
        internal override IValueLookup ValueProvider => new ColumnNameProvider(NullString);
    }
}
