using Bindings;
using Dorvetec.Containers;
using Properties2;

namespace ModelElements
{
    /// <summary>
    /// Property whose value names a node of the model, such as the node an external node stands for.
    /// </summary>
    [PropertyDefinitionName("DestinationProperty")]
    internal class DestinationPropertyDefinition : PropertyDefinition
    {
        public DestinationPropertyDefinition(string name) : base(name)
        {
        }

        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new NodeReferenceProperty(this, row);
        }

        public override string GetGridObjectClassName() => "DestinationProperty";

        public override string GetGridObjectDescription() => Description;
    }
}
