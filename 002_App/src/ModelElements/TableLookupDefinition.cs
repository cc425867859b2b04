/*
 * Defines a state variable for a TableIndexProperty, and each element run space gets its own
 * IndexedValue cell for it through CreateStateRunSpace.
 */
using Bindings;
using Hosting;
using Properties;
using Properties2;

namespace ModelElements
{
    internal class TableLookupDefinition : StateVariable2
    {
        public TableLookupDefinition(TableIndexProperty definition, StateTableList tables) : base(definition, tables)
        {
        }

        public override StateInstance CreateStateRunSpace(LogExpressions.ElementRunSpace runSpace)
        {
            return new IndexedValue(this, runSpace);
        }
    }
}
