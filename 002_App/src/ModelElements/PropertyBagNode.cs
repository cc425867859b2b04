using Bindings;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Settings of one property definition as seen from one group of definitions: the defaults a
    /// derived definition overrides (sub-property values, default rows, default indices, unit
    /// sub-type). A setting left unset is taken from the parent node, the same property's node in
    /// the parent group.
    /// </summary>
    internal class PropertyBagNode
    {
        private readonly ContextFlags group;
        private readonly PropertyDefinition property;
        private int? unitSubType;
        private global::Properties.DefaultSubPropertyValueList values;
        private global::AllocationModel.DefaultTupleCollection defaultTuples;
        private DefaultIndexCollection defaultIndices;

        public PropertyBagNode(ContextFlags group, PropertyDefinition property)
        {
            this.group = group;
            this.property = property;
        }

        public ContextFlags Group => group;

        public PropertyDefinition Property => property;

        /// <summary>
        /// The same property's node in the parent group, or null at the top.
        /// </summary>
        public PropertyBagNode GetParent() => group.ParentGroup?.FindNode(property);

        public PropertyBagNode GetParentNode() => GetParent();

        public int? GetUnitSubType() => unitSubType;

        public void SetUnitSubType(int? value) => unitSubType = value;

        /// <summary>
        /// Sub-property values of a property bag definition in this group; made on first use.
        /// </summary>
        public global::Properties.DefaultSubPropertyValueList GetValues()
        {
            if (values == null && property is Tables.PropertyBagDefinition bag)
                values = new global::Properties.DefaultSubPropertyValueList(bag, group);
            return values;
        }

        /// <summary>
        /// Default rows of a repeating property in this group; made on first use.
        /// </summary>
        public global::AllocationModel.DefaultTupleCollection GetDefaultTuples()
        {
            if (defaultTuples == null && property is RepeatingPropertyDefinition repeating)
                defaultTuples = new global::AllocationModel.DefaultTupleCollection(repeating);
            return defaultTuples;
        }

        /// <summary>
        /// Default indices of a state reference property in this group; made on first use.
        /// </summary>
        public DefaultIndexCollection GetDefaultIndices()
        {
            if (defaultIndices == null && property is Definitions.StateReferenceProperty state)
                defaultIndices = new DefaultIndexCollection(state);
            return defaultIndices;
        }
    }
}
