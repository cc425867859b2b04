using Bindings;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Property instance that knows the exact type of its definition.
    /// </summary>
    internal abstract class PropertyInstanceBase<TDefinition> : PropertyInstance where TDefinition : PropertyDefinition
    {
        protected PropertyInstanceBase(TDefinition definition, TableRow row) : base(definition, row)
        {
        }

        public TDefinition Definition => (TDefinition)GetDefinition();
    }
}
